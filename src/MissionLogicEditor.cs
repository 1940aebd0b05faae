/*
 * A component with no behaviour of its own; its only method, Main, is empty.
 */
using UnityEngine;

[System.Serializable]
public class MissionLogicEditor : MonoBehaviour
{

    public virtual void Main() { }
}
