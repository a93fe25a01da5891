/*
 * Bundles the data looked up while approving days for a set of positions: the approving user and
 * their assigned positions, loan intervals, per-position and per-date cargo maps, setups, cost
 * centers and approval-level overrides. Its methods are read-only lookups. The per-date ones
 * return the stored item or list when both position and date are present. Otherwise they return
 * null for the single item, or a new empty list. Apart from IsPositionLoanedInOnDate, no method
 * checks its map for null, so the map must be set before the lookup is called.
 */
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Ansatt;
using SupportLibrary.Helpers;

namespace Calmeria.Cargo.Godkjenning
{
    [Serializable]
    public class ApprovalHelperMap
    {
        /// <summary>
        /// With no user cargo set, the approver is treated as an employee.
        /// </summary>
        public bool IsEmployee => UserCargo == null;
        public bool SkipExternalUserValidation { get; set; } = false;
        public BrukerCargo UserCargo { get; set; }
        public string UserId { get; set; }
        public HashSet<long> AssignedPositions { get; set; }
        public Dictionary<long, List<DateTimeInterval>> PositionLoanMap { get; set; }
        public Dictionary<long, EmployeePositionCargo> PositionsMap { get; set; }
        public Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> PositionDateCargoMap { get; set; }
        public Dictionary<long, Dictionary<DateTime, List<AnsattDatoJobbCargo>>> PositionDateJobCargoMap { get; set; } 
        public List<Fravaer.FravaersPlanCargo> PlannedAbsencesWithinPeriod { get; set; }
        public Dictionary<int, ApplikasjonOppsettCargo> ApplicationSetupMap { get; set; }
        public Dictionary<int, ProsjektOppsettCargo> ProjectSetupMap { get; set; }
        public Dictionary<int, BeregningsskjemaCargo> CalculationSchemeMap { get; set; }
        public Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>> RegistrationsMap { get; set; }
        public Dictionary<long, Dictionary<DateTime, List<DagligResultatTabellCargo>>> PositionDateResultsMap { get; set; }
        public List<long> BrukerAssignedCostCenters { get; set; }
        public Dictionary<long, string> CostCenterMap { get; set; }
        public Dictionary<long, ApprovalLevelEnum> ApprovalIdentityOverrides { get; set; }
        public ApprovalLevelEnum ApproversIdentityLevel { get; set; }
        public int? AbsenteismCategoryCode { get; set; }
        public bool UseSpecialProjectApproval { get; set; }
        public bool UseCostCenters { get; set; }

        public bool IsPositionLoanedInOnDate(long positionId, DateTime date)
        {
            // Den egne stillingen kan alltid godkjennes.
            if (AssignedPositions != null && AssignedPositions.Contains(positionId))
            {
                // This check runs before the loan map, so an assigned position is never reported
                // as loaned in, even when a loan interval covers the date.
                return false;
            }
            // A null map or a position without loan intervals counts as not loaned in.
            if (PositionLoanMap == null || !PositionLoanMap.TryGetValue(positionId, out List<DateTimeInterval> intervalList))
            {
                return false;
            }
            return DateTimeHelper.DateExistsInsideAnyIntervalInList(intervalList, date);
        }

        public ApprovalLevelEnum GetApprovalIdentityLevelForPosition(long positionId)
        {
            // A per-position override takes precedence over the approver's general level; with no
            // override, ApproversIdentityLevel is returned.
            if (ApprovalIdentityOverrides.TryGetValue(positionId, out var overridingValue))
            {
                return overridingValue;
            }
            return ApproversIdentityLevel;
        }

        public AnsattDatoCargo GetDateCargoForPositionOnDate(long positionId, DateTime date)
        {
            // Dates are matched by exact DateTime equality, so a date carrying a time of day will
            // not find a key stored at midnight.
            if (PositionDateCargoMap.TryGetValue(positionId, out var positionDictionary))
            {
                if (positionDictionary.TryGetValue(date, out var cargo))
                {
                    return cargo;
                }
            }
            return null;
        }

        public List<AnsattDatoJobbCargo> ListPositionDateJobsForPositionOnDate(long positionId, DateTime date)
        {
            if (PositionDateJobCargoMap.TryGetValue(positionId, out var positionDictionary))
            {
                if (positionDictionary.TryGetValue(date, out var cargoList))
                {
                    // The stored list itself is returned, so changes to it show up in the map.
                    return cargoList;
                }
            }
            // A fresh empty list is returned, so adding to it does not change the map.
            return new List<AnsattDatoJobbCargo>();
        }

        public List<RegistreringCargo> ListRegistrationsForPositionOnDate(long positionId, DateTime date)
        {
            if (RegistrationsMap.TryGetValue(positionId, out var positionDictionary))
            {
                if (positionDictionary.TryGetValue(date, out var cargoList))
                {
                    return cargoList;
                }
            }
            return new List<RegistreringCargo>();
        }

        public List<DagligResultatTabellCargo> ListDateResultsForPositionOnDate(long positionId, DateTime date)
        {
            if (PositionDateResultsMap.TryGetValue(positionId, out var positionDictionary))
            {
                if (positionDictionary.TryGetValue(date, out var cargoList))
                {
                    return cargoList;
                }
            }
            return new List<DagligResultatTabellCargo>();
        }
    }
}
