using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>
/// The ads of the host's menu and base: a rewarded video asked for, watched and rewarded
/// (none offered when no video can be had), the full-screen ad when the base's menu button
/// changes the scene, the banner of the menu.
/// </summary>
public class AdsTests
{
	[Fact]
	public void RewardedVideoIsAskedWatchedAndRewardedOnce()
	{
		Start("Base_human");
		Player.SaveToDisk();
		EngineHost.Frames(2);
		Click("Watch_gold");
		Assert.Equal("Watch a video for 100 gold?", Text("RewardText"));
		Click("RewardYes");
		Assert.Equal(100, Player.GetGold());
		Assert.Equal("You got 100 gold.", Text("RewardText"));
		Click("RewardClose");
		Assert.Null(Find("RewardWindow"));
		Assert.Null(Find("Watch_gold"));
	}

	[Fact]
	public void NoVideoIsOfferedWhenNoneCanBeHad()
	{
		AdinCube.Rewarded.notAvailable = true;
		try
		{
			Start("Base_human");
			Player.SaveToDisk();
			EngineHost.Frames(3);
			Assert.Null(Find("Watch_gold"));
		}
		finally
		{
			AdinCube.Rewarded.notAvailable = false;
		}
	}

	[Fact]
	public void LeavingTheBaseShowsTheFullScreenAdAndTheMenuItsBanner()
	{
		List<string> log = new List<string>();
		Action<string> oldLog = EngineHost.log;
		EngineHost.log = log.Add;
		try
		{
			Start("Base_human");
			// the first full-screen ad is due a minute after the start
			FieldInfo next = typeof(AdsManager).GetField("nextShowInterstitialTime", BindingFlags.NonPublic | BindingFlags.Instance);
			next.SetValue(UnityEngine.Object.FindObjectOfType(typeof(AdsManager)), DateTime.Now);
			Click("MainMenu");
			Assert.DoesNotContain("AdinCube stand-in: showing banner Standard at Bottom", log);
			EngineHost.Wait(1);
			Assert.Contains("AdinCube stand-in: showing interstitial", log);
			Assert.Equal(LoadingLevel.levelMainMenu, Application.loadedLevelName);
			Assert.Contains("AdinCube stand-in: showing banner Standard at Bottom", log);
		}
		finally
		{
			EngineHost.log = oldLog;
		}
	}
}
