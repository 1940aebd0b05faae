// Stand-in for the AdinCube ads SDK's event managers: the events of the banner, the interstitial
// and the rewarded video that the game subscribes to, raised by the stand-in in AdinCube.cs.
// No ad is ever clicked here, so OnAdClicked is never raised.

public static class AdinCubeBannerEventManager
{
	public static event System.Action OnAdShown;
	public static event System.Action<string> OnError;
	public static event System.Action OnAdClicked;

	internal static void RaiseAdShown() { if (OnAdShown != null) OnAdShown(); }
	internal static void RaiseError(string error) { if (OnError != null) OnError(error); }
}

public static class AdinCubeInterstitialEventManager
{
	public static event System.Action OnAdCached;
	public static event System.Action OnAdShown;
	public static event System.Action<string> OnError;
	public static event System.Action OnAdClicked;
	public static event System.Action OnAdHidden;

	internal static void RaiseAdCached() { if (OnAdCached != null) OnAdCached(); }
	internal static void RaiseAdShown() { if (OnAdShown != null) OnAdShown(); }
	internal static void RaiseError(string error) { if (OnError != null) OnError(error); }
	internal static void RaiseAdHidden() { if (OnAdHidden != null) OnAdHidden(); }
}

public static class AdinCubeRewardedEventManager
{
	public static event System.Action OnAdCompleted;
	public static event System.Action OnAdFetched;
	public static event System.Action OnAdShown;
	public static event System.Action<string> OnError;
	public static event System.Action OnAdClicked;
	public static event System.Action OnAdHidden;

	internal static void RaiseAdCompleted() { if (OnAdCompleted != null) OnAdCompleted(); }
	internal static void RaiseAdFetched() { if (OnAdFetched != null) OnAdFetched(); }
	internal static void RaiseAdShown() { if (OnAdShown != null) OnAdShown(); }
	internal static void RaiseError(string error) { if (OnError != null) OnError(error); }
	internal static void RaiseAdHidden() { if (OnAdHidden != null) OnAdHidden(); }
}
