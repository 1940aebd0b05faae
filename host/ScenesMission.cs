using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle scenes: every mission id of _PARAMETERS/MissionManager (campaign and skirmish missions)
/// and the "Tutorial". A mission is one map (Ground below), the army of the player's race, the enemy,
/// a friend and a creature, a gate, a chest, a lift, a teleport, waypoints and the mission script
/// (Script below); the tutorial is a small army on that map with its own script of steps. BuildBattle makes
/// what every battle needs (map, FightManager, windows, cameras) and is what multiplayer builds on.
/// The UI objects are in ScenesMissionUI.cs.
/// </summary>
public static partial class Scenes
{
	// ---- the map: one letter a hex, the rows are y = 0 (south) to 15; the ring around is rock ----
	//   .  ground (height 4)    h  hill (6)    H  high rock (12, reached by the lift)    L  lift
	//   f  forest               r  road        w  water                                  x  rock
	static readonly string[] Ground =
	{
		"................",
		"................",
		".........LHH....",
		"..........HH....",
		"....ff....rr....",
		"....ff.....r....",
		"...........r....",
		"...xx.xx...r....",
		"ww.........r....",
		"ww....hhh..r....",
		"......hhh.......",
		"................",
		"..........ff....",
		"..........ff....",
		"................",
		"................",
	};

	/// <summary>A unit of a mission: its prefab, hex, party, mission id, AI setting and view range.</summary>
	class Placed
	{
		public string prefab; public int x, y; public eParty party; public int id; public eAIType ai; public int view;
		public Placed(string prefab, int x, int y, eParty party, int id, eAIType ai, int view)
		{ this.prefab = prefab; this.x = x; this.y = y; this.party = party; this.id = id; this.ai = ai; this.view = view; }
	}

	// The player's army by race: hero (mission id 1: the mission is lost with it), two squads of the
	// same infantry (they can join), shooters, riders with a charge, a healer.
	static readonly Dictionary<eRace, string[]> Army = new Dictionary<eRace, string[]>
	{
		{ eRace.human,     new[] { "human_Hero1", "human_Militia", "human_Militia", "human_Crossbow", "human_Calvary", "human_HealerP" } },
		{ eRace.elf,       new[] { "elf_Hero1", "elf_Sword", "elf_Sword", "elf_Archer", "elf_Unicorn", "elf_Healer" } },
		{ eRace.greenskin, new[] { "greenskin_GoblinHero", "greenskin_Melee", "greenskin_Melee", "greenskin_Bow", "greenskin_Wolf", "greenskin_Shaman" } },
		{ eRace.dwarf,     new[] { "dwarf_Hero1", "dwarf_Hammer", "dwarf_Hammer", "dwarf_Rifle", "dwarf_Boar", "elf_Healer" } },
	};
	static readonly int[,] ArmyAt = { { 4, 2 }, { 5, 3 }, { 6, 2 }, { 3, 3 }, { 7, 2 }, { 3, 2 } };

	// The others: enemies 10-13 (11 walks the waypoints; 13, pikemen, stand against the riders'
	// charge; 11 and 13 not in a race's first mission), a friend who walks the waypoints, an
	// unprovoked wolf pack (group -2). Their squads by the foe's race: {0} melee, {1} shooters,
	// {2} the friend (see Foes).
	static readonly Placed[] Others =
	{
		new Placed("{0}", 6, 9, eParty.enemy, 10, eAIType.standard, 6),
		new Placed("{0}", 9, 8, eParty.enemy, 11, eAIType.lane, 6),
		new Placed("{1}", 7, 10, eParty.enemy, 12, eAIType.neverMove, 6),
		new Placed("human_Pikeman", 8, 11, eParty.enemy, 13, eAIType.standard, 5),
		new Placed("{2}", 11, 1, eParty.friend, 20, eAIType.lane, 4),
		new Placed("greenskin_Wolf", 13, 9, eParty.creatureUnprovoked, -2, eAIType.standard, 3),
	};

	// The foe's squads by its race: melee, shooters.
	static readonly Dictionary<eRace, string[]> FoeSquads = new Dictionary<eRace, string[]>
	{
		{ eRace.human,     new[] { "human_Militia", "human_Crossbow" } },
		{ eRace.greenskin, new[] { "greenskin_Melee", "greenskin_Bow" } },
		{ eRace.elf,       new[] { "elf_Sword", "elf_Archer" } },
		{ eRace.dwarf,     new[] { "dwarf_Hammer", "dwarf_Rifle" } },
	};

