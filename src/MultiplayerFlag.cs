/*
 * Attaches an eParty value to a flag object in the scene.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class MultiplayerFlag : MonoBehaviour
{
    public eParty party;
}
