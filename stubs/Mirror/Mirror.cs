// Small working replacement for Mirror networking, host mode in one process: the server and the local client
// (connection 0) are one. Other players join through new NetworkConnectionToClient(n) and
// NetworkServer.AddPlayerForConnection. Commands and Rpcs run at once; the weaver (Weaver/) gives [Command]
// its calling connection, routes [TargetRpc] and calls SyncVar hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

[assembly: EngineAssembly]

namespace Mirror
{
    #region Attributes
    [AttributeUsage(AttributeTargets.Method)] public sealed class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientRpcAttribute : Attribute { public bool includeOwner = true; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SyncVarAttribute : Attribute { public string hook; }
    #endregion

    public class NetworkConnection
    {
        public int connectionId { get; }
        public NetworkIdentity identity { get; internal set; }
        /// <summary>
        /// Every connection starts ready here, whereas in Mirror a connection is not ready until
        /// its client reports ready.
        /// </summary>
        public bool isReady { get; internal set; } = true;
        /// <summary>TargetRpc calls sent to this connection's client (method name and arguments), as that client would be shown them.</summary>
        public readonly List<(string method, object[] args)> targetRpcs = new List<(string, object[])>();
        protected NetworkConnection(int connectionId) { this.connectionId = connectionId; }
        public virtual void Disconnect() { }
        public override string ToString() => $"connection({connectionId})";
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId) { }
        /// <summary>The server drops this client: its player and the objects it owns are destroyed and the connection removed.</summary>
        public override void Disconnect() => NetworkServer.RemoveConnection(this);
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] internal uint m_netId;
        [NonSerialized] internal bool m_isServer, m_isClient, m_isLocalPlayer, m_sceneObject;
        [NonSerialized] internal NetworkConnectionToClient m_connectionToClient;
        public uint netId => m_netId;
        public bool isServer => m_isServer;
        public bool isClient => m_isClient;
        public bool isLocalPlayer => m_isLocalPlayer;
        public bool isOwned => m_connectionToClient != null && m_connectionToClient == NetworkServer.localConnection;
        public NetworkConnectionToClient connectionToClient => m_connectionToClient;
        /// <summary>
        /// Authority is cleared here without checks or callbacks; Mirror refuses this for a
        /// connection's player object and notifies the former owner.
        /// </summary>
        public void RemoveClientAuthority() => m_connectionToClient = null;
        internal IEnumerable<NetworkBehaviour> Behaviours => GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.netIdentity == this);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponentInParent<NetworkIdentity>();
        public uint netId => netIdentity?.netId ?? 0;
        public bool isServer => netIdentity?.isServer ?? false;
        public bool isClient => netIdentity?.isClient ?? false;
        public bool isLocalPlayer => netIdentity?.isLocalPlayer ?? false;
        public bool isOwned => netIdentity?.isOwned ?? false;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;
        public NetworkConnection connectionToServer => NetworkClient.connection;
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
    }

    /// <summary>A list kept in step between server and clients; in one process it is the list itself.</summary>
    public class SyncList<T> : List<T>
    {
        public SyncList() { }
    }

    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;
        /// <summary>
        /// Only the local Animator is triggered here; Mirror's NetworkAnimator also sends the
        /// trigger to the other clients.
        /// </summary>
        public void SetTrigger(string triggerName) => animator?.SetTrigger(triggerName);
        public void ResetTrigger(string triggerName) => animator?.ResetTrigger(triggerName);
    }

    public class NetworkTransform : NetworkBehaviour
    {
        [ClientRpc]
        public void RpcTeleport(Vector3 destination)
        {
            // Only the position is set here; Mirror's teleport also resets the transform's
            // interpolation state.
            transform.position = destination;
        }
    }

    public static class NetworkServer
    {
        static uint s_nextNetId = 1;
        public static bool active { get; internal set; }
        public static NetworkConnectionToClient localConnection { get; internal set; }
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        /// <summary>A callback that throws is logged and the others still run, as Mirror does.</summary>
        internal static void Safe(Action callback)
        {
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            if (!active) { Debug.LogWarning("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity."); return; }
            if (identity.m_netId != 0 && spawned.ContainsKey(identity.m_netId)) return;
            identity.m_netId = s_nextNetId++;
            identity.m_connectionToClient = ownerConnection as NetworkConnectionToClient;
            identity.m_isServer = true;
            identity.m_isClient = NetworkClient.active;
            spawned[identity.m_netId] = identity;
            foreach (var b in identity.Behaviours.ToList()) Safe(b.OnStartServer);
            if (NetworkClient.active) NetworkClient.StartCallbacks(identity);
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            if (identity == null) return false;
            // Here a player the connection already has is replaced, whereas Mirror returns false
            // when the connection already has one.
            connections[conn.connectionId] = conn;
            conn.identity = identity;
            if (conn == localConnection) { identity.m_isLocalPlayer = true; NetworkClient.localPlayer = identity; }
            Spawn(player, conn);
            return true;
        }

        public static void UnSpawn(GameObject obj) => Stop(obj.GetComponent<NetworkIdentity>(), false);
        public static void Destroy(GameObject obj) => Stop(obj.GetComponent<NetworkIdentity>(), true);

        static void Stop(NetworkIdentity identity, bool destroy)
        {
            if (identity == null) return;
            if (spawned.Remove(identity.m_netId))
            {
                if (identity.m_isClient) NetworkClient.StopCallbacks(identity);
                foreach (var b in identity.Behaviours.ToList()) Safe(b.OnStopServer);
            }
            identity.m_netId = 0;
            identity.m_isServer = identity.m_isClient = identity.m_isLocalPlayer = false;
            if (destroy) UnityEngine.Object.Destroy(identity.gameObject);
        }

        internal static void RemoveConnection(NetworkConnectionToClient conn)
        {
            connections.Remove(conn.connectionId);
            // As Mirror's DestroyPlayerForConnection: every object the client owns goes with it (scene objects unspawn).
            foreach (var id in spawned.Values.Where(i => i.m_connectionToClient == conn).ToList())
                Stop(id, !id.m_sceneObject);
            conn.identity = null;
            conn.isReady = false;
        }

        /// <summary>Spawns every network object of the loaded scenes.</summary>
        internal static void SpawnSceneObjects()
        {
            foreach (var identity in UnityEngine.Object.FindObjectsOfType<NetworkIdentity>())
                if (identity.m_netId == 0) { identity.m_sceneObject = true; Spawn(identity.gameObject); }
        }

        internal static void Shutdown()
        {
            foreach (var identity in spawned.Values.ToList())
                if (identity) Stop(identity, !identity.m_sceneObject);
            spawned.Clear();
            connections.Clear();
            localConnection = null;
            active = false;
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static bool ready { get; internal set; }
        public static NetworkConnection connection => NetworkServer.localConnection;
        public static NetworkIdentity localPlayer { get; internal set; }
        public static Dictionary<uint, NetworkIdentity> spawned => NetworkServer.spawned;

        internal static void StartCallbacks(NetworkIdentity identity)
        {
            var behaviours = identity.Behaviours.ToList();
            foreach (var b in behaviours) NetworkServer.Safe(b.OnStartClient);
            if (identity.isOwned) foreach (var b in behaviours) NetworkServer.Safe(b.OnStartAuthority);
            if (identity.isLocalPlayer) foreach (var b in behaviours) NetworkServer.Safe(b.OnStartLocalPlayer);
        }
        internal static void StopCallbacks(NetworkIdentity identity)
        {
            var behaviours = identity.Behaviours.ToList();
            if (identity.isLocalPlayer) foreach (var b in behaviours) NetworkServer.Safe(b.OnStopLocalPlayer);
            if (identity.isOwned) foreach (var b in behaviours) NetworkServer.Safe(b.OnStopAuthority);
            foreach (var b in behaviours) NetworkServer.Safe(b.OnStopClient);
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;
        public int numPlayers => NetworkServer.connections.Count(c => c.Value.identity != null);

        public bool dontDestroyOnLoad = true;

        /// <summary>One manager lives on: a copy from a scene loaded again destroys itself.</summary>
        public virtual void Awake()
        {
            // Here a later copy is destroyed even when dontDestroyOnLoad is off; Mirror then makes
            // the new manager the singleton instead.
            if (singleton && singleton != this) { Destroy(gameObject); return; }
            singleton = this;
            if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
        }

        /// <summary>Server and local client in one: scene objects spawn, then the host's player.</summary>
        public void StartHost()
        {
            NetworkServer.active = true;
            NetworkServer.localConnection = new NetworkConnectionToClient(0);
            NetworkServer.connections[0] = NetworkServer.localConnection;
            OnStartServer();
            NetworkClient.active = true;
            NetworkServer.SpawnSceneObjects();
            OnStartHost();
            OnStartClient();
            NetworkClient.ready = true;
            if (autoCreatePlayer && playerPrefab != null) OnServerAddPlayer(NetworkServer.localConnection);
        }

        /// <summary>A client needs a server in this process to join: none answers at any other address.</summary>
        public void StartClient()
        {
            if (!NetworkServer.active) { Debug.LogWarning($"Client could not connect to {networkAddress}: no server is running there."); return; }
            // Only OnStartClient runs here: NetworkClient.active is not set and no player is
            // added. Mirror instead connects through its transport and, once connected, asks the
            // server for a player.
            OnStartClient();
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
        }

        public void StopClient()
        {
            if (!NetworkClient.active && !NetworkServer.active) return;
            foreach (var identity in NetworkServer.spawned.Values.ToList())
                if (identity && identity.m_isClient) { NetworkClient.StopCallbacks(identity); identity.m_isClient = false; }
            OnStopClient();
            NetworkClient.active = false;
            NetworkClient.ready = false;
            NetworkClient.localPlayer = null;
            if (NetworkServer.active) { OnStopServer(); NetworkServer.Shutdown(); }
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            // The player is always spawned at the manager's position here; Mirror uses a
            // registered start position when one exists.
            GameObject player = Instantiate(playerPrefab, transform.position, Quaternion.identity);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
    }

    public class NetworkWriter
    {
        readonly MemoryStream m_stream = new MemoryStream();
        readonly BinaryWriter m_writer;
        public NetworkWriter() { m_writer = new BinaryWriter(m_stream, Encoding.UTF8); }
        public void WriteString(string value)
        {
            // A bool flag is followed by BinaryWriter's length-prefixed string, so the bytes
            // differ from Mirror's, which writes a two-byte length plus one (zero for null) before
            // the UTF-8 bytes.
            m_writer.Write(value != null);
            if (value != null) m_writer.Write(value);
        }
        public void WriteInt(int value) => m_writer.Write(value);
        public byte[] ToArray() { m_writer.Flush(); return m_stream.ToArray(); }
    }

    public class NetworkReader
    {
        readonly BinaryReader m_reader;
        public NetworkReader(byte[] bytes) { m_reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8); }
        public NetworkReader(ArraySegment<byte> segment) : this(segment.ToArray()) { }
        public string ReadString() => m_reader.ReadBoolean() ? m_reader.ReadString() : null;
        public int ReadInt() => m_reader.ReadInt32();
    }
}

namespace Mirror
{
    /// <summary>What the weaver's rewritten code calls.</summary>
    public static class Weaved
    {
        /// <summary>A [TargetRpc] runs here only for the local client's connection; otherwise it is recorded on its target.</summary>
        public static bool TargetRpcRunsHere(NetworkBehaviour behaviour, NetworkConnection target, string method, object[] args)
        {
            target ??= behaviour.connectionToClient;
            if (target != null && target == NetworkServer.localConnection) return true;
            target?.targetRpcs.Add((method, args));
            return false;
        }

        public static bool SyncVarChanged<T>(T oldValue, T newValue) => !EqualityComparer<T>.Default.Equals(oldValue, newValue);
    }
}
