/*
 * Leaves a summoned copy at the hex where the unit began its turn, the first time the unit moves
 * in each turn.
 */
using System;
using UnityEngine;


[Serializable]
public class GoblinSpirit : MonoBehaviour
{
    public GameObject summonPrefab;
    Vector3 startTurnPos;
    Quaternion startTurnRotation;
    Unit unit;
    bool summoned = false;
    public virtual void Start()
    {
        if (!unit)
            unit = (Unit)this.GetComponent(typeof(Unit));
        startTurnPos = Map.World2Cube(unit.transform.position);
        startTurnRotation = unit.transform.rotation;
    }
    public virtual void OnMove()
    {
        if (summonPrefab != null && !summoned)
        {
            FightManager.DisableNextUndo();
            GameObject go = (GameObject)Instantiate(summonPrefab, Map.Cube2World(startTurnPos), unit.transform.rotation);
            // The party is passed by message, so the summon joins the unit's side.
            go.SendMessage("SetParty", unit.party);
            summoned = true;
        }
    }
    public virtual void NewTurnActivities()
    {
        startTurnPos = unit.GetPos();
        startTurnRotation = unit.transform.rotation;
        // Re-arms the summon for the new turn and records the new start hex.
        summoned = false;
    }
}
