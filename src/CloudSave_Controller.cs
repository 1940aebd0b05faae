using UnityEngine;
using System.Collections;
using JSON;
using ICallable = Boo.Lang.ICallable;

/// <summary>
/// Client of the cloud save service (its base URL is the "CloudSaveServer" config value): signs in
/// with a mail and password, then keeps the local save and the account's cloud save in step through
/// Player's ExportCloudSave, CompareSave and ImportCloudSave. Kept across scene loads; made on first
/// use of Instance when no scene holds one.
/// </summary>
[System.Serializable]
public class CloudSave_Controller : MonoBehaviour, ICallable
{
	// sign-in window (OnLogin is called by its button)
	public MUI_InputText mailInput;
	public MUI_InputText passwordInput;
	// a changed local save is sent at most once in this many seconds
	public float sendInterval = 60;

	[System.NonSerialized] static CloudSave_Controller instance;
	[System.NonSerialized] static float lastSendTime = float.MinValue;
	string lastSentSave = string.Empty;
	// true from sign-in until the local and cloud saves are reconciled: nothing is sent meanwhile
	bool syncing = false;
	string conflictCloudSave;

	public static CloudSave_Controller Instance
	{
		get
		{
			if (!instance)
				instance = (CloudSave_Controller)new GameObject("CloudSave_Controller").AddComponent(typeof(CloudSave_Controller));
			return instance;
		}
	}

	public virtual void Awake()
	{
		if (instance && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public virtual void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public static void ResetLastSendTime()
	{
		lastSendTime = float.MinValue;
	}

	public virtual void Update()
	{
		TrySendChangedLocalSave();
	}

	public virtual void OnLogin()
	{
		Login(mailInput.text, passwordInput.text);
	}

	public virtual void Login(string mail, string password)
	{
		StartCoroutine(LoginNow(mail, password));
	}

	IEnumerator LoginNow(string mail, string password)
	{
		CloudSave_UserSession.logged_account_id = 0;
		syncing = true;
		WWWForm form = new WWWForm();
		form.AddField("mail", mail);
		form.AddField("password", password);
		WWW www = new WWW(GameConfig.GetConfigValue("CloudSaveServer") + "Login", form);
		yield return www;
		JSONObject reply = Reply(www, "Login");
		if (reply == null)
			yield break;

		string session = string.Empty, playerName = string.Empty, clanTag = string.Empty, addSkuItems = string.Empty;
		uint accountId = 0, clanId = 0;
		reply.GetField(ref session, "session");
		reply.GetField(ref playerName, "player_name");
		reply.GetField(ref clanId, "clan_id");
		reply.GetField(ref clanTag, "clan_tag");
		reply.GetField(ref addSkuItems, "add_sku_items");
		reply.GetField(ref accountId, "account_id");
		CloudSave_UserSession.logged_session = session;
		CloudSave_UserSession.logged_player_name = playerName;
		CloudSave_UserSession.logged_clan_id = clanId;
		CloudSave_UserSession.logged_clan_tag = clanTag;
		CloudSave_UserSession.newsletter_agree = reply.GetField("newsletter_agree").b;
		CloudSave_UserSession.add_sku_items = addSkuItems;
		CloudSave_UserSession.logged_account_id = accountId;
		Debug.Log("CloudSave: signed in, account " + accountId);

		www = Request("DownloadSave", null);
		yield return www;
		reply = Reply(www, "DownloadSave");
		if (reply == null)
			yield break;

		string cloudSave = string.Empty;
		reply.GetField(ref cloudSave, "save");
		if (cloudSave.Length == 0)
		{
			// new account: a local save that belongs to another account is not handed over to it
			uint localSaveUserId = Player.GetSaveCloudUserId();
			if (localSaveUserId != 0 && localSaveUserId != accountId)
				Player.DeleteSaveOnRegisterNewCloudAccount();
			SendLocalSave();
			yield break;
		}

		string localSave = Player.ExportCloudSave();
		CloudSave_GameInterface.CompareSaveResult res = Player.CompareSave(localSave, cloudSave);
		Debug.Log("CloudSave: compare local and cloud save: " + res);
		if (res == CloudSave_GameInterface.CompareSaveResult.Local)
			SendLocalSave();
		else if (res == CloudSave_GameInterface.CompareSaveResult.Cloud)
			ImportCloudSave(cloudSave);
		else if (res == CloudSave_GameInterface.CompareSaveResult.Equal)
		{
			lastSentSave = localSave;
			syncing = false;
		}
		else
		{
			// saves of two different games: the player picks, yes takes the cloud one (see Call)
			conflictCloudSave = cloudSave;
			string[] labels = Player.GetSavePreviewLabels().Split('\n');
			string[] local = Player.GetSavePreview(localSave).Split('\n');
			string[] cloud = Player.GetSavePreview(cloudSave).Split('\n');
			string msg = Trl.Get("tCloudSaveConflictQuestion");
			for (int i = 0; i < labels.Length; i++)
				msg += "\n" + labels[i] + " " + local[i] + " / " + cloud[i];
			MessageBox.Show(msg, true, this);
		}
	}

	// answer of the save conflict question
	public object Call(object[] args)
	{
		if ((bool)args[0])
			ImportCloudSave(conflictCloudSave);
		else
			SendLocalSave();
		return null;
	}

	void ImportCloudSave(string cloudSave)
	{
		Player.ImportCloudSave(cloudSave);
		lastSentSave = cloudSave;
		syncing = false;
	}

	void SendLocalSave()
	{
		syncing = false;
		ResetLastSendTime();
		TrySendChangedLocalSave();
	}

	public virtual void TrySendChangedLocalSave()
	{
		if (!CloudSave_UserSession.IsLoggedIn() || syncing || Time.time < lastSendTime + sendInterval)
			return;
		lastSendTime = Time.time;
		string save = Player.ExportCloudSave();
		if (save == lastSentSave)
			return;
		lastSentSave = save;
		StartCoroutine(Send(Request("UploadSave", save), "UploadSave"));
	}

	public virtual void TrySendDeletedSave()
	{
		if (!CloudSave_UserSession.IsLoggedIn())
			return;
		lastSentSave = string.Empty;
		StartCoroutine(Send(Request("DeleteSave", null), "DeleteSave"));
	}

	IEnumerator Send(WWW www, string action)
	{
		yield return www;
		Reply(www, action);
	}

	// a request of the signed-in account; save is the "save" field or null
	WWW Request(string action, string save)
	{
		WWWForm form = new WWWForm();
		form.AddField("account_id", CloudSave_UserSession.logged_account_id.ToString());
		form.AddField("session", CloudSave_UserSession.logged_session);
		if (save != null)
			form.AddField("save", save);
		return new WWW(GameConfig.GetConfigValue("CloudSaveServer") + action, form);
	}

	// the reply's JSON object when its result is OK (or NoSave), else null with the error logged
	JSONObject Reply(WWW www, string action)
	{
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("CloudSave: " + action + " failed: " + www.error);
			return null;
		}
		JSONObject reply = new JSONObject(www.text);
		string result = string.Empty;
		reply.GetField(ref result, "result");
		if (result != "OK" && result != "NoSave")
		{
			Debug.Log("CloudSave: " + action + " failed: " + result);
			return null;
		}
		return reply;
	}
}
