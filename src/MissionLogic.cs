/*
 * Holds a set of conditions and a set of actions on a scene node, and runs the actions once the
 * conditions pass while the node is armed. AddCondition and AddAction grow the two arrays by
 * copying. RemoveCondition and RemoveAction shrink them, reading the shared removeNum field as a
 * one-based index. StepLogic checks the conditions under the require mode, clears isActive and
 * then runs every action, so it fires once until ActiveNode re-arms it. StepLogicFromChest runs
 * the actions directly when the first condition is an objectRemoved condition on the given chest,
 * and the gizmo methods draw the node's state and links in the editor.
 */
using UnityEngine;

/////////////////////////////////////////////////////////////
// Mission Logic
// A component that handles a set of actions depending on other objects.
//

[System.Serializable]
public class MissionLogic : MonoBehaviour
{

    //////////////
    // DATA

    // ints
    public int removeNum;

    // bools
    public bool isActive;

    // Enums
    public eLogicRequire require = eLogicRequire.allTrue;

    // Structures
    public Condition[] conditions;
    /// <summary>
    /// Parallel to conditions in the editor; the code never ties an action to a particular
    /// condition, so every action runs once the whole set is satisfied.
    /// </summary>
    public Action[] actions;


    // strings
    public static string NO_GAME_OBJECT = "No object in logic.";
    public static string NO_LOGIC_COMPLEX_DATA = "Object has no LogicComplexData component.";
    public static string INCOMPLETE_LOGIC_DATA = "LogicComplexData is incomplete.";

    //////////////
    // CONDITION DATA : Conditions available to select for actions.

    public static bool[] cInt = new bool[] { true, true, true, false, true, false, false, true, true, true, true, true, false, true, true, true, true, false, true, true, false, true, true, false, false, true, false, false, false, true, false };
    public static bool[] cRan = new bool[] { false, false, false, false, false, false, false, true, true, false, false, true, true, false, false, true, true, true, false, true, false, false, false, true, false, false, false, false, false, false, false };
    public static bool[] cObj = new bool[] { false, false, false, false, true, false, true, true, false, false, false, false, true, false, true, false, false, true, false, true, true, false, false, true, true, false, true, true, true, false, true };


    /////////////
    // ACTION DATA : Actions available for Conditions to perform.

    public static bool[] aInt = new bool[] { false, false, true, false, false, false, false, true, true, true, false, true, false, false, false, false, false, false, true, false, true, true, true, true, true, true, true, false, true, true, true, true, false, false, false, true, false, false, false, false, false, true, false, true, true, false, false, true, true, false, false, false, true, true, false, true, false, false };
    public static bool[] aStr = new bool[] { false, true, false, false, false, true, true, false, false, false, false, false, false, false, false, false, false, false, false, true, false, false, false, true, true, false, true, false, false, false, true, false, false, false, false, false, false, false, false, false, true, false, false, false, false, false, false, true, false, false, false, false, true, false, false, true, false, false };
    public static bool[] aObj = new bool[] { true, false, false, false, false, false, false, false, true, false, true, false, false, false, false, false, false, false, true, false, true, false, false, false, false, false, false, true, true, false, false, false, true, true, true, true, true, true, true, false, true, false, true, false, false, true, true, false, true, false, true, true, true, false, false, false, true, true };
    public static bool[] aClp = new bool[] { false, false, false, false, false, true, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false };

    /////////////
    // METHODS

    public virtual void AddCondition()
    {
        // A null array is the empty state, so the first add creates a one-element array instead of
        // copying.
        if (this.conditions == null)
        {
            this.conditions = new Condition[1];
            conditions[0] = new Condition();
            return;
        }

        // Arrays can't grow in place, so the old contents go into a new array one longer and the
        // new Condition takes the last slot.
        Condition[] oldConditions = conditions;

        // new array
        conditions = new Condition[oldConditions.Length + 1];

        for (int i = 0; i < oldConditions.Length; i++)
            conditions[i] = oldConditions[i];

        conditions[oldConditions.Length] = new Condition();
    }

    /// <summary>
    /// Removes the condition at the one-based position in removeNum, and any value outside
    /// 1..Length leaves the array untouched. The removed slot is filled with the last element
    /// before the array shrinks, so order isn't kept: removing 1 from [A, B, C] gives [C, B].
    /// </summary>
    public virtual void RemoveCondition()
    {
        if (conditions == null)
            return;

        // check for bad remove num
        if (removeNum < 1 || removeNum > conditions.Length)
            return;

        // reset
        if (conditions.Length == 1 && removeNum == 1)
        {
            // Removing the only element goes back to the null state that AddCondition starts from,
            // and removeNum keeps its value on this path.
            conditions = null;
            return;
        }

        // Remove
        if (conditions.Length == 1)
            return;

        // removeNum is cleared only when a removal from a longer array goes ahead, so the next
        // removal needs a new index.
        int i = removeNum - 1;
        removeNum = 0;

        // move target to end
        conditions[i] = conditions[conditions.Length - 1];

        Condition[] oldConditions = conditions;

        // new array
        conditions = new Condition[oldConditions.Length - 1];

        // Copying all but the last slot drops the last element, which now also sits in the removed
        // slot.
        for (i = 0; i < oldConditions.Length - 1; i++)
            conditions[i] = oldConditions[i];
    }

