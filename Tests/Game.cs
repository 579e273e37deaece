/*
 * Shared test scaffolding: each test restarts the program, types commands into it, and reads back
 * both what they print and which objects exist. Tests run one at a time because they all share the
 * program's static state, such as Program and CustomNetworkManager.instance. A small
 * priority-queue test and a menu test sit alongside.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program afresh from the Example's scenes and types commands into it.</summary>
public abstract class GameTest
{
    protected GameTest() => Program.Start();

    /// <summary>
    /// Runs each line in order and joins their outputs, so a test can compare exact replies such as
    /// no contact.
    /// </summary>
    protected static string Type(params string[] lines) => string.Concat(lines.Select(Program.Run));

    protected static PlayerController[] Players() =>
        Engine.Objects.Select(g => g.GetComponent<PlayerController>()).Where(p => p != null).ToArray();

    protected static string Text(string name) => GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;

    protected static bool Shown(string name) => GameObject.Find(name) != null;

    /// <summary>Hosts FractureBall; this machine and one joining machine a team pick each, all ready.</summary>
    protected static void Lobby(params string[] teams)
    {
        Type("click Host FractureBall");
        // Joined machines are numbered from 1 in join order, and that is the number an as command
        // uses to address them. Each of them takes ship 0.
        for (int i = 1; i < teams.Length; i++) Type($"join Player{i} 0");
        // The host always takes Blue, so teams[0] is never read; it only keeps the indices in line
        // with the joined machines.
        Type("wait 0.1", "click JoinBlueButton", "click ReadyButton");
        for (int i = 1; i < teams.Length; i++) Type($"as {i} team {teams[i]}", $"as {i} ready");
    }
}

public class PriorityQueueTests
{
    [Fact]
    public void LowestPriorityComesFirstAndPeekLeavesIt()
    {
        var queue = new PriorityQueue();
        // Each value is ten times its priority, so dequeuing 10, 20, 30 shows that the lowest
        // priority comes out first.
        queue.Enqueue(30f, 3f);
        queue.Enqueue(10f, 1f);
        queue.Enqueue(20f, 2f);
        Assert.Equal(10f, queue.Peek());
        Assert.Equal(3, queue.Count);
        Assert.Equal(new[] { 10f, 20f, 30f }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
        Assert.True(queue.IsEmpty);
        Assert.Throws<System.InvalidOperationException>(() => queue.Peek());
        Assert.Throws<System.InvalidOperationException>(() => queue.Dequeue());
    }
}

public class MenuTests : GameTest
{
    [Fact]
    public void SecondShipThenHostSpawnsItInFractureBall()
    {
        Type("click Ship 2", "click Host FractureBall", "wait 1");
        Assert.Equal("FractureBall", SceneManager.GetActiveScene().name);
        Assert.Equal("Ship2(Clone)", Assert.Single(Players()).gameObject.name);
        Assert.Contains("[Stop]", GUI.drawn);

        // Once hosting, the menu no longer offers Host, so the click reports nothing to click and
        // the scene stays the same.
        Assert.Equal("nothing to click: Host ChaosZone\n", Type("click Host ChaosZone"));
        Assert.Equal("FractureBall", SceneManager.GetActiveScene().name);
    }
}