	/// <summary>
	/// The foe's melee and shooters and the friend (the player's own infantry): goblins fight the
	/// humans, elves and dwarves, the greenskins raid a human outpost, a skirmish fights Skirmish.race.
	/// </summary>
	static string[] Foes(string id, eRace race)
	{
		eRace foe = id.StartsWith("skirmish") ? Skirmish.race : race == eRace.greenskin ? eRace.human : eRace.greenskin;
		if (!FoeSquads.ContainsKey(foe)) foe = eRace.greenskin;
		return new[] { FoeSquads[foe][0], FoeSquads[foe][1], Army[race][1] };
	}

	// Hexes of the map objects.
	static readonly int[] GateAt = { 5, 7 }, ChestAt = { 11, 3 }, LiftAt = { 9, 2 }, TeleportAt = { 2, 1 };
	static readonly int[,] WaypointsAt = { { 12, 1 }, { 12, 6 }, { 9, 9 } };

	/// <summary>The parts of a battle scene that BuildBattle makes, for the scene builders on top.</summary>
	public class Battle
	{
		public Map map;
		public FightManager fight;
		public Mission mission;
		public Transform ui;			// the UI root (seen by the UI camera only)
		public GameObject ingame;		// the in-game UI (end turn, undo, scrolls...), UI_Ingame
	}

	static void RegisterMission()
	{
		MissionManager.Init();
		foreach (MissionData md in MissionManager.data)
		{
			string id = md.scene_name;
			if (id == LoadingLevel.levelTutorial || id == MissionManager.instance.tutorialMission)
				EngineHost.RegisterScene(id, BuildTutorial);
			else
				EngineHost.RegisterScene(id, () => BuildMission(id));
		}
		EngineHost.RegisterScene(LoadingLevel.levelTutorial, BuildTutorial);
	}

	/// <summary>The race whose army plays a mission: the player's race (that of the map it is
	/// started from).</summary>
	static eRace MissionRace()
	{
		eRace race = (eRace)Player.currentRace;
		return Army.ContainsKey(race) ? race : eRace.human;
	}

	static bool FirstMission(string id)
	{
		MissionManager m = MissionManager.instance;
		return id == m.humanFirstMission || id == m.elfFirstMission || id == m.greenskinFirstMission || id == m.dwarfFirstMission;
	}

	public static void BuildMission(string id)
	{
		Battle b = BuildBattle(id, Ground);
		if (id.StartsWith("skirmish"))
			new GameObject("Skirmish").AddComponent(typeof(Skirmish));
		MissionRules rules = (MissionRules)new GameObject("MissionRules").AddComponent(typeof(MissionRules));
		rules.handleGoblinSpirit = true;

		eRace race = MissionRace();
		string[] army = Army[race];
		for (int i = 0; i < army.Length; i++)
			PlaceUnit("Units/" + army[i] + "_1", ArmyAt[i, 0], ArmyAt[i, 1], eParty.player).missionID = i == 0 ? 1 : 2 + i;
		string[] foes = Foes(id, race);
		foreach (Placed p in Others)
		{
			if (FirstMission(id) && (p.id == 11 || p.id == 13))
				continue;
			Unit u = PlaceUnit("Units/" + string.Format(p.prefab, foes) + "_1", p.x, p.y, p.party);
			u.missionID = p.id;
			u.AIsetting = p.ai;
			u.viewRange = p.view;
		}

		// Waypoints: friends walk to the next one, enemies on a lane to the previous one.
		GameObject wm = new GameObject("Waypoints");
		wm.AddComponent(typeof(WaypointManager));
		Waypoint last = null;
		for (int i = 0; i < WaypointsAt.GetLength(0); i++)
		{
			GameObject w = new GameObject("Waypoint" + (i + 1));
			w.transform.parent = wm.transform;
			w.transform.position = HexPos(WaypointsAt[i, 0], WaypointsAt[i, 1]);
			Waypoint wp = (Waypoint)w.AddComponent(typeof(Waypoint));
			if (last) { wp.prev = last.gameObject; last.next = w; }
			last = wp;
		}

		MapObjects(b);
		Script(b, foes);
	}

