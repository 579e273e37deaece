/*
 * Runs a two-team networked match from lobby through play and back to the lobby. The server keeps
 * each connection's ready flag and team in dictionaries and rebuilds the counts on every SetReady.
 * It pushes those counts to all clients through ClientRpcs and starts the match once the start
 * rules hold. Clients keep copies of the phase, counts and scores in the same fields and redraw
 * the UI through UIManager. A server coroutine runs a countdown, then a match clock, and ends the
 * match on timeout or when no players are active; a winning goal ends it through ScoreGoal
 * instead. Each end goes through ResetStatusServer and then RpcEndMatch, whose client coroutine
 * resets the local copies after the respawn delay.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class GameState : NetworkBehaviour
{
    /// <summary>
    /// In Lobby, SetReady records ready and team choices; in Match, it only updates the spectator
    /// count and may move the caller into spectator mode.
    /// </summary>
    public enum Phase { Lobby, Match }
    public Phase gamePhase = Phase.Lobby;
    /// <summary>
    /// Keyed by connection id and filled only on the server. Entries are kept until the match ends,
    /// but those of a connection that has left are dropped at the next SetReady.
    /// </summary>
    private Dictionary<int, bool> readyStatus = new Dictionary<int, bool>();
    /// <summary>
    /// Holds the team string only while the connection is ready and an empty string otherwise, so
    /// unready players count toward neither team.
    /// </summary>
    private Dictionary<int, string> teamColorStatus = new Dictionary<int, string>();
    /// <summary>
    /// These counts are computed on the server and overwritten on clients by RpcUpdateReadyCount
    /// and RpcUpdateConnectionsCount.
    /// </summary>
    private int readyCount = 0;
    private int blueTeamCount = 0;
    private int redTeamCount = 0;
    /// <summary>
    /// Counts only connections that have at least one player controller, so connections without a
    /// player are left out.
    /// </summary>
    private int connectionsCount = 0;

    /// <summary>
    /// The scorer wins once their score is greater than or equal to this value.
    /// </summary>
    public const int scoreToWin = 5;
    /// <summary>
    /// Length of the match clock in seconds, ticked down once per second after the countdown; 600
    /// is first shown as "10:00".
    /// </summary>
    public const int matchDuration = 600;
    private int redScore = 0;
    private int blueScore = 0;

    // Interface functions ---------------------------------------------------------------

    [Server]
    public void SetReady(int connectionId, bool isReady, string teamColor)
    {

        Debug.Log($"GameState: SetReady called, connectionId: {connectionId}, isReady: {isReady}");
        // Recomputed in both phases, so the value sent to clients reflects connections at the time
        // of this call.
        connectionsCount = countPlayerConnections();

        if (gamePhase == Phase.Lobby)
        {
            // update local data
            readyStatus[connectionId] = isReady;
            teamColorStatus[connectionId] = isReady ? teamColor : "";
            // ToList takes a snapshot of the keys so entries can be removed during the loop; a key
            // stays only if some non-null live connection has that id.
            foreach (int id in readyStatus.Keys.Where(key => !NetworkServer.connections.Any(c => c != null && c.connectionId == key)).ToList())
            {
                readyStatus.Remove(id);
                teamColorStatus.Remove(id);
            }

            // update counts
            readyCount = 0;
            // The ready count is rebuilt from scratch, so repeating the same SetReady call does
            // not count a player twice.
            foreach (var status in readyStatus.Values)
            {
                if (status) readyCount++;
            }
            blueTeamCount = 0;
            redTeamCount = 0;
            foreach (var status in teamColorStatus.Values)
            {
                // Matching is exact and case-sensitive; any other team string adds to neither
                // team.
                if (status == "Blue") blueTeamCount++;
                if (status == "Red") redTeamCount++;
            }

            // update all clients readycount
            RpcUpdateReadyCount(readyCount, connectionsCount, blueTeamCount, redTeamCount);

            // start match if everyone is ready
            CheckStartGame();
        }
        else if (gamePhase == Phase.Match)
        {
            // update spectactor count only
            RpcUpdateConnectionsCount(connectionsCount);
            // A player who joins mid-match and already has a controller gets a targeted RPC that
            // only that connection's client runs.
            NetworkConnection connection = NetworkServer.connections.FirstOrDefault(c => c != null && c.connectionId == connectionId);
            if (connection != null)
            {
                if (connection.playerControllers.Count > 0)
                {
                    TargetRequestSpectatorMode(connection);
                }
            }
        }
    }

    private int countPlayerConnections()
    {
        // Counts connections rather than players and skips null entries and connections whose
        // playerControllers list is null or empty.
        return NetworkServer.connections.Count(c => c != null && c.playerControllers != null && c.playerControllers.Count > 0);
    }

    [TargetRpc] // this happens in server, but appears in client, sends the TargetRequestSpectatorMode command to the client
    private void TargetRequestSpectatorMode(NetworkConnection target)
    {
        // This client missed RpcStartMatch, so it sets its phase and UI to the match state here
        // before entering spectator mode.
        UpdateGameStateText("Match in progress");
        gamePhase = Phase.Match;
        UpdateScoreBoard();
        HideButtons();

        PlayerController[] allPlayers = FindObjectsOfType<PlayerController>();
        foreach (PlayerController player in allPlayers)
        {
            // Only the player owned by this client is switched; the loop stops after the first one
            // it finds.
            if (player != null && player.isLocalPlayer)
            {
                player.GetGameController().spectatorPlayerControllerLocal = player;
                CustomNetworkManager.instance.spectatingText = "[Spectating]";

                player.CmdEnterSpectatorMode(player.gameObject); //send request to server, server will enable private flag for specific player
                break;
            }
        }
    }

    [ClientRpc]
    private void RpcUpdateReadyCount(int newReadyCount, int newConnectionsCount, int newBlueTeamCount, int newRedTeamCount)
    {
        // Runs on every client and overwrites the local copies before redrawing the player board.
        readyCount = newReadyCount;
        connectionsCount = newConnectionsCount;
        blueTeamCount = newBlueTeamCount;
        redTeamCount = newRedTeamCount;
        UpdatePlayerBoard();
    }

    [ClientRpc]
    private void RpcUpdateConnectionsCount(int newConnectionsCount)
    {
        // Only the connection count changes here; the player board is not redrawn.
        connectionsCount = newConnectionsCount;
    }

    [Server]
    private void CheckStartGame()
    {
        if (gamePhase != Phase.Lobby) return;
        // Start needs every counted connection to be ready and at least two of them; for example,
        // 3 connections with 3 ready starts, while 3 connections with 2 ready keeps waiting.
        if (readyCount == connectionsCount && readyCount >= 2)
        {   
            // Teams may differ by at most one: Blue 2 vs Red 1 starts, but Blue 3 vs Red 1 shows a
            // warning and stays in the lobby.
            if (Mathf.Abs(blueTeamCount - redTeamCount) > 1)
            {
                RpcWarnImbalance();
                return;
            }

            // The phase is set before the timer starts because the match loop only runs while the
            // phase is Match.
            gamePhase = Phase.Match;

            GameController gameController = FindObjectOfType<GameController>();
            // The respawn delay sets both the length of the client start banner and the length of
            // the server countdown.
            RpcStartMatch(gameController.respawnDelay); // show "starting in X seconds..."

            ResetBallAndPlayersServer();

            StartMatchTimer(gameController.respawnDelay);
        }
    }

    [ClientRpc]
    private void RpcWarnImbalance()
    {   
        UpdateGameStateText("Lobby: Team too imbalanced!");
    }

    [ClientRpc]
    private void RpcStartMatch(float delay)
    {
        UpdateGameStateText("Match starting soon...");
        gamePhase = Phase.Match;
        UpdateScoreBoard();
        HideButtons();
        StartCoroutine(DelayedStartMatch(delay));
    }

    /// <summary>
    /// Only changes the status text after the wait; it does not hold back gameplay itself.
    /// </summary>
    private IEnumerator DelayedStartMatch(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        UpdateGameStateText("Match in progress");
    }

    [Server]
    public void ScoreGoal(string goalColor)
    {
        if (gamePhase != Phase.Match) return;

        // A goal into the Blue goal scores for Red and the reverse; any other tag leaves the
        // scores unchanged but still redraws the scoreboard.
        if (goalColor == "GoalBlue")
        {
            redScore += 1;
            RpcUpdateScore(redScore, blueScore);
            if (redScore >= scoreToWin)
            {
                // Resetting sets the phase to Lobby, which ends the match timer loop at its next
                // check and skips its own end block, so the match is not ended twice.
                ResetStatusServer();
                RpcEndMatch("Red");
            }
        }
        else if (goalColor == "GoalRed")
        {
            blueScore += 1;
            RpcUpdateScore(redScore, blueScore);
            if (blueScore >= scoreToWin)
            {
                ResetStatusServer();
                RpcEndMatch("Blue");
            }
        }     
        // After a win, the scores have already been cleared, so the server's own board shows 0 to
        // 0.
        UpdateScoreBoard();
    }

    /// <summary>
    /// connectionsCount is kept and recomputed at the next SetReady, and both dictionaries are
    /// cleared, so every player must ready up again.
    /// </summary>
    private void ResetStatusServer()
    {
        gamePhase = Phase.Lobby;
        redScore = 0;
        blueScore = 0;
        readyCount = 0;
        blueTeamCount = 0;
        redTeamCount = 0;
        readyStatus.Clear();
        teamColorStatus.Clear();
    }
    [ClientRpc]
    private void RpcUpdateScore(int redScore, int blueScore)
    {
        // The parameters hide the fields, so this. is needed to assign the fields.
        this.redScore = redScore;
        this.blueScore = blueScore;
        UpdateScoreBoard();
    }

    [ClientRpc]
    private void RpcEndMatch(string winningTeam)
    {
        // Only the timer path passes "Draw"; a goal win always names a team.
        UpdateVictoryText((winningTeam == "Draw") ? "Draw!" : winningTeam + " team wins!");
        GameController gameController = FindObjectOfType<GameController>();
        StartCoroutine(DelayedEndMatch(gameController.respawnDelay));
    }

    private IEnumerator DelayedEndMatch(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // Resets the client copies after the respawn delay so the victory text stays visible that
        // long; connectionsCount is left unchanged.
        gamePhase = Phase.Lobby;
        redScore = 0;
        blueScore = 0;
        readyCount = 0;
        redTeamCount = 0;
        blueTeamCount = 0;
        UpdateGameStateText("Lobby: Select Team.");
        UpdatePlayerBoard();
        ResetButtons();
    }

    [Server]
    private void StartMatchTimer(float delay)
    {
        StartCoroutine(MatchTimerCoroutine(delay));
    }

    private IEnumerator MatchTimerCoroutine(float delay)
    {
        //initial count down
        int countDownSeconds = Mathf.CeilToInt(delay);
        // The delay is rounded up: 2.5 gives 3, so "3", "2", "1" are shown one second apart; a
        // delay of 0 or less skips the countdown.
        while (countDownSeconds > 0)
        {
            RpcUpdateCountDownText(countDownSeconds);
            yield return new WaitForSeconds(1f);
            countDownSeconds--;
        }
        
        //match timer
        int secondsRemaining = matchDuration;
        while (secondsRemaining > 0 && gamePhase == Phase.Match)
        {
            // The time is sent before each wait, so the first value shown is 600 and the last is
            // 1; 0 is never sent.
            RpcUpdateTimerText(secondsRemaining);
            yield return new WaitForSeconds(1f);
            secondsRemaining--;

            // stop the server loop if 0 players are in the game
            int playerCount = 0;
            // Counts PlayerController objects whose GameObject is active; when none are left, the
            // loop stops early and ends the match with the current scores.
            PlayerController[] allPlayers = FindObjectsOfType<PlayerController>();
            foreach (PlayerController player in allPlayers)
            {
                if (player != null && player.gameObject.activeSelf)
                {
                    playerCount++;
                }
            }
            if (playerCount == 0) break;
        }

        // This is true only after a timeout or an empty field; for example, Red 3 and Blue 3 gives
        // "Draw".
        if (gamePhase == Phase.Match)
        {
            ResetBallAndPlayersServer();
            string winningTeam = (redScore > blueScore) ? "Red" : (blueScore > redScore) ? "Blue" : "Draw";
            ResetStatusServer();
            RpcEndMatch(winningTeam);
        }
    }

    [ClientRpc]
    private void RpcUpdateTimerText(int seconds)
    {
        // For example, 125 seconds shows as "2:05", because D2 pads the seconds to two digits.
        int min = seconds / 60;
        int sec = seconds % 60;
        UpdateVictoryText($"{min}:{sec:D2}");
    }

    [ClientRpc]
    private void RpcUpdateCountDownText(int seconds)
    {
        UpdateVictoryText($"{seconds}");
    }

    [Server]
    public void ResetBallAndPlayersServer()
    {

        GameController gameController = FindObjectOfType<GameController>();

        // Without a GameController nothing is reset, not even the players' ball flags.
        if (gameController == null)
        {
            Debug.LogError("GameController not found!");
            return;
        }

        // destroy ball
        GameObject ball = GameObject.FindWithTag("Ball");
        if (ball != null)
        {
            Vector3 explodePos = ball.transform.position;
            Quaternion explodeRot = ball.transform.rotation;
            // Splits the player-to-spawn map into parallel arrays so that players[i] stays paired
            // with positions[i] for the explosion RPC.
            Dictionary<GameObject, Vector3> allPlayersSpwanPos = gameController.GetRandomSpawnPointForAllPlayersServer();
            int count = allPlayersSpwanPos.Count;
            GameObject[] players = new GameObject[count];
            Vector3[] positions = new Vector3[count];

            int i = 0;
            foreach (var pair in allPlayersSpwanPos)
            {
                players[i] = pair.Key;
                positions[i] = pair.Value;
                i++;
            }

            gameController.RpcCreateBallExplosion(explodePos, explodeRot, players, positions); // rpc

            // destory
            if (ball.GetComponent<NetworkIdentity>() != null)
                NetworkServer.Destroy(ball);
            else
                Destroy(ball);
        }

        // Sent even when no ball was found, so any cosmetic balls on clients are always cleared.
        RpcDestroyCosmeticBalls();

        // reset status
        PlayerController[] allPlayers = FindObjectsOfType<PlayerController>();
        foreach (PlayerController player in allPlayers)
        {
            if (player != null && player.hasBallServer) // only set to no ball will update players on client (with hook) 
            {
                player.hasBallServer = false;
            }
        }

        // spawn new ball after all players are reset to spawn positions
        gameController.DelayedSpawnBallServer();
    }

    [ClientRpc]
    private void RpcDestroyCosmeticBalls()
    {
        PlayerController[] allPlayers = FindObjectsOfType<PlayerController>();
        foreach (PlayerController player in allPlayers)
        {
            // Runs on each client and removes the cosmetic ball from every player that has one.
            if (player != null && player.hasBall)
            {
                player.DestroyCosmeticBall();
            }
        }
    }


    // UI ------------------------------------------------------------------------------
    private void UpdatePlayerBoard()
    {   
        // Each UI helper looks up the UIManager on every call and does nothing when the scene has
        // none.
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.UpdatePlayerBoard(blueTeamCount, redTeamCount, readyCount, connectionsCount);
        }
    }

    private void UpdateScoreBoard()
    {   
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.UpdateScoreBoard(blueScore, redScore);
        }
    }

    private void UpdateGameStateText(string text)
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.UpdateGameStateText(text);
        }
    }

    private void UpdateVictoryText(string text)
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.UpdateVictoryText(text);
        }
    }

    private void HideButtons()
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.HideButtons();
        }
    }

    private void ResetButtons()
    {
        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.ResetButtons();
        }
    }
}
