// Stand-in for Unity: the engine's frame loop, scenes, object lifecycle and coroutines, run plainly
// in Unity's order. The public members of Engine are the stand-in's own: the example host and the
// tests use them to play the part of the Unity editor and player.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int nextHandle;
        public readonly int handle = ++nextHandle;
        public string name;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    /// <summary>The stand-in's own controls: scene builders, frames, keys, prefabs, resources and reset.</summary>
    public static class Engine
    {
        /// <summary>Seconds of one frame; the host plays frames of 1/60 s.</summary>
        public static float FrameTime = 1f / 60f;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>The folder PlayerPrefs are saved in: the user's folder for the company and product, beside
        /// where Unity keeps them. Tests point it at a folder of their own.</summary>
        public static string PrefsFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", "DefaultCompany", "Game");

        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<(AsyncOperation op, string name, LoadSceneMode mode, bool unload)> sceneOps = new List<(AsyncOperation, string, LoadSceneMode, bool)>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysPending = new HashSet<KeyCode>(), keysToRelease = new HashSet<KeyCode>();
        internal static SceneData activeScene, buildingScene;
        static SceneData ddolScene;
        internal static int frameCount;
        internal static bool inFixedStep;
        static float fixedAccumulator;

        internal static SceneData DontDestroyScene
        {
            get
            {
                if (ddolScene == null)
                {
                    ddolScene = new SceneData { name = "DontDestroyOnLoad" };
                    scenes.Add(ddolScene);
                }
                return ddolScene;
            }
        }

        /// <summary>Ends every object, clears scenes, time, keys and registrations and reads back the saved
        /// preferences, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (var scene in scenes)
                foreach (var root in scene.roots)
                    foreach (var go in Walk(root))
                    {
                        go.destroyed = true;
                        foreach (var c in go.components) c.destroyed = true;
                    }
            behaviours.Clear(); colliders.Clear(); bodies.Clear(); destroyQueue.Clear(); invokes.Clear();
            coroutines.Clear(); scenes.Clear(); builders.Clear(); sceneOps.Clear(); resources.Clear();
            keysHeld.Clear(); keysDown.Clear(); keysPending.Clear(); keysToRelease.Clear();
            ddolScene = null; buildingScene = null; frameCount = 0; fixedAccumulator = 0f; inFixedStep = false;
            QuitRequested = false;
            Time.Reset();
            PlayerPrefs.Load();
            Screen.Reset();
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
            AudioListener.pause = false; AudioListener.volume = 1f;
            QualitySettings.level = 0;
            LayerMask.Reset();
            activeScene = new SceneData { name = "Untitled" };
            scenes.Add(activeScene);
        }

        static Engine() => Reset();

        /// <summary>Every loaded scene in load order, the DontDestroyOnLoad scene among them once used.</summary>
        public static Scene[] LoadedScenes => scenes.FindAll(s => s.loaded).ConvertAll(s => new Scene(s)).ToArray();

        /// <summary>Registers the code that builds a scene's objects; SceneManager runs it when the scene loads.</summary>
        public static void RegisterScene(string name, Action build) => builders[name] = build;

        /// <summary>Makes a prefab root: it and its children stay outside every scene and never run; their copies do.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            RemoveRoot(go);
            go.sceneData = null;
            go.isPrefabAsset = true;
            return go;
        }

        /// <summary>Makes an asset loadable by Resources.LoadAll under a path such as "Items/Potion".</summary>
        public static void AddResource(string path, Object asset) => resources[path] = asset;

        /// <summary>Holds or releases a key; a key pressed down reads as GetKeyDown in the next frame.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && keysHeld.Add(key)) keysPending.Add(key);
            if (!held) keysHeld.Remove(key);
        }

        /// <summary>A key down for one frame.</summary>
        public static void PressKey(KeyCode key)
        {
            SetKey(key, true);
            keysToRelease.Add(key);
        }

        /// <summary>Runs frames of FrameTime for the given seconds (at least one frame).</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>One frame in Unity's order: Start, FixedUpdate steps, Update, coroutines, LateUpdate, end of frame.</summary>
        public static void Frame()
        {
            frameCount++;
            keysDown.Clear();
            keysDown.UnionWith(keysPending);
            keysPending.Clear();
            Time.Advance(FrameTime);

            foreach (var b in Snapshot())
                if (!b.started && b.awoken && b.enabled && b.go.IsLive)
                {
                    b.started = true;
                    b.DoStart();
                }

            fixedAccumulator += Time.deltaTime;
            while (Time.timeScale > 0f && fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                inFixedStep = true;
                foreach (var b in Snapshot()) if (Runs(b)) b.DoFixedUpdate();
                Physics.Step(Time.fixedDeltaTime);
                ResumeCoroutines(Wait.FixedUpdate);
                inFixedStep = false;
            }

            foreach (var b in Snapshot()) if (Runs(b)) b.DoUpdate();
            ResumeCoroutines(Wait.NextFrame);
            RunInvokes();
            foreach (var b in Snapshot()) if (Runs(b)) b.DoLateUpdate();
            ResumeCoroutines(Wait.EndOfFrame);
            ProcessDestroys();
            ProcessSceneOps();
            ProcessDestroys();

            foreach (var key in keysToRelease) keysHeld.Remove(key);
            keysToRelease.Clear();
        }

        static bool Runs(Behaviour b) => b.started && b.enabled && !b.destroyed && b.go.IsLive;
        static List<Behaviour> Snapshot() => new List<Behaviour>(behaviours);

        // ---------------- objects and scenes ----------------

        internal static void Register(Component c)
        {
            if (c is Behaviour b) behaviours.Add(b);
            if (c is Collider col) colliders.Add(col);
            if (c is Rigidbody rb) bodies.Add(rb);
        }

        internal static void PlaceNewRoot(GameObject go) => AddRoot(go, buildingScene ?? activeScene);

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.sceneData = scene;
            if (scene != null && !go.isPrefabAsset) scene.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            go.sceneData?.roots.Remove(go);
        }

        internal static void MoveRoot(GameObject go, SceneData scene)
        {
            RemoveRoot(go);
            AddRoot(go, scene);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (var scene in new List<SceneData>(scenes))
                if (scene.loaded)
                    foreach (var root in new List<GameObject>(scene.roots))
                        foreach (var go in Walk(root))
                            if (go.IsLive) yield return go;
        }

        internal static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (var child in new List<Transform>(go.transform.children))
                foreach (var inner in Walk(child.gameObject)) yield return inner;
        }

        /// <summary>Brings every behaviour under go in line with its object's state: Awake once it first runs,
        /// OnEnable and OnDisable as it starts and stops running. Deactivation stops coroutines.</summary>
        internal static void Reconcile(GameObject go)
        {
            if (buildingScene != null || Cloner.busy > 0 || go.destroyed) return;
            foreach (var each in new List<GameObject>(Walk(go)))
            {
                if (!each.IsLive) StopCoroutines(each);
                foreach (var c in new List<Component>(each.components))
                    if (c is Behaviour b) ReconcileBehaviour(b);
            }
        }

        internal static void ReconcileBehaviour(Behaviour b)
        {
            if (buildingScene != null || Cloner.busy > 0 || b.destroyed || b.go == null) return;
            bool live = b.go.IsLive;
            if (live && !b.awoken)
            {
                b.awoken = true;
                b.DoAwake();
                if (b.destroyed) return;
                live = b.go.IsLive;
            }
            if (live && b.enabled && !b.enableCalled)
            {
                b.enableCalled = true;
                b.DoOnEnable();
            }
            else if ((!live || !b.enabled) && b.enableCalled)
            {
                b.enableCalled = false;
                b.DoOnDisable();
            }
        }

        internal static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = new List<Object>(destroyQueue);
                destroyQueue.Clear();
                foreach (var obj in batch)
                {
                    if (obj.destroyed) continue;
                    // A Transform queued by Destroy is skipped here without a message. Unity logs
                    // an error instead, saying the Transform of an object cannot be destroyed on
                    // its own.
                    if (obj is GameObject go) DestroyNow(go);
                    else if (obj is Component c && !(c is Transform)) DestroyComponent(c);
                    else if (!(obj is Component)) obj.destroyed = true;
                }
            }
            behaviours.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(r => r.destroyed);
        }

        internal static void DestroyNow(GameObject go)
        {
            var all = new List<GameObject>(Walk(go));
            foreach (var each in all)
                foreach (var c in new List<Component>(each.components))
                    if (c is Behaviour b && b.enableCalled) { b.enableCalled = false; b.DoOnDisable(); }
            foreach (var each in all)
                foreach (var c in new List<Component>(each.components))
                    if (c is Behaviour b && b.awoken) b.DoOnDestroy();
            foreach (var each in all)
            {
                StopCoroutines(each);
                foreach (var c in each.components) c.destroyed = true;
                each.destroyed = true;
            }
            if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            else RemoveRoot(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.enableCalled) { b.enableCalled = false; b.DoOnDisable(); }
                if (b.awoken) b.DoOnDestroy();
                if (b is MonoBehaviour mb) StopCoroutines(mb);
            }
            c.destroyed = true;
            c.go.components.Remove(c);
        }

        internal static AsyncOperation QueueSceneOp(string name, LoadSceneMode mode, bool unload)
        {
            var op = new AsyncOperation();
            sceneOps.Add((op, name, mode, unload));
            return op;
        }

        static void ProcessSceneOps()
        {
            var batch = new List<(AsyncOperation op, string name, LoadSceneMode mode, bool unload)>(sceneOps);
            sceneOps.Clear();
            foreach (var (op, name, mode, unload) in batch)
            {
                if (unload) UnloadScene(FindScene(name));
                else LoadScene(name, mode);
                op.isDone = true;
            }
        }

        internal static SceneData FindScene(string name)
        {
            foreach (var s in scenes) if (s.loaded && s.name == name) return s;
            return null;
        }

        static void UnloadScene(SceneData scene)
        {
            if (scene == null || !scene.loaded) return;
            foreach (var root in new List<GameObject>(scene.roots)) DestroyNow(root);
            scene.loaded = false;
            scenes.Remove(scene);
            // In this stub, unloading the last loaded scene goes through, and the
            // DontDestroyOnLoad scene then becomes the active one. Unity refuses to unload the
            // last loaded scene.
            if (activeScene == scene) activeScene = scenes.Find(s => s != ddolScene) ?? DontDestroyScene;
        }

        static void LoadScene(string name, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(name, out var build))
            {
                Debug.LogError($"No scene '{name}' was registered, so none is loaded.");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (var s in new List<SceneData>(scenes))
                    if (s != ddolScene) UnloadScene(s);

            var scene = new SceneData { name = name };
            scenes.Add(scene);
            if (mode == LoadSceneMode.Single) activeScene = scene;
            buildingScene = scene;
            try { build(); }
            finally { buildingScene = null; }
            foreach (var root in new List<GameObject>(scene.roots)) Reconcile(root);
        }

        // ---------------- coroutines and invokes ----------------

        internal enum Wait { NextFrame, Seconds, Realtime, EndOfFrame, FixedUpdate, Async, Routine }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null || co.done) return;
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in new List<Coroutine>(coroutines))
                if (co.owner == (object)owner) StopCoroutine(co);
        }

        static void StopCoroutines(GameObject go)
        {
            foreach (var c in go.components)
                if (c is MonoBehaviour mb) StopCoroutines(mb);
        }

        static void ResumeCoroutines(Wait phase)
        {
            foreach (var co in new List<Coroutine>(coroutines))
            {
                if (co.done) continue;
                bool ready = phase switch
                {
                    Wait.FixedUpdate => co.wait == Wait.FixedUpdate,
                    Wait.EndOfFrame => co.wait == Wait.EndOfFrame,
                    _ => co.yieldFrame < frameCount && (co.wait == Wait.NextFrame
                        || (co.wait == Wait.Seconds && Time.time >= co.until)
                        || (co.wait == Wait.Realtime && Time.unscaledTime >= co.until)
                        || (co.wait == Wait.Async && co.operation.isDone))
                };
                if (ready) Step(co);
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                co.yieldFrame = frameCount;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case Coroutine other when other.done:
                        continue;
                    case Coroutine other:
                        co.wait = Wait.Routine;
                        other.waiters.Add(co);
                        return;
                    case WaitForSeconds w:
                        co.wait = Wait.Seconds; co.until = Time.time + w.seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        co.wait = Wait.Realtime; co.until = Time.unscaledTime + w.waitTime;
                        return;
                    case WaitForEndOfFrame _:
                        co.wait = Wait.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        co.wait = Wait.FixedUpdate;
                        return;
                    case AsyncOperation op:
                        co.wait = Wait.Async; co.operation = op;
                        return;
                    default:
                        co.wait = Wait.NextFrame;
                        return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
            foreach (var waiter in co.waiters)
                if (!waiter.done) Step(waiter);
            co.waiters.Clear();
        }

        internal readonly struct PendingInvoke
        {
            public readonly MonoBehaviour owner;
            public readonly string method;
            public readonly float time;
            public PendingInvoke(MonoBehaviour owner, string method, float time) { this.owner = owner; this.method = method; this.time = time; }
        }

        static void RunInvokes()
        {
            foreach (var inv in new List<PendingInvoke>(invokes))
            {
                if (inv.owner == null) { invokes.Remove(inv); continue; }
                if (Time.time < inv.time) continue;
                invokes.Remove(inv);
                var m = inv.owner.GetType().GetMethod(inv.method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                // A method name that the owner's type lacks makes this call do nothing, with no
                // message. Unity logs an error saying the invoked method could not be called.
                try { m?.Invoke(inv.owner, null); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }
}
