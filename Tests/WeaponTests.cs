/*
 * Fires each weapon from the host's ship at Bob's and checks ammo, damage, lifetimes, the MIRV
 * split, the Shard's reaction to obstacles, the ChaosZone asteroid's blast, and a ship's death and
 * respawn. Arena hosts a scene, has Bob join and gives the host's ship the named pickups. Contacts
 * are forced by typed commands, and Named finds spawned copies by their Clone names.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponTests : GameTest
{
    private static GameObject[] Named(string name) => Engine.Objects.Where(g => g.name == name).ToArray();

    /// <summary>Hosts the arena with Bob joined; this machine's ship picks up the given weapons.</summary>
    private static (PlayerController mine, PlayerController bob) Arena(string scene, params string[] pickups)
    {
        Type($"click Host {scene}", "join Bob 0", "wait 0.1");
        PlayerController mine = Players().Single(p => p.isLocalPlayer);
        foreach (string pickup in pickups) Type($"contact #{mine.netId} {pickup}");
        return (mine, Players().Single(p => !p.isLocalPlayer));
    }

    [Fact]
    public void FiringSpendsAmmoAndProjectilesIgnoreTheirShooterForAWhile()
    {
        (PlayerController mine, PlayerController bob) = Arena("FractureBall", "RipperPickup", "RepulserPickup");
        // With one Ripper in stock, the second Alpha4 press finds no ammo and fires nothing.
        Type("key Alpha4", "key Alpha4", "key Alpha1");
        Assert.Equal((0, 0), (mine.ripperAmmo, mine.repulserAmmo));
        Assert.Single(Named("Ripper(Clone)"));
        Assert.Equal(720f, Named("Ripper(Clone)")[0].GetComponent<Rigidbody2D>().angularVelocity);
        // Right after firing, both projectiles ignore their shooter.
        Assert.Equal("no contact\nno contact\n", Type($"contact #{mine.netId} Ripper(Clone)", $"contact #{mine.netId} Repulser(Clone)"));
        Type("wait 0.5");
        // After 0.5 seconds the Repulser, whose ignore time is 0, still ignores its shooter for
        // good. The Ripper hits Bob for 25, taking him from 100 to 75, and is destroyed by the
        // hit.
        Assert.Equal("no contact\n", Type($"contact #{mine.netId} Repulser(Clone)", $"contact #{bob.netId} Ripper(Clone)"));
        Assert.Equal((100, 75), (mine.health, bob.health));
        Assert.Empty(Named("Ripper(Clone)"));
        Assert.Equal(2f, Named("Repulser(Clone)")[0].transform.localScale.y, 1);
        Type("wait 1");
        // By now the Repulser's 1.5-second lifetime is over.
        Assert.Empty(Named("Repulser(Clone)"));
    }

    [Fact]
    public void MirvSplitsAroundItsVelocityAndShardSpawnsPayloadsAndTurnsOnObstacles()
    {
        Arena("FractureBall", "MirvPickup", "ShardPickup");
        Type("key Alpha2", "wait 1");
        Assert.Empty(Named("Mirv(Clone)"));
        Vector2[] velocities = Named("MirvPayload(Clone)").Select(p => p.GetComponent<Rigidbody2D>().velocity).ToArray();
        // The five payloads spread over 60 degrees, at -30, -15, 0, 15 and 30 degrees from the
        // MIRV's velocity of 10 along up. Turning (0, 10) by an angle a gives x = -10 sin a, so x
        // comes out at ±5, ±2.588 and 0, and the speed stays 10.
        Assert.Equal(new[] { -5f, -2.588f, 0f, 2.588f, 5f }, velocities.Select(v => (float)System.Math.Round(v.x, 3)).OrderBy(x => x));
        Assert.All(velocities, v => Assert.Equal(10f, v.magnitude, 3));

        Type("key Alpha3");
        GameObject shard = Named("Shard(Clone)")[0];
        shard.GetComponent<Rigidbody2D>().velocity = new Vector2(3f, 0f);
        Type("contact Shard(Clone) Obstacle");
        Assert.Single(Named("ShardPayload(Clone)"));
        // After striking the obstacle, the Shard has spawned one payload and faces +x, the
        // direction of the velocity it was given.
        Assert.Equal(new Vector3(1f, 0f, 0f), shard.transform.up);
    }

    [Fact]
    public void AsteroidExplodesAndHurtsShipsByDistanceAndPushesThisMachinesShip()
    {
        (PlayerController mine, PlayerController bob) = Arena("ChaosZone");
        mine.transform.position = new Vector3(8f, 7.5f, 0f);
        // Both ships lie inside the 3 radius of the asteroid at (8, 8): this machine's ship is 0.5
        // away and Bob's 1.6 away, and the nearer ship loses more health.
        bob.transform.position = new Vector3(8f, 9.6f, 0f);
        Type("contact Asteroid Obstacle");
        Assert.Null(GameObject.Find("Asteroid"));
        Assert.Single(Named("Explosion(Clone)"));
        Assert.Equal((69, 82), (mine.health, bob.health));
        // Only this machine's ship is pushed, straight away from the asteroid, because
        // RpcKnockBackPlayer acts only on the owner's client.
        Assert.Equal(new Vector3(0f, -5f, 0f), (Vector3)mine.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(Vector2.zero, bob.GetComponent<Rigidbody2D>().velocity);
        Type("wait 1");
        Assert.Empty(Named("Explosion(Clone)"));
    }

    [Fact]
    public void DeadShipDropsTheBallAndRespawnsWholeAtItsTeam()
    {
        (PlayerController mine, PlayerController bob) = Arena("FractureBall", "RipperPickup");
        // Bob switches to Red, takes the ball and moves, then the host fires its Ripper.
        Type("as 1 team Red", $"contact #{bob.netId} Ball", "as 1 key LeftArrow 0.2", "as 1 key UpArrow 0.2", "key Alpha4");
        // With 20 health left, the Ripper's 25 damage kills Bob.
        bob.health = 20;
        Vector3 at = bob.transform.position;
        Type($"contact #{bob.netId} Ripper(Clone)");
        Assert.False(bob.gameObject.activeSelf);
        Assert.Single(Named("PlayerExplosion(Clone)"));
        Assert.Equal(at, GameObject.FindWithTag("Ball").transform.position);
        // After respawnDelay of 3 seconds, Bob is back at a Red spawn with full health, no motion
        // and no rotation.
        Type("wait 3");
        Assert.True(bob.gameObject.activeSelf);
        Assert.Equal((100, Vector2.zero, 0f), (bob.health, bob.GetComponent<Rigidbody2D>().velocity, bob.GetComponent<Rigidbody2D>().rotation));
        Assert.Contains(GameObject.FindGameObjectsWithTag("Red"), spawn => spawn.transform.position == bob.transform.position);
    }
}
