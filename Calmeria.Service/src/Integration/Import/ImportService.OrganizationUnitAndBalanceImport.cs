/*
 * Imports departments and balance corrections from XML files and saves registration stamps for the
 * import service. Each XML parser checks the Type under the first Header element, then validates
 * the records one at a time, logs each outcome through Logingformat and ends with a count summary.
 * Department records read and update the shared _departmentList and _departmentListWithAlfa
 * caches, which GetDepartmentId searches. A balance record finds its employee and position,
 * reopens an approved day through AmendApprovedDay, compares the amount with the prior day's
 * balance and saves only the difference. Stamp saving goes from SaveTime2AndCheckOt to SaveIndata,
 * which skips approved days and duplicate stamps.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Xml;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Approval;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Felles;
using Calmeria.Service.Ansatt;
using Cargo = Calmeria.Cargo;
using IdOgStrengListe = Calmeria.Cargo.IdOgStrengListe;
using SupportLibrary.Logging;
using Calmeria.Service.Employee;
using Calmeria.DataAccess.Employee;
using Calmeria.Service.Approval;

#endregion

namespace Calmeria.Service.Integration.Import
{
    /// <summary>
    /// Used by both WsInterface and syncservice to handle the import.
    /// </summary>
    public partial class ImportService : IntegrationBase
    {
        #region OrganizationUnitImport
        /// <summary>
        /// Imports departments from one XML file. The header is checked first, then each
        /// OrganizationUnit element is validated and saved on its own. Returns false if the header
        /// is rejected or any record fails.
        /// </summary>
        private bool ParseOrganizationUnitXml(FileInfo file)
        {
            Log.TraceEntry(file);
            string fileName = file.FullName;
            // Starting true means a file with no Header element skips every header check, and its
            // records are still read and saved.
            bool headerIsValid = true;
            // Stays empty when the header has no DepartmentIdType element. UnitId then matches
            // neither branch below, so it gives the record neither a number nor an alfa key.
            string departmentIdType = string.Empty;
            int departmentId = 0;
            // Becomes the result. It turns false for a rejected header, a load failure or any
            // failed record, but a failed record does not stop the later records from being read.
            bool isValid = true;
            int recordNumber = 0;
            int recordsReadSuccessfully = 0;
            XmlDocument xmlDoc = new XmlDocument();
            // One EnhetService instance serves the whole file for department loads, name checks
            // and saves.
            EnhetService _enhetService = new EnhetService();
            try
            {
                // Load throws on a missing file or malformed XML. The outer catch then logs the
                // error and returns false before any record is read.
                xmlDoc.Load(fileName);
                XmlNodeList headerList = xmlDoc.GetElementsByTagName("Header");

                if (headerList.Count > 0)
                {
                    //Make sure we work with the right XML
                    foreach (XmlNode headerData in headerList[0])
                    {
                        // Only Type and DepartmentIdType are acted on. Any other header element
                        // passes through the switch and is then checked against headerIsValid like
                        // the rest.
                        switch (headerData.Name)
                        {
                            case "Type":

                                // Given the expected import name and the file name for its log. A
                                // false result ends the header loop through the check below.
                                headerIsValid = ValidateHeaderType(headerData.InnerText, "Organizational Unit Import", fileName);
                                break;

                            case "DepartmentIdType":

                                // The check is case-insensitive, and the value is stored in upper
                                // case, so "an" or "n" matches its branch under UnitId.
                                if (headerData.InnerText.ToUpper() == "AN" || headerData.InnerText.ToUpper() == "N")
                                {
                                    departmentIdType = headerData.InnerText.ToUpper();
                                }
                                else
                                {
                                    Logingformat("", "The file - " + fileName + " contains invalid Department Type -" + headerData.InnerText + " specification.", TraceLogManager.LoggingLevelsEnum.ERROR, false);
                                    headerIsValid = false;
                                }
                                break;
                        }
                        // Stops at the first rejected header element. Once headerIsValid is false,
                        // no records are read and the method returns false.
                        if (!headerIsValid)
                        {
                            isValid = false;
                            break;
                        }
                    }
                }

                if (headerIsValid)
                {
                    // GetElementsByTagName finds OrganizationUnit elements at any depth, in
                    // document order, so recordNumber follows their order in the file.
                    XmlNodeList orgUnitList = xmlDoc.GetElementsByTagName("OrganizationUnit");
                    foreach (XmlNode orgUnitData in orgUnitList)
                    {
                        // A fresh cargo for each record, so nothing from the previous record
                        // carries over unless UnitId loads a stored department into it.
                        AvdelingCargo _avdeling = new AvdelingCargo();
                        recordNumber++;
                        bool recordIsValid = true;
                        departmentId = 0;
                        try
                        {
                            // Child order matters. UnitName uses departmentId and the cargo
                            // prepared by UnitId, so UnitId has to come first. A UnitId that comes
                            // after UnitName and loads a stored department replaces the cargo,
                            // along with any name already set on it.
                            foreach (XmlNode dataPair in orgUnitData.ChildNodes)
                            {
                                switch (dataPair.Name)
                                {
                                    case "UnitType":

                                        string _departmentType = dataPair.InnerText;
                                        // Only "D" is accepted, and the comparison is
                                        // case-sensitive, so "d" is rejected. The value is only
                                        // checked; nothing from UnitType is stored on the cargo.
                                        if (_departmentType != "D")
                                        {
                                            Logingformat("", string.Format("The record number - {0} contains invalid Unit Type -{1} specification.", recordNumber, _departmentType), TraceLogManager.LoggingLevelsEnum.ERROR, false);
                                            recordIsValid = false;
                                        }
                                        break;

                                    case "UnitId":

                                        // departmentId is reset for each record, so a record with
                                        // no UnitId keeps 0 in the name-in-use check and the log
                                        // messages, and is rejected after its children are read.
                                        if (departmentIdType == "N")
                                        {
                                            // Convert.ToInt32 throws on text that is not a whole
                                            // number, and the per-record catch rejects the record.
                                            // Text such as "0" or "-3" converts and is then
                                            // rejected by the check just below.
                                            departmentId = !string.IsNullOrEmpty(dataPair.InnerText) ? Convert.ToInt32(dataPair.InnerText) : 0;
                                            if (departmentId > 0)
                                            {
                                                // A number found in _departmentList loads the stored
                                                // department, so saving it updates that department.
                                                // For example, UnitId 42 present in the cache gives
                                                // HentAvdeling(42). An unknown number fills a new
                                                // cargo with that number and no alfa key, which is
                                                // inserted on save.
                                                if (_departmentList.ContainsKey(departmentId))
                                                {
                                                    _avdeling = _enhetService.HentAvdeling(departmentId);
                                                }
                                                else
                                                {
                                                    _avdeling.AvdelingNr = departmentId;
                                                    _avdeling.Alfa = null;
                                                }
                                            }
                                            else
                                            {
                                                Logingformat("", string.Format("The record number - {0} contains invalid Department ID.", recordNumber), TraceLogManager.LoggingLevelsEnum.ERROR, false);
                                                recordIsValid = false;
                                            }
                                        }
                                        else if (departmentIdType == "AN")
                                        {
                                            if (!string.IsNullOrEmpty(dataPair.InnerText))
                                            {
                                                // GetDepartmentId returns -1 for an alfa key not
                                                // seen yet. An unknown key "AB1" leaves departmentId
                                                // at -1 and sets Alfa on the new cargo; a known
                                                // "AB1" mapped to number 7 loads department 7 for
                                                // update.
                                                departmentId = GetDepartmentId(dataPair.InnerText);
                                                if (departmentId == -1)
                                                {
                                                    _avdeling.Alfa = dataPair.InnerText;
                                                }
                                                else
                                                {
                                                    _avdeling = _enhetService.HentAvdeling(departmentId);
                                                }
                                            }
                                            else
                                            {
                                                Logingformat("", string.Format("The record number - {0} contains invalid Department ID.", recordNumber), TraceLogManager.LoggingLevelsEnum.ERROR, false);
                                                recordIsValid = false;
                                            }
                                        }
                                        break;

                                    case "UnitName":

                                        if (!string.IsNullOrEmpty(dataPair.InnerText))
                                        {
                                            //Check if the department named already exists
                                            if (!_enhetService.CheckIfDepartmentNameIsInUse(departmentId, dataPair.InnerText))
                                            {
                                                _avdeling.Navn = dataPair.InnerText;
                                            }
                                            else
                                            {
                                                Logingformat("", string.Format("The record number - {0} contains department name {1} that already exists. Hence rejecting the record for import.", recordNumber, dataPair.InnerText), TraceLogManager.LoggingLevelsEnum.ERROR, false);
                                                recordIsValid = false;
                                            }
                                        }
                                        else
                                        {
                                            Logingformat("", string.Format("The record number - {0} contains empty department name. Hence rejecting the record for import.", recordNumber), TraceLogManager.LoggingLevelsEnum.ERROR, false);
                                            recordIsValid = false;
                                        }
                                        break;
                                }
                                // Runs after each child element. A rejected record stops reading
                                // its remaining children and logs once, with the departmentId
                                // reached so far.
                                if (!recordIsValid)
                                {
                                    Logingformat("", string.Format("The record number - {0} with the Department ID - {1} is not imported due to some invalid data.", recordNumber, departmentId), TraceLogManager.LoggingLevelsEnum.ERROR, false);
                                    break;
                                }
                            }
                            // A record that gave no department number or alfa key would be
                            // saved as a department without an id.
                            if (recordIsValid && _avdeling.AvdelingNr == 0 && string.IsNullOrEmpty(_avdeling.Alfa))
                            {
                                Logingformat("", string.Format("The record number - {0} contains invalid Department ID.", recordNumber), TraceLogManager.LoggingLevelsEnum.ERROR, false);
                                recordIsValid = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Conversion errors and service exceptions raised while reading one
                            // record reject only that record; the loop goes on with the next
                            // OrganizationUnit.
                            Log.TraceCatch(ex);
                            Logingformat("", " Error occured while Organization Unit Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false);
                            recordIsValid = false;
                            Log.Error(ex.Message);
                        }

                        if (recordIsValid)
                        {
                            // SaveDepartment and the cache updates sit outside the per-record try.
                            // An exception here reaches the outer catch, which stops the remaining
                            // records and returns false.
                            _enhetService.SaveDepartment(_avdeling);
                            // IsNew is read after the save. A new department is added to both
                            // caches, so a later record in the same file with the same number or
                            // alfa key finds it and updates it instead of inserting it again.
                            if (_avdeling.IsNew)
                            {
                                _departmentListWithAlfa.Add(_avdeling);
                                // _departmentList maps each department number to its name. It is
                                // the lookup the numeric UnitId branch uses to choose between
                                // update and insert.
                                _departmentList.Add(_avdeling.AvdelingNr, _avdeling.Navn);
                                Logingformat("", string.Format("The record number - {0} with the Department ID - {1} is inserted successfully.", recordNumber, _avdeling.AvdelingNr), TraceLogManager.LoggingLevelsEnum.INFO, false);
                            }
                            else
                            {
                                Logingformat("", string.Format("The record number - {0} with the Department ID - {1} is updated successfully.", recordNumber, _avdeling.AvdelingNr), TraceLogManager.LoggingLevelsEnum.INFO, false);
                            }

                            recordsReadSuccessfully++;
                        }
                        else
                        {
                            // The result becomes false, but the foreach goes on to the next
                            // record.
                            isValid = false;
                        }
                    }
                    // Logs the totals read, saved and failed. For example, 10 records with 7 saved
                    // logs 3 failed. A rejected header skips this summary.
                    Logingformat(recordNumber, recordsReadSuccessfully, recordNumber - recordsReadSuccessfully);
                }
            }
            catch (Exception ex)
            {
                // Reached on load or parse failures and on save exceptions. It ends the import of
                // this file, and the records already saved stay saved.
                Logingformat("", " Error occured while Organization Unit Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false);
                Log.TraceCatch(ex);
                isValid = false;
            }
            Log.TraceExit(isValid);
            return isValid;
        }
        #endregion


        #region BalanceImport


        /// <summary>
        /// Parses the balance import file.
        /// </summary>
        /// <param name="file">Balance Import file.</param>
        /// <param name="userDoingImport">The user who is doing the import.</param>
        /// <returns>True if import happened. Otherwise False.</returns>
        private bool ParseBalanceXml(FileInfo file, string userDoingImport)
        {
            /*
             * Assumptions (all have to be true, otherwise the record will be recorded as an error in the import log).
             * 
             * -   Employee Id exists as an external employee id
             * -   Balance date is valid
             * -   Category Id is valid
             * -   Balance amount is valid
             * -   Correction type is valid, default value is Change
             * -   Correlation Id is optional.
             */

            Log.TraceEntry(file, userDoingImport);
            string fileName = file.FullName;
            bool headerIsValid = true;
            // Starting false is what makes a file without any ResultCorrection element return
            // false in the final check. After the loop it holds only the last record's outcome.
            bool recordIsValid = false;
            bool isValid = true;
            int recordNumber = 0;
            int recordsReadSuccessfully = 0;
            // employeeId, importDate, categoryId, balanceAmount and corrType are reset to these
            // defaults for each record. A record that omits the correction type gets the default
            // one; a record that omits any of the other four is rejected.
            long employeeId = 0;
            DateTime importDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            int categoryId = 0;
            double balanceAmount = 0.0;
            KorreksjonTypeEnum corrType = KorreksjonTypeEnum.LeggTilVerdiPaaResultater;
            // Kept across records, so consecutive records for the same external id reuse one
            // employee lookup. A record for another employee replaces it.
            EmployeeCargo employee = null;
            // The local AnsattService only checks that the external id exists. The employee is
            // fetched later through the _employeeService field.
            var employeeService = new AnsattService();
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // A missing file or malformed XML throws here, and the outer catch returns false
                // before any record is read.
                xmlDoc.Load(fileName);
                XmlNodeList headerList = xmlDoc.GetElementsByTagName("Header");
                if (headerList.Count > 0)
                {
                    //Make sure we work with the right xml
                    foreach (XmlNode headerData in headerList[0])
                    {
                        // Only the Type element of the first Header is checked; a missing Header
                        // or Type leaves the header accepted.
                        switch (headerData.Name)
                        {
                            case "Type":
                                headerIsValid = ValidateHeaderType(headerData.InnerText, "Balance Import", fileName);
                                break;
                        }
                        if (!headerIsValid)
                        {
                            isValid = false;
                            break;
                        }
                    }
                }

                if (headerIsValid)
                {
                    // GetElementsByTagName finds ResultCorrection elements at any depth, in
                    // document order, and each one is one balance record.
                    XmlNodeList correctionlist = xmlDoc.GetElementsByTagName("ResultCorrection");
                    foreach (XmlNode dataPair in correctionlist)
                    {
                        recordNumber++;
                        // Keeps "__default" unless the record has a non-empty CorrelationId. The
                        // value is passed to both position lookups below.
                        string correlationId = "__default";
                        // Set only when the position is found on the day after the balance date.
                        // It selects the simpler save path further down.
                        bool missingPositionOnDate = false;
                        recordIsValid = true;
                        employeeId = 0;
                        importDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                        categoryId = 0;
                        balanceAmount = 0.0;
                        corrType = KorreksjonTypeEnum.LeggTilVerdiPaaResultater;
                        try
                        {
                            foreach (XmlNode data in dataPair.ChildNodes)
                            {
                                switch (data.Name)
                                {
                                    case "EmployeeId":
                                        if (!string.IsNullOrEmpty(data.InnerText))
                                        {
                                            // Convert.ToInt64 throws on non-numeric text. The
                                            // per-record catch rejects the record, which then skips
                                            // the employee lookup below.
                                            employeeId = Convert.ToInt64(data.InnerText);
                                            // The text is an external employee id, so "1234" must
                                            // exist as an external id, not as an internal id.
                                            if (!employeeService.CheckIfExternalEmployeeIdIsInUse(employeeId))
                                            {
                                                Logingformat("",
                                                             string.Format(
                                                                           "The record number - {0} contains invalid Employee ID - {1}. Specified Employee Id {2} does not exist.",
                                                                           recordNumber,
                                                                           employeeId,
                                                                           employeeId),
                                                             TraceLogManager.LoggingLevelsEnum.ERROR,
                                                             false);
                                                recordIsValid = false;
                                            }
                                        }
                                        else
                                        {
                                            Logingformat("",
                                                         string.Format("The record number - {0} contains invalid Employee ID - 0.",
                                                                       recordNumber),
                                                         TraceLogManager.LoggingLevelsEnum.ERROR,
                                                         false);
                                            recordIsValid = false;
                                        }
                                        break;

                                    case "Date":
                                        if (string.IsNullOrEmpty(data.InnerText))
                                        {
                                            Logingformat("",
                                                         string.Format("The record number - {0} does not have a valid balance Date.",
                                                                       recordNumber),
                                                         TraceLogManager.LoggingLevelsEnum.ERROR,
                                                         false);
                                            recordIsValid = false;
                                            break;
                                        }

                                        // Returns the parsed date and a success flag. On failure
                                        // importDate keeps its reset value and the record is
                                        // rejected.
                                        Pair<DateTime, bool> convertedDate = ConvertStringToCultureInfoDateFormat(data.InnerText);
                                        if (convertedDate.Second)
                                        {
                                            importDate = convertedDate.First;
                                        }
                                        else
                                        {
                                            Logingformat("",
                                                         string.Format("The record number - {0} does not have a valid balance Date.",
                                                                       recordNumber),
                                                         TraceLogManager.LoggingLevelsEnum.ERROR,
                                                         false);
                                            recordIsValid = false;
                                        }
                                        break;

                                    case "CategoryNo":
                                        if (!string.IsNullOrEmpty(data.InnerText))
                                        {
                                            // Text that is not a whole number throws, and the
                                            // per-record catch rejects the record. A number that
                                            // is not a key of _kategoriListeGrunndata is rejected
                                            // here.
                                            categoryId = Convert.ToInt32(data.InnerText);
                                            if (!_kategoriListeGrunndata.ContainsKey(categoryId))
                                            {
                                                Logingformat("",
                                                             string.Format("The record number - {0} contains invalid Category ID -{1}. Specified Category Id {2} does not exist.",
                                                                           recordNumber,
                                                                           categoryId,
                                                                           categoryId),
                                                             TraceLogManager.LoggingLevelsEnum.ERROR,
                                                             false);
                                                recordIsValid = false;
                                            }
                                        }
                                        else
                                        {
                                            Logingformat("",
                                                         string.Format("The record number - {0} does not have a Category ID.",
                                                                       recordNumber),
                                                         TraceLogManager.LoggingLevelsEnum.ERROR,
                                                         false);
                                            recordIsValid = false;
                                        }
                                        break;

                                    case "Balance":
                                        if (!string.IsNullOrEmpty(data.InnerText))
                                        {
                                            // IsValidDouble only checks the form of the text.
                                            // StringParser.KonverterTilTall does the conversion to
                                            // a double.
                                            if (IsValidDouble(data.InnerText))
                                            {
                                                balanceAmount = StringParser.KonverterTilTall(data.InnerText);
                                            }
                                            else
                                            {
                                                Logingformat("",
                                                             string.Format("The record number - {0} contains invalid data for balance amount {1}.",
                                                                           recordNumber,
                                                                           data.InnerText),
                                                             TraceLogManager.LoggingLevelsEnum.ERROR,
                                                             false);
                                                recordIsValid = false;
                                            }
                                        }
                                        else
                                        {
                                            Logingformat("",
                                                         string.Format("The record number - {0} does not have balance amount.",
                                                                       recordNumber),
                                                         TraceLogManager.LoggingLevelsEnum.ERROR,
                                                         false);
                                            recordIsValid = false;
                                        }
                                        break;

                                    case "CorrectionType":

                                        // A CorrectionType element that is present but empty is
                                        // rejected, while a record with no such element keeps the
                                        // default type set at the start of the record.
                                        if (!string.IsNullOrEmpty(data.InnerText))
                                        {
                                            KorreksjonTypeEnum typeValue;
                                            bool ok = Enum.TryParse(data.InnerText,
                                                                    out typeValue);
                                            // Only LeggTilVerdiPaaResultater (2, the change) and
                                            // SettResultaterTilVerdi (1, the adjustment) are
                                            // accepted. Any other value
                                            // that parses as an enum member is rejected.
                                            // Enum.TryParse also accepts numeric strings that name
                                            // one of these two members.
                                            if (ok && (typeValue == KorreksjonTypeEnum.LeggTilVerdiPaaResultater || typeValue == KorreksjonTypeEnum.SettResultaterTilVerdi))
                                            {
                                                corrType = typeValue;
                                            }
                                            else
                                            {
                                                Logingformat("",
                                                             string.Format("The record number - {0} does not have a valid correction type.",
                                                                           recordNumber),
                                                             TraceLogManager.LoggingLevelsEnum.ERROR,
                                                             false);
                                                recordIsValid = false;
                                            }
                                        }
                                        else
                                        {
                                            Logingformat("",
                                                         string.Format("The record number - {0} does not have a correction type.",
                                                                       recordNumber),
                                                         TraceLogManager.LoggingLevelsEnum.ERROR,
                                                         false);
                                            recordIsValid = false;
                                        }
                                        break;

                                    case "CorrelationId":

                                        // An empty CorrelationId is ignored rather than rejected,
                                        // so the record keeps the default value.
                                        if (!string.IsNullOrEmpty(data.InnerText))
                                        {
                                            correlationId = data.InnerText;
                                        }
                                        break;
                                }
                                // Stops at the first invalid child. The log shows the employeeId
                                // read so far, which is 0 if EmployeeId came later in the record
                                // or was never read.
                                if (!recordIsValid)
                                {
                                    Logingformat("",
                                                string.Format("The record number - {0} with the Employee ID - {1} is not imported due to some invalid data.",
                                                                recordNumber,
                                                                employeeId),
                                                TraceLogManager.LoggingLevelsEnum.ERROR,
                                                false);
                                    break;
                                }
                            }
                            // The XmlNode indexer returns the first child element with that name,
                            // or null if there is none. Only presence is checked here, because
                            // empty values were already rejected in the loop.
                            if (recordIsValid && (dataPair["EmployeeId"] == null || dataPair["Date"] == null || dataPair["CategoryNo"] == null || dataPair["Balance"] == null))
                            {
                                Logingformat("",
                                             string.Format("The record number - {0} is missing an Employee ID, a balance Date, a Category ID or a balance amount.",
                                                           recordNumber),
                                             TraceLogManager.LoggingLevelsEnum.ERROR,
                                             false);
                                recordIsValid = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches conversion failures from Convert.ToInt64 and Convert.ToInt32
                            // and errors from the lookup services, and rejects only this record.
                            Log.TraceCatch(ex);
                            Logingformat("",
                                        " Error occured while Balance Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false);
                            recordIsValid = false;
                            Log.Error(ex.Message);
                        }

                        // A rejected record is not looked up, as an unknown or missing employee id
                        // makes the employee lookup throw and end the whole file.
                        if (!recordIsValid)
                        {
                            // A rejected record makes the result false and skips the position
                            // lookup and the save, but the next record is still read.
                            isValid = false;
                            continue;
                        }

                        // This is done as multiple balance import lines may refer to a single employee and we are getting the employee object again and again for those lines.
                        // This should save one access to DB per balance import line.
                        if (employee == null || employee.ExternalEmployeeId != employeeId)
                        {
                            // Maps the external id to the internal id and loads the employee
                            // without deleted positions, so deleted positions are never candidates
                            // in the position lookup below.
                            var selvIdVerdi = _employeeService.GetEmployeeIdFromExternalEmployeeId(employeeId);
                            employee = _employeeService.GetEmployee(employeeId: selvIdVerdi, includeDeletedPositions: false);
                        }

                        // find the position at the time that was imported
                        // exact date is tried first; if this fails then the day after is tried. The use of the day after
                        // can occur for imports with a balance date in the winter time change to day light saving time, where
                        // the time 02:00 - 02:59:59 does not exist, so the next day is chosen
                        // if no position exists then the record is not valid
                        EmployeePositionCargo employeePositionCargo = employee.AllPositions.GetPositionAtDateInChain(importDate, correlationId);
                        long posisjonsId;
                        if (employeePositionCargo == null)
                        {
                            // AddDays(1) keeps the time of day, so the second lookup is for the
                            // same clock time on the next day.
                            employeePositionCargo = employee.AllPositions.GetPositionAtDateInChain(importDate.AddDays(1), correlationId);
                            if (employeePositionCargo == null)
                            {
                                Logingformat("",
                                    string.Format("Balance for employee id {0} on date {1} fails since the employee has no position on that date.", employeeId, importDate),
                                    TraceLogManager.LoggingLevelsEnum.ERROR, false);
                                recordIsValid = false;
                                // posisjonsId has to be assigned on every path for the compiler.
                                // With recordIsValid false here, the value is never passed to a
                                // save.
                                posisjonsId = long.MinValue;
                            }
                            else
                            {
                                missingPositionOnDate = true;
                                posisjonsId = employeePositionCargo.PositionId;
                            }
                        }
                        else
                        {
                            posisjonsId = employeePositionCargo.PositionId;
                        }

                        // A record with no position on either day makes the result false here.
                        // Save failures below set it false on their own.
                        isValid &= recordIsValid;
                        if (recordIsValid)
                        {
                            // Records found only through the next day skip reopening approval and
                            // the prior-day comparison. The call below gets 0 where
                            // UpdateImportedBalance gets the prior balance, together with the full
                            // amount.
                            if (missingPositionOnDate)
                            {
                                // insert or update the balance registration in the resultcorrection table
                                if (UpdateImportedBalancePositionInResultCorrection(recordNumber, posisjonsId, importDate, categoryId, 0, balanceAmount, corrType))
                                {
                                    recordsReadSuccessfully++;
                                    Logingformat("",
                                        string.Format("The record number - {0} with the Employee ID - {1} and for the date {2} is imported successfully.",
                                                        recordNumber, employeeId, importDate),
                                        TraceLogManager.LoggingLevelsEnum.INFO,
                                        false);
                                }
                                else
                                {
                                    Logingformat("",
                                        string.Format("The record number - {0} with the Employee ID - {1} is not imported.",
                                                        recordNumber, employeeId),
                                        TraceLogManager.LoggingLevelsEnum.INFO,
                                        false);
                                    isValid = false;
                                }
                            }
                            else
                            {
                                //check approval and potentially amend the day
                                AmendApprovedDay(recordNumber, posisjonsId, importDate, userDoingImport);

                                //get day before import date.
                                var dayBeforeImportDate = importDate.AddDays(-1);
                                // get balance for date before import date (should already be available yesterday)
                                double priorDayBalance = GetPriorDayBalance(recordNumber, posisjonsId, dayBeforeImportDate,categoryId);

                                // if the difference between the balance to import and yesterdays balance is zero no result correction should be saved
                                var balanceDifference = balanceAmount - priorDayBalance;
                                // The 0.00001 tolerance treats tiny floating-point differences as
                                // zero. For example, 7.500001 against 7.5 differs by 0.000001, so
                                // no correction is saved.
                                if (Math.Abs(balanceDifference - 0) > 0.00001)
                                {
                                    // insert or update the balance registration in the resultcorrection table
                                    if (UpdateImportedBalance(recordNumber, posisjonsId, importDate, categoryId, priorDayBalance, balanceAmount, corrType))
                                    {
                                        recordsReadSuccessfully++;
                                        Logingformat("",
                                           string.Format("The record number - {0} with the Employee ID - {1} and for the date {2} is imported successfully.",
                                                         recordNumber, employeeId, importDate),
                                           TraceLogManager.LoggingLevelsEnum.INFO,
                                           false);
                                    }
                                    else
                                    {
                                        Logingformat("",
                                           string.Format("The record number - {0} with the Employee ID - {1} is not imported.",
                                                         recordNumber, employeeId),
                                           TraceLogManager.LoggingLevelsEnum.INFO,
                                           false);
                                        isValid = false;
                                    }
                                }
                                else
                                {
                                    // The record is not added to recordsReadSuccessfully, so the
                                    // summary counts it among the failed ones, while isValid stays
                                    // unchanged.
                                    Logingformat("",
                                           string.Format("The record number - {0} with the Employee ID - {1} is not imported as the difference between the prior day balance and balance to import is zero.",
                                                         recordNumber, employeeId),
                                           TraceLogManager.LoggingLevelsEnum.INFO,
                                           false);
                                }
                            }
                        }
                    }
                    // Any failed record, rejected or not saved, makes the return value false, as does a
                    // file with no record.
                    isValid &= headerIsValid & recordIsValid;
                    Logingformat(recordNumber, recordsReadSuccessfully, recordNumber - recordsReadSuccessfully);
                }
            }
            catch (Exception ex)
            {
                // Reached on load failures and on exceptions outside the per-record try, such as
                // an employee lookup or save that throws. It stops the remaining records.
                Logingformat("", " Error occured while Balance Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false);
                Log.TraceCatch(ex);
                isValid = false;
            }
            Log.TraceExit(isValid);
            return isValid;
        }

        /// <summary>
        /// Reopens an approved day (unapproves it at manager level, as the import user whose manager
        /// access checks are skipped) so the balance import can change it. Days
        /// that are not approved are left untouched. Failures are logged and swallowed, so the
        /// import goes on either way.
        /// </summary>
        private void AmendApprovedDay(int recordNumber, long positionId, DateTime balanceImportDate, string userDoingImport)
        {
            Log.TraceEntry(recordNumber, positionId, balanceImportDate, userDoingImport);
            var registrationService = new RegistreringService();
            try
            {
                // find out if imported date is approved.
                AnsattDatoCargo ansattDatoCargo = registrationService.HentAnsattDato(positionId, balanceImportDate);
                if (ansattDatoCargo != null && ansattDatoCargo.Godkjent != 0)
                {
                    Logingformat("",
                       string.Format("The record number - {0} with the Employee ID - {1} is approved.",
                                     recordNumber, positionId),
                       TraceLogManager.LoggingLevelsEnum.INFO,
                       false);

                    //amend day
                    var options = new ApprovalOptions()
                        {
                            SkipExternalUserValidation = true
                        };
                    // The user name "wtweb" is passed on as "system_import"; any other user name
                    // is passed unchanged.
                    var userDoingImportSendToSet = userDoingImport == "wtweb"
                                                       ? "system_import"
                                                       : userDoingImport;
                    // This variant raises an exception when unapproving fails. The catch below
                    // logs it, and the caller's save goes ahead anyway.
                    new ApprovalService().SetApprovalForPositionOnDateAndThrowExceptions(
                                                        position: positionId
                                                      , date: balanceImportDate
                                                      , approve: false
                                                      , approversUserId: userDoingImportSendToSet // A WinTid user name and not network or active directory login.
                                                      , options: options
                                                      , approversIdentityLevel: ApprovalLevelEnum.Manager
                                                      );
                    Logingformat("",
                       string.Format("Since the record number - {0} with the Employee ID - {1} is approved, it is amended.",
                                     recordNumber, positionId),
                       TraceLogManager.LoggingLevelsEnum.INFO,
                       false);
                }
            }
            catch (Exception ex)
            {
                // Only logged and traced; nothing is rethrown, and the caller cannot tell whether
                // the day was reopened.
                Logingformat("",
                          " Error occured while Balance Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false);
                Log.TraceCatch(ex);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Linear search over _departmentListWithAlfa with exact, case-sensitive string equality.
        /// The first match returns its department number, and no match returns -1. Departments
        /// inserted earlier in the same file are in the list, so their keys are found too.
        /// </summary>
        private int GetDepartmentId(string departmentAlfa)
        {
            Log.TraceEntry(departmentAlfa);
            foreach (AvdelingCargo _avdeling in _departmentListWithAlfa)
            {
                if (_avdeling.Alfa == departmentAlfa)
                {
                    return _avdeling.AvdelingNr;
                }
            }
            Log.TraceExit();
            return (-1);
        }

        /// <summary>
        /// Checks if the string is a valid number, using the firm's decimal separator or either "." or ",".
        /// </summary>
        /// <param name="data">The string.</param>
        /// <returns>True if the string is a valid number.</returns>
        private bool IsValidDouble(string data)
        {
            Log.TraceEntry(data);
            bool result;
            // The firm's separator comes from _cultureInfo, which is also the culture used to
            // parse dates elsewhere in this class.
            string firmSpecificDecimalDelimeter = _cultureInfo.NumberFormat.NumberDecimalSeparator;
            // find decimal seprerator for firm
            int decimalPosition = data.IndexOf(firmSpecificDecimalDelimeter, StringComparison.CurrentCulture);

            // find decimal seprerator that is "." or ","
            if (decimalPosition == -1)
            {
                // Fallback separator: when the firm uses ",", "." is searched for, and otherwise
                // "," is. For example, with a firm separator of "," the text "3.25" gives position
                // 1.
                decimalPosition = data.IndexOf(firmSpecificDecimalDelimeter.Equals(",") ? "." : ",", StringComparison.CurrentCulture);
            }

            int tempData;
            // A leading separator leaves only the fraction to parse, so ".5" is valid, while "."
            // alone leaves an empty string and is invalid.
            if (decimalPosition == 0) // special case; when the decimal seperator is the first character
            {
                result = int.TryParse(data.Substring(decimalPosition + 1), out tempData);
            }
            else if (decimalPosition == data.Length - 1) // special case; when the decimal seperator is the last character.
            {
                // A trailing separator leaves only the whole part, so "5." is valid.
                result = int.TryParse(data.Substring(0, decimalPosition), out tempData);
            }
            else if (decimalPosition > 0) // if found some where in the middle
            {
                // Both sides must parse. "12,5" splits into "12" and "5" and is valid; "1.2.3"
                // leaves "2.3" after the first separator and is invalid.
                result = int.TryParse(data.Substring(0, decimalPosition), out tempData) &&
                        int.TryParse(data.Substring(decimalPosition + 1), out tempData);
            }
            else // no separator; must be a whole number.
            {
                // Without a separator the whole text must be an int, so "abc" and "1e5" are
                // rejected.
                result = int.TryParse(data, out tempData);
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Empty text, or the word "null" in any case with surrounding spaces, returns no date with
        /// the flag true, meaning an accepted empty value. Other text is parsed with the firm's
        /// date format.
        /// </summary>
        private Pair<DateTime?, bool> ConvertStringToCultureInfoDateFormatNullable(string dato)
        {
            var convertedDate = new Pair<DateTime?, bool>();
            try
            {
                if (string.IsNullOrEmpty(dato) || dato.Trim().ToLowerInvariant() == "null")
                {
                    convertedDate = new Pair<DateTime?, bool>(null, true);
                }
                else
                {
                    // DateTime.Parse throws on text it cannot read, and the catch turns that into
                    // a false flag with an error log.
                    convertedDate = new Pair<DateTime?, bool>(DateTime.Parse(dato, _cultureInfo.DateTimeFormat), true);
                }
            }
            catch (Exception ex)
            {
                // Keeps First from the pair as it stood before the failed parse and sets the flag
                // to false.
                convertedDate = new Pair<DateTime?, bool>(convertedDate.First, false);
                Logingformat("",
                     " Error occured while parsing date.", TraceLogManager.LoggingLevelsEnum.ERROR, false);
                Log.TraceCatch(ex);
                Log.Error(ex.Message);
            }
            return convertedDate;
        }

        /// <summary>
        /// Parses with the firm's date format without throwing or logging. Empty and unparseable
        /// text both give null, so callers cannot tell the two apart.
        /// </summary>
        private DateTime? ConvertStringToCultureInfoDateTime(string date)
        {
            DateTime convertedDate;
            if (DateTime.TryParse(date, _cultureInfo.DateTimeFormat, DateTimeStyles.None, out convertedDate))
            {
                return convertedDate;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// A firm id of -1 is refused with a log entry. Otherwise the firm's KstedOppsettNr and the
        /// level values look up the cost center. Exceptions are only traced, so the result stays -1
        /// if a lookup throws.
        /// </summary>
        private long GetCostCenterId(int firmId, List<string> costCenterLevel)
        {
            Log.TraceEntry(firmId, costCenterLevel);
            FirmaService _firma = new FirmaService();
            KostnadsstedService _kostnadsSted = new KostnadsstedService();
            long result = -1;
            try
            {
                if (firmId != -1)
                {
                    FirmaCargo _firmCargo = _firma.HentFirma(firmId);
                    result = _kostnadsSted.GetCostCenterIdByValues(_firmCargo.KstedOppsettNr, costCenterLevel);
                }
                else
                {
                    Logingformat("",
                     "Firm ID is invalid. Cost Center ID is not retrieved.", TraceLogManager.LoggingLevelsEnum.ERROR, false);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// employeeData is dynamic, so ExternalEmployeeId is resolved at run time. The result is
        /// true only when that id is 0 and employeeFields reports a WageId field through Has.
        /// </summary>
        private bool IdentifyByWageId(dynamic employeeData, ExpandoHelper employeeFields)
        {
            return employeeData.ExternalEmployeeId == 0 && employeeFields.Has("WageId");
        }

        #region Stamping Import

        /// <summary>
        /// Saves an out stamp at time2 and, for any overtime code other than -1001, an overtime
        /// stamp one second after time1. Failures are logged by SaveIndata or traced here; nothing
        /// is returned.
        /// </summary>
        private void SaveTime2AndCheckOt(RegistreringCargo registeringCargo, int overTimeCode, DateTime time1, DateTime time2, int transactionId)
        {
            Log.TraceEntry(registeringCargo, overTimeCode, time1, time2, transactionId);
            try
            {
                registeringCargo = AssignToCargo(registeringCargo, RegistrationTypes.OUT, 0, time2);
                if (overTimeCode != -1001)
                {
                    // reg1 starts from registeringCargo.Clone() and is then given the overtime
                    // type, the time one second after time1 and the code.
                    var reg1 = registeringCargo.Clone();
                    reg1 = AssignToCargo(reg1, RegistrationTypes.OVERTIME, 1, time1.AddSeconds(1));
                    reg1.RegistrationOvertimeCode = overTimeCode;
                    // Keeps the two stamps from sharing a time, because SaveIndata rejects a stamp
                    // whose date-time is already registered. For example, time1 08:00:00 and time2
                    // 08:00:01 put overtime at 08:00:01 and move the out stamp to 08:00:02.
                    if (reg1.RegistrationDateAndTime == time2)
                    {
                        registeringCargo.RegistrationDateAndTime = time2.AddSeconds(1);
                    }
                    // The overtime stamp is saved before the out stamp. The results of both
                    // SaveIndata calls are ignored here.
                    SaveIndata(transactionId, reg1);
                }
                SaveIndata(transactionId, registeringCargo);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
            }
            Log.TraceExit();
        }

        private bool SaveIndata(int transactionId, RegistreringCargo registeringCargo)
        {
            Log.TraceEntry(transactionId, registeringCargo);

            var _registrationsService = new RegistreringService();
            var _korrService = new KorreksjonService();
            bool result = true;

            try
            {
                // Looks up the day record for the stamp's position and date-time to learn whether
                // that day is approved.
                AnsattDatoCargo ansattDatoCargo = _registrationsService.HentAnsattDato(registeringCargo.PositionId, registeringCargo.RegistrationDateAndTime);
                // Saves only when there is no day record or its Godkjent value is 0. An approved
                // day rejects the stamp and returns false.
                if (ansattDatoCargo == null || ansattDatoCargo.Godkjent == 0)
                {
                    // Rejects a stamp when a registration with the same stamp date-time already
                    // exists, so re-importing the same stamp does not add a duplicate.
                    if (_korrService.HentAntallRegistreringerMedLikStempDatoTid(registeringCargo) == 0)
                    {
                        // Saved with EksterntSystem as the registration medium, and logged under
                        // the given transaction id.
                        _registrationsService.LagreRegistrering(registeringCargo, false, RegistreringTypeMediumEnum.EksterntSystem, false);
                        Logingformat("",
                        string.Format("The record number - {0} is inserted successfully.", transactionId), TraceLogManager.LoggingLevelsEnum.INFO, false);
                    }
                    else
                    {
                        Logingformat("",
                        string.Format("The record number - {0} has time - {1} which has time over lap", transactionId, registeringCargo.RegistrationDateAndTime), TraceLogManager.LoggingLevelsEnum.ERROR, false);
                        result = false;
                    }
                }
                else
                {
                    Logingformat("",
                        string.Format("The record number - {0} has time - {1} is already approved.", transactionId, registeringCargo.RegistrationDateAndTime), TraceLogManager.LoggingLevelsEnum.ERROR, false);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // The whole exception text, not just its message, goes into the import log, and
                // the method returns false.
                Logingformat("", "Error occured while saving InData record: " + ex, TraceLogManager.LoggingLevelsEnum.ERROR, false);
                result = false;
            }
            Log.TraceExit(result);
            return result;
        }
        #endregion
    }
}
