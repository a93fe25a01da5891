/*
 * Handles listing, reading, saving and deleting location records, running each database step
 * through DataHelper.TransactionWrapper. Each public method calls its internal overload with a
 * null transaction; the internal overloads take an ITransactionHelper so other code can run these
 * steps inside its own transaction. Saves and deletes write through LocationSqlDB and then log an
 * audit entry with the same transaction, built by comparing the stored record with the new values.
 */
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Enhet;
using Calmeria.DataAccess.Enhet;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Enhet
{
    [Log]
    public class LocationService
    {
        /// <summary>
        /// One data-access instance per service instance, shared by every method.
        /// </summary>
        private readonly LocationSqlDB _locationSqlDb = new LocationSqlDB();

        public List<LocationCargo> ListLocations()
        {
            return ListLocations(null);
        }

        internal List<LocationCargo> ListLocations(ITransactionHelper transaction)
        {
            var locations = new List<LocationCargo>();
            // The lambda assigns the captured local instead of returning a value, so the list
            // built here is only what is returned if the lambda does not replace it.
            DataHelper.TransactionWrapper(transaction, t => locations = _locationSqlDb.ListLocations(t));
            return locations;
        }

        public LocationCargo GetLocationById(int locationId)
        {
            return GetLocationById(locationId, null);
        }

        internal LocationCargo GetLocationById(int locationId, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _locationSqlDb.GetLocationById(locationId, t));
        }

        public int SaveLocation(LocationCargo location)
        {
            return SaveLocation(location, null);
        }

        internal int SaveLocation(LocationCargo location, ITransactionHelper transaction)
        {
            // Trimming runs before validation so whitespace-only values become empty and fail the
            // checks. Lengths are then measured on trimmed text, e.g. "  Hall  " becomes "Hall",
            // length 4.
            TrimUserInputs(location);
            ValidateUserInputs(location);

            LocationCargo originalCargo = null;
            // Keeps the existing id for updates; for new records it is replaced by the id
            // AddLocation returns, so callers always receive the stored id.
            var locationId = location.LocationId;

            return DataHelper.TransactionWrapper(transaction, t =>
            {
                if (location.IsNew)
                {
                    locationId = _locationSqlDb.AddLocation(location, t);
                }
                else
                {
                    // The stored record must be read before the update; reading it afterwards
                    // would return the new values and the audit diff would find nothing.
                    originalCargo = GetLocationById(location.LocationId, t);
                    _locationSqlDb.UpdateLocation(location, t);
                }

                // For new records originalCargo is still null, so the audit compares nothing with
                // the new values.
                SaveLocationAuditLogChanges(originalCargo, location, t);

                return locationId;
            });
        }

        public void DeleteLocation(int locationId)
        {
            DeleteLocation(locationId, null);
        }

        internal void DeleteLocation(int locationId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // The in-use check runs before anything is read or removed, so a location that is
                // in use is left untouched and the caller gets a ValidationException.
                if (_locationSqlDb.IsLocationInUse(locationId, t))
                    throw new ValidationException("Cant delete the location as it is in use")
                    { ResourceName = "CannotDeleteInUseSetup" };
                // Read before deleting because the row is gone afterwards; it is the "before" side
                // of the audit diff, with null as the "after".
                var original = GetLocationById(locationId, t);
                _locationSqlDb.DeleteLocation(locationId, t);
                SaveLocationAuditLogChanges(original, null, t);
            });
        }

        #region Helper Methods

        private void TrimUserInputs(LocationCargo location)
        {
            location.Name = location.Name?.Trim();
            location.DisplayId = location.DisplayId?.Trim();
        }

        private void ValidateUserInputs(LocationCargo location)
        {
            // Mandatory values
            if (string.IsNullOrWhiteSpace(location.Name))
            {
                throw new ValidationException("Missing location Name")
                { ResourceName = "OneOrMoreFieldsAreMissingValues" };
            }

            if (string.IsNullOrWhiteSpace(location.DisplayId))
            {
                throw new ValidationException("Missing location DisplayId")
                { ResourceName = "OneOrMoreFieldsAreMissingValues" };
            }

            // Length
            if (location.Name.Length > 80 || location.Name.Length < 1)
            {
                // The error code is the localized message filled with the bounds 1 and 80.
                throw new ValidationException("location Name length must be between 1 and 80 chars")
                { ErrorCode = string.Format(WinTid.MustBeBetweenXAndYCharacters, 1, 80) };
            }
            if (location.DisplayId.Length > 80 || location.DisplayId.Length < 1)
            {
                throw new ValidationException("Location DisplayId length must be between 1 and 80 chars")
                { ErrorCode = string.Format(WinTid.MustBeBetweenXAndYCharacters, 1, 80) };
            }
        }

        /// <summary>
        /// Takes null for original on creation and null for modified on deletion, as the callers
        /// above pass.
        /// </summary>
        private void SaveLocationAuditLogChanges(LocationCargo original, LocationCargo modified, ITransactionHelper transaction)
        {
            // Define audit events
            var auditObjectChangeOptions = new AuditObjectChangeOptions(AuditEventType.LocationCreated,
                                                                        AuditEventType.LocationChanged,
                                                                        AuditEventType.LocationDeleted);
            // Get changes
            var auditChangeResult = original.GetAuditChanges(modified, auditObjectChangeOptions);
            // Nothing is logged when the comparison finds no differences.
            if (!auditChangeResult.HasChanges) return;

            var auditLogService = new AuditLogService();
            // The entry is recorded under the internal system identity, not a user identity.
            var entry = AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(), auditChangeResult);
            auditLogService.SaveNewLogEntry(entry, transaction);
        }

        #endregion
    }
}
