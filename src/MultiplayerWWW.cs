/*
 * Wraps every backend call in a short-lived component. The public request methods turn their
 * arguments into name/value fields and a reply parser. Send creates the object and starts Run,
 * which posts the form, reads the JSON result and calls back. A reply with no JSON, no result or
 * the NotLoggedIn result goes to the error callback; any other result, failed or not, goes to the
 * reply callback, which each request method turns into its own typed values. The reply cache is a
 * static list shared by all requests and matched on account, action and fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using JSON;

/// <summary>
/// A web request to the multiplayer backend (base URL: the "MultiplayerWWWServer" config value):
/// a form POST to base URL + action, with the signed-in account's account_id and session. Each
/// request is a component on its own object that lives across scene loads; its coroutine calls the
/// reply or the error callback, and the object goes, so a held request tests false once it is done.
/// CancelRequest drops it without a callback. Replies asked with useCache are kept for cacheTime
/// seconds; every request that changes something clears them.
/// </summary>
[Serializable]
public class MultiplayerWWW : MonoBehaviour
{
	/// <summary>
	/// Shared by all requests; entries older than this are dropped at every cache lookup.
	/// </summary>
	[NonSerialized]
	public static float cacheTime = 60f;
	/// <summary>
	/// Holds only replies whose result was OK; cleared whole by any changing request that gets a
	/// result back.
	/// </summary>
	[NonSerialized]
	static List<CachedReply> cachedReplies = new List<CachedReply>();

	string action;
	Dictionary<string, string> fields = new Dictionary<string, string>();
	bool useCache;
	/// <summary>
	/// Set for requests that change backend state; their reply clears the whole cache instead of
	/// adding to it.
	/// </summary>
	bool changes;
	/// <summary>
	/// Set by CancelRequest so a Run that resumes before the object is gone stops without calling
	/// back.
	/// </summary>
	bool cancelled;
	Action<string, JSONObject> onReply;			// the reply's result and the whole reply
	Action<MultiplayerWWWErrorCode> onError;

	/// <summary>
	/// Pairs namesAndValues as name then value, e.g. ("type","2","past_period","1") makes two
	/// fields; an odd last name is dropped and a repeated name keeps its last value.
	/// </summary>
	static MultiplayerWWW Send(string action, bool useCache, bool changes, Action<string, JSONObject> onReply,
		Action<MultiplayerWWWErrorCode> onError, params string[] namesAndValues)
	{
		GameObject go = new GameObject("MultiplayerWWW " + action);
		// Survives scene loads, so a request started from one screen still finishes and calls back
		// after a scene change.
		DontDestroyOnLoad(go);
		MultiplayerWWW request = (MultiplayerWWW)go.AddComponent(typeof(MultiplayerWWW));
		request.action = action;
		request.useCache = useCache;
		request.changes = changes;
		request.onReply = onReply;
		request.onError = onError;
		for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
			request.fields[namesAndValues[i]] = namesAndValues[i + 1];
		request.StartCoroutine(request.Run());
		return request;
	}

	public virtual void CancelRequest()
	{
		cancelled = true;
		Destroy(gameObject);
	}

	/// <summary>
	/// Waits one frame first so that an answer known at once (not logged in, no server, cached
	/// reply) still arrives after Send has returned; otherwise a callback clearing the caller's
	/// stored request would run before the caller stores it.
	/// </summary>
	IEnumerator Run()
	{
		// The callbacks come after the caller has stored the request.
		yield return null;

		string account = CloudSave_UserSession.logged_account_id.ToString();
		string url = GameConfig.GetConfigValue("MultiplayerWWWServer");
		string text = null;
		// Stays the error when the post fails, the text is not JSON, or the result field is
		// missing or empty.
		MultiplayerWWWErrorCode error = MultiplayerWWWErrorCode.ErrorConnectingServer;
		// Login is checked before the server value, so with both missing the error is
		// CloudSaveNotLoggedIn.
		if (!CloudSave_UserSession.IsLoggedIn())
			error = MultiplayerWWWErrorCode.CloudSaveNotLoggedIn;
		else if (url.Length == 0)
			error = MultiplayerWWWErrorCode.CloudSaveNotInitialized;
		else
		{
			// A cached reply skips the post but still goes through the result checks and callbacks
			// below.
			CachedReply cached = useCache ? FindCachedReply(account) : null;
			if (cached != null)
				text = cached.reply;
			else
			{
				WWWForm form = new WWWForm();
				form.AddField("account_id", account);
				form.AddField("session", CloudSave_UserSession.logged_session);
				foreach (KeyValuePair<string, string> field in fields)
					form.AddField(field.Key, field.Value);
				// The action name is appended to the configured value as it stands, with no
				// separator added.
				WWW www = new WWW(url + action, form);
				yield return www;
				if (string.IsNullOrEmpty(www.error))
					text = www.text;
				else
					Debug.Log("MultiplayerWWW " + action + ": " + www.error);
			}
		}
		if (cancelled)
			yield break;
		// Queued for destruction before the callbacks, so the object goes even if a callback
		// throws.
		Destroy(gameObject);

		// Text that parses to something other than an object, such as a bare array, leaves the
		// result empty and ends in the error callback.
		JSONObject reply = text == null ? null : new JSONObject(text);
		string result = string.Empty;
		if (reply && reply.type == JSONObject.Type.OBJECT)
			reply.GetField(ref result, "result");
		result = result ?? string.Empty;
		if (result == "NotLoggedIn")
			error = MultiplayerWWWErrorCode.CloudSaveNotLoggedIn;
		if (result.Length == 0 || result == "NotLoggedIn")
		{
			if (onError != null)
				onError(error);
			yield break;
		}
		// Any non-empty result clears it, failure results included.
		if (changes)
			cachedReplies.Clear();
		else if (useCache && result == "OK" && FindCachedReply(account) == null)
			cachedReplies.Add(new CachedReply(account, action, fields, text, Time.time));
		if (onReply != null)
			onReply(result, reply);
	}

	CachedReply FindCachedReply(string account)
	{
		// E.g. with cacheTime 60, an entry stored at time 100 is dropped by any lookup after time
		// 160.
		cachedReplies.RemoveAll(c => Time.time - c.time > cacheTime);
		foreach (CachedReply c in cachedReplies)
		{
			// A match needs the same account, action and field count, then every field equal; the
			// same action with type "2" and type "3" makes two entries.
			if (c.logged_mail != account || c.action != action || c.@params.Count != fields.Count)
				continue;
			bool same = true;
			foreach (KeyValuePair<string, string> field in fields)
			{
				string value;
				same &= c.@params.TryGetValue(field.Key, out value) && value == field.Value;
			}
			if (same)
				return c;
		}
		return null;
	}

	// ---- reading replies ----

	static WWWReplyResult Result(string result)
	{
		WWWReplyResult r;
		// Result names not in WWWReplyResult become Unknown, which GetResultText shows as the
		// generic error.
		return Enum.TryParse(result, out r) ? r : WWWReplyResult.Unknown;
	}

	/// <summary>
	/// A missing field gives 0.
	/// </summary>
	static int Int(JSONObject o, string name)
	{
		int v = 0;
		o.GetField(ref v, name);
		return v;
	}

	static string Str(JSONObject o, string name)
	{
		string v = string.Empty;
		o.GetField(ref v, name);
		return v ?? string.Empty;
	}

	/// <summary>
	/// JSON true or a nonzero number counts as true; a missing field, a string or 0 gives false.
	/// </summary>
	static bool Bool(JSONObject o, string name)
	{
		JSONObject v = o.GetField(name);
		return v && (v.type == JSONObject.Type.BOOL ? v.b : v.type == JSONObject.Type.NUMBER && v.i != 0);
	}

	/// <summary>
	/// A missing list gives an empty array; each number is cast to int.
	/// </summary>
	static int[] Ints(JSONObject o, string name)
	{
		JSONObject list = o.GetField(name);
		int[] v = new int[list ? list.Count : 0];
		for (int i = 0; i < v.Length; i++)
			v[i] = (int)list[i].i;
		return v;
	}

	static DateTime Date(JSONObject o, string name)
	{
		// UTC in the reply, shown in local time
		DateTime d;
		// A missing or unparseable date gives the current local time.
		return DateTime.TryParseExact(Str(o, name), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out d) ? d : DateTime.Now;
	}

	/// <summary>
	/// A missing list gives an empty array.
	/// </summary>
	static LeaderboardScore[] Scores(JSONObject list)
	{
		LeaderboardScore[] scores = new LeaderboardScore[list ? list.Count : 0];
		for (int i = 0; i < scores.Length; i++)
		{
			scores[i] = new LeaderboardScore();
			list[i].GetField(ref scores[i].account_id, "account_id");
			scores[i].playerName = Str(list[i], "name");
			scores[i].position = Int(list[i], "position");
			scores[i].gamesCnt = Int(list[i], "games");
			scores[i].points = Int(list[i], "points");
		}
		return scores;
	}

	/// <summary>
	/// Returns null for a missing object, so callers may pass a null clan along with any result.
	/// </summary>
	static ClanInfo Clan(JSONObject o)
	{
		if (!o)
			return null;
		ClanInfo clan = new ClanInfo();
		o.GetField(ref clan.clan_id, "clan_id");
		o.GetField(ref clan.owner_id, "owner_id");
		clan.tag = Str(o, "tag");
		clan.name = Str(o, "name");
		clan.public_www = Str(o, "public_www");
		clan.private_www = Str(o, "private_www");
		return clan;
	}

	static string Flag(bool b)
	{
		return b ? "1" : "0";
	}

	/// <summary>
	/// Comma-joins each item's text, e.g. {3,7} gives "3,7" and an empty array gives "".
	/// </summary>
	static string Join<T>(T[] items)
	{
		string[] texts = new string[items.Length];
		for (int i = 0; i < items.Length; i++)
			texts[i] = items[i].ToString();
		return string.Join(",", texts);
	}

	// ---- the requests ----

	public static void SendStartingGame(bool clansOnlyGame, uint[] accountUIDs, int[] statTypes, uint sessionID, uint sessionKey,
		Action<WWWReplyResult> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// No handle is returned, so this cannot be cancelled; as a changing request its reply
		// empties the cache, so cached leaderboards are fetched again afterwards.
		Send("SendStartingGame", false, true, (result, reply) => { if (callback != null) callback(Result(result)); }, errorCallback,
			"clans_only", Flag(clansOnlyGame), "account_ids", Join(accountUIDs), "stat_types", Join(statTypes),
			"session_id", sessionID.ToString(), "session_key", sessionKey.ToString());
	}

	public static void SendPlayerScore(bool clansOnlyGame, bool noLeaderboardPoints, int scorePoints, bool noTournamentPoints, int tournamentPoints,
		int statType, uint sessionID, uint sessionKey, Action<WWWReplyResult> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		Send("SendPlayerScore", false, true, (result, reply) => { if (callback != null) callback(Result(result)); }, errorCallback,
			"clans_only", Flag(clansOnlyGame), "no_leaderboard_points", Flag(noLeaderboardPoints), "score_points", scorePoints.ToString(),
			"no_tournament_points", Flag(noTournamentPoints), "tournament_points", tournamentPoints.ToString(), "stat_type", statType.ToString(),
			"session_id", sessionID.ToString(), "session_key", sessionKey.ToString());
	}

	public static MultiplayerWWW GetPlayerScore(Action<int[], int[], int[]> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// The three arrays come from separate reply fields and are passed as read; a non-OK result
		// is reported as ErrorConnectingServer, the same as a failed connection.
		return Send("GetPlayerScore", false, false, (result, reply) => {
			if (result == "OK")
				callback(Ints(reply, "games"), Ints(reply, "scores"), Ints(reply, "positions"));
			else
				errorCallback(MultiplayerWWWErrorCode.ErrorConnectingServer);
		}, errorCallback);
	}

	public static MultiplayerWWW GetScoreLeaderboard(int type, int pastPeriod, bool useCache,
		Action<int, LeaderboardScore[], int, int> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		return GetLeaderboard("GetScoreLeaderboard", type, pastPeriod, useCache, callback, errorCallback);
	}

	public static MultiplayerWWW GetScoreClanLeaderboard(int type, int pastPeriod, bool useCache,
		Action<int, LeaderboardScore[], int, int> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		return GetLeaderboard("GetScoreClanLeaderboard", type, pastPeriod, useCache, callback, errorCallback);
	}

	static MultiplayerWWW GetLeaderboard(string action, int type, int pastPeriod, bool useCache,
		Action<int, LeaderboardScore[], int, int> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// The reply's own type and past period range are passed on, not the values asked for.
		return Send(action, useCache, false, (result, reply) => {
			if (result == "OK")
				callback(Int(reply, "type"), Scores(reply.GetField("leaderboard")), Int(reply, "past_period_min"), Int(reply, "past_period_max"));
			else
				errorCallback(MultiplayerWWWErrorCode.ErrorConnectingServer);
		}, errorCallback, "type", type.ToString(), "past_period", pastPeriod.ToString());
	}

	/// <summary>
	/// type: -1 the previous tournament, 0 the current one, 1 the next; the info is null when
	/// there is none.
	/// </summary>
	public static MultiplayerWWW GetTournamentInfo(int type, bool useCache, Action<int, TournamentInfo> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// The type comes from the top level of the reply, and the callback still runs with null
		// info when there is no tournament field.
		return Send("GetTournamentInfo", useCache, false, (result, reply) => {
			if (result != "OK")
			{
				errorCallback(MultiplayerWWWErrorCode.ErrorConnectingServer);
				return;
			}
			JSONObject t = reply.GetField("tournament");
			TournamentInfo info = null;
			if (t)
			{
				info = new TournamentInfo();
				info.type = Int(reply, "type");
				info.tournament_id = Int(t, "tournament_id");
				info.official_name = Str(t, "official_name");
				info.start_date = Date(t, "start_date");
				info.end_date = Date(t, "end_date");
				info.min_type = Int(t, "min_type");
				info.max_type = Int(t, "max_type");
				info.prize_1 = Str(t, "prize_1");
				info.prize_2 = Str(t, "prize_2");
				info.prize_3 = Str(t, "prize_3");
				info.isactive = Bool(t, "isactive");
				info.isfinished = Bool(t, "isfinished");
				info.leaderboard = Scores(t.GetField("leaderboard"));
			}
			callback(Int(reply, "type"), info);
		}, errorCallback, "type", type.ToString());
	}

	public static MultiplayerWWW ChangePlayerName(string name, Action<bool> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// The session name becomes the one in the reply, not the one sent, and only when changed
		// is true.
		return Send("ChangePlayerName", false, true, (result, reply) => {
			if (result != "OK")
			{
				errorCallback(MultiplayerWWWErrorCode.ErrorConnectingServer);
				return;
			}
			bool changed = Bool(reply, "changed");
			if (changed)
				CloudSave_UserSession.logged_player_name = Str(reply, "player_name");
			callback(changed);
		}, errorCallback, "name", name);
	}

	/// <summary>
	/// The clan of clanId, or when it is 0 the clan with that tag.
	/// </summary>
	public static MultiplayerWWW GetClanInfo(uint clanId, string tag, Action<WWWReplyResult, ClanInfo> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// Every non-empty result reaches callback, with a null clan when the reply has none; both
		// clan_id and tag are always sent.
		return Send("GetClanInfo", false, false, (result, reply) => callback(Result(result), Clan(reply.GetField("clan"))),
			errorCallback, "clan_id", clanId.ToString(), "tag", tag);
	}

	/// <summary>
	/// The player becomes owner and member of the new clan.
	/// </summary>
	public static MultiplayerWWW CreateClan(string tag, string name, string publicWWW, string privateWWW,
		Action<WWWReplyResult, ClanInfo> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// The session's clan id and tag are set before callback runs, so the callback already sees
		// the new clan.
		return Send("CreateClan", false, true, (result, reply) => {
			ClanInfo clan = Clan(reply.GetField("clan"));
			if (Result(result) == WWWReplyResult.OK && clan != null)
			{
				CloudSave_UserSession.logged_clan_id = clan.clan_id;
				CloudSave_UserSession.logged_clan_tag = clan.tag;
			}
			callback(Result(result), clan);
		}, errorCallback, "tag", tag, "name", name, "public_www", publicWWW, "private_www", privateWWW);
	}

	public static MultiplayerWWW ChangeClanConfig(string name, string publicWWW, string privateWWW,
		Action<WWWReplyResult> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		return Send("ChangeClanConfig", false, true, (result, reply) => callback(Result(result)), errorCallback,
			"name", name, "public_www", publicWWW, "private_www", privateWWW);
	}

	/// <summary>
	/// The names of the clan's members.
	/// </summary>
	public static MultiplayerWWW GetClanMembers(uint clanId, Action<WWWReplyResult, string[]> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// The result is not checked before reading members, so a failure result normally comes
		// with an empty list.
		return Send("GetClanMembers", false, false, (result, reply) => {
			JSONObject list = reply.GetField("members");
			string[] names = new string[list ? list.Count : 0];
			for (int i = 0; i < names.Length; i++)
				names[i] = Str(list[i], "name");
			callback(Result(result), names);
		}, errorCallback, "clan_id", clanId.ToString());
	}

	/// <summary>
	/// The owner invites a player by name; the player answers with InviteToClanReply.
	/// </summary>
	public static MultiplayerWWW SendInviteToClan(string playerName, Action<WWWReplyResult> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		return Send("SendInviteToClan", false, true, (result, reply) => callback(Result(result)), errorCallback, "player_name", playerName);
	}

	/// <summary>
	/// The clans that invited the player.
	/// </summary>
	public static MultiplayerWWW GetClanInvites(Action<ClanInfo[]> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// Any non-empty result, failures included, reaches callback; a missing list gives an empty
		// array.
		return Send("GetClanInvites", false, false, (result, reply) => {
			JSONObject list = reply.GetField("invites");
			ClanInfo[] clans = new ClanInfo[list ? list.Count : 0];
			for (int i = 0; i < clans.Length; i++)
				clans[i] = Clan(list[i]);
			callback(clans);
		}, errorCallback);
	}

	/// <summary>
	/// Accepting makes the player a member of the clan.
	/// </summary>
	public static MultiplayerWWW InviteToClanReply(ClanInfo clan, bool accept, Action<WWWReplyResult> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// The session's clan is set from the clan passed in, not from the reply, and only when
		// accepting succeeds.
		return Send("InviteToClanReply", false, true, (result, reply) => {
			if (Result(result) == WWWReplyResult.OK && accept)
			{
				CloudSave_UserSession.logged_clan_id = clan.clan_id;
				CloudSave_UserSession.logged_clan_tag = clan.tag;
			}
			callback(Result(result));
		}, errorCallback, "clan_id", clan.clan_id.ToString(), "accept", Flag(accept));
	}

	/// <summary>
	/// The owner leaving passes the clan to the oldest member; the last one leaving ends it.
	/// </summary>
	public static MultiplayerWWW LeaveClan(Action<WWWReplyResult> callback, Action<MultiplayerWWWErrorCode> errorCallback)
	{
		// The session's clan is cleared before callback on OK, so the callback already sees the
		// player without a clan.
		return Send("LeaveClan", false, true, (result, reply) => {
			if (Result(result) == WWWReplyResult.OK)
			{
				CloudSave_UserSession.logged_clan_id = 0;
				CloudSave_UserSession.logged_clan_tag = string.Empty;
			}
			callback(Result(result));
		}, errorCallback);
	}

	public static void SetNewsletterSetting(bool agree)
	{
		// Sent with no callbacks, so nothing reports its failure; its reply still empties the
		// cache.
		Send("SetNewsletterSetting", false, true, null, null, "agree", Flag(agree));
	}

	public static void ResetAddSkuItems()
	{
		Send("ResetAddSkuItems", false, true, null, null);
	}
}
