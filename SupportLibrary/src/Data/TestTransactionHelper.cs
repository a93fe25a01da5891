/*
 * Forwards connection, transaction and abort to the transaction helper taken from DataFactory. It
 * keeps its own stack of completion actions, inherited from TransactionHelperBase and handed to a
 * SerializedTaskHandler. Abort must come before FinalizeTransaction to stop those actions from
 * running.
 */
using System.Data;
using System.Xml;
using Calmeria.Cargo.Shared;

namespace SupportLibrary.Data
{
    public partial class TestTransactionHelper : TransactionHelperBase, ITransactionHelper
    {
        private readonly ITransactionHelper transactionHelper;

        public TestTransactionHelper() : base(new SerializedTaskHandler())
        {
            DataFactory dataFactory = DataFactory.GetInstance();
            this.transactionHelper = dataFactory.TransactionHelperInstance();
        }

        public IDbConnection Connection => this.transactionHelper.Connection;

        public bool IsAborted { get; set; }

        public IDbTransaction Transaction => this.transactionHelper.Transaction;

        public void Abort()
        {
            this.IsAborted = true;
            this.transactionHelper.Abort();
        }

        public void FinalizeTransaction()
        {
            if (!this.IsAborted)
            {
                base.OnTransactionCompletion();
            }
        }

        public void FinalRollback()
        {
            // Reads Transaction from the inner helper on each call, so that helper must hold an
            // open transaction at this point.
            this.transactionHelper.Transaction.Rollback();
        }

        public void LoadConfiguration(XmlNode configurationNode)
        {
            //nothing to configurat
        }
    }
}
