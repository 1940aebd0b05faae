using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 15: the tutorial's steps with their helpers, the help pages, dialogue pages, a cutscene, the
/// hints of the new turn window, and message boxes answering yes or no.
/// </summary>
public class TutorialTests
{
	/// <summary>
	/// A new player's tutorial (as the menu starts it): the help opens first; each turn's dialogue
	/// moves the steps on and the step's helper shows; turn 2 plays a cutscene (the turn can't end
	/// meanwhile); with the goblins beaten the tutorial is finished and kept in the profile.
	/// </summary>
	[Fact]
	public void TutorialStepsWithHelpDialoguesAndCutscene()
	{
		EngineHost.Reset();
		EngineHost.dataFolder = Directory.CreateTempSubdirectory("tutorial").FullName;
		Scenes.Register();
		Player.Init();
		Player.ClearAllMembers();
		Player.SetCurrentMission("");
		Application.LoadLevel(LoadingLevel.levelTutorial);
		EngineHost.Frames(5);
		Assert.True(BattleTests.Find("Help"));
		Assert.False(BattleTests.Find("Ingame"));
		BattleTests.Do("click HelpNext");
		BattleTests.Do("click HelpPrev");
		Assert.StartsWith("Tap a squad", BattleTests.Text("UI/Help/Text"));
		BattleTests.Do("click HelpNext");
		BattleTests.Do("click HelpClose");

		EngineHost.Frames(10);
		BattleTests.Do("click StartTurn");
		Assert.Equal("Welcome, commander!", BattleTests.Text("UI/Dialogue/Text").Split('\n')[0]);
		BattleTests.Do("click DialogueNext");
		BattleTests.Do("click DialogueClose");
		Assert.Equal(1, Tutorial.step);
		Assert.Equal(Trl.Get("tTut_Helper1"), BattleTests.Text("UI/Helper1/Text"));
		Assert.Null(BattleTests.Find("RestartTurn"));

		BattleTests.EndTurn();
		BattleTests.Do("click StartTurn");
		Assert.True(CutsceneManager.IsPlaying());
		BattleTests.Do("click DialogueClose");
		Assert.Equal(2, Tutorial.step);
		Assert.Null(BattleTests.Find("Helper1/Text"));
		Assert.True(BattleTests.Find("Helper2"));
		BattleTests.Do("click EndTurn");
		Assert.True(BattleTests.Find("StartTurn") == null && CutsceneManager.IsPlaying());
		EngineHost.Wait(1);

		foreach (Unit u in UnitManager.GetUnits(eParty.enemy))
			u.Die(false);
		BattleTests.EndTurn();
		BattleTests.Do("click StartTurn");
		EngineHost.Frames(2);
		Assert.Equal(Trl.Get("tTutorialFinished"), BattleTests.Text("UI/VictoryUI/VictoryWindow/Text"));
		Player.ClearAllMembers();
		Player.LoadFromDisk();
		Assert.True(Player.IsTutorialFinished());
	}

	/// <summary>
	/// In a mission: the intro dialogue's pages go forward and back; the fourth turn's window shows a
	/// hint; a squad with no hero at the chest gets the message box; a yes/no box calls back with the
	/// answer and closes.
	/// </summary>
	[Fact]
	public void DialoguePagesHintsAndMessageBoxes()
	{
		BattleTests.Start(eRace.human);
		Dialogue.Show("tM_Intro");
		Assert.Equal("Captain", BattleTests.Text("UI/Dialogue/Name"));
		BattleTests.Do("click DialogueNext");
		Assert.Equal("Hero", BattleTests.Text("UI/Dialogue/Name"));
		BattleTests.Do("click DialoguePrev");
		Assert.Equal("Captain", BattleTests.Text("UI/Dialogue/Name"));
		BattleTests.Do("click DialogueNext");
		BattleTests.Do("click DialogueClose");
		Assert.False(Dialogue.IsVisible());

		BattleTests.U(3).TeleportTo(BattleTests.Hex(8, 2));
		BattleTests.Do("hex 8 2");
		BattleTests.Twice(11, 3);
		Assert.Equal(Trl.Get("tChestHeroInfo"), BattleTests.Text("UI/MessageBox/Text"));
		BattleTests.Do("click BoxClose");
		Assert.False(MessageBox.IsVisible());

		bool? answer = null;
		MessageBox.Show("Sure?", true, new BoolCallable(b => answer = b));
		Assert.Null(BattleTests.Find("BoxClose"));
		BattleTests.Do("click BoxNo");
		Assert.False(answer);
		Assert.False(MessageBox.IsVisible());

		for (int turn = 1; turn < 4; turn++)
		{
			BattleTests.EndTurn();
			if (turn < 3) BattleTests.NewTurn();
		}
		Assert.StartsWith(Trl.Get("tHint") + ":", BattleTests.Text("UI/NewTurn/Hint"));
	}
}
