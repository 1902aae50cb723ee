// Stand-in for the Unity engine: the network manager (server, host and client roles over TCP on
// loopback, spawning, SyncVars, commands and RPCs) and the match maker's list of matches.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    /// <summary>One per process. Socket threads only queue work, run on the main thread after each frame.
    /// Scene objects have ids 1, 2... by scene order on both sides; players above FirstPlayer.</summary>
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public int networkPort = 7777;
        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        public NetworkClient client;
        public string matchName = "default";
        public uint matchSize = 4;
        public NetworkMatch matchMaker;

        // A message is its kind, an object id, then the rest.
        const int Spawn = 1, Unspawn = 2, Sync = 3, Rpc = 4, AddPlayer = 5, Command = 6, FirstPlayer = 100000;
        static readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        static readonly Dictionary<int, GameObject> table = new Dictionary<int, GameObject>();
        static readonly Dictionary<int, object[]> sent = new Dictionary<int, object[]>();
        static readonly List<NetworkConnection> conns = new List<NetworkConnection>();
        static NetworkManager server;
        static TcpListener listener;
        static NetworkClient current;
        static int nextId;

        static NetworkManager()
        {
            Engine.FrameEnded += Tick;
            Engine.Resetting += () =>
            {
                current?.manager.StopClient();
                server?.StopServer();
                singleton = null;
                inbox.Clear();
            };
        }

        void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public bool StartServer() { return server == null && Listen() && BeginServer(); }

        /// <summary>Server and a local client on the same objects; runs (without remote clients) even
        /// when the port is taken by a server on this machine.</summary>
        public NetworkClient StartHost()
        {
            if (server != null)
            {
                return null;
            }
            Listen();
            BeginServer();
            NetworkClient c = client = current = new NetworkClient { manager = this, isConnected = true };
            table.Values.SelectMany(go => go.GetComponents<NetworkBehaviour>()).ToList().ForEach(nb => nb.isClient = true);
            inbox.Enqueue(() => Live(c, () => OnClientConnect(c.conn)));
            return c;
        }

        /// <summary>Connects on a thread; the outcome comes in a later frame.</summary>
        public NetworkClient StartClient()
        {
            StopClient();
            NetworkClient c = client = current = new NetworkClient { manager = this };
            // Links are plain TCP streams with their own framing, unlike Unity's networking
            // transport, which runs over UDP.
            TcpClient tcp = c.conn.tcp = new TcpClient { NoDelay = true };
            // When the UNITY_NETWORK_ADDRESS environment variable is set, it overrides
            // networkAddress; Unity's manager has no such override.
            string host = Environment.GetEnvironmentVariable("UNITY_NETWORK_ADDRESS") ?? networkAddress;
            int port = networkPort;
            Run(() =>
            {
                try
                {
                    tcp.Connect(host, port);
                }
                catch (Exception)
                {
                    // 6 is the engine's timeout error.
                    inbox.Enqueue(() => Live(c, () => OnClientError(c.conn, 6)));
                    return;
                }
                inbox.Enqueue(() => Live(c, () =>
                {
                    c.isConnected = true;
                    AddSceneObjects(false);
                    OnClientConnect(c.conn);
                }));
                Read(c.conn, () => Live(c, () =>
                {
                    c.isConnected = false;
                    OnClientDisconnect(c.conn);
                }));
            });
            return c;
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            NetworkManager m = server;
            if (m != null)
            {
                server = null;
                listener?.Stop();
                conns.ForEach(c => c.Close());
                conns.Clear();
                ClearTable();
                m.OnStopServer();
            }
        }

        public void StopClient()
        {
            if (current != null)
            {
                current.Shutdown();
                current.manager.client = null;
                current = null;
                ClearTable();
            }
        }

        public void StartMatchMaker() { matchMaker = GetComponent<NetworkMatch>() ?? gameObject.AddComponent<NetworkMatch>(); }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }
        public virtual void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matchList) { }

        /// <summary>Asks the server for this client's player (a host's own client: at once).</summary>
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (conn.tcp == null)
            {
                Join(conn);
            }
            else
            {
                conn.Send(Message(AddPlayer, 0).ToArray());
            }
        }

        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success)
            {
                StartHost();
            }
        }

        public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success)
            {
                networkAddress = matchInfo.address;
                networkPort = matchInfo.port;
                StartClient();
            }
        }

        bool Listen()
        {
            // Binds to the loopback address only, so no other machine can connect, unlike Unity's
            // server, which listens on all interfaces by default.
            TcpListener l = listener = new TcpListener(IPAddress.Loopback, networkPort);
            try
            {
                l.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError("Cannot listen on port " + networkPort + ": " + e.Message);
                return false;
            }
            Run(() =>
            {
                while (true)
                {
                    NetworkConnection conn = new NetworkConnection { tcp = l.AcceptTcpClient() };
                    conn.tcp.NoDelay = true;
                    Run(() => Read(conn, () => Lost(conn)));
                }
            });
            return true;
        }

        bool BeginServer()
        {
            server = this;
            nextId = FirstPlayer;
            AddSceneObjects(true);
            OnStartServer();
            return true;
        }

        /// <summary>A background thread for a socket.</summary>
        static void Run(ThreadStart work)
        {
            new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception)
                {
                    // Its socket was closed.
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Queues each frame's messages until the stream ends, then `ended`.</summary>
        static void Read(NetworkConnection conn, Action ended)
        {
            try
            {
                BinaryReader reader = new BinaryReader(conn.tcp.GetStream());
                while (true)
                {
                    NetworkReader r = new NetworkReader(reader.ReadBytes(reader.ReadInt32()));
                    List<byte[]> messages = Enumerable.Range(0, r.ReadInt32()).Select(i => r.ReadBytesAndSize()).ToList();
                    inbox.Enqueue(() => messages.ForEach(m => Receive(conn, new NetworkReader(m))));
                }
            }
            finally
            {
                inbox.Enqueue(ended);
            }
        }

        /// <summary>The frame hook: runs what came in, sends the changed SyncVars, flushes every link.</summary>
        static void Tick()
        {
            while (inbox.TryDequeue(out Action work))
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Debug.LogException(e.GetBaseException());
                }
            }
            foreach (byte[] message in (server != null ? Ids() : new List<int>()).Select(id => State(Sync, id, false, true)).Where(m => m != null).ToList())
            {
                Broadcast(message);
            }
            conns.ForEach(c => c.Flush());
            current?.conn.Flush();
        }

        static void Live(NetworkClient c, Action then) { (c == current && !c.shut ? then : null)?.Invoke(); }
        static List<int> Ids() { return table.Where(p => p.Value).Select(p => p.Key).ToList(); }

        static void Broadcast(byte[] message) { conns.ForEach(c => c.Send(message)); }

        static NetworkWriter Message(int kind, int id)
        {
            NetworkWriter w = new NetworkWriter();
            w.Write(kind);
            w.Write(id);
            return w;
        }

        static void Mark(GameObject go, int id, bool asServer, bool asClient, bool local)
        {
            table[id] = go;
            foreach (NetworkBehaviour nb in go.GetComponents<NetworkBehaviour>())
            {
                nb.netId = id;
                nb.spawned = id > FirstPlayer;
                nb.isServer = asServer;
                nb.isClient = asClient;
                nb.isLocalPlayer = local;
            }
        }

        static void AddSceneObjects(bool asServer)
        {
            int id = 0;
            foreach (GameObject go in Engine.objects.Where(g => !g.asset && g.GetComponents<NetworkBehaviour>().Any(nb => !nb.spawned)).ToList())
            {
                Mark(go, ++id, asServer, !asServer, false);
            }
        }

        /// <summary>Unless a server still runs: destroys the spawned players and forgets every object.</summary>
        static void ClearTable()
        {
            if (server != null)
            {
                return;
            }
            foreach (KeyValuePair<int, GameObject> p in table.ToList())
            {
                Mark(p.Value, p.Key, false, false, false);
                if (p.Key > FirstPlayer)
                {
                    Destroy(p.Value);
                }
            }
            table.Clear();
            sent.Clear();
        }

        /// <summary>A Spawn or Sync of the object's SyncVars: count, then index and value of each. A diff
        /// has only those changed since the last diff, and is null when none did.</summary>
        static byte[] State(int kind, int id, bool owner, bool diff)
        {
            List<(NetworkBehaviour nb, FieldInfo f)> fields = SyncFields(table[id]);
            object[] now = fields.Select(x => x.f.GetValue(x.nb)).ToArray();
            object[] last = diff ? sent.GetValueOrDefault(id) : null;
            List<int> changed = Enumerable.Range(0, now.Length).Where(i => last == null || !Equals(now[i], last[i])).ToList();
            if (diff)
            {
                sent[id] = now;
            }
            if (diff && last != null && changed.Count == 0)
            {
                return null;
            }
            NetworkWriter w = Message(kind, id);
            if (kind == Spawn)
            {
                w.Write(owner);
            }
            w.Write(changed.Count);
            foreach (int i in changed)
            {
                w.Write(i);
                NetworkBehaviour.WriteValue(w, fields[i].f.FieldType, now[i]);
            }
            return w.ToArray();
        }

        static List<(NetworkBehaviour nb, FieldInfo f)> SyncFields(GameObject go)
        {
            return go.GetComponents<NetworkBehaviour>().SelectMany(nb => nb.GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsDefined(typeof(SyncVarAttribute))).Select(f => (nb, f))).ToList();
        }

        static void Invoke(NetworkBehaviour nb, MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(nb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.GetBaseException());
            }
        }

        /// <summary>Runs at once on a server's copy, else goes to the server.</summary>
        internal static void SendCommand(NetworkBehaviour nb, string name, object[] args)
        {
            if (nb.isServer)
            {
                Invoke(nb, nb.GetType().GetMethod(name), args);
            }
            else if (current != null && current.isConnected)
            {
                current.conn.Send(Call(Command, nb, name, args));
            }
        }

        /// <summary>From a server's copy: to every client, and at once on a host's own copy.</summary>
        internal static void SendRpc(NetworkBehaviour nb, string name, object[] args)
        {
            if (nb.isServer && conns.Count > 0)
            {
                Broadcast(Call(Rpc, nb, name, args));
            }
            if (nb.isServer && nb.isClient)
            {
                Invoke(nb, nb.GetType().GetMethod(name), args);
            }
        }

        static byte[] Call(int kind, NetworkBehaviour nb, string name, object[] args)
        {
            NetworkWriter w = Message(kind, nb.netId);
            w.Write(name);
            ParameterInfo[] ps = nb.GetType().GetMethod(name).GetParameters();
            for (int i = 0; i < ps.Length; i++)
            {
                NetworkBehaviour.WriteValue(w, ps[i].ParameterType, args[i]);
            }
            return w.ToArray();
        }

        /// <summary>A client asked for its player: it gets every object, then every client gets the new player.</summary>
        static void Join(NetworkConnection conn)
        {
            Ids().ForEach(id => conn.Send(State(id > FirstPlayer ? Spawn : Sync, id, false, false)));
            if (server.playerPrefab != null)
            {
                bool host = current != null && current.conn.tcp == null;
                Mark(Instantiate(server.playerPrefab), conn.playerId = ++nextId, true, host, conn.tcp == null);
                conns.ForEach(c => c.Send(State(Spawn, conn.playerId, c == conn, false)));
            }
        }

        /// <summary>A message from the server to this client, or from a client to this server.</summary>
        static void Receive(NetworkConnection conn, NetworkReader r)
        {
            int kind = r.ReadInt32(), id = r.ReadInt32();
            if (kind == AddPlayer && server != null)
            {
                conns.Add(conn);
                Join(conn);
            }
            bool fromServer = current != null && !current.shut && conn == current.conn;
            if (!fromServer && !conns.Contains(conn))
            {
                return;
            }
            if (kind == Spawn)
            {
                Mark(Instantiate(current.manager.playerPrefab), id, false, true, r.ReadBoolean());
            }
            if (!table.TryGetValue(id, out GameObject go) || !go)
            {
                return;
            }
            if (kind == Unspawn)
            {
                Destroy(go);
                table.Remove(id);
            }
            else if (kind == Rpc || kind == Command)
            {
                string name = r.ReadString();
                NetworkBehaviour nb = go.GetComponents<NetworkBehaviour>().First(b => b.GetType().GetMethod(name) != null);
                MethodInfo method = nb.GetType().GetMethod(name);
                Invoke(nb, method, method.GetParameters().Select(p => NetworkBehaviour.ReadValue(r, p.ParameterType)).ToArray());
            }
            else if (kind == Spawn || kind == Sync)
            {
                List<(NetworkBehaviour nb, FieldInfo f)> fields = SyncFields(go);
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    (NetworkBehaviour nb, FieldInfo f) = fields[r.ReadInt32()];
                    f.SetValue(nb, NetworkBehaviour.ReadValue(r, f.FieldType));
                }
            }
        }

        /// <summary>A client's link ended: its player goes, here and on every other client.</summary>
        static void Lost(NetworkConnection conn)
        {
            conn.Close();
            if (conns.Remove(conn) && table.Remove(conn.playerId, out GameObject player))
            {
                Destroy(player);
                sent.Remove(conn.playerId);
                Broadcast(Message(Unspawn, conn.playerId).ToArray());
            }
        }
    }

    /// <summary>
    /// Adds nothing to NetworkManager here, unlike Unity's lobby manager, which has its own lobby
    /// and game player prefabs, ready states and lobby and play scenes.
    /// </summary>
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

    /// <summary>The match service: one list of matches for the whole process. Answers at once.</summary>
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        static readonly List<(string name, MatchInfo info)> matches = new List<(string name, MatchInfo info)>();
        static ulong lastId;

        static NetworkMatch()
        {
            Engine.Resetting += () => matches.Clear();
        }

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            // Ignores the page, the name filter and every other argument and lists every match
            // created in this process, unlike the real service, which filters and pages its
            // results.
            callback(true, "", matches.Select(m => new MatchInfoSnapshot { networkId = m.info.networkId, name = m.name }).ToList());
        }

        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            NetworkManager manager = GetComponent<NetworkManager>();
            // Always gives the loopback address and this manager's port; the match size, advertise
            // flag and password are ignored here and also when joining, unlike the real service,
            // which limits the number of players, hides unadvertised matches and checks the
            // password.
            MatchInfo info = new MatchInfo { address = "127.0.0.1", port = manager != null ? manager.networkPort : 7777, networkId = (NetworkID)(++lastId) };
            matches.Add((matchName, info));
            callback(true, "", info);
        }

        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            MatchInfo info = matches.Select(m => m.info).FirstOrDefault(i => i.networkId == netId);
            callback(info != null, info == null ? "No such match" : "", info);
        }
    }
}
