// Stand-in for the Unity engine: the networking attributes, the reader and writer of messages,
// connections, the client and NetworkBehaviour. NetworkManager.cs runs the roles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        public NetworkWriter() { writer = new BinaryWriter(stream, Encoding.UTF8); }
        public byte[] ToArray() { return stream.ToArray(); }
        public void Write(int value) { writer.Write(value); }
        public void Write(ushort value) { writer.Write(value); }
        public void Write(uint value) { writer.Write(value); }
        public void Write(bool value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(string value) { writer.Write(value ?? string.Empty); }
        public void Write(byte[] value) { Write(value.Length); writer.Write(value); }

        /// <summary>Seven bits a byte, low first, as many bytes as the value needs (up to five).</summary>
        public void WritePackedUInt32(uint value)
        {
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                writer.Write((byte)(value != 0 ? b | 0x80 : b));
            }
            while (value != 0);
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;
        public NetworkReader(byte[] data) { reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public ushort ReadUInt16() { return reader.ReadUInt16(); }
        public uint ReadUInt32() { return reader.ReadUInt32(); }
        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public string ReadString() { return reader.ReadString(); }
        public byte[] ReadBytesAndSize() { return reader.ReadBytes(ReadInt32()); }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return value;
                }
            }
        }
    }

    /// <summary>One end of a TCP link (none for a host's own client). Messages wait for the frame's
    /// end and go as one frame: int32 length, then the message count and each message with its size.</summary>
    public class NetworkConnection
    {
        public int connectionId;
        internal TcpClient tcp;
        internal int playerId;
        readonly List<byte[]> pending = new List<byte[]>();

        internal void Send(byte[] message)
        {
            if (tcp != null)
            {
                pending.Add(message);
            }
        }
        internal void Close() { tcp?.Close(); }

        internal void Flush()
        {
            if (pending.Count == 0)
            {
                return;
            }
            NetworkWriter batch = new NetworkWriter(), frame = new NetworkWriter();
            batch.Write(pending.Count);
            pending.ForEach(batch.Write);
            pending.Clear();
            frame.Write(batch.ToArray());
            try
            {
                tcp.GetStream().Write(frame.ToArray());
            }
            catch (Exception)
            {
                // The reading thread reports the lost link.
            }
        }
    }

    public class NetworkClient
    {
        public bool isConnected;
        internal NetworkManager manager;
        internal NetworkConnection conn = new NetworkConnection();
        internal bool shut;

        public void Shutdown()
        {
            shut = true;
            isConnected = false;
            conn.Close();
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        internal int netId;
        internal bool spawned;

        /// <summary>Runs a [Command] on the server's copy of this object.</summary>
        protected void SendCommand(string name, params object[] args) { NetworkManager.SendCommand(this, name, args); }

        /// <summary>Runs a [ClientRpc] on every client's copy of this object.</summary>
        protected void SendRpc(string name, params object[] args) { NetworkManager.SendRpc(this, name, args); }

        static Type generated;

        /// <summary>The game's own writer or reader of a type, e.g. _WriteDeck_None, _ReadArrayCoordinate_None.</summary>
        static MethodInfo Generated(string verb, Type t)
        {
            generated ??= AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Unity.GeneratedNetworkCode")).First(g => g != null);
            return generated.GetMethod("_" + verb + (t.IsArray ? "Array" + t.GetElementType().Name : t.Name) + "_None");
        }

        /// <summary>int, uint, float, bool and string by the writer, any other type by the game's own code.</summary>
        internal static void WriteValue(NetworkWriter w, Type t, object v)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Int32: w.Write((int)v); break;
                case TypeCode.UInt32: w.Write((uint)v); break;
                case TypeCode.Single: w.Write((float)v); break;
                case TypeCode.Boolean: w.Write((bool)v); break;
                case TypeCode.String: w.Write((string)v); break;
                default: Generated("Write", t).Invoke(null, new[] { w, v }); break;
            }
        }

        internal static object ReadValue(NetworkReader r, Type t)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.UInt32: return r.ReadUInt32();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.String: return r.ReadString();
                default: return Generated("Read", t).Invoke(null, new object[] { r });
            }
        }
    }
}
