using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A ship. The server owns the synced values; their hooks copy them into this client's fields.
/// </summary>
public class PlayerController : NetworkBehaviour
{
    [SyncVar(hook = "OnTeamColorChanged")]
    public string teamColorServer = "";
    [SyncVar(hook = "OnPlayerNameChanged")]
    public string playerNameServer = "";
    [SyncVar(hook = "OnHasBallChanged")]
    public bool hasBallServer;
    [SyncVar]
    public int health = 100;
    [SyncVar]
    public int repulserAmmo;
    [SyncVar]
    public int mirvAmmo;
    [SyncVar]
    public int shardAmmo;
    [SyncVar]
    public int ripperAmmo;

    public string teamColor = "";
    public string playerNameString = "";
    public bool hasBall;
    public bool respawnPending;
    public int fullHealth = 100;

    public float thrust = 10f;
    public float turnSpeed = 180f;
    public float throwSpeed = 8f;
    public float releaseDistance = 1f;
    public float projectileSpeed = 10f;

    /// <summary>
    /// The Repulser, MIRV, Shard and Ripper projectiles, fired with the keys 1 to 4.
    /// </summary>
    public GameObject[] weaponProjectiles;
    public GameObject cosmeticBall;
    public GameObject mirvPayload;
    public GameObject shardPayload;
    public int mirvPayloadCount = 5;
    public float mirvSpreadAngle = 60f;

    private GameObject cosmeticBallInstance;

