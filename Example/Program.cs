// The host's part of Unity: starts the game as Unity would (the game's BeforeSceneLoad methods,
// then the first scene), runs the frames and takes the player's input as typed lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Drives the game from typed lines. Start clears engine state, hooks machine switching, registers
/// scenes, invokes every static BeforeSceneLoad method and then loads the build-index-0 scene and
/// runs one frame. Run takes each later line, dispatches on its first word to input, GUI or network
/// calls, and usually advances one frame before returning the printed text. Main stops on "quit",
/// end of input or a set Engine.quitCode, which becomes the exit code. All machines share one
/// CustomNetworkManager, so SwapMenus saves and restores each machine's name and ship whenever
/// Machine.switched fires.
/// </summary>
public static class Program
{
    /// <summary>What each other machine's menu has set in its manager: name and ship.</summary>
    private static readonly Dictionary<Machine, (string name, int ship)> menus = new Dictionary<Machine, (string, int)>();

    public static int Main()
    {
        Start();
        string line;
        // The quit code is tested before reading, so a command that quits ends the loop without
        // waiting for another line.
        while (Engine.quitCode == null && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.Write(Run(line));
        }
        return Engine.quitCode ?? 0;
    }

    public static void Start()
    {
        Engine.Reset();
        menus.Clear();
        Machine.switched += SwapMenus;
        Scenes.Register();
        foreach (MethodInfo method in typeof(GameController).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
        {
            if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.BeforeSceneLoad) method.Invoke(null, null);
        }
        // If an initialiser already set a quit code, no scene is loaded.
        if (Engine.quitCode != null) return;
        // The scene name is the file name without its extension, e.g. "Assets/Scenes/Menu.unity"
        // gives "Menu".
        SceneManager.LoadScene(System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(0)));
        Engine.Frame();
    }

    /// <summary>One world holds one manager: each machine's menu settings go in while it acts.</summary>
    private static void SwapMenus(Machine from, Machine to)
    {
        CustomNetworkManager manager = CustomNetworkManager.instance;
        if (manager == null) return;
        // Entries are keyed by the machine being left.
        menus[from] = (manager.playerName, manager.selectedShipIndex);
        // A machine seen for the first time has no entry, so it keeps the values the outgoing
        // machine left in the manager.
        if (menus.TryGetValue(to, out var menu)) (manager.playerName, manager.selectedShipIndex) = menu;
    }

    /// <summary>Runs one typed command and returns what it prints.</summary>
    public static string Run(string line)
    {
        // "type 3 hello world" gives words ["type", "3 hello world"], rest "3 hello world" and
        // args ["3", "hello", "world"].
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        CustomNetworkManager manager = CustomNetworkManager.instance;
        switch (words[0])
        {
            case "click":
                return Click(rest);
            case "type":
                // The text is rest after the index, trimmed: "3 hello world" yields "hello world".
                GUI.Type(int.Parse(args[0]), rest.Substring(args[0].Length).Trim());
                break;
            case "key":
                KeyCode key = Enum.Parse<KeyCode>(args[0]);
                // The key stays down for the given seconds, one frame by default, and is released
                // with no further frame.
                Input.Press(key);
                Frames(args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : Time.deltaTime);
                Input.Release(key);
                return "";
            case "wait":
                Frames(float.Parse(rest, CultureInfo.InvariantCulture));
                return "";
            case "contact":
                if (!Physics2D.Contact(Find(args[0]), Find(args[1]))) return "no contact\n";
                break;
            case "join":
                Machine machine = Machine.Add();
                Machine.Act(machine, () =>
                {
                    manager.playerName = args[0];
                    manager.selectedShipIndex = int.Parse(args[1]);
                    manager.StartClient();
                });
                // Returns after two frames rather than the single trailing frame the breaking
                // commands get.
                Frames(2 * Time.deltaTime);
                return "machine " + machine.id + "\n";
            case "as":
                string output = "";
                // "as 2 click Start" runs " click Start" as machine 2; Run trims the leading
                // space, and the closure carries its output back out of Act.
                Machine.Act(Machine.all[int.Parse(args[0])], () => output = Run(rest.Substring(args[0].Length)));
                return output;
            case "team":
                Mine()?.CmdChangeTeams(rest);
                break;
            case "ready":
            case "unready":
                Mine()?.CmdSetReady(words[0] == "ready");
                break;
            case "leave":
                manager.StopClient();
                break;
            case "screen":
                return Screen();
            default:
                return "unknown command: " + line + "\n";
        }
        // Every command that breaks out of the switch shares this one frame.
        Engine.Frame();
        return "";
    }

    /// <summary>The acting machine's ship, shown or hidden.</summary>
    private static PlayerController Mine() =>
        Engine.Objects.Select(g => g.GetComponent<PlayerController>()).FirstOrDefault(p => p != null && p.isLocalPlayer);

    private static void Frames(float seconds)
    {
        // Seconds become whole frames, at least one: 0.5 s at a deltaTime of 0.02 gives 25 frames;
        // a quit stops early.
        for (int i = Math.Max(1, (int)Math.Round(seconds / Time.deltaTime)); i > 0 && Engine.quitCode == null; i--) Engine.Frame();
    }

    /// <summary>An object by name or tag, or a spawned one by its network id (#ID).</summary>
    private static GameObject Find(string name)
    {
        // "#5" looks up the server-side object with network id 5.
        if (name.StartsWith("#")) return NetworkServer.FindLocalObject(new NetworkInstanceId(uint.Parse(name.Substring(1))));
        // A name match wins; the tag is tried only when no object has that name.
        return GameObject.Find(name) ?? GameObject.FindWithTag(name);
    }

    /// <summary>A HUD button drawn in the last pass, else a visible UI button by its name.</summary>
    private static string Click(string caption)
    {
        // GUI.drawn holds captions in brackets from the last GUI pass.
        if (GUI.drawn.Contains("[" + caption + "]"))
        {
            // The button acts in the next pass; one more frame shows what it led to.
            GUI.Click(caption);
            Engine.Frame();
        }
        else
        {
            Button button = Find(caption)?.GetComponent<Button>();
            if (button == null) return "nothing to click: " + caption + "\n";
            // A UI button's handlers run at once, so only the shared frame below follows.
            button.onClick.Invoke();
        }
        Engine.Frame();
        return "";
    }

    public static string Screen()
    {
        var screen = new StringBuilder("HUD: " + string.Join(" | ", GUI.drawn) + "\n");
        // Only activeSelf is checked, so a child of an inactive parent still appears.
        foreach (GameObject g in Engine.Objects.Where(g => g.activeSelf))
        {
            if (g.GetComponent<Text>() is Text text) screen.Append($"{g.name}: {text.text}\n");
            if (g.GetComponent<Button>() != null) screen.Append($"button {g.name}\n");
        }
        // Players are listed whether active or not; hidden ones are marked rather than skipped.
        foreach (PlayerController p in Engine.Objects.Select(g => g.GetComponent<PlayerController>()).Where(p => p != null))
        {
            screen.Append($"player #{p.netId} {p.gameObject.name} '{p.playerNameString}' team '{p.teamColor}' health {p.health} ammo {p.repulserAmmo}/{p.mirvAmmo}/{p.shardAmmo}/{p.ripperAmmo}"
                + $" ball {p.hasBall} at {p.transform.position}{(p.gameObject.activeSelf ? "" : " hidden")}{(p.isLocalPlayer ? " (this machine)" : "")}\n");
        }
        return screen.ToString();
    }
}
