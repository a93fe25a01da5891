/*
 * Builds the employee information report. It loads settings and lookup lists, runs the report
 * query and copies each result row into a new table, turning codes and ids into display text on
 * the way. It then returns that table as formatted XML. HentRapport drives the whole path.
 * InitializeReport must run first, because the column builders and the row loop read the flags it
 * sets: alphanumeric department id, position history and cost center use. The licence decides
 * whether project and production columns appear, and the same checks pick which headings and
 * labels are added, so table columns, headings and labels stay in one order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Enhet;
using Calmeria.Service.Grunndata;
using Calmeria.Cargo.Sikkerhet;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using ITransactionHelper = SupportLibrary.Data.ITransactionHelper;
using ILog = SupportLibrary.Logging.ITraceLog;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// Holds the settings read by InitializeReport in instance fields, so one HentRapport call uses
    /// the same values for column building, row copying and headings.
    /// </summary>
    [Serializable]
    public class EmployeeInfoReport : RapportBase
    {
        #region Column name constants

        /// <summary>
        /// Most constants name a column both in the query result and in the report table, and the
        /// row copy indexes both with the same name. Names such as SalaryTableName,
        /// PositionCategoryName and ApplicationSetupName exist only in the report table and are
        /// filled from lookups.
        /// </summary>
        private const string EmployeeName = "EmployeeName";
        private const string EmployeeId = "EmployeeId";
        private const string Phone = "Phone";
        private const string CompanyName = "CompanyName";
        private const string DepartmentId = "DepartmentId";
        private const string DepartmentIdAlpha = "DepartmentIdAlpha";
        private const string DepartmentName = "DepartmentName";
        private const string PositionStartDate = "PositionStartDate";
        private const string PositionEndDate = "PositionEndDate";
        private const string WorkingPercentage = "WorkingPercentage";
        private const string CardNumber = "CardNumber";
        private const string SalaryId = "SalaryId";
        private const string Gender = "Gender";
        private const string SalaryTableId = "SalaryTableId";
        private const string VacationAllowanceCurrent = "VacationAllowanceCurrent";
        private const string VacationAllowanceOriginal = "VacationAllowanceOriginal";
        private const string BirthDate = "BirthDate";
        private const string PositionCategoryId = "PositionCategoryId";
        private const string SocialSecurityNumber = "SocialSecurityNumber";
        private const string Email = "Email";
        private const string SetupId = "SetupId";
        private const string ProjectSetupId = "ProjectSetupId";
        private const string ProjectSetupName = "ProjectSetupName";
        private const string UserName = "UserName";
        private const string DefaultJobSelection = "DefaultJobSelection";
        private const string DefaultJobDescription = "DefaultJobDescription";
        private const string CostCenterType = "CostCenterType";
        private const string SalaryTableName = "SalaryTableName";
        private const string CalendarId = "CalendarId";
        private const string PositionCategoryName = "PositionCategoryName";
        private const string CalendarName = "CalendarName";
        private const string ShiftPlanName = "ShiftPlanName";
        private const string ShiftPlanNr = "ShiftPlanNr";
        private const string WageGroupId = "WageGroupId";
        private const string WageGroupName = "WageGroupName";
        private const string OvertimeCode = "OvertimeCode";
        private const string OvertimeCodeName = "OvertimeCodeName";
        private const string ApplicationSetupName = "ApplicationSetupName";
        private const string SelfDeclaredSickleaveLock = "SelfDeclaredSickleaveLock";
        private const string WeaSetupId = "WeaSetupId";
        private const string WeaSetupName = "WeaSetupName";
        private const string PositionDescription = "PositionDescription";
        private const string CostCenterName = "CostCenterName";
        private const string PositionCostCenterDescription = "PositionCostCenterDescription";
        private const string Pfield1Name = "Pfield1Name";
        private const string Pfield2Name = "Pfield2Name";
        private const string Pfield3Name = "Pfield3Name";
        private const string Pfield4Name = "Pfield4Name";
        private const string Pfield5Name = "Pfield5Name";

        #endregion Column name constants

        /// <summary>
        /// One trace logger shared by all instances, used for entry, exit and caught exceptions.
        /// </summary>
        private static readonly ILog Log = LogHelper.GetTraceLogger(typeof(EmployeeInfoReport));

        /// <summary>
        /// True when the bruke_ksted system value is anything other than null, empty or "0". It
        /// gates the cost center description and the cost center headings.
        /// </summary>
        private bool usesCostCenters = false;
        /// <summary>
        /// Chooses between DepartmentIdAlpha (string) and DepartmentId (int). The column builder,
        /// the row copy and the headings must all follow the same choice, since a DataRow indexer
        /// throws ArgumentException for a column the table does not have.
        /// </summary>
        private bool useDepartmentIdAlpha = false;
        /// <summary>
        /// When true, a PositionDescription column is added right after the employee id and filled
        /// from the query row.
        /// </summary>
        private bool positionHistoryEnabled;

        /// <summary>
        /// Licence read in InitializeReport. Its Prosjekt and Produksjon flags gate the project and
        /// production columns in both the table and the headings.
        /// </summary>
        private LisensCargo LicenceCargo;
        /// <summary>
        /// Position categories keyed by id, used to turn a row's PositionCategoryId into its Navn.
        /// </summary>
        private GeneriskIdOgCargoListe<int, StillingskategoriCargo> PositionCategoryList;

        /// <summary>
        /// Only sets the report type; settings are loaded later, per run, by InitializeReport.
        /// </summary>
        public EmployeeInfoReport()
        {
            Log.TraceEntry();
            _rapportType = RapportTypeEnum.EmployeeInformationReport;
            Log.TraceExit();
        }

        /// <summary>
        /// Reads the settings and lookups that the rest of the report depends on, all through the
        /// caller's transaction. HentRapport calls it before any column is built, because the
        /// column builders read useDepartmentIdAlpha and positionHistoryEnabled and the loop reads
        /// LicenceCargo and PositionCategoryList.
        /// </summary>
        private void InitializeReport(ITransactionHelper transaction)
        {
            GrunndataService grunndataService = new GrunndataService();
            SikkerhetService securityService = new SikkerhetService();
            StillingsKategoriService positionCategoryService = new StillingsKategoriService();

            SettSpraakkode();

            var costCenterSystemValue = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.bruke_ksted, transaction);
            // Example: a value of "1" sets the flag, while null, "" or "0" leave it at its default
            // false.
            if (!string.IsNullOrEmpty(costCenterSystemValue) && costCenterSystemValue != "0")
            {
                usesCostCenters = true;
            }

            useDepartmentIdAlpha = grunndataService.IsDepartmentIdAlphaNumeric(transaction);
            positionHistoryEnabled = grunndataService.IsPositionHistoryEnabled(transaction);
            LicenceCargo = securityService.HentLisens(transaction);
            PositionCategoryList = positionCategoryService.HentStillingsKategorier(transaction);
        }

        /// <summary>
        /// Adds the four leading columns in the order department id, department name, employee
        /// name, employee id, then PositionDescription when position history is on. This order
        /// matches the first headings added in HentRapport.
        /// </summary>
        private void AddEmployeeAndDepartmentColumns(DataTable table)
        {
            // Only one department id column exists in the table: typed string for alphanumeric ids
            // and int otherwise.
            var departmentIdColumn = useDepartmentIdAlpha
                ? new DataColumn(DepartmentIdAlpha, typeof(string))
                : new DataColumn(DepartmentId, typeof(int));

            var departmentNameColumn = new DataColumn(DepartmentName, typeof(string));
            var employeeNameColumn = new DataColumn(EmployeeName, typeof(string));
            var employeeIdColumn = new DataColumn(EmployeeId, typeof(decimal));

            table.Columns.AddRange(new[]
            {
                departmentIdColumn,
                departmentNameColumn,
                employeeNameColumn,
                employeeIdColumn
            });

            if (positionHistoryEnabled)
            {
                table.Columns.Add(new DataColumn(PositionDescription, typeof(string)));
            }
        }

        /// <summary>
        /// The AddRange order below, not the declaration order, sets the column order, so Phone
        /// comes after SocialSecurityNumber. headingColumns and labelColumns in HentRapport list
        /// the same columns in the same order, so a column moved here needs the same move in both.
        /// </summary>
        private void AddPositionGeneralInfoColumns(DataTable table)
        {
            var phoneColumn = new DataColumn(Phone, typeof(string));
            var companyNameColumn = new DataColumn(CompanyName, typeof(string));
            var positionStartDateColumn = new DataColumn(PositionStartDate, typeof(DateTime));
            var positionEndDateColumn = new DataColumn(PositionEndDate, typeof(DateTime));
            var workingPercentageColumn = new DataColumn(WorkingPercentage, typeof(decimal));
            var cardNumberColumn = new DataColumn(CardNumber, typeof(decimal));
            var salaryIdColumn = new DataColumn(SalaryId, typeof(string));
            var genderColumn = new DataColumn(Gender, typeof(string));
            var salaryTableNameColumn = new DataColumn(SalaryTableName, typeof(string));
            var vacationAllowanceCurrentColumn = new DataColumn(VacationAllowanceCurrent, typeof(decimal));
            var vacationAllowanceOriginalColumn = new DataColumn(VacationAllowanceOriginal, typeof(decimal));
            var birthDateColumn = new DataColumn(BirthDate, typeof(DateTime));
            var positionCategoryIdColumn = new DataColumn(PositionCategoryId, typeof(int));
            var positionCategoryNameColumn = new DataColumn(PositionCategoryName, typeof(string));
            var socialSecurityNumberColumn = new DataColumn(SocialSecurityNumber, typeof(decimal));
            var emailColumn = new DataColumn(Email, typeof(string));
            var calendarIdColumn = new DataColumn(CalendarId, typeof(int));
            var calendarNameColumn = new DataColumn(CalendarName, typeof(string));
            var shiftPlanNrColumn = new DataColumn(ShiftPlanNr, typeof(int));
            var shiftPlanNameColumn = new DataColumn(ShiftPlanName, typeof(string));
            var wageGroupIdColumn = new DataColumn(WageGroupId, typeof(int));
            var wageGroupNameColumn = new DataColumn(WageGroupName, typeof(string));
            var overtimeCodeColumn = new DataColumn(OvertimeCode, typeof(int));
            var overtimeCodeNameColumn = new DataColumn(OvertimeCodeName, typeof(string));
            var userNameColumn = new DataColumn(UserName, typeof(string));
            var applicationSetupNameColumn = new DataColumn(ApplicationSetupName, typeof(string));
            var selfDeclaredSickleaveLockColumn = new DataColumn(SelfDeclaredSickleaveLock, typeof(DateTime));
            var weaSetupIdColumn = new DataColumn(WeaSetupId, typeof(int));
            var weaSetupNameColumn = new DataColumn(WeaSetupName, typeof(string));

            table.Columns.AddRange(new[]
            {
                companyNameColumn,
                positionStartDateColumn,
                positionEndDateColumn,
                workingPercentageColumn,
                cardNumberColumn,
                salaryIdColumn,
                genderColumn,
                salaryTableNameColumn,
                vacationAllowanceCurrentColumn,
                vacationAllowanceOriginalColumn,
                birthDateColumn,
                positionCategoryIdColumn,
                positionCategoryNameColumn,
                socialSecurityNumberColumn,
                phoneColumn,
                emailColumn,
                calendarIdColumn,
                calendarNameColumn,
                shiftPlanNrColumn,
                shiftPlanNameColumn,
                wageGroupIdColumn,
                wageGroupNameColumn,
                overtimeCodeColumn,
                overtimeCodeNameColumn,
                userNameColumn,
                applicationSetupNameColumn,
                selfDeclaredSickleaveLockColumn,
                weaSetupIdColumn,
                weaSetupNameColumn
            });
        }

        /// <summary>
        /// Adds the project setup, default job and five Pfield name columns. HentRapport calls this
        /// only when the licence has Prosjekt or Produksjon, and fills these columns only under the
        /// same check.
        /// </summary>
        private void AddProjectAndProductionColumns(DataTable table)
        {
            var projectSetupNameColumn = new DataColumn(ProjectSetupName, typeof(string));
            var defaultJobDescriptionColumn = new DataColumn(DefaultJobDescription, typeof(string));
            var pfieldColumn1 = new DataColumn(Pfield1Name, typeof(string));
            var pfieldColumn2 = new DataColumn(Pfield2Name, typeof(string));
            var pfieldColumn3 = new DataColumn(Pfield3Name, typeof(string));
            var pfieldColumn4 = new DataColumn(Pfield4Name, typeof(string));
            var pfieldColumn5 = new DataColumn(Pfield5Name, typeof(string));

            table.Columns.AddRange(new[]
            {
                projectSetupNameColumn,
                defaultJobDescriptionColumn,
                pfieldColumn1,
                pfieldColumn2,
                pfieldColumn3,
                pfieldColumn4,
                pfieldColumn5
            });
        }

        /// <summary>
        /// Returns the date moved three hours later. A value at 00:00 becomes 03:00 on the same
        /// day, so the calendar day changes only for times at or after 21:00. DateTime.AddHours
        /// throws ArgumentOutOfRangeException if the result would pass DateTime.MaxValue.
        /// </summary>
        private DateTime BypassDateMinValue(DateTime date)
        {
            return date.AddHours(3);
        }

        /// <summary>
        /// Runs the whole report and returns a list holding one XML document. It calls
        /// InitializeReport, builds the query cargo, runs the query, creates the columns and copies
        /// and translates each row. It then builds headings, labels and format settings and turns
        /// the DataSet into report XML. An exception in the data part is logged and rethrown; the
        /// heading part runs only after the table is complete.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();

            XmlDocumentSerializable resultDoc = new XmlDocumentSerializable();

            var da = new RapporteringSqlDB();
            var systemService = new OppsettService();
            var employeeService = new AnsattService();
            var costCenterService = new KostnadsstedService();
            var employeeAssignmentService = new AnsattTilordningService();

            StringCollection headingColumns = new StringCollection();
            StringCollection labelColumns = new StringCollection();

            Tittel = WinTid.AnsattData;

            DataSet resultSet;

            try
            {
                InitializeReport(transaction);
                // The cargo is built after InitializeReport and also supplies EmployeeList, which
                // the loop uses to find each row's position.
                var cargo = RapportAssembler.CreateEmployeeInfoReportCargo(this);

                // Only ds.Tables[0] is read, and each of its rows gives one report row, so an
                // empty result yields a table with columns and no rows.
                DataSet ds = da.EmployeeInfoReport(cargo, transaction);

                // The table name "Table" becomes the element name of each row in the XML from
                // resultSet.GetXml().
                var employeeInfoReportTable = new DataTable("Table");

                AddEmployeeAndDepartmentColumns(employeeInfoReportTable);
                AddPositionGeneralInfoColumns(employeeInfoReportTable);

                //show project and production columns only if licence includes it
                if (LicenceCargo.Prosjekt || LicenceCargo.Produksjon)
                {
                    AddProjectAndProductionColumns(employeeInfoReportTable);
                }

                // The helper gets the report table, the query DataSet and the licence. It exposes
                // the lookups AllWageTypes, AllAppSetups and AllProjectSetups, plus setters that
                // fill columns of a row. It keeps PositionId between calls, so the loop sets that
                // value for each row before its setters run.
                var helper = new EmployeeInfoReportHelper(employeeService, costCenterService, systemService, employeeAssignmentService,
                    usesCostCenters, employeeInfoReportTable, ds, LicenceCargo, long.MinValue, transaction);

                resultSet = new DataSet();

                // Each iteration copies one query row into a new report row. Nulls become a blank
                // " ", an empty string, DBNull or a minimum date, depending on the column.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow row = ds.Tables[0].Rows[i];

                    DataRow newRow = employeeInfoReportTable.NewRow();

                    if (useDepartmentIdAlpha)
                    {
                        newRow[DepartmentIdAlpha] = row[DepartmentIdAlpha];
                    }
                    else
                    {
                        newRow[DepartmentId] = row[DepartmentId];
                    }

                    newRow[DepartmentName] = row[DepartmentName];
                    newRow[EmployeeName] = row[EmployeeName];

                    // The unboxing cast needs the query column to hold a decimal; any other boxed
                    // type throws InvalidCastException.
                    decimal aNr = (decimal)row[EmployeeId];

                    // The decimal id is cast to long to compare with ExternalEmployeeId, dropping
                    // any fraction (1234.0 becomes 1234). If several assignments match, the first
                    // in EmployeeList order is used.
                    EmployeeAssignmentCargo employeeAssignment = cargo.EmployeeList.Values.FirstOrDefault(x => x.ExternalEmployeeId == (long)aNr);

                    // Set before the SetFieldInRow calls further down, so the helper works on this
                    // employee's position.
                    helper.PositionId = employeeAssignment.PositionId;
                    newRow[EmployeeId] = (decimal)row[EmployeeId];

                    if (positionHistoryEnabled)
                    {
                        newRow[PositionDescription] = row[PositionDescription];
                    }

                    newRow[Phone] = row[Phone];
                    newRow[CompanyName] = row[CompanyName];

                    // The start date is cast without a null check, so the query must return a
                    // value. It is moved three hours by BypassDateMinValue, while the end date
                    // below is copied unchanged.
                    var positionStartDate = (DateTime)row[PositionStartDate];
                    positionStartDate = BypassDateMinValue(positionStartDate);
                    newRow[PositionStartDate] = positionStartDate;

                    if (!row.IsNull(PositionEndDate))
                    {
                        newRow[PositionEndDate] = (DateTime)row[PositionEndDate];
                    }
                    else
                    {
                        // A null end date is stored as the value from DATETIME_MINVALUE_FOR_WINTID
                        // rather than DBNull, the same as a null birth date below.
                        newRow[PositionEndDate] = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                    }

                    // Columns with no else branch, like this one, stay DBNull in the report row
                    // when the source is null.
                    if (!row.IsNull(WorkingPercentage))
                    {
                        newRow[WorkingPercentage] = row[WorkingPercentage];
                    }

                    if (!row.IsNull(CardNumber))
                    {
                        newRow[CardNumber] = row[CardNumber];
                    }

                    if (!row.IsNull(SalaryId))
                    {
                        newRow[SalaryId] = row[SalaryId];
                    }
                    else
                    {
                        // A null salary id becomes a single space, the same " " filler used for
                        // other missing text columns.
                        newRow[SalaryId] = " ";
                    }

                    // The stored gender number goes through GenderEnumHelper.FromInt and is shown
                    // as the first character of the matching localized word. Any value that maps
                    // to none of Male, Female or Other gets the first character of the
                    // NotSpecified text.
                    switch (GenderEnumHelper.FromInt(Convert.ToInt32(row[Gender])))
                    {
                        case GenderEnum.Male:
                            newRow[Gender] = WinTid.PersonaliaMann.Substring(0, 1);
                            break;
                        case GenderEnum.Female:
                            newRow[Gender] = WinTid.PersonaliaKvinne.Substring(0, 1);
                            break;
                        case GenderEnum.Other:
                            newRow[Gender] = WinTid.Other.Substring(0, 1);
                            break;
                        default:
                            newRow[Gender] = WinTid.NotSpecified.Substring(0, 1);
                            break;
                    }

                    // There are three outcomes: a null id gives " ", an id missing from
                    // AllWageTypes gives an empty string, and a known id gives its name.
                    if (!row.IsNull(SalaryTableId))
                    {
                        int wageTypeId = (int)row[SalaryTableId];
                        string wageTypeName = "";
                        if (helper.AllWageTypes.FinnesId(wageTypeId))
                        {
                            wageTypeName = helper.AllWageTypes[wageTypeId];
                        }

                        newRow[SalaryTableName] = wageTypeName;
                    }
                    else
                    {
                        newRow[SalaryTableName] = " ";
                    }

                    if (!row.IsNull(VacationAllowanceCurrent))
                    {
                        newRow[VacationAllowanceCurrent] = row[VacationAllowanceCurrent];
                    }

                    if (!row.IsNull(VacationAllowanceOriginal))
                    {
                        newRow[VacationAllowanceOriginal] = row[VacationAllowanceOriginal];
                    }

                    if (!row.IsNull(BirthDate))
                    {
                        var date = (DateTime)row[BirthDate];
                        date = BypassDateMinValue(date);
                        newRow[BirthDate] = date;
                    }
                    else
                    {
                        newRow[BirthDate] = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                    }

                    // Convert.ToInt32 accepts any numeric column type, and the name is looked up
                    // in PositionCategoryList by that id. With a null id the id cell stays DBNull
                    // and only the name is set to " ".
                    if (!row.IsNull(PositionCategoryId))
                    {
                        int positionCategoryId = Convert.ToInt32(row[PositionCategoryId]);
                        newRow[PositionCategoryId] = positionCategoryId;
                        newRow[PositionCategoryName] = PositionCategoryList[positionCategoryId].Navn;
                    }
                    else
                    {
                        newRow[PositionCategoryName] = " ";
                    }

                    if (!row.IsNull(SocialSecurityNumber))
                    {
                        newRow[SocialSecurityNumber] = row[SocialSecurityNumber];
                    }

                    if (!row.IsNull(Email))
                    {
                        newRow[Email] = row[Email];
                    }
                    else
                    {
                        newRow[Email] = " ";
                    }

                    // The helper fills the calendar columns. The shift plan columns are copied
                    // straight from the query row: a null number stays DBNull and a null name
                    // becomes an empty string.
                    helper.SetFieldInRow(EmployeeInfoReportHelper.FieldType.Calendar, newRow);
                    newRow[ShiftPlanNr] = !row.IsNull(ShiftPlanNr) ? row[ShiftPlanNr] : DBNull.Value;
                    newRow[ShiftPlanName] = !row.IsNull(ShiftPlanName) ? row[ShiftPlanName] : string.Empty;

                    // The helper fills the wage type, cost center name and overtime code columns
                    // for the current PositionId; usesCostCenters is passed along to the cost
                    // center setter.
                    helper.SetFieldInRow(EmployeeInfoReportHelper.FieldType.WageType, newRow);
                    helper.SetCostCenterFieldInRow(CostCenterName, newRow, usesCostCenters);
                    helper.SetOvertimeFieldInRow(OvertimeCodeName, OvertimeCode, newRow);

                    if (!row.IsNull(UserName))
                    {
                        newRow[UserName] = row[UserName];
                    }
                    else
                    {
                        newRow[UserName] = " ";
                    }

                    // As with the salary table: a null SetupId gives " ", an unknown id gives "",
                    // and a known id gives its name from AllAppSetups.
                    if (!row.IsNull(SetupId))
                    {
                        int setupId = (int)row[SetupId];
                        newRow[ApplicationSetupName] = helper.AllAppSetups.FinnesId(setupId) ? helper.AllAppSetups[setupId] : "";
                    }
                    else
                    {
                        newRow[ApplicationSetupName] = " ";
                    }

                    // This is the same licence check used for the columns, so the project columns
                    // exist whenever they are written here.
                    if (LicenceCargo.Prosjekt || LicenceCargo.Produksjon)
                    {
                        if (!row.IsNull(ProjectSetupId))
                        {
                            int projectSetupId = (int)row[ProjectSetupId];
                            // An id not in AllProjectSetups gives " " here, unlike the wage type
                            // and setup lookups above, which give an empty string.
                            newRow[ProjectSetupName] = helper.AllProjectSetups.ContainsKey(projectSetupId) ? helper.AllProjectSetups[projectSetupId].Navn : " ";
                        }
                        else
                        {
                            newRow[ProjectSetupName] = " ";
                        }

                        if (!row.IsNull(DefaultJobSelection))
                        {
                            // Codes 0, 1, 3, 5 and 6 map to localized texts, while 2, 4 and any
                            // other value give " ". For example, 5 gives the ProduksjonForrigeJobb
                            // text.
                            switch (Convert.ToInt32(row[DefaultJobSelection]))
                            {
                                case 0:
                                    newRow[DefaultJobDescription] = WinTid.ProduksjonFastJobb;
                                    break;
                                case 1:
                                    newRow[DefaultJobDescription] = WinTid.ProduksjonForslagTilJobb;
                                    break;
                                case 3:
                                    newRow[DefaultJobDescription] = WinTid.ProduksjonIngenProduksjonsberegning;
                                    break;
                                case 5:
                                    newRow[DefaultJobDescription] = WinTid.ProduksjonForrigeJobb;
                                    break;
                                case 6:
                                    newRow[DefaultJobDescription] = WinTid.ProduksjonIngenproduksjonJobbstempling;
                                    break;
                                default:
                                    newRow[DefaultJobDescription] = " ";
                                    break;
                            }
                        }
                        else
                        {
                            newRow[DefaultJobDescription] = " ";
                        }

                        // The helper handles each of the five Pfield types in turn, reading from
                        // the query row and writing to the new row.
                        helper.SetPfieldNameFieldInRow(PfeltTypeEnum.pfelt1, row, newRow);
                        helper.SetPfieldNameFieldInRow(PfeltTypeEnum.pfelt2, row, newRow);
                        helper.SetPfieldNameFieldInRow(PfeltTypeEnum.pfelt3, row, newRow);
                        helper.SetPfieldNameFieldInRow(PfeltTypeEnum.pfelt4, row, newRow);
                        helper.SetPfieldNameFieldInRow(PfeltTypeEnum.pfelt5, row, newRow);
                    }

                    // A null lock date becomes DateTime.MinValue, not the
                    // DATETIME_MINVALUE_FOR_WINTID value used for the other dates.
                    newRow[SelfDeclaredSickleaveLock] = !row.IsNull(SelfDeclaredSickleaveLock) ? row[SelfDeclaredSickleaveLock] : DateTime.MinValue;

                    // Filled only when cost centers are in use, matching the cost center headings
                    // added after the loop.
                    if (usesCostCenters)
                    {
                        if (!row.IsNull(CostCenterType))
                        {
                            // Codes 0, 1 and 3 map to localized texts; 2 and any other value give
                            // " ".
                            switch (Convert.ToInt32(row[CostCenterType]))
                            {
                                case 0:
                                    newRow[PositionCostCenterDescription] = WinTid.KostnadstedIngenBeregningAvKostnadssted;
                                    break;
                                case 1:
                                    newRow[PositionCostCenterDescription] = WinTid.KostnadstedFastKostnadSted;
                                    break;
                                case 3:
                                    newRow[PositionCostCenterDescription] = WinTid.KostnadstedForrigeKostnadssted;
                                    break;
                                default:
                                    newRow[PositionCostCenterDescription] = " ";
                                    break;
                            }
                        }
                        else
                        {
                            newRow[PositionCostCenterDescription] = " ";
                        }
                    }

                    // WeaSetupName is copied only when WeaSetupId is non-null; with a null id both
                    // cells stay DBNull.
                    if (!row.IsNull(WeaSetupId))
                    {
                        newRow[WeaSetupId] = row[WeaSetupId];
                        newRow[WeaSetupName] = row[WeaSetupName];
                    }

                    // The row is added to the table and then marked Unchanged by AcceptChanges.
                    employeeInfoReportTable.Rows.Add(newRow);
                    newRow.AcceptChanges();
                }

                resultSet.Tables.Add(employeeInfoReportTable);
            }
            catch (Exception ex)
            {
                // Log the error
                Log.TraceCatch(ex);
                // A bare throw rethrows the same exception with its stack trace, so nothing after
                // the try block runs.
                throw;
            }

            // Uses the same flag as the column builder, so the first heading names the department
            // id column that actually exists.
            var departmentIdKey = useDepartmentIdAlpha ? DepartmentIdAlpha : DepartmentId;

            // labelColumns holds the shown captions and headingColumns the matching column names,
            // entry for entry. Each addition below adds the same number of entries to both, in
            // table column order.
            labelColumns.AddRange(new[] { WinTid.AvdelingFormAvdelingNr, WinTid.AvdelingFormAvdelingNavn, WinTid.WinTid_Generell_Ansattnavn, WinTid.WinTid_Generell_Ansattnr });
            headingColumns.AddRange(new[] { departmentIdKey, DepartmentName, EmployeeName, EmployeeId });

            // The position description heading sits right after the employee id, where
            // AddEmployeeAndDepartmentColumns puts that column.
            if (positionHistoryEnabled)
            {
                labelColumns.Add(WinTid.Description);
                headingColumns.Add(PositionDescription);
            }

            // Same order as the AddRange in AddPositionGeneralInfoColumns, including Phone after
            // the social security number; 29 labels here match 29 headings below.
            labelColumns.AddRange(new[]
            {
                WinTid.FirmaFormFrimaNavn,
                WinTid.PersonaliaAnsattFomDato,
                WinTid.PersonaliaAnsattTomDato,
                WinTid.PersonaliaStillingsprosent,
                WinTid.PersonaliaKortnummer,
                WinTid.PersonaliaLonnsnummer,
                WinTid.PersonaliaKjonn,
                WinTid.PersonaliaLonnartTabell,
                WinTid.PersonaliaRettTilFerieIAar,
                WinTid.PersonaliaOpptjentFerie,
                WinTid.PersonaliaFodselsdato,
                WinTid.WinTid_EmployeeInfoReport_WageTypeNumber,
                WinTid.WinTid_EmployeeInfoReport_WageTypeName,
                WinTid.PersonaliaPersonNummer,
                WinTid.Phone,
                WinTid.PersonaliaEpostAdresse,
                WinTid.PersonaliaKalenderNr,
                WinTid.WinTid_Generell_Kalendernavn,
                WinTid.ShiftPlanNr,
                WinTid.WinTid_EmployeeInfoReport_ShiftPlanName,
                WinTid.PersonaliaLonnsgruppe,
                WinTid.LonsgruppeNavn,
                WinTid.OvertimeCodeId,
                WinTid.OvertimeCodesName,
                WinTid.WinTid_Generell_BrukerNavn,
                WinTid.WinTid_Generell_EmployeeSetup,
                WinTid.SelfDeclaredSickLeaveLock,
                WinTid.AMLOppsett,
                WinTid.WEASetupName
            });

            headingColumns.AddRange(new[]
            {
                CompanyName,
                PositionStartDate,
                PositionEndDate,
                WorkingPercentage,
                CardNumber,
                SalaryId,
                Gender,
                SalaryTableName,
                VacationAllowanceCurrent,
                VacationAllowanceOriginal,
                BirthDate,
                PositionCategoryId,
                PositionCategoryName,
                SocialSecurityNumber,
                Phone,
                Email,
                CalendarId,
                CalendarName,
                ShiftPlanNr,
                ShiftPlanName,
                WageGroupId,
                WageGroupName,
                OvertimeCode,
                OvertimeCodeName,
                UserName,
                ApplicationSetupName,
                SelfDeclaredSickleaveLock,
                WeaSetupId,
                WeaSetupName
            });

            //show project and production columns only if licence includes it
            if (LicenceCargo.Prosjekt || LicenceCargo.Produksjon)
            {
                // Added only under the same licence check as the columns: seven headings with
                // seven labels.
                var projectHeadingColumns = new[] { ProjectSetupName, DefaultJobDescription, Pfield1Name, Pfield2Name, Pfield3Name, Pfield4Name, Pfield5Name };
                var projectLabelColumns = new[] { WinTid.TilgangOgRettigheterProsjektOppsett, WinTid.ProduksjonDagenStarterMed, WinTid.FastPfelt1, WinTid.FastPfelt2, WinTid.FastPfelt3, WinTid.FastPfelt4, WinTid.FastPfelt5 };

                headingColumns.AddRange(projectHeadingColumns);
                labelColumns.AddRange(projectLabelColumns);
            }

            if (usesCostCenters)
            {
                // Cost center headings come last and are added only when cost centers are in use:
                // two headings with two labels.
                var costCenterHeadingColumns = new[] { PositionCostCenterDescription, CostCenterName };
                var costCenterLabelColumns = new[] { WinTid.ProduksjonDagenStarterMed, WinTid.Kostnadsted };

                headingColumns.AddRange(costCenterHeadingColumns);
                labelColumns.AddRange(costCenterLabelColumns);
            }

            // Kolonner is sized from the heading count and filled from headingColumns, so it lists
            // every heading in order.
            FormatParameters format = new FormatParameters { Kolonner = new string[headingColumns.Count] };
            headingColumns.CopyTo(format.Kolonner, 0);
            // The four date columns and three decimal columns are passed separately from the full
            // column list.
            format.DatoKolonner = new string[] { PositionStartDate, PositionEndDate, BirthDate, SelfDeclaredSickleaveLock };
            format.NumeriskeKolonner = new string[] { WorkingPercentage, VacationAllowanceCurrent, VacationAllowanceOriginal };

            // The table is turned into XML through DataSet.GetXml and then passed through
            // GenererRapportXML with the format settings.
            resultDoc.LoadXml(resultSet.GetXml());
            resultDoc = GenererRapportXML(resultDoc, format, false, false);

            // Labels are copied into an array in the same order as Kolonner before being handed to
            // ByttKolonneOverskrifter.
            var newHeadingStrings = new string[labelColumns.Count];
            labelColumns.CopyTo(newHeadingStrings, 0);

            resultDoc = ByttKolonneOverskrifter(resultDoc, newHeadingStrings);

            Log.TraceExit(resultDoc);
            // The result is always a list with exactly one document.
            return new List<XmlDocumentSerializable> { resultDoc };
        }
    }
}
