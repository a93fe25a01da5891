/*
 * Attaches a cost center to an employee position from a dynamic import record. It picks the
 * company, reads that company's cost center setup from the support data, and resolves a cost
 * center id from the setup and the record's cost center levels. If the company is unknown or no
 * cost center matches, it logs at info level and leaves the position untouched. Otherwise it
 * appends a new assignment and sets the position's cost center type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Kostnadssted;
using Calmeria.Cargo.Person;

namespace Calmeria.Service.Integration.Import.Employee
{
    public abstract partial class EmployeeImportHelper
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void HandleCostCenter(dynamic input, PersonCargoNew person, EmployeePositionCargoWithRelations position, Cargo.Integration.Import.ImportCargo.EmployeeImportSupportData supportData)
        {
            // The record is read as a string-keyed dictionary so that a missing member can be
            // detected; without a CostCenterFromDate the assignment starts at DateTime.MinValue.
            DateTime costCenterFromDate = ((IDictionary<string, object>)input).ContainsKey("CostCenterFromDate") ? input.CostCenterFromDate : DateTime.MinValue;
            int companyId = position.CompanyId;
            // When FirmId is present, that company is checked and its setup read instead of the
            // position's company.
            if (((IDictionary<string, object>)input).ContainsKey("FirmId"))
            {
                companyId = input.FirmId;
            }
            if (!supportData.CompanyList.ContainsKey(companyId))
            {
                Log.Info($"Employee with external employee id = {person.ExternalEmployeeId} has company with id {companyId} - which is not a valid company. " +
                         "Not setting/updating cost center.");
                return;
            }

            var setup = supportData.CompanyList[companyId].KstedOppsettNr;

            // A null result means the levels did not match any cost center in this setup.
            long? costCenterId = supportData.CostCenterLookupCargo.LookupCostCenterIdBySetupIdAndCostCenterLevels(setup, input.CostCenterLevel);
            if (!costCenterId.HasValue)
            {
                Log.Info($"Employee with external employee id = {person.ExternalEmployeeId} in Company {companyId} with Cost center setup id {setup} " +
                         $"has cost center levels {string.Join(",", input.CostCenterLevel.ToArray())} - which did not match any cost center. Not setting / updating cost center.");
                return;
            }
            if (position.IsNew)
            {
                // For a new position, this removes every new entry and every entry whose AnsattNr
                // is neither the position id nor -1. ToList copies the matches first, because
                // removing items from the list while enumerating it would throw.
                position.AnsattKostnadsStedList.Where(x => x.IsNew || x.AnsattNr != position.PositionId && x.AnsattNr != -1)
                    .ToList()
                    .ForEach(y => position.AnsattKostnadsStedList.Remove(y));
            }

            var kostnadssted = new AnsattKstedCargo
            {
                AnsattNr = -1,
                KstedNr = costCenterId.Value,
                KstedFraDato = costCenterFromDate,
                KstedTilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                KstedType = 0
            };

            position.AnsattKostnadsStedList.Add(kostnadssted);
            // The cast to short is needed because CostCenterType is set from the enum value.
            position.CostCenterType = (short)KostnadsstedTypeEnum.FastKostnadsted;
        }
    }
}
