/*
 * Extends the UNet NetworkManager, kept as one instance across scene loads, with a version and
 * ship handshake. On connect the client sends its GameVersion and then its chosen ship index, and
 * the server records both per connection id. On a mismatch the server replies with error text,
 * which the client stores as ErrorMessage before stopping. OnServerAddPlayer spawns a prefab only
 * for connections marked as passed; both dictionaries are cleared on server start and stop and
 * pruned on each disconnect.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

public class CustomNetworkManager : NetworkManager
{
    public static CustomNetworkManager instance;
    public string playerName;
    public int selectedShipIndex;
    /// <summary>
    /// The HUD draws these four counts and the spectating text while connected.
    /// </summary>
    public string repulserCount;
    public string mirvCount;
    public string shardCount;
    public string ripperCount;
    public string spectatingText;
    public GameObject[] playerPrefabs;
    private string errorMessage = "";
    /// <summary>
    /// Custom message ids; the client and server handlers must agree on these numbers.
    /// </summary>
    private const short VersionCheckMsgId = 1000;
    private const short ShipSelectionMsgId = 1001;
    /// <summary>
    /// Keyed by connection id: true after a matching version, false after a mismatch, and no entry
    /// until the version message arrives.
    /// </summary>
    private Dictionary<int, bool> versionCheckPassed = new Dictionary<int, bool>();
    /// <summary>
    /// Raw ship index from the client, keyed by connection id; it is range-checked only when the
    /// player spawns.
    /// </summary>
    private Dictionary<int, int> shipSelections = new Dictionary<int, int>();
    public string ErrorMessage => errorMessage;

    void Awake()
    {
        // The first instance survives scene loads; any later copy destroys its own GameObject and
        // stops there.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Clearing here drops entries from any earlier server session before new connections
        // arrive.
        versionCheckPassed.Clear();
        shipSelections.Clear();
        NetworkServer.RegisterHandler(VersionCheckMsgId, OnVersionCheckMessageServer);
        NetworkServer.RegisterHandler(ShipSelectionMsgId, OnShipSelectionMessageServer);
    }

    private void OnVersionCheckMessageServer(NetworkMessage netMsg)
    {
        VersionCheckMessage msg = netMsg.ReadMessage<VersionCheckMessage>();
        string clientVersion = msg.version;
        string serverVersion = GameVersion.VERSION;
        int connectionId = netMsg.conn.connectionId;
        Debug.Log($"Server received client version: {clientVersion}, server version: {serverVersion}");
        // Exact, case-sensitive string equality; e.g. "1.2" and "1.2.0" count as a mismatch.
        if (clientVersion == serverVersion)
        {
            Debug.Log("Client version matches server. Connection approved.");
            versionCheckPassed[connectionId] = true;
        }
        else
        {
            Debug.LogWarning($"Client version {clientVersion} does not match server version {serverVersion}. Sending error to client.");
            versionCheckPassed[connectionId] = false;
            // The version field is reused to carry error text, since the client handler treats any
            // message on this id as a rejection.
            var mismatchMsg = new VersionCheckMessage { version = $"Version mismatch. Server requires v{serverVersion}" };
            netMsg.conn.SendByChannel(VersionCheckMsgId, mismatchMsg, 0);
        }
    }

    private void OnShipSelectionMessageServer(NetworkMessage netMsg)
    {
        ShipSelectionMessage msg = netMsg.ReadMessage<ShipSelectionMessage>();
        int connectionId = netMsg.conn.connectionId;
        shipSelections[connectionId] = msg.shipSelection;
        Debug.Log($"Server received shipSelection: {msg.shipSelection} for connection {connectionId}");
    }

    public override void OnStartClient(NetworkClient client)
    {
        base.OnStartClient(client);
        client.RegisterHandler(VersionCheckMsgId, OnVersionCheckMessageClient);
    }

    private void OnVersionCheckMessageClient(NetworkMessage netMsg)
    {
        VersionCheckMessage msg = netMsg.ReadMessage<VersionCheckMessage>();
        // Only the server's mismatch reply arrives on this id, so the payload is stored as the
        // error the HUD shows until the next connect clears it.
        errorMessage = msg.version;
        Debug.Log($"Client received version message: {errorMessage}");
        StopClient();
        Debug.Log("Client initiated disconnect due to version mismatch");
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
        errorMessage = "";
        var versionMessage = new VersionCheckMessage { version = GameVersion.VERSION };
        conn.Send(VersionCheckMsgId, versionMessage);
        Debug.Log($"Client sent version: {GameVersion.VERSION} to server");
        // selectedShipIndex holds whatever the HUD ship buttons last set.
        var shipSelectionMessage = new ShipSelectionMessage { shipSelection = selectedShipIndex };
        conn.Send(ShipSelectionMsgId, shipSelectionMessage);
        Debug.Log($"Client sent shipSelection: {selectedShipIndex} to server");
    }

    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        int connectionId = conn.connectionId;
        // A connection with no entry or a failed check gets no player object at all.
        if (versionCheckPassed.TryGetValue(connectionId, out bool passed) && passed)
        {
            // A missing selection means ship 0, and an out-of-range one falls back to 0; e.g.
            // index 3 with two prefabs spawns playerPrefabs[0].
            int shipSelection = shipSelections.ContainsKey(connectionId) ? shipSelections[connectionId] : 0;
            if (shipSelection < 0 || shipSelection >= playerPrefabs.Length)
            {
                shipSelection = 0;
            }
            GameObject player = Instantiate(playerPrefabs[shipSelection], GetStartPosition().position, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        int connectionId = conn.connectionId;
        // Removing the entries means a later connection with the same id starts without stale
        // state.
        versionCheckPassed.Remove(connectionId);
        shipSelections.Remove(connectionId);
        
        PlayerController[] players = FindObjectsOfType<PlayerController>();
        bool playerFoundAndRemoved = false;
        
        foreach (var player in players)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            // Matches the player owned by this connection; the break stops after the first match,
            // and checkDropBallServer runs before the object is destroyed.
            if (identity != null && identity.connectionToClient != null && identity.connectionToClient.connectionId == conn.connectionId)
            {
                Debug.Log($"Cleaning up player {player.playerNameServer} for connection {conn.connectionId}");
                player.checkDropBallServer();
                NetworkServer.Destroy(player.gameObject);
                playerFoundAndRemoved = true;
                break;
            }
        }
        
        // Fallback: if no player found with identity, try the default cleanup
        if (!playerFoundAndRemoved)
        {
            Debug.LogWarning($"No player object found for connection {conn.connectionId}");
            // When no PlayerController matched, the base UNet cleanup destroys whatever objects
            // the connection still owns.
            NetworkServer.DestroyPlayersForConnection(conn);
        }
        
        base.OnServerDisconnect(conn);
    }

    public void StartServerOnScene(string sceneName)
    {
        // onlineScene is set only after validation, so an invalid name leaves the previous
        // onlineScene untouched; StartServer then loads the scene that was set.
        if (IsSceneValidAndInBuildSettings(sceneName))
        {
            onlineScene = sceneName;
            Debug.Log($"Setting online scene to: {onlineScene}. Starting server on port {networkPort}...");
            StartServer();
        }
        else
        {
            Debug.LogError($"Cannot start server. Scene {sceneName} is not valid.");
        }
    }

    public void StartHostOnScene(string sceneName)
    {
        if (IsSceneValidAndInBuildSettings(sceneName))
        {
            onlineScene = sceneName;
            Debug.Log($"Setting online scene to: {onlineScene}. Starting host on port {networkPort}...");
            StartHost();
        }
        else
        {
            Debug.LogError($"Cannot start host. Scene {sceneName} is not valid.");
        }
    }

    public void CreateRoomOnScene(string sceneName)
    {
        if (IsSceneValidAndInBuildSettings(sceneName))
        {
            onlineScene = sceneName;
            Debug.Log($"Setting online scene to: {onlineScene}. Creating room...");
            // matchMaker must already be started, as the HUD does first; the match is advertised
            // with an empty password and addresses and zero elo and domain.
            matchMaker.CreateMatch(matchName, matchSize, true, "", "", "", 0, 0, OnMatchCreate);
        }
        else
        {
            Debug.LogError($"Cannot create room. Scene {sceneName} is not valid.");
        }
    }

    private bool IsSceneValidAndInBuildSettings(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            Debug.LogError("Scene name cannot be empty.");
            return false;
        }
        // Compares file names without folder or extension, ignoring case; e.g. a build entry
        // Assets/Scenes/ChaosZone.unity matches "chaoszone".
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            string sceneNameInBuild = Path.GetFileNameWithoutExtension(scenePath);
            if (sceneNameInBuild.Equals(sceneName, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        Debug.LogError($"Scene '{sceneName}' not found in Build Settings or is invalid.");
        return false;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        versionCheckPassed.Clear();
        shipSelections.Clear();
        NetworkServer.UnregisterHandler(VersionCheckMsgId);
        NetworkServer.UnregisterHandler(ShipSelectionMsgId);
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        if (client != null)
        {
            client.UnregisterHandler(VersionCheckMsgId);
        }
    }

    public string GetActiveSceneName()
    {
        return SceneManager.GetActiveScene().name;
    }
}
