// Stand-in for Unity's old networking layer (UNET), in-process: one world shared by the server
// and every client, as in Unity's host mode. RPCs and commands run where they are called;
// messages are serialized, queued and delivered in the next frame, in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }

    /// <summary>After a change of the field, the frame calls the hook with the new value.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public struct NetworkInstanceId
    {
        public uint Value { get; }
        public NetworkInstanceId(uint value) => Value = value;
        public override string ToString() => Value.ToString();
    }

    /// <summary>
    /// A machine that plays: this one (0), or another that joins this machine's server. One acts
    /// at a time (this one by default); isLocalPlayer is true for its player only.
    /// </summary>
    public class Machine
    {
        public static readonly List<Machine> all = new List<Machine>();
        public static Machine acting;
        public static Machine local => all[0];

        /// <summary>Told when another machine starts acting: (from, to).</summary>
        public static event Action<Machine, Machine> switched;

        public int id { get; private set; }
        public NetworkClient client { get; internal set; }

        static Machine() => Reset();

        internal static void Reset()
        {
            all.Clear();
            switched = null;
            acting = Add();
        }

        public static Machine Add()
        {
            var machine = new Machine { id = all.Count };
            all.Add(machine);
            return machine;
        }

        public static void Act(Machine machine, Action action)
        {
            Machine before = acting;
            Switch(machine);
            try { action(); }
            finally { Switch(before); }
        }

        private static void Switch(Machine to)
        {
            if (to == acting) return;
            Machine from = acting;
            acting = to;
            switched?.Invoke(from, to);
        }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public T ReadMessage<T>() where T : MessageBase, new()
        {
            var msg = new T();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter
    {
        internal readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;
        public NetworkWriter() => writer = new BinaryWriter(stream);
        public void Write(string value) => writer.Write(value);
        public void WritePackedUInt32(uint value) => writer.Write7BitEncodedInt((int)value);
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) => reader = new BinaryReader(new MemoryStream(buffer));
        public string ReadString() => reader.ReadString();
        public uint ReadPackedUInt32() => (uint)reader.Read7BitEncodedInt();
    }

    /// <summary>One end of a client's link: the server's end or the client's.</summary>
    public class NetworkConnection
    {
        public int connectionId { get; internal set; }
        public readonly List<GameObject> playerControllers = new List<GameObject>();
        internal Machine machine;
        internal NetworkConnection peer;
        internal bool atServer;

        internal bool connected => atServer ? NetworkServer.connections.Contains(this) : machine.client?.connection == this;

        public bool Send(short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            byte[] bytes = writer.stream.ToArray();
            NetworkConnection to = peer;
            Engine.messages.Add(() => to.Receive(msgType, bytes));
            // This always reports success, even if the peer has since disconnected, whereas UNET's
            // Send returns false when it cannot queue the message.
            return true;
        }

        /// <summary>
        /// The channel id is ignored: every message goes into the same ordered, next-frame queue,
        /// where UNET would send it with that channel's quality of service.
        /// </summary>
        public bool SendByChannel(short msgType, MessageBase msg, int channelId) => Send(msgType, msg);

        /// <summary>The server's handlers run on this machine, a client's on its own machine.</summary>
        private void Receive(short msgType, byte[] bytes)
        {
            var handlers = atServer ? NetworkServer.handlers : machine.client?.handlers;
            // A message for a closed connection, or one with no registered handler, is dropped
            // silently here, whereas UNET logs an error for an unknown message type.
            if (!connected || !handlers.TryGetValue(msgType, out NetworkMessageDelegate handler)) return;
            var msg = new NetworkMessage { msgType = msgType, conn = this, reader = new NetworkReader(bytes) };
            Machine.Act(atServer ? Machine.local : machine, () => handler(msg));
        }
    }

    public class NetworkClient
    {
        internal readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

        /// <summary>Whether the acting machine's client runs.</summary>
        public static bool active => Machine.acting.client != null;

        public NetworkConnection connection { get; internal set; }
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        public void UnregisterHandler(short msgType) => handlers.Remove(msgType);
    }

    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly Dictionary<NetworkInstanceId, GameObject> objects = new Dictionary<NetworkInstanceId, GameObject>();
        private static readonly Dictionary<Type, FieldInfo[]> syncVars = new Dictionary<Type, FieldInfo[]>();
        private static uint nextNetId = 1;
        internal static int port, nextConnectionId;

        internal static void Reset()
        {
            Shutdown();
            handlers.Clear();
        }

        internal static void Listen(int listenPort)
        {
            active = true;
            port = listenPort;
            nextConnectionId = 0;
        }

        internal static void Shutdown()
        {
            active = false;
            connections.Clear();
            objects.Clear();
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        public static void UnregisterHandler(short msgType) => handlers.Remove(msgType);

        public static void Spawn(GameObject obj)
        {
            // This stub checks neither that the server is active nor that the object has a
            // NetworkIdentity, so an object without one throws here, whereas UNET logs an error
            // and does not spawn the object.
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = new NetworkInstanceId(nextNetId++);
            objects[identity.netId] = obj;
            NetworkBehaviour[] behaviours = obj.components.OfType<NetworkBehaviour>().ToArray();
            foreach (NetworkBehaviour b in behaviours) b.OnStartServer();
            foreach (NetworkBehaviour b in behaviours) b.synced = SyncVars(b.GetType()).Select(f => f.GetValue(b)).ToArray();
            foreach (NetworkBehaviour b in behaviours) b.OnStartClient();
        }

        /// <summary>Unspawns and destroys the object at once.</summary>
        public static void Destroy(GameObject obj) => obj.DestroyNow();

        public static GameObject FindLocalObject(NetworkInstanceId netId) => objects.TryGetValue(netId, out GameObject g) && g != null ? g : null;

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            player.GetComponent<NetworkIdentity>().connectionToClient = conn;
            conn.playerControllers.Add(player);
            Spawn(player);
            Machine.Act(conn.machine, () =>
            {
                foreach (NetworkBehaviour b in player.components.OfType<NetworkBehaviour>().ToArray()) b.OnStartLocalPlayer();
            });
            return true;
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (GameObject player in conn.playerControllers) Destroy(player);
            conn.playerControllers.Clear();
        }

        /// <summary>The online scene's objects with a NetworkIdentity, once the server loads it.</summary>
        internal static void SpawnSceneObjects()
        {
            foreach (GameObject g in Engine.Objects)
                if (g.GetComponent<NetworkIdentity>() is NetworkIdentity identity && identity.netId.Value == 0) Spawn(g);
        }

        internal static void RunSyncVarHooks()
        {
            foreach (GameObject g in objects.Values.ToArray())
            {
                if (g == null) continue;
                foreach (NetworkBehaviour b in g.components.OfType<NetworkBehaviour>().ToArray())
                {
                    FieldInfo[] fields = SyncVars(b.GetType());
                    for (int i = 0; i < fields.Length; i++)
                    {
                        object value = fields[i].GetValue(b);
                        if (Equals(value, b.synced[i])) continue;
                        b.synced[i] = value;
                        string hook = fields[i].GetCustomAttribute<SyncVarAttribute>().hook;
                        if (hook != null) Engine.Call(b, hook, value);
                    }
                }
            }
        }

        private static FieldInfo[] SyncVars(Type type)
        {
            if (!syncVars.TryGetValue(type, out FieldInfo[] fields))
                syncVars[type] = fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SyncVarAttribute))).ToArray();
            return fields;
        }
    }

    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.FindLocalObject(netId);
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public NetworkInstanceId netId { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }
        public bool isLocalPlayer => connectionToClient != null && connectionToClient.machine == Machine.acting;

        internal override Component CloneFor(GameObject owner)
        {
            var copy = (NetworkIdentity)base.CloneFor(owner);
            copy.netId = default;
            copy.connectionToClient = null;
            return copy;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        internal object[] synced;
        private NetworkIdentity identity => GetComponent<NetworkIdentity>();

        /// <summary>In this one world, server code runs wherever the server is active.</summary>
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer => identity != null && identity.isLocalPlayer;
        public NetworkInstanceId netId => identity.netId;
        public NetworkConnection connectionToClient => identity.connectionToClient;
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
    }

    public class NetworkStartPosition : MonoBehaviour { }

    public class NetworkManager : MonoBehaviour
    {
        public int networkPort = 7777;
        public string networkAddress = "localhost";
        public string onlineScene = "";
        public string offlineScene = "";
        public string matchName = "default";
        public uint matchSize = 4;
        public NetworkMatch matchMaker;

        /// <summary>The acting machine's client.</summary>
        public NetworkClient client => Machine.acting.client;

        /// <summary>Listens on networkPort in this process, then loads the online scene.</summary>
        public void StartServer()
        {
            NetworkServer.Listen(networkPort);
            OnStartServer();
            if (!string.IsNullOrEmpty(onlineScene)) SceneManager.LoadScene(onlineScene);
            NetworkServer.SpawnSceneObjects();
        }

        public void StartHost()
        {
            StartServer();
            StartClient();
        }

        /// <summary>
        /// Starts the acting machine's client. It finds the server by port, or is disconnected.
        /// </summary>
        public void StartClient()
        {
            Machine machine = Machine.acting;
            var started = machine.client = new NetworkClient();
            OnStartClient(started);
            // Only a server in this process with the same port is found, and networkAddress
            // appears only in the warning, whereas Unity's client connects over the network to
            // networkAddress and reports a failure later rather than stopping at once.
            if (!NetworkServer.active || NetworkServer.port != networkPort)
            {
                Debug.LogWarning($"Client could not connect to {networkAddress}:{networkPort}.");
                StopClient();
                return;
            }
            int id = NetworkServer.nextConnectionId++;
            var atServer = new NetworkConnection { connectionId = id, machine = machine, atServer = true };
            started.connection = new NetworkConnection { connectionId = id, machine = machine, peer = atServer };
            atServer.peer = started.connection;
            NetworkServer.connections.Add(atServer);
            OnClientConnect(started.connection);
            // The client asks for its player once it is ready, after what OnClientConnect sent.
            Engine.messages.Add(() => Engine.messages.Add(() =>
            {
                if (atServer.connected) Machine.Act(Machine.local, () => OnServerAddPlayer(atServer, 0));
            }));
        }

        public void StopClient()
        {
            Machine machine = Machine.acting;
            if (machine.client == null) return;
            OnStopClient();
            NetworkConnection conn = machine.client.connection;
            machine.client = null;
            // As in Unity, a closed connection leaves a null slot at its id.
            int slot = conn == null ? -1 : NetworkServer.connections.IndexOf(conn.peer);
            if (slot >= 0)
            {
                NetworkServer.connections[slot] = null;
                Machine.Act(Machine.local, () => OnServerDisconnect(conn.peer));
            }
            if (machine == Machine.local && !NetworkServer.active) LoadOfflineScene();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            foreach (NetworkConnection conn in NetworkServer.connections.Where(c => c != null).ToArray()) Machine.Act(conn.machine, StopClient);
            OnStopServer();
            NetworkServer.Shutdown();
            LoadOfflineScene();
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        private void LoadOfflineScene()
        {
            if (!string.IsNullOrEmpty(offlineScene) && SceneManager.GetActiveScene().name != offlineScene) SceneManager.LoadScene(offlineScene);
        }

        public void StartMatchMaker() => matchMaker = gameObject.AddComponent<NetworkMatch>();

        public Transform GetStartPosition()
        {
            NetworkStartPosition[] starts = FindObjectsOfType<NetworkStartPosition>();
            return starts.Length == 0 ? null : starts[Random.Range(0, starts.Length)].transform;
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopClient() { }
        /// <summary>
        /// Empty here, whereas UNET's base version readies the client and, with default settings,
        /// asks the server for a player; this stub makes that request from StartClient whatever an
        /// override does.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn) { }
        /// <summary>
        /// Empty here, whereas UNET's default creates the manager's player prefab at a start
        /// position and adds it for the connection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) => NetworkServer.DestroyPlayersForConnection(conn);

        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success) StartHost();
        }
    }
}

namespace UnityEngine.Networking.Match
{
    public class MatchInfo { }

    /// <summary>No matchmaking service exists here: a room is made on this machine.</summary>
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        /// <summary>
        /// The stub ignores every argument except the name and size and runs the callback at once
        /// with success, whereas UNET waits for the matchmaking service's reply.
        /// </summary>
        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            Debug.Log($"Room '{matchName}' for {matchSize} players made on this machine.");
            callback(true, "", new MatchInfo());
        }
    }
}
