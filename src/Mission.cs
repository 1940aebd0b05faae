/*
 * Holds mission-wide state in static fields that Awake resets: turn counter, step, gold and
 * scrolls. The child objects carry the mission logic and are driven by messages: TestLogic four
 * frames after start, StepLogic on each StartTurn, and DeactiveNode on stop. In single-player
 * missions that are not tutorials, StartTurn declares victory after the second turn counted with
 * no enemy units. GetSaveString and LoadFromString turn this state into an '@'-separated string
 * and back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Mission : MonoBehaviour 
{
	[System.NonSerialized]
	public static int turn = 1;
	[System.NonSerialized]
	public static eParty turnOfParty = eParty.player;
	[System.NonSerialized]
	public static  Mission instance;
	
	[System.NonSerialized]
	public static  int step;

	public string victoryDialog = "";
	
	[System.NonSerialized]
	public static int gold;
	
	public virtual void  Awake() 
	{
		instance = this;
		turn = 0;
		turnOfParty = eParty.player;
		step = 0;	
		gold = 0;
		scrolls = new Scrolls();
	}
	
	public static void  AddGold(int i)
	{
		gold += i;
	}
	
	[System.NonSerialized]
	static Scrolls scrolls;
	public static void AddScroll (eScroll s, int i)
	{
		scrolls.AddScroll (s, i, true);
	}
	
	public static ScrollData[] GetScrollsArray (bool includeNotAvailable)
	{
		return scrolls.GetScrollsArray(includeNotAvailable);
	}
	
	public static Scrolls GetScrolls ()
	{
		return scrolls;
	}
	
	public virtual IEnumerator Start() 
	{
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        Test();
		turnsWithNoEnemy = 0;
	}

    public static void SetTurnOfAIParty(eParty party)
    {
        turnOfParty = party;
        Gate.StartTurn(turnOfParty);
        UnitManager.StepScrollsTurn();
    }

    public static void SetTurnOfNetParty(eParty party)
    {
        turnOfParty = party;
        Gate.StartTurn(turnOfParty);
        UnitManager.StepScrollsTurn();
    }

    public static void SetTurnOfPlayerParty()
    {
        turnOfParty = Party.GetLocalPlayerParty();
        Gate.StartTurn(turnOfParty);
        UnitManager.StepScrollsTurn();
    }
	
	private int turnsWithNoEnemy = 0;
	public static void  StartTurn() 
	{
        // In multiplayer, turnOfParty is not set here, and turn 2 triggers the update of hidden
        // units.
        turn ++;

        if (!MultiplayerGame.instance)
            SetTurnOfPlayerParty();

        if (MultiplayerGame.instance && turn == 2)
            MultiplayerMission.UpdateUnitsHidden();

        instance.Work();
		
		
		if (!SaveLoadManager.IsCurrentMissionTutorial() && !MultiplayerGame.instance)
		{
			// turnsWithNoEnemy is only reset in Start, so the two enemy-free turns need not be
			// consecutive.
			if (UnitManager.CountUnits(eParty.enemy) < 1)
			{
				instance.turnsWithNoEnemy++;
			}
			if (instance.turnsWithNoEnemy > 1)
			{
				StopLogic();
				UI_Victory.Victory();
			}
		}
	}
	
	public virtual void Test() 
	{
		foreach (Transform n in transform)
			n.gameObject.SendMessage("TestLogic");
    }
	
	public virtual   void  Work() 
	{
		foreach (Transform n in transform) {
			n.gameObject.SendMessage("StepLogic");
		}

        if (CutsceneManager.HasInstance())
            StartCoroutine(CutsceneManager.instance.Play());
	}
	
	public static  void  StopLogic() 
	{
		foreach (Transform n in instance.transform)
			n.gameObject.SendMessage("DeactiveNode");
	}

    public virtual string GetScrollsSave()
    {
        if (scrolls == null)
            return "0";

        // Writes 'id;amount;' for each scroll, or '0' when there are none; for example, scroll id
        // 2 with amount 4 gives '2;4;'.
        var data = scrolls.GetScrollsArray(true);
        if (data == null)
            return "0";

        var str = string.Empty;

        int count = 0;
        for (int i = 0; i < data.Length; i++ )
        {
            var id = (int)data[i].id;
            str += id + ";";
            str += data[i].amount + ";";
            count++;
        }

        return (count < 1) ? "0" : str;
    }

    public virtual void LoadScrollsFromSave(string s)
    {
        var fields = s.Split(';');
        if (fields.Length < 2)
            return;
        // Stopping at Length - 1 skips the empty field after the trailing ';', so '2;4;' yields
        // one pair. Amounts are added to whatever scrolls already holds.
        for (int i = 0; i < fields.Length - 1; i += 2 )
        {
            scrolls.AddScroll((eScroll)int.Parse(fields[i]), int.Parse(fields[i + 1]), true);
        }
    }

    public static string GetSaveString()
    {
        // Example: turn 3, step 1, gold 50, scrolls '2;4;' and two children, active then inactive,
        // give '3@1@50@2;4;@1@0@'. Every child needs a MissionLogic component.
        string str = "" +
            turn +
            "@" +
            step +
            "@" +
            gold +
            "@";

        str += instance.GetScrollsSave() + "@";


        foreach (Transform n in instance.transform)
        {
            str += (n.gameObject.GetComponent(typeof(MissionLogic)) as MissionLogic).isActive ? "1@" : "0@";
        }

        return str;
    }

    public static void LoadFromString(string str)
    {
        var fields = str.Split('@');
        turn = int.Parse(fields[0]);
        step = int.Parse(fields[1]);
        gold = int.Parse(fields[2]);

        instance.LoadScrollsFromSave(fields[3]);

        // Flags are matched to children in order from field 4. An empty or missing field leaves
        // that child unchanged, and since i does not advance, every later child stays unchanged as
        // well.
        int i = 4;
        foreach (Transform n in instance.transform)
        {
            if (i >= fields.Length || fields[i] == "")
                continue;
            (n.gameObject.GetComponent(typeof(MissionLogic)) as MissionLogic).isActive = int.Parse(fields[i]) > 0;
            i ++;
        }

        UI_ScrollsWindow.UpdateButtons();
    }
}
