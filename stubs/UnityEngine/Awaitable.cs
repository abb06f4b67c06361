// Stand-in for the Unity engine's Awaitable: an awaitable that completes on a later frame of the loop,
// usable as the return type of an async method, whose continuations run on the frame loop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Each call makes a new instance that can be awaited any number of times, unlike the engine's
    /// Awaitable, whose instances are pooled and may be awaited only once.
    /// </summary>
    [AsyncMethodBuilder(typeof(AwaitableMethodBuilder))]
    public class Awaitable
    {
        readonly List<Action> continuations = new();
        bool completed;
        Exception exception;

        public static Awaitable NextFrameAsync() => WaitForSecondsAsync(0);

        public static Awaitable WaitForSecondsAsync(float seconds)
        {
            var awaitable = new Awaitable();
            Engine.Schedule(() => awaitable.Complete(null), seconds);
            return awaitable;
        }

        internal void Complete(Exception error)
        {
            completed = true;
            exception = error;
            // An exception nobody awaits is logged, as the engine does.
            if (error != null && continuations.Count == 0) Debug.LogException(error);
            foreach (Action continuation in continuations) continuation();
            continuations.Clear();
        }

        public Awaiter GetAwaiter() => new(this);

        public readonly struct Awaiter : INotifyCompletion
        {
            readonly Awaitable awaitable;
            internal Awaiter(Awaitable awaitable) { this.awaitable = awaitable; }
            public bool IsCompleted => awaitable.completed;
            public void OnCompleted(Action continuation)
            {
                if (awaitable.completed) continuation();
                else awaitable.continuations.Add(continuation);
            }
            public void GetResult()
            {
                if (awaitable.exception != null) throw awaitable.exception;
            }
        }
    }

    public sealed class AwaitableMethodBuilder
    {
        IAsyncStateMachine machine;
        public Awaitable Task { get; } = new();
        public static AwaitableMethodBuilder Create() => new();
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) => machine = stateMachine;
        public void SetResult() => Task.Complete(null);
        public void SetException(Exception exception) => Task.Complete(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            machine ??= stateMachine;
            awaiter.OnCompleted(machine.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            AwaitOnCompleted(ref awaiter, ref stateMachine);
    }
}
