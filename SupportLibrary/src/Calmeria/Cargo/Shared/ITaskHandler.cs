using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Calmeria.Cargo.Shared
{
    /// <summary>
    /// Runs work as tasks: DefaultTaskHandler on the task pool, SerializedTaskHandler one after
    /// another on the calling thread.
    /// </summary>
    public interface ITaskHandler
    {
        Task StartNew(Action action);

        void WaitAll(List<Task> tasks);

        void ParallelForeach<T>(List<T> list, Action<T> action, CancellationToken? cancellationToken = null);

        void RunActionInBackground(Action action);
    }
}
