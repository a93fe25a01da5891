/*
 * Persists online reply messages through OnlineReplySqlDB, reading them by a list of reply types
 * and saving them by replacing each type's stored entry. Each public method forwards to an
 * internal overload with a null transaction. Each internal overload gets its working transaction
 * from DataHelper.GetTransactionObject. When the caller passes null, the method owns that
 * transaction: it aborts it on an exception and finalizes it in the finally block, so on failure
 * both run. When the caller passes its own transaction, neither is called here, and commit or
 * rollback stays with the caller.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.DataCollection;
using Calmeria.DataAccess.DataCollection;

namespace Calmeria.Service.DataCollection
{
    /// <summary>
    /// Handles persistence of online reply messages (OnlineReply) data.
    /// </summary>
    public class OnlineReplyService : AbstractService
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(OnlineReplyService));

        public OnlineReplyService()
        {
            _log.TraceEntry();
            _log.TraceExit();
        }

        /// <summary>
        /// Get online reply message(s).
        /// </summary>
        /// <param name="type">Reply type.</param>
        /// <returns>An OnlineReply cargo list with reply message(s).</returns>
        public List<OnlineReplyCargo> GetOnlineReply(List<string> type)
        {
            return GetOnlineReply(type, null);
        }

        /// <summary>
        /// Lets other services in the assembly run the read inside their own transaction; the type
        /// list goes to the data layer as is.
        /// </summary>
        internal List<OnlineReplyCargo> GetOnlineReply(List<string> type, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { type, transaction });
            ITransactionHelper trxh = DataHelper.GetTransactionObject(transaction);

            List<OnlineReplyCargo> result;

            try
            {
                OnlineReplySqlDB dataBaseObject = new OnlineReplySqlDB();
                result = dataBaseObject.GetOnlineReply(type, trxh);
            }
            catch (Exception ex)
            {
                _log.TraceCatch(ex);
                if (transaction == null)
                {
                    trxh.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trxh.FinalizeTransaction();
                }
            }
            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///  Save online reply messages.
        /// </summary>
        /// <param name="cargoList">OnlineReply cargos to save.</param>
        public void SaveOnlineReply(List<OnlineReplyCargo> cargoList)
        {
            this.SaveOnlineReply(cargoList, null);
        }

        internal void SaveOnlineReply(List<OnlineReplyCargo> cargoList, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { cargoList, transaction });
            ITransactionHelper trxh = DataHelper.GetTransactionObject(transaction);

            try
            {
                OnlineReplySqlDB dataBaseObject = new OnlineReplySqlDB();

                // An empty list does no database work, yet an owned transaction is still
                // finalized. A null list throws inside the try, so an owned transaction is aborted
                // first.
                if (cargoList.Count > 0)
                {
                    foreach (OnlineReplyCargo OnlineReplyCargoItem in cargoList)
                    {
                        // Deleting by RegistrationType before inserting replaces the stored reply
                        // of that type. In the other order the delete would also remove the new
                        // row. Two cargos with the same type in one list leave only the later one.
                        dataBaseObject.DeleteOnlineReply(OnlineReplyCargoItem.RegistrationType, trxh);
                        dataBaseObject.NewOnlineReply(OnlineReplyCargoItem, trxh);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.TraceCatch(ex);
                if (transaction == null)
                {
                    trxh.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trxh.FinalizeTransaction();
                }
            }
            _log.TraceExit();
        }
    }
}