	/// <summary>
	/// The gate (its guard is an enemy unit that closes it for the player until a unit stands in front
	/// of it, south), the chest on the high rock (a hero opens it: a fire rain scroll, two healing
	/// potions and gold), the lift up to it and the teleport that brings army units into the battle.
	/// </summary>
	static void MapObjects(Battle b)
	{
		Unit guard = PlaceGate(GateAt[0], GateAt[1], 180, eParty.enemy);
		guard.AIsetting = eAIType.PassTurn;
		guard.attack = 0;
		guard.armor = 50;
		guard.missionID = 30;

		GameObject chest = new GameObject("Chest");
		chest.transform.position = HexPos(ChestAt[0], ChestAt[1]);
		Chest c = (Chest)chest.AddComponent(typeof(Chest));
		c.scroll = eScroll.fireRain;
		c.scrollCount = 1;
		c.scroll2 = eScroll.healing_100;
		c.scroll2Count = 2;
		c.goldMin = 50;
		c.goldMax = 100;

		GameObject lift = new GameObject("Lift");
		lift.transform.position = HexPos(LiftAt[0], LiftAt[1]);
		GameObject platform = new GameObject("Platform");
		platform.layer = LayerMask.NameToLayer("ground");
		platform.transform.parent = lift.transform;
		platform.transform.localPosition = Vector3.zero;
		platform.transform.localScale = new Vector3(4.5f, 0.2f, 4.5f);
		platform.AddComponent(typeof(BoxCollider));
		((Lift)lift.AddComponent(typeof(Lift))).platform = platform.transform;

		PlaceTeleport("Teleport", TeleportAt[0], TeleportAt[1]);
	}

	/// <summary>
	/// A gate on hex (x, y) turned by yaw degrees, with its bars and its guard, the unit that stands for
	/// the gate (of that party, 300 HP, one man, simple and inanimate). Returns the guard.
	/// </summary>
	static Unit PlaceGate(int x, int y, float yaw, eParty party)
	{
		GameObject gate = new GameObject("Gate");
		gate.transform.position = HexPos(x, y);
		gate.transform.eulerAngles = new Vector3(0, yaw, 0);
		Gate g = (Gate)gate.AddComponent(typeof(Gate));
		GameObject bars = new GameObject("Bars");
		bars.AddComponent(typeof(MeshRenderer));
		bars.transform.parent = gate.transform;
		bars.transform.localPosition = Vector3.zero;
		g.bars = bars.transform;
		GameObject guard = new GameObject("GateGuard");
		guard.layer = LayerMask.NameToLayer("unit");
		guard.transform.parent = gate.transform;
		guard.transform.localPosition = Vector3.zero;
		guard.transform.localScale = new Vector3(3.6f, 0.2f, 3.6f);
		guard.AddComponent(typeof(MeshRenderer));
		guard.AddComponent(typeof(MeshCollider));
		g.unit = (Unit)guard.AddComponent(typeof(Unit));
		g.unit.party = party;
		g.unit.uName = "tGate";
		g.unit.HP = 300;
		g.unit.count = 1;
		g.unit.prefab = Resources.Load("Soldiers/Gate") as GameObject;
		g.unit.simple = true;
		g.unit.inanimate = true;
		return g.unit;
	}

	/// <summary>A teleport on hex (x, y): the object the player taps (on the unit layer) to bring units in.</summary>
	static Teleport PlaceTeleport(string name, int x, int y)
	{
		GameObject tp = new GameObject(name);
		tp.layer = LayerMask.NameToLayer("unit");
		tp.transform.position = HexPos(x, y) + new Vector3(0, 0.5f, 0);
		tp.transform.localScale = new Vector3(4, 1, 4);
		tp.AddComponent(typeof(MeshRenderer));
		tp.AddComponent(typeof(BoxCollider));
		return (Teleport)tp.AddComponent(typeof(Teleport));
	}

	/// <summary>
	/// The mission script, one MissionLogic node a line: the intro dialogue in turn 1 (step 1), a hint
	/// message in turn 2, the friend joining the player once a player unit reaches the friend's first
	/// waypoint, the foe's melee squad coming out of the forest to its shooters when a player unit
	/// stands on the last waypoint, victory with a closing dialogue when no enemy is left, defeat when
	/// the hero or the whole army is lost or the foe still holds out when turn 8 starts.
	/// </summary>
	static void Script(Battle b, string[] foes)
	{
		Node(b, "Intro", Condition.eCondition.turnEqual, 1, null, 0,
			A(Action.eAction.showDialog, 0, "tM_Intro"), A(Action.eAction.setStep, 1, null));
		Node(b, "Hint", Condition.eCondition.turnEqual, 2, null, 0,
			A(Action.eAction.showMessage, 0, "tM_Hint"));
		Node(b, "Ally", Condition.eCondition.isAnyPlayerUnitNearGameObject, 0, GameObject.Find("Waypoint1"), 1,
			A(Action.eAction.changeFriendToPlayer, 0, null), A(Action.eAction.showMessage, 0, "tM_Ally"));
		Action spawn = A(Action.eAction.spawnUnitAroundUnitID, 12, null);
		spawn.go = Resources.Load("Units/" + foes[0] + "_1") as GameObject;
		Node(b, "Ambush", Condition.eCondition.isAnyPlayerUnitNearGameObject, 0, GameObject.Find("Waypoint3"), 0, spawn, A(Action.eAction.showMessage, 0, "tM_Ambush"));
		Node(b, "Victory", Condition.eCondition.enemyPartyDestroyed, 0, null, 0,
			A(Action.eAction.showDialogAndVictory, 0, "tM_Victory"));
		Node(b, "HeroLost", Condition.eCondition.unitID_destroyed, 1, null, 0, A(Action.eAction.defeat, 0, null));
		Node(b, "ArmyLost", Condition.eCondition.ePartyCountLowerThan, (int)eParty.player, null, 1, A(Action.eAction.defeat, 0, null));
		Node(b, "TimeUp", Condition.eCondition.turnEqual, 8, null, 0, A(Action.eAction.defeat, 0, null));
	}

