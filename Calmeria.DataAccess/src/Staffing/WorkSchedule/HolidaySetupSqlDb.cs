/*
 * Reads and writes a location's holiday setup: a header row in staffing_holiday_setup plus child
 * rows in a defaults table and an overrides table. GetHolidaySetup loads the header and both child
 * lists in one joined query, while GetSetupByLocationId returns only the header. Child rows are
 * replaced through pairs of calls, a delete by setup id and a batch insert. Both calls take the
 * caller's transaction helper, so they can run as one unit. The two private builders describe the
 * columns and per-item parameters that the batch inserts use.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Calmeria.Cargo.Staffing.HolidaySetup;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Staffing.WorkSchedule
{
    [SupportLibrary.Logging.Log]
    public class HolidaySetupSqlDb : AbstractDataAccess
    {
        private const string HolidaySetupIdColumn = "holiday_setup_id";
        private const string HolidayTypeColumn = "holiday_type_id";
        private const string BehaviorTypeColumn = "behavior";
        private const string AlwaysShiftTypeColumn = "always_shift_type_id";
        private const string FromShiftTypeColumn = "from_shift_type_id";
        private const string ToShiftTypeColumn = "to_shift_type_id";

        /// <summary>
        /// The setup id is bound from the argument, not the item, so every inserted default belongs
        /// to setupId whatever setup id the item carries. Behavior is written as a byte, and a null
        /// AlwaysShiftTypeId becomes DBNull so the column is stored as NULL.
        /// </summary>
        private BatchOptions<HolidaySetupDefault> GetDefaultsBatchOptions(int setupId)
        {
            return new BatchOptions<HolidaySetupDefault>
            {
                Properties = new List<string> { HolidaySetupIdColumn, HolidayTypeColumn, BehaviorTypeColumn, AlwaysShiftTypeColumn },
                GetParametersFromObject = item => new List<IDataParameter>
                {
                    DataHelper.GetParameter(HolidaySetupIdColumn, setupId),
                    DataHelper.GetParameter(HolidayTypeColumn, item.HolidayTypeId),
                    DataHelper.GetParameter(BehaviorTypeColumn, (byte)item.Behavior),
                    DataHelper.GetParameter(AlwaysShiftTypeColumn, DataHelper.NullToDbNull(item.AlwaysShiftTypeId))
                },
                IdProperty = "id",
                TableName = "staffing_holiday_setup_defaults",
            };
        }

        /// <summary>
        /// Same shape as the defaults builder, also binding setupId from the argument; both shift
        /// type ids are passed as they are, with no null conversion.
        /// </summary>
        private BatchOptions<HolidaySetupOverride> GetOverridesBatchOptions(int setupId)
        {
            return new BatchOptions<HolidaySetupOverride>
            {
                Properties = new List<string> { HolidaySetupIdColumn, HolidayTypeColumn, FromShiftTypeColumn, ToShiftTypeColumn },
                GetParametersFromObject = item => new List<IDataParameter>
                {
                    DataHelper.GetParameter(HolidaySetupIdColumn, setupId),
                    DataHelper.GetParameter(HolidayTypeColumn, item.HolidayTypeId),
                    DataHelper.GetParameter(FromShiftTypeColumn, item.FromShiftTypeId),
                    DataHelper.GetParameter(ToShiftTypeColumn, item.ToShiftTypeId)
                },
                IdProperty = "id",
                TableName = "staffing_holiday_setup_overrides",
            };
        }

        public HolidaySetup GetHolidaySetup(int locationId, int? holidaySetupId, ITransactionHelper t)
        {
            // Both child tables join the setup independently, so each setup row repeats once per
            // default times override: 2 defaults and 3 overrides give 6 rows. Each column group
            // begins with id, matching the "id" split argument below, so every row is cut into a
            // setup, a default and an override.
            var query = @"
                SELECT hs.id, hs.location_id,
                    def.id, def.holiday_setup_id, def.holiday_type_id, def.behavior, def.always_shift_type_id,
                    override.id, override.holiday_setup_id, override.holiday_type_id, override.from_shift_type_id, override.to_shift_type_id
                FROM staffing_holiday_setup hs
                LEFT JOIN staffing_holiday_setup_defaults def ON def.holiday_setup_id = hs.id
                LEFT JOIN staffing_holiday_setup_overrides override ON override.holiday_setup_id = hs.id
                WHERE ";
            var parameters = new DynamicParameters();
            // An explicit setup id wins; locationId is ignored whenever holidaySetupId has a
            // value.
            if (holidaySetupId != null)
            {
                query += " hs.id = @holidaySetupId";
                parameters.Add("holidaySetupId", holidaySetupId);
            }
            else
            {
                query += " hs.location_id = @locationId";
                parameters.Add("locationId", locationId);
            }

            // Keeps one HolidaySetup per distinct id across the repeated rows, so children from
            // later rows are added to the first instance.
            var lookup = new Dictionary<int, HolidaySetup>();

            DapperHelper.Query<HolidaySetup, HolidaySetupDefault, HolidaySetupOverride, HolidaySetup>(query,
                parameters,
                (hs, def, @override) =>
                {
                    if (!lookup.TryGetValue(hs.Id, out var setup))
                    {
                        setup = hs;
                        setup.Defaults = new List<HolidaySetupDefault>();
                        setup.Overrides = new List<HolidaySetupOverride>();
                        lookup.Add(setup.Id, setup);
                    }

                    // A null object means the LEFT JOIN found no row. The Any checks drop repeats
                    // from the cross product: in the 2-by-3 case each default arrives three times
                    // and each override twice.
                    if (def != null && !setup.Defaults.Any(d => d.Id == def.Id))
                    {
                        setup.Defaults.Add(def);
                    }

                    if (@override != null && !setup.Overrides.Any(m => m.Id == @override.Id))
                    {
                        setup.Overrides.Add(@override);
                    }

                    return setup;
                }, "id", t);

            // Null when nothing matched; SingleOrDefault throws if the rows carry more than one
            // distinct setup id.
            return lookup.Values.SingleOrDefault();
        }

        public HolidaySetup GetSetupByLocationId(int locationId, ITransactionHelper t)
        {
            // Header only: Defaults and Overrides are not loaded, and the first matching row is
            // returned if a location has several.
            return DapperHelper.QueryFirstOrDefault<HolidaySetup>("SELECT id, location_id FROM staffing_holiday_setup WHERE location_id = @locationId", new { locationId }, t);
        }

        public HolidaySetup InsertSetup(int locationId, ITransactionHelper t)
        {
            // OUTPUT INSERTED.id returns the new identity in the same statement; the returned
            // object has only Id and LocationId set.
            var id = DapperHelper.QuerySingle<int>("INSERT INTO staffing_holiday_setup (location_id)\r\n                OUTPUT INSERTED.id\r\n                VALUES (@locationId);", new { locationId }, t);
            return new HolidaySetup { Id = id, LocationId = locationId };
        }

        public void DeleteDefaultsBySetupId(int setupId, ITransactionHelper t)
        {
            DapperHelper.Execute("DELETE FROM staffing_holiday_setup_defaults WHERE holiday_setup_id = @setupId",
                new { setupId }, t);
        }

        /// <summary>
        /// A null or empty list returns before any database call. Existing rows are kept, so
        /// replacing them needs DeleteDefaultsBySetupId first. After the insert, the callback
        /// writes each generated id into the caller's items.
        /// </summary>
        public void InsertDefaults(int setupId, List<HolidaySetupDefault> defaults, ITransactionHelper t)
        {
            if (defaults == null || defaults.Count == 0)
            {
                return;
            }

            var options = BatchInsertOptions<HolidaySetupDefault, int>.FromBase(GetDefaultsBatchOptions(setupId), defaults, (item, newId) => item.Id = newId);
            BatchInsertAndSetItemIds(options, t);
        }

        public void DeleteOverridesBySetupId(int setupId, ITransactionHelper t)
        {
            DapperHelper.Execute("DELETE FROM staffing_holiday_setup_overrides WHERE holiday_setup_id = @setupId",
                new { setupId }, t);
        }

        /// <summary>
        /// Mirrors InsertDefaults: nothing is sent for a null or empty list, existing rows stay,
        /// and each item's Id is set to its new key.
        /// </summary>
        public void InsertOverrides(int setupId, List<HolidaySetupOverride> overrides, ITransactionHelper t)
        {
            if (overrides == null || overrides.Count == 0)
            {
                return;
            }

            var options = BatchInsertOptions<HolidaySetupOverride, int>.FromBase(GetOverridesBatchOptions(setupId), overrides, (item, newId) => item.Id = newId);
            BatchInsertAndSetItemIds(options, t);
        }
    }
}
