using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using System.ComponentModel;

/// <summary>
/// RequireComponent makes Unity add a NetworkManager to this object if it has none. The manager
/// field is not filled from it here.
/// </summary>
[AddComponentMenu("Network/NetworkManagerHUD"), RequireComponent(typeof(NetworkManager)), EditorBrowsable(EditorBrowsableState.Never)]
public class CustomNetworkManagerHUD : MonoBehaviour
{
    public CustomNetworkManager manager;
    [SerializeField] public bool showGUI = true;
    [SerializeField] public int offsetX;
    [SerializeField] public int offsetY;
    private bool m_ShowServer;
    private bool m_ShowLANMenu = true;
    private int selectedShipIndex;

    void Start()
    {
#if UNITY_SERVER
        // The dedicated server starts at once on the scene and port of the command line; -1 means
        // no port was given.
        if (CommandLineHandler.GetTargetPort() != -1)
        {
            manager.networkPort = CommandLineHandler.GetTargetPort();
        }
        manager.StartServerOnScene(CommandLineHandler.GetTargetScene());
#else
        Debug.Log("Not a UNITY_SERVER build. Normal HUD operation with UI buttons.");
#endif
    }

    void Update()
    {
        if (!showGUI) return;
    }

    /// <summary>
    /// Not connected: the name, the ship and the LAN or room menu. Connected: the scene, the
    /// spectating text, the four ammo counts and Stop.
    /// </summary>
    void OnGUI()
    {
        if (!showGUI) return;
        int xpos = 10 + offsetX;
        int ypos = 40 + offsetY;
        const int spacing = 24;
        string[] scenes = { "FractureBall", "ChaosZone" };

        if (!NetworkClient.active && !NetworkServer.active)
        {
            manager.playerName = GUI.TextField(new Rect(xpos, ypos, 200, 20), manager.playerName);
            ypos += spacing;
            for (int i = 0; i < manager.playerPrefabs.Length; i++)
            {
                if (GUI.Button(new Rect(xpos + i * 68, ypos, 64, 20), "Ship " + (i + 1)))
                {
                    selectedShipIndex = i;
                    manager.selectedShipIndex = selectedShipIndex;
                }
            }
            ypos += spacing;
            if (GUI.Button(new Rect(xpos, ypos, 200, 20), m_ShowLANMenu ? "Room menu" : "LAN menu"))
            {
                m_ShowLANMenu = !m_ShowLANMenu;
            }
            ypos += spacing;
            if (m_ShowLANMenu)
            {
                foreach (string scene in scenes)
                {
                    if (GUI.Button(new Rect(xpos, ypos, 200, 20), "Host " + scene)) manager.StartHostOnScene(scene);
                    ypos += spacing;
                }
                foreach (string scene in scenes)
                {
                    if (GUI.Button(new Rect(xpos, ypos, 200, 20), "Server " + scene)) manager.StartServerOnScene(scene);
                    ypos += spacing;
                }
                if (GUI.Button(new Rect(xpos, ypos, 95, 20), "Join")) manager.StartClient();
                manager.networkAddress = GUI.TextField(new Rect(xpos + 100, ypos, 100, 20), manager.networkAddress);
                ypos += spacing;
            }
            else
            {
                foreach (string scene in scenes)
                {
                    if (GUI.Button(new Rect(xpos, ypos, 200, 20), "Create room " + scene))
                    {
                        if (manager.matchMaker == null) manager.StartMatchMaker();
                        manager.CreateRoomOnScene(scene);
                    }
                    ypos += spacing;
                }
            }
            if (!string.IsNullOrEmpty(manager.ErrorMessage)) GUI.Label(new Rect(xpos, ypos, 300, 20), manager.ErrorMessage);
        }
        else
        {
            GUI.Label(new Rect(xpos, ypos, 300, 20), "Scene: " + manager.GetActiveSceneName());
            GUI.Label(new Rect(xpos, ypos + spacing, 300, 20), manager.spectatingText);
            GUI.Label(new Rect(xpos, ypos + spacing * 2, 300, 20), "Repulser: " + manager.repulserCount + " MIRV: " + manager.mirvCount
                + " Shard: " + manager.shardCount + " Ripper: " + manager.ripperCount);
            if (GUI.Button(new Rect(xpos, ypos + spacing * 3, 200, 20), "Stop")) manager.StopHost();
        }
    }
}
