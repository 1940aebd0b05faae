// Stand-in for the HomeNet networking library: NetByteStream, the packet payload. Values are written
// one after another with no type marks: int/uint/float 4 bytes little-endian, short 2, bool and byte
// 1, string = int32 UTF-8 byte count + bytes, arrays = int32 count + items.
using System;
using System.IO;
using System.Text;

namespace HomeNet
{
	public class NetByteStream
	{
		MemoryStream write = new MemoryStream();
		byte[] read;
		int pos;

		public NetByteStream() { }

		public NetByteStream(byte[] data) { Attach(data); }

		/// Resets the stream and writes the values in order.
		public void ClearWrite(params object[] values)
		{
			write.SetLength(0);
			foreach (object v in values)
				Write(v);
		}

		public void Write(object v)
		{
			switch (v)
			{
				case int i: Put(BitConverter.GetBytes(i)); break;
				case uint u: Put(BitConverter.GetBytes(u)); break;
				case short s: Put(BitConverter.GetBytes(s)); break;
				case float f: Put(BitConverter.GetBytes(f)); break;
				case bool b: write.WriteByte(b ? (byte)1 : (byte)0); break;
				case byte b: write.WriteByte(b); break;
				case sbyte b: write.WriteByte((byte)b); break;
				case string s:
					byte[] bytes = Encoding.UTF8.GetBytes(s);
					Write(bytes.Length);
					Put(bytes);
					break;
				case byte[] a: Write(a.Length); Put(a); break;
				case Array a:
					Write(a.Length);
					foreach (object item in a) Write(item);
					break;
				case null: throw new ArgumentNullException("value");
				default: throw new ArgumentException("NetByteStream can't write " + v.GetType());
			}
		}

		void Put(byte[] b) { write.Write(b, 0, b.Length); }

		/// The written bytes.
		public byte[] GetBytes() { return write.ToArray(); }

		/// Reads from these bytes from the start.
		public void Attach(byte[] data)
		{
			read = data ?? new byte[0];
			pos = 0;
		}

		public void Detach()
		{
			read = null;
			pos = 0;
		}

		public T Read<T>() { return (T)Read(typeof(T)); }

		object Read(Type t)
		{
			if (t == typeof(int)) { pos += 4; return BitConverter.ToInt32(read, pos - 4); }
			if (t == typeof(uint)) { pos += 4; return BitConverter.ToUInt32(read, pos - 4); }
			if (t == typeof(short)) { pos += 2; return BitConverter.ToInt16(read, pos - 2); }
			if (t == typeof(float)) { pos += 4; return BitConverter.ToSingle(read, pos - 4); }
			if (t == typeof(bool)) return read[pos++] != 0;
			if (t == typeof(byte)) return read[pos++];
			if (t == typeof(sbyte)) return (sbyte)read[pos++];
			if (t == typeof(string))
			{
				int n = (int)Read(typeof(int));
				pos += n;
				return Encoding.UTF8.GetString(read, pos - n, n);
			}
			if (t == typeof(byte[]))
			{
				int n = (int)Read(typeof(int));
				var b = new byte[n];
				Array.Copy(read, pos, b, 0, n);
				pos += n;
				return b;
			}
			if (t.IsArray)
			{
				int n = (int)Read(typeof(int));
				Array a = Array.CreateInstance(t.GetElementType(), n);
				for (int i = 0; i < n; i++)
					a.SetValue(Read(t.GetElementType()), i);
				return a;
			}
			throw new ArgumentException("NetByteStream can't read " + t);
		}
	}
}
