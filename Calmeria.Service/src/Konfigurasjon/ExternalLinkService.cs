/*
 * Lists, saves and deletes external links through ExternalLinkSqlDB, and sends each create, update
 * or delete to a chain of LinkCategoryProcessor objects so category-specific work runs in the same
 * transaction as the row change. Each public method calls an internal overload with a null
 * transaction, and the internal overloads accept a caller's transaction so several operations can
 * share one. When no transaction is passed, the method owns the one it gets from DataHelper: it
 * aborts it on an exception and finalizes it in finally. A transaction the caller supplied is left
 * for the caller to end. The processor chain matches on LinkCategoryId, so at most one processor
 * acts on any event.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Konfigurasjon
{
    public class ExternalLinkService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExternalLinkService));

        private readonly ExternalLinkSqlDB _sql;
        /// <summary>
        /// Head of the processor chain. Every event enters here and is forwarded until a processor
        /// whose category matches the link handles it.
        /// </summary>
        private readonly LinkCategoryProcessor _processorChainOfCommand;

        /// <summary>
        /// Builds the chain with a ReportsLinkCategoryProcessor at its head and gives it this
        /// service's ExternalLinkSqlDB instance, so the processor and the service use the same data
        /// access object.
        /// </summary>
        public ExternalLinkService()
        {
            _sql = new ExternalLinkSqlDB();
            _processorChainOfCommand = new ReportsLinkCategoryProcessor(_sql, new GrunndataService());
        }

        internal List<ExternalLinkCargo> ListExternalLinks(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // Passes a null category id to the category query, so the result is whatever that
            // query returns when it has no category value.
            var links = ListExternalLinks((sql, t) => sql.ListExternalLinksByLinkCategory(null, t), transaction);
            Log.TraceExit(links);
            return links;
        }

        public List<ExternalLinkCargo> ListExternalLinks()
        {
            return ListExternalLinks(null);
        }

        public List<ExternalLinkCargo> ListExternalLinksByLinkCategory(string linkCategoryId)
        {
            return ListExternalLinksByLinkCategory(linkCategoryId, null);
        }

        internal List<ExternalLinkCargo> ListExternalLinksByLinkCategory(string linkCategoryId, ITransactionHelper transaction)
        {
            Log.TraceEntry(linkCategoryId, transaction);
            var links = ListExternalLinks(
                (sql, t) => sql.ListExternalLinksByLinkCategory(linkCategoryId, t), 
                transaction);
            Log.TraceExit(links);
            return links;
        }

        public List<ExternalLinkCargo> ListManagerExternalLinksByCategory(string managerId, string linkCategoryId)
        {
            return ListManagerExternalLinksByCategory(managerId, linkCategoryId, null);
        }

        internal List<ExternalLinkCargo> ListManagerExternalLinksByCategory(string managerId, string linkCategoryId, ITransactionHelper transaction)
        {
            Log.TraceEntry(managerId, linkCategoryId, transaction);
            var links = ListExternalLinks(
                (sql, t) => sql.ListManagerExternalLinksByCategoryAndManager(managerId, linkCategoryId, t),
                transaction);
            Log.TraceExit(links);
            return links;
        }

        /// <summary>
        /// Shared runner for the list methods. The delegate receives this service's _sql and the
        /// transaction in effect, so each caller only chooses which query to run. An exception from
        /// the delegate is logged and rethrown after an owned transaction is aborted.
        /// </summary>
        internal List<ExternalLinkCargo> ListExternalLinks(Func<ExternalLinkSqlDB, ITransactionHelper, List<ExternalLinkCargo>> dataAccess, ITransactionHelper transaction)
        {
            var cargos = new List<ExternalLinkCargo>();
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                cargos = dataAccess(_sql, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed to list external links.", e);
                // Only an owned transaction is aborted here. The finally block still calls
                // FinalizeTransaction on it afterwards.
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            return cargos;
        }

        public void SaveExternalLink(ExternalLinkCargo externalLink)
        {
            SaveExternalLink(externalLink, null);
        }

        /// <summary>
        /// For a new link the row is inserted first and the returned id is stored on the cargo, so
        /// ProcessCreated sees the link with its id. An existing link must carry an ExternalLinkId,
        /// because its Value is read.
        /// </summary>
        internal void SaveExternalLink(ExternalLinkCargo externalLink, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLink, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                if (externalLink.IsNew)
                {
                    externalLink.ExternalLinkId = _sql.CreateExternalLink(externalLink, t);
                    _processorChainOfCommand.ProcessCreated(externalLink, t);
                }
                else
                {
                    // The stored version is read before the update so the processors get the old
                    // values. Reading it after UpdateExternalLink would return the row that was
                    // just changed.
                    var previousLink = _sql.GetExternalLink(externalLink.ExternalLinkId.Value, t);
                    _sql.UpdateExternalLink(externalLink, t);
                    // A category change is handled as a delete from the old category plus a create
                    // in the new one, so the processor for each category sees the event it needs.
                    // Example: moving a link from category A to B sends ProcessDeleting with the A
                    // version, then ProcessCreated with the B version. If the category is
                    // unchanged, only ProcessUpdated runs.
                    if (previousLink.LinkCategoryId != externalLink.LinkCategoryId)
                    {
                        _processorChainOfCommand.ProcessDeleting(previousLink, t);
                        _processorChainOfCommand.ProcessCreated(externalLink, t);
                    }
                    else
                    {
                        _processorChainOfCommand.ProcessUpdated(previousLink, externalLink, t);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch($"Failed to save external link: {externalLink}", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public void DeleteExternalLink(ExternalLinkCargo externalLink)
        {
            DeleteExternalLink(externalLink, null);
        }

        internal void DeleteExternalLink(ExternalLinkCargo externalLink, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalLink, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A link that was never saved has no row, so nothing is deleted and no processor
                // is called.
                if (!externalLink.IsNew)
                {
                    // Processors run before the row is removed and use the same transaction t.
                    // When this method owns t, an exception from either step leads to Abort.
                    _processorChainOfCommand.ProcessDeleting(externalLink, t);
                    _sql.DeleteExternalLink(externalLink.ExternalLinkId.Value, t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch($"Failed to delete external link: {externalLink}", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }
    }
}

namespace Calmeria.Service.Konfigurasjon
{
    /// <summary>
    /// Chain of responsibility over link categories. Each subclass supplies one LinkCategoryId and
    /// overrides the hooks it needs. An event is handled by the first processor whose category
    /// equals the link's and is not passed further. If none matches, the null _next of the last
    /// processor ends the walk and nothing happens. Category ids are compared with string equality,
    /// which is ordinal and case-sensitive.
    /// </summary>
    public abstract class LinkCategoryProcessor
    {
        private LinkCategoryProcessor _next;

        /// <summary>
        /// Returns the argument rather than this, so a chain is built left to right:
        /// a.Chain(b).Chain(c) links a to b and b to c. Calling it again on the same processor
        /// replaces that processor's successor.
        /// </summary>
        public LinkCategoryProcessor Chain(LinkCategoryProcessor next) {
            _next = next;
            return next;
        }

        protected abstract string LinkCategoryId { get; }

        public void ProcessCreated(ExternalLinkCargo link, ITransactionHelper transaction) {
            if (link.LinkCategoryId == LinkCategoryId) {
                ProcessCreatedImpl(link, transaction);
                return;
            }
            _next?.ProcessCreated(link, transaction);
        }

        /// <summary>
        /// Routing uses the updated link's category. SaveExternalLink only calls this when the old
        /// and new categories are equal.
        /// </summary>
        public void ProcessUpdated(ExternalLinkCargo previousLink, ExternalLinkCargo updatedLink, ITransactionHelper transaction) {
            if (updatedLink.LinkCategoryId == LinkCategoryId) {
                ProcessUpdatedImpl(previousLink, updatedLink, transaction);
                return;
            }
            _next?.ProcessUpdated(previousLink, updatedLink, transaction);
        }

        public void ProcessDeleting(ExternalLinkCargo link, ITransactionHelper transaction) {
            if (link.LinkCategoryId == LinkCategoryId) {
                ProcessDeletingImpl(link, transaction);
                return;
            }
            _next?.ProcessDeleting(link, transaction);
        }

        /// <summary>
        /// The default hooks do nothing. A processor that matches a category but has no override
        /// for an event still stops that event from reaching later processors.
        /// </summary>
        protected virtual void ProcessCreatedImpl(ExternalLinkCargo createdLink, ITransactionHelper transaction) { }

        protected virtual void ProcessUpdatedImpl(ExternalLinkCargo previousLink, ExternalLinkCargo updatedLink, ITransactionHelper transaction) { }

        protected virtual void ProcessDeletingImpl(ExternalLinkCargo linkToBeDeleted, ITransactionHelper transaction) { }
    }
}
