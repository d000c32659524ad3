// Stand-in for Unity's Application and SceneManager (engine not available here): scene requests are carried out
// by the host loop at the end of the frame; Quit ends the host's run.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, XboxOne = 27 }

    public static class Application
    {
        internal static readonly List<string> sceneIndices = new List<string>();
        internal static string pendingScene;

        public static string loadedLevelName { get; internal set; } = "";
        /// <summary>
        /// The index here is the order in which scene names were first asked for, not the Build
        /// Settings order Unity uses.
        /// </summary>
        public static int loadedLevel { get { return IndexOf(loadedLevelName); } }
        public static bool isLoadingLevel { get { return pendingScene != null; } }
        public static string productName { get; set; } = "Game";
        public static string unityVersion { get { return "5.6.0f3"; } }
        /// <summary>
        /// The current working directory, unlike Unity, which gives a per-user data folder for the
        /// product.
        /// </summary>
        public static string persistentDataPath { get { return System.IO.Directory.GetCurrentDirectory(); } }
        /// <summary>
        /// Always LinuxPlayer here, whatever machine the host runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;

        [System.Obsolete] public static void LoadLevel(string name) { pendingScene = name; }
        public static void Quit() { EngineHost.QuitRequested = true; }

        internal static int IndexOf(string scene)
        {
            if (!sceneIndices.Contains(scene)) sceneIndices.Add(scene);
            return sceneIndices.IndexOf(scene);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get { return Application.IndexOf(name); } }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Application.pendingScene = sceneName; }
        public static Scene GetActiveScene() { return new Scene { name = Application.loadedLevelName }; }
    }
}
