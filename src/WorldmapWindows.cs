/*
 * Keeps one live instance of a map-window controller and lets any code show its windows through
 * static calls; the rest of the file declares enums used across the game. Awake stores the
 * component in the static instance, and both Show overloads read that field, so calling either
 * before any instance has woken throws a NullReferenceException. Show(text, question) hides every
 * window, then opens one of two message slots and passes it the text. Show(eWindow) only switches
 * a window on, leaving the others as they are.
 */
using System;
using UnityEngine;

[System.Serializable]
public class WorldmapWindows : MonoBehaviour
{
	[System.NonSerialized]
	public static WorldmapWindows instance;
	/// <summary>
	/// One array serves both overloads, so the question and message slots 0 and 1 are also the
	/// slots for eWindow.captureField and eWindow.defendField.
	/// </summary>
	public GameObject[] windows;

	public static void Show(string text, bool question)
	{
		int wnd;
		// A question goes to slot 0 and a plain message to slot 1.
		if (question)
			wnd = 0;
		else
			wnd = 1;
		// Every slot is switched off first so that only the chosen box is visible afterwards.
		// Empty or destroyed entries evaluate false and are skipped.
		foreach (GameObject window in instance.windows)
		{
			if (window)
				window.SetActive(false);
		}
		// This indexes without the range or null check the eWindow overload uses, so the array
		// needs at least two filled entries.
		instance.windows[wnd].SetActive(true);
		// Unity's SendMessage calls Init(string) on every script of the activated object. With
		// default options, it logs an error if no script has that method.
		instance.windows[wnd].SendMessage("Init", text);
	}

	/// <summary>
	/// Out-of-range values and empty slots are ignored. For example, eWindow.buildTown is 9, so it
	/// opens only when windows.Length is at least 10 and windows[9] is set.
	/// </summary>
	public static void Show(eWindow w)
	{
		if ((int)w >= 0 && (int)w < instance.windows.Length && instance.windows[(int)w])
			instance.windows[(int)w].SetActive(true);
	}

	public virtual void Awake()
	{
		// Both static Show methods depend on this assignment.
		instance = this;
	}

	public virtual void Update()
	{
	}

