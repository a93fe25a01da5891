using System;
using NSubstitute;
using SupportLibrary.Data;

namespace Backend.Tests.Service
{
    internal static class OwnTransaction
    {
        /// <summary>
        /// Runs the call with a transaction that has no database behind it standing in for the one
        /// the service opens itself, and returns that transaction.
        /// </summary>
        internal static ITransactionHelper Run(Action call)
        {
            var transaction = Substitute.For<ITransactionHelper>();
            transaction.Connection.Returns(_ => throw new NotSupportedException("no database"));
            DataHelper.TransactionHelperForTesting = transaction;
            try
            {
                call();
            }
            finally
            {
                DataHelper.TransactionHelperForTesting = null;
            }
            return transaction;
        }
    }
}
