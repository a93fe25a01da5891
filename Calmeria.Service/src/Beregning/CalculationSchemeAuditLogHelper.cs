using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using SupportLibrary.Data;
using System.Collections.Generic;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// Helper to initialize audit log before running the calculation.
    /// </summary>
    public static class CalculationSchemeAuditLogHelper
    {
        /// <summary>
        /// Setup audit log for extras
        /// This methods compares the intent about to be stored versus the current db state and produces a audit log
        /// </summary>
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> SetupAuditLogExtras(CalculationSchemeWithListsAuditLogCargo originalCargo, CalculationSchemeWithListsAuditLogCargo modifiedCargo)
        {
            // A missing cargo or list counts as an empty list, so on delete every extra is
            // reported as removed and on create every extra as added.
            var originalList = originalCargo?.CalculationExtraList ?? new RelationCargoList<CalculationExtraCargo>();
            var modifiedList = modifiedCargo?.CalculationExtraList ?? new RelationCargoList<CalculationExtraCargo>();

            // The scheme extra id and weekday bitmap are always logged for an extra, even when
            // unchanged, so each changed entry can be identified.
            var listOptions = new AuditListChangeOptions(AuditLogDataKey.CalculationSchemeExtraUpdated, AuditLogDataKey.CalculationSchemeExtraDeleted, AuditLogDataKey.CalculationSchemeExtraCreated)
            {
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey> { AuditLogDataKey.CalculationSchemeExtraNr, AuditLogDataKey.BerTillNavn }
            };

            return originalList.GetAuditChangesForList(modifiedList, listOptions);
        }

        /// <summary>
        /// Setup audit log for times
        /// This methods compares the intent about to be stored versus the current db state and produces a audit log
        /// </summary>
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> SetupAuditLogTimes(CalculationSchemeWithListsAuditLogCargo originalCargo, CalculationSchemeWithListsAuditLogCargo modifiedCargo)
        {
            // Missing times are treated as an empty list, so a null side yields only added or
            // deleted entries.
            var originalList = originalCargo?.CalculationTimesList ?? new RelationCargoList<CalculationTimesCargo>();
            var modifiedList = modifiedCargo?.CalculationTimesList ?? new RelationCargoList<CalculationTimesCargo>();

            var listOptions = new AuditListChangeOptions(AuditLogDataKey.CalculationSchemeTimesUpdated, AuditLogDataKey.CalculationSchemeTimesDeleted, AuditLogDataKey.CalculationSchemeTimesCreated);

            return originalList.GetAuditChangesForList(modifiedList, listOptions);
        }

        /// <summary>
        /// Setup audit log for zones
        /// This methods compares the intent about to be stored versus the current db state and produces a audit log
        /// </summary>
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> SetupAuditLogZones(CalculationSchemeWithListsAuditLogCargo originalCargo, CalculationSchemeWithListsAuditLogCargo modifiedCargo)
        {
            // Missing zones are treated as an empty list, so a null side yields only added or
            // deleted entries.
            var originalList = originalCargo?.CalculationZonesList ?? new RelationCargoList<CalculationZoneCargo>();
            var modifiedList = modifiedCargo?.CalculationZonesList ?? new RelationCargoList<CalculationZoneCargo>();

            var listOptions = new AuditListChangeOptions(AuditLogDataKey.CalculationSchemeZonesUpdated, AuditLogDataKey.CalculationSchemeZonesDeleted, AuditLogDataKey.CalculationSchemeZonesCreated);

            return originalList.GetAuditChangesForList(modifiedList, listOptions);
        }

        /// <summary>
        /// Setup audit log for roundings
        /// This methods compares the intent about to be stored versus the current db state and produces a audit log
        /// </summary>
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> SetupAuditLogRounding(CalculationSchemeWithListsAuditLogCargo originalCargo, CalculationSchemeWithListsAuditLogCargo modifiedCargo)
        {
            // Missing roundings are treated as an empty list, so a null side yields only added or
            // deleted entries.
            var originalList = originalCargo?.CalculationRoundingList ?? new RelationCargoList<CalculationRoundingCargo>();
            var modifiedList = modifiedCargo?.CalculationRoundingList ?? new RelationCargoList<CalculationRoundingCargo>();

            var listOptions = new AuditListChangeOptions(AuditLogDataKey.CalculationSchemeRoundingUpdated, AuditLogDataKey.CalculationSchemeRoundingDeleted, AuditLogDataKey.CalculationSchemeRoundingCreated);

            return originalList.GetAuditChangesForList(modifiedList, listOptions);
        }

        /// <summary>
        /// Setup audit log for calculation schemes
        /// This methods compares the intent about to be stored versus the current db state and produces a audit log
        /// </summary>
        internal static void SaveCalculationSchemeAuditLogChanges(CalculationSchemeWithListsAuditLogCargo originalCargo, CalculationSchemeWithListsAuditLogCargo modifiedCargo, ITransactionHelper t)
        {
            var auditLogService = new AuditLogService();

            // A null modified cargo means the scheme is being deleted; the original cargo must be
            // non-null in every case, since its CalculationScheme is read below.
            var isDeleting = modifiedCargo == null;

            var originalExtraList = SetupAuditLogExtras(originalCargo, modifiedCargo);
            var originalTimesList = SetupAuditLogTimes(originalCargo, modifiedCargo);
            var originalZonesList = SetupAuditLogZones(originalCargo, modifiedCargo);
            var originalRoundingsList = SetupAuditLogRounding(originalCargo, modifiedCargo);

            // The three event types are picked by whether the scheme is updated, created or
            // deleted; the list diffs are merged into the same entry.
            var options = new AuditObjectChangeOptions(AuditEventType.CalculationSchemeUpdated, AuditEventType.CalculationSchemeCreated, AuditEventType.CalculationSchemeDeleted)
            {
                DataMapsToAdd = new List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>> { originalExtraList, originalRoundingsList, originalTimesList, originalZonesList },
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey> { AuditLogDataKey.CalculationSchemeId, AuditLogDataKey.SchemeName }
            };

            // Passing null as the target records the change as a deletion of the original scheme.
            var changes = isDeleting ?
                originalCargo.CalculationScheme.GetAuditChanges(null, options) :
                originalCargo.CalculationScheme.GetAuditChanges(modifiedCargo.CalculationScheme, options);

            // Nothing is written when neither the scheme nor any of its lists changed.
            if (!changes.HasChanges)
                return;

            // Entries are written under the internal system identity, not the calling user, and
            // inside the caller's transaction.
            var entry = AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(), changes);
            auditLogService.SaveNewLogEntry(entry, t);
        }
    }
}
