/*
 * Loads calculation scheme selection items from the SQL listing layer, either a page for the
 * current user or a single scheme by id. Each public overload passes a null transaction to an
 * internal overload that also takes the caller's transaction, so a lookup can run inside work
 * already in progress. The single-scheme lookup builds one-row loading options and reuses the
 * listing path.
 */
using Calmeria.Cargo.Beregning.SchemeListing;
using Calmeria.DataAccess.Beregning;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Beregning.SchemeListing
{
    [Log]
    public class CalculationSchemeListingService:AbstractService
    {
        public static CalculationSchemeSelectionItem GetSchemeModel(int schemeId) => GetSchemeModel(schemeId, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static CalculationSchemeSelectionItem GetSchemeModel(int schemeId, ITransactionHelper? transaction)
        {
            // Asks for at most one row, starting at offset 0, ordered by scheme number, filtered on the scheme id
            // column by the id as text; the final true is taken as GetById, which skips the
            // per-user filter.
            var selections = ListCalculationSchemeSelectionItemPartsForUser(new CalculationSchemeLoadingOptions(
                true,
                1,
                0,
                SchemeOrderType.Number,
                schemeId.ToString(),
                true
            )
            { FilterByColumn = CalculationSchemeTableColumns.SchemeId }, transaction);

            // If no scheme matches the id, the list is empty and the default value is returned
            // instead of an exception.
            return selections.FirstOrDefault();
        }

        public static List<CalculationSchemeSelectionItem> ListCalculationSchemeSelectionItemPartsForUser(
            CalculationSchemeLoadingOptions options
        ) => ListCalculationSchemeSelectionItemPartsForUser(options, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static List<CalculationSchemeSelectionItem> ListCalculationSchemeSelectionItemPartsForUser(
            CalculationSchemeLoadingOptions options, ITransactionHelper? transaction
        )
        {
            // The wrapper gets the caller's transaction, or null from the public overloads, and
            // the query runs on the t it supplies.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // When GetById is set, as in GetSchemeModel, no user id is passed; otherwise the
                // current audit identity supplies it.
                var brukerId = options.GetById ? default(string) : AuditLogService.GetIdentity().BrukerId;
                return CalculationSchemeListingSqlDb.ListCalculationSchemeSelectionsForUser(brukerId, options, t);
            });
        }
    }
}