	/// <summary>
	/// The tutorial: a hero, militia and crossbowmen against a few goblins. The help opens at the
	/// start (OpenHelp); each step's helper text shows while Mission.step is its step (ShowHelper); the
	/// script moves the steps on: turn 1 the dialogue on moving (step 1), turn 2 a short cutscene and
	/// the dialogue on attacking (step 2), no enemy left: step 3, the last, and the tutorial ends.
	/// </summary>
	static void BuildTutorial()
	{
		Battle b = BuildBattle(LoadingLevel.levelTutorial, Ground);
		((Tutorial)b.mission.gameObject.AddComponent(typeof(Tutorial))).lastStep = 3;
		OpenHelp help = (OpenHelp)b.ui.gameObject.AddComponent(typeof(OpenHelp));
		help.helpWindow = b.fight.helpWindow;
		help.ingame = b.ingame;
		PlaceUnit("Units/human_Hero1_1", 4, 2, eParty.player).missionID = 1;
		PlaceUnit("Units/human_Militia_1", 5, 3, eParty.player);
		PlaceUnit("Units/human_Crossbow_1", 3, 3, eParty.player);
		Unit goblins = PlaceUnit("Units/greenskin_Melee_1", 6, 6, eParty.enemy);
		goblins.count = 3;
		goblins.viewRange = 3;
		for (int step = 1; step <= 2; step++)
		{
			ShowHelper sh = (ShowHelper)Node("Helper" + step, b.ui, 0, -3.5f, 0).AddComponent(typeof(ShowHelper));
			sh.showWhen = eShowCondition.tutorialStep;
			sh.param = step;
			Text("Text", sh.gameObject, 0, 0, Trl.Get("tTut_Helper" + step), 60);
		}
		CutsceneManager cm = (CutsceneManager)new GameObject("Cutscenes").AddComponent(typeof(CutsceneManager));
		GameObject cut = new GameObject("Cutscene0");
		cut.AddComponent(typeof(Animation));
		cut.SetActive(false);
		cm.cutscenes = new Animation[] { (Animation)cut.GetComponent(typeof(Animation)) };

		Node(b, "Step1", Condition.eCondition.turnEqual, 1, null, 0,
			A(Action.eAction.showDialog, 0, "tTut_1"), A(Action.eAction.setStep, 1, null));
		Node(b, "Step2", Condition.eCondition.turnEqual, 2, null, 0,
			A(Action.eAction.PlayCutscene, 0, "look"), A(Action.eAction.showDialog, 0, "tTut_2"), A(Action.eAction.setStep, 2, null));
		Node(b, "Step3", Condition.eCondition.enemyPartyDestroyed, 0, null, 0, A(Action.eAction.setStep, 3, null));
	}

	static Action A(Action.eAction a, int id, string str)
	{
		Action act = new Action();
		act.action = a;
		act.id = id;
		act.str = str;
		return act;
	}

	/// <summary>An active MissionLogic node under the Mission with one condition and its actions.</summary>
	static MissionLogic Node(Battle b, string name, Condition.eCondition c, int param, GameObject go, int range, params Action[] actions)
	{
		GameObject n = new GameObject(name);
		n.transform.parent = b.mission.transform;
		MissionLogic logic = (MissionLogic)n.AddComponent(typeof(MissionLogic));
		logic.isActive = true;
		Condition cond = new Condition();
		cond.condition = c;
		cond.param = param;
		cond.go = go;
		cond.range = range;
		logic.conditions = new Condition[] { cond };
		logic.actions = actions;
		return logic;
	}

