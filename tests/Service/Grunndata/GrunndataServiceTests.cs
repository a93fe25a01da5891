using System;
using Calmeria.Service.Grunndata;
using NSubstitute;
using SupportLibrary.Data;
using Xunit;

namespace Backend.Tests.Service.Grunndata
{
    public class GrunndataServiceTests
    {
        [Fact]
        public void TheUnauthorizedAbsenceCategoryLookupEndsTheTransactionItOpened()
        {
            var transaction = Substitute.For<ITransactionHelper>();
            transaction.Connection.Returns(_ => throw new NotSupportedException("no database"));
            DataHelper.TransactionHelperForTesting = transaction;
            try
            {
                // With no database here the setting cannot be read; the transaction the lookup
                // opened for itself must still be rolled back and ended.
                Assert.ThrowsAny<Exception>(() => new GrunndataService().GetUnathorizedAbsenceCategory());
                transaction.Received(1).Abort();
                transaction.Received(1).FinalizeTransaction();
            }
            finally
            {
                DataHelper.TransactionHelperForTesting = null;
            }
        }
    }
}
