/*
 * Collects actions registered during a transaction. On completion it hands each action to the task
 * handler given at construction, logs any failed hand-off and then empties the stack.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using SupportLibrary.Logging;

namespace SupportLibrary.Data
{
    public class TransactionHelperBase : ITransactionHelperBase
    {
        public ConcurrentStack<Action> ActionMap { get; set; } = new ConcurrentStack<Action>();
        private readonly Calmeria.Cargo.Shared.ITaskHandler _taskHandler;

        public TransactionHelperBase(Calmeria.Cargo.Shared.ITaskHandler taskHandler)
        {
            _taskHandler = taskHandler;
        }

        public void AddTaskToRunInBackgroundWhenTransactionCompletes(Action action)
        {
            ActionMap.Push(action);
        }

        /// <summary>
        /// Works on a ToList snapshot, which lists the last pushed action first, so actions are
        /// handed over in reverse order of registration. Any action pushed during the loop is not
        /// in the snapshot but is still removed by the final Clear.
        /// </summary>
        [Log]
        protected void OnTransactionCompletion()
        {
            // Execute tasks when the transaction is completed
            foreach (Action act in ActionMap.ToList())
            {
                try
                {
                    _taskHandler.RunActionInBackground(act);
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown by the hand-off itself land here, and one failure
                    // does not stop the remaining actions.
                    _log.TraceCatch("Failed running an action", ex);
                }
            }

            // Empty task stack
            ActionMap.Clear();
        }
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(TransactionHelperBase));
    }
}
