/*
 * Walks the lobby and match cycle through the UI: picking a team and readying, the ready count,
 * the start once every player is ready and the teams are close in size, the countdown and match
 * clock, goals and victory, and the draw at time-out, then the return to the lobby.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LobbyTests : GameTest
{
    [Fact]
    public void TeamAndReadyButtonsDriveTheLobbyAndTheBoard()
    {
        Type("click Host FractureBall", "join Bob 0", "wait 0.1");
        Assert.Equal("Lobby: Select Team.", Text("GameStateText"));
        Assert.False(Shown("ReadyButton"));
        Type("click JoinBlueButton");
        Assert.Equal("Lobby: Press Ready.", Text("GameStateText"));
        Type("click ReadyButton");
        // The board counts ready players against all connected players, and the team counts
        // include only ready players, so here one of two is ready and Blue has one.
        Assert.Equal(("Unready", "Lobby: Waiting for other players...", "Players Ready: 1/2 | Blue: 1 | Red: 0"),
            (Text("ReadyButtonText"), Text("GameStateText"), Text("ScoreText")));
        Assert.False(Shown("JoinBlueButton") || Shown("JoinRedButton"));
        Type("click ReadyButton");
        // Unreadying drops the Blue count back to 0 and brings the team buttons back.
        Assert.Equal("Players Ready: 0/2 | Blue: 0 | Red: 0", Text("ScoreText"));
        Assert.True(Shown("JoinBlueButton") && Shown("JoinRedButton"));
    }

    [Fact]
    public void LobbyButtonWithoutALocalPlayerDoesNothing()
    {
        // A bare server has no local player, so clicking a team button changes nothing.
        Type("click Server FractureBall", "wait 0.1", "click JoinRedButton");
        Assert.False(Shown("ReadyButton"));
        Assert.Equal("Lobby: Select Team.", Text("GameStateText"));
    }

    [Fact]
    public void MatchStartsWhenAllAreReadyCountsDownAndMovesPlayersToTheirTeam()
    {
        Lobby("Blue", "Red");
        Assert.Equal(("Match starting soon...", "Score Blue: 0 | Score Red: 0", "3"), (Text("GameStateText"), Text("ScoreText"), Text("VictoryText")));
        Assert.False(Shown("JoinBlueButton") || Shown("ReadyButton"));
        // Waiting 3.1 seconds clears the 3-second countdown. The clock then runs down from 10:00,
        // and one second later it reads 9:59.
        Type("wait 3.1");
        Assert.Equal(("Match in progress", "10:00"), (Text("GameStateText"), Text("VictoryText")));
        Type("wait 1");
        Assert.Equal("9:59", Text("VictoryText"));
        foreach (PlayerController player in Players())
            Assert.Contains(GameObject.FindGameObjectsWithTag(player.teamColorServer), spawn => spawn.transform.position == player.transform.position);
    }

    [Fact]
    public void AReadyPlayerWhoLeavesIsNoLongerCounted()
    {
        Type("click Host FractureBall", "join Bob 0", "join Cy 0", "wait 0.1", "click JoinBlueButton", "click ReadyButton");
        // Bob readies and then leaves. With him gone, the host on Blue and Cy on Red are the only
        // players and both are ready, so the match starts.
        Type("as 1 team Red", "as 1 ready", "as 1 leave", "as 2 team Red", "as 2 ready");
        Assert.Equal("Match starting soon...", Text("GameStateText"));
    }

    [Fact]
    public void ThreeAgainstOneIsTooImbalancedButTwoAgainstOneStarts()
    {
        Lobby("Blue", "Blue", "Blue", "Red");
        Assert.Equal("Lobby: Team too imbalanced!", Text("GameStateText"));
        Program.Start();
        Lobby("Blue", "Blue", "Red");
        Assert.Equal("Match starting soon...", Text("GameStateText"));
    }

    [Fact]
    public void GoalsScoreForTheOtherTeamAndTheFifthWins()
    {
        Type("click Host FractureBall", "wait 0.1", "contact Ball GoalBlue");
        Assert.Null(GameObject.FindWithTag("Ball"));
        Assert.Equal("", Text("ScoreText"));
        Program.Start();
        Lobby("Blue", "Red");
        Type("wait 3.1");
        for (int goal = 1; goal <= 4; goal++)
        {
            // Each pass scores once. The ball vanishes on the first contact with GoalBlue, so a
            // second contact within 2.9 seconds gets no contact, and the ball is back by 3.1.
            Assert.Equal("no contact\n", Type("contact Ball GoalBlue", "wait 2.9", "contact Ball GoalBlue", "wait 0.2"));
        }
        Assert.Equal("Score Blue: 0 | Score Red: 4", Text("ScoreText"));
        Type("contact Ball GoalBlue");
        Assert.Equal("Red team wins!", Text("VictoryText"));
        // After the win the game waits about 3 seconds, then reopens the lobby with every player
        // unready.
        Type("wait 3.1");
        Assert.Equal(("Lobby: Select Team.", "Players Ready: 0/2 | Blue: 0 | Red: 0"), (Text("GameStateText"), Text("ScoreText")));
        Assert.True(Shown("JoinBlueButton") && Shown("JoinRedButton"));
    }

    [Fact]
    public void TimeOutAtEqualScoresIsADraw()
    {
        Lobby("Blue", "Red");
        // 603.1 seconds covers the 3-second countdown plus the 10-minute clock.
        Type("wait 603.1");
        Assert.Equal("Draw!", Text("VictoryText"));
        Type("wait 3.1");
        Assert.Equal("Lobby: Select Team.", Text("GameStateText"));
    }
}
