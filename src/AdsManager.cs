/*
 * Runs AdinCube banner, interstitial and rewarded video ads from one instance that survives scene
 * loads. Each static entry point forwards to that instance, or returns false or does nothing when
 * there is none. Every frame, Update starts StepLoadAds, which reloads a hidden banner and
 * requests an interstitial or rewarded video once fewer than 60 seconds remain before it may show.
 * Update then runs StepShowBanner, which shows the banner while OnShowBanner calls outnumber
 * OnHideBanner calls. A completed reward reaches the stored callback on the next Update. Nothing
 * loads until Start has read the delays, applied the removed-ads state and set up the SDK.
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class AdsManager : MonoBehaviour
{
	/// <summary>
	/// ShowRewardWindow shows nothing when this is unassigned or when MUI_Input has no camera.
	/// </summary>
	public GameObject rewardWindow;
	public TextMesh rewardWindowText;

	/// <summary>
	/// Yes and No appear together for a question, and Close appears alone for a plain message.
	/// </summary>
	public GameObject rewardWindowButtonYes;
	public GameObject rewardWindowButtonNo;
	public GameObject rewardWindowButtonClose;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; every static entry point checks it first.
	/// </summary>
	[NonSerialized]
	private static AdsManager instance;

	/// <summary>
	/// When set, Start gives all three delays a 60-second value instead of the config values.
	/// </summary>
	private bool testing;

	/// <summary>
	/// When set, UpdateRemovedAdsInternal ignores a purchased ad removal, so ads still show.
	/// </summary>
	private bool testSkipRemovedAds;

	/// <summary>
	/// Seconds from Start until the first interstitial may show. Zero or less turns interstitials
	/// off, because StepLoadAds and CanShowNextFullScreenAd both require a positive value.
	/// </summary>
	private int firstInterstitialDelay;

	/// <summary>
	/// Seconds added to the next interstitial time after each interstitial is shown.
	/// </summary>
	private int nextInterstitialDelay;

	/// <summary>
	/// Cooldown in seconds between rewarded videos; after a reward error the next attempt waits a
	/// third of it.
	/// </summary>
	private int nextVideoRewardDelay;

	/// <summary>
	/// True only between a completed InitializeAdincube and UninitializeAdincube; every ad request
	/// and show checks it.
	/// </summary>
	private bool adinCubeInitialized;

	/// <summary>
	/// Blocks banners and interstitials but not rewarded videos, which check Platform.noRewardAds
	/// instead.
	/// </summary>
	private bool noAds;

	/// <summary>
	/// Reference count: each OnShowBanner adds one, each OnHideBanner removes one, and the banner
	/// shows while the count is above zero.
	/// </summary>
	private int showBannerCounter;

	/// <summary>
	/// Records that StepShowBanner has issued a show. It is kept apart from bannerVisible because a
	/// banner error hides the banner without clearing this flag.
	/// </summary>
	private bool setShowBanner;

	private bool bannerVisible;

	/// <summary>
	/// Set when a shown banner is hidden, so StepLoadAds loads a fresh one after a one-second wait.
	/// </summary>
	private bool cacheNextBanner;

	/// <summary>
	/// Rewarded video events set this too; while it is true, StepShowBanner holds back the banner.
	/// </summary>
	private bool interstitialVisible;

	private DateTime nextShowInterstitialTime;

	/// <summary>
	/// Stops StepLoadAds from calling Interstitial.Init again until the shown event clears it.
	/// </summary>
	private bool interstitialRequested;

	/// <summary>
	/// Limits the can-show log message to once per interstitial cycle; it is reset after each show.
	/// </summary>
	private bool interstitialCanShowLogged;

	/// <summary>
	/// Start restores this from the saved LastVideoReward time, so the cooldown lasts across a
	/// restart.
	/// </summary>
	private DateTime nextShowVideoRewardTime;

	/// <summary>
	/// Prevents repeated fetches; it is cleared on completion, error or hide.
	/// </summary>
	private bool videoRewardRequested;

	/// <summary>
	/// The SDK completion event sets this, and Update consumes it and runs the callback.
	/// </summary>
	private bool finishedReward;

	/// <summary>
	/// Called once with no arguments when a reward completes, then cleared.
	/// </summary>
	private ICallable finishedRewardCallback;

	[NonSerialized]
	private static string appKeyAndroid = "YOUR_ADINCUBE_ANDROID_APP_KEY";

	[NonSerialized]
	private static string appKeyIOS = "YOUR_ADINCUBE_IOS_APP_KEY";

	/// <summary>
	/// Defaults in seconds; Start replaces them with test or config values.
	/// </summary>
	public AdsManager()
	{
		this.firstInterstitialDelay = 120;
		this.nextInterstitialDelay = 900;
		this.nextVideoRewardDelay = 900;
	}

	/// <summary>
	/// Each call must be paired with an OnHideBanner call; an unpaired call keeps the counter above
	/// zero and the banner shown.
	/// </summary>
	public static void OnShowBanner()
	{
		AdsManager.Log("Ads: AdsManager.OnShowBanner");
		if (AdsManager.instance)
		{
			AdsManager adsManager = AdsManager.instance;
			adsManager.showBannerCounter = adsManager.showBannerCounter + 1;
		}
		else
		{
			AdsManager.Log("Ads: AdsManager.OnShowBanner -> !instance");
		}
	}

	public static void OnHideBanner()
	{
		AdsManager.Log("Ads: AdsManager.OnHideBanner");
		if (AdsManager.instance)
		{
			AdsManager adsManager = AdsManager.instance;
			adsManager.showBannerCounter = adsManager.showBannerCounter - 1;
		}
		else
		{
			AdsManager.Log("Ads: AdsManager.OnHideBanner -> !instance");
		}
	}

	/// <summary>
	/// Returns true only if an interstitial was actually shown; callers cannot show one before the
	/// delay ends.
	/// </summary>
	public static bool ShowFullScreen()
	{
		AdsManager.Log("Ads: AdsManager.ShowFullScreen");
		bool result;
		if (AdsManager.instance)
		{
			result = AdsManager.instance.ShowFullScreenInternal();
		}
		else
		{
			AdsManager.Log("Ads: AdsManager.ShowFullScreen -> !instance");
			result = false;
		}
		return result;
	}

	public static bool CanShowNextVideoReward()
	{
		// Returns false when there is no game save, even if a video is ready.
		return AdsManager.instance ? Player.HaveGameSave() && AdsManager.instance.CanShowNextVideoRewardInternal() : false;
	}

	public static bool ShowVideoReward()
	{
		AdsManager.Log("Ads: AdsManager.ShowVideoReward");
		bool result;
		if (AdsManager.instance)
		{
			result = AdsManager.instance.ShowVideoRewardInternal();
		}
		else
		{
			AdsManager.Log("Ads: AdsManager.ShowVideoReward -> !instance");
			result = false;
		}
		return result;
	}

	public static void UpdateRemovedAds()
	{
		AdsManager.Log("Ads: AdsManager.UpdateRemovedAds");
		if (AdsManager.instance)
		{
			AdsManager.instance.UpdateRemovedAdsInternal();
		}
		else
		{
			AdsManager.Log("Ads: AdsManager.UpdateRemovedAds -> !instance");
		}
	}

	public static void SetRemovedAds()
	{
		AdsManager.Log("Ads: AdsManager.UpdateRemovedAds");
		if (AdsManager.instance)
		{
			AdsManager.instance.SetRemovedAdsInternal();
		}
		else
		{
			AdsManager.Log("Ads: AdsManager.UpdateRemovedAds -> !instance");
		}
	}

	/// <summary>
	/// The callback is kept until a reward completes, and calling this again replaces it. The
	/// window's Yes button starts the video through OnRewardViewQuestionYes.
	/// </summary>
	public static void ShowVideoRewardViewQuestion(string msg, ICallable finishedCallback)
	{
		AdsManager.Log("Ads: AdsManager.ShowVideoRewardViewQuestion");
		if (AdsManager.instance)
		{
			AdsManager.instance.finishedRewardCallback = finishedCallback;
			AdsManager.instance.ShowRewardWindow(msg, true);
		}
		else
		{
			AdsManager.Log("Ads: AdsManager.ShowVideoRewardViewQuestion -> !instance");
		}
	}

	public static void ShowVideoRewardedMessage(string msg)
	{
		AdsManager.Log("Ads: AdsManager.ShowVideoRewardedMessage");
		if (AdsManager.instance)
		{
			AdsManager.instance.ShowRewardWindow(msg, false);
		}
		else
		{
			AdsManager.Log("Ads: AdsManager.ShowVideoRewardedMessage -> !instance");
		}
	}

	public static bool IsInterstitialVisible()
	{
		return (!AdsManager.instance) ? false : AdsManager.instance.interstitialVisible;
	}

	/// <summary>
	/// A later AdsManager's Awake would overwrite the static reference with itself.
	/// </summary>
	public virtual void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
		AdsManager.instance = this;
	}

	public virtual void Start()
	{
		// While testing, this replaces all three delays so ad timing can be checked within a
		// minute.
		int testingDelay = 60;
		AdsManager.Log("Ads: Start");
		if (this.testing)
		{
			this.firstInterstitialDelay = testingDelay;
			this.nextInterstitialDelay = testingDelay;
			this.nextVideoRewardDelay = testingDelay;
		}
		else
		{
			// Config values are in minutes; for example, 2 becomes 120 seconds.
			this.firstInterstitialDelay = GameConfig.GetConfigValueAsInt("FirstInterstitialDelayTimeInMin") * 60;
			this.nextInterstitialDelay = GameConfig.GetConfigValueAsInt("NextInterstitialDelayTimeInMin") * 60;
			this.nextVideoRewardDelay = GameConfig.GetConfigValueAsInt("WatchRewardVideoAdDelayInMin") * 60;
		}
		// The first interstitial countdown starts here at Start, not at the last interstitial
		// shown.
		this.nextShowInterstitialTime = DateTime.Now.AddSeconds((double)this.firstInterstitialDelay);
		// ShowVideoRewardInternal saves the last reward time in sortable format; with no saved
		// time, a reward is available at once.
		if (ObscuredPrefs.HasKey("LastVideoReward"))
		{
			this.nextShowVideoRewardTime = DateTime.Parse(ObscuredPrefs.GetString("LastVideoReward")).AddSeconds((double)this.nextVideoRewardDelay);
		}
		else
		{
			this.nextShowVideoRewardTime = DateTime.Now;
		}
		AdsManager.Log(RuntimeServices.op_Addition("Ads: next reward time: ", this.nextShowVideoRewardTime.ToString("s")));
		// The removed-ads state must be known before the SDK check below.
		this.UpdateRemovedAdsInternal();
		// The SDK is skipped only when banners and interstitials are removed and the platform also
		// disables rewarded ads.
		if (!this.noAds || !Platform.noRewardAds)
		{
			this.InitializeAdincube();
		}
	}

	/// <summary>
	/// Unsubscribes from the SDK's static events so they no longer reach this destroyed object.
	/// </summary>
	public virtual void OnDestroy()
	{
		this.UninitializeAdincube();
		AdsManager.instance = null;
	}

	public virtual void Update()
	{
		// A new StepLoadAds coroutine starts every frame; each one runs until its one-second wait
		// or to its end.
		this.StartCoroutine_Auto(this.StepLoadAds());
		this.StepShowBanner();
		// Reward completion is handled here, on the frame after the SDK event.
		if (this.finishedReward)
		{
			this.finishedReward = false;
			this.OnFinishedVideoAdReward();
		}
	}

	protected static void Log(string msg)
	{
	}

	protected virtual void InitializeAdincube()
	{
		AdsManager.Log("Ads: InitializeAdincube");
		// Below Android version 11 the method returns before adinCubeInitialized is set, so every
		// ad path stays off.
		if (Platform.GetAndroidVersion() < 11)
		{
			AdsManager.Log("Ads: InitializeAdincube - AndroidVersion<11 - not initialized");
			return;
		}
		AdinCube.SetAndroidAppKey(AdsManager.appKeyAndroid);
		AdinCube.SetIOSAppKey(AdsManager.appKeyIOS);
		// These handlers subscribe to static events; UninitializeAdincube removes the same set.
		AdinCubeInterstitialEventManager.OnAdCached += OnAdinCubeInterstitialCached;
		AdinCubeInterstitialEventManager.OnAdShown += OnAdinCubeInterstitialShown;
		AdinCubeInterstitialEventManager.OnError += OnAdinCubeInterstitialError;
		AdinCubeInterstitialEventManager.OnAdClicked += OnAdinCubeInterstitialClicked;
		AdinCubeInterstitialEventManager.OnAdHidden += OnAdinCubeInterstitialHidden;
		AdinCubeBannerEventManager.OnAdShown += OnAdinCubeBannerShown;
		AdinCubeBannerEventManager.OnError += OnAdinCubeBannerError;
		AdinCubeBannerEventManager.OnAdClicked += OnAdinCubeBannerClicked;
		AdinCubeRewardedEventManager.OnAdCompleted += OnAdinCubeRewardCompleted;
		AdinCubeRewardedEventManager.OnAdFetched += OnAdinCubeRewardFetched;
		AdinCubeRewardedEventManager.OnAdShown += OnAdinCubeRewardShown;
		AdinCubeRewardedEventManager.OnError += OnAdinCubeRewardError;
		AdinCubeRewardedEventManager.OnAdClicked += OnAdinCubeRewardClicked;
		AdinCubeRewardedEventManager.OnAdHidden += OnAdinCubeRewardHidden;
		this.adinCubeInitialized = true;
		// Loads the first banner; later loads happen in StepLoadAds after each hide.
		AdinCube.Banner.Load((AdinCube.Banner.Size)0, (AdinCube.Banner.Position)3);
	}

	protected virtual void UninitializeAdincube()
	{
		// This guard makes the unsubscribes run only after a completed InitializeAdincube, and
		// only once.
		if (this.adinCubeInitialized)
		{
			this.adinCubeInitialized = false;
			AdinCubeInterstitialEventManager.OnAdCached -= OnAdinCubeInterstitialCached;
			AdinCubeInterstitialEventManager.OnAdShown -= OnAdinCubeInterstitialShown;
			AdinCubeInterstitialEventManager.OnError -= OnAdinCubeInterstitialError;
			AdinCubeInterstitialEventManager.OnAdClicked -= OnAdinCubeInterstitialClicked;
			AdinCubeInterstitialEventManager.OnAdHidden -= OnAdinCubeInterstitialHidden;
			AdinCubeBannerEventManager.OnAdShown -= OnAdinCubeBannerShown;
			AdinCubeBannerEventManager.OnError -= OnAdinCubeBannerError;
			AdinCubeBannerEventManager.OnAdClicked -= OnAdinCubeBannerClicked;
			AdinCubeRewardedEventManager.OnAdCompleted -= OnAdinCubeRewardCompleted;
			AdinCubeRewardedEventManager.OnAdFetched -= OnAdinCubeRewardFetched;
			AdinCubeRewardedEventManager.OnAdShown -= OnAdinCubeRewardShown;
			AdinCubeRewardedEventManager.OnError -= OnAdinCubeRewardError;
			AdinCubeRewardedEventManager.OnAdClicked -= OnAdinCubeRewardClicked;
			AdinCubeRewardedEventManager.OnAdHidden -= OnAdinCubeRewardHidden;
		}
	}

	private void OnAdinCubeInterstitialCached()
	{
		AdsManager.Log("Ads: OnAdinCubeInterstitialCached");
	}

	private void OnAdinCubeInterstitialShown()
	{
		AdsManager.Log("Ads: OnAdinCubeInterstitialShown");
		this.OnShowInterstitial(true);
		// Clearing this lets StepLoadAds request the next interstitial as the new show time nears.
		this.interstitialRequested = false;
	}

	private void OnAdinCubeInterstitialError(string errorCode)
	{
		AdsManager.Log(RuntimeServices.op_Addition("Ads: OnAdinCubeInterstitialError: ", errorCode));
	}

	private void OnAdinCubeInterstitialClicked()
	{
		AdsManager.Log("Ads: OnAdinCubeInterstitialClicked");
	}

	private void OnAdinCubeInterstitialHidden()
	{
		AdsManager.Log("Ads: OnAdinCubeInterstitialAdHidden");
		this.OnShowInterstitial(false);
	}

	private void OnAdinCubeBannerShown()
	{
		AdsManager.Log("Ads: OnAdinCubeBannerShown");
	}

	private void OnAdinCubeBannerError(string errorCode)
	{
		AdsManager.Log(RuntimeServices.op_Addition("Ads: OnAdinCubeBannerError: ", errorCode));
		// A failed banner is hidden, but setShowBanner stays set. StepShowBanner will not show it
		// again until the counter drops to zero and rises again.
		if (this.bannerVisible)
		{
			AdsManager.Log("Ads: AdinCube.Banner.Hide");
			AdinCube.Banner.Hide();
			this.bannerVisible = false;
		}
	}

	private void OnAdinCubeBannerClicked()
	{
		AdsManager.Log("Ads: OnAdinCubeBannerClicked");
	}

	private void OnAdinCubeRewardCompleted()
	{
		AdsManager.Log("Ads: OnAdinCubeRewardCompleted");
		this.videoRewardRequested = false;
		this.finishedReward = true;
	}

	private void OnAdinCubeRewardFetched()
	{
		AdsManager.Log("Ads: OnAdinCubeRewardFetched");
	}

	private void OnAdinCubeRewardShown()
	{
		AdsManager.Log("Ads: OnAdinCubeRewardShown");
		this.OnShowInterstitial(true);
	}

	private void OnAdinCubeRewardError(string errorCode)
	{
		AdsManager.Log(RuntimeServices.op_Addition("Ads: OnAdinCubeRewardError: ", errorCode));
		this.videoRewardRequested = false;
		// Retries after a third of the cooldown. With 900 seconds, StepLoadAds fetches again once
		// fewer than 60 seconds remain, about 240 seconds after the error.
		this.nextShowVideoRewardTime = DateTime.Now.AddSeconds((double)((float)this.nextVideoRewardDelay / 3f));
	}

	private void OnAdinCubeRewardClicked()
	{
		AdsManager.Log("Ads: OnAdinCubeRewardClicked");
		// A click clears the visible flag, so banners may show again.
		this.OnShowInterstitial(false);
	}

	private void OnAdinCubeRewardHidden()
	{
		AdsManager.Log("Ads: OnAdinCubeRewardHidden");
		this.OnShowInterstitial(false);
		this.videoRewardRequested = false;
	}

	public virtual void OnShowInterstitial(bool show)
	{
		AdsManager.Log(RuntimeServices.op_Addition("Ads: OnShowInterstitial ", (object)show));
		// Rewarded videos also set this flag, so banners are held back while they play.
		this.interstitialVisible = show;
	}

	protected virtual void UpdateRemovedAdsInternal()
	{
		// Platform.noAds takes precedence; otherwise a purchased removal counts unless
		// testSkipRemovedAds is set.
		if (Platform.noAds)
		{
			this.noAds = true;
		}
		else if (Player.HasRemovedAds())
		{
			this.noAds = !this.testSkipRemovedAds;
		}
		else
		{
			this.noAds = false;
		}
		AdsManager.Log(RuntimeServices.op_Addition("Ads: AdManager.UpdateRemovedAds noAds=", (object)this.noAds));
	}

	protected virtual void SetRemovedAdsInternal()
	{
		// Forces noAds without checking Platform or the purchase state.
		this.noAds = true;
		AdsManager.Log(RuntimeServices.op_Addition("Ads: AdManager.SetRemovedAdsInternal noAds=", (object)this.noAds));
	}

	protected virtual IEnumerator StepLoadAds()
	{
		if (this.cacheNextBanner)
		{
			// The flag is cleared before the wait, so coroutines started on later frames do not
			// load a second banner.
			this.cacheNextBanner = false;
			yield return new WaitForSeconds(1f);
			AdsManager.Log("Ads: AdinCube.Banner.Load");
			AdinCube.Banner.Load((AdinCube.Banner.Size)0, (AdinCube.Banner.Position)3);
		}
		// Requests an interstitial once fewer than 60 seconds remain before it may show. With a
		// 120-second first delay, that is about 60 seconds after Start.
		if (this.adinCubeInitialized && !this.noAds && !(this.firstInterstitialDelay <= 0) && !((this.nextShowInterstitialTime - DateTime.Now).TotalSeconds >= 60f) && !this.interstitialRequested)
		{
			this.interstitialRequested = true;
			AdsManager.Log("Ads: AdinCube.Interstitial.Init()");
			AdinCube.Interstitial.Init();
		}
		if (this.adinCubeInitialized && !Platform.noRewardAds)
		{
			// Rewarded videos use the same 60-second lead and are also fetched when the show time
			// has already passed.
			if (!((this.nextShowVideoRewardTime - DateTime.Now).TotalSeconds >= 60f) && !this.videoRewardRequested)
			{
				this.videoRewardRequested = true;
				AdsManager.Log("Ads: AdinCube.Rewarded.Fetch()");
				AdinCube.Rewarded.Fetch();
			}
		}
		if (this.adinCubeInitialized && !this.noAds && !this.interstitialCanShowLogged && this.CanShowNextFullScreenAd())
		{
			this.interstitialCanShowLogged = true;
			AdsManager.Log("Ads: CanShowNextFullScreenAd");
		}
	}

	protected virtual void StepShowBanner()
	{
		// Shows the banner once each time the counter rises above zero, and waits while an
		// interstitial or rewarded video is on screen.
		if (this.adinCubeInitialized && !this.noAds && this.showBannerCounter > 0)
		{
			if (!this.setShowBanner && !AdsManager.IsInterstitialVisible())
			{
				AdsManager.Log("Ads: AdinCube.Banner.Show");
				this.setShowBanner = true;
				this.bannerVisible = true;
				AdinCube.Banner.Show((AdinCube.Banner.Size)0, (AdinCube.Banner.Position)3);
			}
		}
		else if (this.setShowBanner)
		{
			AdsManager.Log("Ads: AdinCube.Banner.Hide()");
			// Reached when the counter is zero, ads are removed or the SDK is off. Only a banner
			// that is still visible is hidden and marked for reloading.
			this.setShowBanner = false;
			if (this.bannerVisible)
			{
				this.bannerVisible = false;
				AdinCube.Banner.Hide();
				this.cacheNextBanner = true;
			}
		}
	}

	protected virtual bool CanShowNextFullScreenAd()
	{
		// Every condition must hold: SDK set up, ads not removed, interstitials turned on, show
		// time reached, and the SDK reporting an ad ready.
		return this.adinCubeInitialized && !this.noAds && this.firstInterstitialDelay > 0 && (this.nextShowInterstitialTime - DateTime.Now).TotalSeconds <= 0 && AdinCube.Interstitial.IsReady();
	}

	protected virtual bool ShowFullScreenInternal()
	{
		AdsManager.Log("Ads: AdManager.ShowFullScreenInternal");
		bool result;
		if (!this.adinCubeInitialized || this.noAds)
		{
			AdsManager.Log("Ads: AdManager.ShowFullScreenInternal -> noAds");
			result = false;
		}
		else if (this.CanShowNextFullScreenAd())
		{
			AdsManager.Log("Ads: AdinCube.Interstitial.Show");
			AdinCube.Interstitial.Show();
			// The next interstitial may show nextInterstitialDelay seconds from now, 900 seconds
			// with the constructor default.
			this.nextShowInterstitialTime = DateTime.Now.AddSeconds((double)this.nextInterstitialDelay);
			this.interstitialCanShowLogged = false;
			result = true;
		}
		else
		{
			AdsManager.Log("Ads: AdManager.ShowFullScreenInternal -> !CanShowNextFullScreenAd");
			result = false;
		}
		return result;
	}

	protected virtual bool CanShowNextVideoRewardInternal()
	{
		// Unlike interstitials, rewarded videos are not blocked by noAds.
		return !Platform.noRewardAds && this.adinCubeInitialized && (this.nextShowVideoRewardTime - DateTime.Now).TotalSeconds <= 0 && AdinCube.Rewarded.IsReady();
	}

	protected virtual bool ShowVideoRewardInternal()
	{
		AdsManager.Log("Ads: AdManager.ShowVideoRewardInternal");
		bool result;
		if (this.CanShowNextVideoRewardInternal())
		{
			// Saved before the video shows, so the cooldown counts from the start of playback and
			// lasts across a restart. Start parses this sortable format.
			ObscuredPrefs.SetString("LastVideoReward", DateTime.Now.ToString("s"));
			this.nextShowVideoRewardTime = DateTime.Now.AddSeconds((double)this.nextVideoRewardDelay);
			AdsManager.Log("Ads: AdinCube.Rewarded.Show()");
			AdinCube.Rewarded.Show();
			result = true;
		}
		else
		{
			AdsManager.Log("Ads: AdManager.ShowVideoRewardInternal -> !CanShowNextVideoRewardInternal");
			result = false;
		}
		return result;
	}

	protected virtual void OnFinishedVideoAdReward()
	{
		AdsManager.Log("Ads: AdsManager.OnFinishedVideoAdReward");
		if (this.finishedRewardCallback != null)
		{
			ICallable callable = this.finishedRewardCallback;
			object[] args = new object[0];
			callable.Call(args);
			// Cleared after the call, so the callback runs once per question.
			this.finishedRewardCallback = null;
		}
	}

	protected virtual void ShowRewardWindow(string text, bool yesno)
	{
		// Without a window or camera nothing is shown, and any callback from
		// ShowVideoRewardViewQuestion stays stored.
		if (this.rewardWindow && MUI_Input.GetCamera())
		{
			this.rewardWindowText.text = text;
			this.rewardWindow.SetActive(true);
			// Placed at the camera's position, then moved one unit further along world z.
			this.rewardWindow.gameObject.transform.position = MUI_Input.GetCamera().gameObject.transform.position;
			Vector3 position = this.rewardWindow.gameObject.transform.position;
			position.z += 1f;
			this.rewardWindow.gameObject.transform.position = position;
			this.rewardWindowButtonYes.SetActive(yesno);
			this.rewardWindowButtonNo.SetActive(yesno);
			this.rewardWindowButtonClose.SetActive(!yesno);
			this.rewardWindowText.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);
		}
	}

	public virtual void OnRewardViewQuestionYes()
	{
		// The return value is not used.
		AdsManager.ShowVideoReward();
	}

	public virtual void OnRewardViewQuestionNo()
	{
	}

	public virtual void OnRewardedInfoClose()
	{
	}
}
