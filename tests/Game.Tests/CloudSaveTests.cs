using System;
using System.IO;
using UnityEngine;
using Xunit;
using static TestKit;

public class CloudSaveTests
{
	// The servers' stand-in on free ports, the game's cloud save setting pointed at it.
	static void StartServers(string folder)
	{
		Servers.ServersMain.Start(0, Path.Combine(folder, "servers"));
		SetConfig("CloudSaveServer", "http://127.0.0.1:" + Servers.ServersMain.BackendPort + "/");
	}

	/// <summary>
	/// Signing in sends the local save to the cloud save service; signing in again with the local
	/// save gone compares the two and imports the cloud one, so the gems come back.
	/// </summary>
	[Fact]
	public void SignInSendsLocalSaveAndImportsItBack()
	{
		string folder = Fresh();
		StartServers(folder);
		try
		{
			Player.Init();
			Player.SetGems(7);
			Player.SaveToDisk();

			CloudSave_Controller.Instance.Login("player@test", "secret");
			WaitFor(() => CloudSave_UserSession.IsLoggedIn());
			EngineHost.Frames(30);

			CloudSave_Controller.Instance.Login("player@test", "secret");
			Player.ClearSave(false);
			Assert.Equal(1, Player.GetGems());
			WaitFor(() => Player.GetGems() == 7);
			Assert.Equal(7, Player.GetGems());
		}
		finally
		{
			CloudSave_UserSession.logged_account_id = 0;
			Servers.ServersMain.Stop();
		}
	}

	/// <summary>
	/// Signed in from the menu's window, a save of another game on the same account is a conflict:
	/// the message box asks, and yes takes the cloud save.
	/// </summary>
	[Fact]
	public void SaveOfAnotherGameAsksWhichToKeep()
	{
		Start(LoadingLevel.levelMainMenu);
		StartServers(EngineHost.dataFolder);
		try
		{
			Player.SetGems(7);
			Player.SaveToDisk();
			SignIn();
			EngineHost.Frames(30);

			EngineHost.dataFolder = Directory.CreateTempSubdirectory("cloudsave2").FullName;
			Player.ClearAllMembers();
			Player.SetGems(3);
			Player.SaveToDisk();
			Click("SignIn");
			Click("Login");
			WaitFor(() => Find("MessageBox") != null);
			Assert.StartsWith(Trl.Get("tCloudSaveConflictQuestion"), Text("UI/MessageBox/Text"));
			Assert.Equal(3, Player.GetGems());
			Click("BoxYes");
			Assert.Equal(7, Player.GetGems());
		}
		finally
		{
			CloudSave_UserSession.logged_account_id = 0;
			Servers.ServersMain.Stop();
		}
	}

	static void SignIn()
	{
		Do("click SignIn", "click Mail", "type player@test", "click Password", "type secret", "click Login");
		WaitFor(() => CloudSave_UserSession.IsLoggedIn());
		EngineHost.Frames(30);
	}

	static void WaitFor(Func<bool> done)
	{
		for (int i = 0; i < 300 && !done(); i++)
			EngineHost.Frame();
	}
}
