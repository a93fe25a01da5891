/*
 * Reads and saves a location's holiday setup along with its default rules and shift-type
 * overrides. Public methods forward to internal overloads with a null ITransactionHelper, and all
 * database work runs through DataHelper.TransactionWrapper using the transaction it supplies.
 * Saving first resolves or creates the setup row. It then sanitizes defaults and overrides,
 * stamping each with the setup id and dropping null entries, and rejects duplicate overrides.
 * Finally it replaces the stored defaults and overrides by deleting and reinserting them.
 */
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Staffing.HolidaySetup;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public class HolidaySetupService
    {
        private readonly HolidaySetupSqlDb _holidaySetupSqlDb = new HolidaySetupSqlDb();

        public HolidaySetup GetSetup(int locationId, int? holidaySetupId)
        {
            return GetSetup(locationId, holidaySetupId, null);
        }

        internal HolidaySetup GetSetup(int locationId, int? holidaySetupId, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction,
                t => _holidaySetupSqlDb.GetHolidaySetup(locationId, holidaySetupId, t));
        }

        public int SaveSetup(HolidaySetup setup)
        {
            return SaveSetup(setup, null);
        }

        internal int SaveSetup(HolidaySetup setup, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // Must run first: it supplies the id stamped on every default and override, and
                // for Id -1 it inserts the new setup.
                var ensured = EnsureSetupExists(setup, t);
                var setupId = ensured.Id;

                // A null list counts as empty. ToList forces every sanitize call here, so a
                // validation exception stops the method before any delete runs.
                List<HolidaySetupDefault> defaults =
                    ((setup.Defaults ?? new List<HolidaySetupDefault>())
                        .Select(d => SanitizeDefaults(setupId, d))
                        .Where(d => d != null))
                        .ToList();

                List<HolidaySetupOverride> overrides =
                    ((setup.Overrides ?? new List<HolidaySetupOverride>())
                        .Select(m => SanitizeOverrides(setupId, m))
                        .Where(m => m != null))
                        .ToList();

                // Runs on the sanitized list, so null entries are already gone.
                ValidateOverrideDuplicates(overrides);

                // Full replace: the stored rows are deleted and the submitted ones inserted, so an
                // empty list clears all defaults for the setup.
                _holidaySetupSqlDb.DeleteDefaultsBySetupId(setupId, t);
                _holidaySetupSqlDb.InsertDefaults(setupId, defaults, t);

                _holidaySetupSqlDb.DeleteOverridesBySetupId(setupId, t);
                _holidaySetupSqlDb.InsertOverrides(setupId, overrides, t);

                return setupId;
            });
        }

        /// <summary>
        /// Two overrides clash when holiday type and from shift type both match, e.g. (3, 5) twice
        /// throws, while (3, 5) and (3, 6) pass.
        /// </summary>
        private static void ValidateOverrideDuplicates(List<HolidaySetupOverride> overrides)
        {
            if (overrides == null)
            {
                return;
            }

            var seen = new HashSet<(int d, int from)>();
            foreach (var o in overrides)
            {
                var key = (o.HolidayTypeId, o.FromShiftTypeId);
                // HashSet.Add returns false when the key is already present.
                if (!seen.Add(key))
                {
                    throw new ValidationException("Duplicate combination of holiday type and from shift type in override rows.");
                }
            }
        }

        /// <summary>
        /// Mutates the given default in place and returns it, or returns null for a null entry so
        /// the caller can filter it out.
        /// </summary>
        private static HolidaySetupDefault SanitizeDefaults(int setupId, HolidaySetupDefault d)
        {
            if (d == null)
            {
                return null;
            }

            d.HolidaySetupId = setupId;

            // Normalize irrelevant fields
            if (d.Behavior == HolidaySetupDefaultBehavior.AlwaysUseShiftType)
            {
                // AlwaysUseShiftType needs a target shift type; every other behavior has
                // AlwaysShiftTypeId cleared below, so no stale value is saved.
                if (d.AlwaysShiftTypeId == null)
                {
                    throw new ValidationException("AlwaysShiftTypeId is required when behavior is AlwaysUseShiftType.");
                }
            }
            else
            {
                d.AlwaysShiftTypeId = null;
            }

            return d;
        }

        private static HolidaySetupOverride SanitizeOverrides(int setupId, HolidaySetupOverride m)
        {
            if (m == null)
            {
                return null;
            }

            // An override must change the shift type, so mapping 5 to 5 is rejected.
            if (m.FromShiftTypeId == m.ToShiftTypeId)
            {
                throw new ValidationException("FromShiftTypeId must differ from ToShiftTypeId.");
            }

            m.HolidaySetupId = setupId;

            return m;
        }

        /// <summary>
        /// Id -1 means create, any other nonzero id means update, and a null setup or Id 0 is
        /// rejected. A location may hold only one setup.
        /// </summary>
        private HolidaySetup EnsureSetupExists(HolidaySetup setup, ITransactionHelper t)
        {
            if (setup == null || setup.Id == 0)
            {
                throw new ValidationException($"HolidaySetupId must be set to {-1} to create a new setup.");
            }

            var setupFromDb = _holidaySetupSqlDb.GetSetupByLocationId(setup.LocationId, t);
            // For -1, any stored setup fails here because its id differs; for an update, the
            // stored id must match.
            if (setupFromDb != null && setupFromDb.Id != setup.Id)
            {
                throw new ValidationException("There already is a different holiday setup in this location!");
            }

            if (setup.Id == -1)
            {
                return _holidaySetupSqlDb.InsertSetup(setup.LocationId, t);
            }

            // A non-null setupFromDb already matched setup.Id above, so only a missing row, or one
            // with Id 0, reaches this throw.
            if (setupFromDb == null || setupFromDb.Id == 0)
            {
                throw new ValidationException("Holiday setup was not found.");
            }

            return setupFromDb;
        }
    }
}
