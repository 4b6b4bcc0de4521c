// Stand-in for the Unity engine: SceneManagement. There are no scene files here: the active scene is only
// a name and a path, which LoadScene sets (the objects stay as they are; the host builds what a scene
// would hold). As in Unity, LoadScene also takes a scene's path ("Some/Folder/Level.unity"), which becomes
// the active scene's path (the editor tool ExportLevel writes beside it).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public string path { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene _active = Make("Main");

        private static Scene Make(string name)
        {
            return new Scene { name = name, path = "Assets/Scenes/" + name + ".unity" };
        }

        public static Scene GetActiveScene()
        {
            return _active;
        }

        /// <summary>Records the scene (a name, or a path ending in ".unity") as the active one; nothing is loaded.</summary>
        public static void LoadScene(string sceneName)
        {
            _active = sceneName.EndsWith(".unity")
                ? new Scene { name = System.IO.Path.GetFileNameWithoutExtension(sceneName), path = sceneName }
                : Make(sceneName);
        }

        internal static void Reset()
        {
            _active = Make("Main");
        }
    }
}
