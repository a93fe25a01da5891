/*
 * Loads lookup name lists and dated per-position assignments once, then fills the display columns
 * of report rows for a single position. PopulateMappings, which the constructor calls, always
 * loads calendars, wage groups and overtime codes. It loads cost centers only when the caller uses
 * them, and loads P-field names, wage types and setups only when the first table of the data set
 * has non-null values in the matching columns. The Set methods then read this shared state for
 * PositionId. For each field they take the entry with the latest from-date that is not after today
 * and write its name, or a single space, into the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Service;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;

namespace Calmeria.Cargo
{
    [Serializable]
    public class EmployeeInfoReportHelper
    {
        public long PositionId { get; set; }
        public GeneriskIdOgVerdiListe<int, string> AllCalendars { get; set; }
        public GeneriskIdOgVerdiListe<int, string> AllWageGroups { get; set; }
        public GeneriskIdOgVerdiListe<int, string> AllOvertimeCodes { get; set; }
        public GeneriskIdOgVerdiListe<int, string> AllWageTypes { get; set; }
        public GeneriskIdOgVerdiListe<int, string> AllAppSetups { get; set; }
        public Dictionary<PfeltTypeEnum, GeneriskIdOgVerdiListe<string, string>> PfieldMap { get; set; }
        public ProsjektOppsettListe AllProjectSetups { get; set; }
        public LongIdOgStrengListe AllCostCenters { get; set; }
        /// <summary>
        /// Keyed by position id. Each pair holds a calendar id and the from-date on which it takes
        /// effect, as the date filter and sort in SetFieldInRow show.
        /// </summary>
        public Dictionary<long, List<KeyValuePair<int, DateTime>>> AllPositionsCalendars { get; set; }
        public Dictionary<long, List<KeyValuePair<int, DateTime>>> AllPositionsWageGroups { get; set; }
        public Dictionary<long, List<FastOvertidsKodeCargo>> AllPositionsOvertimeCodes { get; set; }
        public Dictionary<long, List<AnsattKstedCargo>> AllPositionsCostCenters { get; set; }

        /// <summary>
        /// Selects which name list and position map SetFieldInRow uses. WageType reads the wage
        /// groups, not AllWageTypes.
        /// </summary>
        public enum FieldType
        {
            Calendar,
            WageType
        }

        public EmployeeInfoReportHelper(AnsattService ansattService, KostnadsstedService costCenterService, OppsettService oppsettService, AnsattTilordningService ats, bool usesCostCenters, DataTable dataTable, DataSet dataSet, LisensCargo license, long positionId, ITransactionHelper t)
        {
            PopulateMappings(ansattService, costCenterService, oppsettService, ats, usesCostCenters, dataTable, dataSet, license, positionId, t);
        }

        public void PopulateMappings(AnsattService ansattService, KostnadsstedService costCenterService, OppsettService oppsettService, AnsattTilordningService ats, bool usesCostCenters, DataTable dataTable, DataSet dataSet, LisensCargo license, long positionId, ITransactionHelper t)
        {
            PositionId = positionId;
            AllCalendars = KalenderService.ListKalender(null, t);
            AllPositionsCalendars = ansattService.ListAllPositionsCalendars(t);
            AllWageGroups = GrunndataService.ListLonnsgruppe(t);
            AllPositionsWageGroups = ansattService.ListAllPositionsWageGroups(t);
            AllOvertimeCodes = GrunndataService.ListOvertidskode(t);
            AllPositionsOvertimeCodes = ansattService.ListAllPositionsDefaultOvertimeCodes(t);
            // The cost center lists and the two display columns exist only on this path. Calling
            // PopulateMappings twice on the same dataTable would throw DuplicateNameException when
            // the columns are added again.
            if (usesCostCenters)
            {
                AllCostCenters = costCenterService.ListKostnadssted(t);
                AllPositionsCostCenters = ansattService.ListAllPositionsDefaultCostCenters(t);
                DataColumn col1 = new DataColumn("PositionCostCenterDescription", typeof(string));
                DataColumn col2 = new DataColumn("CostCenterName", typeof(string));
                dataTable.Columns.AddRange(new[] {col1, col2});
            }

            // All of the "has data" checks below scan the rows of the first table. Each column
            // name they test must exist in that table, or DataRow.IsNull throws.
            var rowsAsList = dataSet.Tables[0].Rows.Cast<DataRow>().Select(x => x).ToList();
            bool prosjektEllerProduksjonsLisens = license.Prosjekt || license.Produksjon;

            PfieldMap = new Dictionary<PfeltTypeEnum, GeneriskIdOgVerdiListe<string, string>>();
            // Every enum value is tried, but only those that pass the check get a map entry, so
            // later lookups must test with ContainsKey.
            PfeltTypeEnum[] allPfields = (PfeltTypeEnum[]) Enum.GetValues(typeof (PfeltTypeEnum));
            foreach (PfeltTypeEnum pfield in allPfields)
            {
                PopulateOnePfieldConditionally(pfield, prosjektEllerProduksjonsLisens, rowsAsList, ats, t);
            }

            // Project setups need both a project or production license and a non-null
            // ProjectSetupId. Application setups need only a non-null SetupId.
            bool pfieldSetupId = (prosjektEllerProduksjonsLisens && DataExistsForName(rowsAsList, "ProjectSetupId"));
            bool pfieldAppSetupId = DataExistsForName(rowsAsList, "SetupId");

            if (DataExistsForName(rowsAsList, "SalaryTableId"))
            {
                AllWageTypes = ansattService.ListLonnartTabell(t);
            }

            if (pfieldAppSetupId)
            {
                AllAppSetups = oppsettService.ListApplicationSetup(t);
            }

            if (pfieldSetupId)
            {
                AllProjectSetups = oppsettService.ListProsjektOppsett(null, t);
            }
        }

        /// <summary>
        /// Adds nothing when the license lacks project and production, or when no row has a value
        /// in the field's id column. For example, a field whose integer value is 3 is checked
        /// against the column "Pfield3Id".
        /// </summary>
        private void PopulateOnePfieldConditionally(PfeltTypeEnum field, bool usePfields, List<DataRow> rowsAsList, AnsattTilordningService ats, ITransactionHelper t)
        {
            bool pfieldInDataTable = DataExistsForName(rowsAsList, GetPfieldNameFromType(field, true));
            if (!usePfields || !pfieldInDataTable) return;
            GeneriskIdOgVerdiListe<string, string> pfieldNodeNames = ats.GetPfeltName(field, null, t);
            PfieldMap.Add(field, pfieldNodeNames);
        }

        private bool DataExistsForName(DataRow row, string name)
        {
            return DataExistsForName(new List<DataRow>() { row }, name);
        }

        private bool DataExistsForName(List<DataRow> rowsAsList, string name)
        {
            // True if at least one row has a non-null value in the column. An empty list gives
            // false.
            return rowsAsList.Exists(x => !x.IsNull(name));
        }

        /// <summary>
        /// Writes the name of the calendar or wage group that is currently in force for PositionId
        /// into the display row, and its id when a name is found.
        /// </summary>
        public void SetFieldInRow(FieldType fieldType, DataRow rowDisplay)
        {
            GeneriskIdOgVerdiListe<int, string> nameDict = null;
            Dictionary<long, List<KeyValuePair<int, DateTime>>> setupDict = null;
            string displayNameField = "";
            string logicalField = null;
            switch (fieldType)
            {
                case FieldType.Calendar:
                    displayNameField = "CalendarName";
                    logicalField = "CalendarId";
                    nameDict = AllCalendars;
                    setupDict = AllPositionsCalendars;
                    break;
                case FieldType.WageType:
                    logicalField = "WageGroupId";
                    displayNameField = "WageGroupName";
                    nameDict = AllWageGroups;
                    setupDict = AllPositionsWageGroups;
                    break;
            }
            // Entries with a from-date after today are dropped, and a position with no entry gives
            // an empty list, so the name stays a single space.
            List<KeyValuePair<int, DateTime>> allPosSetups = setupDict.ContainsKey(PositionId) ? setupDict[PositionId].Where(x => x.Value <= DateTime.Today).ToList() : new List<KeyValuePair<int, DateTime>>();
            string name = " ";
            if (allPosSetups.Count > 0)
            {
                // Example: from-dates of 10 days ago (id 5), 2 days ago (id 7) and tomorrow (id
                // 9). Id 9 is filtered out, and the descending sort makes id 7 the first entry.
                int fieldId = allPosSetups.OrderByDescending(x => x.Value).First().Key;
                name = nameDict.FinnesId(fieldId) ? nameDict[fieldId] : " ";
                // The id column is written only when a non-blank name was found. Otherwise it
                // keeps whatever value it already had.
                if (logicalField != null && !string.IsNullOrEmpty(name.Trim()))
                {
                    rowDisplay[logicalField] = fieldId;
                }
            }
            rowDisplay[displayNameField] = name;
        }

        public void SetCostCenterFieldInRow(string fieldName, DataRow rowDisplay, bool usesCostCenters)
        {
            // AllPositionsCostCenters and AllCostCenters are loaded only when PopulateMappings got
            // true for this flag, so the same flag must be passed here.
            if (!usesCostCenters) return;
            // Only entries whose KstedType is 0 and whose from-date is not after today are
            // considered.
            List<AnsattKstedCargo> allPosSetups = AllPositionsCostCenters.ContainsKey(PositionId) ? AllPositionsCostCenters[PositionId].Where(x => x.KstedType == 0 && x.KstedFraDato <= DateTime.Today).ToList() : new List<AnsattKstedCargo>();
            string name = " ";
            if (allPosSetups.Count > 0)
            {
                long fieldId = allPosSetups.OrderByDescending(x => x.KstedFraDato).First().KstedNr;
                name = AllCostCenters.ContainsKey(fieldId) ? AllCostCenters[fieldId] : " ";
            }
            rowDisplay[fieldName] = name;
        }

        public void SetOvertimeFieldInRow(string fieldName, string idFieldName, DataRow rowDisplay)
        {
            // Same selection as SetFieldInRow: drop future from-dates, then take the overtime code
            // with the latest remaining from-date.
            List<FastOvertidsKodeCargo> allPosSetups = AllPositionsOvertimeCodes.ContainsKey(PositionId) ? AllPositionsOvertimeCodes[PositionId].Where(x => x.OvertidsKodeFraDato <= DateTime.Today).ToList() : new List<FastOvertidsKodeCargo>();
            string name = " ";
            if (allPosSetups.Count > 0)
            {
                int fieldId = allPosSetups.OrderByDescending(x => x.OvertidsKodeFraDato).First().OvertidskodeNr;
                name = AllOvertimeCodes.FinnesId(fieldId) ? AllOvertimeCodes[fieldId] : " ";
                // The id goes into idFieldName only for a non-blank name, while fieldName always
                // receives the name or a single space.
                if (!string.IsNullOrEmpty(name.Trim()))
                {
                    rowDisplay[idFieldName] = fieldId;
                }
            }
            rowDisplay[fieldName] = name;
        }

        /// <summary>
        /// Reads the P-field id from the source row's "PfieldNId" column and writes the matching
        /// name into the display row's "PfieldNName" column.
        /// </summary>
        public void SetPfieldNameFieldInRow(PfeltTypeEnum pfield, DataRow row, DataRow rowDisplay)
        {
            string pfieldNr = GetPfieldNameFromType(pfield, true);
            string pfieldName = GetPfieldNameFromType(pfield, false);
            string name = " ";
            if (DataExistsForName(row, pfieldNr))
            {
                // The cast requires the id column to hold strings, since the name lists are keyed
                // by string.
                string pfieldId = (string)row[pfieldNr];
                // PfieldMap has no entry for fields that PopulateOnePfieldConditionally skipped,
                // so such fields keep the single-space name.
                if (PfieldMap.ContainsKey(pfield) && PfieldMap[pfield].FinnesId(pfieldId))
                {
                    name = PfieldMap[pfield][pfieldId];
                }
            }
            rowDisplay[pfieldName] = name;
        }

        private string GetPfieldNameFromType(PfeltTypeEnum pfield, bool isNr)
        {
            // Example: a field with integer value 3 gives "Pfield3Id" when isNr is true and
            // "Pfield3Name" otherwise.
            string pfieldName = $"Pfield{(int) pfield}";
            return pfieldName + (isNr ? "Id" : "Name");
        }
    }
}
