// Stand-in for the Unity engine: the player loop (frames on a simulated clock, lifecycle messages in execution order,
// coroutines, Invoke, end-of-frame destruction, scene loading, camera render callbacks). The host (stubs/Player, tests) drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        /// <summary>
        /// Each frame advances the clock by exactly this step, so deltaTime is fixed; in a Unity
        /// player it follows the real time that has passed.
        /// </summary>
        public const float FrameSeconds = 1f / 60f;
        public static readonly string[] BuildScenes = { "Assets/KosanAdam/Tracks/istiklal3d/Scenes/Game_istiklal3d.unity" };
        public static TextWriter Out = Console.Out;
        public static readonly List<string> Lines = new List<string>();
        public static int Exceptions { get; internal set; }
        public static int Errors { get; internal set; }
        public static bool QuitRequested { get; internal set; }

        internal static readonly List<Object> liveObjects = new List<Object>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(Object obj, float at)> destroyLater = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        internal static SceneData activeScene, dontDestroyScene;
        static readonly List<SceneData> loadedScenes = new List<SceneData>();
        static (int index, AsyncOperation op)? pendingLoad;
        static int nextSceneHandle = 1;
        static bool behavioursSorted = true;
        static Assembly game;
        static float fixedAccumulator;

        public static void Print(string line) { lock (Lines) Lines.Add(line); Out.WriteLine(line); }

        // Starts the player: fresh objects and clock, PlayerPrefs from the given file, the game's
        // [RuntimeInitializeOnLoadMethod] methods at their load types around the load of scene 0.
        // The player plays as the given platform; with a web folder, requests are answered from it (UnityWebRequest).
        public static void Boot(string prefsFile, RuntimePlatform platform, string webFolder)
        {
            foreach (SceneData s in new List<SceneData>(loadedScenes)) foreach (GameObject root in s.roots.ToArray()) Object.DestroyImmediate(root);
            liveObjects.Clear(); behaviours.Clear(); pendingStart.Clear(); pendingDestroy.Clear(); destroyLater.Clear();
            coroutines.Clear(); invokes.Clear(); loadedScenes.Clear(); pendingLoad = null; Lines.Clear();
            Exceptions = 0; Errors = 0; QuitRequested = false; fixedAccumulator = 0f;
            Time.Reset(); Application.Reset(); Camera.Reset(); SceneManager.Reset(); InputDevices.Reset(); Physics.Reset(); Ui.Reset(); Random.Reset(); Resources.Reset(); AudioListener.pause = false;
            Application.platform = platform; UnityWebRequest.webFolder = webFolder;
            PlayerPrefs.Open(prefsFile);
            QualitySettings.Load(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "QualitySettings.json"));
            dontDestroyScene = new SceneData { handle = nextSceneHandle++, name = "DontDestroyOnLoad", path = "", buildIndex = -1, isLoaded = true };
            activeScene = null;
            game = Assembly.Load("Assembly-CSharp");
            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInitializers(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            LoadNow(0, null);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInitializers(RuntimeInitializeLoadType type)
        {
            foreach (Type t in game.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a && a.loadType == type)
                        Messages.Guard(() => m.Invoke(null, null));
        }

        public static void Run(float seconds) { int n = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameSeconds)); for (int i = 0; i < n && !QuitRequested; i++) Frame(); }

        public static void Frame()
        {
            if (pendingLoad is var (index, op) && op.framesLeft-- <= 0) { pendingLoad = null; LoadNow(index, op); }
            Time.Advance(FrameSeconds);
            InputDevices.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixed();
                ForEachEnabled("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.EndFixed();
            }
            RunStarts();
            ForEachEnabled("Update");
            RunInvokes();
            RunCoroutines();
            Animator.UpdateAll(Time.deltaTime);
            RunStarts();
            ForEachEnabled("LateUpdate");
            Camera.RenderAll();
            for (int i = destroyLater.Count - 1; i >= 0; i--) if (Time.time >= destroyLater[i].at) { Object.Destroy(destroyLater[i].obj); destroyLater.RemoveAt(i); }
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) Object.DestroyImmediate(o);
            }
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                SortBehaviours();
                pendingStart.Sort(ExecutionOrder);
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour b in batch)
                {
                    if (b.started || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    object r = Messages.Send(b, "Start");
                    if (r is System.Collections.IEnumerator e && b.isActiveAndEnabled) b.StartCoroutine(e);
                }
            }
        }

        // [DefaultExecutionOrder], then creation order (instance ids count down).
        static readonly Comparison<MonoBehaviour> ExecutionOrder = (a, b) => a.executionOrder != b.executionOrder ? a.executionOrder.CompareTo(b.executionOrder) : b.GetInstanceID().CompareTo(a.GetInstanceID());

        static void SortBehaviours()
        {
            if (behavioursSorted) return;
            behaviours.Sort(ExecutionOrder);
            behavioursSorted = true;
        }

        static void ForEachEnabled(string message)
        {
            SortBehaviours();
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy) Messages.Send(b, message);
        }

        internal static void AddBehaviour(MonoBehaviour b) { behaviours.Add(b); behavioursSorted = false; }
        internal static void RemoveBehaviour(MonoBehaviour b) { behaviours.Remove(b); pendingStart.Remove(b); }

        // Activation spreads through the children whose own flag is on; awake/enable on the way in, disable on the way out.
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
                if (!c.destroyed) { if (nowActive) { if (go.activeInHierarchy) c.Activated(); } else c.Deactivated(); }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, nowActive);
        }

        internal static void DestroyLater(Object obj, float t) => destroyLater.Add((obj, Time.time + t));

        internal static IEnumerable<GameObject> AllRoots()
        {
            foreach (SceneData s in loadedScenes.ToArray()) foreach (GameObject root in s.roots.ToArray()) yield return root;
        }
        internal static IEnumerable<GameObject> AllActive()
        {
            var stack = new Stack<Transform>();
            foreach (GameObject root in AllRoots())
            {
                if (!root.activeSelf) continue;
                stack.Push(root.transform);
                while (stack.Count > 0)
                {
                    Transform t = stack.Pop();
                    yield return t.gameObject;
                    for (int i = t.children.Count - 1; i >= 0; i--) if (t.children[i].gameObject.activeSelf) stack.Push(t.children[i]);
                }
            }
        }
        internal static IEnumerable<T> FindAll<T>(bool includeInactive)
        {
            foreach (Object o in liveObjects.ToArray())
            {
                if (o.destroyed) continue;
                if (o is GameObject go)
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    if (go is T g) yield return g;
                    foreach (Component c in go.components.ToArray()) if (c is T t && !c.destroyed) yield return t;
                }
                else if (o is T t) yield return t;
            }
        }

        // Coroutines: the first step runs at once; later steps after Update, once their yield is satisfied.
        internal static void StartCoroutine(Coroutine c) { if (Step(c)) coroutines.Add(c); }
        static bool Step(Coroutine c)
        {
            while (!c.done)
            {
                System.Collections.IEnumerator top = c.stack.Peek();
                bool moved = false;
                Messages.Guard(() => moved = top.MoveNext());
                if (c.done) return false;
                if (!moved) { c.stack.Pop(); if (c.stack.Count == 0) { c.Finish(); return false; } continue; }
                object y = top.Current;
                if (y is System.Collections.IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y; c.waitFrame = Time.frameCount;
                c.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
                return true;
            }
            return false;
        }
        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) { coroutines.Remove(c); continue; }
                bool ready = c.wait switch
                {
                    WaitForSeconds _ => Time.time >= c.resumeAt,
                    Coroutine other => other.done,
                    AsyncOperation op => op.isDone,
                    _ => Time.frameCount > c.waitFrame,
                };
                if (ready && !Step(c)) coroutines.Remove(c);
            }
        }

        sealed class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) => invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        internal static void CancelInvokes(MonoBehaviour owner, string method) => invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => invokes.Exists(i => i.owner == (object)owner && i.method == method);
        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.at) continue;
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                if (!i.owner.destroyed) Messages.Send(i.owner, i.method);
            }
        }

        // Scenes: loading replaces the active scene at the start of a frame, as Unity does.
        internal static AsyncOperation QueueLoad(int index, int frames)
        {
            var op = new AsyncOperation { framesLeft = frames };
            pendingLoad = (index, op);
            return op;
        }
        static void LoadNow(int index, AsyncOperation op)
        {
            foreach (SceneData old in loadedScenes.ToArray())
            {
                if (old == dontDestroyScene) continue;
                foreach (GameObject root in old.roots.ToArray()) Object.DestroyImmediate(root);
                old.isLoaded = false;
                loadedScenes.Remove(old);
                SceneManager.RaiseUnloaded(new Scene(old));
            }
            string path = BuildScenes[index];
            activeScene = new SceneData { handle = nextSceneHandle++, path = path, name = Path.GetFileNameWithoutExtension(path), buildIndex = index, isLoaded = true };
            loadedScenes.Insert(0, activeScene);
            if (!loadedScenes.Contains(dontDestroyScene)) loadedScenes.Add(dontDestroyScene);
            SceneManager.RaiseLoaded(new Scene(activeScene), LoadSceneMode.Single);
            op?.Complete();
        }
        internal static SceneData SceneByHandle(int handle) => loadedScenes.Find(s => s.handle == handle);

        // The app loses or regains focus: the pause and focus messages, as a phone sends them.
        public static void SetFocus(bool focused)
        {
            Application.isFocused = focused;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.isActiveAndEnabled) { if (focused) { Messages.Send(b, "OnApplicationPause", false); Messages.Send(b, "OnApplicationFocus", true); } else { Messages.Send(b, "OnApplicationFocus", false); Messages.Send(b, "OnApplicationPause", true); } }
        }

        // Application.Quit: the quit messages and PlayerPrefs saved, then the host stops.
        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (MonoBehaviour b in behaviours.ToArray()) if (b.isActiveAndEnabled) Messages.Send(b, "OnApplicationQuit");
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }
    }

    internal sealed class SceneData
    {
        public int handle, buildIndex;
        public string name, path;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }
}