	public virtual void Main()
	{
	}
}
[System.Serializable]
public enum BodyState
{
	idle, 
	move, 
	attack, 
	afterAttack, 
	dead, 
	beforeAttack, 
}
[System.Serializable]
public enum JoinCustomRefuse
{
	None, 
	PlayerBanned, 
	PlayerPreviouslyRemoved, 
	ClansOnlyGameFull, 
}
[System.Serializable]
public enum KbdShortcut
{
	None, 
	Testing_FreeCamera, 
	Testing_ReloadTrl, 
	Testing_NextResolution, 
	Testing_TakeScreenshot, 
	Testing_ShowHideUI, 
	Testing_TakeScreenshotAllRes, 
	Testing_MobileScaling, 
	Back, 
	MissionsMap, 
	SkirmishMap, 
	AlchemistsGuild, 
	MagesGuild, 
	ScrollsAndPotions, 
	EndTurn, 
	UndoMove, 
	RestartTurn, 
	RotateCompass, 
	FreeCameraLeft, 
	FreeCameraRight, 
	FreeCameraForward, 
	FreeCameraBackward, 
	FreeCameraUp, 
	FreeCameraDown, 
	FreeCameraFastSwitch, 
	FreeCameraFastHold, 
	FreeCameraLookUp, 
	FreeCameraLookDown, 
	FreeCameraLookLeft, 
	FreeCameraLookRight, 
	FreeCameraSpeedMulLower, 
	FreeCameraSpeedMulHigher, 
	Testing_ShowHideUnitIcons, 
	ShowMultiplayerChat, 
}
[System.Serializable]
public enum MultiMessageBoxButtons
{
	OK_Cancel, 
	Yes_No, 
	Close, 
	OK, 
}
[System.Serializable]
public enum MultiplayerTeam
{
	TeamA, 
	TeamB, 
}
[System.Serializable]
public enum MultiplayerWWWErrorCode
{
	CloudSaveNotInitialized, 
	CloudSaveNotLoggedIn, 
	ErrorConnectingServer, 
}
[System.Serializable]
public enum NetMessage
{
	/// <summary>
	/// Numbering starts at 1, so 0 is not a member; the later entries count up to
	/// eMsg_Game_GateChangedParty = 33. Inserting a member renumbers every later one.
	/// </summary>
	eMsg_SetPlayerInfo = 1, 
	eMsg_SetGameConfig, 
	eMsg_LoadLevel, 
	eMsg_OnRemovedPlayer, 
	eMsg_SetPlayerStartingLevel, 
	eMsg_Chat, 
	eMsg_CheckCheatingValues, 
	eMsg_DetectedCheatingPlayer, 
	eMsg_RequestingRevenge, 
	eMsg_PrepareStartRevenge, 
	eMsg_ReadyStartRevenge, 
	eMsg_ApplicationPause, 
	eMsg_RemoveFromSessionByHost, 
	eMsg_SetPlayerLostUnits, 
	eMsg_SetPlayerDefeat, 
	eMsg_SetPlayerVictory, 
	eMsg_SetPlayerDraw, 
	eMsg_Game_EndTurn, 
	eMsg_Game_TeleportCreateUnit, 
	eMsg_Game_CommandMove, 
	eMsg_Game_FinishMove, 
	eMsg_Game_CommandUndoMove, 
	eMsg_Game_CommandAttack, 
	eMsg_Game_FinishAttack, 
	eMsg_Game_CommandHeal, 
	eMsg_Game_FinishHeal, 
	eMsg_Game_HitHP, 
	eMsg_Game_HealHP, 
	eMsg_Game_CastScroll, 
	eMsg_Game_AddScroll, 
	eMsg_Game_SendJoin, 
	eMsg_Game_ChestOpened, 
	eMsg_Game_GateChangedParty, 
}
[System.Serializable]
public enum SessionState
{
	nothing, 
	searchingLanSession, 
	waitingForSessionsListFromMaster, 
	creatingSession, 
	createdSession, 
	joiningToSession, 
	joinedSession, 
	restarting, 
}
[System.Serializable]
public enum UIState
{
	failedInfo, 
	failedInfoRegisterServer, 
	failedInfoInvalidMasterServerVersion, 
	infoLanFoundFilteredSession, 
	infoChangePlayerName, 
	waitingForSessionsListInfo, 
	joiningToSession, 
	startScreen, 
	playerScoreScreen, 
	leaderboardsScreen, 
	tournamentsScreen, 
	settingsScreen, 
	startGameScreen, 
	waitForQuickStartScreen, 
	manualLaunchSessionScreen, 
	manualSessionsListScreen, 
	globalChat, 
	gameRulesScreen, 
	clanSetupScreen, 
	clanMainScreen, 
	clanMembersScreen, 
	clanRulesScreen, 
	clanInviteScreen, 
}
[System.Serializable]
public enum WWWReplyResult
{
	Unknown, 
	OK, 
	CreateClan_TagAlreadyExist, 
	GetClanInfo_ClanNotFound, 
	ChangeClanConfig_ClanNotFound, 
	ChangeClanConfig_PlayerNotOwner, 
	LeaveClan_ClanNotFound, 
	GetClanMembers_ClanNotFound, 
	RemovePlayerFromClan_NoClan, 
	RemovePlayerFromClan_ClanNotFound, 
	RemovePlayerFromClan_NotClanOwner, 
	RemovePlayerFromClan_PlayerNotInClan, 
	SendInviteToClan_NoClan, 
	SendInviteToClan_ClanNotFound, 
	SendInviteToClan_NotClanOwner, 
	SendInviteToClan_PlayerNotFound, 
	SendInviteToClan_PlayerAlreadyInThisClan, 
	SendInviteToClan_PlayerAlreadyInOtherClan, 
	SendInviteToClan_ReachedMaximumNumberOfMembers, 
	InviteToClanReply_PlayerAlreadyInThisClan, 
	InviteToClanReply_PlayerAlreadyInOtherClan, 
	InviteToClanReply_ClanNotFound, 
	InviteToClanReply_ReachedMaximumNumberOfMembers, 
}
[System.Serializable]
public enum eAIType
{
	standard, 
	lane, 
	runner, 
	neverMove, 
	LineOfSightRunner, 
	SpreadScroll, 
	PassTurn, 
	runnerHoldPosition, 
	civil, 
	chaseFirstUnitId, 
}
[System.Serializable]
public enum eAct
{
	captureField, 
	defendField, 
	breakAlliance, 
	attackField, 
	startAlliance, 
	searchMinerals, 
	buildMine, 
	cutForest, 
	buildCastle, 
	buildVillage, 
	buildTown, 
	buildCapitol, 
	destroyCastle, 
}
[System.Serializable]
public enum eBackFromMulti
{
	Victory, 
	Defeat, 
	Draw, 
	Disconnected, 
	Exit, 
	BackFromSessionMenu, 
}
[System.Serializable]
public enum eBaseUIWindow
{
	none, 
	PremiumMarket, 
	Upgrades, 
	ShopScrolls, 
	ShopPotions, 
	Jeweler, 
	Upgrades_elf_Hero1, 
	Upgrades_elf_Hero2, 
}
[System.Serializable]
public enum eBuffType
{
	none, 
	positive, 
	negative, 
	neutral, 
}
[System.Serializable]
public enum eBuildCategory
{
	wall, 
	tower, 
	house, 
	misc, 
	gate, 
	/// <summary>
	/// The final member equals the count of the members before it, here 5.
	/// </summary>
	num, 
}
[System.Serializable]
public enum eCastPlace
{
	anywhere, 
	emptyGround, 
	friend, 
	enemy, 
	woundedFriend, 
	enemyNoHero, 
	armedFriend, 
}
[System.Serializable]
public enum eDeathAction
{
	none, 
	VivricStorm, 
	Brazier, 
}
[System.Serializable]
public enum eDifficulty
{
	easy, 
	medium, 
	hard, 
}
[System.Serializable]
public enum eField
{
	empty, 
	mountains, 
	forest, 
	hills, 
	river, 
	village, 
	town, 
	castle, 
	mine, 
	capitol, 
	lake, 
	hillsRich, 
	hillsEmpty, 
	forestSmall, 
}
[System.Serializable]
public enum eLogicRequire
{
	allTrue, 
	anyTrue, 
}
[System.Serializable]
public enum eMapObject
{
	empty, 
	forest, 
	road, 
	water, 
	noMoveNoShoot, 
	noMove, 
	enforced, 
	stairs, 
	house, 
	wall, 
	lift, 
}
[System.Serializable]
public enum eMat
{
	flag, 
	clothes, 
	horse, 
}
[System.Serializable]
public enum eMultiGameType
{
	none, 
	CTF, 
	Battle, 
}
[System.Serializable]
public enum eMultiTimeLimitType
{
	fast, 
	normal, 
	slow, 
}
[System.Serializable]
public enum eMultiUseScrolls
{
	none, 
	limited, 
	unlimited, 
}
[System.Serializable]
public enum eNation
{
	none, 
	human1, 
	human2, 
	human3, 
	dwarf1, 
	dwarf2, 
	dwarf3, 
	elf1, 
	elf2, 
	elf3, 
	green1, 
	green2, 
	green3, 
	/// <summary>
	/// Equals 13, the count of the nations listed above it, including none.
	/// </summary>
	num, 
}
[System.Serializable]
public enum eParty
{
	/// <summary>
	/// The values skip 5, and the network players run 20 to 23.
	/// </summary>
	player = 0, 
	enemy = 1, 
	neutral = 2, 
	friend = 3, 
	rage = 4, 
	creatureUnprovoked = 6, 
	creatureAggressive = 7, 
	netPlayer1 = 20, 
	netPlayer2, 
	netPlayer3, 
	netPlayer4, 
}
[System.Serializable]
public enum eRace
{
	human, 
	greenskin, 
	elf, 
	dwarf, 
	magic, 
	/// <summary>
	/// num is 5, the count of the members before it, while all = 100 sits outside that range.
	/// </summary>
	num, 
	all = 100, 
}
[System.Serializable]
public enum eScroll
{
	none, 
	spawn_Skeletons, 
	spawn_SkeletonsArchers, 
	rage, 
	weaponDamage50, 
	weaponDamage75, 
	weaponDamage100, 
	fireRain, 
	storm, 
	freeze, 
	petrify, 
	poison_cloud, 
	weakening_50, 
	shield_50, 
	shield_75, 
	shield_100, 
	mindControl, 
	golem_stone, 
	golem_lava, 
	/// <summary>
	/// The markers split the values into blocks: scrolls 1 to 18, potions 101 to 112 with 199
	/// closing the potion range, and abilities 201 to 214.
	/// </summary>
	___POTIONS___ = 100, 
	healing_50, 
	healing_100, 
	healing_200, 
	poison_30, 
	poison_60, 
	poison_90, 
	haste_3, 
	haste_5, 
	haste_x, 
	reg_5, 
	reg_10, 
	reg_20, 
	___POTIONS__LAST__ = 199, 
	___ABILITIES___ = 200, 
	dot_20, 
	root, 
	maim, 
	arandur_dispel, 
	dot_40, 
	chasing, 
	disabled, 
	invulnerable, 
	burn, 
	absorb, 
	transferHealth, 
	spiritTeleport, 
	greaterMaim, 
	wyvernNewAcid, 
}
[System.Serializable]
public enum eShowBannerLocation
{
	mainMenu, 
	/// <summary>
	/// The @ lets the keyword base serve as a member name; the value is still 1.
	/// </summary>
	@base, 
	mission, 
}
[System.Serializable]
public enum eShowCondition
{
	none, 
	tutorialStep, 
	stars, 
}
[System.Serializable]
public enum eSoundFX
{
	none, 
	attack_sword, 
	attack_axe, 
	attack_club, 
	attack_pike, 
	shot_bow, 
	shot_crossbow, 
	fire_catapult, 
	fire_rifle, 
	fire_cannon, 
	fire_multicannon, 
	attack_wolf, 
	cast_fireball, 
	fire_mortar, 
	fire_ballista, 
	fire_scorpion, 
	attack_lava_golem, 
	attack_stone_golem, 
	attack_dragon, 
	attack_wyvern, 
	attack_bear, 
	attack_unicorn, 
	/// <summary>
	/// Most groups start at a round number. From the hit block on, each marker lies one past its
	/// group's last member, for example hit_acid 309 and ____SPELLS____ 310.
	/// </summary>
	______MOVE_________ = 99, 
	/// <summary>
	/// Each move sound has a ground and a road variant one apart, such as 100 and 101.
	/// </summary>
	move_human_ground = 100, 
	move_human_road, 
	move_horse_ground = 110, 
	move_horse_road, 
	move_vechicle_ground = 120, 
	move_vechicle_road, 
	move_orc_ground = 130, 
	move_orc_road, 
	move_wolf_ground = 140, 
	move_wolf_road, 
	move_pikeman_ground = 143, 
	move_pikeman_road, 
	move_crossbow_ground = 146, 
	move_crossbow_road, 
	move_woman_ground = 149, 
	move_woman_road, 
	move_goblin_ground = 152, 
	move_goblin_road, 
	move_skeleton_ground = 155, 
	move_skeleton_road, 
	move_golem_ground = 157, 
	move_golem_road, 
	move_dragon_fly_ground = 159, 
	move_dragon_fly_road, 
	move_bear_ground = 161, 
	move_bear_road, 
	/// <summary>
	/// move_bear_road is 162, so this marker comes right after it.
	/// </summary>
	____HIT______ = 163, 
	hit_bow = 300, 
	hit_crossbow, 
	hit_catapult, 
	hit_cannon, 
	hit_mortar, 
	hit_multicannon, 
	hit_ballista, 
	hit_scorpion, 
	hit_fireball, 
	hit_acid, 
	/// <summary>
	/// hit_bow is 300, so hit_acid ends at 309.
	/// </summary>
	____SPELLS____ = 310, 
	spell_spawn = 400, 
	spell_lighting, 
	spell_fireRain, 
	spell_Rage, 
	spell_weaponDamage, 
	spell_freeze, 
	spell_weaken, 
	spell_shield, 
	spell_mindControl, 
	spell_deadClimers, 
	/// <summary>
	/// spell_deadClimers is 409.
	/// </summary>
	____POTIONS___ = 410, 
	potion_heal = 500, 
	potion_reg, 
	potion_poison, 
	potion_speed, 
	/// <summary>
	/// potion_speed is 503.
	/// </summary>
	____ANIMATIONS___ = 504, 
	switch_lever = 600, 
}
[System.Serializable]
public enum eTeam
{
	humanEmpire, 
	humanPlayer, 
	duke, 
	dwarfEmpire, 
	dwarfPlayer, 
	goblinEmpire, 
	goblinPlayer, 
	elfEmpire, 
	elfPlayer, 
}
[System.Serializable]
public enum eUnitCreateType
{
	other, 
	teleport, 
	scroll, 
}
[System.Serializable]
public enum eUnitIdentifier
{
	none, 
	WyvernBoss, 
	Dummy, 
	GoblinSpirit, 
}
[System.Serializable]
public enum eUnitParam
{
	HP, 
	attack, 
	moveRange, 
	attackRange, 
	armor, 
	shield, 
}
[System.Serializable]
public enum eUnitType
{
	infantry, 
	calvary, 
	vehicle, 
	pikeman, 
	wolf, 
	bigMonster, 
	crossbow, 
	elf, 
	ship, 
	unicorn, 
	flying, 
	civil, 
	flying2, 
	spirit, 
}
[System.Serializable]
public enum eUpgrade
{
	none, 
	removeAds, 
	/// <summary>
	/// The explicit 2 equals the implicit value and pins it. Calvary jumps to 16, so no member has
	/// the value 15.
	/// </summary>
	human_ArmySize = 2, 
	human_TeamSize, 
	human_ShieldBearer, 
	human_Militia, 
	human_Crossbow, 
	human_Pikeman, 
	human_Catapult, 
	human_CatapultP, 
	human_Hero1, 
	human_Hero1Regeneration, 
	human_Mage, 
	human_MagesGuild, 
	human_AlchemyGuild, 
	human_Calvary = 16, 
	human_PikemanP, 
	human_CalvaryP, 
	human_CrossbowP, 
	human_ScrollRange, 
	human_ScrollCount, 
	human_ExtraMissionGold, 
	human_ShieldBearerP, 
	human_HealerP, 
	human_BallistaP, 
	/// <summary>
	/// resetTeleport through extraTeleportSlot take 96 to 99, just below the dwarf block.
	/// </summary>
	resetTeleport = 96, 
	allTemplars, 
	cheapTeleport, 
	extraTeleportSlot, 
	/// <summary>
	/// Each race starts its own hundred: dwarf at 100, greenskin at 200 and elf at 300.
	/// </summary>
	dwarf_Race = 100, 
	dwarf_ArmySize, 
	dwarf_TeamSize, 
	dwarf_Hero1, 
	dwarf_Cannon, 
	dwarf_Mortar, 
	dwarf_Multicannon, 
	dwarf_Rifle, 
	dwarf_Hammer, 
	dwarf_Berserk, 
	dwarf_Boar, 
	dwarf_MortarP, 
	dwarf_MulticannonP, 
	dwarf_CannonP, 
	dwarf_BoarP, 
	greenskin_Race = 200, 
	greenskin_ArmySize, 
	greenskin_Mage, 
	greenskin_Melee, 
	greenskin_Bow, 
	greenskin_Shield, 
	greenskin_Orc, 
	greenskin_heavyOrc, 
	greenskin_Wolf, 
	greenskin_OrcBow, 
	greenskin_Hero1, 
	greenskin_Hero2, 
	greenskin_Wyvern, 
	greenskin_Shaman, 
	greenskin_DragonHero, 
	greenskin_GoblinHero, 
	greenskin_BowNew, 
	greenskin_MeleeNew, 
	greenskin_WolfNew, 
	greenskin_WyvernNew, 
	elf_Race = 300, 
	elf_Ballista, 
	elf_Scorpion, 
	elf_Sword, 
	elf_Scout, 
	elf_Archer, 
	elf_Mage, 
	elf_Healer, 
	elf_Unicorn, 
	elf_Hero1, 
	elf_Hero2, 
	elf_Bear, 
	elf_Hero2Regeneration, 
	elf_Hero1IgnoreArmor, 
	elf_Hero1HMul, 
	elf_ScrollRange, 
	elf_ScrollCount, 
	elf_ExtraMissionGold, 
	elf_Hero2HealAbility, 
	elf_MagesGuild, 
	elf_AlchemyGuild, 
	elf_ArmySize, 
	elf_SniperP, 
	/// <summary>
	/// Works out to 323, one past elf_SniperP; it is not a count of upgrades.
	/// </summary>
	num, 
}
[System.Serializable]
public enum eVO
{
	dead, 
	hit, 
	hitBack, 
	hitWeak, 
	attack, 
	select, 
	move, 
	selectEnemy, 
}
[System.Serializable]
public enum eVideoRewardType
{
	gold, 
	gem, 
	scroll, 
	potion, 
	/// <summary>
	/// Equals 4, the count of reward types above it.
	/// </summary>
	num, 
}
[System.Serializable]
public enum eWeather
{
	summer, 
	winter, 
	desert, 
	scorched, 
	/// <summary>
	/// Equals 4, the count of weathers above it.
	/// </summary>
	num, 
}
[System.Serializable]
public enum eWindow
{
	/// <summary>
	/// The first eight names share their values with eAct. buildCastleVillage (8) stands where eAct
	/// has buildCastle and buildVillage, so from buildTown on the two enums differ by one:
	/// buildTown is 9 here and 10 in eAct.
	/// </summary>
	captureField, 
	defendField, 
	breakAlliance, 
	attackField, 
	startAlliance, 
	searchMinerals, 
	buildMine, 
	cutForest, 
	/// <summary>
	/// Also indexes WorldmapWindows.windows[8] through Show(eWindow).
	/// </summary>
	buildCastleVillage, 
	buildTown, 
	buildCapitol, 
	/// <summary>
	/// Value 11, so opening every window needs a windows array of at least 12 entries.
	/// </summary>
	destroyCastle, 
}
