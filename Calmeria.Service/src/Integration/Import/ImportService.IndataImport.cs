/*
 * Reads a stamp file of semicolon-separated records and turns each accepted line into a
 * registration that is saved to the database. ParseIndata takes each line through three stages in
 * order. First the 36 fields are checked one by one. Then the employee position is looked up from
 * the id or the department. Last, the stamp type picks which kind of registration is built and
 * handed to SaveIndata, and an in/out stamp gets a second step for its clock-out through
 * SaveTime2AndCheckOt. ValidatePfield serves only job-change stamps, matching a given pfield value
 * against one of five pfield lists held by the class, and those lists and the company list must
 * hold their entries before ParseIndata runs.
 */
#pragma warning disable CS0168

#region Using.

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Registrering;
using Calmeria.Service.Jobb;

using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

#endregion

namespace Calmeria.Service.Integration.Import
{
    #region Using

    #endregion

    public partial class ImportService : IntegrationBase
    {
        /// <summary>
        ///  Mehtod to parse through the indata file and calls the save methods, which saves the parsed information to db.
        ///  Parsing is done against id and cardid.
        /// </summary>
        private bool ParseIndata(FileInfo file, string userDoingImport)
        {
            // Reads the stamp file line by line and saves one registration per accepted line.
            // Returns false when the last line with 36 fields was rejected or the file could not be
            // opened or read, and true otherwise.
            Log.TraceEntry(file);
            string filepath = string.Empty;
            // A null file throws here, before the try block starts, so the caller gets the
            // exception rather than a false result. The full path taken here is what the reader
            // below opens.
            filepath = file.FullName;


            // Starts true and is lowered only by 36-field lines or by a failure to open or read
            // the file. An empty file therefore returns true. So does a file whose every line has,
            // say, 30 fields, even though each of those lines is logged and counted as rejected.
            bool importSuccess = true;

            // Kept outside the line loop but set again on every line that gets as far as field 2.
            // -1 means no employee id was given, and the position lookup is then left to resolve
            // it.
            long employeeIdOrCardId = -1;
            // Like the id above, this value outlives a single line. Every line that reaches the
            // stamp-type switch after the field loop has passed field 3 on the way, so the value
            // read there always belongs to the current line.
            int stampType = -1;
            // Set by at most one branch of the stamp-type switch for each line, then read by the
            // save step that follows that switch.
            RegistreringCargo newEntry = null;

            // Every line read is counted, including blank lines and lines with the wrong field
            // count, so the totals at the end add up to the line count of the file.
            int indataCount = 0;
            // Raised by one on each rejection path: a bad field, a failed position lookup, a
            // failed branch check, a failed save, a wrong field count, or an exception caught for
            // the line. The final summary subtracts it from indataCount to get the number it
            // reports as accepted.
            int rejectedCount = 0;

            try
            {
                // Opening the file by path can throw, for example when it does not exist. That
                // goes to the outer catch and makes the method return false. The using block
                // closes the reader after the last line and also when an exception leaves the
                // loop. With this constructor the text is read as UTF-8 unless the file starts
                // with a byte order mark naming another encoding.
                using (StreamReader sr = new StreamReader(filepath))
                {
                    // Peek returns -1 only at the end of the stream, so a blank line in the file
                    // is still read. It splits into one field and is rejected by the field-count
                    // check.
                    while (sr.Peek() >= 0)
                    {
                        // ReadLine drops the line ending, whether it is \r\n, \n or \r, so the
                        // last field of a line never carries a trailing carriage return into the
                        // field checks.
                        string line = sr.ReadLine();
                        // Starts true for each line and is only ever set to false by the checks
                        // that follow. No later step turns it back to true, so one failed check is
                        // enough to keep the line from being saved.
                        bool isValid = true;
                        // Cleared for every line so that a line which creates no entry can never
                        // save the entry from the line before it.
                        newEntry = null;
                        // Split keeps empty fields, so "A;;B" gives three fields with an empty
                        // middle one. There is no quoting, so a value cannot itself contain a
                        // semicolon. A 36-field line that gains one more trailing ";" has 37
                        // fields and is rejected.
                        string[] indata = line.Split(';');
                        // Any exception thrown while handling this line, such as a non-numeric id
                        // from Convert, is caught below. The line is then counted as rejected and
                        // the next line is read.
                        try
                        {
                            // Incremented before any check so that it serves as the record number
                            // in every message for this line. Since every line read is counted,
                            // the record number equals the line's position in the file. For
                            // example, the third line is logged as record number 3.
                            indataCount++;

                            // A record must have exactly 36 fields, that is 35 semicolons. A line
                            // with one field more or less is rejected whole, with no attempt to
                            // read its fields.
                            if (indata.Length == 36)
                            {
                                // These values live only for one 36-field line, so nothing read
                                // from an earlier line can leak into them. The id, stamp type and
                                // entry declared before the loop behave differently and carry over
                                // between lines.
                                string absenceCode = string.Empty;
                                string absenceCodeType = string.Empty;
                                string timeAllocationCode = string.Empty;
                                string pfield1 = string.Empty;
                                string pfield2 = string.Empty;
                                string pfield3 = string.Empty;
                                string pfield4 = string.Empty;
                                string pfield5 = string.Empty;
                                string overTimeCode = string.Empty;
                                string overtimeCode2 = string.Empty;
                                // Field 33 overwrites this for every line that gets through the
                                // field loop, so the -1 here is only the value that a line
                                // rejected earlier in the loop leaves behind.
                                int departmentId = -1;
                                // -1001 is the value FindInLists returns when a code is not found.
                                // Every branch compares against it, so any other default would let
                                // a missing code pass as found.
                                int overTimeCodeId = -1001;
                                // The WinTid minimum date stands for "no time". FormDate also
                                // returns it for text it cannot parse, so one comparison covers
                                // both missing and bad times.
                                DateTime time1 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                                DateTime time2 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

                                // Fields are handled in order, and the loop stops at the first
                                // invalid one. A line is therefore rejected and counted once, even
                                // if several of its fields are bad.
                                for (int i = 0; i < indata.Length; i++)
                                {
                                    // The field's position alone decides how it is read, so moving
                                    // a column in the file format means moving its case label
                                    // here. Some positions are kept in locals for the stamp-type
                                    // switch, some are only logged at INFO level, and the rest are
                                    // passed over.
                                    switch (i)
                                    {
                                        //  Transaction validation.
                                        case 0:
                                            // Only the empty string counts as missing here. A
                                            // field of spaces alone is not empty and trims to
                                            // length 0, so it passes both this check and the
                                            // length limit below.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                // The length is checked after trimming, so padding
                                                // spaces around the transaction id do not count
                                                // towards the limit of 20.
                                                if (indata[i].Trim().Length > 20)
                                                {
                                                    // For example, a 24-character id with two spaces at
                                                    // each end trims to 20 characters and passes, while
                                                    // an id of 21 characters after trimming rejects the
                                                    // line.
                                                    isValid = false;
                                                    Logingformat(string.Empty, string.Format("The record number - {0} is rejected, because TransactionID length is more than 20.",
                                                                 indataCount),
                                                                 TraceLogManager.LoggingLevelsEnum.ERROR);
                                                }
                                            }
                                            else
                                            {
                                                // An empty transaction id is logged at ERROR and
                                                // stops the field loop at position 0, so none of the
                                                // later fields is looked at.
                                                isValid = false;
                                                Logingformat(string.Empty, string.Format("The record number - {0} is rejected since it contains Empty TransactionID.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.ERROR);
                                            }
                                            break;

                                        //  EmployeeId or CardId validation.
                                        case 2:
                                            // An empty field is allowed here. -1 asks
                                            // GetEmployeePositionCargo to find the position from
                                            // the department instead. A non-numeric value throws,
                                            // and the line is rejected by the catch.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                                employeeIdOrCardId = Convert.ToInt64(indata[i]);
                                            else
                                                employeeIdOrCardId = -1;
                                            break;

                                        //  Stamp Type validation.
                                        case 3:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                // A value that is not a whole number, such as "A" or
                                                // "1.5", makes Convert throw. The line then goes to
                                                // the catch, and its message there is the general
                                                // parsing error, not the empty stamp type message
                                                // further down.
                                                stampType = Convert.ToInt32(indata[i]);
                                                // Types 3, 4, 8 and 9 are recognised but not
                                                // handled, and are rejected at INFO level. Types 0,
                                                // 1, 2, 5, 6 and 7 pass this check and each has its
                                                // own branch below.
                                                switch (stampType)
                                                {
                                                    case 3:
                                                        Logingformat(string.Empty, string.Format("The record number - {0} has Stamp Type 3 (Absent Whole Day). Stamp Type 3 is not yet implemented.",
                                                                     indataCount),
                                                                     TraceLogManager.LoggingLevelsEnum.INFO);
                                                        isValid = false;
                                                        break;

                                                    case 4:
                                                        Logingformat(string.Empty, string.Format("The record number - {0} has Stamp Type 4 (Variable Extra CB stamping). Stamp Type 4 is not yet implemented.",
                                                                     indataCount),
                                                                     TraceLogManager.LoggingLevelsEnum.INFO);
                                                        isValid = false;
                                                        break;

                                                    case 8:
                                                        Logingformat(string.Empty, string.Format("The record number - {0} has Stamp Type 8 (Total Produced and Rejects). Stamp Type 8 is not yet implemented.",
                                                                     indataCount),
                                                                     TraceLogManager.LoggingLevelsEnum.INFO);
                                                        isValid = false;
                                                        break;

                                                    case 9:
                                                        Logingformat(string.Empty, string.Format("The record number - {0} has Stamp Type 9 (Variable Extra CA stamping).  Stamp Type 9 is not yet implemented.",
                                                                     indataCount),
                                                                     TraceLogManager.LoggingLevelsEnum.INFO);
                                                        isValid = false;
                                                        break;
                                                    default:
                                                        // Only values outside 0..9 are invalid here. The
                                                        // types that are not listed above, 0, 1, 2, 5, 6 and
                                                        // 7, fall through as valid.
                                                        if (stampType < 0 || stampType > 9)
                                                        {
                                                            // Although it rejects the line, an out-of-range type
                                                            // such as 12 or -1 is logged at INFO level like the
                                                            // types above, not at ERROR like most other field
                                                            // failures.
                                                            Logingformat(string.Empty,
                                                                         string.Format("The record number - {0} has Stamp Type  - {1}, which is invalid.", indataCount, stampType),
                                                                         TraceLogManager.LoggingLevelsEnum.INFO);
                                                            isValid = false;
                                                        }
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                // The empty case is logged at ERROR, unlike the
                                                // types that are not handled, and it stops the field
                                                // loop just as they do.
                                                isValid = false;
                                                Logingformat(string.Empty, string.Format("The record number - {0} has empty Stamp Type. Record is rejected.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.ERROR);
                                            }
                                            break;

                                        //  Time1 validation.
                                        case 4:
                                            // Time1 is required for every stamp type. An empty
                                            // field and a value FormDate cannot read both reject
                                            // the line here, before any type-specific check runs.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                // FormDate signals a parse failure by returning the
                                                // minimum date rather than by throwing, so the
                                                // result has to be compared before it is used.
                                                time1 = FormDate(indata[i]);

                                                if (time1 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                                {
                                                    isValid = false;
                                                    Logingformat(string.Empty, string.Format("The record number - {0} has invalid Time1. Record is rejected.", indataCount),
                                                                 TraceLogManager.LoggingLevelsEnum.ERROR);
                                                }
                                            }
                                            else
                                            {
                                                isValid = false;
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Time1 as Empty. Record is rejected.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.ERROR);
                                            }
                                            break;

                                        //  Time2 validation.
                                        case 5:
                                            // Time2 is optional. An empty or unparsable value
                                            // leaves it at the minimum date without rejecting the
                                            // line. Only stamp type 0 later requires it.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                // Parsed into a local so that only a readable value
                                                // is copied into time2. For example, an unreadable
                                                // clock-out leaves time2 at the minimum date, and a
                                                // type 0 line then fails later with the missing
                                                // clock-out message rather than here.
                                                DateTime dt = FormDate(indata[i]);

                                                if (dt != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                                {
                                                    time2 = dt;
                                                }
                                            }
                                            break;

                                        //  Absence Code validation.
                                        case 6:
                                            // The test for "0" is an exact match, so "00" or " 0"
                                            // is kept as a real code. A field of spaces is not
                                            // empty either, so it is stored and later counts as an
                                            // absence code.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                // "0" means no absence code, so it is turned into an
                                                // empty string. The in/out and plain stamp branches
                                                // below test for emptiness.
                                                absenceCode = indata[i] == "0" ? "" : indata[i];
                                            }
                                            break;

                                        //  Absence description validation.
                                        case 7:
                                            // No "0" mapping applies here, so a type field of "0"
                                            // counts as given. On an in/out line that rejects the
                                            // record, and on an in or out stamp it sends the line
                                            // to the absence code lookup.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                absenceCodeType = indata[i];
                                            }
                                            break;

                                        //  Time allocation code validation.
                                        case 8:
                                            // Only this field is upper-cased in this method.
                                            // Absence codes, overtime codes and pfield values keep
                                            // the case the file gives them.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                // Upper-cased so that the code comparisons with
                                                // "JB", "PF" and "KS" below do not depend on case.
                                                timeAllocationCode = indata[i].ToUpper();
                                            }
                                            break;

                                        //  Pfield1, time allocation value 1 validation.
                                        case 9:
                                            // Values 1 to 5 are stored exactly as the file gives
                                            // them, with no trimming. An empty field leaves
                                            // string.Empty, which the later checks read as not
                                            // given.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                pfield1 = indata[i];
                                            }
                                            break;

                                        //  Pfield2 validation.
                                        case 10:
                                            // Values 2 to 5 matter only to job-change stamps with
                                            // allocation code PF. JB reads value 1 alone, the
                                            // cost-centre change uses value 1 alone, and the other
                                            // stamp types read no pfields at all.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                pfield2 = indata[i];
                                            }
                                            break;

                                        //  Pfield3 validation.
                                        case 11:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                pfield3 = indata[i];
                                            }
                                            break;

                                        //  Pfield4 validation.
                                        case 12:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                pfield4 = indata[i];
                                            }
                                            break;

                                        //  Pfield5 validation.
                                        case 13:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                pfield5 = indata[i];
                                            }
                                            break;

                                        //  Overtime code validation.
                                        case 14:
                                            // Field 14 is passed to the lookups first and field 18
                                            // second. Keep the argument order of the FindInLists
                                            // calls below if these fields are changed.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                overtimeCode2 = indata[i];
                                            }
                                            break;

                                        // Fields that are not supported are only logged at INFO
                                        // level. A value in them does not reject the line.
                                        case 15:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has OT Code - Before, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 16:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has OT Code - After, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        // A non-empty field 18 is enough on its own to start the
                                        // overtime lookup for in/out and overtime stamps, even
                                        // when field 14 is empty, and the reverse holds as well.
                                        case 18:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                overTimeCode = indata[i];
                                            }
                                            break;

