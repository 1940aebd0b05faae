using UnityEngine;

/// <summary>
/// The main menu (LoadingLevel.levelMainMenu): a button per race (ButtonChooseRace: a new player
/// goes to the tutorial, else the race's base or campaign map; a locked race is unlocked for its
/// price), gold and gems, the flag of the player's race in its team colours, exit with its
/// confirm window (UI_Menu), the settings, the cloud save sign-in, a message box and the ads
/// banner. The first menu also makes the objects kept for the whole run (MenuKit.Managers).
/// </summary>
public static partial class Scenes
{
	static void RegisterMenu()
	{
		EngineHost.RegisterScene(LoadingLevel.levelMainMenu, BuildMainMenu);
	}

	static void BuildMainMenu()
	{
		GameObject ui = MenuKit.Cameras(new Vector3(0, 1, -10));
		GameObject signIn = MenuKit.Managers();
		GameObject menu = MenuKit.Node("Menu", ui, 0);
		UI_Menu um = (UI_Menu)menu.AddComponent(typeof(UI_Menu));
		menu.AddComponent(typeof(ShowBanner));
		foreach (eRace race in new eRace[] { eRace.human, eRace.greenskin, eRace.elf, eRace.dwarf })
		{
			GameObject b = MenuKit.Button("Race_" + race, menu, "tRace_" + race, null, "Click");
			ButtonChooseRace bc = (ButtonChooseRace)b.AddComponent(typeof(ButtonChooseRace));
			bc.race = race;
			bc.textCentered = MenuKit.Text("Start", b, "");
			bc.textUnlock = MenuKit.Text("Unlock", b, "");
			bc.textPrice = MenuKit.Text("Price", b, "");
			bc.iconPrice = MenuKit.Node("PriceIcon", b, 0);
		}
		MenuKit.GoldGems(menu);
		GameObject flag = new GameObject("Flag");
		((Team)flag.AddComponent(typeof(Team))).team = TeamColorManager.raceIndex[Player.currentRace];
		flag.AddComponent(typeof(MeshRenderer));
		flag.AddComponent(typeof(TeamColors));
		GameObject exit = MenuKit.Node("ExitConfirm", ui, -1);
		exit.SetActive(false);
		um.exitConfirmWindow = exit;
		MenuKit.Text("Question", exit, "tExitQuestion");
		MenuKit.Button("ExitYes", exit, "tYes", null, "Click").AddComponent(typeof(MUI_click_Quit));
		Key(MenuKit.Button("ExitNo", exit, "tNo", null, null, exit, menu), KbdShortcut.Back);
		MenuKit.Button("Exit", menu, "tExit", menu, "OnExit");
		MenuKit.Button("Settings", menu, "tSettings", null, null, menu, MenuKit.Settings(ui, menu, null));
		MenuKit.Button("SignIn", menu, "tSignIn", null, null, null, signIn);
		MenuKit.MessageBox(ui);
	}
}

/// <summary>
/// The parts of the menu's and the bases' interface: objects on the MUI layer seen only by the UI
/// camera, far from the world. Buttons take the next free place of a grid over the screen, so no
/// two overlap; windows stand nearer the UI camera than the buttons under them.
/// </summary>
public static class MenuKit
{
	static readonly Vector3 origin = new Vector3(2000, 0, 0);
	static int slot;

	/// <summary>The world camera (Main Camera, all but the UI) at worldCam, the UI camera with MUI_Input, and the UI root.</summary>
	public static GameObject Cameras(Vector3 worldCam)
	{
		slot = 0;
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = worldCam;
		((Camera)cam.AddComponent(typeof(Camera))).cullingMask = ~(1 << Scenes.MuiLayer);
		Scenes.UICamera("MUI_Camera", origin + new Vector3(0, 0, -10), true);
		GameObject ui = new GameObject("UI");
		ui.transform.position = origin;
		return ui;
	}

	/// <summary>An object on the MUI layer at its parent's place, z nearer the UI camera.</summary>
	public static GameObject Node(string name, GameObject parent, float z)
	{
		GameObject go = new GameObject(name);
		go.layer = Scenes.MuiLayer;
		if (parent)
			go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(0, 0, z);
		return go;
	}

