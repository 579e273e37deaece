// The host's part of Unity: the build's scenes and prefabs, made in code as Unity would load
// them from the project's assets. There is no art, so objects are plain.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Holds Ship1 to Ship3 in that order. Menu hands this array to the network manager as
    /// playerPrefabs, and the connection tests expect a joining machine's number 0 to give Ship1
    /// and 2 to give Ship3.
    /// </summary>
    private static GameObject[] ships;
    /// <summary>
    /// Prefabs that Register builds once and every Arena hands to its GameController. ball is also
    /// the copy that PlayerController.ReleaseBallServer instantiates when a ship drops or throws
    /// the ball.
    /// </summary>
    private static GameObject explosion, playerExplosion, ball, mirvPickup, repulserPickup, shardPickup, ripperPickup;

    /// <summary>
    /// Builds every shared prefab before registering any scene, because Menu reads ships and Arena
    /// reads the effect, ball and pickup fields; this way they are set before either builder can
    /// run. The two arenas share one builder and differ only in ChaosZone's asteroid.
    /// </summary>
    public static void Register()
    {
        explosion = Effect("Explosion", 1f);
        playerExplosion = Effect("PlayerExplosion", 1.5f);
        ball = Ball(true);
        mirvPickup = Pickup("MirvPickup", 0f, 0f, true);
        repulserPickup = Pickup("RepulserPickup", 0f, 0f, true);
        shardPickup = Pickup("ShardPickup", 0f, 0f, true);
        ripperPickup = Pickup("RipperPickup", 0f, 0f, true);
        ships = new[] { Ship(1), Ship(2), Ship(3) };
        SceneManager.AddToBuild("Assets/Scenes/Menu.unity", Menu);
        SceneManager.AddToBuild("Assets/Scenes/FractureBall.unity", () => Arena(false));
        SceneManager.AddToBuild("Assets/Scenes/ChaosZone.unity", () => Arena(true));
    }

    /// <summary>
    /// Makes a scene object, or with prefab set a prefab by that name, on the z = 0 plane and adds
    /// the given components in order. Tags matter because PlayerController.PickUp chooses by them
    /// and tests look objects up by them.
    /// </summary>
    private static GameObject Make(string name, float x, float y, string tag = "Untagged", bool prefab = false, params Type[] parts)
    {
        GameObject go = prefab ? GameObject.Prefab(name) : new GameObject(name);
        go.tag = tag;
        go.transform.position = new Vector3(x, y, 0f);
        foreach (Type part in parts) go.AddComponent(part);
        return go;
    }

    private static GameObject Effect(string name, float lifetime)
    {
        // The effect removes itself after lifetime seconds. The Explosion, for example, is gone 1
        // second after it appears, which the weapon tests wait for.
        GameObject effect = Make(name, 0f, 0f, "Untagged", true, typeof(DestroyByTime));
        effect.GetComponent<DestroyByTime>().lifetime = lifetime;
        return effect;
    }

    private static GameObject Ball(bool prefab)
    {
        // Tagged Ball because PlayerController.PickUp hands over the ball on that tag. Register
        // makes the prefab that ReleaseBallServer copies, and Arena makes the one loose ball each
        // scene starts with at the centre.
        return Make("Ball", 0f, 0f, "Ball", prefab, typeof(NetworkIdentity), typeof(Rigidbody2D), typeof(Collider2D),
            typeof(PickupByContactWithPlayer), typeof(DestroyByContactWithGoal));
    }

    private static GameObject Pickup(string tag, float x, float y, bool prefab)
    {
        // Name and tag are the same string, and the tag decides which ammo PlayerController.PickUp
        // raises. The trigger collider reports contact without blocking ships.
        GameObject pickup = Make(tag, x, y, tag, prefab, typeof(NetworkIdentity), typeof(Collider2D), typeof(PickupByContactWithPlayer));
        pickup.GetComponent<Collider2D>().isTrigger = true;
        return pickup;
    }

    /// <summary>A payload that PlayerController's RPCs instantiate: it hurts the ship it hits.</summary>
    private static GameObject Payload(string name, int damage, float lifetime)
    {
        // Unlike projectiles, a payload gets no NetworkIdentity: PlayerController's RPCs
        // instantiate it locally on each client without NetworkServer.Spawn.
        GameObject payload = Make(name, 0f, 0f, "Untagged", true, typeof(Rigidbody2D), typeof(Collider2D), typeof(DestroyByContactWithPlayer), typeof(DestroyByTime));
        payload.GetComponent<DestroyByContactWithPlayer>().damage = damage;
        payload.GetComponent<DestroyByTime>().lifetime = lifetime;
        return payload;
    }

    /// <summary>A projectile that a ship fires: it ignores its shooter for a while (0: for good).</summary>
    private static GameObject Projectile(string name, float ignoreShooter, float lifetime, params Type[] parts)
    {
        // Every projectile gets these parts first and its weapon's own parts after them. CmdFire
        // needs the Rigidbody2D to set the velocity, and it sets
        // IgnoreCollisionWithSpawner.spawnedBy to the firing ship.
        Type[] common = { typeof(NetworkIdentity), typeof(Rigidbody2D), typeof(Collider2D), typeof(IgnoreCollisionWithSpawner), typeof(DestroyByTime) };
        GameObject projectile = Make(name, 0f, 0f, "Untagged", true, common.Concat(parts).ToArray());
        projectile.GetComponent<IgnoreCollisionWithSpawner>().duration = ignoreShooter;
        projectile.GetComponent<DestroyByTime>().lifetime = lifetime;
        return projectile;
    }

    private static GameObject Ship(int number)
    {
        // Each call builds its own payloads and projectile prefabs, so the three ships share none.
        // The order Repulser, Mirv, Shard, Ripper is the index that PlayerController.Ammo maps to
        // ammo fields and that keys Alpha1 to Alpha4 fire. The lines below set each weapon's
        // extras by that index, so reordering the array breaks them.
        GameObject ship = Make("Ship" + number, 0f, 0f, "Player", true, typeof(NetworkIdentity), typeof(Rigidbody2D), typeof(Collider2D), typeof(PlayerController));
        PlayerController player = ship.GetComponent<PlayerController>();
        player.cosmeticBall = GameObject.Prefab("CosmeticBall");
        player.mirvPayload = Payload("MirvPayload", 10, 2f);
        player.shardPayload = Payload("ShardPayload", 5, 1f);
        player.weaponProjectiles = new[]
        {
            Projectile("Repulser", 0f, 1.5f, typeof(FixedExpander)),
            Projectile("Mirv", 0.5f, 5f, typeof(SpawnMirvPayload), typeof(DestroyByContactWithPlayer)),
            Projectile("Shard", 0.5f, 5f, typeof(SpawnShardPayload), typeof(ReflectByContact), typeof(DestroyByContactWithPlayer)),
            Projectile("Ripper", 0.5f, 3f, typeof(FixedRotator), typeof(DestroyByContactWithPlayer)),
        };
        player.weaponProjectiles[0].GetComponent<FixedExpander>().expansionSpeed = 2f;
        player.weaponProjectiles[1].GetComponent<SpawnMirvPayload>().delay = 1f;
        player.weaponProjectiles[1].GetComponent<DestroyByContactWithPlayer>().damage = 20;
        player.weaponProjectiles[2].GetComponent<DestroyByContactWithPlayer>().damage = 15;
        // A Ripper hit takes 25 of a full ship's 100 health; the weapon tests expect 75 after one
        // hit.
        player.weaponProjectiles[3].GetComponent<DestroyByContactWithPlayer>().damage = 25;
        player.weaponProjectiles[3].GetComponent<FixedRotator>().rotationSpeed = 720f;
        return ship;
    }

    private static void Menu()
    {
        GameObject go = new GameObject("NetworkManager");
        CustomNetworkManager manager = go.AddComponent<CustomNetworkManager>();
        // The scene the manager returns to when networking stops, which is why Stop lands in Menu.
        manager.offlineScene = "Menu";
        // ships must already be built here; Register builds them before it registers Menu.
        manager.playerPrefabs = ships;
        go.AddComponent<CustomNetworkManagerHUD>().manager = manager;
    }

    private static void Arena(bool chaosZone)
    {
        // At z -10 the camera sits in front of the z = 0 play plane. The ship tests expect
        // CameraController to keep this offset from the ship it follows.
        Make("Main Camera", 0f, 0f, "MainCamera", false, typeof(CameraController)).transform.position = new Vector3(0f, 0f, -10f);
        GameController controller = Make("GameController", 0f, 0f, "GameController", false, typeof(GameController), typeof(GameState), typeof(NetworkIdentity))
            .GetComponent<GameController>();
        // The values are per second or in seconds. A spectator scrolls 5 in 0.5 seconds, a dead
        // ship returns after 3, and a taken pickup returns after 10, matching the waits in the
        // tests.
        controller.cameraScrollSpeed = 10f;
        controller.respawnDelay = 3f;
        controller.pickupRespawnDelay = 10f;
        controller.explosion = explosion;
        controller.playerExplosion = playerExplosion;
        controller.ball = ball;
        controller.mirvPickup = mirvPickup;
        controller.repulserPickup = repulserPickup;
        controller.shardPickup = shardPickup;
        controller.ripperPickup = ripperPickup;

        UIManager ui = new GameObject("UIManager").AddComponent<UIManager>();
        // These object names are the ones the tests click and read, and each button calls the
        // matching UIManager handler.
        ui.readyButton = UiButton("ReadyButton", ui.OnReadyButtonClicked);
        ui.joinBlueButton = UiButton("JoinBlueButton", ui.OnJoinBlueButtonClicked);
        ui.joinRedButton = UiButton("JoinRedButton", ui.OnJoinRedButtonClicked);
        ui.readyButtonText = UiText("ReadyButtonText", "Ready");
        ui.gameStateText = UiText("GameStateText", "");
        ui.scoreText = UiText("ScoreText", "");
        ui.victoryText = UiText("VictoryText", "");

        // The arena spans x -20 to 20 and y -12 to 12; the spectator tests expect scrolling to
        // stop at (-20, -12).
        Make("LeftBoundary", -20f, 0f);
        Make("RightBoundary", 20f, 0f);
        Make("TopBoundary", 0f, 12f);
        Make("BottomBoundary", 0f, -12f);
        // Each team gets two spawn points, at y 4 and -4. They are tagged with the same string a
        // ship's teamColorServer holds, so a ship's spawns are the objects tagged with its team.
        foreach (float y in new[] { 4f, -4f })
        {
            Make("BlueSpawn", -15f, y, "Blue", false, typeof(NetworkStartPosition));
            Make("RedSpawn", 15f, y, "Red", false, typeof(NetworkStartPosition));
        }
        // Each goal sits behind its own team's spawns, GoalBlue at x -19 and the blue spawns at
        // -15. The lobby tests expect a ball in GoalBlue to score for Red.
        Make("GoalBlue", -19f, 0f, "GoalBlue", false, typeof(Collider2D)).GetComponent<Collider2D>().isTrigger = true;
        Make("GoalRed", 19f, 0f, "GoalRed", false, typeof(Collider2D)).GetComponent<Collider2D>().isTrigger = true;
        // The loose ball and the pickups here are scene objects, not the prefabs that Register
        // made.
        Ball(false);
        Pickup("MirvPickup", 0f, 6f, false);
        Pickup("RepulserPickup", 0f, -6f, false);
        Pickup("ShardPickup", -6f, 0f, false);
        Pickup("RipperPickup", 6f, 0f, false);
        Make("Obstacle", 0f, 9f, "Obstacle", false, typeof(Collider2D));
        if (chaosZone)
        {
            // Only ChaosZone gets the asteroid. impactRadius, impactForce and damage set how far
            // its blast reaches, how hard it pushes and how much it hurts.
            DestroyByContact asteroid = Make("Asteroid", 8f, 8f, "Untagged", false, typeof(NetworkIdentity), typeof(Rigidbody2D), typeof(Collider2D),
                typeof(DestroyByContact)).GetComponent<DestroyByContact>();
            asteroid.impactRadius = 3f;
            asteroid.impactForce = 5f;
            asteroid.damage = 25;
        }
    }

    private static Button UiButton(string name, Action onClick)
    {
        Button button = new GameObject(name).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    private static Text UiText(string name, string text)
    {
        Text label = new GameObject(name).AddComponent<Text>();
        label.text = text;
        return label;
    }
}
