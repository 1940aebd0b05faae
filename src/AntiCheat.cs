using UnityEngine;

/// <summary>
/// Cheat checks for multiplayer games. While a multiplayer game runs it watches for a speed hack
/// (game time, Time.time, running faster than real time, Time.realtimeSinceStartup: over each
/// checkInterval of real time, more than speedTolerance and half a second faster) and for an
/// encoded value changed from outside (EncodedInt); each is reported to MultiplayerGame, which
/// tells the other players: a speed hack once a game, a changed value once for each change seen
/// (either seen before the game, in the lobby, when the game starts).
/// </summary>
[System.Serializable]
public class AntiCheat : MonoBehaviour
{
	const float speedTolerance = 0.1f;
	const float checkInterval = 5f;

	[System.NonSerialized]
	private static AntiCheat instance;
	[System.NonSerialized]
	private static bool checking;
	[System.NonSerialized]
	private static bool obscuredValueChanged;

	private float startGameTime;
	private float startRealTime;
	private bool speedHackReported;

	/// <summary>
	/// Makes the object that runs the checks (kept across scenes).
	/// </summary>
	public static void Initialize()
	{
		if (instance)
			return;
		GameObject go = new GameObject("AntiCheat");
		DontDestroyOnLoad(go);
		instance = (AntiCheat)go.AddComponent(typeof(AntiCheat));
	}

	public static void OnStartMultiplayer()
	{
		Initialize();
		checking = true;
		instance.startGameTime = Time.time;
		instance.startRealTime = Time.realtimeSinceStartup;
		instance.speedHackReported = false;
	}

	public static void OnEndMultiplayer()
	{
		checking = false;
	}

	public static bool IsCheckMultiplayerCheating()
	{
		return checking;
	}

	public static void OnObscuredValueChanged()
	{
		obscuredValueChanged = true;
	}

	public virtual void Update()
	{
		if (!checking || !MultiplayerGame.instance || !MultiplayerGame.instance.IsGameStarted())
			return;

		float realTime = Time.realtimeSinceStartup - startRealTime;
		if (realTime >= checkInterval)
		{
			float gameTime = Time.time - startGameTime;
			if (!speedHackReported && gameTime > realTime * (1 + speedTolerance) + 0.5f)
			{
				speedHackReported = true;
				Debug.Log("AntiCheat: speed hack (game time " + gameTime + " s in " + realTime + " s)");
				MultiplayerGame.instance.OnSpeedHackDetected();
			}
			startGameTime = Time.time;
			startRealTime = Time.realtimeSinceStartup;
		}

		if (obscuredValueChanged)
		{
			obscuredValueChanged = false;
			Debug.Log("AntiCheat: changed encoded value");
			MultiplayerGame.instance.OnObscuredHackDetected();
		}
	}
}
