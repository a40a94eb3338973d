// Stand-in for UniTask (Cysharp.Threading.Tasks), which no registry here serves. It hands on to
// System.Threading.Tasks: UniTask and UniTask<T> wrap a Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        readonly Task task;

        public UniTask(Task task) => this.task = task;

        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

        /// <summary>
        /// Completes at once when the predicate already holds; otherwise checks it again every
        /// few milliseconds.
        /// </summary>
        public static UniTask WaitUntil(Func<bool> predicate)
        {
            if (predicate())
                return new UniTask(Task.CompletedTask);
            // Unlike UniTask, which checks the predicate once a frame on Unity's player loop, this
            // stub polls it every 10 ms on a thread-pool thread.
            return new UniTask(Task.Run(async () =>
            {
                while (!predicate())
                    await Task.Delay(10);
            }));
        }
    }

    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;

        public UniTask(Task<T> task) => this.task = task;

        /// <summary>
        /// A default UniTask&lt;T&gt; holds no task here, so awaiting it throws; in UniTask it
        /// completes at once with default(T).
        /// </summary>
        public TaskAwaiter<T> GetAwaiter() => task.GetAwaiter();
    }

    public struct UniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> builder;

        public static UniTaskMethodBuilder<T> Create() => new UniTaskMethodBuilder<T> { builder = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult(T result) => builder.SetResult(result);
        public void SetException(Exception exception) => builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
