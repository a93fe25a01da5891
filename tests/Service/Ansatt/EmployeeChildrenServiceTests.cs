/*
 * Checks that saving and deleting children for employee id int.MinValue each finish the
 * transaction they open. OwnTransaction.Run supplies a substitute transaction that records these
 * calls.
 */
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Service.Ansatt;
using NSubstitute;
using Xunit;

namespace Backend.Tests.Service.Ansatt
{
    public class EmployeeChildrenServiceTests
    {
        [Fact]
        public void SavingOrDeletingForTheEmptyEmployeeIdEndsTheTransactionItOpened()
        {
            var service = new EmployeeChildrenService();

            var transaction = OwnTransaction.Run(() =>
            {
                service.SaveEmployeeChildrens(int.MinValue, new RelationCargoList<EmployeeChildrenCargo>());
                service.DeleteEmployeeChildren(int.MinValue);
            });

            transaction.DidNotReceive().Abort();
            // Two calls were made inside Run, so two finalizations are expected: one for the save
            // and one for the delete.
            transaction.Received(2).FinalizeTransaction();
        }
    }
}