	/// <summary>A text (TextMesh with MUI_Text); text is a Trl key or plain text.</summary>
	public static TextMesh Text(string name, GameObject parent, string text)
	{
		GameObject go = Node(name, parent, 0);
		go.AddComponent(typeof(MeshRenderer));
		TextMesh t = (TextMesh)go.AddComponent(typeof(TextMesh));
		t.text = Trl.Get(text);
		go.AddComponent(typeof(MUI_Text));
		return t;
	}

	/// <summary>
	/// A button at the next place of the grid: a collider on the MUI layer and a MUI_Button sending
	/// function to target (its own object when null), then closing hide and opening show; its
	/// label (a Trl key or plain text) is its own TextMesh.
	/// </summary>
	public static GameObject Button(string name, GameObject parent, string label, GameObject target, string function, GameObject hide = null, GameObject show = null)
	{
		GameObject go = Node(name, parent, 0);
		Vector3 p = parent ? parent.transform.position : origin;
		go.transform.position = new Vector3(origin.x - 9 + slot % 11 * 1.6f, 5.2f - slot / 11 * 0.85f, p.z);
		slot++;
		go.AddComponent(typeof(MeshRenderer));
		((BoxCollider)go.AddComponent(typeof(BoxCollider))).size = new Vector3(1.5f, 0.8f, 0.2f);
		((TextMesh)go.AddComponent(typeof(TextMesh))).text = Trl.Get(label);
		go.AddComponent(typeof(MUI_Text));
		MUI_Button mb = (MUI_Button)go.AddComponent(typeof(MUI_Button));
		mb.target = target;
		mb.function = function ?? string.Empty;
		mb.objectToHide = hide;
		mb.objectToShow = show;
		return go;
	}

	/// <summary>A button that loads a scene after a fade (with the full-screen ad on the way).</summary>
	public static MUI_click_LoadScene_Fade LoadButton(string name, GameObject parent, string label, string scene)
	{
		GameObject b = Button(name, parent, label, null, "Click");
		MUI_click_LoadScene_Fade l = (MUI_click_LoadScene_Fade)b.AddComponent(typeof(MUI_click_LoadScene_Fade));
		l.sceneName = scene;
		l.showFullScreenAd = true;
		return l;
	}

	public static void GoldGems(GameObject parent)
	{
		GoldGemsDisplay d = (GoldGemsDisplay)Node("GoldGems", parent, 0).AddComponent(typeof(GoldGemsDisplay));
		d.textGold = Text("Gold", d.gameObject, "");
		d.textGems = Text("Gems", d.gameObject, "");
	}

	/// <summary>MessageBox with its buttons (the box hides itself on a click).</summary>
	public static void MessageBox(GameObject ui)
	{
		GameObject box = Node("MessageBox", ui, -3);
		MessageBox mb = (MessageBox)box.AddComponent(typeof(MessageBox));
		mb.text = Text("Text", box, "");
		mb.buttonClose = Button("BoxClose", box, "tClose", box, "OnClickClose");
		mb.buttonYes = Button("BoxYes", box, "tYes", box, "OnClickYes");
		mb.buttonNo = Button("BoxNo", box, "tNo", box, "OnClickNo");
		mb.buttonYesR = Button("BoxYesR", box, "tYes", box, "OnClickYes");
		mb.buttonNoR = Button("BoxNoR", box, "tNo", box, "OnClickNo");
	}

