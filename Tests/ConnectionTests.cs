/*
 * Checks how the program gets connected: a bad scene on the command line, joining with no server,
 * server, host and room starts, the ship each machine gets, a version mismatch, and a machine
 * leaving while it holds the ball. Each test drives the menu with typed commands, then inspects
 * the network manager, the active scene and the spawned ships.
 */
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

public class ConnectionTests : GameTest
{
    private static CustomNetworkManager Manager => CustomNetworkManager.instance;

    [Fact]
    public void NormalBuildRefusesAnUnknownSceneOnTheCommandLine()
    {
        // Runs the built program as its own process. Closing standard input keeps it from waiting
        // for input, and reading all output before WaitForExit keeps a full output pipe from
        // stalling the child.
        var start = new ProcessStartInfo("dotnet", $"\"{typeof(Program).Assembly.Location}\" -scene Nowhere") { RedirectStandardOutput = true, RedirectStandardInput = true };
        using Process process = Process.Start(start);
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Contains("Invalid scene specified: Nowhere", output);
        Assert.Equal(1, process.ExitCode);
    }

    [Fact]
    public void JoinWithNoServerEndsInTheMenu()
    {
        Type("type 1 elsewhere", "click Join");
        Assert.False(NetworkClient.active);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.Contains("[Join]", GUI.drawn);
    }

    [Fact]
    public void ClientOfThisProcessesServerGetsItsShip()
    {
        Type("click Server ChaosZone");
        Manager.StartClient();
        Type("wait 0.1");
        Assert.True(Assert.Single(Players()).isLocalPlayer);
    }

    [Fact]
    public void CreateRoomHostsTheArenaWithThisMachinesShip()
    {
        Type("click Room menu", "click Create room ChaosZone", "wait 0.1");
        Assert.Equal("ChaosZone", SceneManager.GetActiveScene().name);
        Assert.True(Assert.Single(Players()).isLocalPlayer);
    }

    [Fact]
    public void JoiningMachinesGetTheShipTheyChoseOrShipOne()
    {
        // The expected names show that ship numbers count from zero. Bob's 2 gives Ship3. Eve's 3
        // lies past the three ships, so she falls back to Ship1, the same ship the host gets when
        // it picks none.
        Type("click Host FractureBall", "join Bob 2", "join Eve 3", "wait 0.1");
        Assert.Equal(new[] { "Ship1(Clone)", "Ship3(Clone)", "Ship1(Clone)" }, Players().Select(p => p.gameObject.name));
    }

    [Fact]
    public void ClientOfAnotherVersionIsRejectedWithoutAShip()
    {
        Type("click Server FractureBall");
        Manager.StartClient();
        // Sends a version check that claims an older version. The server is expected to refuse it,
        // name the version it requires, and drop the client before any ship spawns.
        Manager.client.connection.Send(1000, new VersionCheckMessage { version = "0.2.3" });
        Type("wait 0.1");
        Assert.Equal("Version mismatch. Server requires v0.2.4", Manager.ErrorMessage);
        Assert.False(NetworkClient.active);
        Assert.Empty(Players());
    }

    [Fact]
    public void LeavingWithTheBallPutsItBackAndStopReturnsToTheMenu()
    {
        Type("click Host FractureBall", "join Bob 1", "wait 0.1");
        PlayerController bob = Players().Single(p => !p.isLocalPlayer);
        Type($"contact #{bob.netId} Ball");
        Assert.True(bob.hasBallServer);
        Vector3 at = bob.transform.position;
        Type("as 1 leave");
        Assert.Single(Players());
        // The ball is expected to reappear exactly where Bob's ship was when his machine left.
        Assert.Equal(at, GameObject.FindWithTag("Ball").transform.position);
        Type("click Stop");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.Empty(NetworkServer.connections);
    }
}
