// Stand-in for the HomeNet networking library: the two kinds of TCP connection it uses on 127.0.0.1.
// Frames (int32 length + body) between games; text lines (TAB-separated, percent-encoded fields)
// to the master and chat servers. Reading runs on a background thread; the owner posts what it
// reads to the main thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace HomeNet
{
	/// A framed connection to another game. Ping/pong are answered on the reading thread, so the
	/// round trip time is the network's.
	internal class Link
	{
		internal const byte Ping = 100, Pong = 101;

		TcpClient tcp;
		NetworkStream stream;
		readonly object writeLock = new object();
		long pingSent;
		volatile int rtt;
		public short playerId = -1;
		public bool leaving;

		public int Rtt { get { return rtt; } }

		/// Connects in the background; then ok(link) or fail() runs through post.
		public static void Connect(string host, int port, Action<Action> post, Action<Link> ok, Action fail)
		{
			Task.Run(() => {
				var c = new TcpClient();
				try
				{
					if (!c.ConnectAsync(host, port).Wait(NetConfig.joinSessionTimeoutMs))
						throw new TimeoutException();
				}
				catch
				{
					c.Close();
					post(fail);
					return;
				}
				post(() => ok(new Link(c)));
			});
		}

		public Link(TcpClient tcp)
		{
			this.tcp = tcp;
			tcp.NoDelay = true;
			stream = tcp.GetStream();
		}

		/// Starts reading frames; onFrame and onClosed run on the reading thread.
		public void Start(Action<Link, byte[]> onFrame, Action<Link> onClosed)
		{
			new Thread(() => {
				try
				{
					var len = new byte[4];
					while (ReadFull(len))
					{
						var body = new byte[BitConverter.ToInt32(len, 0)];
						if (!ReadFull(body)) break;
						if (body.Length == 1 && body[0] == Ping) Send(new byte[] { Pong });
						else if (body.Length == 1 && body[0] == Pong)
							rtt = Math.Max(1, (int)Math.Ceiling((Stopwatch.GetTimestamp() - Interlocked.Read(ref pingSent)) * 1000.0 / Stopwatch.Frequency));
						else onFrame(this, body);
					}
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
				catch (SocketException) { }
				onClosed(this);
			}) { IsBackground = true }.Start();
		}

		bool ReadFull(byte[] b)
		{
			int got = 0;
			while (got < b.Length)
			{
				int n = stream.Read(b, got, b.Length - got);
				if (n <= 0) return false;
				got += n;
			}
			return true;
		}

		public void SendPing()
		{
			Interlocked.Exchange(ref pingSent, Stopwatch.GetTimestamp());
			Send(new byte[] { Ping });
		}

		public void Send(byte[] body)
		{
			try
			{
				lock (writeLock)
				{
					stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
					stream.Write(body, 0, body.Length);
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}

		public void Close()
		{
			try { tcp.Close(); } catch { }
		}
	}

	/// A text-line connection to the master or a chat room; lines sent before it is connected wait.
	internal class LineLink
	{
		TcpClient tcp;
		StreamWriter writer;
		readonly List<string> pending = new List<string>();
		bool closed;

		/// onLine and onClosed run on the reading thread; onClosed also when the connect fails.
		public LineLink(string host, int port, Action<string[]> onLine, Action onClosed)
		{
			Task.Run(() => {
				try
				{
					var c = new TcpClient();
					if (!c.ConnectAsync(host, port).Wait(NetConfig.joinSessionTimeoutMs))
						throw new TimeoutException();
					var s = c.GetStream();
					var reader = new StreamReader(s, new UTF8Encoding(false));
					lock (pending)
					{
						tcp = c;
						if (closed) { c.Close(); throw new ObjectDisposedException("link"); }
						writer = new StreamWriter(s, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
						foreach (string line in pending) writer.WriteLine(line);
						pending.Clear();
					}
					string l;
					while ((l = reader.ReadLine()) != null)
					{
						string[] f = l.Split('\t');
						for (int i = 0; i < f.Length; i++) f[i] = Uri.UnescapeDataString(f[i]);
						onLine(f);
					}
				}
				catch (Exception) { }
				onClosed();
			});
		}

		public void Send(params object[] fields)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < fields.Length; i++)
			{
				if (i > 0) sb.Append('\t');
				sb.Append(Uri.EscapeDataString(Convert.ToString(fields[i], System.Globalization.CultureInfo.InvariantCulture) ?? ""));
			}
			try
			{
				lock (pending)
				{
					if (closed) return;
					if (writer == null) pending.Add(sb.ToString());
					else writer.WriteLine(sb.ToString());
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}

		public void Close()
		{
			lock (pending)
			{
				closed = true;
				try { if (tcp != null) tcp.Close(); } catch { }
			}
		}
	}
}
