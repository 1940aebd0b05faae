// Stand-in for the game's web backend: sign-in and cloud save, player name, scores, leaderboards,
// tournaments and clans over HTTP POST with form fields, JSON replies, kept in one data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using System.Threading;

namespace Servers
{
	public class Account
	{
		public uint id;
		public string mail = "", password = "", session = "", playerName = "", addSkuItems = "";
		public uint clanId;
		public bool newsletter;
		public string save, saveTime = "";
		public List<uint> invites = new List<uint>();
	}

	public class Clan
	{
		public uint id, ownerId;
		public string tag = "", name = "", publicWWW = "", privateWWW = "";
		public List<uint> members = new List<uint>();
	}

	public class Tournament
	{
		public int id, minType = 1, maxType = 4;
		public string name = "", start = "", end = "", prize1 = "", prize2 = "", prize3 = "";
	}

	/// One line of a board: board "p" player, "c" clan, "t" tournament; period 0 = all-time, yyyymm
	/// for a month, tournament id for a tournament.
	public class Score
	{
		public string board = "p";
		public uint owner;
		public int type, period, points, games;
	}

	/// One account in one game session: whether the game was counted and the score sent.
	public class GameRecord
	{
		public uint session, account;
		public int statType;
		public bool counted, scored;
	}

	public class Data
	{
		public uint nextAccountId = 1000, nextClanId = 1; // the game reserves low account ids for its developers (MultiplayerConfig.IsTestLevelCloudAccount)
		public bool autoMonthlyTournaments = true;
		public List<Account> accounts = new List<Account>();
		public List<Clan> clans = new List<Clan>();
		public List<Tournament> tournaments = new List<Tournament>();
		public List<Score> scores = new List<Score>();
		public List<GameRecord> games = new List<GameRecord>();
	}

	public class Backend
	{
		const string DateFormat = "yyyy-MM-dd HH:mm:ss";
		static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly JsonSerializerOptions replyOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		readonly HttpListener http = new HttpListener();
		readonly string dataFile;
		readonly Master master;
		readonly int maxClanMembers;
		readonly Data data;
		readonly Random random = new Random();

		public Backend(int port, string dataFile, Master master, int maxClanMembers)
		{
			this.dataFile = dataFile;
			this.master = master;
			this.maxClanMembers = maxClanMembers;
			data = File.Exists(dataFile) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), jsonOptions) : new Data();
			http.Prefixes.Add("http://127.0.0.1:" + port + "/");
			http.Start();
			new Thread(Loop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			try { http.Stop(); http.Close(); } catch { }
		}

		void Loop()
		{
			while (http.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = http.GetContext(); }
				catch { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
			}
		}

		void Serve(HttpListenerContext ctx)
		{
			JsonObject reply;
			try
			{
				var form = ReadForm(ctx.Request);
				string action = ctx.Request.Url.AbsolutePath.Trim('/');
				if (action.Length == 0 && form.ContainsKey("action")) action = form["action"];
				lock (data) reply = Handle(action, form);
			}
			catch (Exception e)
			{
				reply = Result("BadRequest");
				reply["error"] = e.Message;
			}
			byte[] body = Encoding.UTF8.GetBytes(reply.ToJsonString(replyOptions));
			try
			{
				ctx.Response.ContentType = "application/json; charset=utf-8";
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			}
			catch { }
		}

		// ---- form parsing (urlencoded, multipart, query) ----

		static Dictionary<string, string> ReadForm(HttpListenerRequest req)
		{
			var form = new Dictionary<string, string>();
			ParseUrlEncoded(req.Url.Query.TrimStart('?'), form);
			if (!req.HasEntityBody) return form;
			string body;
			using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
			string type = req.ContentType ?? "";
			int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
			{
				string boundary = "--" + type.Substring(b + 9).Trim('"');
				foreach (string part in body.Split(boundary))
				{
					int headEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
					if (headEnd < 0) continue;
					string head = part.Substring(0, headEnd);
					int n = head.IndexOf("name=\"", StringComparison.Ordinal);
					if (n < 0) continue;
					string name = head.Substring(n + 6, head.IndexOf('"', n + 6) - n - 6);
					string value = part.Substring(headEnd + 4);
					if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
					form[name] = value;
				}
			}
			else
				ParseUrlEncoded(body, form);
			return form;
		}

