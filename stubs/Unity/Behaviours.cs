// Stand-in for the Unity engine's MonoBehaviour (lifecycle messages, coroutines, Invoke by name)
// and the yield instructions coroutines wait on, for local runs and tests.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        // True from an OnEnable call until "active in hierarchy and enabled" turns false.
        internal bool enable_called;

        // Awake the first time the object is active in the hierarchy, then OnEnable whenever
        // "active in hierarchy and enabled" turns true.
        internal void RefreshLifecycle()
        {
            if (is_destroyed || ReferenceEquals(owner, null)) return;
            Callbacks callbacks = Callbacks.For(GetType());
            if (!owner.IsActiveInHierarchy)
            {
                enable_called = false;
                return;
            }
            if (!awoken)
            {
                awoken = true;
                Call(callbacks.awake);
                if (is_destroyed) return;
            }
            bool should_be_enabled = enabled_flag && owner.IsActiveInHierarchy;
            if (should_be_enabled && !enable_called)
            {
                enable_called = true;
                Call(callbacks.on_enable);
            }
            else if (!should_be_enabled)
            {
                enable_called = false;
            }
        }

        internal void RunStart()
        {
            started = true;
            if (Call(Callbacks.For(GetType()).start) is IEnumerator routine)
                StartCoroutine(routine);
        }

        internal void RunUpdate() { Call(Callbacks.For(GetType()).update); }

        internal void RunLateUpdate() { Call(Callbacks.For(GetType()).late_update); }

        internal bool HasUpdate { get { return Callbacks.For(GetType()).update != null; } }

        internal bool HasLateUpdate { get { return Callbacks.For(GetType()).late_update != null; } }

        // Exceptions from a message are logged and the frame goes on, as in the engine.
        private object Call(MethodInfo method)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("StartCoroutine needs a routine.");
            return FrameLoop.StartCoroutine(this, routine);
        }

        /// <summary>Calls the named method (any visibility) after time seconds, then every repeatRate seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            FrameLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        // A parameterless instance method of the type or a base type, any visibility; the most
        // derived declaration wins.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (method != null) return method;
            }
            return null;
        }

        private sealed class Callbacks
        {
            private static readonly ConcurrentDictionary<Type, Callbacks> cache = new ConcurrentDictionary<Type, Callbacks>();

            public MethodInfo awake, on_enable, start, update, late_update;

            public static Callbacks For(Type type)
            {
                return cache.GetOrAdd(type, t => new Callbacks
                {
                    awake = FindMethod(t, "Awake"),
                    on_enable = FindMethod(t, "OnEnable"),
                    start = FindMethod(t, "Start"),
                    update = FindMethod(t, "Update"),
                    late_update = FindMethod(t, "LateUpdate"),
                });
            }
        }
    }

    public class YieldInstruction { }

    /// <summary>A running coroutine; yield it from another coroutine to wait until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour behaviour;
        internal readonly IEnumerator routine;
        internal bool finished;
        // What the routine waits for before its next step.
        internal int resume_frame;
        internal Func<bool> resume_when;
        internal bool at_end_of_frame;

        internal Coroutine(MonoBehaviour behaviour, IEnumerator routine)
        {
            this.behaviour = behaviour;
            this.routine = routine;
        }
    }

    /// <summary>Waits the given seconds of game time; one instance may be yielded or awaited many times.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A wait that lasts while keepWaiting is true, checked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>
    /// Work that finishes later (a web request); isDone turns true on the main thread, where
    /// awaiting code then runs.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private readonly object gate = new object();
        private volatile bool done;
        private Action on_done;

        public bool isDone { get { return done; } }

        // Called from any thread when the work has ended.
        internal void Finish()
        {
            FrameLoop.Post(() =>
            {
                Action callbacks;
                lock (gate)
                {
                    done = true;
                    callbacks = on_done;
                    on_done = null;
                }
                callbacks?.Invoke();
            });
        }

        // Runs action on the main thread once the operation is done.
        internal void WhenDone(Action action)
        {
            lock (gate)
            {
                if (!done)
                {
                    on_done += action;
                    return;
                }
            }
            FrameLoop.Post(action);
        }
    }
}
