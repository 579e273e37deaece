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
    private bool m_ShowLANMenu;
    private int selectedShipIndex;

    void Start()
    {
        Debug.Log("Not a UNITY_SERVER build. Normal HUD operation with UI buttons.");
    }

    void Update()
    {
        if (!showGUI) return;
    }
}