                                        case 19:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has OT Code 2, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 20:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has OT Code 3, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 21:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has OT Code 4, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 22:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has OT Code 5, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        // Fields 23 to 32 are named in pairs by their messages, a
                                        // total and a number for each of five slots. None of them
                                        // is stored, whatever they hold.
                                        case 23:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra Total 1, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 24:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra No. 1, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 25:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra Total 2, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 26:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra No. 2, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 27:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra Total 3, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 28:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra No. 3, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 29:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra Total 4, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 30:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra No. 4, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 31:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra Total 5, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 32:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Variable Extra No. 5, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        // An empty department field becomes -1, the same "not
                                        // given" value the position lookup receives for an empty
                                        // employee id.
                                        case 33:
                                            // A non-numeric department, or one outside the Int32
                                            // range, throws, and the catch rejects the line. The
                                            // department only feeds the position lookup below and
                                            // never becomes the cost centre of a registration.
                                            if (!string.IsNullOrEmpty(indata[i]))
                                                departmentId = Convert.ToInt32(indata[i]);
                                            else
                                                departmentId = -1;
                                            break;

                                        case 34:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Total Produced, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        case 35:
                                            if (!string.IsNullOrEmpty(indata[i]))
                                            {
                                                Logingformat(string.Empty, string.Format("The record number - {0} has Total Rejects, which is not yet implemented.", indataCount),
                                                             TraceLogManager.LoggingLevelsEnum.INFO);
                                            }
                                            break;

