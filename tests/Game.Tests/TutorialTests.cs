using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The tutorial's steps with their helpers, the help pages, dialogue pages, a cutscene, the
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
		NewProfile();
		Player.SetCurrentMission("");
		Application.LoadLevel(LoadingLevel.levelTutorial);
		EngineHost.Frames(5);
		Assert.True(Find("Help"));
		Assert.False(Find("Ingame"));
		Do("click HelpNext");
		Do("click HelpPrev");
		Assert.StartsWith("Tap a squad", Text("UI/Help/Text"));
		Do("click HelpNext");
		Do("click HelpClose");

		EngineHost.Frames(10);
		Do("click StartTurn");
		Assert.Equal("Welcome, commander!", Text("UI/Dialogue/Text").Split('\n')[0]);
		Do("click DialogueClose");
		Assert.Equal(1, Tutorial.step);
		Assert.Equal(Trl.Get("tTut_Helper1"), Text("UI/Helper1/Text"));
		Assert.Null(Find("RestartTurn"));

		BattleTests.EndTurn();
		Do("click StartTurn");
		Assert.True(CutsceneManager.IsPlaying());
		Do("click DialogueClose");
		Assert.Equal(2, Tutorial.step);
		Assert.Null(Find("UI/Helper1/Text"));
		Assert.True(Find("Helper2"));
		Do("click EndTurn");
		Assert.True(Find("StartTurn") == null && CutsceneManager.IsPlaying());
		EngineHost.Wait(1);

		foreach (Unit u in UnitManager.GetUnits(eParty.enemy))
			u.Die(false);
		BattleTests.EndTurn();
		Do("click StartTurn");
		EngineHost.Frames(2);
		Assert.Equal(Trl.Get("tTutorialFinished"), Text("UI/VictoryUI/VictoryWindow/Text"));
		Player.ClearAllMembers();
		Player.LoadFromDisk();
		Assert.True(Player.IsTutorialFinished());
	}

	/// <summary>
	/// Help pages cut short by page breaks and a short last page: Back returns to the start of each
	/// page before, with its own Back. A message with a delay, shown again after it timed out, hides
	/// again after its delay.
	/// </summary>
	[Fact]
	public void HelpPagesGoBackToTheirStartsAndARepeatedMessageHidesAgain()
	{
		NewProfile();
		Player.SetCurrentMission("");
		Application.LoadLevel(LoadingLevel.levelTutorial);
		EngineHost.Frames(5);
		((MUI_multipage_text)Find("Help").GetComponent(typeof(MUI_multipage_text))).PrepareText("A\n<page_break>\nB\nC\n<page_break>\nD\nE\nF\nG\nH\nI");
		Do("click HelpNext", "click HelpNext", "click HelpNext");
		Assert.Equal("I", Text("UI/Help/Text"));
		Do("click HelpPrev");
		Assert.Equal("D\nE\nF\nG\nH", Text("UI/Help/Text"));
		Do("click HelpPrev");
		Assert.Equal("B\nC", Text("UI/Help/Text"));
		Do("click HelpPrev");
		Assert.Equal("A", Text("UI/Help/Text"));

		Message.Show("tGateCaptured", 10f);
		EngineHost.Wait(11);
		Assert.False(Message.IsVisible());
		Message.Show("tGateCaptured", 10f);
		EngineHost.Wait(11);
		Assert.False(Message.IsVisible());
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
		Assert.Equal("Captain", Text("UI/Dialogue/Name"));
		Do("click DialogueNext");
		Assert.Equal("Hero", Text("UI/Dialogue/Name"));
		Do("click DialoguePrev");
		Assert.Equal("Captain", Text("UI/Dialogue/Name"));
		Do("click DialogueNext");
		Do("click DialogueClose");
		Assert.False(Dialogue.IsVisible());

		BattleTests.U(3).TeleportTo(BattleTests.Hex(8, 2));
		Do("hex 8 2");
		BattleTests.Twice(11, 3);
		Assert.Equal(Trl.Get("tChestHeroInfo"), Text("UI/MessageBox/Text"));
		Do("click BoxClose");
		Assert.False(MessageBox.IsVisible());

		bool? answer = null;
		MessageBox.Show("Sure?", true, new BoolCallable(b => answer = b));
		Assert.Null(Find("BoxClose"));
		Do("click BoxNo");
		Assert.False(answer);
		Assert.False(MessageBox.IsVisible());

		for (int turn = 1; turn < 4; turn++)
		{
			BattleTests.EndTurn();
			if (turn < 3) BattleTests.NewTurn();
		}
		Assert.StartsWith(Trl.Get("tHint") + ":", Text("UI/NewTurn/Hint"));
	}
}
