// Stand-in for the Mirror networking library, which no registry serves: a small working replacement in
// host mode, in one process. The server and the local client share one set of objects; every other
// client is another connection here. With no weaver, a Command or ClientRpc runs in place when it is
// called, which is where it runs in host mode.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public class SyncVarAttribute : Attribute { }
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class ClientCallbackAttribute : Attribute { }

    public class NetworkIdentity : Component
    {
        internal bool isServer;
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        public bool isOwned => connectionToClient != null && connectionToClient == NetworkClient.connection;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public bool isServer => netIdentity?.isServer == true;
        public bool isLocalPlayer => netIdentity != null && netIdentity == NetworkClient.connection?.identity;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;
        public virtual void OnStartClient() { }
    }

    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public NetworkIdentity identity { get; internal set; }
        internal NetworkConnectionToClient(int connectionId) => this.connectionId = connectionId;
        public void Disconnect() => NetworkManager.singleton.OnServerDisconnect(this);
    }

    public static class NetworkServer
    {
        internal static readonly List<NetworkIdentity> spawned = new();
        internal static int nextConnectionId;
        public static bool active { get; internal set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new();

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            var identity = obj.GetComponent<NetworkIdentity>() ?? throw new InvalidOperationException(obj.name + " has no NetworkIdentity");
            identity.connectionToClient = ownerConnection;
            identity.isServer = active;
            spawned.Add(identity);
            if (NetworkClient.active)
                foreach (var behaviour in obj.components.OfType<NetworkBehaviour>()) behaviour.OnStartClient();
        }

        public static void Destroy(GameObject obj)
        {
            var identity = obj.GetComponent<NetworkIdentity>();
            identity.connectionToClient = null;
            spawned.Remove(identity);
            UnityEngine.Object.Destroy(obj);
        }

        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            conn.identity = player.GetComponent<NetworkIdentity>();
            Spawn(player, conn);
        }

        // Stand-in only: stops the host and forgets every connection, so that the next run starts afresh.
        public static void Shutdown()
        {
            active = NetworkClient.active = false;
            connections.Clear();
            spawned.Clear();
            nextConnectionId = 0;
            NetworkClient.connection = null;
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }

        // The client whose user has this machine's mouse and keys. Stand-in only: it can be handed to another.
        public static NetworkConnectionToClient connection { get; set; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public GameObject playerPrefab;
        public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) =>
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));

        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            foreach (var identity in NetworkServer.spawned.Where(i => i.connectionToClient == conn).ToList())
                NetworkServer.Destroy(identity.gameObject);
            NetworkServer.connections.Remove(conn.connectionId);
        }

        public void StartHost()
        {
            singleton = this;
            NetworkServer.active = NetworkClient.active = true;
            StartClient();
        }

        // Another client joins in this process and its user takes the mouse and keys.
        public void StartClient()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("No host to join");
                return;
            }
            var conn = new NetworkConnectionToClient(NetworkServer.nextConnectionId++);
            NetworkServer.connections[conn.connectionId] = conn;
            NetworkClient.connection = conn;
            OnServerAddPlayer(conn);
        }
    }
}
