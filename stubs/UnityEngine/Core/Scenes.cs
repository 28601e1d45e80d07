// Stand-in for the Unity engine: UnityEngine.SceneManagement (Scene, SceneManager over the build list of StandIn.Engine).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public int handle => data?.handle ?? 0;
        public string name => data?.name;
        public string path => data?.path;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.isLoaded;
        public bool IsValid() => data != null && data.isLoaded;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.ToArray();
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        // LoadScene takes effect at the start of the next frame; LoadSceneAsync a few frames later.
        public static void LoadScene(int sceneBuildIndex) => Queue(sceneBuildIndex, 0);
        public static void LoadScene(string sceneName) => Queue(IndexOf(sceneName), 0);
        /// <summary>
        /// The mode argument is ignored in both async overloads, so an Additive load is queued
        /// exactly like a Single one. In Unity, Additive keeps the scenes already loaded and adds
        /// the new scene beside them.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(sceneBuildIndex, 3);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(IndexOf(sceneName), 3);
        static int IndexOf(string scene) => Array.FindIndex(Engine.BuildScenes, p => p == scene || System.IO.Path.GetFileNameWithoutExtension(p) == scene);
        static AsyncOperation Queue(int index, int frames)
        {
            if (index >= 0 && index < Engine.BuildScenes.Length) return Engine.QueueLoad(index, frames);
            Debug.LogError("Scene couldn't be loaded because it has not been added to the build settings.");
            return null;
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            SceneData data = Engine.SceneByHandle(scene.handle);
            if (data != null) go.MoveToScene(data);
        }
        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { if (sceneLoaded != null) foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList()) Messages.Guard(() => h(scene, mode)); }
        internal static void RaiseUnloaded(Scene scene) { if (sceneUnloaded != null) foreach (Action<Scene> h in sceneUnloaded.GetInvocationList()) Messages.Guard(() => h(scene)); }
        internal static void Reset() { sceneLoaded = null; sceneUnloaded = null; }
    }
}