                                        // Fields 1 and 17 are read by nothing and are accepted as
                                        // they stand.
                                        case 1:
                                        case 17:
                                            break;

                                        default:
                                            isValid = false;
                                            Logingformat(string.Empty, string.Format("The record number - {0} contains extra fields. Record is rejected.", indataCount),
                                                         TraceLogManager.LoggingLevelsEnum.ERROR);
                                            break;
                                    }
                                    // Reached after each field. Both counters are updated here, so
                                    // the break must stay inside this check to avoid counting one
                                    // line twice.
                                    if (!isValid)
                                    {
                                        rejectedCount++;
                                        importSuccess = false;
                                        break;
                                    }
                                }

                                // A line rejected inside the field loop skips this block. It was
                                // already counted at the break, and its only log entry is the
                                // field's own message, without the "Rejected record" line that the
                                // later rejections add.
                                if (isValid)
                                {
                                    // A null result means neither the id nor the department gave a
                                    // position. The line is then rejected as having an invalid
                                    // Employee ID/Card ID.
                                    EmployeePositionCargo employmentCargo = GetEmployeePositionCargo(employeeIdOrCardId, departmentId);
                                    if (employmentCargo != null)
                                    {
                                        // When the file gave no employee id, the position id found
                                        // through the department is used in the registration
                                        // instead.
                                        if (employeeIdOrCardId == -1)
                                        {
                                            // Overwriting the outer variable does not carry over
                                            // to the next line, because field 2 sets it again
                                            // before it is read there. For example, a line with no
                                            // id whose department resolves to position 4711 is
                                            // registered under 4711.
                                            employeeIdOrCardId = employmentCargo.PositionId;
                                        }
                                        // Only types 0, 1, 2, 5, 6 and 7 can reach this switch,
                                        // because the field check rejects every other value, so
                                        // each type that arrives here has a case below.
                                        switch (stampType)
                                        {
                                            //  in/out
                                            case 0:
                                                // An in/out stamp needs both times. Only the
                                                // clock-in from Time1 is created here. The clock-out
                                                // from Time2 is saved afterwards by
                                                // SaveTime2AndCheckOt, and only if this save worked.
                                                if (time1 != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && time2 != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                                {
                                                    // Time1 must be strictly earlier than Time2. Equal
                                                    // times are rejected along with later ones.
                                                    if (DateTime.Compare(time1, time2) < 0)
                                                    {
                                                        // An in/out stamp may not carry an absence code or
                                                        // absence type. Either one rejects the line.
                                                        if (string.IsNullOrEmpty(absenceCode) && string.IsNullOrEmpty(absenceCodeType))
                                                        {
                                                            //  Overtime.
                                                            if (!string.IsNullOrEmpty(overTimeCode) || !string.IsNullOrEmpty(overtimeCode2))
                                                            {
                                                                // The overtime code found here is not stored in the
                                                                // clock-in entry. It is passed on to
                                                                // SaveTime2AndCheckOt together with the clock-out
                                                                // time.
                                                                overTimeCodeId = FindInLists(KodeTypeEnum.Overtidskode, overtimeCode2, overTimeCode);
                                                                // An unknown overtime code rejects the whole in/out
                                                                // line, so neither the clock-in nor the clock-out is
                                                                // saved for it.
                                                                if (overTimeCodeId != -1001)
                                                                {
                                                                    newEntry = (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(employeeIdOrCardId, time1, string.Empty, userDoingImport);
                                                                }
                                                                else
                                                                {
                                                                    Logingformat(string.Empty, string.Format("The record number - {0} has invalid overtime code. Record is rejected.", indataCount),
                                                                                 TraceLogManager.LoggingLevelsEnum.ERROR);
                                                                    isValid = false;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // With no overtime code given, overTimeCodeId is
                                                                // still -1001 here, and that is the value later
                                                                // passed on to SaveTime2AndCheckOt together with the
                                                                // clock-out.
                                                                newEntry = (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(employeeIdOrCardId, time1, string.Empty, userDoingImport);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Logingformat(string.Empty, string.Format("The record number - {0} is having absence code which is invalid. Record is rejected.", indataCount),
                                                                         TraceLogManager.LoggingLevelsEnum.ERROR);
                                                            isValid = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Equal times take this branch too, so a clock-in at
                                                        // 08:00 with a clock-out at 08:00 is logged with the
                                                        // "greater than" message even though neither time is
                                                        // later.
                                                        Logingformat(string.Empty,
                                                                     string.Format("The record number - {0} has Time1 greater than Time2 which is invalid. Record is rejected.", indataCount),
                                                                     TraceLogManager.LoggingLevelsEnum.ERROR);
                                                        isValid = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // Field 4 already rejects a missing or unreadable
                                                    // Time1, so in practice this message comes from an
                                                    // empty or unreadable Time2.
                                                    Logingformat(string.Empty, string.Format("The record number - {0} has either clocking-in or clocking-out time stamp missing. Record is rejected.", indataCount),
                                                                 TraceLogManager.LoggingLevelsEnum.ERROR);
                                                    isValid = false;
                                                }
                                                break;

                                            //  ID
                                            case 1:
                                                // A plain stamp with no absence fields becomes a
                                                // clock-in. With an absence code or type it becomes
                                                // an absence clock-in, and that code must exist.
                                                if (time1 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                                {
                                                    Logingformat(string.Empty, string.Format("The record number - {0} has invalid Time. Record is rejected.", indataCount),
                                                                 TraceLogManager.LoggingLevelsEnum.ERROR);
                                                    isValid = false;
                                                }
                                                else if (string.IsNullOrEmpty(absenceCode) && string.IsNullOrEmpty(absenceCodeType))
                                                {
                                                    // Either absence field on its own, code or type, is
                                                    // enough to move the line to the absence branch
                                                    // below instead of this plain clock-in.
                                                    newEntry = (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(employeeIdOrCardId, time1, string.Empty, userDoingImport);
                                                }
                                                else
                                                {
                                                    // The absence code id is kept in overTimeCodeId, the
                                                    // variable the other code lookups also use. It then
                                                    // goes to the absence registration.
                                                    overTimeCodeId = FindInLists(KodeTypeEnum.Fravaerskode, absenceCodeType, absenceCode);
                                                    // FindInLists receives the type from field 7 first
                                                    // and the code from field 6 second. A line whose
                                                    // code was "0" gets here only when its type is
                                                    // given, and then the lookup sees an empty code.
                                                    if (overTimeCodeId == -1001)
                                                    {
                                                        Logingformat(string.Empty,
                                                                     string.Format("The record number - {0} has absence code which does not exist in WinTid application. Record is rejected.", indataCount),
                                                                     TraceLogManager.LoggingLevelsEnum.ERROR);
                                                        isValid = false;
                                                    }
                                                    else
                                                    {
                                                        // The absence code id found above goes into the
                                                        // registration, together with the same id, time and
                                                        // user that a plain clock-in would use.
                                                        newEntry = (RegistreringCargo)RegistreringCargo.CreateFravaerInnRegistrering(employeeIdOrCardId, time1, string.Empty, userDoingImport,
                                                                                                                  overTimeCodeId, string.Empty, true);
                                                    }
                                                }
                                                break;

                                            //  IU
                                            case 2:
                                                // Mirrors stamp type 1, but it creates clock-out or
                                                // absence clock-out registrations.
                                                if (time1 != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                                {
                                                    // Time1 is the clock-out time here. Time2 is read
                                                    // from the file but plays no part in types 1, 2, 5,
                                                    // 6 or 7.
                                                    if (string.IsNullOrEmpty(absenceCode) && string.IsNullOrEmpty(absenceCodeType))
                                                    {
                                                        //  Normal.
                                                        newEntry = (RegistreringCargo)RegistreringCargo.CreateUtRegistrering(employeeIdOrCardId, time1, string.Empty, userDoingImport);
                                                    }
                                                    else
                                                    {
                                                        //  Absence.
                                                        overTimeCodeId = FindInLists(KodeTypeEnum.Fravaerskode, absenceCodeType, absenceCode);
                                                        // An unknown absence code rejects an out stamp just
                                                        // as it does an in stamp, with the same message.
                                                        if (overTimeCodeId == -1001)
                                                        {
                                                            Logingformat(string.Empty,
                                                                         string.Format("The record number - {0} has absence code which does not exist in WinTid application. Record is rejected.", indataCount),
                                                                         TraceLogManager.LoggingLevelsEnum.ERROR);
                                                            isValid = false;
                                                        }
                                                        else
                                                        {
                                                            newEntry = (RegistreringCargo)RegistreringCargo.CreateFravaerUtRegistrering(employeeIdOrCardId, time1, string.Empty, userDoingImport,
                                                                                                                     overTimeCodeId, string.Empty, true);
                                                        }
                                                    }
                                                }

                                                else
                                                {
                                                    Logingformat(string.Empty, string.Format("The record number - {0} has invalid Time. Record is rejected.", indataCount),
                                                                 TraceLogManager.LoggingLevelsEnum.ERROR);
                                                    isValid = false;
                                                }
                                                break;

                                            //  O/T
                                            case 5:
                                                // Both overtime fields empty, or Time1 missing,
                                                // leave newEntry null. Nothing is saved, and the
                                                // line is not counted as rejected.
                                                if (time1 != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                                {
                                                    if (!string.IsNullOrEmpty(overTimeCode) || !string.IsNullOrEmpty(overtimeCode2))
                                                    {
                                                        // This is the same lookup, with field 14 before
                                                        // field 18, as the in/out branch uses. The id found
                                                        // here is stored in the overtime registration
                                                        // itself, whereas on an in/out line it is only
                                                        // carried on to the clock-out step.
                                                        overTimeCodeId = FindInLists(KodeTypeEnum.Overtidskode, overtimeCode2, overTimeCode);
                                                        if (overTimeCodeId == -1001)
                                                        {
                                                            Logingformat(string.Empty,
                                                                         string.Format("The record number - {0} has overtime code which does not exist in WinTid application. Record is rejected.", indataCount),
                                                                         TraceLogManager.LoggingLevelsEnum.ERROR);
                                                            isValid = false;
                                                        }
                                                        else
                                                        {
                                                            newEntry = (RegistreringCargo)RegistreringCargo.CreateOvertidRegistrering(employeeIdOrCardId, time1, string.Empty, userDoingImport,
                                                                                                                   overTimeCodeId, string.Empty, true);
                                                        }
                                                    }
                                                }
                                                break;

                                            //  TID
                                            case 6:
                                                // A job change needs value 1. Without it the line is
                                                // rejected whatever the allocation code is.
                                                if (!string.IsNullOrEmpty(pfield1))
                                                {
                                                    // For JB this becomes the number in value 1, and for
                                                    // PF the key of the single job found. It stays 0
                                                    // when the PF lookup does not give exactly one job,
                                                    // and such a line is rejected anyway.
                                                    long employeeTask = 0;
                                                    string pfield1Validated = string.Empty;
                                                    string pfield2Validated = string.Empty;
                                                    string pfield3Validated = string.Empty;
                                                    string pfield4Validated = string.Empty;
                                                    string pfield5Validated = string.Empty;
                                                    // Assigned only on the PF path, by the job lookup.
                                                    LongIdOgStrengListe tasks;
                                                    // JB takes value 1 as the task id as it stands, with
                                                    // no lookup, and leaves all stored pfields empty. PF
                                                    // looks the job up from all five pfields and checks
                                                    // each one against its list.
                                                    switch (timeAllocationCode)
                                                    {
                                                        //  Employee task
                                                        case "JB":
                                                            // A non-numeric value 1 throws here, and the line is
                                                            // rejected by the catch around it.
                                                            employeeTask = Convert.ToInt64(pfield1);
                                                            // Values 2 to 5 are neither checked nor stored on
                                                            // this path, so a JB line with any text in them is
                                                            // still accepted. For example, value 1 "1234" gives
                                                            // task 1234.
                                                            break;

                                                        //  Job
                                                        case "PF":
                                                            // Value 1 must match an entry in the first pfield
                                                            // list before the job lookup runs. ValidatePfield
                                                            // returns an empty string when there is no match.
                                                            if (!string.IsNullOrEmpty(ValidatePfield(_pfieldList1, pfield1)))
                                                            {
                                                                // A new JobbService is created for each PF line that
                                                                // passes the value 1 check.
                                                                JobbService jobService = new JobbService();
                                                                // The lookup gets all five values as the file gave
                                                                // them, before values 2 to 5 are checked. A line can
                                                                // therefore query for its job and still be rejected
                                                                // afterwards for an unknown value 3.
                                                                tasks = jobService.ListJobberMed5Pfelter(pfield1, pfield2, pfield3, pfield4, pfield5);
                                                                // Only an exact single match gives a task. For
                                                                // example, "A;B;;;" matching two jobs is rejected as
                                                                // non-unique, and no match is rejected as missing.
                                                                if (tasks.Count == 1)
                                                                {
                                                                    // The non-generic enumerator is used, so the entry
                                                                    // comes back as object and has to be cast below.
                                                                    // MoveNext is called once without checking its
                                                                    // result, which relies on the Count of 1 tested just
                                                                    // above.
                                                                    IEnumerator employeeTaskEnumerator = tasks.GetEnumerator();
                                                                    employeeTaskEnumerator.MoveNext();
                                                                    // The job list enumerates as DictionaryEntry items
                                                                    // whose key is the task id. Its only entry is read
                                                                    // here.
                                                                    employeeTask = (long)((DictionaryEntry)employeeTaskEnumerator.Current).Key;
                                                                    // Only value 1 is marked as validated here. Values 2
                                                                    // to 5 are marked separately by their own list
                                                                    // checks below.
                                                                    pfield1Validated = pfield1;
                                                                }

                                                                // A Count of 1 falls into default and passes,
                                                                // because the greater-than-one test inside it fails.
                                                                // Only 0 and counts above 1 reject the line.
                                                                switch (tasks.Count)
                                                                {
                                                                    case 0:
                                                                        Logingformat(string.Empty,
                                                                                     string.Format("No job exists for pfields {0}, {1}, {2}, {3}, {4} for record number {5}. Record is rejected.",
                                                                                                   pfield1, pfield2, pfield3, pfield4, pfield5, indataCount), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                                        isValid = false;
                                                                        break;

                                                                    default:
                                                                        if (tasks.Count > 1)
                                                                        {
                                                                            Logingformat(string.Empty, string.Format("The record number - {0} retrieves non-unique combination of Pfields. Record is rejected.",
                                                                                                                     indataCount),
                                                                                         TraceLogManager.LoggingLevelsEnum.ERROR);
                                                                            isValid = false;
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Unlike the field loop, these job checks do not
                                                                // stop at the first failure. A line with a bad value
                                                                // 1 and a bad value 3 logs both messages, but it is
                                                                // still counted once when rejected.
                                                                Logingformat(string.Empty,
                                                                             string.Format("The record number - {0} has invalid Pfield1 - {1}. Record is rejected.",
                                                                                           indataCount, pfield1), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                                isValid = false;
                                                            }

                                                            // Values 2 to 5 are optional. Each one that is given
                                                            // must be in its own list, and any unknown value
                                                            // rejects the line.
                                                            if (!string.IsNullOrEmpty(pfield2))
                                                            {
                                                                // Each value is checked only against its own list,
                                                                // so a value that exists in list 3 but is given as
                                                                // value 2 still rejects the line.
                                                                if (!string.IsNullOrEmpty(ValidatePfield(_pfieldList2, pfield2)))
                                                                {
                                                                    pfield2Validated = pfield2;
                                                                }
                                                                else
                                                                {
                                                                    Logingformat(string.Empty,
                                                                                 string.Format("The record number - {0} has invalid Pfield2 - {1}. Record is rejected.",
                                                                                               indataCount, pfield2), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                                    isValid = false;
                                                                }
                                                            }

                                                            if (!string.IsNullOrEmpty(pfield3))
                                                            {
                                                                if (!string.IsNullOrEmpty(ValidatePfield(_pfieldList3, pfield3)))
                                                                {
                                                                    pfield3Validated = pfield3;
                                                                }
                                                                else
                                                                {
                                                                    Logingformat(string.Empty,
                                                                                 string.Format("The record number - {0} has invalid Pfield3 - {1}. Record is rejected.",
                                                                                               indataCount, pfield3), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                                    isValid = false;
                                                                }
                                                            }

                                                            if (!string.IsNullOrEmpty(pfield4))
                                                            {
                                                                if (!string.IsNullOrEmpty(ValidatePfield(_pfieldList4, pfield4)))
                                                                {
                                                                    pfield4Validated = pfield4;
                                                                }
                                                                else
                                                                {
                                                                    Logingformat(string.Empty,
                                                                                 string.Format("The record number - {0} has invalid Pfield4 - {1}. Record is rejected.",
                                                                                               indataCount, pfield4), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                                    isValid = false;
                                                                }
                                                            }

                                                            if (!string.IsNullOrEmpty(pfield5))
                                                            {
                                                                if (!string.IsNullOrEmpty(ValidatePfield(_pfieldList5, pfield5)))
                                                                {
                                                                    pfield5Validated = pfield5;
                                                                }
                                                                else
                                                                {
                                                                    Logingformat(string.Empty,
                                                                                 string.Format("The record number - {0} has invalid Pfield5 - {1}. Record is rejected.",
                                                                                               indataCount, pfield5), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                                    isValid = false;
                                                                }
                                                            }
                                                            break;

                                                        // Any code other than JB or PF, including an empty
                                                        // field 8 or KS, rejects a job-change line.
                                                        default:
                                                            Logingformat(string.Empty, string.Format("The record number - {0} has different time allocation code. Record is rejected.",
                                                                                                     indataCount),
                                                                         TraceLogManager.LoggingLevelsEnum.ERROR);
                                                            isValid = false;
                                                            break;
                                                    }


                                                    // The entry is built even when a check above failed.
                                                    // It is saved only when isValid is still true at the
                                                    // end, so a rejected line is never saved.
                                                    newEntry = (RegistreringCargo)RegistreringCargo.CreateByttJobbregistrering(employeeIdOrCardId, time1, string.Empty, userDoingImport,
                                                                                                            overTimeCodeId, employeeTask, 0d, null, true, null);

                                                    // On a valid PF line each given value has passed its
                                                    // list check by now, so these copies equal the
                                                    // file's values, and an empty optional value stays
                                                    // empty.
                                                    newEntry.StempPfelt1 = pfield1Validated;
                                                    newEntry.StempPfelt2 = pfield2Validated;
                                                    newEntry.StempPfelt3 = pfield3Validated;
                                                    newEntry.StempPfelt4 = pfield4Validated;
                                                    newEntry.StempPfelt5 = pfield5Validated;
                                                }
                                                else
                                                {
                                                    Logingformat(string.Empty,
                                                                 string.Format("The record number - {0} has Time allocation code as {1}. But value1 is empty. Record is rejected.",
                                                                               indataCount, timeAllocationCode), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                    // Value 1 is checked before the allocation code, so
                                                    // a type 6 line with an empty value 1 gets this
                                                    // message even when its code is neither JB nor PF.
                                                    isValid = false;
                                                }
                                                break;

                                            //  Department
                                            case 7:
                                                // A cost-centre change is accepted only with
                                                // allocation code KS, and value 1 is used as the new
                                                // cost centre id.
                                                if (timeAllocationCode == "KS")
                                                {
                                                    // Value 1 must be given here. The department from
                                                    // field 33 is not used in its place.
                                                    if (!string.IsNullOrEmpty(pfield1))
                                                    {
                                                        // The employee's company must be in the loaded
                                                        // company list. Otherwise the cost-centre change is
                                                        // rejected.
                                                        if (_firmList.ContainsKey(employmentCargo.CompanyId))
                                                        {
                                                            // Parsed as Int32 even though the id is a long. A
                                                            // value outside the Int32 range throws, and the line
                                                            // is rejected by the catch.
                                                            long departmentIdNew = Convert.ToInt32(pfield1);
                                                            // The change takes effect at Time1. For example,
                                                            // value 1 "350" becomes cost centre 350 for the
                                                            // position found above.
                                                            newEntry = (RegistreringCargo)RegistreringCargo.CreateByttKostnadsstedRegistrering(employeeIdOrCardId, time1, string.Empty,
                                                                                                                            userDoingImport, departmentIdNew, true);
                                                        }
                                                        else
                                                        {
                                                            // The company id comes from the position found for
                                                            // this line, not from any field of the file.
                                                            Logingformat(string.Empty,
                                                                         string.Format(
                                                                             "The record number - {0} has Time allocation code as {1}. But Company ID is invalid. Record is rejected.",
                                                                             indataCount, timeAllocationCode), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                            isValid = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Logingformat(string.Empty,
                                                                     string.Format("The record number - {0} has Time allocation code as {1}. But value1 is empty. Record is rejected.",
                                                                                   indataCount, timeAllocationCode), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                        isValid = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // Any other code, JB and PF included, rejects a
                                                    // cost-centre change before value 1 is looked at.
                                                    isValid = false;
                                                    Logingformat(string.Empty, string.Format("The record number - {0} has different time allocation code. Record is rejected.",
                                                                                             indataCount), TraceLogManager.LoggingLevelsEnum.ERROR);
                                                }
                                                break;
                                        }

                                        if (isValid)
                                        {
                                            // A valid line can still leave newEntry null, for
                                            // example an overtime stamp with no overtime code. It
                                            // is then neither saved nor counted as rejected.
                                            if (newEntry != null)
                                            {
                                                // SaveIndata gets the record number along with the
                                                // entry. If SaveIndata or the clock-out step throws,
                                                // the catch below counts the line as rejected, even
                                                // when the clock-in was already stored.
                                                bool importStatus = SaveIndata(indataCount, newEntry);

                                                // The clock-out is handled only after the clock-in
                                                // was saved, so a failed clock-in is not followed by
                                                // a lone clock-out.
                                                if (stampType == 0 && importStatus)
                                                {
                                                    // A clone is passed so that the clock-out work does
                                                    // not change the entry that was just saved.
                                                    SaveTime2AndCheckOt(newEntry.Clone(), overTimeCodeId, time1, time2, indataCount);
                                                }

                                                // A failed save counts the line as rejected, but
                                                // importSuccess still follows isValid, which is true
                                                // here.
                                                if (!importStatus)
                                                {
                                                    rejectedCount++;
                                                    // The whole raw line is logged, so the rejected
                                                    // record can be matched to the file without relying
                                                    // on the record number.
                                                    Logingformat(string.Empty, "Rejected record: " + line, TraceLogManager.LoggingLevelsEnum.ERROR);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Reached when a stamp-type branch set isValid to
                                            // false after logging its own reason. This step adds
                                            // the raw line to the log and counts the rejection.
                                            rejectedCount++;
                                            Logingformat(string.Empty, "Rejected record: " + line, TraceLogManager.LoggingLevelsEnum.ERROR);
                                        }
                                    }
                                    else
                                    {
                                        // A missing position is logged twice, once with the reason
                                        // and once with the raw line, and is counted once.
                                        Logingformat(string.Empty, string.Format("The record number - {0} has invalid Employee ID/Card ID. Record is rejected.", indataCount),
                                                     TraceLogManager.LoggingLevelsEnum.ERROR);

                                        Logingformat(string.Empty, "Rejected record: " + line, TraceLogManager.LoggingLevelsEnum.ERROR);
                                        rejectedCount++;
                                    }
                                }
                                // Set from each 36-field line in turn, so the result of the method
                                // follows the last such line. Lines with another field count and
                                // caught exceptions leave it unchanged.
                                importSuccess = isValid;
                            }
                            else
                            {
                                // For example, a line with 34 semicolons splits into 35 fields and
                                // is logged as containing 35 fields.
                                Logingformat(string.Empty, string.Format("The record number - {0} contains {1} fields which is invalid to import.", indataCount, indata.Length),
                                             TraceLogManager.LoggingLevelsEnum.ERROR);
                                Logingformat(string.Empty, "Rejected record: " + line, TraceLogManager.LoggingLevelsEnum.ERROR);
                                rejectedCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message carries the raw line and the whole exception, stack
                            // trace included, so the failing field can be traced from the log.
                            Logingformat(string.Empty, "Error occured in Indata Import while parsing against values." + Environment.NewLine +
                                                       "Rejected record: " + line + Environment.NewLine + ex, TraceLogManager.LoggingLevelsEnum.ERROR);
                            Log.Error("Exception: " + ex);
                            // The line counts as rejected here whatever stage threw. The loop then
                            // goes on with the next line, so one bad line does not stop the
                            // import.
                            rejectedCount++;
                            Log.TraceCatch(ex);
                        }
                    }

                    // Accepted lines are worked out as read minus rejected. For example, 10 read
                    // with 3 rejected reports 7, and lines that saved nothing are included in that
                    // 7.
                    Logingformat(indataCount, indataCount - rejectedCount, rejectedCount);
                }
            }
            catch (Exception ex)
            {
                // Reached when the file cannot be opened or read. Lines handled before the failure
                // keep their saved registrations.
                Logingformat(string.Empty, "Error occured while Indata Import while parsing against values.",
                             TraceLogManager.LoggingLevelsEnum.ERROR);
                // Only the exception message is logged here, while the inner catch logs the whole
                // exception.
                Log.Error("Exception: " + ex.Message);
                Log.TraceCatch(ex);
                // This overrides any earlier result, so a read failure partway through the file
                // returns false even if every line read before it was accepted.
                importSuccess = false;
            }
            // Both the normal path and the failure path pass through here, so the result is traced
            // either way.
            Log.TraceExit(importSuccess);
            return importSuccess;
        }

        /// <summary>
        /// Validation of pfields agains database.
        /// </summary>
        private string ValidatePfield(IEnumerable<KeyValuePair<int, PfeltCargo>> pfieldList, string value)
        {
            // Returns the given value when it matches a pfield number without regard to case, or
            // an empty string when it does not. Callers test only for empty.
            string result = string.Empty;
            // Case is ignored by upper-casing both sides. The value returned is the caller's
            // spelling, not the stored one.
            if (pfieldList.Select(pfield => pfield.Value).Any(cargo => cargo.Nr.ToUpper() == value.ToUpper()))
            {
                // For example, with a list entry numbered "ab12", the value "AB12" is found and
                // returned as "AB12". Any stops at the first match, so duplicate numbers in a list
                // make no difference.
                result = value;
            }
            // An empty list, or a value with no match, gives string.Empty, which the callers read
            // as an unknown value.
            return result;
        }
    }
}
