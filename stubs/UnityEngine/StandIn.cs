// Stand-in for the Unity engine: the frame loop (the stand-in's own controls), Time, Input and Cursor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class StandIn
    {
        public const float Step = 0.02f;

        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_routines = new List<Coroutine>();
        private static readonly List<InvokeCall> s_invokes = new List<InvokeCall>();
        private static readonly List<(Object obj, float at)> s_destroys = new List<(Object, float)>();
        private static readonly Dictionary<(System.Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly HashSet<KeyCode> s_queuedKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
        private static float s_queuedScroll;
        internal static float ScrollThisFrame;
        private static int s_order;

        public static bool Headless { get; set; }

        private sealed class InvokeCall
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At;
            public float Repeat;
        }

        public static void PressKey(KeyCode key)
        {
            s_queuedKeys.Add(key);
            GuiFrame.QueueKey(key);
        }

        public static void HoldKey(KeyCode key, bool held)
        {
            if (held)
            {
                KeysHeld.Add(key);
            }
            else
            {
                KeysHeld.Remove(key);
            }
        }

        public static void Scroll(float delta)
        {
            s_queuedScroll += delta;
        }

        public static void RunSeconds(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / Step - 0.0001f);
            for (int i = 0; i < frames; i++)
            {
                RunFrame();
            }
        }

        /// <summary>
        /// One call runs one frame in this order: Start, Update, Invoke calls, coroutines,
        /// LateUpdate, then OnGUI. This loop has no FixedUpdate step and no physics, which Unity
        /// runs on its own fixed clock.
        /// </summary>
        public static void RunFrame()
        {
            Time.Advance(Step);
            KeysDown.Clear();
            KeysDown.UnionWith(s_queuedKeys);
            s_queuedKeys.Clear();
            ScrollThisFrame = s_queuedScroll;
            s_queuedScroll = 0f;
            try
            {
                GuiFrame.BeginFrame();
                foreach (MonoBehaviour b in Live())
                {
                    if (!b.m_started && Runs(b))
                    {
                        b.m_started = true;
                        object result = Call(b, "Start");
                        if (result is IEnumerator routine)
                        {
                            b.StartCoroutine(routine);
                        }
                    }
                }
                foreach (MonoBehaviour b in Live())
                {
                    if (b.m_started && Runs(b))
                    {
                        Call(b, "Update");
                    }
                }
                RunInvokes();
                RunRoutines();
                foreach (MonoBehaviour b in Live())
                {
                    if (b.m_started && Runs(b))
                    {
                        Call(b, "LateUpdate");
                    }
                }
                List<Action> gui = new List<Action>();
                foreach (MonoBehaviour b in Live())
                {
                    MethodInfo m = Method(b.GetType(), "OnGUI");
                    if (m != null && b.m_started && Runs(b))
                    {
                        MonoBehaviour target = b;
                        gui.Add(() =>
                        {
                            if (Runs(target))
                            {
                                Call(target, "OnGUI");
                            }
                        });
                    }
                }
                GuiFrame.Run(gui);
            }
            finally
            {
                FlushDestroys();
                KeysDown.Clear();
                ScrollThisFrame = 0f;
            }
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.m_destroyed && b.m_awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static List<MonoBehaviour> Live()
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            return new List<MonoBehaviour>(s_behaviours);
        }

        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Live();
        }

        internal static void Register(MonoBehaviour b)
        {
            b.m_order = ++s_order;
            s_behaviours.Add(b);
        }

        internal static void QueueDestroy(Object obj, float at)
        {
            foreach ((Object o, float _) in s_destroys)
            {
                if (ReferenceEquals(o, obj))
                {
                    return;
                }
            }
            s_destroys.Add((obj, at));
        }

        private static void FlushDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<(Object obj, float at)> due = s_destroys.FindAll(d => d.at <= Time.time);
                if (due.Count == 0)
                {
                    return;
                }
                s_destroys.RemoveAll(d => d.at <= Time.time);
                foreach ((Object obj, float _) in due)
                {
                    if (!obj.m_destroyed)
                    {
                        obj.DestroyNow();
                    }
                }
            }
        }

        internal static MethodInfo Method(System.Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            s_methods[(type, name)] = found;
            return found;
        }

        internal static object Call(MonoBehaviour b, string name)
        {
            MethodInfo m = Method(b.GetType(), name);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            s_invokes.Add(new InvokeCall { Owner = owner, Method = method, At = Time.time + delay, Repeat = repeat });
        }

        private static void RunInvokes()
        {
            s_invokes.RemoveAll(c => c.Owner.m_destroyed);
            foreach (InvokeCall c in s_invokes.ToArray())
            {
                if (c.At > Time.time + 0.0001f || c.Owner.m_destroyed || !c.Owner.gameObject.activeInHierarchy || !s_invokes.Contains(c))
                {
                    continue;
                }
                if (c.Repeat > 0f)
                {
                    c.At += c.Repeat;
                }
                else
                {
                    s_invokes.Remove(c);
                }
                MethodInfo m = Method(c.Owner.GetType(), c.Method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + c.Owner.GetType().Name + "." + c.Method + " couldn't be called.");
                    continue;
                }
                Call(c.Owner, c.Method);
            }
        }

        internal static void StartRoutine(Coroutine c)
        {
            s_routines.Add(c);
            Advance(c);
        }

        private static void RunRoutines()
        {
            foreach (Coroutine c in s_routines.ToArray())
            {
                if (c.Done || c.Owner.m_destroyed || !c.Owner.gameObject.activeInHierarchy)
                {
                    c.Done = true;
                    continue;
                }
                if (c.WaitUntil > Time.time + 0.0001f || (c.WaitFor != null && !c.WaitFor.Done))
                {
                    continue;
                }
                Advance(c);
            }
            s_routines.RemoveAll(c => c.Done);
        }

        // Runs the coroutine up to its next yield.
        private static void Advance(Coroutine c)
        {
            c.WaitFor = null;
            c.WaitUntil = 0f;
            while (c.Stack.Count > 0 && !c.Done)
            {
                IEnumerator top = c.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Done = true;
                    return;
                }
                if (!more)
                {
                    c.Stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                // Only WaitForSeconds and a yielded Coroutine delay resumption here. Null and
                // every other yielded object resume in the next frame's coroutine pass, even those
                // that Unity resumes at another point of the frame.
                if (y is WaitForSeconds wait)
                {
                    c.WaitUntil = Time.time + wait.Seconds;
                }
                else if (y is Coroutine other)
                {
                    c.WaitFor = other;
                }
                return;
            }
            c.Done = true;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            // Every frame advances all clocks by exactly Step, so time, unscaled time and
            // realtimeSinceStartup move together. Unity advances them by real elapsed time and
            // applies timeScale to time.
            deltaTime = step;
            time += deltaTime;
            unscaledDeltaTime = step;
            unscaledTime += step;
            realtimeSinceStartup += step;
            frameCount++;
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return StandIn.KeysDown.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return StandIn.KeysHeld.Contains(key) || StandIn.KeysDown.Contains(key);
        }

        public static Vector2 mouseScrollDelta
        {
            // Horizontal scroll is always zero here, and only scroll queued through StandIn.Scroll
            // reaches the vertical part. Unity also reports horizontal scrolling.
            get { return new Vector2(0f, StandIn.ScrollThisFrame); }
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Log, LogWarning and LogError all write the bare message to standard output, with no
        /// level or stack trace. Unity tags each entry by level and attaches a stack trace.
        /// </summary>
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine(exception);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
