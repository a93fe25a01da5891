using System;
using System.Data;
using SupportLibrary.Configuration;

namespace SupportLibrary.Data
{
    /// <summary>
    /// Work queued to run in the background once the transaction has completed.
    /// </summary>
    public interface ITransactionHelperBase
    {
        void AddTaskToRunInBackgroundWhenTransactionCompletes(Action action);
    }

    /// <summary>
    /// One database connection with one transaction, handed from call to call. Whoever created the
    /// helper ends it: Abort marks it for rollback, FinalizeTransaction then commits or rolls back.
    /// </summary>
    public interface ITransactionHelper : ITransactionHelperBase, IConfigurable
    {
        IDbConnection Connection { get; }

        IDbTransaction Transaction { get; }

        bool IsAborted { get; }

        void Abort();

        void FinalizeTransaction();

        void FinalRollback();
    }
}
