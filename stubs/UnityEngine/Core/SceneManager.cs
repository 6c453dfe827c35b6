// Stand-in for UnityEngine.SceneManagement. Scenes are not shipped: loading one (at the start of the next
// frame, as in Unity) destroys the objects of the scenes it replaces, except those kept by
// DontDestroyOnLoad, and raises activeSceneChanged and sceneLoaded; whoever builds the scene's objects
// (the start, a test) listens to sceneLoaded. Scene 0 is the boot scene the program starts in; other
// names get the next build index the first time they are loaded.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        private readonly string m_Name;

        internal Scene(string name) { m_Name = name; }

        public string name { get { return m_Name; } }
        /// <summary>
        /// Any named scene gets a build index here: asking for buildIndex adds an unknown name to
        /// the build list, so a named scene never reports -1. Unity instead reports -1 for a scene
        /// that is not in the build settings.
        /// </summary>
        public int buildIndex { get { return m_Name == null ? -1 : SceneManager.BuildIndexOf(m_Name); } }
        public bool isLoaded { get { return m_Name != null && SceneManager.loaded.Contains(m_Name); } }
        public bool IsValid() { return m_Name != null; }

        /// <summary>
        /// This returns an empty array for a scene that is not loaded. Unity throws an
        /// ArgumentException for such a scene.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in EngineLoop.Roots())
            {
                if (go.m_Scene == m_Name) roots.Add(go);
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_Name == b.m_Name; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Name != b.m_Name; }
        public override bool Equals(object other) { return other is Scene s && s == this; }
        public override int GetHashCode() { return m_Name == null ? 0 : m_Name.GetHashCode(); }
    }

    public static class SceneManager
    {
        public const string BootSceneName = "Boot";

        private static readonly List<string> buildScenes = new List<string> { BootSceneName };
        private static readonly List<KeyValuePair<string, LoadSceneMode>> pending = new List<KeyValuePair<string, LoadSceneMode>>();
        internal static readonly List<string> loaded = new List<string> { BootSceneName };
        internal static string activeSceneName = BootSceneName;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return loaded.Count; } }

        internal static int BuildIndexOf(string name)
        {
            int index = buildScenes.IndexOf(name);
            if (index < 0)
            {
                buildScenes.Add(name);
                index = buildScenes.Count - 1;
            }
            return index;
        }

        public static Scene GetActiveScene() { return new Scene(activeSceneName); }

        public static Scene GetSceneByName(string name) { return loaded.Contains(name) ? new Scene(name) : default(Scene); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        /// <summary>
        /// An index outside the build list throws an ArgumentOutOfRangeException from the list
        /// lookup. Unity logs an error and loads nothing.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { LoadScene(buildScenes[sceneBuildIndex], LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(buildScenes[sceneBuildIndex], mode); }

        /// <summary>
        /// Any name is accepted and registered in the build list. Unity logs an error for a scene
        /// that is not in the build settings.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            BuildIndexOf(sceneName);
            pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(buildScenes[sceneBuildIndex], LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation(() => loaded.Contains(sceneName) && !pending.Exists(p => p.Key == sceneName));
        }

        internal static void ProcessPendingLoads()
        {
            while (pending.Count > 0)
            {
                KeyValuePair<string, LoadSceneMode> load = pending[0];
                pending.RemoveAt(0);
                Scene old = GetActiveScene();
                if (load.Value == LoadSceneMode.Single)
                {
                    EngineLoop.UnloadScene();
                    loaded.Clear();
                    activeSceneName = load.Key;
                    Time.levelLoadTime = Time.time;
                }
                // A scene that is already loaded is not added again, so loading it additively a
                // second time leaves sceneCount unchanged. Unity loads another instance of the
                // scene.
                if (!loaded.Contains(load.Key)) loaded.Add(load.Key);
                // A line is logged for every load, which Unity does not do.
                Debug.Log("Scene loaded: " + load.Key + (load.Value == LoadSceneMode.Additive ? " (additive)" : string.Empty));
                if (load.Value == LoadSceneMode.Single && activeSceneChanged != null) activeSceneChanged(old, GetActiveScene());
                if (sceneLoaded != null) sceneLoaded(new Scene(load.Key), load.Value);
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            loaded.Clear();
            loaded.Add(BootSceneName);
            activeSceneName = BootSceneName;
        }
    }
}
