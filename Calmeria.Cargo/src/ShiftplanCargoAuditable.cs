/*
 * Turns a ShiftPlanCargo into a flat record that can be written to the audit log. FromCargo copies
 * the plan's fields, rebuilds the cycle-day rows through SanitizeSchemeIds and lifts the
 * cycle-hour figures into nullable properties. GetAuditData returns what the GetProperties
 * extension builds from this object, and no property is excluded from the audit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.ShiftPlan;

namespace Calmeria.Cargo
{
    public class ShiftplanCargoAuditable : IAuditable, IEquatable<ShiftplanCargoAuditable>
    {
        public int ShiftPlanId { get; set; }
        public string Name { get; set; }
        public int NumberOfWeeks { get; set; }
        public int? AmlSetupId { get; set; }
        public bool IsPublicHolidayAllowed { get; set; }
        public int PublicHolidayId { get; set; }
        public int PublicHolidayShiftId { get; set; }
        public bool Finished { get; set; }

        public List<CycleDay> ShiftPlanRows { get; set; }

        /// <summary>
        /// All four are read through CycleHours?., so they stay null when the cargo has no
        /// CycleHours.
        /// </summary>
        public double? ForEmployeesWithPositionInPercent { get; set; }
        public double? FullTimeWorkHoursPerWeekForEmployees { get; set; }
        public double? CycleHoursTolerance { get; set; }
        public double? HoursPerWeekAvgFromCycle { get; set; }

        public static ShiftplanCargoAuditable FromCargo(ShiftPlanCargo cargo)
        {
            var sanitizedShiftPlanRows = SanitizeSchemeIds(cargo.ShiftPlanRows);

            return new ShiftplanCargoAuditable
            {
                ShiftPlanId = cargo.ShiftPlanNr,
                Name = cargo.ShiftPlanName,
                NumberOfWeeks = cargo.NumberOfWeeks,
                AmlSetupId = cargo.AmlSetupId,
                IsPublicHolidayAllowed = cargo.IsPublicHolidayAllowed,
                PublicHolidayId = cargo.PublicHolidayId,
                PublicHolidayShiftId = cargo.PublicHolidayShiftId,
                Finished = !cargo.Finished,
                ShiftPlanRows = sanitizedShiftPlanRows,
                ForEmployeesWithPositionInPercent = cargo.CycleHours?.PositionInPercent,
                FullTimeWorkHoursPerWeekForEmployees = cargo.CycleHours?.FullTimeWeekHours,
                CycleHoursTolerance = cargo.CycleHours?.Tolerance,
                HoursPerWeekAvgFromCycle = cargo.CycleHours?.CalculatedAvgHoursFromCycle
            };
        }

        /// <summary>
        /// Builds new CycleDay objects rather than editing the input, keeping only MusteringScheme,
        /// ProductionScheme and DayNr; other members take their defaults. int.MinValue in either
        /// scheme becomes -999, e.g. (MinValue, 7) becomes (-999, 7). A null list makes Select
        /// throw.
        /// </summary>
        public static List<CycleDay> SanitizeSchemeIds(List<CycleDay> shiftplanRows)
        {
            return shiftplanRows.Select(x =>
                    new CycleDay
                    {
                        MusteringScheme = x.MusteringScheme == int.MinValue ? -999 : x.MusteringScheme,
                        ProductionScheme = x.ProductionScheme == int.MinValue ? -999 : x.ProductionScheme,
                        DayNr = x.DayNr
                    })
                .ToList();
        }

        /// <summary>
        /// Two records are equal when their ShiftPlanId values match, whatever their other values.
        /// Null is never equal.
        /// </summary>
        public bool Equals(ShiftplanCargoAuditable other)
        {
            if (other == null)
            {
                return false;
            }

            return ShiftPlanId == other.ShiftPlanId;
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        /// <summary>
        /// Empty array, so every property goes into the audit data.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit()
        {
            return new string[] { };
        }
    }
}
