/*
 * Runs the local spectator camera and coordinates explosions, explosion damage, player respawns
 * and networked respawning of the ball and pickups. Start caches the spawn points and four
 * boundary objects that the other methods read, and Update acts only once
 * spectatorPlayerControllerLocal is set. Methods whose names end in Server pick damage or spawn
 * points, and the ClientRpcs then hide players and run DelayedSpawnPlayer on each client.
 * PlayerController.respawnPending is shared state: DelayedSpawnPlayer sets it, and
 * RpcBroadcastEnterSpectatorMode clears it to cancel a waiting respawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public partial class GameController : NetworkBehaviour
{
    /// <summary>
    /// spawnPoints holds every NetworkStartPosition in the scene; the Blue and Red arrays hold the
    /// ones found on objects tagged with that team name.
    /// </summary>
    private NetworkStartPosition[] spawnPoints;
    private NetworkStartPosition[] spawnPointsBlue;
    private NetworkStartPosition[] spawnPointsRed;

    public PlayerController spectatorPlayerControllerLocal;

    /// <summary>
    /// followTarget is only used while isFollowing is true, and the two are cleared together
    /// whenever following stops.
    /// </summary>
    private PlayerController followTarget;
    private bool isFollowing = false;
    public float cameraScrollSpeed;
    public float respawnDelay;
    public float pickupRespawnDelay;

    public GameObject explosion;
    public GameObject playerExplosion;
    public GameObject ball;
    public GameObject mirvPickup;
    public GameObject repulserPickup;
    public GameObject shardPickup;
    public GameObject ripperPickup;

    private GameObject leftBoundary;
    private GameObject rightBoundary;
    private GameObject topBoundary;
    private GameObject bottomBoundary;

    private void Update()
    {
        if (spectatorPlayerControllerLocal != null)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                GameState gameState = spectatorPlayerControllerLocal.GetGameState();
                // Leaving spectator mode is refused only during the Match phase; a null game state
                // does not block it.
                if (gameState != null && gameState.gamePhase == GameState.Phase.Match)
                {
                    return;
                }

                // After the exit command is sent, the local reference is cleared, so the next
                // frame skips all spectator input.
                spectatorPlayerControllerLocal.CmdExitSpectatorMode(spectatorPlayerControllerLocal.gameObject);
                spectatorPlayerControllerLocal = null;
                CustomNetworkManager.instance.spectatingText = "";
                followTarget = null;
                isFollowing = false;
                return;
            }

            // Space both starts following and cycles targets; when followTarget is still null, the
            // first eligible player is chosen.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                if (!isFollowing)
                {
                    isFollowing = true;
                }
                SelectNextPlayerToFollow();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (isFollowing)
                {
                    isFollowing = false;
                    followTarget = null;
                }
                CustomNetworkManager.instance.spectatingText = "[Spectating]";
            }

            // While following, the camera snaps to the target every frame. If the target is null,
            // arrow-key scrolling takes over even though isFollowing stays true.
            if (isFollowing && followTarget != null)
            {
                spectatorPlayerControllerLocal.gameObject.transform.position = followTarget.transform.position;
            }
            else
            {
                if (Input.GetKey(KeyCode.UpArrow)) ScrollCameraPosition(0f, 1f);
                if (Input.GetKey(KeyCode.DownArrow)) ScrollCameraPosition(0f, -1f);
                if (Input.GetKey(KeyCode.LeftArrow)) ScrollCameraPosition(-1f, 0f);
                if (Input.GetKey(KeyCode.RightArrow)) ScrollCameraPosition(1f, 0f);
            }
        }
    }

    private void ScrollCameraPosition(float dx, float dy)
    {
        // The step is in units per second: a cameraScrollSpeed of 10 over a 0.02 s frame moves 0.2
        // units, and two held keys apply both steps for a diagonal move.
        float step = cameraScrollSpeed * Time.deltaTime;
        spectatorPlayerControllerLocal.gameObject.transform.position += new Vector3(dx * step, dy * step, 0f);
        // The clamp reads all four boundary objects found in Start and forces z to 0.
        spectatorPlayerControllerLocal.gameObject.transform.position = new Vector3(Mathf.Clamp(spectatorPlayerControllerLocal.gameObject.transform.position.x, leftBoundary.transform.position.x, rightBoundary.transform.position.x),
            Mathf.Clamp(spectatorPlayerControllerLocal.gameObject.transform.position.y, bottomBoundary.transform.position.y, topBoundary.transform.position.y),
            0f);
    }

    void Start()
    {
        spawnPoints = FindObjectsOfType<NetworkStartPosition>();
        GameObject[] spawnGameObjectsBlue = GameObject.FindGameObjectsWithTag("Blue");
        spawnPointsBlue = new NetworkStartPosition[spawnGameObjectsBlue.Length];
        for (int i = 0; i < spawnGameObjectsBlue.Length; i++)
        {
            spawnPointsBlue[i] = spawnGameObjectsBlue[i].GetComponent<NetworkStartPosition>();
        }

        GameObject[] spawnGameObjectsRed = GameObject.FindGameObjectsWithTag("Red");
        spawnPointsRed = new NetworkStartPosition[spawnGameObjectsRed.Length];
        for (int i = 0; i < spawnGameObjectsRed.Length; i++)
        {
            spawnPointsRed[i] = spawnGameObjectsRed[i].GetComponent<NetworkStartPosition>();
        }
        leftBoundary = GameObject.Find("LeftBoundary");
        rightBoundary = GameObject.Find("RightBoundary");
        topBoundary = GameObject.Find("TopBoundary");
        bottomBoundary = GameObject.Find("BottomBoundary");

        // A missing boundary is only logged here; the clamp in ScrollCameraPosition still reads
        // all four.
        if (leftBoundary == null || rightBoundary == null || topBoundary == null || bottomBoundary == null)
        {
            Debug.LogError("One or more boundary objects not found! Camera clamping may fail.");
        }
    }

    [ClientRpc]
    public void RpcCreateExplosion(Vector3 position, Quaternion rotation)
    {
        Instantiate(explosion, position, rotation);
    }
    
    public void ExplosionDamagePlayerServer(Vector3 position, float impactRadius, float impactForce, int damage)
    {
        // Each Player-tagged object within impactRadius takes damage scaled by its distance band
        // and gets a knockback RPC. For damage 25 at distance 1.6, the multiplier is 0.75, giving
        // 18.75, and the int cast truncates that to 18.
        foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
        {
            float distance = Vector3.Distance(position, player.transform.position);
            if (distance <= impactRadius)
            {
                float damageMultiplier = GetDamageMultiplyer(distance);
                player.GetComponent<PlayerController>().TakeDamage((int)(damageMultiplier * damage));

                // Only x and y are used. A player exactly at the explosion centre gets a zero
                // direction and so no knockback.
                Vector2 direction = new Vector2(player.transform.position.x - position.x, player.transform.position.y - position.y).normalized;
                Vector2 knockbackVector = direction * impactForce;
                player.GetComponent<PlayerController>().RpcKnockBackPlayer(knockbackVector);
            }
        }
    }

    /// <summary>
    /// The bands are fixed world distances, not fractions of impactRadius: up to 1 gives 1.25, up
    /// to 1.5 gives 1.0, up to 1.75 gives 0.75, and anything farther gives 0.5. A radius below 1
    /// therefore always yields 1.25.
    /// </summary>
    private float GetDamageMultiplyer(float distanceFromExplosion)
    {
        if (distanceFromExplosion <= 1f)
        {
            return 1.25f;
        }
        if (distanceFromExplosion <= 1.5f)
        {
            return 1.00f;
        }
        if (distanceFromExplosion <= 1.75f)
        {
            return 0.75f;
        }
        return 0.50f;
    }

    [ClientRpc]
    public void RpcCreatePlayerExplosion(Vector3 position, Quaternion rotation, GameObject player, Vector3 spawnPoint)
    {
        // The player is hidden on every client and respawned at the spawn point the server passed
        // in, so all clients use the same position.
        player.SetActive(false);
        Instantiate(playerExplosion, position, rotation);
        StartCoroutine(DelayedSpawnPlayer(spawnPoint, player));
    }

    /// <summary>
    /// respawnPending works as a cancel flag. If it is cleared during the wait, the coroutine ends
    /// without reviving the player. If two calls overlap, the first to wake respawns the player and
    /// clears the flag, so the second does nothing.
    /// </summary>
    public IEnumerator DelayedSpawnPlayer(Vector3 spawnPoint, GameObject player)
    {
        PlayerController pc = player.GetComponent<PlayerController>();
        pc.respawnPending = true;

        yield return new WaitForSeconds(respawnDelay);

        if (pc.respawnPending)
        {
            pc.respawnPending = false;

            player.SetActive(true);
            // Velocity and rotation are reset before the move, so no momentum from before the
            // death carries over.
            player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            player.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            player.transform.position = spawnPoint;

            pc.ResetPlayer();
            
            // Only the owning client sends the reset command, so the server receives it once
            // rather than once per client.
            if (pc.isLocalPlayer)
            {
                pc.CmdResetPlayer(player);
            }
        }
    }

    /// <summary>
    /// players and spawnPoints are parallel arrays paired by index, so spawnPoints must be at least
    /// as long as players. Unlike RpcCreatePlayerExplosion, this does not deactivate the players
    /// first.
    /// </summary>
    [ClientRpc]
    public void RpcCreateBallExplosion(Vector3 position, Quaternion rotation, GameObject[] players, Vector3[] spawnPoints)
    {
        Instantiate(explosion, position, rotation);

        for (int i = 0; i < players.Length; i++)
        {
            GameObject player = players[i];
            Vector3 spawnPoint = spawnPoints[i];
            StartCoroutine(DelayedSpawnPlayer(spawnPoint, player));
        }
    }

    [TargetRpc]
    public void TargetSyncExistingPlayersForNewPlayer(NetworkConnection target)
    {
        // This runs on the target connection's client and asks each non-local player there to do
        // its initial sync.
        PlayerController[] allPlayersOnServer = FindObjectsOfType<PlayerController>();
        foreach (PlayerController player in allPlayersOnServer)
        {
            if (!player.isLocalPlayer)
            {
                player.InitialSyncRemotePlayer();
            }
        }
    }

    [ClientRpc]
    public void RpcBroadcastEnterSpectatorMode(GameObject player)
    {
        player.SetActive(false);
        // Clearing the flag cancels any DelayedSpawnPlayer still waiting for this player.
        player.GetComponent<PlayerController>().respawnPending = false;
    }

    [ClientRpc]
    public void RpcBroadcastExitSpectatorMode(GameObject player, Vector3 spawnPoint)
    {
        StartCoroutine(DelayedSpawnPlayer(spawnPoint, player));
    }

    public void DelayedSpawnBallServer()
    {
        // The ball reappears at the origin after the same respawnDelay that players use.
        StartCoroutine(DelayedSpawnObject(respawnDelay, ball, Vector3.zero, Quaternion.Euler(0f, 0f, 0f)));
    }

    public void DelayedSpawnPickupServer(GameObject pickupGameObject)
    {
        GameObject prefabToSpawn = null;

        // The tag picks the prefab; any other tag leaves it null and nothing is spawned. The
        // position and rotation are copied now, so the new pickup appears where the old one was.
        if (pickupGameObject.tag.Equals("MirvPickup"))
        {
            prefabToSpawn = mirvPickup;
        }
        else if (pickupGameObject.tag.Equals("RepulserPickup"))
        {
            prefabToSpawn = repulserPickup;
        }
        else if (pickupGameObject.tag.Equals("ShardPickup"))
        {
            prefabToSpawn = shardPickup;
        }
        else if (pickupGameObject.tag.Equals("RipperPickup"))
        {
            prefabToSpawn = ripperPickup;
        }

        if (prefabToSpawn != null)
        {
            StartCoroutine(DelayedSpawnObject(pickupRespawnDelay, prefabToSpawn, pickupGameObject.transform.position, pickupGameObject.transform.rotation));
        }
    }

    private IEnumerator DelayedSpawnObject(float delay, GameObject objectToSpawn, Vector3 position, Quaternion rotation)
    {
        yield return new WaitForSeconds(delay);
        // NetworkServer.Spawn replicates the new instance to clients, so this coroutine must run
        // on the server.
        NetworkServer.Spawn(Instantiate(objectToSpawn, position, rotation));
    }

    public Vector3 GetRandomSpawnPointForPlayerServer(GameObject player)
    {
        Vector3 spawnPoint = Vector3.zero;
        if (spawnPoints != null && spawnPoints.Length > 0)
        {
            // An empty or null team draws from all spawn points, and Blue or Red draw from that
            // team's array. Any other team, or no spawn points at all, returns Vector3.zero.
            if (player.GetComponent<PlayerController>().teamColorServer == null || player.GetComponent<PlayerController>().teamColorServer.Equals(""))
            {
                spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Length)].transform.position;
            }
            else if (player.GetComponent<PlayerController>().teamColorServer.Equals("Blue"))
            {
                spawnPoint = spawnPointsBlue[Random.Range(0, spawnPointsBlue.Length)].transform.position;
            }
            else if (player.GetComponent<PlayerController>().teamColorServer.Equals("Red"))
            {
                spawnPoint = spawnPointsRed[Random.Range(0, spawnPointsRed.Length)].transform.position;
            }
        }
        return spawnPoint;
    }

    public Dictionary<GameObject, Vector3> GetRandomSpawnPointForAllPlayersServer()
    {
        // This local dictionary hides the field of the same name. FindObjectsOfType skips inactive
        // objects, so hidden players get no entry.
        Dictionary<GameObject, Vector3> spawnPoints = new Dictionary<GameObject, Vector3>();

        PlayerController[] allPlayersOnServer = FindObjectsOfType<PlayerController>();
        foreach (PlayerController player in allPlayersOnServer)
        {
            GameObject currentPlayer = player.gameObject;
            Vector3 spawnPoint = GetRandomSpawnPointForPlayerServer(currentPlayer);
            spawnPoints.Add(currentPlayer, spawnPoint);
        }

        return spawnPoints;
    }

    private void SelectNextPlayerToFollow()
    {
        PlayerController[] allPlayers = FindObjectsOfType<PlayerController>();
        List<PlayerController> allTargetableList = new List<PlayerController>();
        string matchTeamColor = spectatorPlayerControllerLocal.teamColor;

        foreach (PlayerController playerController in allPlayers)
        {
            // A player is a candidate if it is someone else, is active, and is on the spectator's
            // team; a spectator with an empty team can follow anyone.
            if (playerController != spectatorPlayerControllerLocal &&
                playerController.gameObject.activeSelf)
            {
                if (matchTeamColor.Equals("") || matchTeamColor.Equals(playerController.teamColor))
                {
                    allTargetableList.Add(playerController);
                }
                
            }
        }

        // With no candidates, following stops, which undoes the isFollowing flag that Space just
        // set.
        if (allTargetableList.Count == 0)
        {
            followTarget = null;
            isFollowing = false;
            return;
        }

        if (followTarget == null)
        {
            followTarget = allTargetableList[0];
        }
        else
        {
            // If the current target has left the list, IndexOf returns -1 and the expression picks
            // index 0. With 3 candidates and the current target at index 2, (2+1)%3 wraps back to
            // 0.
            int currentIndex = allTargetableList.IndexOf(followTarget);
            followTarget = allTargetableList[(currentIndex + 1) % allTargetableList.Count];
        }

        CustomNetworkManager.instance.spectatingText = "[Spectating " + followTarget.playerNameString + "]";
    }
}
