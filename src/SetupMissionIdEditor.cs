/*
 * Empty component; it adds no fields or behaviour.
 */
using UnityEngine;

[System.Serializable]
public class SetupMissionIdEditor : MonoBehaviour
{	
}
