// Stand-in for the engine's player loop (not an engine API): whoever plays the engine (the host or
// a test) calls Engine.RunFrame to run one frame: Start, Update, Invoke, coroutines, LateUpdate,
// the screenshots asked for, end-of-frame coroutines, destruction, then a pending scene load.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        // While true, new GameObjects are assets (prefabs): they get no messages and are not in the scene.
        public static bool CreatingAssets;

        // Builds the objects of a scene when it is loaded (the engine's scene files are not here).
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(g => !g.destroyed && !g.isAsset).ToArray();
        }

        static IEnumerable<Behaviour> Behaviours()
        {
            return SceneObjects().SelectMany(g => g.components).OfType<Behaviour>().ToArray();
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            if (messages.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[key] = m;
        }

        // Calls a message such as "Update" by name, private or in a base class, as the engine does.
        internal static void Send(Component c, string message)
        {
            MethodInfo m = FindMessage(c.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, null);
                if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                // The script's own exception is rethrown out of RunFrame, which ends the rest of
                // the frame. Unity instead logs an exception thrown by a message and goes on with
                // the other scripts.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || c.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Send(b, "OnEnable");
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.awoken && b.enabled) Send(b, "OnDisable");
                if (c is MonoBehaviour mb) mb.coroutines.Clear();
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivated(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToArray()) DestroyComponent(c, active);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (active && b.enabled) Send(b, "OnDisable");
                Send(b, "OnDestroy");
            }
            if (c is MonoBehaviour mb) mb.coroutines.Clear();
            c.destroyed = true;
        }

        static bool Alive(Behaviour b) { return !b.destroyed && b.gameObject.activeInHierarchy; }

        /// <summary>
        /// Unlike Unity's player loop, a frame here runs no FixedUpdate, physics, OnGUI or
        /// rendering step, and each call stands for exactly one frame of deltaTime seconds.
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();
            Behaviour[] all = Behaviours().ToArray();
            MonoBehaviour[] behaviours = all.OfType<MonoBehaviour>().ToArray();
            foreach (Behaviour b in all)
                if (!b.started && b.awoken && Alive(b) && b.enabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (Behaviour b in all)
                if (b.started && Alive(b) && b.enabled) Send(b, "Update");
            foreach (MonoBehaviour b in behaviours)
            {
                foreach (var call in b.invokes.Where(i => i.Value <= Time.time).ToArray())
                {
                    if (!Alive(b)) break;
                    b.invokes.Remove(call);
                    MethodInfo m = FindMessage(b.GetType(), call.Key);
                    if (m == null) Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + call.Key + " couldn't be called.");
                    else Send(b, call.Key);
                }
            }
            StepCoroutines(behaviours, false);
            foreach (Behaviour b in all)
                if (b.started && Alive(b) && b.enabled) Send(b, "LateUpdate");
            ScreenCapture.TakePending();
            StepCoroutines(behaviours, true);
            foreach (var entry in destroyQueue.Where(e => e.Value <= Time.time).ToArray())
            {
                destroyQueue.Remove(entry);
                DestroyNow(entry.Key);
            }
            SceneManager.FinishLoading();
        }

        static void StepCoroutines(MonoBehaviour[] behaviours, bool endOfFrame)
        {
            foreach (MonoBehaviour b in behaviours)
                foreach (Coroutine c in b.coroutines.ToArray())
                {
                    if (!Alive(b)) break;
                    // An exception from a coroutine step also leaves RunFrame here. Unity logs it
                    // and stops only that coroutine.
                    if (c.Ready(endOfFrame)) c.Step(b);
                }
        }

        // A new scene: every object not kept with DontDestroyOnLoad goes, and the scene's builder runs.
        internal static void ReplaceScene(string sceneName)
        {
            foreach (GameObject go in SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroyOnLoad))
                DestroyNow(go);
            destroyQueue.RemoveAll(e => e.Key.destroyed);
            if (SceneBuilders.TryGetValue(sceneName, out Action build)) build();
            foreach (Behaviour b in Behaviours())
                if (b.gameObject.dontDestroyOnLoad && Alive(b) && b.enabled) Send(b, "OnLevelWasLoaded");
        }

        // Ends the game: every object goes, time starts again (for whoever runs several games in one process).
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) DestroyNow(go);
            objects.Clear();
            destroyQueue.Clear();
            ScreenCapture.pending.Clear();
            Time.Reset();
            SceneManager.Reset();
            Resources.Reset();
            AI.NavMesh.added.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits on.
    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<System.Collections.IEnumerator> stack = new Stack<System.Collections.IEnumerator>();
        internal bool done;
        object waitingOn;
        float resumeTime;
        bool realtime;

        internal Coroutine(System.Collections.IEnumerator routine) { stack.Push(routine); }

        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (waitingOn is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (waitingOn is Coroutine other) return other.done;
            if (waitingOn is AsyncOperation op) return op.isDone;
            if (waitingOn is WaitForSeconds || waitingOn is WaitForSecondsRealtime)
                return (realtime ? Time.realtimeSinceStartup : Time.time) >= resumeTime;
            return true;
        }

        internal void Step(MonoBehaviour owner)
        {
            while (stack.Count > 0 && !done)
            {
                System.Collections.IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                waitingOn = top.Current;
                if (waitingOn is System.Collections.IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (waitingOn is WaitForSeconds w) { resumeTime = Time.time + w.seconds; realtime = false; }
                if (waitingOn is WaitForSecondsRealtime r) { resumeTime = Time.realtimeSinceStartup + r.seconds; realtime = true; }
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }
}