		static void ParseUrlEncoded(string s, Dictionary<string, string> form)
		{
			foreach (string pair in s.Split('&'))
			{
				if (pair.Length == 0) continue;
				int eq = pair.IndexOf('=');
				string k = eq < 0 ? pair : pair.Substring(0, eq);
				string v = eq < 0 ? "" : pair.Substring(eq + 1);
				form[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
			}
		}

		static string Str(Dictionary<string, string> f, string k) { return f.TryGetValue(k, out string v) ? v : ""; }
		static int Int(Dictionary<string, string> f, string k) { int.TryParse(Str(f, k), out int v); return v; }
		static uint UInt(Dictionary<string, string> f, string k) { uint.TryParse(Str(f, k), out uint v); return v; }
		static bool Bool(Dictionary<string, string> f, string k) { string v = Str(f, k); return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase); }

		static JsonObject Result(string result) { return new JsonObject { ["result"] = result }; }

		void Save()
		{
			string tmp = dataFile + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(data, jsonOptions));
			File.Move(tmp, dataFile, true);
		}

		static int Period(DateTime t) { return t.Year * 100 + t.Month; }
		static int PrevPeriod(int p) { return p % 100 == 1 ? (p / 100 - 1) * 100 + 12 : p - 1; }

		// ---- actions ----

		JsonObject Handle(string action, Dictionary<string, string> f)
		{
			if (action == "Login")
			{
				string mail = Str(f, "mail").Trim();
				if (mail.Length == 0) return Result("BadRequest");
				var acc = data.accounts.Find(a => a.mail.Equals(mail, StringComparison.OrdinalIgnoreCase));
				if (acc == null)
				{
					acc = new Account { id = data.nextAccountId++, mail = mail, password = Str(f, "password") };
					data.accounts.Add(acc);
				}
				else if (acc.password != Str(f, "password"))
					return Result("WrongPassword");
				acc.session = random.Next(1, int.MaxValue).ToString("x8") + random.Next(1, int.MaxValue).ToString("x8");
				Save();
				return SessionReply(acc);
			}

			var me = data.accounts.Find(a => a.id == UInt(f, "account_id"));
			if (me == null || me.session.Length == 0 || me.session != Str(f, "session"))
				return Result("NotLoggedIn");
			var myClan = data.clans.Find(c => c.id == me.clanId);

			switch (action)
			{
				case "GetSession":
					return SessionReply(me);
				case "UploadSave":
					me.save = Str(f, "save");
					me.saveTime = DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture);
					Save();
					return new JsonObject { ["result"] = "OK", ["save_time"] = me.saveTime };
				case "DownloadSave":
					if (me.save == null) return Result("NoSave");
					return new JsonObject { ["result"] = "OK", ["save"] = me.save, ["save_time"] = me.saveTime };
				case "DeleteSave":
					me.save = null;
					me.saveTime = "";
					Save();
					return Result("OK");
				case "ChangePlayerName":
				{
					string name = Str(f, "name").Trim();
					if (name.Length == 0) return Result("BadRequest");
					bool used = data.accounts.Exists(a => a != me && a.playerName.Equals(name, StringComparison.OrdinalIgnoreCase));
					if (!used) { me.playerName = name; Save(); }
					return new JsonObject { ["result"] = "OK", ["changed"] = !used, ["player_name"] = me.playerName };
				}
				case "SetNewsletterSetting":
					me.newsletter = Bool(f, "agree");
					Save();
					return Result("OK");
				case "ResetAddSkuItems":
					me.addSkuItems = "";
					Save();
					return Result("OK");
				case "SendStartingGame":
				{
					uint sid = UInt(f, "session_id");
					if (!master.IsIssued(sid, UInt(f, "session_key"))) return Result("InvalidSession");
					string[] ids = Str(f, "account_ids").Split(',', StringSplitOptions.RemoveEmptyEntries);
					string[] types = Str(f, "stat_types").Split(',', StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < ids.Length && i < types.Length; i++)
					{
						var rec = Record(sid, uint.Parse(ids[i]), int.Parse(types[i]));
						if (!rec.counted) CountGame(rec, Bool(f, "clans_only"));
					}
					Save();
					return Result("OK");
				}
				case "SendPlayerScore":
				{
					uint sid = UInt(f, "session_id");
					if (!master.IsIssued(sid, UInt(f, "session_key"))) return Result("InvalidSession");
					var rec = Record(sid, me.id, Int(f, "stat_type"));
					if (rec.scored) return Result("OK");
					bool clansOnly = Bool(f, "clans_only");
					if (!rec.counted) CountGame(rec, clansOnly);
					rec.scored = true;
					int points = Bool(f, "no_leaderboard_points") ? 0 : Int(f, "score_points");
					int tPoints = Bool(f, "no_tournament_points") ? 0 : Int(f, "tournament_points");
					int period = Period(DateTime.UtcNow);
					Line("p", me.id, 0, 0).points += points;
					if (rec.statType > 0) Line("p", me.id, rec.statType, period).points += points;
					if (clansOnly && myClan != null)
					{
						Line("c", myClan.id, 0, 0).points += points;
						if (rec.statType > 0) Line("c", myClan.id, rec.statType, period).points += points;
					}
					var t = Running();
					if (t != null && rec.statType >= t.minType && rec.statType <= t.maxType)
						Line("t", me.id, 0, t.id).points += tPoints;
					Save();
					return Result("OK");
				}
				case "GetPlayerScore":
				{
					var games = new JsonArray(); var scores = new JsonArray(); var positions = new JsonArray();
					int period = Period(DateTime.UtcNow);
					for (int type = 0; type <= 4; type++)
					{
						int p = type == 0 ? 0 : period;
						var board = Board("p", type, p);
						int idx = board.FindIndex(s => s.owner == me.id);
						games.Add(idx < 0 ? 0 : board[idx].games);
						scores.Add(idx < 0 ? 0 : board[idx].points);
						positions.Add(idx + 1);
					}
					return new JsonObject { ["result"] = "OK", ["games"] = games, ["scores"] = scores, ["positions"] = positions };
				}
				case "GetScoreLeaderboard":
				case "GetScoreClanLeaderboard":
				{
					bool clans = action == "GetScoreClanLeaderboard";
					int type = Int(f, "type");
					int now = Period(DateTime.UtcNow), max = PrevPeriod(now), min = max;
					foreach (var s in data.scores)
						if (s.board == (clans ? "c" : "p") && s.period != 0 && s.period < min) min = s.period;
					int period = type == 0 ? 0 : (Int(f, "past_period") == 0 ? now : Int(f, "past_period"));
					var reply = new JsonObject { ["result"] = "OK", ["type"] = type, ["past_period_min"] = min, ["past_period_max"] = max };
					reply["leaderboard"] = BoardJson(clans ? "c" : "p", type, period, clans ? (myClan == null ? 0 : myClan.id) : me.id);
					return reply;
				}
				case "GetTournamentInfo":
				{
					int type = Int(f, "type");
					var reply = new JsonObject { ["result"] = "OK", ["type"] = type };
					var t = TournamentOfType(type);
					if (t != null)
					{
						DateTime now = DateTime.UtcNow;
						reply["tournament"] = new JsonObject {
							["tournament_id"] = t.id, ["official_name"] = t.name, ["start_date"] = t.start, ["end_date"] = t.end,
							["min_type"] = t.minType, ["max_type"] = t.maxType,
							["prize_1"] = t.prize1, ["prize_2"] = t.prize2, ["prize_3"] = t.prize3,
							["isactive"] = Date(t.start) <= now && now < Date(t.end), ["isfinished"] = Date(t.end) <= now,
							["leaderboard"] = BoardJson("t", 0, t.id, me.id) };
					}
					return reply;
				}
				case "GetClanInfo":
				{
					uint id = UInt(f, "clan_id");
					string tag = Str(f, "tag");
					var clan = id != 0 ? data.clans.Find(c => c.id == id) : data.clans.Find(c => c.tag.Equals(tag, StringComparison.OrdinalIgnoreCase));
					if (clan == null) return Result("GetClanInfo_ClanNotFound");
					return new JsonObject { ["result"] = "OK", ["clan"] = ClanJson(clan, me) };
				}
				case "CreateClan":
				{
					string tag = Str(f, "tag").Trim();
					if (tag.Length == 0) return Result("BadRequest");
					if (myClan != null) return Result("Unknown");
					if (data.clans.Exists(c => c.tag.Equals(tag, StringComparison.OrdinalIgnoreCase)))
						return Result("CreateClan_TagAlreadyExist");
					var clan = new Clan { id = data.nextClanId++, ownerId = me.id, tag = tag, name = Str(f, "name"),
						publicWWW = Str(f, "public_www"), privateWWW = Str(f, "private_www") };
					clan.members.Add(me.id);
					data.clans.Add(clan);
					me.clanId = clan.id;
					me.invites.Clear();
					Save();
					return new JsonObject { ["result"] = "OK", ["clan"] = ClanJson(clan, me) };
				}
				case "ChangeClanConfig":
					if (myClan == null) return Result("ChangeClanConfig_ClanNotFound");
					if (myClan.ownerId != me.id) return Result("ChangeClanConfig_PlayerNotOwner");
					myClan.name = Str(f, "name");
					myClan.publicWWW = Str(f, "public_www");
					myClan.privateWWW = Str(f, "private_www");
					Save();
					return Result("OK");
				case "GetClanMembers":
				{
					var clan = data.clans.Find(c => c.id == UInt(f, "clan_id"));
					if (clan == null) return Result("GetClanMembers_ClanNotFound");
					var members = new JsonArray();
					foreach (uint m in clan.members)
						members.Add(new JsonObject { ["account_id"] = m, ["name"] = data.accounts.Find(a => a.id == m)?.playerName ?? "" });
					return new JsonObject { ["result"] = "OK", ["members"] = members };
				}
				case "SendInviteToClan":
				{
					if (me.clanId == 0) return Result("SendInviteToClan_NoClan");
					if (myClan == null) return Result("SendInviteToClan_ClanNotFound");
					if (myClan.ownerId != me.id) return Result("SendInviteToClan_NotClanOwner");
					string name = Str(f, "player_name").Trim();
					var other = data.accounts.Find(a => a.playerName.Length > 0 && a.playerName.Equals(name, StringComparison.OrdinalIgnoreCase));
					if (other == null) return Result("SendInviteToClan_PlayerNotFound");
					if (other.clanId == myClan.id) return Result("SendInviteToClan_PlayerAlreadyInThisClan");
					if (other.clanId != 0) return Result("SendInviteToClan_PlayerAlreadyInOtherClan");
					if (myClan.members.Count >= maxClanMembers) return Result("SendInviteToClan_ReachedMaximumNumberOfMembers");
					if (!other.invites.Contains(myClan.id)) other.invites.Add(myClan.id);
					Save();
					return Result("OK");
				}
				case "GetClanInvites":
				{
					var invites = new JsonArray();
					foreach (uint id in me.invites)
					{
						var clan = data.clans.Find(c => c.id == id);
						if (clan != null) invites.Add(ClanJson(clan, me));
					}
					return new JsonObject { ["result"] = "OK", ["invites"] = invites };
				}
				case "InviteToClanReply":
				{
					uint id = UInt(f, "clan_id");
					bool invited = me.invites.Remove(id);
					var clan = data.clans.Find(c => c.id == id);
					Save();
					if (!invited || clan == null) return Result("InviteToClanReply_ClanNotFound");
					if (!Bool(f, "accept")) return Result("OK");
					if (me.clanId == id) return Result("InviteToClanReply_PlayerAlreadyInThisClan");
					if (me.clanId != 0) return Result("InviteToClanReply_PlayerAlreadyInOtherClan");
					if (clan.members.Count >= maxClanMembers) return Result("InviteToClanReply_ReachedMaximumNumberOfMembers");
					clan.members.Add(me.id);
					me.clanId = id;
					me.invites.Clear();
					Save();
					return Result("OK");
				}
				case "LeaveClan":
					if (myClan == null) return Result("LeaveClan_ClanNotFound");
					RemoveMember(myClan, me);
					Save();
					return Result("OK");
				case "RemovePlayerFromClan":
				{
					if (me.clanId == 0) return Result("RemovePlayerFromClan_NoClan");
					if (myClan == null) return Result("RemovePlayerFromClan_ClanNotFound");
					if (myClan.ownerId != me.id) return Result("RemovePlayerFromClan_NotClanOwner");
					var other = data.accounts.Find(a => a.id == UInt(f, "member_id"));
					if (other == null || !myClan.members.Contains(other.id)) return Result("RemovePlayerFromClan_PlayerNotInClan");
					RemoveMember(myClan, other);
					Save();
					return Result("OK");
				}
			}
			return Result("UnknownAction");
		}

		JsonObject SessionReply(Account a)
		{
			var clan = data.clans.Find(c => c.id == a.clanId);
			return new JsonObject {
				["result"] = "OK", ["account_id"] = a.id, ["session"] = a.session, ["mail"] = a.mail,
				["player_name"] = a.playerName, ["clan_id"] = clan == null ? 0u : clan.id, ["clan_tag"] = clan == null ? "" : clan.tag,
				["newsletter_agree"] = a.newsletter, ["add_sku_items"] = a.addSkuItems, ["save_time"] = a.save == null ? "" : a.saveTime };
		}

		JsonObject ClanJson(Clan c, Account asker)
		{
			return new JsonObject {
				["clan_id"] = c.id, ["tag"] = c.tag, ["name"] = c.name, ["public_www"] = c.publicWWW,
				["private_www"] = c.members.Contains(asker.id) ? c.privateWWW : "", ["owner_id"] = c.ownerId,
				["members_count"] = c.members.Count };
		}

		void RemoveMember(Clan clan, Account a)
		{
			clan.members.Remove(a.id);
			a.clanId = 0;
			if (clan.members.Count == 0)
				data.clans.Remove(clan);
			else if (clan.ownerId == a.id)
				clan.ownerId = clan.members[0];
		}

		GameRecord Record(uint session, uint account, int statType)
		{
			var rec = data.games.Find(g => g.session == session && g.account == account);
			if (rec == null)
			{
				rec = new GameRecord { session = session, account = account, statType = statType };
				data.games.Add(rec);
			}
			return rec;
		}

		/// Counts one game for the account on every board its score would go to.
		void CountGame(GameRecord rec, bool clansOnly)
		{
			rec.counted = true;
			int period = Period(DateTime.UtcNow);
			Line("p", rec.account, 0, 0).games++;
			if (rec.statType > 0) Line("p", rec.account, rec.statType, period).games++;
			var acc = data.accounts.Find(a => a.id == rec.account);
			if (clansOnly && acc != null && acc.clanId != 0)
			{
				Line("c", acc.clanId, 0, 0).games++;
				if (rec.statType > 0) Line("c", acc.clanId, rec.statType, period).games++;
			}
			var t = Running();
			if (t != null && rec.statType >= t.minType && rec.statType <= t.maxType)
				Line("t", rec.account, 0, t.id).games++;
		}

		Score Line(string board, uint owner, int type, int period)
		{
			var s = data.scores.Find(x => x.board == board && x.owner == owner && x.type == type && x.period == period);
			if (s == null)
			{
				s = new Score { board = board, owner = owner, type = type, period = period };
				data.scores.Add(s);
			}
			return s;
		}

		/// The board sorted by points (more first), then games (fewer first), then id.
		List<Score> Board(string board, int type, int period)
		{
			return data.scores.Where(s => s.board == board && s.type == type && s.period == period && (s.games > 0 || s.points != 0))
				.OrderByDescending(s => s.points).ThenBy(s => s.games).ThenBy(s => s.owner).ToList();
		}

		JsonArray BoardJson(string board, int type, int period, uint mine)
		{
			var list = Board(board, type, period);
			var arr = new JsonArray();
			for (int i = 0; i < list.Count; i++)
			{
				if (i >= 10 && list[i].owner != mine) continue;
				string name = board == "c" ? data.clans.Find(c => c.id == list[i].owner)?.tag ?? ""
					: data.accounts.Find(a => a.id == list[i].owner)?.playerName ?? "";
				arr.Add(new JsonObject { ["account_id"] = list[i].owner, ["name"] = name, ["position"] = i + 1,
					["games"] = list[i].games, ["points"] = list[i].points });
			}
			return arr;
		}

		// ---- tournaments ----

		static DateTime Date(string s)
		{
			return DateTime.SpecifyKind(DateTime.ParseExact(s, DateFormat, CultureInfo.InvariantCulture), DateTimeKind.Utc);
		}

		/// With autoMonthlyTournaments, this month's and next month's tournaments exist.
		void EnsureMonthly()
		{
			if (!data.autoMonthlyTournaments) return;
			DateTime m = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);
			for (int i = 0; i < 2; i++, m = m.AddMonths(1))
			{
				int id = Period(m);
				if (data.tournaments.Exists(t => t.id == id)) continue;
				data.tournaments.Add(new Tournament { id = id, name = "Tournament " + m.ToString("yyyy-MM", CultureInfo.InvariantCulture),
					start = m.ToString(DateFormat, CultureInfo.InvariantCulture), end = m.AddMonths(1).ToString(DateFormat, CultureInfo.InvariantCulture),
					prize1 = "1-1|rubins=100", prize2 = "2-3|rubins=50" });
				Save();
			}
		}

		Tournament Running() { return TournamentOfType(0); }

		/// -1 the last finished, 0 the running one, 1 the next to start.
		Tournament TournamentOfType(int type)
		{
			EnsureMonthly();
			DateTime now = DateTime.UtcNow;
			Tournament best = null;
			foreach (var t in data.tournaments)
			{
				DateTime s = Date(t.start), e = Date(t.end);
				if (type == 0 && s <= now && now < e) return t;
				if (type < 0 && e <= now && (best == null || e > Date(best.end))) best = t;
				if (type > 0 && s > now && (best == null || s < Date(best.start))) best = t;
			}
			return best;
		}
	}
}
