/*
 * Runs the turn loop of a hex-grid battle. It handles local clicks, AI turns for the non-player
 * parties, and multiplayer commands. Update turns mouse press/release pairs into unit selection
 * and two-click hex commands (the first click previews, the second runs). The move, attack, heal,
 * range and join markers are redrawn from the selected unit after every action. Coroutines for
 * moving, fighting and healing raise the shared busy flag, which blocks input and ending the turn
 * until they finish. Remote commands replay the same coroutines. Each remote "finish" message is
 * held back and applied later by StepDelayedRemoteFinish.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class FightManager : MonoBehaviour
{
    /// <summary>
    /// The unit the local player has selected, shared through static helpers such as IsHeroSelected
    /// and OnDestroyingUnit. Null means nothing is selected.
    /// </summary>
    [System.NonSerialized] public static Unit selected ;
    public GameObject endTurnButton ;
    public GameObject newTurnWindow ;
    public GameObject undoMoveButton ;
    public GameObject ingameUI ;
    public TextMesh enemyTurnText ;
    public GameObject endTurnConfirmMsg ;
    public GameObject helpWindow ;
	
    /// <summary>
    /// Templates for the hex markers. Start clones the move, attack, heal and range templates into
    /// the pools below, and BuildHexesJoin clones hexJoin on demand.
    /// </summary>
    public GameObject hex ;
    public GameObject hexAttack ;
    public GameObject hexHeal ;
    public GameObject hexJoin ;
    public GameObject hexSelect ;
    public GameObject hexRange ;

    /// <summary>
    /// Pooled path segments. A previewed path shows at most arrowMove.Length segments, and any
    /// longer path is cut off in the preview.
    /// </summary>
    public GameObject[] arrowMove ;
    public GameObject arrowAttack ;
    public GameObject arrowHeal ;
    public GameObject arrowMoveEnd ;
    /// <summary>
    /// Set to true while a path preview is drawn, and reset to false by HideArrows.
    /// </summary>
    [System.NonSerialized] public static bool arrowsVisible;

    /// <summary>
    /// Set by DisableNextUndo and used up by the next PrepareUndoMove, which then does not show the
    /// undo button.
    /// </summary>
    private bool disableNextUndo = false;
    private bool arrowsShow = false;

    /// <summary>
    /// Fixed-size pools that are filled once in Start and then only switched on and off: 256 move
    /// markers, 32 attack markers, 32 heal markers and 256 range markers. Hexes past a pool's size
    /// are simply not marked.
    /// </summary>
    private GameObject[] hexes ;
    private GameObject[] hexesAM ;
    private GameObject[] hexesH ;
    private GameObject[] hexesR ;
    /// <summary>
    /// Join markers are not pooled. They are instantiated per selection and destroyed in
    /// ClearHexes, so this is null whenever no join markers exist.
    /// </summary>
    private GameObject[] hexesJ ;

    /// <summary>
    /// True while a move, fight, heal, end-of-turn step or AI turn is running. Update ignores
    /// clicks and a normal EndTurn2 returns while it is set.
    /// </summary>
    private bool busy = false ;
    /// <summary>
    /// Guards against a second time-out end of turn starting while one is already waiting for busy
    /// to clear.
    /// </summary>
    private bool timeOutEndTurnWaiting = false ;
    /// <summary>
    /// Counts frames since the end-turn confirmation appeared: 0 while hidden, 1 when shown, then
    /// +1 per Update. It lets the confirmation ignore the release of the click that opened it.
    /// </summary>
    private int showEndTurnCounter = 0;

    // Delayed remote command handling (for robustness against packet arriving in wrong order)
    private Unit delayedRemoteFinishMoveUnit = null;
    private Vector3 delayedRemoteFinishMovePos = Vector3.zero;
    private float delayedRemoteFinishMoveDir = 0.0f;
    private float delayedRemoteFinishMoveTime = 0.0f;
    private Unit delayedRemoteFinishAttackUnit = null;
    private float delayedRemoteFinishAttackTime = 0.0f;
    private Unit delayedRemoteFinishHealUnit = null;
    private float delayedRemoteFinishHealTime = 0.0f;

    /// <summary>
    /// Set in Awake. The static entry points use it; some check it for null and others, such as
    /// Cancel and Unselect, assume it is set.
    /// </summary>
    [System.NonSerialized] public static FightManager instance ;
    /// <summary>
    /// Scene ambient light captured at Start so other code can read or restore it.
    /// </summary>
    [System.NonSerialized] public static Color ambient ;

    /// <summary>
    /// Object and unit under the cursor when the mouse went down. A release only acts on the same
    /// object, and a drag clears both, so a drag never counts as a click.
    /// </summary>
    GameObject downGO = null ;
    Unit downU = null ;
    GameObject selectedHex = null ;

    /// <summary>
    /// Cube-coordinate path of the current move preview, from Map.GetPath. It excludes the start
    /// cell; the arrow code draws from the unit to path[0]. The AI turn code also writes here.
    /// </summary>
    Vector3[] path ;
    /// <summary>
    /// Unit on the hex chosen by the first click of an attack, heal or join. The second click acts
    /// on it, and CommandUnselect clears it.
    /// </summary>
    Unit target = null ;

    /// <summary>
    /// Last unit CenterOnNext moved the camera to, so repeated calls cycle through the local units.
    /// </summary>
    public Unit current;

    public void Awake()
    {
        // Set in Awake so it exists before any Start runs and other objects can reach this
        // manager.
        instance = this;
    }
	
    public IEnumerator Start()
    {
        // Saved before anything else in Start so later code sees the ambient light as the scene
        // set it.
        ambient = RenderSettings.ambientLight;
		
        undoMoveButton.SetActive(false);
        enemyTurnText.gameObject.SetActive(false);
        endTurnConfirmMsg.SetActive(false);
		
        InfoWindow.Hide();
        UnitWindow.Hide();
        HideArrows();
		
        hex.SetActive(false);
        hex.renderer.material.SetColor ("_TintColor", Map.GetMoveHexColor());
		
        hexSelect.SetActive(false);
        hexAttack.SetActive(false);
        arrowMoveEnd.SetActive(false);
		
        // Each template is switched off before cloning, because Unity copies the active state, so
        // every pooled marker starts hidden. The null checks keep the pools from being rebuilt if
        // Start runs again on the same object.
        if (hexes == null)
        {
            hexes = new GameObject[256];
            hex.SetActive(false);
            for (int i = 0; i < hexes.Length; i++)
            {
                hexes[i] = (GameObject)Instantiate(hex, Vector3.zero, hex.transform.rotation);
            }
        }
		
        if (hexesAM == null)
        {
            hexesAM = new GameObject[32];
            hexAttack.SetActive(false);
            for (int i = 0; i < hexesAM.Length; i++)
            {
                hexesAM[i] = (GameObject)Instantiate(hexAttack, Vector3.zero, hex.transform.rotation);
            }
        }
		
        if (hexesH == null)
        {
            hexesH = new GameObject[32];
            hexHeal.SetActive(false);
            for (int i = 0; i < hexesH.Length; i++)
            {
                hexesH[i] = (GameObject)Instantiate(hexHeal, Vector3.zero, hexHeal.transform.rotation);
            }
        }
		
        if (hexesR == null)
        {
            hexesR = new GameObject[256];
            hexRange.SetActive(false);
            for (int i = 0; i < hexesR.Length; i++)
            {
                hexesR[i] = (GameObject)Instantiate(hexRange, Vector3.zero, hex.transform.rotation);
            }
        }
		
        // Waits one frame before registering the input layers the click raycasts use, then waits
        // seven more frames before the first turn starts.
        yield return null;
		
        MUI_Input.AddLayer("unit");
        MUI_Input.AddLayer("hex");
        MUI_Input.AddLayer("ground");
		
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        // Multiplayer starts with the party whose turn it is in the mission. Single player starts
        // with the local player's party.
        if (MultiplayerGame.instance)
            Gate.StartTurn(MultiplayerMission.GetCurrentTurnPlayerParty());
        else
            Gate.StartTurn(Party.GetLocalPlayerParty());
		
        if (MultiplayerGame.instance)
        {
            // In multiplayer the mission turn starts at once, but MultiplayerMission.OnStartTurn
            // waits until the session is started and no screen fade is running.
            Mission.StartTurn();
            while (MultiplayerGame.instance && !MultiplayerGame.instance.IsGameStarted()) yield return new WaitForSeconds(0.5f);
            while (MUI_Fade.IsFading()) yield return new WaitForSeconds(0.5f);
            MultiplayerMission.OnStartTurn();
        }
        else
        {
            ingameUI.SetActive(false);
            // The help window appears only on turn 0 of either first mission (compared without
            // regard to case) and only while that mission has zero stars. The coroutine waits
            // until the window is closed and then opens the new-turn window.
            if (helpWindow != null && Mission.turn == 0 && MissionManager.instance && (string.Equals(Player.currentMission, MissionManager.instance.humanFirstMission, System.StringComparison.OrdinalIgnoreCase) || string.Equals(Player.currentMission, MissionManager.instance.elfFirstMission, System.StringComparison.OrdinalIgnoreCase)))
            if (MissionManager.GetStars(Player.currentMission) == 0) {
                helpWindow.SetActive(true);
                while (helpWindow.activeSelf) yield return null;
            }
            newTurnWindow.SetActive(true);
        }
    }

    /// <summary>
    /// Two-step end of turn. When the end-turn hotkey option is on and the tutorial is past step 1,
    /// the first call only shows the confirmation and returns. A call while the confirmation is
    /// visible hides it and ends the turn. With the option off, the turn ends at once.
    /// </summary>
    public void EndTurn()
    {
        if (CutsceneManager.IsPlaying()) return;
        // These three nested ifs all guard the single block below. If any condition fails, control
        // falls through to the hide-and-end path.
        if (MUI_data.Get(eCheck.enableHotkeyEndturn))
        if (!Tutorial.tutorial || Tutorial.step > 1)
        if (!endTurnConfirmMsg.activeSelf)
        {
            endTurnConfirmMsg.SetActive(true);
            showEndTurnCounter = 1;
            return;
        }
        if (endTurnConfirmMsg.activeSelf)
        {
            endTurnConfirmMsg.SetActive(false);
            showEndTurnCounter = 0;
        }
        StartCoroutine(EndTurn2(false));
    }
    /// <summary>
    /// Hides the confirmation one frame late. The message stays active for the rest of the current
    /// frame, so an EndTurn call in that same frame still takes the confirming branch.
    /// </summary>
    public IEnumerator HideEndTurnConfirmWithYield()
    {
        yield return null;
        endTurnConfirmMsg.SetActive(false);
        showEndTurnCounter = 0;
    }

    /// <summary>
    /// A time-out end of turn waits for the running action, with timeOutEndTurnWaiting making sure
    /// only one such waiter exists. A normal end of turn is dropped if anything is still busy.
    /// </summary>
    public IEnumerator EndTurn2(bool timeOut)
    {
        if (timeOut)
        {
            if (timeOutEndTurnWaiting) yield break;
            timeOutEndTurnWaiting = true;
            while (busy) yield return null;
            timeOutEndTurnWaiting = false;
        }
        else
        {
            if (busy || timeOutEndTurnWaiting) yield break;
        }

        // Before the turn changes hands, pending remote finishes are applied and any scroll,
        // selection and teleport or chest UI is closed, so nothing from this turn leaks into the
        // next.
        StepDelayedRemoteFinish(true);
        ScrollManager.Cancel();
        ScrollManager.EndTurn();
        CommandUnselect();

        UI_Teleport.Hide();
        UI_Chest.Hide();

        // Kept busy while end-of-turn effects run and until all missiles have landed, so no input
        // gets through.
        busy = true;
        OtherEndTurnActivities();

        yield return StartCoroutine(WaitFinishTurn());

        busy = false;
		
        // newTurn means a full round is over, not just this player's turn. Single player always
        // counts as a new round.
        bool newTurn = true;
        if (MultiplayerGame.instance)
        {
            // A negative result ends the coroutine here. A positive result starts a new round.
            // Zero passes the turn to the next player within the same round.
            int endTurnRet = MultiplayerMission.EndTurn();
            if (endTurnRet < 0) yield break;
            newTurn = endTurnRet > 0;

            MultiplayerGame.instance.SendEndTurn(MultiplayerMission.GetCurrentTurnPlayerParty(),
                                                 newTurn, MultiplayerMission.GetCTFCapturedTurns());
        }
        else
        {
            // In single player every AI party moves before the player gets control back. The
            // end-turn button is hidden for the whole AI turn.
            endTurnButton.SetActive(false);
            busy = true;
            yield return StartCoroutine(AITurn());
            busy = false;
            endTurnButton.SetActive(true);
        }

        // Per-unit turn reset runs after the AI in single player, or after the handover message in
        // multiplayer.
        UnitManager.EndTurn(newTurn);
	
        // Multiplayer goes straight to the next player, saving first when a round ends. Single
        // player shows the new-turn window, unless the victory screen is up.
        if (MultiplayerGame.instance)
        {
            if (newTurn) StartNewTurn();
            MultiplayerMission.OnStartTurn();
        }
        else if (!UI_Victory.shown)
        {
            ingameUI.SetActive(false);
            newTurnWindow.SetActive(true);
        }
    }

    /// <summary>
    /// When the mission rules ask for it, removes the first GoblinSpirit found among the player's
    /// units at the end of the turn. Its soldiers are hidden before it dies.
    /// </summary>
    void OtherEndTurnActivities()
    {
        // Goblin spirit goes away at the end of the turn
        if (MissionRules.ShouldHandleGoblinSpirit())
        {
            Unit[] players = UnitManager.GetUnits(eParty.player);
            if (players != null)
            for (int i=0; i < players.Length; i++)
            {
                Unit u = players[i];
                if (u.uIdentifier == eUnitIdentifier.GoblinSpirit)
                {
                    u.HideSoldiers();
                    u.Die(false);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Disconnects, pauses and time-outs all end the current turn through the same coroutine. Only
    /// the time-out path waits for a running action instead of giving up.
    /// </summary>
    public static void EndDisconnectedPlayerTurn()
    {
        if (instance) instance.EndTurnFromStatic(false);
    }
    public static void EndPausedPlayerTurn()
    {
        if (instance) instance.EndTurnFromStatic(false);
    }
    public static void EndTimeOutTurn()
    {
        if (instance) instance.EndTurnFromStatic(true);
    }
    /// <summary>
    /// Instance wrapper so the static entry points can start a coroutine on this MonoBehaviour.
    /// </summary>
    public void EndTurnFromStatic(bool timeOut)
    {
        StartCoroutine(EndTurn2(timeOut));
    }

    /// <summary>
    /// Applies another player's end of turn locally. It repeats the local clean-up, hands the turn
    /// to currParty, and starts a new round only when the sender said so. It does not send anything
    /// back.
    /// </summary>
    public void OnRemoteEndTurn(eParty currParty, bool newTurn, int[] ctfCapturedTurns)
    {
        StepDelayedRemoteFinish(true);
        ScrollManager.Cancel();
        CommandUnselect();

        UI_Teleport.Hide();
        UI_Chest.Hide();

        // Mission.turn advances by one only when the remote side finished a full round.
        MultiplayerMission.SetTurnOfPlayer(currParty,
                                           !newTurn ? Mission.turn : Mission.turn + 1);
        UnitManager.EndTurn(newTurn);
		
        if (newTurn) StartNewTurn();
        MultiplayerMission.OnRemoteStartTurn(ctfCapturedTurns);
    }

    /// <summary>
    /// Saves the mission, then starts the turn. If the defeat screen is showing after that, and a
    /// previous save string existed, the previous save is put back. The stored save therefore never
    /// holds a turn that ended in defeat.
    /// </summary>
    public void StartNewTurn()
    {
        string save = SaveLoadManager.GetCurrentSavedMissionSave();
        SaveLoadManager.SaveMission();
        Mission.StartTurn();
        Message.Hide();
        // An empty previous save string means there was nothing to restore, so the new save is
        // kept.
        if (UI_Victory.IsDefeatVisible() &&
            save.Length > 0)
            SaveLoadManager.RestoreCurrentSavedMissionSave(save);
    }

    /// <summary>
    /// True only when a manager exists and the selected unit is a hero of the local player's party.
    /// </summary>
    public static bool IsHeroSelected()
    {
        return instance && selected && selected.hero && Party.IsLocalPlayerParty(selected);
    }

    /// <summary>
    /// False when no manager exists, so callers can query it before a battle scene loads.
    /// </summary>
    public static bool Busy()
    {
        return instance ? instance.busy : false;
    }

    /// <summary>
    /// Per-frame input handler. Mouse down records what was hit; mouse up acts only if the release
    /// hits the same object. The tag of the released hex picks the command, and releasing on
    /// anything else with no tag match deselects.
    /// </summary>
    public void Update()
    {
        if (MultiplayerGame.instance)
            if (!MultiplayerGame.instance.IsGameStarted() || MUI_Fade.IsFading())
                return;
        // Runs before the busy check, so delayed remote finishes still land while a local action
        // is animating.
        StepDelayedRemoteFinish(false);

        // Any mouse release at least two frames after the confirmation appeared dismisses it. The
        // release of the click that opened it is at most at count 1 or 2, so it does not count.
        if (MUI_Input.bUp)
        if (showEndTurnCounter > 2)
        if (endTurnConfirmMsg.activeSelf)
            StartCoroutine(HideEndTurnConfirmWithYield());
        if (showEndTurnCounter > 0) showEndTurnCounter++;
        // While an action or a scroll is running, presses are not even recorded. A release after
        // the action therefore cannot pair with a press made during it.
        if (busy) return;
        if (ScrollManager.Busy()) return;
		
        if (MUI_Input.drag)
        {
            downU = null;
            downGO = null;
        }
		
        if (MUI_Input.bUp)
        {
            // Clicking on a unit selects it, or refreshes it if it is already selected. A hidden
            // unit was turned to null at press time, so its click falls to the hex branch instead.
            if (downU &&
                downGO == MUI_Input.hitObjectUp)
            {
                ProcessClickUnit(downU);
            }
            else if (downGO == MUI_Input.hitObjectUp)
            {
                // Hex tags route to the matching handler. Each handler previews on the first click
                // and runs the command when the same marker is clicked again.
                if (MUI_Input.hitObjectUp && MUI_Input.hitObjectUp.tag == "hexMove")
                {
                    ProcessHexMove(MUI_Input.hitObjectUp);
                }
				else if (MUI_Input.hitObjectUp && MUI_Input.hitObjectUp.tag == "hexAttack")
				{
                    ProcessHexAttack(MUI_Input.hitObjectUp);
                }
                else if (MUI_Input.hitObjectUp && MUI_Input.hitObjectUp.tag == "hexHeal")
				{
                    ProcessHexHeal(MUI_Input.hitObjectUp);
                }
				else if (MUI_Input.hitObjectUp && MUI_Input.hitObjectUp.tag == "hexJoin")
				{
                    ProcessHexJoin(MUI_Input.hitObjectUp);
                }
				else if (MUI_Input.hitObjectUp)
				{
                    // Releasing on any other hit object (ground, for example) drops the selection.
                    CommandUnselect();
                }
            }
		} else if (MUI_Input.hitObject)
		{
		    // A press on a scroll hex clears downGO, so this handler ignores the release.
		    if (MUI_Input.hitObject.tag == "hexScroll")
		    {
		        downGO = null;
		    }
		    else
            {
                // Any other press cancels a pending scroll choice first, then remembers what was
                // pressed.
                ScrollManager.Cancel();
                downU = (Unit)MUI_Input.hitObject.GetComponent(typeof(Unit));
                downGO = MUI_Input.hitObject;
                // Hidden units cannot be clicked as units. Their press is kept only as a game
                // object.
                if (downU != null && downU.IsHidden()) downU = null;
            }
        }
    }

    /// <summary>
    /// Drops the current preview (target, path, chosen hex, markers and arrows) and keeps the
    /// selection.
    /// </summary>
    public static void Cancel()
    {
        instance.CancelNow();
    }
    public void CancelNow()
    {
        target = null;
        path = null;
        selectedHex = null;
        ClearHexes();
        HideArrows();
    }

    /// <summary>
    /// Called after a scroll completes. Re-clicking the selected unit goes through the "same unit"
    /// branch of ProcessClickUnit, which redraws its markers for its new state.
    /// </summary>
    public static void OnCompletedScroll(bool finished)
    {
        if (instance && selected) instance.ProcessClickUnit(selected);
    }
    /// <summary>
    /// A teleported local unit is re-clicked. If it was already selected this redraws its markers;
    /// otherwise it becomes the selection.
    /// </summary>
    public static void OnTeleportedUnit(Unit u)
    {
        if (instance && u && Party.IsLocalPlayerParty(u))
            instance.ProcessClickUnit(u);
    }

    //event click

    public void ProcessClickUnit(Unit u)
    {
        // Clicking the selected unit redraws its markers, with move-attack markers only for the
        // local party. Clicking another unit selects it only if it is alive and ready. A neutral
        // unit gets the selection ring but no markers.
        if (u && u.IsHidden()) return;

        target = null;
        path = null;
        selectedHex = null;
        ScrollManager.Cancel();
        // Same unit: the preview is reset, but selection, ring and undo button stay as they are.
        if (u == selected)
        {
            ClearHexes();
            UnitWindow.Show(selected);
            InfoWindow.Hide();
            HideArrows();
            BuildHexes();
            if (Party.IsLocalPlayerParty(selected)) BuildHexesMoveAttack();
            BuildHexesRange(selected.GetPos());
        }
        else
        {
            // Units that are dead or not ready ignore the click, and the old selection stays.
            if (!u.IsAlive()) return;
            if (!u.IsReady()) return;
            selected = u;
			
            u.Select();
            undoMoveButton.SetActive(false);
			
            //select hex
            hexSelect.SetActive(true);
            // The ring is parented to the unit so it follows its moves. The local yaw is zeroed so
            // the ring does not turn with the unit.
            hexSelect.transform.parent = selected.transform;
            hexSelect.transform.localPosition = Vector3.zero;
            Vector3 angles = hexSelect.transform.localEulerAngles;
            angles.y = 0;
            hexSelect.transform.localEulerAngles = angles;
			
            HideArrows();
            ClearHexes();
            UnitWindow.Show(selected);
            HideArrows();

            // Selecting any non-neutral unit, including an enemy, shows its reach. The
            // move-attack, heal and join builders hide the clickable markers or return early for
            // non-local units.
            if (u.party != eParty.neutral) {
	            BuildHexes();
	            BuildHexesMoveAttack();
	            BuildHexesRange(selected.GetPos());
	            BuildHexesJoin();
            }
        }
	}
	
    /// <summary>
    /// Attack markers named "A" hit from where the unit stands. Any other name is "x;y" in cube
    /// coordinates of the hex to move to first; BuildHexesMoveAttack sets these names.
    /// </summary>
    public virtual void ProcessHexAttack(GameObject go)
    {
        if (!selected) return;
		
        if (go.name != "A") ProcessHexAttackMove(go); else ProcessHexAttackSimple(go);
    }
	
    public virtual void ProcessHexHeal(GameObject go)
    {
        if (!selected) return;

        if (go.name != "A") ProcessHexHealMove(go); else ProcessHexHealSimple(go);
    }

    /// <summary>
    /// Heals the chosen target and clears all previews and the undo button, because a heal cannot
    /// be undone.
    /// </summary>
    public virtual void CommandHeal()
    {
        undoMoveButton.SetActive (false);
        HideArrows();
        ClearHexes();
        InfoWindow.Hide();
        // A GoblinSpirit is passed as the receiver and the target as the acting unit, and the
        // selection moves to the target.
        if (selected.uIdentifier == eUnitIdentifier.GoblinSpirit)
        {
            StartCoroutine(Heal(target, selected, false));
            selected = target;
        }
        else
            StartCoroutine(Heal(selected, target, false));
        target = null;
    }

    /// <summary>
    /// The first click on an adjacent heal marker picks its unit and shows the heal arrow; a second
    /// click on the same marker heals. A marker with no unit on it does nothing.
    /// </summary>
    public virtual void ProcessHexHealSimple(GameObject go)
    {
        if (!selected) return;
        ScrollManager.Cancel();
        if (go == selectedHex) CommandHeal();
        else
        {
            selectedHex = go;
            target = UnitManager.GetUnitAt(Map.World2Cube(go.transform.position));
            if (!target) return;
            ClearHexesRange();
            HideArrows();
            path = null;
            ShowHealArrow(selected.transform.position);
        }
    }

    /// <summary>
    /// The first click previews the walk to the heal position and the heal arrow. A second click on
    /// the same marker moves there and heals (action 1).
    /// </summary>
    public virtual void ProcessHexHealMove(GameObject go)
    {
        if (!selected) return;
        ScrollManager.Cancel();
        if (go == selectedHex) {
            StartCoroutine(CommandMoveAndAction(go, 1));
        }
        else
        {
            selectedHex = go;
            HideArrows();
            UnitWindow.Show();
            // The marker name carries x and y of the cube position to heal from. z comes from the
            // cube rule x+y+z=0, so "2;-1" gives (2,-1,-1).
            string[] cubeXY = go.name.Split(';');
            Vector3 pos = new Vector3(0,0,0);
            pos.x = float.Parse(cubeXY[0]);
            pos.y = float.Parse(cubeXY[1]);
            pos.z = -pos.x -pos.y;
            path = Map.GetPath(selected.GetPos(), pos, selected.type, selected.party, selected);
            if (path == null) selectedHex = null; else
            {
                // Path arrows are drawn in single player. In multiplayer they are drawn for own
                // units (or when showOtherUnitsMove is on) and only during the local player's turn
                // (or when showOtherTurnMove is on).
                if (!MultiplayerGame.instance || ((selected.party == Party.GetLocalPlayerParty() || MultiplayerConfig.showOtherUnitsMove) && (MultiplayerMission.IsCurrentTurnOfLocalPlayer() || MultiplayerConfig.showOtherTurnMove)))
                {
                    Vector3 startPos = selected.transform.position + Vector3.up;
                    int i = 0;
                    // Segment i starts at the previous point (the unit, then path[i-1]), lifted 1
                    // above the terrain there, and points at path[i]. The pitch is zeroed so
                    // arrows lie flat on slopes.
                    for (i=0; i<path.Length && i<arrowMove.Length; i++)
                    {
                        arrowMove[i].SetActive(true);
                        arrowMove[i].transform.position = startPos;
                        float height = Map.GetH(arrowMove[i].transform.position)+1;
                        Vector3 pos2 = arrowMove[i].transform.position;
                        pos2.y = height;
                        arrowMove[i].transform.position = pos2;

                        startPos = Map.Cube2World(path[i]) + Vector3.up;
                        arrowMove[i].transform.LookAt(startPos);
                        int angle = 0;
                        Vector3 angles2 = arrowMove[i].transform.localEulerAngles;
                        angles2.x = angle;
                        arrowMove[i].transform.localEulerAngles = angles2;

                        arrowsVisible = true;
                    }
                    arrowMoveEnd.SetActive(true);
                    // i equals the number of segments drawn, so path[i-1] is the last drawn cell.
                    // It is the path end unless the pool cut the path short.
                    arrowMoveEnd.transform.position = Map.Cube2World(path[i-1]) + Vector3.up;
                }
                ClearHexesRange();
                target = UnitManager.GetUnitAt(Map.World2Cube(go.transform.position));
                // target is read from the marker's own hex, which is the unit to heal, not the hex
                // the unit moves to.
                ShowHealArrow(Map.Cube2World(path[path.Length-1]) + Vector3.up);
            }
        }
    }
    /// <summary>
    /// Same two-click flow as the simple heal. The arrow shows the expected fight result in the
    /// info window before the second click attacks.
    /// </summary>
    public virtual void ProcessHexAttackSimple(GameObject go)
    {
        if (!selected) return;
        ScrollManager.Cancel();
        if (go == selectedHex) CommandAttack();
        else
        {
            selectedHex = go;
            target = UnitManager.GetUnitAt(Map.World2Cube(go.transform.position));
            if (!target) return;
            ClearHexesRange();
            HideArrows();
            path = null;
            ShowAttackArrow(selected.transform.position);
        }
    }
    /// <summary>
    /// The first click previews the path to the attack position and the fight result. A second
    /// click runs the move and then the attack (action 0). The path stays in the field, so the
    /// charge bonus can be read from it.
    /// </summary>
    public virtual void ProcessHexAttackMove(GameObject go)
    {
        if (!selected) return;
        ScrollManager.Cancel();
        if (go == selectedHex) {
            StartCoroutine(CommandMoveAndAction(go, 0));
        }
        else
        {
            selectedHex = go;
            HideArrows();
            UnitWindow.Show ();
            string[] cubeXY = go.name.Split(';');
            Vector3 pos = new Vector3(0,0,0);
            pos.x = float.Parse(cubeXY[0]);
            pos.y = float.Parse(cubeXY[1]);
            pos.z = -pos.x -pos.y;
            path = Map.GetPath(selected.GetPos(), pos, selected.type, selected.party, selected);
            if (path == null) selectedHex = null; else
            {
                if (!MultiplayerGame.instance || ((selected.party == Party.GetLocalPlayerParty() || MultiplayerConfig.showOtherUnitsMove) && (MultiplayerMission.IsCurrentTurnOfLocalPlayer() || MultiplayerConfig.showOtherTurnMove)))
                {
                    Vector3 startPos = selected.transform.position + Vector3.up;
                    int i = 0;
                    for (i=0; i<path.Length && i<arrowMove.Length; i++)
                    {
                        arrowMove[i].SetActive(true);
                        arrowMove[i].transform.position = startPos;
                        float height = Map.GetH(arrowMove[i].transform.position)+1;
                        Vector3 pos2 = arrowMove[i].transform.position;
                        pos2.y = height;
                        arrowMove[i].transform.position = pos2;

                        startPos = Map.Cube2World(path[i]) + Vector3.up;
                        arrowMove[i].transform.LookAt(startPos);
                        int angle = 0;
                        Vector3 angles2 = arrowMove[i].transform.localEulerAngles;
                        angles2.x = angle;
                        arrowMove[i].transform.localEulerAngles = angles2;

                        arrowsVisible = true;
                    }
                    arrowMoveEnd.SetActive(true);
                    arrowMoveEnd.transform.position = Map.Cube2World(path[i-1]) + Vector3.up;
                }
                ClearHexesRange();
                target = UnitManager.GetUnitAt(Map.World2Cube(go.transform.position));
                // path is non-null here, so for cavalry and unicorns ShowAttackArrow reads the
                // charge bonus from this path.
                ShowAttackArrow(path[path.Length-1]);
            }
        }
    }
    /// <summary>
    /// The first click on a join marker picks the squad there and shows the merge hint. The second
    /// click merges the selected unit into that squad and leaves nothing selected.
    /// </summary>
    public virtual void ProcessHexJoin(GameObject go)
    {
        if (!selected) return;
        ScrollManager.Cancel();
        if (go == selectedHex)
        {
            HideArrows();
            ClearHexes();
            InfoWindow.Hide();
            UnitWindow.Hide();
	
            hexSelect.transform.parent = null;
            hexSelect.SetActive(false);
            // The ring was detached above, so it is not lost if the merge removes the selected
            // unit.
            if (selected && target) target.Join(selected);
            target = null;
            selected = null;
        }
        else
        {
            selectedHex = go;
            target = UnitManager.GetUnitAt(Map.World2Cube(go.transform.position));
            if (!target) return;
            HideArrows();
            ShowJoinArrow();
        }
    }

    /// <summary>
    /// Pooled markers are only hidden and can be reused. Join markers are destroyed and the array
    /// is set to null, because BuildHexesJoin makes new ones each time.
    /// </summary>
    public virtual void ClearHexes()
    {
        if (hexes != null) for(int i=0; i<hexes.Length; i++) if (hexes[i].activeSelf) hexes[i].SetActive (false);
        if (hexesH != null) for(int i=0; i<hexesH.Length; i++) if (hexesH[i].activeSelf) hexesH[i].SetActive (false);
        if (hexesAM != null) for(int i=0; i<hexesAM.Length; i++) if (hexesAM[i].activeSelf) hexesAM[i].SetActive (false);
        if (hexesR != null) for(int i=0; i<hexesR.Length; i++) if (hexesR[i].activeSelf) hexesR[i].SetActive (false);
        if (hexesJ != null)
        {
            for(int i=0; i<hexesJ.Length; i++) Destroy(hexesJ[i]);
            hexesJ = null;
        }
    }
    /// <summary>
    /// Marks each free hex the selected unit can reach within MoveRange. A marker sits 1 unit above
    /// the terrain height of its hex.
    /// </summary>
    public virtual void BuildHexes()
    {
        if (!selected) return;
        Vector3[] moveTo = Map.HexesToMove(selected.GetPos(), selected.type, selected.MoveRange(), selected.party, selected);
        if (moveTo == null) return;
        // Pool slot i matches moveTo[i]. An occupied hex leaves its slot unused, and only the
        // first 256 hexes are considered.
        for(int i=0; i<moveTo.Length && i<hexes.Length; i++)
        {
            if (IsFree(moveTo[i]))
            {
                hexes[i].transform.position = Map.Cube2World(moveTo[i]);
                float newH = Map.GetH(hexes[i].transform.position)+1;
                Vector3 pos = hexes[i].transform.position;
                pos.y = newH;
                hexes[i].transform.position = pos;

                // The else belongs to the inner if. When water colouring is off, the tint is not
                // touched and keeps the move colour set in Start.
                if (Map.ShouldUseWaterHexColor())
                if (Map.Get(moveTo[i]) == eMapObject.water)
                    hexes[i].renderer.material.SetColor ("_TintColor", Map.GetWaterHexColor());
                else
                    hexes[i].renderer.material.SetColor ("_TintColor", Map.GetMoveHexColor());
                hexes[i].SetActive(true);
            }
        }
    }
    /// <summary>
    /// Join markers go on the squads of the selected local unit's party next to it that can take in
    /// its soldiers (Unit.CanJoin); they are made new each time and ClearHexes destroys them.
    /// </summary>
    public virtual void BuildHexesJoin()
    {
        if (!selected || !Party.IsLocalPlayerParty(selected) || !selected.CanDoSomething()) return;
        Unit[] units = UnitManager.GetUnitsInRange(selected.GetPos(), 1, 1, selected.party, false, false, null);
        if (units == null) return;
        System.Collections.Generic.List<GameObject> join = new System.Collections.Generic.List<GameObject>();
        foreach (Unit u in units)
            if (u.CanJoin(selected))
            {
                GameObject h = (GameObject)Instantiate(hexJoin, u.transform.position + Vector3.up * 0.1f, hexJoin.transform.rotation);
                h.SetActive(true);
                join.Add(h);
            }
        hexesJ = join.ToArray();
    }
    /// <summary>
    /// Heal version of BuildHexesMoveAttack. It marks every unit the selected local unit can heal,
    /// either from where it stands or after moving. Markers for targets healable without moving are
    /// named "A"; the others are named with the first position found that reaches them.
    /// </summary>
    public virtual void BuildHexesMoveHeal()
    {
        if (!selected.CanDoSomething() || !Party.IsLocalPlayerParty(selected))
        {
            return;
        }

        Vector3[] aPos;
        // A GoblinSpirit, or a unit that cannot move and act, only checks its current hex
        // (aPos[0]).
        if (selected.CanMoveAndAttack() && selected.uIdentifier != eUnitIdentifier.GoblinSpirit)
        {
            Vector3[] reachable = Map.HexesToMove(selected.GetPos(), selected.type, selected.MoveRange(), selected.party, selected);
            if (reachable != null && reachable.Length > 0)
            {
                aPos = new Vector3[reachable.Length + 1];
                for (int i = 0; i < reachable.Length; i++) aPos[i + 1] = reachable[i];
            }
            else aPos = new Vector3[1];
        }
        else
            aPos = new Vector3[1];
        if (aPos == null || aPos.Length < 1) aPos = new Vector3[1];
        aPos[0] = selected.GetPos();

        // Targets reachable without moving fill the first slots of aUnit. That order lets the
        // naming step below tell them apart by index.
        Unit[] unitsFromHere = UnitManager.GetUnitsForHealing(selected.pos, selected.attackRange, selected);
        // Sized to the total unit count, so appending new targets cannot overflow.
        Unit[] aUnit = new Unit[UnitManager.CountAllUnits()];
        int aNUnit = 0;
        if (unitsFromHere != null) aNUnit = unitsFromHere.Length;
        for (int i = 0; i < aNUnit; i++) aUnit[i] = unitsFromHere[i];

        Vector3[] aHPos = new Vector3[aUnit.Length];
        Vector3 posBackup = selected.GetPos();

        // The unit is moved temporarily onto each candidate hex so the range query measures from
        // there. The current hex is never free (the unit stands on it), so it is covered only by
        // unitsFromHere.
        foreach (Vector3 p in aPos)
        {
            if (!IsFree(p)) continue;
            selected.SetPos(p);
            Unit[] units = UnitManager.GetUnitsForHealing(p, selected.attackRange, selected);
            if (units == null || units.Length <= 0) continue;
            foreach (Unit u in units)
            {
                if (!IsInTable(u, aUnit))
                {
                    aUnit[aNUnit] = u;
                    aHPos[aNUnit] = p;
                    aNUnit++;
                }
            }
        }
        // Puts the unit back after the trial positions. Callers rely on its real position being
        // unchanged.
        selected.SetPos(posBackup);

        if (aNUnit < 1) return;
        // At most 32 heal markers can be shown, and the rest are not marked.
        for (int i = 0; i < aNUnit && i < hexesH.Length; i++)
        {
            hexesH[i].transform.position = Map.Cube2World(aUnit[i].GetPos());
            float newH = Map.GetH(hexesH[i].transform.position) + 1.1f;
            Vector3 pos = hexesH[i].transform.position;
            pos.y = newH;
            hexesH[i].transform.position = pos;
            hexesH[i].SetActive(true);
            // name the hex by x,y from the move cube coordinates with "A" if no need move before
            if (unitsFromHere != null && i < unitsFromHere.Length) hexesH[i].name = "A"; else hexesH[i].name = "" + aHPos[i].x + ";" + aHPos[i].y;
            // we use RenderTexture for hexesH layer 9, so can't use Layer MUI_Input "hex".
            if (!Party.IsLocalPlayerParty(selected) ||
                (MultiplayerGame.instance && !MultiplayerMission.IsCurrentTurnOfLocalPlayer()))
                hexesH[i].layer = 1;
            else
                hexesH[i].layer = 9;
        }
    }
    /// <summary>
    /// Marks every enemy the selected unit could attack this turn, from where it stands or from any
    /// free reachable hex, and names each marker as ProcessHexAttack expects. Units that can target
    /// allies first get heal markers.
    /// </summary>
    public virtual void BuildHexesMoveAttack()
    {
        if (!selected) return;
        if (!selected.CanAttack()) return;
        if (selected.CanAttackTargetAllies()) BuildHexesMoveHeal();
        // A unit that can only target allies stops after the heal markers.
        if (!selected.CanAttackTargetEnemies()) return;
        Vector3[] aPos;
        if (selected.CanMoveAndAttack())
        {
            Vector3[] reachable = Map.HexesToMove(selected.GetPos(), selected.type, selected.MoveRange(), selected.party, selected);
            if (reachable != null && reachable.Length > 0)
            {
                aPos = new Vector3[reachable.Length+1];
                for(int i=0; i<reachable.Length; i++) aPos[i+1] = reachable[i];
            }
            else aPos = new Vector3[1];
        }
        else
            aPos = new Vector3[1];
        if (aPos == null || aPos.Length < 1) aPos = new Vector3[1];
        aPos[0] = selected.GetPos();

        // Direct targets fill aUnit first. The later loop adds only units not already listed, so
        // the first position that reaches a target is the one stored in aHPos.
        Unit[] unitsFromHere = UnitManager.GetUnitsInRange(selected.pos, selected.attackRangeMin, selected.attackRange, selected.party, !selected.mortar, true, selected);
        Unit[] aUnit = new Unit[UnitManager.CountAllUnits()];
        int aNUnit = 0;
        if (unitsFromHere != null) aNUnit = unitsFromHere.Length;
        for(int i=0; i<aNUnit; i++) aUnit[i] = unitsFromHere[i];

        Vector3[] aHPos = new Vector3[aUnit.Length];
        Vector3 posBackup = selected.GetPos();

        // The unit is moved temporarily to each candidate hex; line-of-sight rules (unless mortar)
        // are checked from that hex. The real position is restored after the loop.
        foreach(Vector3 p in aPos)
        {
            if (!IsFree(p)) continue;
            selected.SetPos(p);
            Unit[] units = UnitManager.GetUnitsInRange(p, selected.attackRangeMin, selected.attackRange, selected.party, !selected.mortar, true, selected);
            if (units == null || units.Length <= 0) continue;
            foreach(Unit u in units)
            {
                if (!IsInTable(u, aUnit))
                {
                    aUnit[aNUnit] = u;
                    aHPos[aNUnit] = p;
                    aNUnit++;
                }
            }
        }
        selected.SetPos(posBackup);

        if (aNUnit < 1) return;
        // Markers go 1.1 above the target's hex, just above the move markers at +1. Only the first
        // 32 targets get one.
        for(int i=0; i<aNUnit && i<hexesAM.Length; i++)
        {
            hexesAM[i].transform.position = Map.Cube2World(aUnit[i].GetPos());
            float newH = Map.GetH(hexesAM[i].transform.position)+1.1f;
            Vector3 pos = hexesAM[i].transform.position;
            pos.y = newH;
            hexesAM[i].transform.position = pos;
            hexesAM[i].SetActive(true);
            // name the hex by x,y from the move cube coordinates with "A" if no need move before
            if (unitsFromHere != null && i < unitsFromHere.Length) hexesAM[i].name = "A"; else hexesAM[i].name = "" + aHPos[i].x + ";" + aHPos[i].y;
            // we use RenderTexture for hexesH layer 9, so can't use Layer MUI_Input "hex".
            if (!Party.IsLocalPlayerParty(selected) ||
                (MultiplayerGame.instance && !MultiplayerMission.IsCurrentTurnOfLocalPlayer()))
                hexesAM[i].layer = 1;
            else
                hexesAM[i].layer = 9;

        }
    }
    /// <summary>
    /// Linear scan by reference. Unfilled null slots in the array never match a real unit.
    /// </summary>
    bool IsInTable(Unit u, Unit[] a)
    {
        if (a == null) return false;
        foreach(Unit u2 in a) if (u2 == u) return true;
        return false;
    }
    public virtual void ClearHexesAttack()
    {
        if (hexesH != null) for(int i=0; i<hexesH.Length; i++) if (hexesH[i].activeSelf) hexesH[i].SetActive (false);
        if (hexesAM != null) for(int i=0; i<hexesAM.Length; i++) if (hexesAM[i].activeSelf) hexesAM[i].SetActive (false);
    }
    public virtual void ClearHexesRange()
    {
        if (hexesR != null) for(int i=0; i<hexesR.Length; i++) if (hexesR[i].activeSelf) hexesR[i].SetActive (false);
    }

    /// <summary>
    /// Shows the hexes the selected unit could hit from pos, between its minimum and maximum attack
    /// range. ProcessHexMove passes a path end to preview range after the move.
    /// </summary>
    public virtual void BuildHexesRange(Vector3 pos)
    {
        ClearHexesRange();
        if (!selected || !selected.CanAttack() || !selected.CanDoSomething()) return;
        Vector3[] aPos = Map.HexesInRanges(pos, selected.attackRangeMin, selected.attackRange);
        if (aPos == null) return;
        for(int i=0; i<aPos.Length && i<hexesR.Length; i++)
        {
            // A hex is shown only if its terrain type allows attacks, and only if a mortar is
            // firing or pos has line of sight to it.
            if (Map.canAttack[(int) Map.Get(aPos[i])] > 0)
            if (selected.mortar || Map.IsVisible(pos, aPos[i]))
            {
                hexesR[i].transform.position = Map.Cube2World(aPos[i]);
                float newH = Map.GetH(hexesR[i].transform.position)+1;
                Vector3 pos2 = hexesR[i].transform.position;
                pos2.y = newH;
                hexesR[i].transform.position = pos2;
                hexesR[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Free means on the map and not occupied. The selected unit's own hex is therefore not free.
    /// </summary>
    public virtual bool IsFree(Vector3 pos)
    {
        if (!Map.IsValid(pos)) return false;
        return UnitManager.GetUnitAt(pos) == null;
    }
    /// <summary>
    /// The first click on a move marker previews the path; a second click on the same marker moves.
    /// Clicks are ignored while any missile is flying.
    /// </summary>
    public virtual void ProcessHexMove(GameObject h)
    {
        InfoWindow.Hide();
        if (Missile.HaveActiveMissiles()) return;
        if (selected)
        {
            ScrollManager.Cancel();
            if (h == selectedHex) CommandMove();
            else
            {
                selectedHex = h;
                HideArrows();
                UnitWindow.Show ();
                // The path goes from the unit to the clicked hex. A null path clears selectedHex,
                // so the next click starts a new preview.
                path = Map.GetPath(selected.GetPos(), Map.World2Cube(h.transform.position), selected.type, selected.party, selected);
                if (path == null) selectedHex = null; else
                {
                    if (!MultiplayerGame.instance || ((selected.party == Party.GetLocalPlayerParty() || MultiplayerConfig.showOtherUnitsMove) && (MultiplayerMission.IsCurrentTurnOfLocalPlayer() || MultiplayerConfig.showOtherTurnMove)))
                    {
                        Vector3 startPos = selected.transform.position + Vector3.up;
                        int i = 0;
                        for (i = 0; i < path.Length && i < arrowMove.Length; i++)
                        {
                            arrowMove[i].SetActive(true);
                            arrowMove[i].transform.position = startPos;
                            float height = Map.GetH(arrowMove[i].transform.position) + 1f;

                            Vector3 pos = arrowMove[i].transform.position;
                            pos.y = height;
                            arrowMove[i].transform.position = pos;

                            startPos = Map.Cube2World(path[i]) + Vector3.up;
                            arrowMove[i].transform.LookAt(startPos);
                            const int angle = 0;
                            Vector3 angles = arrowMove[i].transform.localEulerAngles;
                            angles.x = angle;
                            arrowMove[i].transform.localEulerAngles = angles;

                            arrowsVisible = true;
                        }
                        arrowMoveEnd.SetActive(true);
                        arrowMoveEnd.transform.position = Map.Cube2World(path[i-1]) + Vector3.up;
                    }
                    // Units that can move and attack see their attack range from the path end.
                    // Other units get no range markers during the preview.
                    if (selected.CanMoveAndAttack()) BuildHexesRange(path[path.Length-1]); else ClearHexesRange();
                }
            }
        }
    }

    /// <summary>
    /// Places the heal arrow on the target and closes the fight info window. Nothing is shown
    /// without a target.
    /// </summary>
    public virtual void ShowHealArrow(Vector3 arrowPos)
    {
        if (!target) return;
        arrowHeal.SetActive(true);
        arrowHeal.transform.position = target.transform.position;
        InfoWindow.Hide();
    }

    /// <summary>
    /// Shows the attack arrow on the target and builds the expected result for the info window from
    /// the same multipliers the attack uses. The text lists the bonuses, HP lost and men lost.
    /// </summary>
    public virtual void ShowAttackArrow(Vector3 arrowPos)
    {
        if (!target) return;
        arrowAttack.SetActive(true);
        arrowAttack.transform.position = target.transform.position;
        float damage = selected.GetUnitDamage(target);
        float heightMul = target.GetHeightMul (selected);
        // Cavalry and unicorns use a charge bonus from the previewed path when one exists. An
        // attack without moving, or any other unit type, asks the unit instead.
        float chargeMul = path != null && (selected.type == eUnitType.calvary || selected.type == eUnitType.unicorn) ? CalculateChargeMulFromPath() : selected.GetChargeMul (target);
        // A charge above 1 ignores the target's defence. Otherwise ranged attackers (range above
        // 1) meet the shield and melee attackers meet the armour.
        float defenceMul = chargeMul > 1 ? 1 : (selected.attackRange > 1 ? target.GetShieldMul(selected) : target.GetArmorMul (selected));
        float pikemanMul = selected.GetPikemanMul(target);
        string info = Trl.Get("tFightResult");
        if (defenceMul < 1) info += "\n" + Trl.Get("tShieldBonus") + ": -" + Mathf.Round((1 - defenceMul)*100) + "%";
        if (heightMul > 1) info += "\n" + Trl.Get("tHeigthBonus") + ": +" + Mathf.Round((heightMul - 1)*100) + "%";
        if (heightMul < 1) info += "\n" + Trl.Get("tHeigthBonus") + ": " + Mathf.Round((heightMul - 1)*100) + "%";
        if (chargeMul > 1) info += "\n" + Trl.Get("tChargeBonus") + ": +" + Mathf.Round((chargeMul - 1)*100) + "%";
        if (chargeMul < 1) info += "\n" + Trl.Get("tPikemanBonus") + ": -" + Mathf.Round((1 - chargeMul)*100) + "%";
        if (pikemanMul > 1) info += "\n" + Trl.Get("tPikemanBonus") + ": +" + Mathf.Round((pikemanMul - 1)*100) + "%";
        // Multipliers are applied in turn. For example, 40 base damage with shield 0.5, height
        // 1.25, charge 1 and pikeman 1 gives 25.
        damage *= defenceMul;
        damage *= heightMul;
        damage *= chargeMul;
        damage *= pikemanMul;
        float hpBefore = target.HP;
        float hpAfter = Mathf.Max(0, target.HP - damage);
        int countBefore = target.count;
        // Men left = ceil(hpAfter / maxHP * maxCount). With maxHP 100 and maxCount 20, hpAfter 35
        // gives ceil(7) = 7; from 12 men that shows "-5".
        int countAfter = (int) Mathf.Ceil(hpAfter/target.GetMaxHP()*target.GetMaxCount());
        info += "\n" + Trl.Get("tHP") + ": -" + Mathf.Round(hpBefore - hpAfter);
        if (countBefore - countAfter > 0) info += "\n" + Trl.Get("tMen") + ": -" + (countBefore - countAfter);
        InfoWindow.Show(info);
    }

    /// <summary>
    /// Charge multiplier for the previewed path. Every path step that points the same way as the
    /// final strike adds a bonus: 0.8 for the first, 0.4 after that. Counting stops once the total
    /// reaches 2.4, so possible values are 1.0, 1.8, 2.2 and 2.6.
    /// </summary>
    public virtual float CalculateChargeMulFromPath()
    {
        // Pikemen take a fixed 0.3 multiplier. The arrow text lists it as a minus percentage.
        if (target.type == eUnitType.pikeman)
            return 0.3f;

        // Terrain whose blockCharge entry is positive cancels the charge.
        if (Map.blockCharge[(int) Map.Get(target.pos)] > 0)
            return 1.0f;

        {
            // chain holds the start cell, then the path cells, then the target, so neighbouring
            // entries give each step's direction.
            Vector3[] chain = new Vector3[path.Length+2];
            chain[path.Length+1] = target.GetPos();
            chain[0] = selected.GetPos();
            for(int i=0; i<path.Length; i++) chain[i+1] = path[i];

            float chargeMul = 1.0f;
            // The strike direction is the step from the last path cell into the target. An empty
            // path gives a two-cell chain, and the loop adds nothing.
            Vector3 strikeDir = chain[path.Length+1]-chain[path.Length];
            // Steps are compared from the end of the path back to the start. Non-matching steps
            // are skipped rather than ending the count; for example, a 3-step straight run gives
            // 1.8, 2.2, then 2.6.
            for(int i=path.Length+1; i>1 && chargeMul < 2.4f; i--)
            if (strikeDir == chain[i-1]-chain[i-2])
            {
                chargeMul += chargeMul <= 1 ? 0.8f : 0.4f;
            }

            return chargeMul;
        }
    }

    /// <summary>
    /// Reuses the attack arrow, placed above the selected unit and pointing at the squad to join,
    /// and shows the merge hint.
    /// </summary>
    public virtual void ShowJoinArrow()
    {
        if (!target) return;
        arrowAttack.SetActive(true);
        arrowAttack.transform.position = selected.transform.position + Vector3.up;
        arrowAttack.transform.LookAt(target.transform.position);
        string info = Trl.Get("tMergeUnits");
        InfoWindow.Show(info);
    }

    /// <summary>
    /// Hides every arrow and clears arrowsVisible. This must be called before redrawing a preview,
    /// because the arrow objects are shared.
    /// </summary>
    public virtual void HideArrows()
    {
        arrowsVisible = false;
        arrowAttack.SetActive(false);
        arrowHeal.SetActive(false);
        arrowMoveEnd.SetActive(false);
        foreach(GameObject go in arrowMove) go.SetActive(false);
    }

    /// <summary>
    /// Runs the previewed path for the selected unit as a local command.
    /// </summary>
    public virtual void CommandMove()
    {
        StartCoroutine(CommandMove(selected, path, false));
    }

    /// <summary>
    /// Moves u along _path. Local moves send the command before moving and the final position
    /// after; remote moves only play it. During the move busy is set and the selection's markers
    /// are hidden. If u is still selected, they are rebuilt from its new position afterwards.
    /// </summary>
    public virtual IEnumerator CommandMove(Unit u, Vector3[] _path, bool remote)
    {
        // Local commands are refused for units of other parties, and in multiplayer when it is not
        // the local player's turn.
        if (!remote && u)
            if (!Party.IsLocalPlayerParty(u) ||
                (MultiplayerGame.instance && !MultiplayerMission.IsCurrentTurnOfLocalPlayer()))
                yield break;
        if (u == selected)
        {
            HideArrows();
            ClearHexes();
            selectedHex = null;
        }
        if (u && _path != null)
        {
            busy = true;
            // Starts now but shows the undo button only after busy clears at the end of the move.
            // Remote moves get no undo.
            if (!remote) StartCoroutine(PrepareUndoMove());
            if (u == selected)
                hexSelect.SetActive(false);
            // The unit is kept in a separate reference so the finish message is sent only if the
            // unit still exists after moving. Unity's null check catches a destroyed unit.
            Unit uCmd = u;
            if (!remote && MultiplayerGame.instance)
                MultiplayerGame.instance.SendCommandMove(u, _path);
            // The move coroutine is awaited, so busy spans the whole walk.
            yield return StartCoroutine(u.Move(_path));
            if (!remote && uCmd && MultiplayerGame.instance)
                MultiplayerGame.instance.SendFinishMove(uCmd, Map.World2Cube(uCmd.transform.position),
                                                        uCmd.transform.eulerAngles.y);
            busy = false;
            if (u == selected)
            {
                HideArrows();
                InfoWindow.Hide();
                UnitWindow.Show(u);
                hexSelect.SetActive(true);
                BuildHexes();
                BuildHexesMoveAttack();
                BuildHexesRange(u.GetPos());
                BuildHexesJoin();
            }
        }
    }

    /// <summary>
    /// Replays another player's move here. Pending finishes are applied first, so the earlier unit
    /// is at its confirmed place before this one starts.
    /// </summary>
    public virtual void OnRemoteCommandMove(Unit u, Vector3[] _path)
    {
        if (!u) return;
        StepDelayedRemoteFinish(true);
        StartCoroutine(CommandMove(u, _path, true));
        MultiplayerMission.OnRemoteCommandMove(u, _path);
    }
    /// <summary>
    /// Stores the final position and heading instead of applying them, giving the replayed move
    /// time to end. Any earlier pending finish is flushed first, so only one is held per kind.
    /// </summary>
    public virtual void OnRemoteFinishMove(Unit u, Vector3 pos, float dir)
    {
        if (!u) return;
        StepDelayedRemoteFinish(true);
        delayedRemoteFinishMoveUnit = u;
        delayedRemoteFinishMovePos = pos;
        delayedRemoteFinishMoveDir = dir;
        delayedRemoteFinishMoveTime = Time.unscaledTime;
    }

    /// <summary>
    /// Applies held finish messages. With immediate true all are applied now; otherwise each waits
    /// until 1.5 seconds of unscaled time have passed since it arrived. Move finishes snap the unit
    /// to its final cell and heading, while attack and heal finishes call the unit's finish method.
    /// Units that are no longer alive are skipped, but the slot is still cleared.
    /// </summary>
    public virtual void StepDelayedRemoteFinish(bool immediate)
    {
        // The three kinds are handled one after another, so one call can apply a move, an attack
        // and a heal finish together.
        if (delayedRemoteFinishMoveUnit != null)
        if (immediate || Time.unscaledTime - delayedRemoteFinishMoveTime > 1.5f)
        {
            if (delayedRemoteFinishMoveUnit.IsAlive())
                delayedRemoteFinishMoveUnit.TeleportTo(delayedRemoteFinishMovePos,
                                                       delayedRemoteFinishMoveDir);
            delayedRemoteFinishMoveUnit = null;
            delayedRemoteFinishMovePos = Vector3.zero;
            delayedRemoteFinishMoveDir = 0.0f;
            delayedRemoteFinishMoveTime = 0.0f;
        }
        if (delayedRemoteFinishAttackUnit != null)
        if (immediate || Time.unscaledTime - delayedRemoteFinishAttackTime > 1.5f)
        {
            if (delayedRemoteFinishAttackUnit.IsAlive())
                delayedRemoteFinishAttackUnit.FinishAttack();
            delayedRemoteFinishAttackUnit = null;
            delayedRemoteFinishAttackTime = 0.0f;
        }
        if (delayedRemoteFinishHealUnit != null)
        if (immediate || Time.unscaledTime - delayedRemoteFinishHealTime > 1.5f)
        {
            if (delayedRemoteFinishHealUnit.IsAlive())
                delayedRemoteFinishHealUnit.FinishHealOther();
            delayedRemoteFinishHealUnit = null;
            delayedRemoteFinishHealTime = 0.0f;
        }
    }

    /// <summary>
    /// Runs the previewed path, then attacks (action 0) or heals (action 1) the unit on the clicked
    /// marker. The target is read before the move, because the marker names the target's hex. No
    /// undo is prepared.
    /// </summary>
    public virtual IEnumerator CommandMoveAndAction(GameObject go, int action)
    {
        if (selected)
            if (!Party.IsLocalPlayerParty(selected) ||
                (MultiplayerGame.instance && !MultiplayerMission.IsCurrentTurnOfLocalPlayer()))
                yield break;
        // The clicked marker sits on the target's hex, so the lookup finds the unit to act on.
        target = UnitManager.GetUnitAt(Map.World2Cube(go.transform.position));
        HideArrows();
        ClearHexes();
        if (selected && path != null)
        {
            busy = true;
            hexSelect.SetActive(false);
            Unit uCmd = selected;
            if (MultiplayerGame.instance) MultiplayerGame.instance.SendCommandMove(selected, path);
            yield return StartCoroutine(selected.Move(path));
            if (uCmd && MultiplayerGame.instance) MultiplayerGame.instance.SendFinishMove(uCmd, Map.World2Cube(uCmd.transform.position),
                                                        uCmd.transform.eulerAngles.y);
            busy = false;
            HideArrows();
            if (selected)
            {
                InfoWindow.Hide();
                UnitWindow.Show(selected);
                hexSelect.SetActive(true);
            }
            // The action runs after the move even if the selection changed; CommandAttack and
            // CommandHeal check their own inputs.
            if (action == 0) CommandAttack(); else CommandHeal();
		}
    }

    /// <summary>
    /// Hides the first attack marker within a squared distance of 5 (about 2.24 world units) of the
    /// unit, such as the marker over a unit that just died.
    /// </summary>
    public static void ClearHexAttackNearUnit(Unit unit)
    {
        if (instance.hexesAM == null) return;
        foreach(GameObject h in instance.hexesAM)
        {
            if ((unit.transform.position - h.transform.position).sqrMagnitude < 5)
            {
                h.SetActive (false);
                break;
            }
        }
    }

    /// <summary>
    /// Hides the undo button without touching the stored undo data.
    /// </summary>
    public static void ClearUndoMove()
    {
        instance.undoMoveButton.SetActive(false);
    }

    /// <summary>
    /// Stores the unit's pre-move state right away, then waits for the move to end before showing
    /// the undo button. The button never appears in the tutorial, and it is skipped once after
    /// DisableNextUndo.
    /// </summary>
    public virtual IEnumerator PrepareUndoMove()
    {
        if (Tutorial.tutorial) yield break;
        // Runs before the first yield, so the unit's position is captured before Move changes it.
        selected.PrepareUndoMove();
        while (busy) yield return null;
        if (disableNextUndo)
        {
            disableNextUndo = false;
            yield break;
        }
        undoMoveButton.SetActive(true);
    }

    /// <summary>
    /// Restores the selected unit to its stored pre-move cell, heading and move range.
    /// </summary>
    public virtual void UndoMove()
    {
        if (!selected) return;
        UndoMove(selected, selected.GetUndoPos(), selected.GetUndoDir(), selected.GetUndoMoveRange(), false);
    }

    /// <summary>
    /// Moves u back to uPos with heading uDir and move range uRange. Local undos are sent to the
    /// other players. If u is selected, its markers are rebuilt for the restored state.
    /// </summary>
    public virtual void UndoMove(Unit u, Vector3 uPos, float uDir, int uRange, bool remote)
    {
        if (!remote) undoMoveButton.SetActive(false);
        if (u == selected)
        {
            InfoWindow.Hide();
            HideArrows();
            ClearHexes();
        }
        if (u)
        {
            if (!remote && MultiplayerGame.instance)
                MultiplayerGame.instance.SendCommandUndoMove(u, uPos, uDir, uRange);
            u.UndoMove(uPos, uDir, uRange);
            if (u == selected)
            {
                BuildHexes();
                UnitWindow.Show(u);
                BuildHexesMoveAttack();
                BuildHexesRange(u.GetPos());
            }
        }
    }

    /// <summary>
    /// Replays another player's undo. Pending finishes are flushed first, so the undo starts from
    /// the confirmed position.
    /// </summary>
    public virtual void OnRemoteCommandUndoMove(Unit u, Vector3 uPos, float uDir, int uRange)
    {
        if (!u) return;
        StepDelayedRemoteFinish(true);
        UndoMove(u, uPos, uDir, uRange, true);
        MultiplayerMission.OnRemoteCommandUndoMove(u, uPos);
    }

    /// <summary>
    /// Attacks the chosen target and clears previews and the undo button, because an attack cannot
    /// be undone.
    /// </summary>
    public virtual void CommandAttack()
    {
        undoMoveButton.SetActive (false);
        HideArrows();
        ClearHexes();
        InfoWindow.Hide();
        if (selected && target)
            StartCoroutine(Fight(selected, target, false));
        target = null;
	}

    /// <summary>
    /// Runs one attack. busy stays set for the attack time the unit reports rather than for the
    /// attack coroutine itself. The finish is sent after that time. If the selected unit took part,
    /// its markers are redrawn, or the selection is dropped if it died.
    /// </summary>
    public virtual IEnumerator Fight(Unit attacker, Unit defender, bool remote)
    {
        if (!remote && MultiplayerGame.instance)
            MultiplayerGame.instance.SendCommandAttack(attacker, defender);
        busy = true;
        // Not awaited. The fixed wait below sets the pace, so the finish message goes out after
        // GetAttackTime even if the animation runs longer.
        StartCoroutine(attacker.Attack(defender, remote));
        if (attacker == selected)
            hexSelect.SetActive(false);
        yield return new WaitForSeconds(attacker.GetAttackTime(defender));
        busy = false;
        if (!remote && MultiplayerGame.instance)
            MultiplayerGame.instance.SendFinishAttack(attacker);
        // Only the move and join markers are rebuilt for an attacking selection. Attack and range
        // markers come back only when the selected unit was the defender.
        if (attacker == selected || defender == selected)
        {
            UnitWindow.Show(selected);
            if (!selected.IsAlive())
            {
                CommandUnselect();
                yield break;
            }
            hexSelect.SetActive(true);
            if (attacker == selected)
                HideArrows();
            BuildHexes();
            if (defender == selected)
            {
                BuildHexesMoveAttack();
                BuildHexesRange(selected.GetPos());
            }
            BuildHexesJoin();
        }
    }
    /// <summary>
    /// Replays another player's attack after flushing held finishes. Invalid units are ignored.
    /// </summary>
    public virtual void OnRemoteCommandAttack(Unit attacker, Unit defender)
    {
        if (!attacker || !defender) return;
        StepDelayedRemoteFinish(true);
        StartCoroutine(Fight(attacker, defender, true));
        MultiplayerMission.OnRemoteCommandAttack(attacker, defender);
    }
    /// <summary>
    /// Holds the attack finish for StepDelayedRemoteFinish, after applying any older held finish.
    /// </summary>
    public virtual void OnRemoteFinishAttack(Unit u)
    {
        if (!u) return;
        StepDelayedRemoteFinish(true);
        delayedRemoteFinishAttackUnit = u;
        delayedRemoteFinishAttackTime = Time.unscaledTime;
    }

    /// <summary>
    /// Heal version of Fight, with the same busy, send and refresh rules.
    /// </summary>
    public virtual IEnumerator Heal(Unit attacker, Unit defender, bool remote)
    {
        if (!remote && MultiplayerGame.instance)
            MultiplayerGame.instance.SendCommandHeal(attacker, defender);
        busy = true;
        StartCoroutine(attacker.HealOther(defender, remote));
        if (attacker == selected)
            hexSelect.SetActive(false);
        // A heal always holds busy for 1 second, whatever the heal animation takes.
        yield return new WaitForSeconds(1);
        busy = false;
        if (!remote && MultiplayerGame.instance)
            MultiplayerGame.instance.SendFinishHeal(attacker);
        if (attacker == selected || defender == selected)
        {
            UnitWindow.Show(selected);
            if (!selected.IsAlive())
            {
                CommandUnselect();
                yield break;
            }
            hexSelect.SetActive(true);
            if (attacker == selected)
                HideArrows();
            BuildHexes();
            if (defender == selected)
            {
                BuildHexesMoveAttack();
                BuildHexesRange(selected.GetPos());
            }
            BuildHexesJoin();
        }
    }
    /// <summary>
    /// Replays another player's heal after flushing held finishes.
    /// </summary>
    public virtual void OnRemoteCommandHeal(Unit attacker, Unit defender)
    {
        if (!attacker || !defender) return;
        StepDelayedRemoteFinish(true);
        StartCoroutine(Heal(attacker, defender, true));
        MultiplayerMission.OnRemoteCommandHeal(attacker, defender);
    }
    /// <summary>
    /// Holds the heal finish for StepDelayedRemoteFinish, after applying any older held finish.
    /// </summary>
    public virtual void OnRemoteFinishHeal(Unit u)
    {
        if (!u) return;
        StepDelayedRemoteFinish(true);
        delayedRemoteFinishHealUnit = u;
        delayedRemoteFinishHealTime = Time.unscaledTime;
    }

    /// <summary>
    /// Static entry point that assumes the manager exists.
    /// </summary>
    public static void Unselect()
    {
        instance.CommandUnselect();
    }

    /// <summary>
    /// Clears the whole selection state: markers, arrows, undo button, ring, target and both
    /// windows. The ring is detached so it does not stay attached to the old unit.
    /// </summary>
    public virtual void CommandUnselect()
    {
        HideArrows();
        ClearHexes();
        undoMoveButton.SetActive (false);
        if (hexSelect)
        {
            hexSelect.SetActive(false);
            hexSelect.transform.parent = null;
        }
        selected = null;
        target = null;

        // unselect
        InfoWindow.Hide();
        UnitWindow.Hide();
    }

    /// <summary>
    /// Moves the camera to the selected unit, if there is one.
    /// </summary>
    public virtual void CenterOnSelected()
    {
        if (selected) CameraMove.LookAt(selected.transform.position);
    }

    /// <summary>
    /// Drops the selection if the dying unit was selected. The ring is detached from it so Unity
    /// does not destroy the ring along with the unit.
    /// </summary>
    public static void OnDestroyingUnit(Unit u)
    {
        if (instance && u == selected) Unselect();
        if (instance && instance.hexSelect && instance.hexSelect.transform.parent == u.gameObject.transform) instance.hexSelect.transform.parent = null;
    }
	
    /// <summary>
    /// Turns the selected unit to one of six hex directions. A dir from -6 upward wraps into 0..5:
    /// -1 becomes 5 and 8 becomes 2.
    /// </summary>
    public virtual void TurnSelected(int dir)
    {
        if (dir < 0) dir += 6;
        dir %= 6;
        // Six flat offsets, one for each hex side. They are scaled by 5 so the look-at point is
        // well away from the unit.
        Vector3[] turn = new Vector3[]{ new Vector3(1,0,0), new Vector3(1,0,-2), new Vector3(-1,0,-2), new Vector3(-1,0,0), new Vector3(-1,0,2), new Vector3(1,0,2) };
        if (!selected) return;
        selected.TurnTo(selected.transform.position + turn[dir]*5);
    }

    /// <summary>
    /// Finishes only when no missile is in flight. The turn change and each AI party wait on it.
    /// </summary>
    public virtual IEnumerator WaitFinishTurn()
    {
        while (Missile.HaveActiveMissiles()) yield return null;
    }

    /// <summary>
    /// Plays every AI party in a fixed order: rage, friend, enemy, unprovoked creatures, aggressive
    /// creatures. Each waits for missiles to land before the next starts. The camera position is
    /// saved before and restored after, and a counter shows which unit is acting.
    /// </summary>
    public virtual IEnumerator AITurn()
    {
        CameraMove.SavePos();
        undoMoveButton.SetActive(false);
        ingameUI.SetActive(false);
        enemyTurnText.gameObject.SetActive(true);

        // The mission is told whose turn it is before any of that party's units act.
        Mission.SetTurnOfAIParty(eParty.rage);
        Unit[] aU = UnitManager.GetUnits(eParty.rage);
        int j = 1;
        if (aU != null)
        {
            // Rage units act in list order, without the nearest-neighbour reordering the later
            // parties use.
            foreach(Unit u in aU)
            {
                enemyTurnText.text = Trl.Get("tRageTurn") + "\n" + j + " / " + aU.Length;
                j++;
                yield return StartCoroutine(UnitTurn(u));
                TurnToBiggestThreat(u);
            }
        }
        yield return StartCoroutine(WaitFinishTurn());

        Mission.SetTurnOfAIParty(eParty.friend);
        aU = UnitManager.GetUnits(eParty.friend);
        if (aU != null)
        for(int i=0; i < aU.Length; i++)
        {
            Unit u = aU[i];
            enemyTurnText.text = Trl.Get("tFriendTurn") + "\n" + (i+1) + " / " + aU.Length;
            yield return StartCoroutine(UnitTurn(u));
            TurnToBiggestThreat(u);
            // After each unit, the nearest visible unit of the same party still to act is swapped
            // into the next slot. Turns then move across the map in short steps instead of
            // jumping.
            int nearest = FindNearest(aU, i);
            if (nearest > i+1)
            {
                u = aU[nearest];
                aU[nearest] = aU[i+1];
                aU[i+1] = u;
            }
        }
        yield return StartCoroutine(WaitFinishTurn());

        // Visibility is refreshed before the enemy party acts. This affects FindNearest, which
        // skips invisible units, and the camera choices.
        UnitManager.UpdateVisibility();
        Mission.SetTurnOfAIParty(eParty.enemy);
        aU = UnitManager.GetUnits(eParty.enemy);
        if (aU != null)
        for(int i=0; i < aU.Length; i++)
        {
            Unit u = aU[i];
            enemyTurnText.text = Trl.Get("tEnemyTurn") + "\n" + (i+1) + " / " + aU.Length;
            yield return StartCoroutine(UnitTurn(u));
            TurnToBiggestThreat(u);
            int nearest = FindNearest(aU, i);
            if (nearest > i+1)
            {
                u = aU[nearest];
                aU[nearest] = aU[i+1];
                aU[i+1] = u;
            }
        }
        yield return StartCoroutine(WaitFinishTurn());

        // Creature parties reorder like the others but do not call TurnToBiggestThreat.
        Mission.SetTurnOfAIParty(eParty.creatureUnprovoked);
        aU = UnitManager.GetUnits(eParty.creatureUnprovoked);
        if (aU != null)
        for(int i=0; i < aU.Length; i++)
        {
            Unit u = aU[i];
            enemyTurnText.text = Trl.Get("tCreatureTurn") + "\n" + (i+1) + " / "+ aU.Length;
            yield return StartCoroutine(UnitTurn(u));
            int nearest = FindNearest(aU, i);
            if (nearest > i+1)
            {
                u = aU[nearest];
                aU[nearest] = aU[i+1];
                aU[i+1] = u;
            }
        }
        yield return StartCoroutine(WaitFinishTurn());

        Mission.SetTurnOfAIParty(eParty.creatureAggressive);
        aU = UnitManager.GetUnits(eParty.creatureAggressive);
        if (aU != null)
        for(int i=0; i < aU.Length; i++)
        {
            Unit u = aU[i];
            enemyTurnText.text = Trl.Get("tCreatureTurn") + "\n" + (i+1) + " / "+ aU.Length;
            yield return StartCoroutine(UnitTurn(u));
            int nearest = FindNearest(aU, i);
            if (nearest > i+1)
            {
                u = aU[nearest];
                aU[nearest] = aU[i+1];
                aU[i+1] = u;
            }
        }
        yield return StartCoroutine(WaitFinishTurn());

        enemyTurnText.gameObject.SetActive(false);
        // Leaves one second before the camera goes back to where the player had it.
        yield return new WaitForSeconds(1);
        CameraMove.RestorePos();
    }

    /// <summary>
    /// Returns the index of the visible unit after index that is closest to units[index], or -1 if
    /// there is none or index is the last slot.
    /// </summary>
    public virtual int FindNearest(Unit[] units, int index)
    {
        if (index < 0 || index >= units.Length-1) return -1;
        int nearest = -1;
        // Squared distance is used, so only units closer than 100 world units (100 squared =
        // 10000) can be chosen.
        int bestDist = 10000;
        for(int j = index+1; j < units.Length; j++)
        {
            if (!units[j].IsVisible()) continue;
            float dist = (units[index].transform.position - units[j].transform.position).sqrMagnitude;
            if (dist < bestDist)
            {
                bestDist = (int) dist;
                nearest = j;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Flee behaviour. If the nearest enemy is within view range, the unit moves to the reachable
    /// hex farthest from that enemy. Otherwise it stays put.
    /// </summary>
    public virtual IEnumerator CivilTurn(Unit u)
    {
        Unit closestEnemy = UnitManager.FindNearestUnitForCivil(u.GetPos(), u.party);
        if (!closestEnemy) yield break;
        if (Map.Distance(closestEnemy.GetPos(), u.GetPos()) > u.viewRange) yield break;
        bool lookAt = u.IsVisible();
        Vector3[] reachable = Map.HexesToMove(u.GetPos(), u.type, u.MoveRange(), u.party, u);
        Vector3[] aPos;
        if (reachable != null)
        {
            aPos = new Vector3[reachable.Length+1];
            for(int i=0; i<reachable.Length; i++) aPos[i+1] = reachable[i];
        }
        else
            aPos = new Vector3[1];
        aPos[0] = u.GetPos();

        Vector3 bestPos = aPos[0];
        float maxEnemyDistance = -1;
        // The current hex (index 0) is always considered even though the unit occupies it. The
        // strict > keeps the earlier hex on ties, so staying put wins a tie.
        for(int i=0; i<aPos.Length; i++)
            if (IsFree(aPos[i]) || i == 0)
        {
            Vector3 pos = aPos[i];
            int enemyDistance = Map.Distance(pos, closestEnemy.GetPos());
            if (enemyDistance > maxEnemyDistance)
            {
                bestPos = pos;
                maxEnemyDistance = enemyDistance;
            }
        }
        if (bestPos != u.GetPos())
        {
            Vector3[] pathForMove = Map.GetPath(u.GetPos(), bestPos, u.type, u.party, u);
            if (!CheckUnitPath(u, pathForMove)) yield break;
            if (lookAt) CameraMove.LookAt(u.transform.position*0.3f + 0.7f*Map.Cube2World(bestPos));
            yield return StartCoroutine(u.Move(pathForMove));
        }
    }

    /// <summary>
    /// A healer moves to the first hex (its own hex first) from which someone can be healed and
    /// heals the first unit listed. With no one to heal, a lane unit follows its waypoints; other
    /// healers head toward a unit to heal or the nearest unit.
    /// </summary>
    public virtual IEnumerator HealerTurn(Unit u)
    {
        bool lookAt = u.IsVisible();
        Vector3[] reachable = Map.HexesToMove(u.GetPos(), u.type, u.MoveRange(), u.party, u);
        Vector3[] aPos;
        if (reachable != null)
        {
            aPos = new Vector3[reachable.Length+1];
            for(int i=0; i<reachable.Length; i++) aPos[i+1] = reachable[i];
        }
        else
            aPos = new Vector3[1];
        aPos[0] = u.GetPos();

        Vector3 bestPos = aPos[0];
        Unit bestUnit = null;
        Vector3 pos = aPos[0];
        {
            // Candidates are tried in order with the unit temporarily placed on each one, and the
            // search stops at the first hex with a healable unit. It does not look for the closest
            // or best patient.
            for(int i=0; i<aPos.Length; i++)
                if (IsFree(aPos[i]) || i == 0)
            {
                pos = aPos[i];
                u.SetPos(aPos[i]);
                Unit[] aUnits = UnitManager.GetUnitsForHealing(pos, u.attackRange, u);
                if (aUnits != null && aUnits.Length > 0)
                {
                    bestUnit = aUnits[0];
                    bestPos = pos;
                    break;
                }
            }
            // Puts the healer back on its real hex before any path is computed.
            u.SetPos(aPos[0]);
        }
        if (bestUnit)
        {
            if (bestPos != u.GetPos())
            {
                Vector3[] pathForMove = Map.GetPath(u.GetPos(), bestPos, u.type, u.party, u);
                if (!CheckUnitPath(u, pathForMove)) yield break;
                if (lookAt) CameraMove.LookAt(u.transform.position*0.3f + 0.7f*Map.Cube2World(bestPos));
                yield return StartCoroutine(u.Move(pathForMove));
            }

            if (lookAt) CameraMove.LookAt((u.transform.position + bestUnit.transform.position)/2);
            yield return StartCoroutine(u.HealOther(bestUnit, false));
        }
        else
        {
            // No one to heal is nearby, follow the lane
            if (u.AIsetting == eAIType.lane)
            {
                Vector3 waypointPos = WaypointManager.FindBestMovePos(u);
                Vector3[] pathForMove = Map.GetPath(u.GetPos(), waypointPos, u.type, u.party, u);
                if (!CheckUnitPath(u, pathForMove)) yield break;
                if (lookAt) CameraMove.LookAt(u.transform.position*0.5f + 0.5f*Map.Cube2World(pathForMove[Mathf.Min(2, pathForMove.Length-1)]));
                yield return StartCoroutine(u.Move(pathForMove));
            }
            else
            {
                // No one to heal is nearby, try to get near to another unit
                Unit[] units = UnitManager.GetUnitsForHealing(pos, 22, u);
                // Falls back to FindNearestUnit with false, then true, as the fourth argument when
                // nobody to heal is found within range 22.
                if (units != null) bestUnit = units[0];
                else bestUnit = UnitManager.FindNearestUnit(u.GetPos(), u.type, u.party, false, u.IsFlying());
                if (!bestUnit)
                    bestUnit = UnitManager.FindNearestUnit(u.GetPos(), u.type, u.party, true, u.IsFlying());
                if (bestUnit)
                {
                    Vector3[] pathForMove = Map.GetPath(u.GetPos(), bestUnit.GetPos(), u.type, u.party, u);
                    if (!CheckUnitPath(u, pathForMove)) yield break;
                    if (lookAt && pathForMove != null && pathForMove.Length > 0) CameraMove.LookAt(u.transform.position*0.5f + 0.5f*Map.Cube2World(pathForMove[Mathf.Min(2, pathForMove.Length-1)]));
                    yield return StartCoroutine(u.Move(pathForMove));
                }
            }
        }
    }

    /// <summary>
    /// Swaps the attacker's farthest defender into slot 0, keeping the rest in place. A second call
    /// on the same array leaves it as it is.
    /// </summary>
    void MoveFurthestTargetToFront(Unit attacker, Unit[] defenders)
    {
        if (defenders == null || defenders.Length <= 1) return;

        int furthest = -1;
        int furthestSqrMagnitude = -1;
        for (int j = 0; j < defenders.Length; j++)
        {
            float sqrMagnitude = (defenders[j].transform.position - attacker.transform.position).sqrMagnitude;
            if (sqrMagnitude > furthestSqrMagnitude)
            {
                furthest = j;
                furthestSqrMagnitude = (int) sqrMagnitude;
            }
        }

        // With at least two defenders, furthest is at least 0 by this point, because the first
        // squared distance beats -1.
        Unit backup = defenders[0];
        defenders[0] = defenders[furthest];
        defenders[furthest] = backup;
    }

    /// <summary>
    /// One AI unit's turn, chosen by its AIsetting. Civil units flee. Runners first walk toward a
    /// waypoint. Healers heal and units with zero attack flee. Units that cannot move and attack,
    /// or have range above 4, fire from where they stand if they can. All others pick the reachable
    /// hex that gives the most damage, and fall back to chasing or lane-following when no target is
    /// in view.
    /// </summary>
    public virtual IEnumerator UnitTurn(Unit u)
    {
        // Inactive units, units that cannot act and PassTurn units are skipped entirely.
        if (u && u.gameObject.activeSelf && u.CanDoSomething() && u.AIsetting != eAIType.PassTurn)
        {
            if (u.AIsetting == eAIType.civil)
			{
			    yield return StartCoroutine(CivilTurn(u));
                yield break;
            }
            bool lookAt = u.IsVisible();
            // A runner moves toward its waypoint and then carries on with the checks below, so it
            // may still attack from where it ends up.
            if (u.AIsetting == eAIType.runner || u.AIsetting == eAIType.runnerHoldPosition)
            {
                Vector3 waypointPos = WaypointManager.FindBestMovePos(u);
                path = Map.GetPath(u.GetPos(), waypointPos, u.type, u.party, u);
                if (CheckUnitPath(u, path))
                {
                    if (lookAt) CameraMove.LookAt(u.transform.position*0.5f + 0.5f*Map.Cube2World(path[Mathf.Min(2, path.Length-1)]));
                    yield return StartCoroutine(u.Move(path));
                }
            }

            // A negative move range makes every later CheckUnitPath fail, so these units never
            // move again this turn.
            if (u.AIsetting == eAIType.neverMove || u.AIsetting == eAIType.runnerHoldPosition) u.moveRange = -1;
            // Negative attack or a transferHealth scroll marks a healer. Zero attack marks a unit
            // that only flees.
            if (u.attack < 0 || u.attackScroll == eScroll.transferHealth)
            {
                yield return StartCoroutine(HealerTurn(u));
                yield break;
            }
            if (u.attack == 0)
            {
                yield return StartCoroutine(CivilTurn(u));
                yield break;
            }

            // Static shooters try their current hex first. If nothing valid is in range, they go
            // on to the position search, where their move range still applies.
            if (!u.CanMoveAndAttack() || u.attackRange > 4 || u.AIsetting == eAIType.LineOfSightRunner)
            {
                Unit[] unitsInRange = UnitManager.GetUnitsInRange(u.GetPos(), u.attackRangeMin, u.attackRange, u.party, !u.mortar, true, u);
                if (unitsInRange != null)
                {
                    if (u.IsMultiattack())
                    {
                        // Move the furthest target to the front
                        MoveFurthestTargetToFront(u, unitsInRange);

                        if (lookAt) CameraMove.LookAt((u.transform.position + unitsInRange[0].transform.position)/2);
                        yield return StartCoroutine(FightAI(u, unitsInRange));

                        yield break;
                    }

                    Unit bestTarget = FindBestTarget(u, unitsInRange);
                    if (bestTarget)
                    {
                        if (lookAt) CameraMove.LookAt((u.transform.position + bestTarget.transform.position)/2);
                        yield return StartCoroutine(FightAI(u, bestTarget));
                        yield break;
                    }
                }
            }

            // The candidate list is the current hex followed by every hex the unit can reach.
            Vector3[] reachable = Map.HexesToMove(u.GetPos(), u.type, u.MoveRange(), u.party, u);
            Vector3[] aPos;
            if (reachable != null)
            {
                aPos = new Vector3[reachable.Length+1];
                for(int i=0; i<reachable.Length; i++) aPos[i+1] = reachable[i];
            }
            else
                aPos = new Vector3[1];
            aPos[0] = u.GetPos();

            Vector3 bestPos = aPos[0];
            Unit bestUnit = null;
            {
                float bestDamage = -1;
                // Each free candidate is tested with the unit placed there. Strict > keeps the
                // first hex on equal damage, and the current hex is checked first.
                for(int i=0; i<aPos.Length; i++)
                    if (IsFree(aPos[i]) || i == 0)
                {
                    Vector3 pos = aPos[i];
                    u.SetPos(aPos[i]);
                    Unit[] aUnits = UnitManager.GetUnitsInRange(pos, u.attackRangeMin, u.attackRange, u.party, !u.mortar, true, u);
                    if (aUnits != null && aUnits.Length > 0)
                    {
                        // FindBestTarget filters by view range from u.GetPos(). Putting the unit
                        // back on its real hex during that call measures view range from where it
                        // starts, not from the candidate.
                        u.SetPos(aPos[0]);
                        Unit newBestUnit = FindBestTarget(u, aUnits);
                        u.SetPos(aPos[i]);
                        if (newBestUnit)
                        {
                            float damage = newBestUnit.GetTakenDamage(u.GetUnitDamage(newBestUnit), u);
                            if (damage > bestDamage)
                            {
                                bestUnit = newBestUnit;
                                bestPos = pos;
                                bestDamage = damage;
                            }
                        }
                    }
                }
                u.SetPos(aPos[0]);

                // If no target was found, the best one is beyond view range, or the unit is a
                // LineOfSightRunner, it falls back to chasing the nearest unit or following its
                // lane. It does not attack in this case.
                if (!bestUnit || Map.Distance(bestUnit.GetPos(), u.GetPos()) > u.viewRange || u.AIsetting == eAIType.LineOfSightRunner)
                {
                    // Attack nearerst
                    bestUnit = UnitManager.FindNearestUnit(u.GetPos(), u.type, u.party, true, u.IsFlying());
                    // chaseFirstUnitId overrides the nearest unit with the unit whose ID is 1,
                    // when that unit exists.
                    if (u.AIsetting == eAIType.chaseFirstUnitId)
                    {
                        Unit firstUnit = UnitManager.GetUnitByID(1);
                        if (firstUnit) bestUnit = firstUnit;
                    }

                    // The unit walks toward the chased unit but does not attack this turn.
                    if (bestUnit && Map.Distance(bestUnit.GetPos(), u.GetPos()) <= u.viewRange && u.AIsetting != eAIType.LineOfSightRunner)
                    {
                        Vector3[] pathForMove = Map.GetPath(u.GetPos(), bestUnit.GetPos(), u.type, u.party, u);
                        if (!CheckUnitPath(u, pathForMove)) yield break;
                        if (lookAt && pathForMove.Length != 0) CameraMove.LookAt(u.transform.position*0.5f + 0.5f*Map.Cube2World(pathForMove[Mathf.Min(2, pathForMove.Length-1)]));
                        yield return StartCoroutine(u.Move(pathForMove));
                        yield break;
                    }
                    else
                    {
                        // No one to attack is nearby, follow the lane
                        if (u.AIsetting == eAIType.lane || u.AIsetting == eAIType.LineOfSightRunner)
                        {
                            Vector3 waypointPos = WaypointManager.FindBestMovePos(u);
                            Vector3[] pathForMove = Map.GetPath(u.GetPos(), waypointPos, u.type, u.party, u);
                            if (!CheckUnitPath(u, pathForMove)) yield break;
                            if (lookAt) CameraMove.LookAt(u.transform.position*0.5f + 0.5f*Map.Cube2World(pathForMove[Mathf.Min(2, pathForMove.Length-1)]));
                            yield return StartCoroutine(u.Move(pathForMove));
                            yield break;
                        }
                    }
                    yield break;
                }
            }
            // Moves to the chosen hex, unless it is the current one, then attacks. If the path
            // check fails, the turn ends before the attack.
            if (bestPos != u.GetPos())
            {
                Vector3[] pathForMove = Map.GetPath(u.GetPos(), bestPos, u.type, u.party, u);
                if (!CheckUnitPath(u, pathForMove)) yield break;
                if (lookAt) CameraMove.LookAt(u.transform.position*0.3f + 0.7f*Map.Cube2World(bestPos));
                yield return StartCoroutine(u.Move(pathForMove));
            }
            if (lookAt) CameraMove.LookAt((u.transform.position + bestUnit.transform.position)/2);
            // Multi-attackers query again from the hex where they ended up, so every target in
            // range is hit, not just bestUnit.
            if (u.IsMultiattack())
            {
                Unit[] unitsInRange = UnitManager.GetUnitsInRange(u.GetPos(), u.attackRangeMin, u.attackRange, u.party, !u.mortar, true, u);
                MoveFurthestTargetToFront(u, unitsInRange);
                yield return StartCoroutine(FightAI(u, unitsInRange));
            }
            else
                yield return StartCoroutine(FightAI(u, bestUnit));
        }
    }

    /// <summary>
    /// A path is usable only if it exists, has at least one cell, and the unit has a positive move
    /// range. The move range is what stops units whose AI setting forbids moving.
    /// </summary>
    private bool CheckUnitPath(Unit u, Vector3[] path)
    {
        return (path != null) && (u != null) && (path.Length > 0) && (u.moveRange > 0);
    }

    /// <summary>
    /// Empty hook called after each rage, friend and enemy unit. A subclass can override it to turn
    /// the unit.
    /// </summary>
    public virtual void TurnToBiggestThreat(Unit u)
    {
    }

    /// <summary>
    /// Starts the attack without waiting for it and returns after the attacker's reported attack
    /// time, so the next AI unit waits for this one.
    /// </summary>
    public virtual IEnumerator FightAI(Unit attacker, Unit defender)
    {
        StartCoroutine(attacker.Attack(defender, false));
        yield return new WaitForSeconds(attacker.GetAttackTime(defender));
    }
    public virtual IEnumerator FightAI(Unit attacker, Unit[] defenders)
    {
        if (defenders == null || defenders.Length == 0) yield break;

        MoveFurthestTargetToFront(attacker, defenders);

        StartCoroutine(attacker.Attack(defenders, false));
        // Waits the attack time of the first (farthest) defender plus 0.011 seconds per defender.
        // With 3 defenders and an attack time of 2, that is 2.033 seconds.
        yield return new WaitForSeconds(attacker.GetAttackTime(defenders[0]) + 0.011f*(defenders.Length));
    }

    /// <summary>
    /// Chooses an AI target from targets within the unit's view range. The default picks the
    /// highest damage the target would take. chaseFirstUnitId takes the unit with mission ID 1 at
    /// once. SpreadScroll prefers targets that are not immune to magic and do not already carry the
    /// unit's scroll. Returns null if nothing qualifies.
    /// </summary>
    public virtual Unit FindBestTarget(Unit u, Unit[] targets)
    {
        Unit best = null;
        // Starts at 0, so in the damage-only modes a target that would take no damage is never
        // chosen.
        float bestDamage = 0;
        eAIType type = u.AIsetting;
        if (type == eAIType.chaseFirstUnitId)
        {
            foreach(Unit t in targets)
            if (Map.Distance(t.GetPos(), u.GetPos()) <= u.viewRange)
            {
                if (t.missionID == 1)
                {
                    best = t;
                    break;
                }
                float dmg = t.GetTakenDamage(u.GetUnitDamage(t), u);
                if (dmg > bestDamage) {bestDamage = dmg; best = t; }
            }
        }
        else if (type == eAIType.SpreadScroll)
        {
            // Candidate rules in order: the first one is taken. A non-immune candidate replaces an
            // immune best. A best without the scroll is kept against one with it. A non-immune
            // candidate without the scroll replaces a best with it. Otherwise higher damage wins.
            bool bestSpell = false;
            foreach(Unit t in targets)
            if (Map.Distance(t.GetPos(), u.GetPos()) <= u.viewRange)
            {
                bool tSpell = t.HasScroll(u.attackScroll);
                float dmg = t.GetTakenDamage(u.GetUnitDamage(t), u);
                if (best == null || (best.immuneToMagic && !t.immuneToMagic))
                {
                    bestDamage = dmg; best = t;
                    bestSpell = tSpell;
                }
                else if (!bestSpell && tSpell) continue;
                else if (bestSpell && !tSpell && !t.immuneToMagic)
                {
                    bestDamage = dmg; best = t;
                    bestSpell = tSpell;
                }
                else if (dmg > bestDamage)
                {
                    bestDamage = dmg; best = t; bestSpell = tSpell;
                }
            }
        }
        else
        {
            foreach(Unit t in targets)
            if (Map.Distance(t.GetPos(), u.GetPos()) <= u.viewRange)
            {
                float dmg = t.GetTakenDamage(u.GetUnitDamage(t), u);
                if (dmg > bestDamage) {bestDamage = dmg; best = t; }
            }
        }
        return best;
    }

    /// <summary>
    /// Moves the camera to the next active local unit after current, wrapping from the last back to
    /// the first. It starts at the first unit when current is unset, dead, or no longer in the
    /// list.
    /// </summary>
    public virtual void CenterOnNext()
    {
        Unit[] units = UnitManager.GetActiveUnits(Party.GetLocalPlayerParty());
        if (units == null) return;
        Unit next = null;
        if (current == null || !current.IsAlive())
        {
            current = units[0];
        }
        else
        {
            for(int j = 0; j < units.Length; j++) if (units[j] == current)
            {
                // After the last unit the cycle wraps back to the first.
                if (j == units.Length-1) next = units[0]; else next = units[j+1];
                break;
            }
        }
        if (next) current = next; else current = units[0];
        if (current) CameraMove.LookAt(current.transform.position);
    }

    //hacks
    public virtual void SwapSides()
    {
        // Clears the selection, then swaps the parties of the local player's units and the
        // opposing party's units. Both lists are read before any change, so each unit moves only
        // once.
        CommandUnselect();
        Unit[] playerUnits = UnitManager.GetUnits(Party.GetLocalPlayerParty());
        Unit[] enemyUnits = UnitManager.GetUnits(Party.GetEnemyOfLocalPlayerParty());
        foreach (Unit u in playerUnits) u.SetParty(Party.GetEnemyOfLocalPlayerParty());
        foreach (Unit u in enemyUnits) u.SetParty(Party.GetLocalPlayerParty());
    }
    
    /// <summary>
    /// Makes the next PrepareUndoMove skip the undo button. It assumes the manager exists.
    /// </summary>
    public static void DisableNextUndo()
    {
        instance.disableNextUndo = true;
    }

    public virtual void Main()
    {
    }
}
