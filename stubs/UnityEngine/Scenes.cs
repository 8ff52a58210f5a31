// Stand-in for the Unity engine (not Unity): scenes that the host registers by build index and name.
// LoadScene swaps them at the end of the frame: the old scene's objects go, all but DontDestroyOnLoad ones.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;

        public int buildIndex { get; internal set; }
        public string name { get; internal set; }

        public GameObject[] GetRootGameObjects() => Engine.Roots(handle).ToArray();
    }

    public static class SceneManager
    {
        static readonly SortedDictionary<int, (string name, Action build)> scenes = new SortedDictionary<int, (string, Action)>();
        static Scene active = new Scene { buildIndex = -1, name = "" };
        static int handles;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // The host's part: what the scene file holds, built when the scene loads.
        public static void AddScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);

        public static void LoadScene(string sceneName) =>
            Engine.RequestScene(scenes.First(s => s.Value.name == sceneName).Key);

        internal static Scene Activate(int index) =>
            active = new Scene { handle = ++handles, buildIndex = index, name = scenes[index].name };

        internal static void Build(int index) => scenes[index].build();

        internal static void RaiseLoaded(Scene scene) => Engine.Call(() => sceneLoaded?.Invoke(scene, LoadSceneMode.Single));

        internal static void Reset()
        {
            active = new Scene { handle = ++handles, buildIndex = -1, name = "" };
            sceneLoaded = null;
        }
    }
}
