/*
 * Handles the reports category of external links by keeping one read-only Reports funksjon in the
 * Management module alongside each link. A link must start with an allowed scheme before it is
 * created or updated. Creating a link adds a funksjon and stores a reference between the two;
 * renaming a link renames its funksjon. Deletion is refused while funksjon permissions still exist
 * for the link; otherwise the reference is removed before the funksjon itself. Each step runs
 * inside the transaction it is given.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using System.Linq;

namespace Calmeria.Service.Konfigurasjon
{
    public class ReportsLinkCategoryProcessor : LinkCategoryProcessor
    {
        /// <summary>
        /// Module, type and read-only flag are passed unchanged on every create and update so the
        /// funksjon keeps the same settings.
        /// </summary>
        private const Moduls FunksjonModul = Moduls.Management;
        private const FunksjonType FunctionType = FunksjonType.Reports;
        private const bool IsFunksjonReadOnly = true;

        private readonly ExternalLinkSqlDB _sql;
        private readonly GrunndataService _gs;

        //Only links which start with these will be allowed
        private static readonly string[] LinkPrefixWhitelist = new[]
        {
            "ftp://",
            "http://",
            "https://"
        };

        public ReportsLinkCategoryProcessor(ExternalLinkSqlDB sql, GrunndataService gs)
        {
            _sql = sql;
            _gs = gs;
        }

        protected override string LinkCategoryId => "reports";

        /// <summary>
        /// The created link must already carry an ExternalLinkId, since the reference is stored
        /// against it.
        /// </summary>
        protected override void ProcessCreatedImpl(ExternalLinkCargo createdLink, ITransactionHelper transaction)
        {
            ThrowIfLinkNotValid(createdLink.Link);

            var nyFunksjonNr = _gs.CreateFunksjon(
                GetFunksjonNameForReport(createdLink.Name),
                IsFunksjonReadOnly,
                FunksjonModul,
                FunctionType,
                transaction);

            _sql.CreateReferenceBetweenExternalLinkAndFunksjon(
                createdLink.ExternalLinkId.Value,
                nyFunksjonNr,
                transaction);
        }

        protected override void ProcessUpdatedImpl(ExternalLinkCargo previousLink, ExternalLinkCargo updatedLink, ITransactionHelper transaction)
        {
            ThrowIfLinkNotValid(updatedLink.Link);

            // The funksjon name follows the link name, so it is touched only when the name
            // changes.
            if(updatedLink.Name != previousLink.Name)
            {
                var funksjonNr = _sql.GetFunksjonNrForExternalLink(updatedLink.ExternalLinkId.Value, transaction);
                _gs.UpdateFunksjon(funksjonNr,
                    GetFunksjonNameForReport(updatedLink.Name),
                    IsFunksjonReadOnly,
                    FunksjonModul,
                    FunctionType,
                    transaction);
            }
        }

        protected override void ProcessDeletingImpl(ExternalLinkCargo linkToBeDeleted, ITransactionHelper transaction)
        {
            // Any permission count above zero blocks the deletion and throws before anything is
            // removed.
            if (_sql.GetAppliedPermissionsCountForExternalLink(linkToBeDeleted.ExternalLinkId.Value, transaction) > 0)
            {
                throw new ExternalLinkInUseException(linkToBeDeleted, "There are still some existing funksjon permissions for external link in brukergruppefunksjons table which prohibit the deletion of this link.")
                {
                    ResourceName = "WinTidFM_ExternalLinks_ExternalLinkInUse"
                };
            }

            var funksjonNr = _sql.GetFunksjonNrForExternalLink(linkToBeDeleted.ExternalLinkId.Value, transaction);
            // The reference is removed before the funksjon it points to is deleted.
            _sql.DeleteReferenceBetweenExternalLinkAndFunksjon(linkToBeDeleted.ExternalLinkId.Value, transaction);
            _gs.DeleteFunksjon(funksjonNr, transaction);
        }

        private string GetFunksjonNameForReport(string reportName)
        {
            return reportName;
        }
    
        private void ThrowIfLinkNotValid(string link)
        {
            if(!LinkPrefixWhitelist.Any(prefix => link.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))) {
                throw new WinTidApplicationException(string.Concat("Potentially dangerous link caught: ", link, ". Consider updating whitelist if needed."));

            }
        }
    }
}
