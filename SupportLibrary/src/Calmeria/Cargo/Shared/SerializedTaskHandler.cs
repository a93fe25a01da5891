/*
 * Runs the same handler operations one after another on the calling thread. StartNew only creates
 * and records unstarted tasks, so they run later, in the order they were added, when WaitAll is
 * called. Callers must therefore call StartNew first and WaitAll afterwards for the work to
 * happen.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Shared
{
    public class SerializedTaskHandler : ITaskHandler
    {
        private List<Task> _tasks = new List<Task>();

        public Task StartNew(Action action)
        {
            var cancellationToken = AsyncContextUsageHelper.GetCancellationTokenOrDefaultFromContext();
            // Created without starting; the work does not run until WaitAll calls
            // RunSynchronously.
            var task = new Task(action, cancellationToken);
            _tasks.Add(task);

            return task;
        }

        public void WaitAll(List<Task> tasks)
        {
            // A null or empty argument falls back to the tasks recorded by StartNew.
            List<Task> taskList = !tasks.IsNullOrEmpty() ? tasks : _tasks;
            var cancellationToken = AsyncContextUsageHelper.GetCancellationTokenOrDefaultFromContext();

            foreach (var task in taskList)
            {
                cancellationToken.ThrowIfCancellationRequested();
                task.RunSynchronously();
            }
            // Each task has already finished here; this call rethrows any task failures as an
            // AggregateException.
            Task.WaitAll(taskList.ToArray(), cancellationToken);
            // Empties the recorded tasks so the next WaitAll does not run them again.
            _tasks.Clear();
        }

        public void ParallelForeach<T>(List<T> list, Action<T> action, CancellationToken? cancellationToken = null)
        {
            foreach (var item in list)
            {
                // Only a token passed in is checked; unlike the default handler, the async context
                // is not consulted.
                cancellationToken?.ThrowIfCancellationRequested();
                action.Invoke(item);
            }
        }

        public void RunActionInBackground(Action action)
        {
            var cancellationToken = AsyncContextUsageHelper.GetCancellationTokenOrDefaultFromContext();
            cancellationToken.ThrowIfCancellationRequested();
            action.Invoke();
        }
    }
}
