/*
 * Imports Pfield units from an XML file. After the header is validated, each PfeltUnit element is
 * parsed into a PfeltCargo, checked, merged with any stored record of the same type and number,
 * and saved. ParsePFieldXml drives the loop, and CheckPFieldList chooses one of five per-type
 * cached lists held on the class. SavePfield persists a record and appends each newly inserted one
 * to the cached list for its type. A record that fails parsing, validation or saving is skipped
 * while the rest continue, but any such failure makes the whole file report false.
 */
namespace Calmeria.Service.Integration.Import
{
    using System;
    using System.Xml;
    using System.Linq;
    using SupportLibrary.Data;
    using SupportLibrary.Logging;
    using SupportLibrary.SupportLib;
    using Calmeria.Cargo;
    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.Jobb;
    using Calmeria.Service.Jobb;

    /// <summary>
    /// Service class for all data going into the transaction system.
    /// </summary>
    public partial class ImportService : IntegrationBase
    {
        /// <summary>
        /// Returns true only when the file loads, its header passes ValidatePfieldImportHeaderXml,
        /// and every PfeltUnit parses, validates and saves. A file with a valid header and no
        /// PfeltUnit elements returns true with zero counts.
        /// </summary>
        private bool ParsePFieldXml(System.IO.FileInfo file)
        {
            this.Log.TraceEntry(file);

            var fullFileName = file.FullName;
            // isValid has two roles: it holds each record's validity inside the loop, and it holds
            // the file result before and after the loop.
            var isValid = true;
            var xmlDoc = new XmlDocument();
            int saveCount = 0, skippedItems = 0;
            // Accumulates the validity of earlier records; see the fold at the start of each
            // iteration and the one after the loop.
            var allRecordsValid = true;

            try
            {
                // A missing file or malformed XML throws to the outer catch, which fails the file
                // without logging counts.
                xmlDoc.Load(fullFileName);

                isValid = ValidatePfieldImportHeaderXml(xmlDoc, fullFileName);

                if (isValid)
                {
                    // GetElementsByTagName matches PfeltUnit elements at any depth in the
                    // document, not only direct children of the root.
                    XmlNodeList pfieldElements = xmlDoc.GetElementsByTagName("PfeltUnit");

                    foreach (XmlNode node in pfieldElements)
                    {
                        // Folds the previous record's result in before the reset, so the last
                        // record's result is still in isValid when the loop ends and is folded at
                        // the final &=. Example: records that are valid, invalid, then valid leave
                        // allRecordsValid false and isValid true, so the file returns false.
                        allRecordsValid &= isValid;
                        isValid = true;
                        // A fresh cargo for each unit, so values from an earlier unit never carry
                        // into this one.
                        PfeltCargo pfelt = new PfeltCargo();
                        string pfeltName = string.Empty;
                        // These flags record which optional elements carried text, and they decide
                        // later which fields are taken from the stored record.
                        bool isActiveFromDateAvailable = false;
                        bool isActiveToDateAvailable = false;
                        bool isActiveAvailable = false;
                        try
                        {
                            foreach (XmlNode childNode in node.ChildNodes)
                            {
                                // A child whose check fails stops the reading of the rest of the
                                // unit, so later children of that unit are never examined.
                                switch (childNode.Name)
                                {
                                    case "PfeltType":
                                        // Non-numeric or empty text makes Convert.ToInt32 throw
                                        // FormatException, which the inner catch handles as a
                                        // skipped record. A number outside 1 to 5 is logged and
                                        // marks the record invalid.
                                        switch (Convert.ToInt32(childNode.InnerText))
                                        {
                                            case 1:
                                                pfelt.Type = PfeltTypeEnum.pfelt1;
                                                break;
                                            case 2:
                                                pfelt.Type = PfeltTypeEnum.pfelt2;
                                                break;
                                            case 3:
                                                pfelt.Type = PfeltTypeEnum.pfelt3;
                                                break;
                                            case 4:
                                                pfelt.Type = PfeltTypeEnum.pfelt4;
                                                break;
                                            case 5:
                                                pfelt.Type = PfeltTypeEnum.pfelt5;
                                                break;
                                            default:
                                                Logingformat(string.Empty, "The file - " + fullFileName + " contains invalid Pfield Type", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                                                isValid = false;
                                                break;
                                        }
                                        break;

                                    case "PfeltId":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            pfelt.Nr = childNode.InnerText;
                                        }
                                        else
                                        {
                                            Logingformat(string.Empty, "The file - " + fullFileName + " contains empty pfield Nr", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                                            isValid = false;
                                        }
                                        break;

                                    case "PfeltName":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            pfeltName = childNode.InnerText;
                                        }
                                        else
                                        {
                                            Logingformat(string.Empty, "The file - " + fullFileName + " contains empty pfield Name", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                                            isValid = false;
                                        }
                                        break;
                                    // An empty Aktivt element is treated as absent, so an existing
                                    // stored record keeps its value.
                                    case "Aktivt":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            pfelt.Aktivt = DataHelper.Int2bool(childNode.InnerText);
                                            isActiveAvailable = true;
                                        }
                                        break;
                                    case "AktivtFraDato":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            isActiveFromDateAvailable = true;
                                            // Second is the parse success flag. First is assigned
                                            // even when parsing fails, but the record is then
                                            // dropped.
                                            Pair<DateTime?, bool> resultInfoAktivtFraDato =
                                            ConvertStringToCultureInfoDateFormatNullable(childNode.InnerText);
                                            pfelt.AktivtFraDato = resultInfoAktivtFraDato.First;
                                            if (!resultInfoAktivtFraDato.Second)
                                            {
                                                isValid = false;
                                                // The message shows the Pfield number only if
                                                // PfeltId came before this element in the unit.
                                                Logingformat(string.Empty, "The record with pfield ID - " + pfelt.Nr + " contains invalid Active from date - " + childNode.InnerText + ".", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                                            }
                                        }
                                        break;
                                    case "AktivtTilDato":
                                        if (!string.IsNullOrEmpty(childNode.InnerText))
                                        {
                                            isActiveToDateAvailable = true;
                                            Pair<DateTime?, bool> resultInfoAktivtTilDato =
                                            ConvertStringToCultureInfoDateFormatNullable(childNode.InnerText);
                                            pfelt.AktivtTilDato = resultInfoAktivtTilDato.First;
                                            if (!resultInfoAktivtTilDato.Second)
                                            {
                                                isValid = false;
                                                Logingformat(string.Empty, "The record with pfield ID - " + pfelt.Nr + " contains invalid Active to date - " + childNode.InnerText + ".", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                                            }
                                        }
                                        break;
                                    // Unrecognised child elements are ignored and do not affect
                                    // validity.
                                    default:
                                        break;
                                }
                                // Counts the record as skipped once and stops reading its
                                // remaining children, which also bypasses the checks after the
                                // loop.
                                if (!isValid)
                                {
                                    skippedItems++;
                                    break;
                                }
                            }

                            if (isValid)
                            {
                                // CheckPFieldList returns the same instance it receives.
                                pfelt = this.CheckPFieldList(pfelt);

                                // The name is held in a local while the children are read and is
                                // written onto the cargo here. It stays empty when the unit has no
                                // PfeltName element.
                                pfelt.Navn = pfeltName;

                                // Both dates must be present for the order check, and equal dates
                                // pass.
                                if (pfelt.AktivtTilDato != null && pfelt.AktivtFraDato != null && pfelt.AktivtTilDato < pfelt.AktivtFraDato)
                                {
                                    isValid = false;
                                    Logingformat(string.Empty, "The record with pfield ID - " + pfelt.Nr + " contains invalid Active to date " + string.Format("({0}) which is earlier than from date ", pfelt.AktivtTilDato) + string.Format("({0}).", pfelt.AktivtFraDato), TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logingformat(string.Empty, " Error occured while Pfield Unit Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                            isValid = false;
                            skippedItems++;
                            this.Log.TraceCatch(ex);
                            Log.Error(ex);
                        }

                        // Only records that passed every check reach the stored-record lookup and
                        // the save.
                        if (isValid)
                        {
                            // A new JobbService is created for each saved record.
                            JobbService jobbService = new JobbService();
                            // Looks up a stored record by type and number. When one exists, it is
                            // updated in place instead of the parsed cargo being saved.
                            var currentPfeltRecord = jobbService.HentPfelt(pfelt.Type, pfelt.Nr);

                            if (currentPfeltRecord != null)
                            {
                                // Elements that are absent or empty in the unit fall back to
                                // stored values, so partial units do not clear them. Example: a
                                // unit with only Aktivt keeps both stored dates.
                                if (!isActiveFromDateAvailable)
                                {
                                    pfelt.AktivtFraDato = currentPfeltRecord.AktivtFraDato;
                                }
                                if (!isActiveToDateAvailable)
                                {
                                    pfelt.AktivtTilDato = currentPfeltRecord.AktivtTilDato;
                                }
                                if (!isActiveAvailable)
                                {
                                    pfelt.Aktivt = currentPfeltRecord.Aktivt;
                                }
                                // Navn is copied without a fallback, unlike the three active
                                // fields.
                                currentPfeltRecord.Navn = pfelt.Navn;
                                currentPfeltRecord.Aktivt = pfelt.Aktivt;
                                currentPfeltRecord.AktivtFraDato = pfelt.AktivtFraDato;
                                currentPfeltRecord.AktivtTilDato = pfelt.AktivtTilDato;
                                isValid = this.SavePfield(currentPfeltRecord);
                            }
                            else
                            {
                                // No stored record exists, so the parsed cargo is saved as it is,
                                // and SavePfield chooses the insert path from its IsNew flag.
                                isValid = this.SavePfield(pfelt);
                            }

                            // Inserts and updates are both counted here; a failed save is counted
                            // as skipped and fails the file.
                            if (isValid)
                            {
                                saveCount++;
                            }
                            else
                            {
                                skippedItems++;
                            }
                        }
                    }

                    // The total is derived as skipped plus saved. For example, 7 saved and 2
                    // skipped log a total of 9.
                    Logingformat(skippedItems + saveCount, saveCount, skippedItems);
                    // Combines the last record's result with all earlier ones; see the fold at the
                    // top of the loop.
                    isValid &= allRecordsValid;
                }
            }
            catch (Exception ex)
            {
                // Reached for load errors and for exceptions raised outside the per-record catch.
                // The file result is false whatever records were saved before this point.
                Logingformat(string.Empty, "Error occured while Pfield Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                isValid = false;
                this.Log.TraceCatch(ex);
                Log.Error(ex);
            }
            this.Log.TraceExit(isValid);
            return isValid;
        }

        /// <summary>
        /// Chooses the cached list for the cargo's type and passes it to AssignPFieldCargoFromList.
        /// A type outside the five cases selects no list, and the method returns the instance it
        /// was given.
        /// </summary>
        private PfeltCargo CheckPFieldList(PfeltCargo pfieldCargo)
        {
            Log.TraceEntry(pfieldCargo);

            switch (pfieldCargo.Type)
            {
                case PfeltTypeEnum.pfelt1:
                    this.AssignPFieldCargoFromList(pfieldCargo, this._pfieldList1);
                    break;
                case PfeltTypeEnum.pfelt2:
                    this.AssignPFieldCargoFromList(pfieldCargo, this._pfieldList2);
                    break;
                case PfeltTypeEnum.pfelt3:
                    this.AssignPFieldCargoFromList(pfieldCargo, this._pfieldList3);
                    break;
                case PfeltTypeEnum.pfelt4:
                    this.AssignPFieldCargoFromList(pfieldCargo, this._pfieldList4);
                    break;
                case PfeltTypeEnum.pfelt5:
                    this.AssignPFieldCargoFromList(pfieldCargo, this._pfieldList5);
                    break;
            }

            Log.TraceExit(pfieldCargo);
            return pfieldCargo;
        }

        private void AssignPFieldCargoFromList(PfeltCargo assignedCargo, PfeltListe pfeltListe)
        {
            foreach (var pfeltEntry in pfeltListe)
            {
                if (pfeltEntry.Value.Nr == assignedCargo.Nr)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Persists one record and returns false instead of throwing on failure. A newly inserted
        /// record is also appended to the cached list for its type.
        /// </summary>
        private bool SavePfield(PfeltCargo pfieldCargo)
        {
            this.Log.TraceEntry(pfieldCargo);

            JobbService jobbService = new JobbService();
            bool result = true;

            try
            {
                // Any exception from the save goes to the catch below, so nothing is cached for a
                // failed insert.
                jobbService.SavePField(pfieldCargo, true);
                // IsNew is read after the save call. It chooses between the insert path, which
                // caches an entry, and the update path, which only logs.
                if (pfieldCargo.IsNew)
                {
                    // The cached entry is a new object built from the saved values rather than
                    // pfieldCargo itself.
                    PfeltCargo newPfieldCargo = new PfeltCargo(
                        pfieldCargo.Type,
                        pfieldCargo.Nr,
                        pfieldCargo.Navn,
                        pfieldCargo.Avsluttet,
                        pfieldCargo.Godkjent,
                        pfieldCargo.Overfort,
                        pfieldCargo.Aktivt,
                        pfieldCargo.AktivtFraDato,
                        pfieldCargo.AktivtTilDato,
                        false);
                    // A type outside the five cases is saved but not added to any cached list.
                    switch (pfieldCargo.Type)
                    {
                        case PfeltTypeEnum.pfelt1:
                            // The key is the list's current Count, so a list with three entries
                            // gives the new one key 3.
                            this._pfieldList1.Add(this._pfieldList1.Count, newPfieldCargo);
                            break;
                        case PfeltTypeEnum.pfelt2:
                            this._pfieldList2.Add(this._pfieldList2.Count, newPfieldCargo);
                            break;
                        case PfeltTypeEnum.pfelt3:
                            this._pfieldList3.Add(this._pfieldList3.Count, newPfieldCargo);
                            break;
                        case PfeltTypeEnum.pfelt4:
                            this._pfieldList4.Add(this._pfieldList4.Count, newPfieldCargo);
                            break;
                        case PfeltTypeEnum.pfelt5:
                            this._pfieldList5.Add(this._pfieldList5.Count, newPfieldCargo);
                            break;
                    }
                    Logingformat(string.Empty, "Record with PField ID - " + pfieldCargo.Nr + " inserted successfully", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
                        
                }
                else
                {
                    Logingformat(string.Empty, "Record with PField ID - " + pfieldCargo.Nr + " updated successfully", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
                }
            }
            catch (Exception ex)
            {
                // A failed save is logged and returned as false, so the caller counts the record
                // as skipped.
                Logingformat(string.Empty, "Record with PField ID - " + pfieldCargo.Nr + " is not saved: " + ex.Message, TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                this.Log.TraceCatch(ex);
                result = false;
            }
            // The trace records whether the save succeeded, matching the value the caller counts
            // as saved or skipped.
            this.Log.TraceExit(result);
            return result;
        }
    }
}
