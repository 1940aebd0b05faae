/*
 * Sets the exit-confirmation text on enable to match the game type. Multiplayer gets a with- or
 * without-penalty warning, plus a fairness-rating line when that penalty applies. Skirmish,
 * tutorial and regular missions each get their own warning.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class UI_ExitMissionConfirm : MonoBehaviour
{
	public TextMesh text;
	
	virtual public void OnEnable()
	{
		// The else-if chain below belongs to this outer if, because the inner if/else is a
		// complete statement.
		if(MultiplayerGame.instance)
            if (MultiplayerGame.instance.IsExitGameWithoutPenalty())
            {
                text.text = Trl.Get("tExitWarningMultiNoPenalty");
                if (!MultiplayerGame.instance.IsExitGameWithoutFairnessPenalty())
                    text.text += "\n" + Trl.Get("tExitWarningMulti2FairnessRating");
            }
            else
            {
                text.text = Trl.Get("tExitWarningMultiWithPenalty");
                if (!MultiplayerGame.instance.IsExitGameWithoutFairnessPenalty())
                    text.text += "\n" + Trl.Get("tExitWarningMulti2FairnessRating"); ;
            }
        else if (Skirmish.skirmish)
            text.text = Trl.Get("tExitSkirmishWarning");
        else if (Player.currentMission == null || Player.currentMission == string.Empty || String.Equals(Player.currentMission, LoadingLevel.levelTutorial, StringComparison.OrdinalIgnoreCase))
            text.text = Trl.Get("tExitTutorialWarning");
        else
            text.text = Trl.Get("tExitMissionWarning");

        // This is sent once, after any second line has been appended.
        text.gameObject.SendMessage("TextChanged");
	}

    virtual public void OnExitMultiplayer()
    {
        UI_Multiplayer.BackFromMissionToBase(eBackFromMulti.Exit);
    }

    virtual public void Main() { }
}