    /// <summary>
    /// Uses the same growth scheme as AddCondition, applied to the actions array.
    /// </summary>
    public virtual void AddAction()
    {
        if (this.actions == null)
        {
            this.actions = new Action[1];
            actions[0] = new Action();
            return;
        }

        Action[] oldActions = actions;

        // new array
        actions = new Action[oldActions.Length + 1];

        for (int i = 0; i < oldActions.Length; i++)
            actions[i] = oldActions[i];

        actions[oldActions.Length] = new Action();
    }

    /// <summary>
    /// Mirrors RemoveCondition but shares the same removeNum field, so the index set before the
    /// call applies to whichever of the two removals runs.
    /// </summary>
    public virtual void RemoveAction()
    {
        if (actions == null)
            return;

        // check for bad remove num
        if (removeNum < 1 || removeNum > actions.Length)
            return;

        // reset
        if (actions.Length == 1 && removeNum == 1)
        {
            actions = null;
            return;
        }

        // Remove
        if (actions.Length == 1)
            return;

        int i = removeNum - 1;
        removeNum = 0;

        // move target to end
        actions[i] = actions[actions.Length - 1];

        Action[] oldActions = actions;

        // new array
        actions = new Action[oldActions.Length - 1];

        for (i = 0; i < oldActions.Length - 1; i++)
            actions[i] = oldActions[i];
    }

    /// <summary>
    /// Asks each condition and action to check its own data, so both arrays need to be non-null
    /// when this is called.
    /// </summary>
    public virtual void TestLogic()
    {
        foreach (Condition c in conditions)
            c.CheckData();
        foreach (Action a in actions)
            a.CheckData();
    }

    /// <summary>
    /// Evaluates the conditions under the require mode and, if they pass, runs the actions in array
    /// order.
    /// </summary>
    public virtual void StepLogic()
    {
        // Skip if not active
        if (!isActive)
            return;

        // Check if conditions are satisfied
        // A null conditions array counts as satisfied under both modes, so such a node fires on
        // its first active step.
        switch (require)
        {
            // allTrue stops at the first failing Check, so later conditions are not evaluated on
            // that step.
            case eLogicRequire.allTrue:
                if (conditions != null)
                {
                    foreach (Condition cond in conditions)
                    {
                        // if one is false, we do nothing
                        if (!cond.Check())
                            return;
                    }
                }
                break;

            // anyTrue stops at the first passing Check. If none pass, the node stays armed and is
            // evaluated again on the next call.
            case eLogicRequire.anyTrue:
                if (conditions != null)
                {
                    bool anyTrue = false;

                    foreach (Condition cond in conditions)
                    {
                        if (cond.Check())
                        {
                            anyTrue = true;
                            break;
                        }
                    }

                    // return if none are true
                    if (!anyTrue)
                        return;
                }
                break;
        }

        // turn off node
        isActive = false;

        // do actions
        foreach (Action a in actions)
        {
            a.Execute();
        }
    }

    // Exclusive to Chest.
    public virtual void StepLogicFromChest(Chest chest)
    {
        // Skip if not active
        if (!isActive)
            return;

        // there should be only one condition : chest removed
        if (conditions != null && conditions.Length >= 1 && conditions[0].condition == Condition.eCondition.objectRemoved && conditions[0].go == chest.gameObject)
        {
            // do actions
            foreach (Action a in actions)
            {
                // Unlike StepLogic, this path calls no Check and leaves isActive set, relying only
                // on the first condition's type and object.
                a.Execute();
            }
        }

        else
            Debug.LogError("Unable to step logic from chest.");
    }

    /// <summary>
    /// Arms the node so that the next StepLogic evaluates it.
    /// </summary>
    public virtual void ActiveNode()
    {
        isActive = true;
    }

    /// <summary>
    /// Disarms the node, and both StepLogic and StepLogicFromChest return early while it is off.
    /// </summary>
    public virtual void DeactiveNode()
    {
        isActive = false;
    }

    /// <summary>
    /// When the node is selected, a white wire sphere of radius 6 surrounds the radius-5 solid
    /// sphere drawn by OnDrawGizmos.
    /// </summary>
    public virtual void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, 6);
    }
    /// <summary>
    /// The solid sphere is green while the node is armed and grey otherwise.
    /// </summary>
    public virtual void OnDrawGizmos()
    {
        if (isActive)
            Gizmos.color = Color.green;
        else
            Gizmos.color = Color.grey;

        Gizmos.DrawSphere(transform.position, 5);

        // draw lines to objects affected
        if (actions != null && actions.Length > 0)
        {
            foreach (Action a in actions)
            {
                // Only activateNode and deactivateNode actions get a line: grey for activate and
                // blue for deactivate.
                if (a != null && (a.action == Action.eAction.activateNode || a.action == Action.eAction.deactivateNode))
                {
                    Gizmos.color = Color.grey;

                    if (a.action == Action.eAction.deactivateNode)
                        Gizmos.color = Color.blue;

                    if (a.go)
                    {
                        Gizmos.DrawLine(this.transform.position, a.go.transform.position);
                    }

                    else
                    {
                        // An action with no target object gets a red stub from the node toward
                        // offset (15, 5, 0), which marks the missing target.
                        Gizmos.color = Color.red;
                        Gizmos.DrawLine(this.transform.position, this.transform.position + new Vector3(15, 5, 0));
                    }
                }
            }
        }

    }

    public virtual void Main() { }
}
