// Stand-in of the Unity engine (not the engine): the player loop with a fixed time step, the
// lifecycle messages, coroutines, Time, Input and Application. The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The frame loop that Unity runs; here the host and the tests call Frame/Run.</summary>
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> endOfFrame = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool mousePressed;
        internal static bool mouseDown;
        internal static double time;

        /// <summary>Every live GameObject, in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>One press of the mouse button, read by Input.GetMouseButtonDown(0) during the next frame.</summary>
        public static void PressMouseButton() => mousePressed = true;

        /// <summary>Runs frames for that much game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Frame()
        {
            Time.frameCount++;
            time += FrameTime;
            mouseDown = mousePressed;
            mousePressed = false;

            RunPendingStarts();
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
            mouseDown = false;

            foreach (var co in coroutines.ToArray())
            {
                if (co.Dead) continue;
                if (co.wait is WaitForEndOfFrame) { endOfFrame.Add(co); continue; }
                if (co.lastStepFrame == Time.frameCount) continue;
                if (co.Ready()) co.Step();
            }
            foreach (var co in endOfFrame.ToArray())
                if (!co.Dead) co.Step();
            endOfFrame.Clear();
            coroutines.RemoveAll(c => c.Dead);

            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        /// <summary>Start of every active behaviour that has not started yet, as before a frame's input and Updates.</summary>
        public static void RunPendingStarts()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Send(mb, "Start");
            }
        }

        /// <summary>Tears the whole scene down (OnDisable/OnDestroy run) and restarts the clock.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parent is null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            endOfFrame.Clear();
            time = 0;
            Time.frameCount = 0;
            mousePressed = mouseDown = false;
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                MarkDestroyed(go);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) DestroyBehaviour(mb, c.gameObject.activeInHierarchy);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) MarkDestroyed(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) DestroyBehaviour(mb, false);
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        static void DestroyBehaviour(MonoBehaviour mb, bool active)
        {
            if (mb.destroyed) return;
            if (active && mb.awoken && mb.enabled) Send(mb, "OnDisable");
            StopCoroutinesOf(mb);
            if (mb.awoken) Send(mb, "OnDestroy");
            mb.destroyed = true;
            behaviours.Remove(mb);
        }

        internal static void StopCoroutinesOf(MonoBehaviour mb)
        {
            foreach (var co in coroutines)
                if (co.owner == mb) co.stopped = true;
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            if (go.destroyed || wasActive == go.activeInHierarchy) return;
            if (wasActive) Deactivate(go); else Activate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.destroyed) mb.Activate();
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                StopCoroutinesOf(mb);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static T FindFirst<T>() where T : Object
        {
            foreach (var go in objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (!c.destroyed && c is T t) return t;
            }
            return null;
        }

        /// <summary>Calls a lifecycle message (private or public) as Unity does; an exception is logged, not thrown.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            var key = (mb.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = mb.GetType(); t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method == null) return;
            try
            {
                var result = method.Invoke(mb, null);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogError($"{ex.InnerException}");
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool stopped, finished;
        internal object wait;
        internal int lastStepFrame = -1;
        double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Dead => finished || stopped || owner.destroyed || !owner.gameObject.activeInHierarchy;

        internal bool Ready()
        {
            switch (wait)
            {
                case WaitForSeconds _: return EngineLoop.time >= resumeAt - 1e-6;
                case WaitUntil until: return until.predicate();
                case Coroutine other: return other.finished || other.Dead;
                default: return true;
            }
        }

        internal void Step()
        {
            lastStepFrame = Time.frameCount;
            while (true)
            {
                if (Dead) { Finish(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogError($"{ex}");
                    Finish();
                    return;
                }
                if (stopped) { Finish(); return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Finish(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is WaitUntil until && until.predicate()) continue;
                if (y is Coroutine other)
                {
                    if (other.finished || other.Dead) continue;
                    other.waiters.Add(this);
                }
                if (y is WaitForSeconds seconds) resumeAt = EngineLoop.time + seconds.seconds;
                wait = y;
                return;
            }
        }

        void Finish()
        {
            finished = true;
            foreach (var w in waiters.ToArray())
                if (!w.Dead && w.wait == this) w.Step();
            waiters.Clear();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public static class Time
    {
        /// <summary>
        /// In this stub deltaTime is fixed at 1/60 s, however much real time passes between Frame
        /// calls; in Unity it is the measured, time-scaled length of the last frame.
        /// </summary>
        public static float deltaTime => EngineLoop.FrameTime;
        public static float time => (float)EngineLoop.time;
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        /// <summary>True during the one frame after the host's press (button 0 only).</summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && EngineLoop.mouseDown;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// Always true in this stub; in Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Handlers get an empty stack trace here, while Unity passes the stack trace text of the
        /// log call.
        /// </summary>
        internal static void Log(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }
}
