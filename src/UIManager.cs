/*
 * Drives the lobby UI for the local player. Picking a team reveals the Ready button. Ready toggles
 * a local flag, sends it through the local PlayerController's commands and hides or shows the team
 * buttons. Every button handler first looks up the local player, and does nothing if none is
 * found. scoreText is shared by the player board and the score board, so whichever is called last
 * decides what it shows.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class UIManager : MonoBehaviour
{
    // Assign these in the Inspector
    public Button readyButton;
    public Button joinBlueButton;
    public Button joinRedButton;
    public Text readyButtonText;

    public Text gameStateText;
    public Text scoreText;
    public Text victoryText;

    // Track whether the local player is ready
    private bool ready = false;

    /// <summary>
    /// Each missing Inspector reference is logged, but setup still continues.
    /// </summary>
    void Start()
    {
        // Verify assignments
        if (readyButton == null)
            Debug.LogError("UIManager: ReadyButton is not assigned in the Inspector.");
        if (joinBlueButton == null)
            Debug.LogError("UIManager: joinBlueButton is not assigned in the Inspector.");
        if (joinRedButton == null)
            Debug.LogError("UIManager: joinRedButton is not assigned in the Inspector.");
        if (gameStateText == null)
            Debug.LogError("UIManager: GameStateText is not assigned in the Inspector.");
        if (scoreText == null)
            Debug.LogError("UIManager: ScoreText is not assigned in the Inspector.");
        if (victoryText == null)
            Debug.LogError("UIManager: VictoryText is not assigned in the Inspector.");

        // Initialize UI
        UpdateGameStateText("Lobby: Select Team.");

        // Hide the Ready button on the local client
        ready = false;
        // Ready stays hidden until a Join button reveals it, so a team is chosen before readying
        // up.
        readyButton.gameObject.SetActive(false);
    }

    // Find the local PlayerController (Server or Client)
    PlayerController GetLocalPlayer()
    {
        // Check if the NetworkClient is active
        if (NetworkClient.active)
        {
            // Find the player controlled by the local player
            PlayerController[] players = FindObjectsOfType<PlayerController>();
            // Returns the first PlayerController with isLocalPlayer set. It returns null when the
            // client is inactive or no match exists.
            foreach (var player in players)
            {
                if (player != null && player.isLocalPlayer)
                {
                    return player; // Found the correct local player
                }
            }
            Debug.LogWarning("UIManager: No local PlayerController found.");
        }
        else
        {
            Debug.LogWarning("UIManager: NetworkClient is not active.");
        }

        return null; // No match found
    }

    public void OnReadyButtonClicked()
    {
        PlayerController localPlayer = GetLocalPlayer();
        if (localPlayer != null)
        {
            // The ready flag lives only in this UI. Each click flips it and mirrors the new value
            // to the server through CmdSetReady.
            if (!ready)
            {
                ready = true;
                localPlayer.CmdSetReady(true);
                readyButtonText.text = "Unready";
                UpdateGameStateText("Lobby: Waiting for other players...");

                // Hide team select buttons after ready
                joinBlueButton.gameObject.SetActive(false);
                joinRedButton.gameObject.SetActive(false);
            }
            else
            {
                ready = false;
                localPlayer.CmdSetReady(false);
                readyButtonText.text = "Ready";
                UpdateGameStateText("Lobby: Press Ready.");

                // Show team select buttons
                joinBlueButton.gameObject.SetActive(true);
                joinRedButton.gameObject.SetActive(true);
            }

            // Runs on both ready and unready.
            UpdateVictoryText(""); // Clear victory text until the game ends
        }
    }

    public void OnJoinBlueButtonClicked()
    {
        PlayerController localPlayer = GetLocalPlayer();
        if (localPlayer != null)
        {
            localPlayer.CmdChangeTeams("Blue");
            // The team names passed to CmdChangeTeams are the literal strings "Blue" and "Red".
            readyButton.gameObject.SetActive(true);
            UpdateGameStateText("Lobby: Press Ready.");
        }
    }

    public void OnJoinRedButtonClicked()
    {
        PlayerController localPlayer = GetLocalPlayer();
        if (localPlayer != null)
        {
            localPlayer.CmdChangeTeams("Red");
            readyButton.gameObject.SetActive(true);
            UpdateGameStateText("Lobby: Press Ready.");
        }
    }

    public void UpdateGameStateText(string text)
    {
        gameStateText.text = text;
    }

    public void UpdateVictoryText(string text)
    {
        victoryText.text = text;
    }

    /// <summary>
    /// Clears the ready state and reshows the team buttons, but leaves the Ready button's
    /// visibility as it was.
    /// </summary>
    public void ResetButtons()
    {
        ready = false;
        readyButtonText.text = "Ready";
        joinBlueButton.gameObject.SetActive(true);
        joinRedButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides every lobby button but leaves the ready flag unchanged.
    /// </summary>
    public void HideButtons() 
    {
        readyButton.gameObject.SetActive(false);
        joinBlueButton.gameObject.SetActive(false);
        joinRedButton.gameObject.SetActive(false);
    }

    public void UpdatePlayerBoard(int blueTeam, int redTeam, int readyCount, int totalPlayers)
    {
        // Example: UpdatePlayerBoard(2, 1, 1, 3) shows "Players Ready: 1/3 | Blue: 2 | Red: 1".
        scoreText.text = "Players Ready: " + readyCount + "/" + totalPlayers + " | Blue: " + blueTeam + " | Red: " + redTeam;
    }

    public void UpdateScoreBoard(int blueScore, int redScore)
    {
        // Replaces any player board text in scoreText.
        scoreText.text = "Score Blue: " + blueScore + " | Score Red: " + redScore;
    }
}
