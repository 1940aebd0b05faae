/*
 * Declares an empty serializable component that holds no data and has no behaviour.
 */
using UnityEngine;

[System.Serializable]
public class MUI_SetRigidbody : MonoBehaviour
{
	
}
