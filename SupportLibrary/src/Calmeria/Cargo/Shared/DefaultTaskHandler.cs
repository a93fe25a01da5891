/*
 * Runs work on the thread pool and blocks on it, taking the cancellation token from the async
 * context or falling back to CancellationToken.None when the context has none. ParallelForeach
 * uses a token passed by the caller first and reads the context only when none is passed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Shared
{
    public class DefaultTaskHandler : ITaskHandler
    {
        public Task StartNew(Action action)
        {
            var cancellationToken = AsyncContextUsageHelper.GetCancellationTokenOrDefaultFromContext();
            // The token only stops the task if it is cancelled before the task starts; an action
            // that is already running is not interrupted.
            return Task.Factory.StartNew(action, cancellationToken);
        }

        public void WaitAll(List<Task> tasks)
        {
            var cancellationToken = AsyncContextUsageHelper.GetCancellationTokenOrDefaultFromContext();
            Task.WaitAll(tasks.ToArray(), cancellationToken);
        }

        public void ParallelForeach<T>(List<T> list, Action<T> action, CancellationToken? cancellationToken = null)
        {
            var options = new ParallelOptions
            {
                CancellationToken = cancellationToken ?? AsyncContextUsageHelper.GetCancellationTokenOrDefaultFromContext(),
            };
            
            Parallel.ForEach(list, options, action);
        }

        public void RunActionInBackground(Action action)
        {
            // The returned task is discarded, so callers have no handle to wait on or observe.
            StartNew(action);
        }
    }
}
