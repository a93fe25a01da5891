/*
 * Turns cost-centre export rows into formatted field strings and handles the bookkeeping around an
 * export run. The two GetFormattedValue methods pick a row value by the configured field ID. They
 * pass it, with that field's settings, to ApplyFieldFormat for fixed-width output or to
 * ApplyRowFieldFormat for XML output. Both fill an empty date format from the application setting
 * and write it back onto the setup object. The ApplyFieldFormat overloads convert numbers and
 * dates to text and funnel into the string overload, which applies the display filter, date, hour
 * and substring formats before padding or cutting to a fixed length.
 * RetrieveEmployeeIdForSelection builds the list of position IDs for a run, and the two transfer
 * methods pass such lists and the run's date interval to ApprovalService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.Approval;
using Calmeria.Service.Ansatt;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Export
{
    public partial class ExportService
    {
        /// <summary>
        /// Converts the FieldID value into string and to override the values of the filters and
        /// Can set custom formattings and justifcations.
        /// </summary>
        /// <param name="eCargo"></param>
        /// <param name="cargo"></param>
        /// <returns></returns>
        public string GetFormattedValueFromCostCenterExportByFieldId(ExportSetupFormatCargo eCargo, VariousExportCargo cargo)
        {
            // The fifth argument of ApplyFieldFormat is the date format, the sixth the hour format
            // and the seventh the substring format, so the single FieldFormat setting means a
            // different thing per field: a date pattern for date fields, an hour format for Result
            // and a substring rule for the identifier fields. Field IDs not listed here return
            // null.
            switch (eCargo.FieldID)
            {
                case (int)CostCenterExportFieldEnum.EmployeePositionId: // Position
                    // Identifier fields pass FieldFormat in the substring slot, so a setting such
                    // as (1,4) keeps the first four characters before the value is padded or cut
                    // to FixedLength.
                    return ApplyFieldFormat(cargo.PositionIdString, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);

                case (int)CostCenterExportFieldEnum.EmployeeWageNumber: // Employee Wage Number
                    return ApplyFieldFormat(cargo.EmployeeWageNumber, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);

                case (int)CostCenterExportFieldEnum.FirmId: // Firm No
                    return ApplyFieldFormat(cargo.FirmId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);

                case (int)CostCenterExportFieldEnum.DepartmentId: // Department
                    return ApplyFieldFormat(cargo.DepartmentId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);

                case (int)CostCenterExportFieldEnum.DepartmentIdAlfa: // Department (Alpha)
                    return ApplyFieldFormat(cargo.DepartmentAlfaId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);

                case (int)CostCenterExportFieldEnum.Date: // Date

                    // An empty format is replaced by the application's date format and stored back
                    // on eCargo, so the setup object keeps that value for every later row and
                    // every caller that reuses it.
                    if (string.IsNullOrEmpty(eCargo.FieldFormat))
                    {
                        eCargo.FieldFormat = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyFieldFormat(cargo.DateString, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null);

                case (int)CostCenterExportFieldEnum.StartDatePeriod: // Period Start
                    if (string.IsNullOrEmpty(eCargo.FieldFormat))
                    {
                        eCargo.FieldFormat = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyFieldFormat(cargo.StartDatePeriod, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null);

                case (int)CostCenterExportFieldEnum.EndDatePeriod: // Period End
                    if (string.IsNullOrEmpty(eCargo.FieldFormat))
                    {
                        eCargo.FieldFormat = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyFieldFormat(cargo.EndDatePeriod, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null);

                case (int)CostCenterExportFieldEnum.Result: // Result

                    // Result goes through the hour format slot; if the hour-formatted text starts
                    // with a minus sign, the sign is kept out of the padding and put back in
                    // front.
                    return ApplyFieldFormat(cargo.Result, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, eCargo.FieldFormat, null);

                case (int)CostCenterExportFieldEnum.JobCategoryId: // JobTypeID
                    return ApplyFieldFormat(cargo.JobCategoryId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                case (int)CostCenterExportFieldEnum.WageType: // WageTypeId
                    return ApplyFieldFormat(cargo.WageType, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                case (int)CostCenterExportFieldEnum.CostCenterLevel1: // Cost center Level 1
                    return ApplyFieldFormat(cargo.CostCenterLevel1, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                case (int)CostCenterExportFieldEnum.CostCenterLevel2: // Cost center Level 2
                    return ApplyFieldFormat(cargo.CostCenterLevel2, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                case (int)CostCenterExportFieldEnum.CostCenterLevel3: // Cost center Level 3
                    return ApplyFieldFormat(cargo.CostCenterLevel3, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                case (int)CostCenterExportFieldEnum.CostCenterLevel4: // Cost center Level 4
                    return ApplyFieldFormat(cargo.CostCenterLevel4, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                case (int)CostCenterExportFieldEnum.CostCenterLevel5: // Cost center Level 5
                    return ApplyFieldFormat(cargo.CostCenterLevel5, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                case (int)CostCenterExportFieldEnum.EmployeePersonNumber: // Employee Person Number
                    // The person number ignores FieldFormat and is only padded or cut to
                    // FixedLength.
                    return ApplyFieldFormat((cargo.EmployeePersonNumber), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null);
                case (int)CostCenterExportFieldEnum.ExternalEmployeeId:
                    return ApplyFieldFormat(cargo.ExternalEmployeeId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                case (int)CostCenterExportFieldEnum.WeekNr:
                    // The week number likewise takes no format, only length, adjustment and fill.
                    return ApplyFieldFormat(cargo.WeekNr, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null);
                case (int)CostCenterExportFieldEnum.CurrentDate:
                    if (string.IsNullOrEmpty(eCargo.FieldFormat))
                    {
                        eCargo.FieldFormat = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }
                    // Today's date is turned into text with the current culture's default pattern
                    // and then parsed back by ApplyDateFormat, which also uses the current
                    // culture, before the configured pattern is applied.
                    return ApplyFieldFormat(DateTime.Today.ToString(), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null);
                case (int)CostCenterExportFieldEnum.EmployeeDateOfBirth:
                    // Unlike the other date fields, date of birth gets no default format, so an
                    // empty FieldFormat leaves its text unformatted apart from padding.
                    return ApplyFieldFormat(cargo.EmployeeDateOfBirth, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null);
                case (int)CostCenterExportFieldEnum.CountryCode:
                    return ApplyFieldFormat(cargo.CountryCode, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null);
                case (int)CostCenterExportFieldEnum.ExternalPositionId:
                    return ApplyFieldFormat(cargo.ExternalPositionId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                case (int)CostCenterExportFieldEnum.CorrelationId:
                    return ApplyFieldFormat(cargo.CorrelationId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts the FieldID value into string and to override the values of the filters to be exported into XML files
        /// Can set custom formattings and justifcations.
        /// </summary>
        /// <param name="esc"></param>
        /// <param name="eCargo"></param>
        /// <param name="cargo"></param>
        /// <param name="rowNumber"></param>
        /// <param name="isPreview"></param>
        /// <returns></returns>
        public string GetFormattedValueForXmlFromCostCenterExportByFieldId(ExportSetupCargo esc, ExportSetupXMLFormatCargo eCargo,
            VariousExportCargo cargo, int rowNumber, bool isPreview = false)
        {
            // Mirrors the fixed-width method but uses ApplyRowFieldFormat with no length,
            // adjustment or fill. Format goes in the fourth position for identifier fields, the
            // second for date fields and the third for Result. Some fields return null depending
            // on SumLevel, and unknown IDs return null.
            switch (eCargo.FieldID)
            {
                case (int)CostCenterExportFieldEnum.EmployeePositionId: // Position
                    return ApplyRowFieldFormat(cargo.PositionIdString, null, null, eCargo.Format);

                case (int)CostCenterExportFieldEnum.EmployeeWageNumber: // Employee
                    return ApplyRowFieldFormat(cargo.EmployeeWageNumber, null, null, eCargo.Format);

                case (int)CostCenterExportFieldEnum.FirmId: // Firm No
                    return ApplyRowFieldFormat(cargo.FirmId, null, null, eCargo.Format);

                case (int)CostCenterExportFieldEnum.DepartmentId: // Department
                    return ApplyRowFieldFormat(cargo.DepartmentId, null, null, eCargo.Format);

                case (int)CostCenterExportFieldEnum.DepartmentIdAlfa: // Department (Alpha)
                    return ApplyRowFieldFormat(cargo.DepartmentAlfaId, null, null, eCargo.Format);

                case (int)CostCenterExportFieldEnum.Date: // Date
                    // Outside a preview, the single Date value is written only when the setup's
                    // SumLevel is 1; any other level yields null for this field.
                    if (isPreview || esc.SumLevel == 1)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.DateString, eCargo.Format);
                    }
                    return null;

                case (int)CostCenterExportFieldEnum.StartDatePeriod: // Period Start
                    // Period start and end are written only at SumLevel 0 or in a preview, the
                    // opposite of the Date field; otherwise they are null.
                    if (isPreview || esc.SumLevel == 0)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.StartDatePeriod, eCargo.Format);
                    }
                    return null;

                case (int)CostCenterExportFieldEnum.EndDatePeriod: // Period End
                    if (isPreview || esc.SumLevel == 0)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.EndDatePeriod, eCargo.Format);
                    }
                    return null;

                case (int)CostCenterExportFieldEnum.WageType: // Wage type
                    return ApplyRowFieldFormat(cargo.WageType, null, null, eCargo.Format);

                case (int)CostCenterExportFieldEnum.Result: // Result
                    return ApplyRowFieldFormat(cargo.Result, null, eCargo.Format);

                case (int)CostCenterExportFieldEnum.FixedValue: // Rules field
                    // A fixed value is returned exactly as configured, with no formatting and
                    // nothing read from the row.
                    return eCargo.FieldValue;

                case (int)CostCenterExportFieldEnum.CostCenterLevel1: // Cost center Level 1
                    return ApplyRowFieldFormat(cargo.CostCenterLevel1, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.CostCenterLevel2: // Cost center Level 2
                    return ApplyRowFieldFormat(cargo.CostCenterLevel2, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.CostCenterLevel3: // Cost center Level 3
                    return ApplyRowFieldFormat(cargo.CostCenterLevel3, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.CostCenterLevel4: // Cost center Level 4
                    return ApplyRowFieldFormat(cargo.CostCenterLevel4, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.CostCenterLevel5: // Cost center Level 5
                    return ApplyRowFieldFormat(cargo.CostCenterLevel5, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.JobCategoryId: // POSITION CATEGORY ID
                    return ApplyRowFieldFormat(cargo.JobCategoryId, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.EmployeePersonNumber: // Employee Person Number
                    // An int.MinValue length makes ApplyFieldFormat keep the value's own length,
                    // so the person number is neither padded nor cut, and the fill character and
                    // adjustment have no effect.
                    return ApplyFieldFormat(cargo.EmployeePersonNumber, int.MinValue, 0, "0", null, null, null);
                case (int)CostCenterExportFieldEnum.RowNumber:
                    // The row number comes from the caller, not from the row data, and is rendered
                    // with the current culture.
                    return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture));
                case (int)CostCenterExportFieldEnum.AutomaticSequenceNumber:
                    // The sequence number is read from the instance field _lopenummer rather than
                    // from the row, so the output is whatever that field holds when this line
                    // runs.
                    return ApplyRowFieldFormat(_lopenummer, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.ExternalEmployeeId:
                    return ApplyRowFieldFormat(cargo.ExternalEmployeeId, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.WeekNr:
                    return ApplyRowFieldFormat(cargo.WeekNr, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.CurrentDate:
                    // CurrentDate gets the same default format as the other dates but, unlike Date
                    // and the period fields, is emitted regardless of SumLevel.
                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyRowFieldFormat(DateTime.Today.ToString(), eCargo.Format);
                case (int)CostCenterExportFieldEnum.EmployeeDateOfBirth:
                    return ApplyRowFieldFormat(cargo.EmployeeDateOfBirth, eCargo.Format);
                case (int)CostCenterExportFieldEnum.CountryCode:
                    return ApplyRowFieldFormat(cargo.CountryCode, eCargo.Format);
                case (int)CostCenterExportFieldEnum.ExternalPositionId:
                    return ApplyRowFieldFormat(cargo.ExternalPositionId, null, null, eCargo.Format);
                case (int)CostCenterExportFieldEnum.CorrelationId:
                    return ApplyRowFieldFormat(cargo.CorrelationId, null, null, eCargo.Format);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Method to raise approvalLevel to transferred
        /// </summary>
        /// <param name="esc"></param>
        /// <param name="positionIds"></param>
        /// <param name="mec"></param>
        /// <param name="userId"></param>
        /// <param name="approvalService"></param>
        /// <param name="transaction"></param>
        private void RaiseApprovalLevelToTransferred(ExportSetupCargo esc, IEnumerable<long> positionIds, ManualExportCargo mec, string userId, ApprovalService approvalService, ITransactionHelper transaction)
        {
            // The position IDs are copied to a list and sent with the run's from and to dates, the
            // setup's ApprovalLevel cast to ExportSetupApprovalLevel, the user ID and the caller's
            // transaction.
            approvalService.SetApprovalTransferredForPositionsInList(positionIds.ToList(), mec.Fromdate, mec.Todate, (ExportSetupApprovalLevel)esc.ApprovalLevel, userId, transaction);
        }

        /// <summary>
        /// Method to mark work time report as transferred
        /// </summary>
        /// <param name="esc"></param>
        /// <param name="employeeIdList"></param>
        /// <param name="mec"></param>
        /// <param name="approvalService"></param>
        /// <param name="transaction"></param>
        private void MarkAsTransferred(ExportSetupCargo esc, IEnumerable<long> employeeIdList, ManualExportCargo mec, ApprovalService approvalService, ITransactionHelper transaction)
        {
            // Production and absence setups mark their own transfer column. Wage, cost-centre and
            // every other setup mark the salary column (lonn_overfort), which is Mustering.
            var typeOfTransferToMark = esc.SetupTypeEnum switch
            {
                ExportTypeEnum.P => TypeOfTransferToMark.Production,
                ExportTypeEnum.F => TypeOfTransferToMark.Absence,
                _ => TypeOfTransferToMark.Mustering
            };
            // Unlike RaiseApprovalLevelToTransferred, no user ID is passed. The setup's
            // ApprovalLevelEnum, the chosen transfer column, the listed IDs and the run's interval
            // are all handed to the approval service inside the caller's transaction.
            approvalService.MarkDateResultAsTransferredForPositionsInInterval(esc.ApprovalLevelEnum, typeOfTransferToMark, employeeIdList.ToList(), mec.Fromdate, mec.Todate, transaction);
        }

        /// <summary>
        /// Method to retrieve Employee ID for given selection criteria
        /// </summary>
        /// <param name="esc"></param>
        /// <param name="mec"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private List<long> RetrieveEmployeeIdForSelection(ExportSetupCargo esc, ManualExportCargo mec, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { esc, mec, transaction });
            // Whatever GetTransactionObject returns is used for every service call below. It is
            // finalized here, in the finally block, only when the caller passed null, so a
            // caller-supplied transaction stays open for the caller to finish.
            var tran = DataHelper.GetTransactionObject(transaction);
            var employeeIdList = new List<long>();
            var ansattService = new AnsattService();
            var employeeService = new EmployeeService();
            var identityType = AuditLogService.GetIdentity().Type;

            // Superuser and Support identities always get every employee. The flag is cleared on
            // the setup object itself, so the change outlasts this call for anything else holding
            // esc.
            if (identityType == IdentityType.Superuser || identityType == IdentityType.Support) esc.AssignedEmployeesOnly = false;
            try
            {
                // eacEsc stays empty unless AssignedEmployeesOnly is set, and it is only read in
                // that case.
                List<EmployeeAssignmentCargo> eacEsc = new List<EmployeeAssignmentCargo>();
                if (esc.AssignedEmployeesOnly)
                {
                    // For wage setups whose registration method is not All, the assigned
                    // employees are split by whether their default job selection is 3 (no
                    // production calculation), as the export query does.
                    if (esc.SetupTypeEnum == ExportTypeEnum.P && esc.RegistrationMethod != RegistrationMethodEnum.All)
                    {
                        // Project allocation keeps the assigned employees whose DefaultJob equals
                        // NoProductionCalculation; every other registration method keeps the rest.
                        if (esc.RegistrationMethod == RegistrationMethodEnum.ProjectAllocation)
                        {
                            eacEsc = esc.AssignedEmployees.Values.Where(x => x.DefaultJob == EmployeePositionCargo.NoProductionCalculation).ToList();
                        }
                        else
                        {
                            eacEsc = esc.AssignedEmployees.Values.Where(x => x.DefaultJob != EmployeePositionCargo.NoProductionCalculation).ToList();
                        }
                    }
                    else
                    {
                        eacEsc = esc.AssignedEmployees.Values.ToList();
                    }
                }

                // Each branch either filters the in-memory assigned employees, comparing each
                // selection ID as a string with the employee's value turned to text, or asks a
                // service for all matching positions after converting each selection ID with
                // Convert.ToInt32. An ID that conversion cannot read throws, and the exception is
                // logged and rethrown below. The list holds PositionId values in every branch, and
                // an unknown Selection value leaves it empty.
                switch (esc.Selection)
                {
                    // Numeric and alphanumeric department selections share one branch and the same
                    // conversion.
                    case ((int)ExportSetupSelectionEnum.Department):
                    case ((int)ExportSetupSelectionEnum.AlphaNumericDepartment):
                        employeeIdList = esc.AssignedEmployeesOnly
                            ? eacEsc.Where(x => mec.SelectionIdsList.Contains(x.Department.ToString())).Select(x => x.PositionId).ToList()
                            : employeeService.GetAllEmployeePositionIdsInDepartments(mec.SelectionIdsList.Select(x => Convert.ToInt32(x)).ToList(), esc.RegistrationMethod, tran);
                        break;
                    case ((int)ExportSetupSelectionEnum.Firm):


                        // Firm selection matches on the employee's Company value.
                        employeeIdList = esc.AssignedEmployeesOnly
                            ? eacEsc.Where(x => mec.SelectionIdsList.Contains(x.Company.ToString())).Select(x => x.PositionId).ToList()
                            : employeeService.GetAllEmployeePositionIdsInCompanies(mec.SelectionIdsList.Select(x => Convert.ToInt32(x)).ToList(), esc.RegistrationMethod, tran);
                        break;
                    case ((int)ExportSetupSelectionEnum.NoSelection):
                        // With no selection, this returns every assigned position, or every
                        // position for the registration method.
                        employeeIdList = esc.AssignedEmployeesOnly
                            ? eacEsc.Select(x => x.PositionId).ToList()
                            : employeeService.GetAllEmployeePositionIds(esc.RegistrationMethod, tran);
                        break;
                    case ((int)ExportSetupSelectionEnum.WageGroup):
                        // The wage-group service also receives the run's to-date along with the
                        // group IDs and the registration method.
                        employeeIdList = esc.AssignedEmployeesOnly
                            ? eacEsc.Where(x => mec.SelectionIdsList.Contains(x.WageGroupId.ToString())).Select(x => x.PositionId).ToList()
                            : ansattService.ListAllEmployeesInWageGroups(mec.SelectionIdsList.Select(x => Convert.ToInt32(x)).ToList(), mec.Todate, esc.RegistrationMethod, tran);
                        break;
                    default:
                        break;
                }
            }

            catch (Exception err)
            {
                // Failures are logged and rethrown unchanged; the finally block still finalizes a
                // locally obtained transaction.
                Logingformat("", " Error occured while taking retrieving Employee IDs for Selection Criteria ", TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(err);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    tran.FinalizeTransaction();
                }
            }
            // The exit trace is only reached when no exception was thrown.
            Log.TraceExit(employeeIdList);
            return employeeIdList;
        }

        /// <summary>
        /// Applies the field format settings to a decimal value
        /// </summary>
        public string ApplyFieldFormat(double word, int length, int adjustment, string specialchar, string dateformat = null, string hourformat = null, string subStringFormat = null, string displayFilter = null)
        {
            // ConvertDoubleToString produces the text, and every setting then passes to the string
            // overload unchanged.
            return ApplyFieldFormat(ConvertDoubleToString(word), length, adjustment, specialchar, dateformat, hourformat, subStringFormat, displayFilter);
        }

        /// <summary>
        /// Applies the field format settings to a decimal value, returning "0" when the result is blank
        /// </summary>
        public string ApplyFieldFormatReplaceBlankWithZero(double word, int length, int adjustment, string specialchar, string dateformat, string hourformat, string subStringFormat, string displayFilter = null)
        {
            // A display filter that rejects the value, an empty input with no fixed length, or a
            // length of zero makes ApplyFieldFormat return an empty string. This variant turns
            // that into "0" without padding it to the requested length.
            var formattedWord = ApplyFieldFormat(ConvertDoubleToString(word), length, adjustment, specialchar, dateformat, hourformat, subStringFormat, displayFilter);
            return string.IsNullOrEmpty(formattedWord) ? "0" : formattedWord;
        }

        /// <summary>
        /// Applies the field format settings to an integer value
        /// </summary>
        public string ApplyFieldFormat(int word, int length, int adjustment, string specialchar, string dateformat = null, string hourformat = null, string subStringFormat = null, string displayFilter = null)
        {
            // Same pattern as the double overload: convert to text, then format through the string
            // overload.
            return ApplyFieldFormat(ConvertIntToString(word), length, adjustment, specialchar, dateformat, hourformat, subStringFormat, displayFilter);
        }

        /// <summary>
        /// Applies the field format settings to a long value
        /// </summary>
        public string ApplyFieldFormat(long word, int length, int adjustment, string specialchar, string dateformat = null, string hourformat = null, string subStringFormat = null, string displayFilter = null)
        {
            return ApplyFieldFormat(ConvertLongToString(word), length, adjustment, specialchar, dateformat, hourformat, subStringFormat, displayFilter);
        }

        /// <summary>
        /// Applies the field format settings to a date value
        /// </summary>
        public string ApplyFieldFormat(DateTime word, int length, int adjustment, string specialchar, string dateformat = null, string hourformat = null, string subStringFormat = null, string displayFilter = null)
        {
            return ApplyFieldFormat(ConvertDateTimeToString(word), length, adjustment, specialchar, dateformat, hourformat, subStringFormat, displayFilter);
        }

        /// <summary>
        /// Applies the field format settings to an optional date value
        /// </summary>
        public string ApplyFieldFormat(DateTime? word, int length, int adjustment, string specialchar, string dateformat = null, string hourformat = null, string subStringFormat = null, string displayFilter = null)
        {
            return ApplyFieldFormat(ConvertNullableDateTimeToString(word), length, adjustment, specialchar, dateformat, hourformat, subStringFormat, displayFilter);
        }

        /// <summary>
        /// Applies display filter, date, hour and substring formats, then pads or cuts the value to the fixed length
        /// </summary>
        /// <param name="word"></param>
        /// <param name="length"></param>
        /// <param name="adjustment"></param>
        /// <param name="specialchar"></param>
        /// <param name="dateformat"></param>
        /// <param name="hourformat"></param>
        /// <param name="subStringFormat"></param>
        /// <param name="displayFilter"></param>
        /// <returns></returns>
        public string ApplyFieldFormat(string word, int length, int adjustment, string specialchar, string dateformat = null, string hourformat = null, string subStringFormat = null, string displayFilter = null)
        {
            Log.TraceEntry(new object[] { word, length, adjustment, specialchar, dateformat, hourformat, subStringFormat, displayFilter });
            try
            {
                // The steps run in a fixed order: display filter, date format, hour format,
                // substring, then length. The substring therefore cuts text that is already date-
                // or hour-formatted, and the length rules see the result of all three.
                string formattedWord;
                var isNegative = false;
                word = StringExtensions.NormalizeMinusSign(word);

                // When a display filter is given and rejects the value, the field is emitted as an
                // empty string and no padding is applied.
                if (!string.IsNullOrEmpty(displayFilter) && !new DisplayFilterParser(displayFilter).Matches(word))
                {
                    return string.Empty;
                }

                if (!string.IsNullOrEmpty(dateformat))
                {
                    word = ApplyDateFormat(word, dateformat);
                }

                if (!string.IsNullOrEmpty(hourformat))
                {
                    word = ApplyHourFormat(word, hourformat);
                    // Only the hour-formatted value is checked for a sign. Every minus in it is
                    // removed and the flag is set, so padding and cutting work on the digits
                    // alone. If the hour-formatted text is "-7.50", with length 6, fill "0" and
                    // adjustment 0 it becomes "07.50" and then "-07.50".
                    if (word.StartsWith("-", StringComparison.InvariantCulture))
                    {
                        word = word.Replace("-", string.Empty);
                        isNegative = true;
                    }
                }

                if (!string.IsNullOrEmpty(subStringFormat))
                {
                    word = ApplySubstringFormat(word, subStringFormat);
                }

                // An int.MinValue length means no fixed length. The value keeps its own length,
                // plus one place for a removed minus sign, so neither padding nor cutting happens.
                if (length == int.MinValue)
                {
                    length = isNegative ? word.Length + 1 : word.Length;
                }

                // Adjustment 0 pads on the left, so the value is right-justified; any other value
                // pads on the right. Only the first character of specialchar is used, and an empty
                // one falls back to a space. For example, "42" with length 5 and fill "0" gives
                // "00042", or "42000" with adjustment 1.
                if (word.Length < length)
                {
                    if (string.IsNullOrEmpty(specialchar))
                    {
                        specialchar = " ";
                    }

                    var padLength = isNegative ? length - 1 : length;
                    formattedWord = adjustment == 0 ? word.PadLeft(padLength, specialchar[0]) : word.PadRight(padLength, specialchar[0]);
                }
                else if (word.Length > (isNegative ? length - 1 : length))
                {
                    // Cutting keeps the leftmost characters. This branch runs before the sign is
                    // restored, so for a negative value one place is kept for the sign.
                    formattedWord = word.Substring(0, isNegative ? Math.Max(length - 1, 0) : length);
                }
                else
                {
                    formattedWord = word;
                }

                // The sign is restored after padding or cutting, so the result still fits the
                // length. For example, "12345" negative with length 3 is cut to "12" and becomes
                // "-12".
                if (isNegative)
                {
                    formattedWord = "-" + formattedWord;
                }

                return StringExtensions.NormalizeMinusSign(formattedWord);
            }
            catch (Exception err)
            {
                // Errors are logged with the input value and rethrown to the caller.
                Logingformat("", "Error occured while applying field format settings to export data" + word, TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(err);
                throw;
            }
            finally
            {
                Log.TraceExit();
            }
        }

        /// <summary>
        /// Formats a date string with the given date format. "1yMM" gives the last digit of the year followed by the month.
        /// </summary>
        /// <param name="word"></param>
        /// <param name="dateFormat"></param>
        /// <returns></returns>
        private string ApplyDateFormat(string word, string dateFormat)
        {
            // An empty value gives an empty result, so a missing date never reaches
            // DateTime.Parse.
            if (string.IsNullOrEmpty(word))
            {
                return string.Empty;
            }

            // DateTime.Parse uses the current culture, so the input text must be in a form that
            // culture accepts. For "1yMM", a year ending in 7 with month 3 gives "703".
            if (dateFormat == "1yMM")
            {
                return string.Format("{0}{1:MM}", DateTime.Parse(word).Year % 10, DateTime.Parse(word));
            }

            // Any other pattern is used as a .NET date format string. Text that cannot be parsed
            // throws here, and ApplyFieldFormat logs and rethrows the exception.
            return DateTime.Parse(word).ToString(dateFormat);
        }

        /// <summary>
        /// Applies a substring format of the form (start,count). A start above zero is one-based, otherwise it counts from the end.
        /// </summary>
        /// <param name="word"></param>
        /// <param name="stringformat"></param>
        /// <returns></returns>
        public string ApplySubstringFormat(string word, string stringformat)
        {
            if (string.IsNullOrEmpty(stringformat))
            {
                return word;
            }

            // Only the first "(", comma and ")" are used, and a format missing any of them returns
            // the word unchanged.
            var openIndex = stringformat.IndexOf("(", StringComparison.CurrentCulture);
            var commaIndex = stringformat.IndexOf(",", StringComparison.CurrentCulture);
            var closeIndex = stringformat.IndexOf(")", StringComparison.CurrentCulture);
            var originalWord = word;

            if (openIndex < 0 || commaIndex < 0 || closeIndex < 0)
            {
                return originalWord;
            }

            // The numbers are parsed outside the try block. A non-numeric start or count, or
            // brackets in an order that makes a negative length, throws to the caller instead of
            // falling back to the original word.
            var start = Convert.ToInt32(stringformat.Substring(openIndex + 1, commaIndex - openIndex - 1));
            var count = Convert.ToInt32(stringformat.Substring(commaIndex + 1, closeIndex - commaIndex - 1));
            try
            {
                // A positive start is one-based; zero or a negative start counts back from the
                // end, and count is capped at the characters left. On "ABCDEF", (2,3) gives start
                // 1 and "BCD"; (-2,5) gives start 4 with two characters left, so "EF"; (0,3) gives
                // start 6 and an empty string.
                start = start > 0 ? start - 1 : word.Length + start;
                var remaining = word.Length - start < 0 ? 0 : word.Length - start;
                word = word.Substring(start, Math.Min(remaining, count));
            }
            catch (Exception err)
            {
                // A start past the end, a start more negative than the length, or a negative count
                // makes Substring throw. The error is logged and the original word is returned.
                Logingformat("", "Error occured while applying substring format settings to export data" + word, TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(err);
                word = originalWord;
            }

            return word;
        }
    }
}
