using UnityEngine;
using Xunit;

public class MuiTests
{
	/// <summary>
	/// A press and a release of the mouse on a button, through MUI_Input on the UI camera, runs the
	/// menu's exit handler: the menu closes and its confirm window opens.
	/// </summary>
	[Fact]
	public void ButtonClickThroughInputRunsItsHandler()
	{
		TestKit.Fresh();

		GameObject cameraObject = new GameObject("MUI_Camera");
		Camera cam = (Camera)cameraObject.AddComponent(typeof(Camera));
		cameraObject.AddComponent(typeof(MUI_Input));

		GameObject menu = new GameObject("Menu");
		UI_Menu ui = (UI_Menu)menu.AddComponent(typeof(UI_Menu));
		ui.exitConfirmWindow = new GameObject("ExitConfirm");
		ui.exitConfirmWindow.SetActive(false);

		GameObject exit = new GameObject("Exit");
		exit.layer = LayerMask.NameToLayer("MUI");
		exit.transform.position = new Vector3(0, 0, 5);
		exit.AddComponent(typeof(BoxCollider));
		MUI_Button button = (MUI_Button)exit.AddComponent(typeof(MUI_Button));
		button.target = menu;
		button.function = "OnExit";

		EngineHost.SetMousePosition(cam.WorldToScreenPoint(exit.transform.position));
		EngineHost.SetMouseButton(0, true);
		EngineHost.Frames(2);
		Assert.True(menu.activeSelf);
		EngineHost.SetMouseButton(0, false);
		EngineHost.Frames(2);

		Assert.False(menu.activeSelf);
		Assert.True(ui.exitConfirmWindow.activeSelf);
	}
}
