/*
 * Covers a machine that joins while a match is under way: it becomes an inactive spectator, cycles
 * through its team's ships with Space, stops following with Escape, scrolls inside the arena with
 * the arrow keys, and gets its ship back only after the match.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SpectatorTests : GameTest
{
    private static string Spectating => CustomNetworkManager.instance.spectatingText;

    /// <summary>Ann (this machine) and Player2 play Blue, Player1 Red; Eve joins Blue late.</summary>
    private static PlayerController LateJoiner()
    {
        Type("type 0 Ann");
        Lobby("Blue", "Red", "Blue");
        // Eve joins after the countdown as the third joined machine, so as 3 drives her.
        Type("wait 3.1", "join Eve 0", "as 3 team Blue", "as 3 ready");
        return Players().Single(p => p.playerNameString == "Eve");
    }

    [Fact]
    public void LateJoinerSpectatesAndFollowsItsTeamInTurn()
    {
        PlayerController eve = LateJoiner();
        Assert.False(eve.gameObject.activeSelf);
        Assert.Equal("Match in progress", Text("GameStateText"));
        Assert.False(Shown("ReadyButton") || Shown("JoinBlueButton") || Shown("JoinRedButton"));
        Assert.Contains("[Spectating]", GUI.drawn);

        // Each Space press moves to the next Blue ship and wraps around: Ann, Player2, then Ann
        // again.
        Assert.Equal(new[] { "[Spectating Ann]", "[Spectating Player2]", "[Spectating Ann]" },
            Enumerable.Range(0, 3).Select(_ => Type("as 3 key Space") + Spectating));
        PlayerController ann = Players().Single(p => p.playerNameString == "Ann");
        ann.transform.position = new Vector3(3f, 2f, 0f);
        // After one frame, the spectator sits on the ship it follows.
        Type("wait 0.02");
        Assert.Equal(ann.transform.position, eve.transform.position);
        Type("as 3 key Escape");
        Assert.Equal("[Spectating]", Spectating);
    }

    [Fact]
    public void LateJoinerSpectatesAfterAnotherMachineHasLeft()
    {
        Lobby("Blue", "Red", "Blue");
        Type("wait 3.1", "as 2 leave", "join Eve 0", "as 3 team Blue", "as 3 ready");
        Assert.False(Players().Single(p => p.playerNameString == "Eve").gameObject.activeSelf);
        Assert.Equal("[Spectating]", Spectating);
    }

    [Fact]
    public void ArrowKeysScrollTheSpectatorWithinTheBoundaries()
    {
        PlayerController eve = LateJoiner();
        float y = eve.transform.position.y;
        Type("as 3 key UpArrow 0.5");
        // The spectator scrolls at 10 a second, the GameController's cameraScrollSpeed, so 0.5
        // seconds moves it 5.
        Assert.Equal(y + 5f, eve.transform.position.y, 3);
        Type("as 3 key LeftArrow 10", "as 3 key DownArrow 10");
        // Long scrolling stops at the arena's left and bottom boundaries.
        Assert.Equal(new Vector3(-20f, -12f, 0f), eve.transform.position);
    }

    [Fact]
    public void ReturnBringsTheShipBackOnlyAfterTheMatch()
    {
        PlayerController eve = LateJoiner();
        Type("as 3 key Return");
        Assert.Equal("[Spectating]", Spectating);
        // After 601 more seconds the match has ended, so Return now clears spectating. The ship is
        // back at a Blue spawn once the result has shown for about 3 seconds.
        Type("wait 601", "as 3 key Return");
        Assert.Equal("", Spectating);
        Type("wait 3.1");
        Assert.True(eve.gameObject.activeSelf);
        Assert.Contains(GameObject.FindGameObjectsWithTag("Blue"), spawn => spawn.transform.position == eve.transform.position);
    }
}
