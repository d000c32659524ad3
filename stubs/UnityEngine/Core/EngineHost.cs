// The engine's own player loop (not part of Unity's API): the example and the tests drive the game through it.
// Each frame: input, clocks, audio and animation, fixed steps (FixedUpdate then physics), Start, Update, Invoke,
// then end-of-frame destruction and scene loading.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        internal static readonly HashSet<MonoBehaviour> invokers = new HashSet<MonoBehaviour>();
        internal static readonly List<Exception> errors = new List<Exception>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

        /// <summary>Length of one rendered frame in seconds.</summary>
        public static float frameTime = 1f / 60f;
        /// <summary>Called after a scene's objects were unloaded, with the new scene's name: the host fills the scene here.</summary>
        public static event Action<string> SceneLoading;
        public static bool QuitRequested { get; internal set; }
        /// <summary>Exceptions thrown by scripts (Unity logs them and goes on).</summary>
        public static IReadOnlyList<Exception> Errors { get { return errors; } }
        public static int frame { get { return Time.frameCount; } }

        public static void Hold(KeyCode key) { Input.held.Add(key); }
        public static void Release(KeyCode key) { Input.held.Remove(key); }
        public static void ReleaseAll() { Input.held.Clear(); }

        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }
        public static void Seconds(float seconds) { Frames(Mathf.CeilToInt(seconds / frameTime - 0.001f)); }

        public static void Frame()
        {
            float dt = frameTime * Time.timeScale;
            Input.NewFrame();
            Time.unscaledDeltaTime = frameTime;
            Time.unscaledTime += frameTime;
            Time.frameDeltaTime = dt;
            Time.frameTime += dt;
            MediaEngine.Advance(dt);
            RunStarts();
            // Unity also stops catching up once a frame's fixed steps reach Time.maximumDeltaTime,
            // but this loop runs every owed step, however high timeScale is.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.frameTime + 1e-5f && Time.fixedDeltaTime > 0f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    RunStarts();
                    Broadcast("FixedUpdate");
                    PhysicsEngine.Step(Time.fixedDeltaTime);
                }
                finally { Time.inFixedStep = false; }
            }
            RunStarts();
            // Unlike Unity's player loop, this frame broadcasts no LateUpdate after Update.
            Broadcast("Update");
            RunInvokes();
            Time.frameCount++;
            Time.renderedFrameCount++;
            EndOfFrame();
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                Behaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Behaviour b in batch)
                {
                    if (b.started || b.destroyed) continue;
                    if (!b.isActiveAndEnabled) continue;
                    b.started = true;
                    if (b is MonoBehaviour) Messages.Send(b, "Start", null);
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour m in Object.FindObjectsOfType<MonoBehaviour>())
                if (m.started && m.isActiveAndEnabled) Messages.Send(m, message, null);
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour m in invokers.ToArray())
            {
                if (m.destroyed) { invokers.Remove(m); continue; }
                var due = m.invokes.Where(i => i.Value <= Time.time).ToList();
                foreach (var i in due)
                {
                    m.invokes.Remove(i);
                    Messages.Send(m, i.Key, null);
                }
                if (m.invokes.Count == 0) invokers.Remove(m);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.frameTime + delay));
        }

        static void EndOfFrame()
        {
            foreach (var entry in destroyQueue.ToArray())
            {
                if (entry.Value > Time.frameTime + 1e-5f) continue;
                destroyQueue.Remove(entry);
                if (entry.Key) entry.Key.DestroyNow();
            }
            string scene = Application.pendingScene;
            if (scene == null) return;
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.transform.parent == null && !go.keepOnLoad) go.DestroyNow();
            Application.loadedLevelName = scene;
            Time.levelLoadTime = Time.frameTime;
            SceneLoading?.Invoke(scene);
            if (Application.pendingScene == scene) Application.pendingScene = null;
        }

        /// <summary>Clears everything: all objects (DontDestroyOnLoad ones too), clocks, keys, queues and the engine's state.</summary>
        public static void NewWorld()
        {
            foreach (GameObject go in GameObject.all)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            GameObject.all.Clear();
            pendingStart.Clear();
            invokers.Clear();
            errors.Clear();
            destroyQueue.Clear();
            SceneLoading = null;
            QuitRequested = false;
            Application.pendingScene = null;
            Application.loadedLevelName = "";
            Time.Reset();
            Input.Reset();
            PhysicsEngine.Clear();
            MediaEngine.Clear();
        }
    }
}
