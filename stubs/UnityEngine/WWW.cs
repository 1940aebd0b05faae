// Engine stand-in (not Unity): WWW and WWWForm doing real HTTP through HttpClient. The request runs in the
// background; isDone turns true when it has finished; a coroutine may `yield return www` or poll isDone.
// A form is sent as a POST (application/x-www-form-urlencoded). error is null on success, else the HTTP
// status ("404 Not Found") or the failure's message.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		internal byte[] data
		{
			get
			{
				var sb = new StringBuilder();
				foreach (var f in fields)
				{
					if (sb.Length > 0) sb.Append('&');
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static readonly List<WWW> inFlight = new List<WWW>();

		readonly Task task;
		volatile bool done;
		byte[] body = new byte[0];
		string err;

		readonly string url;

		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, WWWForm form) : this(url, form != null ? form.data : null) { }

		WWW(string url, byte[] postData)
		{
			this.url = url;
			lock (inFlight) inFlight.Add(this);
			task = Run(postData);
		}

		async Task Run(byte[] postData)
		{
			try
			{
				HttpResponseMessage resp;
				if (postData == null) resp = await client.GetAsync(url).ConfigureAwait(false);
				else
				{
					var content = new ByteArrayContent(postData);
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
					resp = await client.PostAsync(url, content).ConfigureAwait(false);
				}
				using (resp)
				{
					body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				err = e is TaskCanceledException ? "Request timeout" : e.InnerException?.Message ?? e.Message;
			}
			finally
			{
				done = true;
				lock (inFlight) inFlight.Remove(this);
			}
		}

		public bool isDone { get { return done; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done ? (byte[])body.Clone() : new byte[0]; } }
		public string text { get { return done ? Encoding.UTF8.GetString(body) : ""; } }

		public void Dispose() { }

		// The player loop: while requests are in flight, a frame waits up to its own length in real time.
		internal static void WaitForRequests(float seconds)
		{
			Task[] tasks;
			lock (inFlight)
			{
				if (inFlight.Count == 0) return;
				tasks = inFlight.ConvertAll(w => w.task).ToArray();
			}
			Task.WaitAny(tasks, TimeSpan.FromSeconds(seconds));
		}

		internal static void Clear()
		{
			lock (inFlight) inFlight.Clear();
		}
	}
}