	static string[] rows;

	/// <summary>World position of hex (x, y) on the ground of the map being built (its letter's height).</summary>
	public static Vector3 HexPos(int x, int y)
	{
		return new Vector3(Map.cellSizeX * (x + y * 0.5f), Height(rows[y][x]) * 20, Map.cellSizeY * y);
	}

	static float Height(char c)
	{
		return c == 'h' ? 0.3f : c == 'H' ? 0.6f : c == 'w' ? 0.05f : 0.2f;
	}

	/// <summary>Puts an instance of a unit prefab on hex (x, y) for a party.</summary>
	public static Unit PlaceUnit(string prefab, int x, int y, eParty party)
	{
		GameObject go = (GameObject)Object.Instantiate(Resources.Load(prefab) as GameObject, HexPos(x, y), Quaternion.identity);
		Unit u = (Unit)go.GetComponent(typeof(Unit));
		u.party = party;
		return u;
	}

	/// <summary>
	/// The map texture from rows of letters (see Ground): red is the height / 20, green forest or road,
	/// blue rock; the lift hex is marked by the Lift.
	/// </summary>
	static Texture2D MapTexture(string[] rows)
	{
		Texture2D tex = new Texture2D(rows[0].Length, rows.Length);
		for (int y = 0; y < rows.Length; y++)
			for (int x = 0; x < rows[y].Length; x++)
			{
				Color c = new Color(Height(rows[y][x]), 0, 0);
				switch (rows[y][x])
				{
					case 'f': c.g = 0.5f; break;
					case 'r': c.g = 0.9f; break;
					case 'x': c.b = 0.5f; break;
				}
				tex.SetPixel(x, y, c);
			}
		tex.Apply();
		return tex;
	}

	/// <summary>
	/// What every battle needs: the map (terrain, forest), a campfire, UnitManager, the Mission (with
	/// no script nodes), FightManager with its markers, arrows and windows, ScrollManager,
	/// SaveLoadManager, the world camera with CameraMove and the UI camera with MUI_Input, and the UI
	/// (ScenesMissionUI.cs).
	/// </summary>
	public static Battle BuildBattle(string id, string[] ground)
	{
		Battle b = new Battle();
		rows = ground;
		GameObject terrain = new GameObject("Terrain");
		((Renderer)terrain.AddComponent(typeof(MeshRenderer))).sharedMaterial = Resources.Load("Terrain/Teren_green") as Material;
		((TerrainGenerator)terrain.AddComponent(typeof(TerrainGenerator))).rockChance = 0;	// the high rock stays walkable
		GameObject forest = new GameObject("Forest");
		((ForestBuilder)forest.AddComponent(typeof(ForestBuilder))).forest = new GameObject[] { Resources.Load("Forest/Tree") as GameObject };
		b.map = (Map)new GameObject("Map").AddComponent(typeof(Map));
		b.map.tex = MapTexture(ground);
		b.map.terrain = terrain;
		b.map.forestBuilder = forest;
		b.map.water = true;
		Campfire(HexPos(0, 0));

		new GameObject("UnitManager").AddComponent(typeof(UnitManager));
		b.mission = (Mission)new GameObject("Mission").AddComponent(typeof(Mission));
		GameObject saveLoad = new GameObject("SaveLoadManager");
		saveLoad.AddComponent(typeof(SaveLoadManager));
		ScrollManager sm = (ScrollManager)new GameObject("ScrollManager").AddComponent(typeof(ScrollManager));
		sm.hex2red = Marker("HexScrollRed", "hexScroll", "hex", true, false);

		// world camera on its pivot
		GameObject pivot = new GameObject("CameraPivot");
		pivot.transform.position = HexPos(5, 3);
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.parent = pivot.transform;
		((Camera)cam.AddComponent(typeof(Camera))).cullingMask = ~(1 << MuiLayer);
		CameraMove move = (CameraMove)cam.AddComponent(typeof(CameraMove));
		move.pivot = pivot.transform;

		BuildUI(b, move, saveLoad);
		return b;
	}

	/// <summary>A marker on the map: a flat hex with the tag FightManager and ScrollManager read.</summary>
	static GameObject Marker(string name, string tag, string layer, bool collider, bool active)
	{
		GameObject m = new GameObject(name);
		m.tag = tag;
		m.layer = LayerMask.NameToLayer(layer);
		m.transform.localScale = new Vector3(4, 0.1f, 4);
		m.AddComponent(typeof(MeshRenderer));
		if (collider) m.AddComponent(typeof(BoxCollider));
		m.SetActive(active);
		return m;
	}
}
