// Stand-in for Unity's scene management: the build settings are the scenes that the host
// registers, each with what builds it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static readonly List<(string path, Action build)> scenes = new List<(string, Action)>();
        private static Scene active;

        public static int sceneCountInBuildSettings => scenes.Count;
        public static Scene GetActiveScene() => active;

        /// <summary>The host registers the build's scenes in order.</summary>
        public static void AddToBuild(string path, Action build) => scenes.Add((path, build));

        internal static void Reset()
        {
            scenes.Clear();
            active = default;
        }

        internal static string PathAt(int index) => scenes[index].path;

        /// <summary>Destroys what is not kept, then builds the scene.</summary>
        public static void LoadScene(string sceneName)
        {
            var scene = scenes.Find(s => Path.GetFileNameWithoutExtension(s.path).Equals(sceneName, StringComparison.OrdinalIgnoreCase));
            if (scene.build == null)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject g in GameObject.live.ToArray())
                if (!g.kept) g.DestroyNow();
            active = new Scene { name = Path.GetFileNameWithoutExtension(scene.path) };
            scene.build();
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => SceneManager.PathAt(buildIndex);
    }
}
