/*
 * Keeps a shared record of units brought in through teleports and lets the player hire new ones
 * from a teleport on the map. Every instance registers in a static list on Awake, and that list is
 * used to find a teleport by party or by position. A press and then a release on the same teleport
 * set currentTeleport and open the teleport UI, and CreateUnit later reads currentTeleport to
 * place the spawned copy and charge gold for it. In multiplayer the spawn is sent to the other
 * side, which rebuilds it through OnRemoteTeleportCreateUnit. The record is a fixed int array of
 * upgrade ids with -1 for a free slot; capacity is computed from it, and it is saved as an
 * "@"-separated string.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Teleport : MonoBehaviour
{
    public eParty multiplayerParty = eParty.player;

    /// <summary>
    /// Set by Update just before the teleport UI opens; CreateUnit returns at once while it is
    /// null, and spawns at its position otherwise.
    /// </summary>
    [NonSerialized] public static Teleport currentTeleport;
    /// <summary>
    /// One slot per teleported unit, holding the prefab's upgrade as an int; -1 marks a free slot.
    /// All teleports share this array.
    /// </summary>
    [NonSerialized] public static int[] teleportedUnits;
    [NonSerialized] public static List<Teleport> allTeleports = new List<Teleport>();
    /// <summary>
    /// Read only when the array is first allocated, so changing it later does not resize an
    /// existing array.
    /// </summary>
    [NonSerialized] public static int teleportedUnitsMaxCount = 40;

    /// <summary>
    /// Set by a press that starts on this teleport and cleared on every release, so a click only
    /// counts if the press and the release both land here.
    /// </summary>
    private bool selected;

    public virtual void Awake()
    {
        // Each Awake refills the whole shared array with -1, so whatever was recorded before this
        // teleport woke is cleared.
        if (teleportedUnits == null) teleportedUnits = new int[teleportedUnitsMaxCount];
        for (int i = 0; i < teleportedUnits.Length; i++) teleportedUnits[i] = -1;
        allTeleports.Add(this);
    }
    public virtual void OnDestroy()
    {
        for (int i = 0; i < allTeleports.Count; i++)
            if (allTeleports[i] == this)
            {
                // Only the first matching entry is removed.
                allTeleports.RemoveAt(i);
                break;
            };
    }

    public virtual IEnumerator Start()
    {
        // Waits six frames before marking the teleport's cube cell as noMove on the map.
        yield return null; yield return null; yield return null; yield return null; yield return null; yield return null;
        Vector3 mPos = Map.World2Cube(transform.position);
        Map.Set(mPos, eMapObject.noMove);
    }

    public virtual void Update()
    {
        if (MUI_Input.bUp)
        {
            // The UI opens only on a release over this object, after a press that also started
            // here, and only while capacity remains.
            if (CanTeleport() && selected && MUI_Input.hitObjectUp == gameObject)
            {
                currentTeleport = this;
                UI_Teleport.Show();
            }
            selected = false;
        }
        else
        if (MUI_Input.hitObject)
            if (!selected && MUI_Input.hitObject == gameObject)
            {
                // In multiplayer a press selects only once the game has started, no fade is
                // running, it is the local player's turn and this teleport is active for the local
                // side.
                if (!MultiplayerGame.instance || (MultiplayerGame.instance.IsGameStarted() && !MUI_Fade.IsFading() && MultiplayerMission.IsCurrentTurnOfLocalPlayer() && IsMultiplayerTeleportActive())) // <-- castle disabled at the other turn
                    selected = true;
            }
            else
            if (selected && MUI_Input.hitObject != gameObject)
                selected = false; // <== if unit drag start, tp disselect
    }

    public virtual bool IsMultiplayerTeleportActive()
    {
        // Always active outside multiplayer. In multiplayer it is inactive if it belongs to a net
        // player other than the local one, or once turn 2 is reached with hiddenStart on.
        return (!MultiplayerGame.instance ||
            ((
              !(Party.IsNetPlayer(multiplayerParty) && multiplayerParty != MultiplayerGame.instance.GetLocalPlayer().party) &&// <-- guest player ta disable
              !(MultiplayerGame.instance.GetGameConfig().hiddenStart && (Mission.turn > 1))
              )));
    }

    public static void CreateUnit(Unit unit)
    {
        if (!currentTeleport || !unit) return;
        GameObject go = (GameObject)GameObject.Instantiate(unit.gameObject, currentTeleport.transform.position, Quaternion.identity);
        go.SetActive(true);
        // Increments the clone's own Team.team, which starts from the prefab's value.
        if (go.GetComponent(typeof(Team))) (go.GetComponent(typeof(Team)) as Team).team++;
        Unit new_unit = go.GetComponent(typeof(Unit)) as Unit;
        // Both branches give the clone the local player's party; only multiplayer also assigns a
        // unit UID.
        if (new_unit)
        if (MultiplayerGame.instance)
        {
            new_unit.party = Party.GetLocalPlayerParty();
            MultiplayerMission.InitUnitUID(new_unit);
        } else
            new_unit.party = Party.GetLocalPlayerParty();

        if (new_unit) new_unit.SetCreatedBy(eUnitCreateType.teleport);
        if (MultiplayerGame.instance)
        {
            MultiplayerMission.UpdateUnitHidden(new_unit);
            MultiplayerMission.OnTeleportCreateUnit(new_unit);
        }
        // The prefab's upgrade goes into the first free slot; if all slots are taken, nothing is
        // recorded.
        for (int i=0; i < teleportedUnits.Length; i++)
            if (teleportedUnits[i] < 0)
            {
                teleportedUnits[i] = (int)unit.upgrade;
                break;
            }
        int price = unit.teleportCost;
        // Integer halving, so a cost of 75 becomes 37.
        if (Player.GetUpgrade(eUpgrade.cheapTeleport) > 0) price = price / 2;
        Mission.AddGold(-price);
        SoundManager.Play(eSoundFX.spell_spawn, currentTeleport.gameObject);
        // Sends party, UID, cube position, upgrade and level, which is enough for the remote side
        // to rebuild the unit in OnRemoteTeleportCreateUnit.
        if (MultiplayerGame.instance) MultiplayerGame.instance.SendTeleportCreateUnit(new_unit.party, new_unit.GetMultiUID(), Map.World2Cube(new_unit.transform.position), new_unit.upgrade, new_unit.upgradeVal);
    }

    public static void OnRemoteTeleportCreateUnit(eParty party, int uid, Vector3 pos, eUpgrade upgrade, int upgradeLevel)
    {
        // The prefab is found from the upgrade and its level, and the sender's UID is applied
        // rather than a new one. This side neither records the unit in teleportedUnits nor charges
        // gold for it.
        Unit unit = UnitLoader.FindUnitByUpgrade(upgrade, upgradeLevel);
        if (!unit)
        {
            Debug.LogError("Unit " + upgrade + " lvl " + upgradeLevel + " not found");
            return;
        }
        GameObject go = (GameObject)Instantiate(unit.gameObject, Map.Cube2World(pos), Quaternion.identity);
        go.SetActive(true);
        if (go.GetComponent(typeof(Team))) (go.GetComponent(typeof(Team)) as Team).team++;
        Unit new_unit = go.GetComponent(typeof(Unit)) as Unit;
        new_unit.party = party;
        new_unit.InitMultiUID(uid);

        new_unit.SetCreatedBy(eUnitCreateType.teleport);
        MultiplayerMission.UpdateUnitHidden(new_unit);
        MultiplayerMission.OnRemoteTeleportCreateUnit(new_unit);
        EnemyInfoWindow.UpdateNow();
    }

    public static int GetTeleportedUnitsCount(int upgrade)
    {
        // Counts the recorded units with this upgrade; returns 0 if no array exists yet.
        return teleportedUnits == null ? 0 : System.Linq.Enumerable.Count(teleportedUnits, (n) => n == upgrade);
    }

    public static int GetCapacity()
    {
        int turnBonus = 0;
        // With resetTeleport in single player, one extra hire is allowed per 5 turns by integer
        // division, so turn 12 gives 2.
        if (!MultiplayerGame.instance && Player.GetUpgrade(eUpgrade.resetTeleport) > 0) turnBonus = Mission.turn / 5; // <-- умение нанимать доп отряд каждые 5 ходов
        eUpgrade upgrade = new eUpgrade();
        // Any race other than human or elf uses the human army-size upgrade.
        switch (Player.currentRace)
        {
            case (int)eRace.human: upgrade = eUpgrade.human_ArmySize; break;
            case (int)eRace.elf: upgrade = eUpgrade.elf_ArmySize; break;
            default: upgrade = eUpgrade.human_ArmySize; break;
        }
        int maxUnitsCount = 7;
        int upgradeValue = Player.GetUpgrade(upgrade) + Player.GetUpgrade(eUpgrade.extraTeleportSlot);
        // Multiplayer grants one free slot when the player has no extraTeleportSlot upgrade.
        if (MultiplayerGame.instance && (Player.GetUpgrade(eUpgrade.extraTeleportSlot) == 0)) upgradeValue++;
        if (MultiplayerGame.instance && MultiplayerGame.instance.GetGameConfig().armySize2x)
        {
            maxUnitsCount *= 2;
            upgradeValue *= 2;
        }
        // Skirmish ignores upgrades and allows the full cap. Otherwise, with upgradeValue 3, no
        // bonus and 2 units recorded, the result is min(7, 3 + 0 - 2) = 1. The result can fall
        // below zero, which CanTeleport treats as full.
        return Skirmish.skirmish ? Mathf.Min(maxUnitsCount, maxUnitsCount + turnBonus - GetAllTeleportedUnitsCount()) : Mathf.Min(maxUnitsCount, upgradeValue + turnBonus - GetAllTeleportedUnitsCount());
    }
    public static bool CanTeleport() { return GetCapacity() > 0; }

    public static int GetAllTeleportedUnitsCount()
    {
        // Counts occupied slots, meaning any value of 0 or more.
        return teleportedUnits == null ? 0 : System.Linq.Enumerable.Count(teleportedUnits, (n) => n > -1);
    }

    public static Teleport FindTeleportOfMultiplayerParty(eParty party)
    {
        for (int i = 0; i < allTeleports.Count; i++)
        {
            // Skips entries that Unity reports as destroyed.
            if (allTeleports[i] == null)
            {
                continue;
            }

            if (allTeleports[i].multiplayerParty == party)
            {
                return allTeleports[i];
            }
        }

        return null;
    }

    public static Teleport FindTeleportAtPoint(Vector3 pos)
    {
        for(int i = 0; i < allTeleports.Count; i++)
        {
            if(allTeleports[i] == null)
            {
                continue;
            }

            // The squared distance limit is 4*4*1.5 = 24, so a teleport within about 4.9 units of
            // pos matches, and the first one in list order wins.
            if((allTeleports[i].transform.position - pos).sqrMagnitude < 4*4*1.5f)
            {
                return allTeleports[i];
            }
        }

        return null;
    }

    public static String GetSaveString()
    {
        // The format is the count, then each upgrade id, each followed by "@". Two units with ids
        // 3 and 5 give "2@3@5@".
        string str = GetAllTeleportedUnitsCount() + "@";
        if (teleportedUnits != null)
            for (int i = 0; i < teleportedUnits.Length; i++)
            if (teleportedUnits[i] > -1) str += teleportedUnits[i] + "@";
        return str;
    }
    public static void LoadFromString(string str)
    {
        // Allocates the array when no teleport has run Awake.
        if (teleportedUnits == null) teleportedUnits = new int[teleportedUnitsMaxCount];//<== для миссии без телепорта нет создания тп запаса
        for (int i = 0; i < teleportedUnits.Length; i++) teleportedUnits[i] = -1;
        string[] fields = str.Split('@');
        int count = int.Parse(fields[0]);
        if (count == 0) return;
        // Fills the first count slots in order from the fields after the count; all other slots
        // stay at -1.
        for (int i = 0; i < count; i++) teleportedUnits[i] = int.Parse(fields[i + 1]);
    }

    public virtual void Main()
    {}
}
