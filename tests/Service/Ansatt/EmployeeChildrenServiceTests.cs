using System;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Service.Ansatt;
using NSubstitute;
using SupportLibrary.Data;
using Xunit;

namespace Backend.Tests.Service.Ansatt
{
    public class EmployeeChildrenServiceTests
    {
        [Fact]
        public void SavingOrDeletingForTheEmptyEmployeeIdEndsTheTransactionItOpened()
        {
            var transaction = Substitute.For<ITransactionHelper>();
            DataHelper.TransactionHelperForTesting = transaction;
            try
            {
                var service = new EmployeeChildrenService();

                service.SaveEmployeeChildrens(int.MinValue, new RelationCargoList<EmployeeChildrenCargo>());
                service.DeleteEmployeeChildren(int.MinValue);

                transaction.DidNotReceive().Abort();
                transaction.Received(2).FinalizeTransaction();
            }
            finally
            {
                DataHelper.TransactionHelperForTesting = null;
            }
        }
    }
}
