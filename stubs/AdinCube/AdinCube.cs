// Stand-in for the AdinCube ads SDK: there is no ad network here, so an ad "shown" is a log line
// and the SDK's events are raised at once (see AdinCubeEventManagers.cs). A rewarded video is
// watched to the end unless AdinCube.Rewarded.notAvailable is set (by a test, or for the host by
// the environment variable ADINCUBE_NOT_AVAILABLE=1): then no video can be fetched.
using System;
using UnityEngine;

public static class AdinCube
{
	private static string androidAppKey;
	private static string iosAppKey;

	public static void SetAndroidAppKey(string key)
	{
		androidAppKey = key;
	}

	public static void SetIOSAppKey(string key)
	{
		iosAppKey = key;
	}

	public static class Banner
	{
		// Only the values the game uses.
		public enum Size { Standard = 0 }
		public enum Position { Bottom = 3 }

		private static bool loaded;

		public static void Load(Size size, Position position)
		{
			loaded = true;
		}

		// Shows the loaded banner until Hide; the next one is loaded again.
		public static void Show(Size size, Position position)
		{
			if (!loaded)
			{
				AdinCubeBannerEventManager.RaiseError("no banner loaded");
				return;
			}
			Debug.Log("AdinCube stand-in: showing banner " + size + " at " + position);
			AdinCubeBannerEventManager.RaiseAdShown();
		}

		public static void Hide()
		{
			loaded = false;
			Debug.Log("AdinCube stand-in: hiding banner");
		}
	}

	public static class Interstitial
	{
		private static bool ready;

		public static void Init()
		{
			ready = true;
			AdinCubeInterstitialEventManager.RaiseAdCached();
		}

		public static bool IsReady()
		{
			return ready;
		}

		public static void Show()
		{
			if (!ready)
			{
				AdinCubeInterstitialEventManager.RaiseError("no interstitial ready");
				return;
			}
			ready = false;
			Debug.Log("AdinCube stand-in: showing interstitial");
			AdinCubeInterstitialEventManager.RaiseAdShown();
			AdinCubeInterstitialEventManager.RaiseAdHidden();
		}
	}

	public static class Rewarded
	{
		// The setting: true when no rewarded video is available.
		public static bool notAvailable = Environment.GetEnvironmentVariable("ADINCUBE_NOT_AVAILABLE") == "1";

		private static bool ready;

		public static void Fetch()
		{
			ready = !notAvailable;
			if (ready)
				AdinCubeRewardedEventManager.RaiseAdFetched();
			else
				AdinCubeRewardedEventManager.RaiseError("no rewarded video available");
		}

		public static bool IsReady()
		{
			return ready;
		}

		// A fetched video is watched to the end.
		public static void Show()
		{
			if (!ready)
			{
				AdinCubeRewardedEventManager.RaiseError("no rewarded video ready");
				return;
			}
			ready = false;
			Debug.Log("AdinCube stand-in: showing rewarded video");
			AdinCubeRewardedEventManager.RaiseAdShown();
			AdinCubeRewardedEventManager.RaiseAdCompleted();
			AdinCubeRewardedEventManager.RaiseAdHidden();
		}
	}
}
