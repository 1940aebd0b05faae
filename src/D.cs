/*
 * Static logging entry points whose bodies do nothing with the message they receive.
 */
using UnityEngine;

[System.Serializable]
public class D : MonoBehaviour {
	public static void Log(string s) {
	}
	public static void Error(string s) {
	}
}
