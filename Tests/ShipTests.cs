/*
 * Flies the host's ship by keys: thrust along its facing, turning, and the camera following, then
 * taking and throwing the ball, and collecting each weapon pickup before it respawns.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShipTests : GameTest
{
    private static PlayerController Host()
    {
        Type("click Host FractureBall", "wait 0.1");
        return Assert.Single(Players());
    }

    [Fact]
    public void UpThrustsAlongTheFacingSidesTurnAndTheCameraFollows()
    {
        PlayerController ship = Host();
        Vector3 start = ship.transform.position;
        Type("key UpArrow 0.5");
        Assert.Equal(start.x, ship.transform.position.x, 3);
        Assert.True(ship.transform.position.y > start.y);
        // At turnSpeed 180 degrees a second, 0.5 seconds of LeftArrow turns the ship 90 degrees
        // anticlockwise, so its up points along -x.
        Type("key LeftArrow 0.5");
        Assert.Equal(new Vector3(-1f, 0f, 0f), ship.transform.up);
        // 0.25 seconds of RightArrow turns it back 45 degrees, leaving it facing up and left, so
        // thrust gives a negative x velocity.
        Type("key RightArrow 0.25", "key UpArrow 1");
        Assert.True(ship.GetComponent<Rigidbody2D>().velocity.x < 0f);
        // With the ship stopped, one short wait lets the camera settle on the ship's own position,
        // 10 back along z.
        ship.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Type("wait 0.02");
        Assert.Equal(ship.transform.position + new Vector3(0f, 0f, -10f), Object.FindObjectOfType<CameraController>().transform.position);
    }

    [Fact]
    public void ShipTakesTheBallAndSpaceThrowsItAhead()
    {
        PlayerController ship = Host();
        Type($"contact #{ship.netId} Ball");
        Assert.Null(GameObject.FindWithTag("Ball"));
        Assert.True(ship.hasBall);
        Assert.NotNull(GameObject.Find("CosmeticBall(Clone)"));
        Type("key LeftArrow 0.25", "key Space");
        GameObject ball = GameObject.FindWithTag("Ball");
        // The throw velocity is the facing times throwSpeed 8. Of the 1.16 distance,
        // releaseDistance accounts for 1 and the rest is the ball's travel since release.
        Assert.Equal(ship.transform.up * 8f, (Vector3)ball.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(1.16f, Vector3.Distance(ship.transform.position, ball.transform.position), 3);
        Assert.False(ship.hasBall);
        Assert.Null(GameObject.Find("CosmeticBall(Clone)"));
    }

    [Fact]
    public void ShipPicksUpEachWeaponWhichComesBackAtItsPlace()
    {
        PlayerController ship = Host();
        // A ball touching a pickup leaves it in place; only a ship collects it.
        Type("contact Ball MirvPickup");
        Assert.NotNull(GameObject.Find("MirvPickup"));
        string[] tags = { "RepulserPickup", "MirvPickup", "ShardPickup", "RipperPickup" };
        Vector3[] places = tags.Select(t => GameObject.Find(t).transform.position).ToArray();
        foreach (string tag in tags) Type($"contact #{ship.netId} {tag}");
        Assert.Equal((1, 1, 1, 1), (ship.repulserAmmo, ship.mirvAmmo, ship.shardAmmo, ship.ripperAmmo));
        Assert.Contains("Repulser: 1 MIRV: 1 Shard: 1 Ripper: 1", GUI.drawn);
        Assert.All(tags, tag => Assert.Null(GameObject.FindWithTag(tag)));
        // After pickupRespawnDelay of 10 seconds, each pickup comes back at the spot it was taken
        // from.
        Type("wait 10.1");
        Assert.Equal(places, tags.Select(tag => GameObject.FindWithTag(tag).transform.position));
    }
}
