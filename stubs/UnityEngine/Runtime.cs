// Engine stand-in (not Unity): Time, Debug, Application, Screen, TouchScreenKeyboard and the inspector
// attributes. Application.OpenURL and CaptureScreenshot only log; Quit sends OnApplicationQuit, saves
// PlayerPrefs and sets EngineHost.quitRequested. Level indexes are the order of EngineHost.RegisterScene.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Supplies the clock, logging, level loading, screen and inspector attribute types. The host
	/// sets the time values, and logs and level loads are passed on to EngineHost.
	/// </summary>
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }

		internal static void ResetClock()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
			frameCount = 0;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { EngineHost.Log(Text(message)); }
		public static void LogWarning(object message) { EngineHost.Log("WARNING: " + Text(message)); }
		public static void LogError(object message) { EngineHost.Log("ERROR: " + Text(message)); }

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}

	public static class Application
	{
		internal static string level = "";

		public static string loadedLevelName { get { return level; } }
		public static int loadedLevel { get { return EngineHost.sceneNames.IndexOf(level); } }
		public static bool isEditor { get { return false; } }
		public static string persistentDataPath { get { return EngineHost.dataFolder; } }

		public static void LoadLevel(string name) { EngineHost.LoadLevel(name); }

		public static void LoadLevel(int index)
		{
			if (index < 0 || index >= EngineHost.sceneNames.Count)
				Debug.LogError("Level '" + index + "' couldn't be loaded because it has not been added to the build settings.");
			else EngineHost.LoadLevel(EngineHost.sceneNames[index]);
		}

		public static void Quit()
		{
			if (EngineHost.quitRequested) return;
			EngineHost.Shutdown();
			EngineHost.quitRequested = true;
		}

		public static void OpenURL(string url) { EngineHost.Log("OpenURL: " + url); }
		public static void CaptureScreenshot(string filename) { EngineHost.Log("CaptureScreenshot: " + filename); }
	}

	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

	public static class Screen
	{
		static int w = 1280, h = 720;

		public static int width { get { return w; } }
		public static int height { get { return h; } }
		/// <summary>
		/// Fixed at 96, where Unity reports the device's own dpi.
		/// </summary>
		public static float dpi { get { return 96f; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		/// <summary>
		/// The fullscreen flag is ignored, while Unity also switches the fullscreen mode; only the
		/// size reported by width and height changes.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			w = width;
			h = height;
		}
	}

	public static class TouchScreenKeyboard
	{
		public static bool isSupported { get { return false; } }
	}

	// ---- attributes ----
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

}
