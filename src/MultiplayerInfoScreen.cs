/*
 * Shows a given message on an activatable screen and routes back to the session; the TextChanged
 * notice tolerates a text object with no receiver.
 */
using System;
using UnityEngine;
using HomeNet;

[Serializable]
public class MultiplayerInfoScreen : MonoBehaviour {
	public MultiplayerSession	session;

	public TextMesh		infoText;

	public virtual void Start() {
	}

	public virtual void Update() {
	}

	public virtual void Show(string text) {
		gameObject.SetActive(true);
		infoText.text = text;
		infoText.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);
	}

	public virtual void OnBack() {
		session.OnBackFromInfoScreen();
	}
}
