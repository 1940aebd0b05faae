/*
 * Fills the rules text from five config values when the screen starts, and returns to the start
 * screen through the shared session on back.
 */
using System;
using UnityEngine;
using HomeNet;

[Serializable]
public class MultiplayerGameRulesScreen : MonoBehaviour {
	public MultiplayerSession	session;

	public TextMesh		infoText;

	public virtual void Start() {
		infoText.text = Trl.GetFormat("tNetGameRules", GameConfig.GetConfigValue("MultiplayerNoTournamentPointsForRecentPlayerTimeMin"), GameConfig.GetConfigValue("MultiplayerFairnessRatingMaxVal"), GameConfig.GetConfigValue("MultiplayerFairnessRatingMinVal"), GameConfig.GetConfigValue("MultiplayerFairnessRatingLowLimit"), GameConfig.GetConfigValue("MultiplayerFairnessRatingRaiseLowLimitTimeMin"));
		// SendMessage without options logs an error if no component on the text object handles
		// TextChanged.
		infoText.gameObject.SendMessage("TextChanged");
	}

	public virtual void OnBack() {
		session.OnBackToStartScreen();
	}
}