	/// <summary>
	/// The objects kept for the whole run, made by the first scene: AdsManager with its rewarded
	/// video window and IAPManager with its info window on one object (AdsManager keeps it), and
	/// CloudSave_Controller with its sign-in window. Returns the sign-in window.
	/// </summary>
	public static GameObject Managers()
	{
		GameObject cloud = GameObject.Find("CloudSave_Controller");
		if (!cloud)
		{
			cloud = new GameObject("CloudSave_Controller");
			CloudSave_Controller cc = (CloudSave_Controller)cloud.AddComponent(typeof(CloudSave_Controller));
			GameObject win = Node("CloudSignIn", cloud, 0);
			win.transform.position = origin + new Vector3(0, 0, -5);
			win.SetActive(false);
			cc.mailInput = Input("Mail", win);
			cc.passwordInput = Input("Password", win);
			Button("Login", win, "tSignIn", cloud, "OnLogin", win);
			Scenes.Key(Button("CloseSignIn", win, "tClose", null, null, win), KbdShortcut.Back);
		}
		if (!IAPManager.Instance())
		{
			GameObject managers = new GameObject("Managers");
			AdsManager ads = (AdsManager)managers.AddComponent(typeof(AdsManager));
			ads.rewardWindow = Node("RewardWindow", managers, 0);
			ads.rewardWindow.SetActive(false);
			ads.rewardWindowText = Text("RewardText", ads.rewardWindow, "");
			ads.rewardWindowButtonYes = Small("RewardYes", ads.rewardWindow, -1, managers, "OnRewardViewQuestionYes");
			ads.rewardWindowButtonNo = Small("RewardNo", ads.rewardWindow, 1, managers, "OnRewardViewQuestionNo");
			ads.rewardWindowButtonClose = Small("RewardClose", ads.rewardWindow, 0, managers, "OnRewardedInfoClose");
			IAPManager iap = (IAPManager)Node("IAPManager", managers, 0).AddComponent(typeof(IAPManager));
			iap.infoWindow = Node("IAPInfo", iap.gameObject, 0);
			iap.infoWindow.SetActive(false);
			iap.infoWindowText = Text("IAPInfoText", iap.infoWindow, "");
			iap.infoWindowButtonClose = Small("IAPInfoClose", iap.infoWindow, 0, null, null);
		}
		return cloud.transform.Find("CloudSignIn").gameObject;
	}

	// a button of a window that the game places in front of the UI camera itself; it closes the window
	static GameObject Small(string name, GameObject window, float x, GameObject target, string function)
	{
		GameObject go = Node(name, window, 0);
		go.transform.localPosition = new Vector3(x * 2, -1, 0);
		((BoxCollider)go.AddComponent(typeof(BoxCollider))).size = new Vector3(1.5f, 0.8f, 0.2f);
		MUI_Button mb = (MUI_Button)go.AddComponent(typeof(MUI_Button));
		mb.target = target;
		mb.function = function ?? string.Empty;
		mb.objectToHide = window;
		return go;
	}

	static MUI_InputText Input(string name, GameObject parent)
	{
		GameObject go = Button(name, parent, "", null, null);
		return (MUI_InputText)go.AddComponent(typeof(MUI_InputText));
	}

