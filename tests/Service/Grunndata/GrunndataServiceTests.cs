using System;
using Calmeria.Service.Grunndata;
using NSubstitute;
using Xunit;

namespace Backend.Tests.Service.Grunndata
{
    public class GrunndataServiceTests
    {
        [Fact]
        public void TheUnauthorizedAbsenceCategoryLookupEndsTheTransactionItOpened()
        {
            // With no database here the setting cannot be read; the transaction the lookup
            // opened for itself must still be rolled back and ended.
            var transaction = OwnTransaction.Run(() => Assert.ThrowsAny<Exception>(() => new GrunndataService().GetUnathorizedAbsenceCategory()));

            transaction.Received(1).Abort();
            transaction.Received(1).FinalizeTransaction();
        }

        [Fact]
        public void ListingNoCategoriesEndsTheTransactionItOpened()
        {
            var transaction = OwnTransaction.Run(() => Assert.Empty(new GrunndataService().ListCategoriesInList(new int[0])));

            transaction.DidNotReceive().Abort();
            transaction.Received(1).FinalizeTransaction();
        }
    }
}
