using JSON;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class TeamColorManager : MonoBehaviour
{
	public int maxTextureNum = 9;
	public FlagSetup[] flagSetup;
	static TeamColorManager instance = null;
	public static eTeam[] raceIndex = new eTeam[4]{ eTeam.humanPlayer, eTeam.goblinPlayer, eTeam.elfPlayer, eTeam.dwarfPlayer };
	static Texture[] texture = null;
	static bool destroyed = false;

	/// Called when the object is destroyed.
	public void OnDestroy()
	{
	}

	public static bool IsDestroyed()
	{
		return destroyed;
	}

	public static void Init()
	{
		if (instance != null) {
			return;
		}

		// Once destroyed is set, Init only logs an error and leaves instance null, so callers that
		// index instance or texture afterwards would throw.
		if (IsDestroyed()) {
			Debug.LogError("TeamColorManager.Init called after destroyed");
		}
		else {
			// Loads the prefab from Resources, keeps it across scene loads and caches its
			// component; the flag textures are loaded once and survive ClearAllMembers because
			// texture stays non-null.
			GameObject managerObject = Object.Instantiate(Resources.Load("_PARAMETERS/TeamColorManager") as GameObject) as GameObject;
			Object.DontDestroyOnLoad(managerObject);
			instance = managerObject.GetComponent(typeof(TeamColorManager)) as TeamColorManager;
			if (texture == null) {
				texture = new Texture[instance.maxTextureNum];
				for (int i = 0; i < instance.maxTextureNum; i++) {
					texture[i] = Resources.Load("FLAGS/Flag_" + i) as Texture;
				}
			}
		}
	}

	/// <summary>
	/// Return the Texture for the flag #i
	/// init if necessary
	/// </summary>
	public static Texture GetTexture(int i)
	{
		if (instance == null) {
			Init();
		}
		return texture[i];
	}

	public static int GetMaxTextureNum()
	{
		if (instance == null) {
			Init();
		}
		return instance.maxTextureNum;
	}

	/// <summary>
	/// Return the setup block for the team.
	/// </summary>
	public static FlagSetup GetSetup(eTeam team, eParty party)
	{
		// In multiplayer the match settings for the party take precedence; local setup is used
		// only when they return null.
		if (MultiplayerGame.instance) {
			FlagSetup colors = MultiplayerGame.instance.GetPlayerTeamColors(party);
			if (colors != null) {
				return colors;
			}
		}
		// No mulltiplayer or party==none
		// return local parameters
		return GetSetupLocal(team);
	}

	/// <summary>
	/// Returns the corresponding setup from flagSetup array.
	/// </summary>
	public static FlagSetup GetSetupLocal(eTeam team)
	{
		if (instance == null) {
			Init();
		}
		foreach (FlagSetup setup in instance.flagSetup) {
			if (setup.team == team) {
				return setup;
			}
		}
		return null;
	}

	public static void SetupMaterial(eTeam team, eParty party, Material m)
	{
		if (instance == null) {
			Init();
		}
		FlagSetup s = GetSetup(team, party);
		if (s == null) {
			return;
		}
		m.SetColor("_Color1", s.color1);
		m.SetColor("_Color2", s.color2);
		m.SetColor("_Color3", s.color3);
		// textureNum must be below maxTextureNum or the texture lookup throws.
		m.SetTexture("_MainTex", texture[s.textureNum]);
	}

	/// <summary>
	/// Used for objects with customized flag texture that use textures clothes and flag_down texture instead
	/// </summary>
	public static void SetupMaterialColors(eTeam team, eParty party, Material m)
	{
		if (instance == null) {
			Init();
		}
		FlagSetup s = GetSetup(team, party);
		if (s == null) {
			return;
		}
		// Clothes take the colours rotated by one slot compared with SetupMaterial and leave the
		// texture unchanged.
		m.SetColor("_Color1", s.color2);
		m.SetColor("_Color2", s.color3);
		m.SetColor("_Color3", s.color1);
	}

	public static void SetupMaterialHorse(eTeam team, eParty party, Material m)
	{
		if (instance == null) {
			Init();
		}
		FlagSetup s = GetSetup(team, party);
		if (s == null) {
			return;
		}
		m.SetColor("_Color1", s.color1);
		m.SetColor("_Color2", s.color3);
	}

	/// <summary>
	/// Returns the saved colors for the given race.
	/// </summary>
	public static FlagSetup GetColors(int race)
	{
		if (instance == null) {
			Init();
		}
		// raceIndex maps a race number to an eTeam whose int value indexes flagSetup, so flagSetup
		// must be ordered by eTeam value.
		return instance.flagSetup[(int)raceIndex[race]];
	}

	/// <summary>
	/// Sets the colors for the given race.
	/// </summary>
	public static void ChangeColor(int race, Color color1, Color color2, Color color3, int textureNum)
	{
		if (instance == null) {
			Init();
		}
		FlagSetup s = instance.flagSetup[(int)raceIndex[race]];
		s.color1 = color1;
		s.color2 = color2;
		s.color3 = color3;
		s.textureNum = textureNum;
		// This should ensure UI gets updated in singleplayer too.
		Player.RaiseChangesCounter();
	}

	public static void ClearAllMembers()
	{
		if (instance == null) {
			return;
		}
		GameObject go = instance.gameObject;
		// Clearing instance before Init forces a fresh prefab copy, which resets flagSetup to the
		// prefab's values.
		instance = null;
		Destroy(go);
		Init();
	}

	public static JSONObject GetSave()
	{
		if (instance == null) {
			Init();
		}
		JSONObject o = new JSONObject(JSONObject.Type.OBJECT);
		// version
		int version = 1;
		string save = string.Empty;
		// Format is count@c1@c2@c3@tex@ repeated per race in raceIndex order; LoadSave depends on
		// this order.
		save = save + raceIndex.Length + "@";
		for (int i = 0; i < raceIndex.Length; i++) {
			FlagSetup fs = instance.flagSetup[(int)raceIndex[i]];
			save = save + Color2String(fs.color1) + "@";
			save = save + Color2String(fs.color2) + "@";
			save = save + Color2String(fs.color3) + "@";
			save = save + fs.textureNum + "@";
		}
		o.AddField("FS", save);
		o.AddField("ver", version);
		return o;
	}

	public static void LoadSave(JSONObject save)
	{
		if (instance == null) {
			Init();
		}
		if (save == null) {
			return;
		}
		string fs = string.Empty;
		int version = 0;
		save.GetField(ref fs, "FS");
		save.GetField(ref version, "ver");
		// Splits on '@'; the trailing separator written by GetSave leaves an empty last element,
		// so four races give 1 + 16 + 1 = 18 parts.
		string[] s = fs.Split("@"[0]);
		// Fewer than five parts cannot hold the count plus one full race block, so the save is
		// ignored and current colours are kept.
		if (s.Length < 5) {
			return;
		}
		int raceCount = int.Parse(s[0]);
		// Reads only as many races as both the stored count and raceIndex allow, so a save with
		// more or fewer races still loads.
		for (int i = 0; i < raceCount && i < raceIndex.Length; i++) {
			// In version 0 only player was supported.
			if (version == 0 && raceIndex[i] != eTeam.humanPlayer) {
				continue;
			}
			FlagSetup setup = instance.flagSetup[(int)raceIndex[i]];
			// Each race takes four fields after the count: race 0 uses parts 1 to 4, race 2 uses
			// parts 9 to 12.
			int j = 1 + i * 4;
			setup.color1 = String2Color(s[j]);
			setup.color2 = String2Color(s[j + 1]);
			setup.color3 = String2Color(s[j + 2]);
			setup.textureNum = int.Parse(s[j + 3]);
		}
	}

	/// <summary>
	/// Compresses Color to an int with two decimal digits per channel.
	/// </summary>
	public static string Color2String(Color c)
	{
		// Each channel is scaled to 0..99 and truncated, e.g. r=1, g=0.5, b=0 gives 99 + 4900 + 0
		// = 4999; values outside 0..1 would spill into the next channel.
		int r = (int)(c.r * 99);
		int g = (int)(c.g * 99);
		int b = (int)(c.b * 99);
		g *= 100;
		b *= 10000;
		int n = r + g + b;
		return string.Empty + n;
	}

	/// <summary>
	/// Decompress Color from the int otained form Color2String.
	/// </summary>
	public static Color String2Color(string s)
	{
		int n = int.Parse(s);
		// Reverses Color2String: 4999 gives r=99, g=49, b=0, i.e. about (1, 0.49, 0); alpha is
		// always 1 and precision is limited to 1/99.
		float r = n % 100;
		float g = ((n / 100) % 100);
		float b = ((n / 10000) % 100);
		return new Color(r / 99, g / 99, b / 99);
	}

}
