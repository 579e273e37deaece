/*
 * Reads the process command line once, before the first scene loads, and keeps the -scene and
 * -port values in static fields for the two getters; a scene other than FractureBall or ChaosZone
 * logs an error and quits with exit code 1.
 */
using UnityEngine;

public class CommandLineHandler : MonoBehaviour
{
    private static string targetScene = null;
    /// <summary>
    /// Stays -1 when -port is absent or its value is not an integer.
    /// </summary>
    private static int targetPort = -1;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        string[] args = System.Environment.GetCommandLineArgs();

        for (int i = 0; i < args.Length; i++)
        {
            // The i + 1 check skips a flag given as the last argument; a repeated flag keeps its
            // last value, e.g. -port 7777 -port 8888 gives 8888.
            if (args[i] == "-scene" && i + 1 < args.Length)
            {
                targetScene = args[i + 1];
                Debug.Log($"Command-line argument: -scene {targetScene}");
            }
            else if (args[i] == "-port" && i + 1 < args.Length)
            {
                if (int.TryParse(args[i + 1], out int port))
                {
                    targetPort = port;
                    Debug.Log($"Command-line argument: -port {targetPort}");
                }
            }
        }

        if (!string.IsNullOrEmpty(targetScene) && targetScene != "FractureBall" && targetScene != "ChaosZone")
        {
            Debug.LogError($"Invalid scene specified: {targetScene}. Valid options are 'FractureBall' or 'ChaosZone'.");
            Application.Quit(1);
        }
    }

    public static string GetTargetScene()
    {
        return targetScene;
    }

    public static int GetTargetPort()
    {
        return targetPort;
    }
}
