using System;
using System.Data;
using System.Xml;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Service.Ansatt;
using SupportLibrary.Data;
using Xunit;

namespace Backend.Tests.Service.Ansatt
{
    public class EmployeeChildrenServiceTests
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
        public void SavingOrDeletingForTheEmptyEmployeeIdEndsTheTransactionItOpened()
        {
            var transaction = new CountingTransaction();
            DataHelper.TransactionHelperForTesting = transaction;
            try
            {
                var service = new EmployeeChildrenService();

                service.SaveEmployeeChildrens(int.MinValue, new RelationCargoList<EmployeeChildrenCargo>());
                service.DeleteEmployeeChildren(int.MinValue);

                Assert.False(transaction.IsAborted);
                Assert.Equal(2, transaction.Finalized);
            }
            finally
            {
                DataHelper.TransactionHelperForTesting = null;
            }
        }
    }
}
