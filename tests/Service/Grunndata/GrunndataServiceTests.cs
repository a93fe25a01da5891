using System;
using System.Data;
using System.Xml;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using Xunit;

namespace Backend.Tests.Service.Grunndata
{
    public class GrunndataServiceTests
    {
        /// <summary>
        /// A transaction with no database behind it that counts how often it is finalized.
        /// </summary>
        private class CountingTransaction : ITransactionHelper
        {
            public int Finalized;
            public IDbConnection Connection => throw new NotSupportedException("no database");
            public IDbTransaction Transaction => throw new NotSupportedException("no database");
            public bool IsAborted { get; private set; }
            public void Abort() => IsAborted = true;
            public void FinalizeTransaction() => Finalized++;
            public void FinalRollback() { }
            public void AddTaskToRunInBackgroundWhenTransactionCompletes(Action action) { }
            public void LoadConfiguration(XmlNode configurationNode) { }
        }

        [Fact]
        public void TheUnauthorizedAbsenceCategoryLookupEndsTheTransactionItOpened()
        {
            var transaction = new CountingTransaction();
            DataHelper.TransactionHelperForTesting = transaction;
            try
            {
                // With no database here the setting cannot be read; the transaction the lookup
                // opened for itself must still be rolled back and ended.
                Assert.ThrowsAny<Exception>(() => new GrunndataService().GetUnathorizedAbsenceCategory());
                Assert.True(transaction.IsAborted);
                Assert.Equal(1, transaction.Finalized);
            }
            finally
            {
                DataHelper.TransactionHelperForTesting = null;
            }
        }
    }
}
