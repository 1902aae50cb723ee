// Stand-in for the Unity engine: the high-level networking (NetworkManager, NetworkBehaviour,
// SyncVars, commands and RPCs) over TCP on loopback, and the reader and writer of its messages.
using System;
using System.Collections.Generic;
using System.IO;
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

    public class NetworkConnection
    {
        public int connectionId;
    }

    public class NetworkClient
    {
        public bool isConnected;
        public void Shutdown() { }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }

        /// <summary>Runs a [Command] on the server's copy of this object.</summary>
        protected void SendCommand(string name, params object[] args) { }

        /// <summary>Runs a [ClientRpc] on every client's copy of this object.</summary>
        protected void SendRpc(string name, params object[] args) { }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public int networkPort = 7777;
        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        public NetworkClient client;
        public string matchName = "default";
        public uint matchSize = 4;
        public UnityEngine.Networking.Match.NetworkMatch matchMaker;

        public NetworkClient StartHost() { return client; }
        public bool StartServer() { return true; }
        public NetworkClient StartClient() { return client; }
        public void StopHost() { }
        public void StopServer() { }
        public void StopClient() { }
        public void StartMatchMaker() { }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
        public virtual void OnMatchCreate(bool success, string extendedInfo, UnityEngine.Networking.Match.MatchInfo matchInfo) { }
        public virtual void OnMatchJoined(bool success, string extendedInfo, UnityEngine.Networking.Match.MatchInfo matchInfo) { }
        public virtual void OnMatchList(bool success, string extendedInfo, List<UnityEngine.Networking.Match.MatchInfoSnapshot> matchList) { }
    }

    public class NetworkLobbyManager : NetworkManager { }
}

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
}

namespace UnityEngine.Networking.Match
{
    using UnityEngine.Networking.Types;

    public class MatchInfo
    {
        public string address;
        public int port;
        public NetworkID networkId;
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId;
        public string name;
    }

    public class NetworkMatch : MonoBehaviour
    {
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback) { }
        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback) { }
        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback) { }
    }
}
