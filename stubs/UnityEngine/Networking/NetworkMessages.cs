// Stand-in for UNet's messages: NetworkWriter/NetworkReader (a little-endian binary format), MessageBase, NetworkMessage, MsgType, NetworkInstanceId, NetworkCRC, the attributes (see README).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum NetworkLogLevel { Off = 0, Informational = 1, Full = 3 }

	public static class Network
	{
		public static NetworkLogLevel logLevel { get; set; }
	}
}

namespace UnityEngine.Networking
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute { public string hook; }
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute { public int channel = 0; }
	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute { public int channel = 0; }
	[AttributeUsage(AttributeTargets.Method)]
	public class ServerAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)]
	public class ServerCallbackAttribute : Attribute { }

	public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
	{
		readonly uint m_Value;
		public NetworkInstanceId(uint value) { m_Value = value; }
		public uint Value { get { return m_Value; } }
		public static readonly NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);
		public static readonly NetworkInstanceId Zero = new NetworkInstanceId(0);
		public bool Equals(NetworkInstanceId other) { return m_Value == other.m_Value; }
		public override bool Equals(object obj) { return obj is NetworkInstanceId && Equals((NetworkInstanceId)obj); }
		public override int GetHashCode() { return (int)m_Value; }
		public override string ToString() { return m_Value.ToString(); }
	}

	public class MsgType
	{
		public const short Rpc = 2;
		public const short Command = 5;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short AddPlayer = 37;
		public const short RemovePlayer = 38;
		public const short Scene = 39;
	}

	public class NetworkWriter
	{
		byte[] m_Buffer = new byte[64];
		int m_Pos;

		public byte[] ToArray() { byte[] r = new byte[m_Pos]; Array.Copy(m_Buffer, r, m_Pos); return r; }

		Span<byte> Grow(int n)
		{
			if (m_Pos + n > m_Buffer.Length) Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, m_Pos + n));
			Span<byte> s = new Span<byte>(m_Buffer, m_Pos, n);
			m_Pos += n;
			return s;
		}

		public void Write(byte value) { Grow(1)[0] = value; }
		public void Write(bool value) { Write((byte)(value ? 1 : 0)); }
		public void Write(short value) { BinaryPrimitives.WriteInt16LittleEndian(Grow(2), value); }
		public void Write(int value) { BinaryPrimitives.WriteInt32LittleEndian(Grow(4), value); }
		public void Write(float value) { BinaryPrimitives.WriteSingleLittleEndian(Grow(4), value); }
		/// <summary>
		/// The length goes before the UTF-8 bytes as a packed integer here, while UNet's
		/// NetworkWriter writes it as a two-byte ushort, so strings here are not byte-compatible
		/// with UNet's format.
		/// </summary>
		public void Write(string value)
		{
			byte[] b = Encoding.UTF8.GetBytes(value ?? "");
			WritePackedUInt32((uint)b.Length);
			b.CopyTo(Grow(b.Length));
		}
		public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
		public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

		// Seven bits a byte, low bits first; the top bit says another byte follows.
		public void WritePackedUInt32(uint value) { WritePackedUInt64(value); }
		/// <summary>
		/// UNet packs integers with another scheme, in which a single byte holds values only up to
		/// 240. Here each byte carries seven bits, so 300 becomes 0xAC then 0x02. ReadPackedUInt32
		/// throws OverflowException when the decoded value is above uint.MaxValue.
		/// </summary>
		public void WritePackedUInt64(ulong value)
		{
			while (value >= 0x80) { Write((byte)(value | 0x80)); value >>= 7; }
			Write((byte)value);
		}
	}

	public class NetworkReader
	{
		readonly byte[] m_Buffer;
		int m_Pos;

		public NetworkReader(byte[] buffer) { m_Buffer = buffer ?? new byte[0]; }
		public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

		ReadOnlySpan<byte> Take(int n)
		{
			if (m_Pos + n > m_Buffer.Length) throw new IndexOutOfRangeException("NetworkReader: read past the end of the message");
			ReadOnlySpan<byte> s = new ReadOnlySpan<byte>(m_Buffer, m_Pos, n);
			m_Pos += n;
			return s;
		}

		public byte ReadByte() { return Take(1)[0]; }
		public bool ReadBoolean() { return ReadByte() != 0; }
		public short ReadInt16() { return BinaryPrimitives.ReadInt16LittleEndian(Take(2)); }
		public int ReadInt32() { return BinaryPrimitives.ReadInt32LittleEndian(Take(4)); }
		public float ReadSingle() { return BinaryPrimitives.ReadSingleLittleEndian(Take(4)); }
		public string ReadString()
		{
			int n = (int)ReadPackedUInt32();
			return Encoding.UTF8.GetString(Take(n));
		}
		public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
		public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }
		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { TMsg m = new TMsg(); m.Deserialize(this); return m; }

		public uint ReadPackedUInt32() { return checked((uint)ReadPackedUInt64()); }
		public ulong ReadPackedUInt64()
		{
			ulong value = 0;
			for (int shift = 0; ; shift += 7)
			{
				byte b = ReadByte();
				value |= (ulong)(b & 0x7F) << shift;
				if ((b & 0x80) == 0) return value;
			}
		}
	}

	public abstract class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader) { }
		public virtual void Serialize(NetworkWriter writer) { }
	}

	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;
		public int channelId;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { return reader.ReadMessage<TMsg>(); }
	}

	public class NetworkCRC
	{
		internal static readonly Dictionary<string, int> s_Scripts = new Dictionary<string, int>();
		public static void RegisterBehaviour(string name, int channel) { s_Scripts[name] = channel; }
	}
}

namespace UnityEngine.Networking
{
	// A class, not a namespace: the callers name NetworkSystem.IntegerMessage with only "using UnityEngine.Networking;".
	public static class NetworkSystem
	{
		public class IntegerMessage : MessageBase
		{
			public int value;
			public IntegerMessage() { }
			public IntegerMessage(int v) { value = v; }
			public override void Deserialize(NetworkReader reader) { value = (int)reader.ReadPackedUInt32(); }
			public override void Serialize(NetworkWriter writer) { writer.WritePackedUInt32((uint)value); }
		}

		public class StringMessage : MessageBase
		{
			public string value;
			public StringMessage() { }
			public StringMessage(string v) { value = v; }
			public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
			public override void Serialize(NetworkWriter writer) { writer.Write(value); }
		}
	}
}
