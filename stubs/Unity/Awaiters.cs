// Stand-in for the third-party async/await helpers for Unity (awaiting yield instructions and web
// requests, WaitForUpdate, WaitForBackgroundThread, WrapErrors, AsIEnumerator), for local runs and
// tests. Like the original they live in the global namespace.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>Awaiting it resumes on the main thread in the next frame; yielding it waits one frame.</summary>
public class WaitForUpdate : CustomYieldInstruction
{
    public override bool keepWaiting { get { return false; } }
}

/// <summary>Awaiting it resumes on a thread-pool thread.</summary>
public class WaitForBackgroundThread
{
    public AwaitExtensions.ThreadPoolAwaiter GetAwaiter()
    {
        return new AwaitExtensions.ThreadPoolAwaiter();
    }
}

public static class AwaitExtensions
{
    /// <summary>Resumes on the main thread once the seconds of game time have passed.</summary>
    public static MainThreadAwaiter GetAwaiter(this WaitForSeconds instruction)
    {
        return new MainThreadAwaiter(continuation => FrameLoop.AfterSeconds(instruction.seconds, continuation));
    }

    /// <summary>Resumes on the main thread in the next frame.</summary>
    public static MainThreadAwaiter GetAwaiter(this WaitForEndOfFrame instruction)
    {
        return new MainThreadAwaiter(FrameLoop.NextFrame);
    }

    /// <summary>Resumes on the main thread in the next frame.</summary>
    public static MainThreadAwaiter GetAwaiter(this WaitForUpdate instruction)
    {
        return new MainThreadAwaiter(FrameLoop.NextFrame);
    }

    /// <summary>Resumes on the main thread once the request is done; the result is the operation.</summary>
    public static OperationAwaiter GetAwaiter(this UnityWebRequestAsyncOperation operation)
    {
        return new OperationAwaiter(operation);
    }

    /// <summary>Logs the task's fault with Debug.LogException when it ends faulted.</summary>
    public static void WrapErrors(this Task task)
    {
        if (task == null) return;
        task.ContinueWith(t =>
        {
            foreach (Exception e in t.Exception.Flatten().InnerExceptions)
                Debug.LogException(e);
        }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
    }

    /// <summary>A coroutine that waits a frame at a time until the task ends, then rethrows its fault.</summary>
    public static IEnumerator AsIEnumerator(this Task task)
    {
        while (!task.IsCompleted)
            yield return null;
        if (task.IsFaulted)
            ExceptionDispatchInfo.Capture(task.Exception.InnerException ?? task.Exception).Throw();
    }

    public sealed class MainThreadAwaiter : INotifyCompletion
    {
        private readonly Action<Action> schedule;

        internal MainThreadAwaiter(Action<Action> schedule) { this.schedule = schedule; }

        public bool IsCompleted { get { return false; } }
        public void OnCompleted(Action continuation) { schedule(continuation); }
        public void GetResult() { }
    }

    public sealed class ThreadPoolAwaiter : INotifyCompletion
    {
        public bool IsCompleted { get { return false; } }
        public void OnCompleted(Action continuation) { ThreadPool.QueueUserWorkItem(_ => continuation()); }
        public void GetResult() { }
    }

    public sealed class OperationAwaiter : INotifyCompletion
    {
        private readonly UnityWebRequestAsyncOperation operation;

        internal OperationAwaiter(UnityWebRequestAsyncOperation operation) { this.operation = operation; }

        public bool IsCompleted { get { return operation.isDone; } }
        public void OnCompleted(Action continuation) { operation.WhenDone(continuation); }
        public UnityWebRequestAsyncOperation GetResult() { return operation; }
    }
}