    /// <summary>
    /// This machine's ship flies by its keys, throws the ball with Space, and shows its ammo in the
    /// menu's in-game panel.
    /// </summary>
    private void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (Input.GetKey(KeyCode.UpArrow)) rb.AddForce(transform.up * thrust);
        if (Input.GetKey(KeyCode.LeftArrow)) rb.rotation += turnSpeed * Time.deltaTime;
        if (Input.GetKey(KeyCode.RightArrow)) rb.rotation -= turnSpeed * Time.deltaTime;
        if (Input.GetKeyDown(KeyCode.Space) && hasBall) CmdThrowBall();
        for (int weapon = 0; weapon < weaponProjectiles.Length; weapon++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + weapon)) CmdFire(weapon);
        }

        CustomNetworkManager.instance.repulserCount = repulserAmmo.ToString();
        CustomNetworkManager.instance.mirvCount = mirvAmmo.ToString();
        CustomNetworkManager.instance.shardCount = shardAmmo.ToString();
        CustomNetworkManager.instance.ripperCount = ripperAmmo.ToString();
    }

    private void LateUpdate()
    {
        if (cosmeticBallInstance != null)
        {
            cosmeticBallInstance.transform.position = transform.position;
        }
    }

    private void OnDestroy()
    {
        DestroyCosmeticBall();
    }

    /// <summary>
    /// The new player's client copies the state of the players that were there before it.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        GetGameController().TargetSyncExistingPlayersForNewPlayer(connectionToClient);
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        CmdSetPlayerName(CustomNetworkManager.instance.playerName);
        FindObjectOfType<CameraController>().AttachToPlayer(gameObject);
    }

    [Command]
    public void CmdSetPlayerName(string newPlayerName)
    {
        playerNameServer = newPlayerName;
    }

    public GameState GetGameState()
    {
        return FindObjectOfType<GameState>();
    }

    public GameController GetGameController()
    {
        return FindObjectOfType<GameController>();
    }

    private void OnTeamColorChanged(string newTeamColor)
    {
        teamColor = newTeamColor;
    }

    private void OnPlayerNameChanged(string newPlayerName)
    {
        playerNameString = newPlayerName;
    }

    private void OnHasBallChanged(bool newHasBall)
    {
        hasBall = newHasBall;
        if (!hasBall)
        {
            DestroyCosmeticBall();
        }
        else if (cosmeticBallInstance == null)
        {
            cosmeticBallInstance = Instantiate(cosmeticBall, transform.position, transform.rotation);
        }
    }

    public void DestroyCosmeticBall()
    {
        if (cosmeticBallInstance != null)
        {
            Destroy(cosmeticBallInstance);
        }
        cosmeticBallInstance = null;
    }

    /// <summary>
    /// For a player that was there before this client joined: the synced values it missed.
    /// </summary>
    public void InitialSyncRemotePlayer()
    {
        playerNameString = playerNameServer;
        teamColor = teamColorServer;
        OnHasBallChanged(hasBallServer);
    }

    [Command]
    public void CmdSetReady(bool isReady)
    {
        GetGameState().SetReady(connectionToClient.connectionId, isReady, teamColorServer);
    }

    [Command]
    public void CmdChangeTeams(string newTeamColor)
    {
        teamColorServer = newTeamColor;
    }

    [Command]
    public void CmdEnterSpectatorMode(GameObject player)
    {
        player.GetComponent<PlayerController>().checkDropBallServer();
        GetGameController().RpcBroadcastEnterSpectatorMode(player);
    }

    [Command]
    public void CmdExitSpectatorMode(GameObject player)
    {
        GameController gameController = GetGameController();
        gameController.RpcBroadcastExitSpectatorMode(player, gameController.GetRandomSpawnPointForPlayerServer(player));
    }

    /// <summary>
    /// This client's copy of the health.
    /// </summary>
    public void ResetPlayer()
    {
        health = fullHealth;
    }

    [Command]
    public void CmdResetPlayer(GameObject player)
    {
        PlayerController playerController = player.GetComponent<PlayerController>();
        playerController.health = playerController.fullHealth;
    }

    /// <summary>
    /// Server only. A ship at 0 or below waits to respawn and takes no more damage, so it explodes
    /// once.
    /// </summary>
    public void TakeDamage(int damage)
    {
        if (health <= 0)
        {
            return;
        }
        health -= damage;
        if (health <= 0)
        {
            checkDropBallServer();
            GameController gameController = GetGameController();
            gameController.RpcCreatePlayerExplosion(transform.position, transform.rotation, gameObject, gameController.GetRandomSpawnPointForPlayerServer(gameObject));
        }
    }

    /// <summary>
    /// The owner moves its own ship, so only its client takes the push.
    /// </summary>
    [ClientRpc]
    public void RpcKnockBackPlayer(Vector2 force)
    {
        if (isLocalPlayer)
        {
            GetComponent<Rigidbody2D>().AddForce(force, ForceMode2D.Impulse);
        }
    }

    /// <summary>
    /// Server only: the Ball, or one more ammo of the weapon whose pickup this is.
    /// </summary>
    public void PickUp(GameObject pickup)
    {
        switch (pickup.tag)
        {
            case "Ball": hasBallServer = true; break;
            case "RepulserPickup": repulserAmmo++; break;
            case "MirvPickup": mirvAmmo++; break;
            case "ShardPickup": shardAmmo++; break;
            case "RipperPickup": ripperAmmo++; break;
        }
    }

    /// <summary>
    /// Server only. A ship that holds the ball lets go of it where it is.
    /// </summary>
    public void checkDropBallServer()
    {
        ReleaseBallServer(transform.position, Vector2.zero);
    }

    /// <summary>
    /// The server lets go of the ball just ahead of the ship, moving along its facing.
    /// </summary>
    [Command]
    public void CmdThrowBall()
    {
        ReleaseBallServer(transform.position + transform.up * releaseDistance, transform.up * throwSpeed);
    }

    /// <summary>
    /// With ammo of that weapon, one less: its projectile leaves just ahead of the ship, moving
    /// along its facing, and knows which ship fired it.
    /// </summary>
    [Command]
    public void CmdFire(int weapon)
    {
        if (Ammo(weapon) <= 0)
        {
            return;
        }
        Ammo(weapon)--;
        GameObject projectile = Instantiate(weaponProjectiles[weapon], transform.position + transform.up * releaseDistance, transform.rotation);
        projectile.GetComponent<Rigidbody2D>().velocity = transform.up * projectileSpeed;
        IgnoreCollisionWithSpawner ignore = projectile.GetComponent<IgnoreCollisionWithSpawner>();
        if (ignore != null) ignore.spawnedBy = netId;
        SpawnMirvPayload mirv = projectile.GetComponent<SpawnMirvPayload>();
        if (mirv != null) mirv.spawnedBy = netId;
        SpawnShardPayload shard = projectile.GetComponent<SpawnShardPayload>();
        if (shard != null) shard.spawnedBy = netId;
        NetworkServer.Spawn(projectile);
    }

    private ref int Ammo(int weapon)
    {
        switch (weapon)
        {
            case 0: return ref repulserAmmo;
            case 1: return ref mirvAmmo;
            case 2: return ref shardAmmo;
            default: return ref ripperAmmo;
        }
    }

    private void ReleaseBallServer(Vector3 position, Vector2 velocity)
    {
        if (!hasBallServer)
        {
            return;
        }
        hasBallServer = false;
        GameObject ball = Instantiate(GetGameController().ball, position, Quaternion.identity);
        ball.GetComponent<Rigidbody2D>().velocity = velocity;
        NetworkServer.Spawn(ball);
    }

    /// <summary>
    /// The payloads fan out evenly across mirvSpreadAngle degrees, centred on the MIRV's velocity.
    /// </summary>
    [ClientRpc]
    public void RpcCreateMirvPayloads(Vector3 position, Quaternion rotation, Vector2 velocity)
    {
        for (int i = 0; i < mirvPayloadCount; i++)
        {
            Quaternion turn = Quaternion.Euler(0f, 0f, mirvSpreadAngle * ((float)i / (mirvPayloadCount - 1) - 0.5f));
            GameObject payload = Instantiate(mirvPayload, position, turn * rotation);
            payload.GetComponent<Rigidbody2D>().velocity = turn * velocity;
        }
    }

    [ClientRpc]
    public void RpcCreateShardPayload(Vector3 position, Quaternion rotation)
    {
        Instantiate(shardPayload, position, rotation);
    }
}