	/// <summary>
	/// The settings window (UI_Settings: options, volumes, newsletter, delete save) with the team
	/// colours (UI_ColorConfig) and keyboard (Window_KeyboardCustomization) windows; closing goes
	/// back to back (and, from the keyboard window opened in a base, to ingame).
	/// </summary>
	public static GameObject Settings(GameObject ui, GameObject back, GameObject ingame)
	{
		GameObject win = Node("Settings", ui, -1);
		win.SetActive(false);
		UI_Settings s = (UI_Settings)win.AddComponent(typeof(UI_Settings));
		GameObject news = Button("Newsletter", win, "tNewsletter", null, null);
		s.newsletterCheckbox = (CloudSave_Checkbox)news.AddComponent(typeof(CloudSave_Checkbox));
		s.newsletterCheckbox.checkMark = Node("CheckMark", news, 0);
		s.newsletterCheckbox.target = win;
		s.newsletterCheckbox.function = "OnChangedSignToNewsletterCheckbox";
		s.newsletterInfo = Text("NewsletterInfo", win, "tNewsletterInfo").gameObject;
		foreach (eCheck c in new eCheck[] { eCheck.labels, eCheck.isEffects, eCheck.bodies, eCheck.lowQuality, eCheck.enableHotkeyEndturn })
		{
			GameObject b = Button("Check_" + c, win, "tCheck_" + c, null, null);
			MUI_Checkbox cb = (MUI_Checkbox)b.AddComponent(typeof(MUI_Checkbox));
			cb.id = c;
			cb.checkMark = Node("CheckMark", b, 0);
		}
		foreach (eSlider v in new eSlider[] { eSlider.soundVolume, eSlider.SFX, eSlider.Sound })
			Slider("Slider_" + v, win, v);
		Button("DeleteSave", win, "tDeleteSave", win, "OnDeleteSave");
		Scenes.Key(Button("CloseSettings", win, "tClose", null, null, win, back), KbdShortcut.Back);

		GameObject colors = Node("TeamColors", ui, -1);
		colors.SetActive(false);
		UI_ColorConfig cc = (UI_ColorConfig)colors.AddComponent(typeof(UI_ColorConfig));
		cc.colorTexture = new Texture2D(8, 1);
		Color[] palette = { Color.red, new Color(1, 1, 0), Color.green, new Color(0, 1, 1), Color.blue, new Color(1, 0, 1), Color.white, Color.black };
		for (int i = 0; i < 8; i++)
			cc.colorTexture.SetPixel(i, 0, palette[i]);
		cc.textureButton = Button("Flag", colors, "", colors, "ChooseTexture");
		// CreateButtons lays the flags 1 apart in rows of 8 from here: below the sliders, each 0.9 wide
		cc.textureButton.transform.position = new Vector3(origin.x - 4, -4, colors.transform.position.z);
		((BoxCollider)cc.textureButton.GetComponent(typeof(BoxCollider))).size = new Vector3(0.9f, 0.8f, 0.2f);
		cc.flag = (Renderer)Node("FlagPreview", colors, 0).AddComponent(typeof(MeshRenderer));
		foreach (eSlider v in new eSlider[] { eSlider.slider1, eSlider.slider2, eSlider.slider3 })
			Slider("Color_" + v, colors, v);
		Button("AcceptColors", colors, "tAccept", colors, "Accept", colors, win);
		Button("TeamColorsOpen", win, "tTeamColors", null, null, win, colors);

		GameObject kbd = Node("Keyboard", ui, -1);
		kbd.SetActive(false);
		Window_KeyboardCustomization k = (Window_KeyboardCustomization)kbd.AddComponent(typeof(Window_KeyboardCustomization));
		k.firstLine = KeyLine("Shortcut", kbd, 5.2f);
		k.nextLine = KeyLine("NextShortcut", kbd, 4.35f);
		k.buttonCloseToSettings = Scenes.Key(Button("CloseToSettings", kbd, "tClose", null, null, kbd, win), KbdShortcut.Back);
		k.buttonCloseToIngame = Scenes.Key(Button("CloseToIngame", kbd, "tClose", null, null, kbd, ingame), KbdShortcut.Back);
		Button("ResetShortcuts", kbd, "tReset", kbd, "OnClickReset");
		Button("KeyboardOpen", win, "tKeyboard", null, null, win, kbd);
		return win;
	}

	static void Slider(string name, GameObject parent, eSlider id)
	{
		MUI_Slider sl = (MUI_Slider)Button(name, parent, "", null, null).AddComponent(typeof(MUI_Slider));
		sl.id = id;
		sl.length = 1.5f;
	}

	// a line of the keyboard window (right of the grid), a button calling OnClickShortcut with its index
	static TextMesh KeyLine(string name, GameObject window, float y)
	{
		GameObject go = Node(name, window, 0);
		go.transform.position = new Vector3(origin.x + 9, y, window.transform.position.z);
		go.AddComponent(typeof(MeshRenderer));
		((BoxCollider)go.AddComponent(typeof(BoxCollider))).size = new Vector3(1.5f, 0.8f, 0.2f);
		MUI_Button mb = (MUI_Button)go.AddComponent(typeof(MUI_Button));
		mb.target = window;
		mb.function = "OnClickShortcut";
		return (TextMesh)go.AddComponent(typeof(TextMesh));
	}
}
