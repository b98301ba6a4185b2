// Stand-in for the Unity engine's player loop, Time and Debug, for local runs and tests. Host is the
// stand-in's own entry point: the start program and tests call Init once on the thread that will be
// the main thread, then run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Runs the frame loop. A frame: advance Time, run the main-thread work that is due (posted
    /// continuations, awaited waits), Start the behaviours that have not started, Update,
    /// coroutines and Invoke timers, LateUpdate, end-of-frame waits, then destroy the objects
    /// marked by Destroy.
    /// </summary>
    public static class Host
    {
        /// <summary>Where Debug output, opened URLs, app events and picker answers are written.</summary>
        public static Action<string> log = Console.WriteLine;

        private static readonly object log_gate = new object();

        /// <summary>
        /// Makes the calling thread the main thread, with a SynchronizationContext whose posts run
        /// in the next frame. Calling it again resets everything: the scene, queued work,
        /// coroutines, timers, Time, the devices, the store and the social SDK's init state.
        /// </summary>
        public static void Init() { FrameLoop.Init(); }

        /// <summary>Runs one frame now, on the main thread.</summary>
        public static void RunFrame() { FrameLoop.RunFrame(); }

        /// <summary>Runs frames at about 60 per second for the given real seconds.</summary>
        public static void Run(float seconds) { RunUntil(() => false, seconds); }

        /// <summary>
        /// Runs frames at about 60 per second until condition is true (checked before each frame)
        /// or timeout_seconds of real time have passed; returns whether the condition was met.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float timeout_seconds)
        {
            const double frame_seconds = 1.0 / 60.0;
            Stopwatch watch = Stopwatch.StartNew();
            double next_frame_at = 0.0;
            while (true)
            {
                if (condition()) return true;
                if (watch.Elapsed.TotalSeconds >= timeout_seconds) return false;
                RunFrame();
                next_frame_at += frame_seconds;
                double ahead = next_frame_at - watch.Elapsed.TotalSeconds;
                if (ahead > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                else if (ahead < -0.25)
                    next_frame_at = watch.Elapsed.TotalSeconds;
            }
        }

        internal static void Write(string line)
        {
            lock (log_gate)
            {
                log?.Invoke(line);
            }
        }
    }

    /// <summary>The loop's state: queues filled from any thread, coroutines and timers of the main thread.</summary>
    internal static class FrameLoop
    {
        private static readonly object gate = new object();
        private static readonly List<Action> posted = new List<Action>();
        private static readonly List<(int frame, Action action)> next_frame = new List<(int, Action)>();
        private static readonly List<(float due, Action action)> timed = new List<(float, Action)>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static int main_thread_id = -1;
        private static int generation;

        internal static volatile float time;
        internal static float delta_time;
        internal static volatile int frame_count;

        internal static float RealTime { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Init()
        {
            lock (gate)
            {
                generation++;
                posted.Clear();
                next_frame.Clear();
                timed.Clear();
            }
            coroutines.Clear();
            invokes.Clear();
            SceneRegistry.Clear();
            main_thread_id = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(generation));
            clock.Restart();
            time = 0f;
            delta_time = 0f;
            frame_count = 0;
            Devices.Reset();
            Purchasing.StoreStandIn.Reset();
            Facebook.Unity.FB.Reset();
        }

        internal static bool OnMainThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == main_thread_id; }
        }

        /// <summary>Runs action on the main thread at the start of the next frame (any thread may call).</summary>
        internal static void Post(Action action)
        {
            lock (gate) posted.Add(action);
        }

        private static void Post(Action action, int from_generation)
        {
            lock (gate)
            {
                if (from_generation == generation) posted.Add(action);
            }
        }

        /// <summary>Runs action on the main thread in the frame after the current one (any thread may call).</summary>
        internal static void NextFrame(Action action)
        {
            lock (gate) next_frame.Add((frame_count, action));
        }

        /// <summary>Runs action on the main thread once seconds of game time have passed (any thread may call).</summary>
        internal static void AfterSeconds(float seconds, Action action)
        {
            lock (gate) timed.Add((time + seconds, action));
        }

        internal static void RunFrame()
        {
            if (main_thread_id == -1) Init();
            if (!OnMainThread) throw new InvalidOperationException("Frames run on the thread that called Host.Init.");

            frame_count++;
            float now = RealTime;
            delta_time = now - time;
            time = now;

            RunDueWork();
            foreach (MonoBehaviour behaviour in SceneRegistry.behaviours.ToArray())
            {
                if (!behaviour.is_destroyed && behaviour.enable_called && !behaviour.started)
                    behaviour.RunStart();
            }
            foreach (MonoBehaviour behaviour in SceneRegistry.behaviours.Where(b => b.HasUpdate).ToArray())
            {
                if (!behaviour.is_destroyed && behaviour.enable_called && behaviour.started)
                    behaviour.RunUpdate();
            }
            RunCoroutines(false);
            RunInvokes();
            foreach (MonoBehaviour behaviour in SceneRegistry.behaviours.Where(b => b.HasLateUpdate).ToArray())
            {
                if (!behaviour.is_destroyed && behaviour.enable_called && behaviour.started)
                    behaviour.RunLateUpdate();
            }
            RunCoroutines(true);
            SceneRegistry.ProcessDestroys();
        }

        private static void RunDueWork()
        {
            List<Action> due = new List<Action>();
            lock (gate)
            {
                due.AddRange(posted);
                posted.Clear();
                due.AddRange(next_frame.Where(w => w.frame < frame_count).Select(w => w.action));
                next_frame.RemoveAll(w => w.frame < frame_count);
                due.AddRange(timed.Where(w => w.due <= time).OrderBy(w => w.due).Select(w => w.action));
                timed.RemoveAll(w => w.due <= time);
            }
            foreach (Action action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour behaviour, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(behaviour, routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        // Runs the routine to its next yield and records what it waits for.
        private static void Step(Coroutine coroutine)
        {
            object yielded;
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.finished = true;
                    return;
                }
                yielded = coroutine.routine.Current;
            }
            catch (Exception e)
            {
                coroutine.finished = true;
                Debug.LogException(e);
                return;
            }

            coroutine.resume_frame = frame_count + 1;
            coroutine.resume_when = null;
            coroutine.at_end_of_frame = false;
            switch (yielded)
            {
                case WaitForSeconds wait:
                    float due = time + wait.seconds;
                    coroutine.resume_when = () => time >= due;
                    break;
                case WaitForEndOfFrame _:
                    coroutine.at_end_of_frame = true;
                    break;
                case Coroutine other:
                    coroutine.resume_when = () => other.finished;
                    break;
                case AsyncOperation operation:
                    coroutine.resume_when = () => operation.isDone;
                    break;
                case CustomYieldInstruction instruction:
                    coroutine.resume_when = () => !instruction.keepWaiting;
                    break;
                case IEnumerator nested:
                    Coroutine child = StartCoroutine(coroutine.behaviour, nested);
                    coroutine.resume_when = () => child.finished;
                    break;
            }
        }

        // Coroutines of destroyed behaviours end; those of inactive objects wait.
        private static void RunCoroutines(bool end_of_frame)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.finished) continue;
                if (coroutine.behaviour.is_destroyed)
                {
                    coroutine.finished = true;
                    continue;
                }
                if (!coroutine.behaviour.owner.IsActiveInHierarchy) continue;
                if (coroutine.at_end_of_frame != end_of_frame) continue;
                if (!end_of_frame)
                {
                    if (frame_count < coroutine.resume_frame) continue;
                    try
                    {
                        if (coroutine.resume_when != null && !coroutine.resume_when()) continue;
                    }
                    catch (Exception e)
                    {
                        coroutine.finished = true;
                        Debug.LogException(e);
                        continue;
                    }
                }
                Step(coroutine);
            }
            coroutines.RemoveAll(c => c.finished);
        }

        private sealed class InvokeTimer
        {
            public MonoBehaviour behaviour;
            public MethodInfo method;
            public float next;
            public float rate;
            public bool cancelled;
        }

        internal static void AddInvoke(MonoBehaviour behaviour, string method_name, float delay, float rate)
        {
            MethodInfo method = MonoBehaviour.FindMethod(behaviour.GetType(), method_name);
            if (method == null)
            {
                Debug.LogError("Trying to Invoke method: " + behaviour.GetType().Name + "." + method_name + " couldn't be called.");
                return;
            }
            invokes.Add(new InvokeTimer { behaviour = behaviour, method = method, next = time + delay, rate = rate });
        }

        private static void RunInvokes()
        {
            foreach (InvokeTimer timer in invokes.ToArray())
            {
                if (timer.cancelled || timer.behaviour.is_destroyed)
                {
                    timer.cancelled = true;
                    continue;
                }
                if (time < timer.next) continue;
                if (timer.rate > 0f)
                    timer.next += timer.rate;
                else
                    timer.cancelled = true;
                try
                {
                    timer.method.Invoke(timer.behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
            invokes.RemoveAll(t => t.cancelled);
        }

        /// <summary>The main thread's context: posts and sends become work for the next frame.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly int context_generation;

            public MainThreadContext(int context_generation) { this.context_generation = context_generation; }

            public override void Post(SendOrPostCallback callback, object state)
            {
                FrameLoop.Post(() => callback(state), context_generation);
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                if (OnMainThread)
                {
                    callback(state);
                    return;
                }
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    FrameLoop.Post(() =>
                    {
                        try { callback(state); }
                        finally { done.Set(); }
                    }, context_generation);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() { return this; }
        }
    }

    public static class Time
    {
        /// <summary>Seconds since Host.Init, taken at the start of the frame.</summary>
        public static float time { get { return FrameLoop.time; } }
        /// <summary>Seconds between the start of the last frame and the start of this one.</summary>
        public static float deltaTime { get { return FrameLoop.delta_time; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Write(Text(message)); }
        public static void LogWarning(object message) { Host.Write("warning: " + Text(message)); }
        public static void LogError(object message) { Host.Write("error: " + Text(message)); }

        /// <summary>Writes "exception: Type: message (at the innermost frame)".</summary>
        public static void LogException(Exception exception)
        {
            if (exception == null)
            {
                Host.Write("exception: null");
                return;
            }
            while ((exception is TargetInvocationException || exception is AggregateException) && exception.InnerException != null)
                exception = exception.InnerException;
            string line = "exception: " + exception.GetType().Name + ": " + exception.Message;
            string first_frame = exception.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            if (!string.IsNullOrEmpty(first_frame))
                line += " (" + first_frame + ")";
            Host.Write(line);
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
