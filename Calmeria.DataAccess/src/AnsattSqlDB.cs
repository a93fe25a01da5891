/*
 * Reads and writes employee records through the shared DataHelper: sick-child and
 * self-certification settings, position supplements, employee rows, free-text field definitions
 * and per-position pfield filters. Most methods follow the same sequence. They build SQL with
 * named parameters, run it on the helper's own connection or inside the caller's transaction, turn
 * each row into a cargo object through a typed reader wrapper, and close the reader in a finally
 * block. Employee lookups also read the CryptIsOn system value through GrunndataSqlDb to decide
 * whether the stored password must be decrypted before it goes into the cargo. The class keeps no
 * state between calls, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.Exceptions;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess.Grunndata;
using Calmeria.DataAccess.Ansatt;
using Calmeria.Cargo.Ansatt;
using Calmeria.Kryptering;

namespace Calmeria.DataAccess
{
    public partial class AnsattSqlDB : AbstractDataAccess
    {
        #region Constructor

        /// <summary>
        /// The constructor only writes trace entries; each method gets its own data helper and
        /// reader, so an instance holds nothing between calls.
        /// </summary>
        public AnsattSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the sick-child and self-certification settings row for one employee. It returns
        /// null when no row matches, so callers must check for null before use.
        /// </summary>
        public AnsattDataCargo HentAnsattData(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            AnsattDataCargo ansattDataCargo = null;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The value is never concatenated into the SQL; only the provider-specific placeholder
            // for the name "employeeId" is, and the matching value is bound below under the same
            // name.
            string sql = "SELECT * FROM ansatt_data WHERE employee_id = " + DataHelper.GetParameterName("employeeId");
            try
            {
                IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("employeeId", employeeId)
                };
                // With no transaction the helper runs the statement on its own connection.
                // Otherwise the statement runs inside the caller's transaction, so it sees that
                // transaction's uncommitted changes.
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

            }
            catch (Exception e)
            {
                // Only failures while executing the query are wrapped here; an error later, while
                // reading the row, propagates unwrapped.
                throw new CouldNotFetchDataException($"Feil oppsto under henting av ansatt_data med ID=" + employeeId, e);
            }

            // This is a separate try so that the finally below only has to deal with a reader that
            // was actually opened; when execution failed, the exception above has already left the
            // method.
            try
            {
                // Only the first row is used. If the query returns no rows, ansattDataCargo stays
                // null and that null is returned.
                if (reader.Read())
                {
                    var ansattDataReader = new AnsattDataReader(reader);
                    // The arguments are bound by position, so their order must match the
                    // AnsattDataCargo constructor exactly; swapping two arguments of the same type
                    // would still compile and silently store values in the wrong fields.
                    ansattDataCargo = new AnsattDataCargo(ansattDataReader.EmployeeId
                         , ansattDataReader.NumberOfDaysSickChildRightTo
                         , ansattDataReader.SelfDeclaredSickSuspendedUntilDate
                         , ansattDataReader.NumberOfSelfDeclaredSickRightTo
                         , ansattDataReader.MaxNumberOfDaysInSelfDeclaredSick
                         , ansattDataReader.AgreementForSelfDeclaredSick
                         , ansattDataReader.AgreementForSelfDeclaredSickFromDate
                         , ansattDataReader.SickChildType
                         , ansattDataReader.MaxHoursSickChild
                         , ansattDataReader.AdvancedWorkHours
                         , ansattDataReader.SickChildAdjustment
                         , ansattDataReader.SickChildDays
                         , ansattDataReader.SoleCustody);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(ansattDataCargo);
            return ansattDataCargo;
        }

        /// <summary>
        /// Writes the sick-child and self-certification settings of one employee back to
        /// ansatt_data, matched on EmployeeId. The switch below changes fields on the passed-in
        /// cargo, so the caller's object reflects the normalised values after the call. A null
        /// cargo fails at the switch before any SQL runs, and no exception is wrapped.
        /// </summary>
        public void LagreAnsattData(AnsattDataCargo ansattData, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattData, transaction);
            // SyktBarnType selects which limit is in force, and only that limit keeps a value; the
            // other is set to the MinValue sentinel before the parameter helpers convert it. Any
            // type other than 0, 1 or 2 leaves both fields untouched.
            switch (ansattData.SyktBarnType)
            {
                case 0: // kryssing - sjekkes på pakke (syktb_tillat_kryss)
                    // Under type 0 neither the day limit nor the hour limit is used, so both get
                    // their type's MinValue sentinel.
                    ansattData.RettTilDagerMedSyktBarn = int.MinValue;
                    ansattData.SyktBarnMaksTimer = double.MinValue;
                    break;
                case 1: // fravær - sjekkes på ansatt_data.ad_syktb_maks
                    // fravær || egenmelding - Popup sender inn int.MinValue, må endres til 0
                    if (ansattData.RettTilDagerMedSyktBarn == int.MinValue)
                    {
                        // Example: with type 1 and RettTilDagerMedSyktBarn = int.MinValue, the day
                        // limit is stored as 0 rather than passed on as the sentinel; any other
                        // value, such as 10, is kept.
                        ansattData.RettTilDagerMedSyktBarn = 0;
                    }
                    // The hour limit does not apply to the day-based type, so it is cleared to the
                    // sentinel.
                    ansattData.SyktBarnMaksTimer = double.MinValue;
                    break;
                // In the check below, -2147483648 is int.MinValue, so a sentinel that arrived as
                // an int converted to double is treated the same as double.MinValue and replaced
                // with 0 hours.
                case 2: // timer - sjekkes på ansatt_data.syktb_maks_timer
                    // klastimer || klassetimer_authorisert || kun_egne_timer
                    if (ansattData.SyktBarnMaksTimer == double.MinValue || ansattData.SyktBarnMaksTimer == -2147483648) // hardkodet check på int32
                    {
                        // Sjekk på null eller double.MinValue;
                        ansattData.SyktBarnMaksTimer = 0;
                    }
                    // The day limit does not apply to the hour-based type, so it is cleared to the
                    // sentinel.
                    ansattData.RettTilDagerMedSyktBarn = int.MinValue;
                    break;
            }
            
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Each placeholder name here must match a parameter name in the array below exactly; a
            // name present in one place and missing in the other leaves a placeholder unbound.
            string sql = "UPDATE ansatt_data SET ad_syktb_maks = " + DataHelper.GetParameterName("RettTilDagerMedSyktBarn") +
                        ", ad_egn_sperre_tildato = " + DataHelper.GetParameterName("EgenmeldingSperretTilDato") +
                        ", ad_egn_maks = " + DataHelper.GetParameterName("RettTilAntallEgenmeldinger") +
                        ", ad_egn_periode = " + DataHelper.GetParameterName("MaksDageriEgenmelding") +
                        ", ad_egn_regel = " + DataHelper.GetParameterName("RegelForFravaersjekk") +
                        ", ad_egn_regel_fradato = " + DataHelper.GetParameterName("RegelGjelderFraDato") +
                        ",syktb_sjekktype=" + DataHelper.GetParameterName("SyktBarnType") +
                        ",syktb_maks_timer=" + DataHelper.GetParameterName("SyktBarnMaksTimer") +
                        ",advanced_work_hours=" + DataHelper.GetParameterName("AdvancedWorkHours") +
                        ", sick_child_adjustment=" + DataHelper.GetParameterName("SickChildAdjustment") +
                        ", sick_child_days=" + DataHelper.GetParameterName("SickChildDays") +
                        ", sole_custody=" + DataHelper.GetParameterName("SoleCustody") +
            // where
                         " WHERE employee_id = " + DataHelper.GetParameterName("EmployeeId");

            try
            {
                // Nullable values pass through DataHelper's conversion helpers, and SoleCustody
                // goes through Bool2Int. SyktBarnType and EmployeeId are bound as they are.
                IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("RettTilDagerMedSyktBarn", DataHelper.IntMin2inull(ansattData.RettTilDagerMedSyktBarn)),
                    DataHelper.GetParameter("EgenmeldingSperretTilDato", DataHelper.EmptyDateTime2Null(ansattData.EgenmeldingSperretTilDato)),
                    DataHelper.GetParameter("RettTilAntallEgenmeldinger", DataHelper.IntMin2inull(ansattData.RettTilAntallEgenmeldinger)),
                    DataHelper.GetParameter("MaksDageriEgenmelding", DataHelper.IntMin2inull(ansattData.MaksDageriEgenmelding)),
                    DataHelper.GetParameter("RegelForFravaersjekk", DataHelper.IntMin2inull(ansattData.RegelForFravaersjekk)),
                    DataHelper.GetParameter("RegelGjelderFraDato", DataHelper.EmptyDateTime2Null(ansattData.RegelGjelderFraDato)),
                    DataHelper.GetParameter("SyktBarnType", ansattData.SyktBarnType),
                    DataHelper.GetParameter("SyktBarnMaksTimer", DataHelper.DoubleMinToDBNull(ansattData.SyktBarnMaksTimer)),
                    DataHelper.GetParameter("AdvancedWorkHours", DataHelper.DoubleMinToDBNull(ansattData.AdvancedWorkHours)),
                    DataHelper.GetParameter("SickChildAdjustment",DataHelper.NullToDbNull(ansattData.SickChildAdjustment)),
                    DataHelper.GetParameter("SickChildDays",DataHelper.NullToDbNull(ansattData.SickChildDays)),
                    DataHelper.GetParameter("SoleCustody", DataHelper.Bool2Int(ansattData.SoleCustody)),
                    DataHelper.GetParameter("EmployeeId", ansattData.EmployeeId)                // where-clause
                };
                // The UPDATE runs through ExecuteReader, the same entry point the queries use. The
                // reader it returns is only closed, and an update that matches no employee ends
                // without an error.
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                // The reader is closed on both success and failure; if execution threw, reader is
                // still null and only the exception propagates.
                if (reader != null)
                    reader.Close();
            }
            // Reached only on success, because an exception leaves through the finally without
            // writing the exit trace.
            Log.TraceExit();
        }

        /// <summary>
        /// Moves one ansatt_tillegg row, found by its sequence number, to a new position and
        /// from/to date range in one statement. A sequence number that matches no row updates
        /// nothing and raises nothing.
        /// </summary>
        public void UpdatePositionExtraPositionAndDates(long newPositionId, DateTime newFromDate, DateTime newToDate, long sequenceNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(newPositionId, newFromDate, newToDate, sequenceNr, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Only the row with the given sekvensnummer is touched, and all three columns are
            // overwritten together.
            string sql = "UPDATE ansatt_tillegg SET ansatt_nr = " + DataHelper.GetParameterName("newPositionId") +
                         ", fra_dato = " + DataHelper.GetParameterName("newFromDate") +
                         ", til_dato = " + DataHelper.GetParameterName("newToDate") +
            // where
                         " WHERE sekvensnummer = " + DataHelper.GetParameterName("sequenceNr");
            try
            {
                // Only newToDate goes through EmptyDateTime2Null; newFromDate is bound exactly as
                // passed.
                IDataParameter[] parameters = new IDataParameter[] {
                        DataHelper.GetParameter("newPositionId", newPositionId),
                        DataHelper.GetParameter("newFromDate", newFromDate),
                        DataHelper.GetParameter("newToDate", DataHelper.EmptyDateTime2Null(newToDate)),
                        DataHelper.GetParameter("sequenceNr", sequenceNr)
                };
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // The exit trace sits inside the try, so it is skipped when the update throws.
                Log.TraceExit();
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Loads one employee row by ansatt_nr and returns it as an AnsattCargo with the password
        /// in readable form. It throws DataNotFoundException when no row exists, so it never
        /// returns null.
        /// </summary>
        public AnsattCargo HentAnsatt(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            var grunndataSqlDb = new GrunndataSqlDb();

            AnsattCargo ansattCargo;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The encryption flag is read before the query runs. int.Parse followed by
            // Convert.ToBoolean maps "0" to false and any other integer, such as "1", to true. A
            // non-numeric value throws here, outside both try blocks, so that error is not wrapped
            // in CouldNotFetchDataException.
            bool Krypter_Passord = Convert.ToBoolean(int.Parse(grunndataSqlDb.HentWtSystemVerdi(wtSystemNokkelEnum.CryptIsOn, transaction)));
            string sql = @"SELECT * FROM ansatt WHERE ansatt_nr= " + DataHelper.GetParameterName("ansattNr");
            try
            {
                // The parameter is created with an explicit BigInt type and its value is assigned
                // on the next line, unlike the other methods, which pass the value to GetParameter
                // directly.
                IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt)
                    };
                parameters[0].Value = ansattNr;
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception e)
            {
                // Execution errors are wrapped with the employee number in the message; the
                // DataNotFoundException below is thrown inside the second try and is not wrapped.
                throw new CouldNotFetchDataException($"Feil oppsto under henting av ansatt med ID={ansattNr}", e);
            }

            try
            {
                // A missing employee is an error here, unlike HentAnsattData, which returns null;
                // the finally still closes the reader.
                if (reader.Read() == false)
                {
                    throw new DataNotFoundException("Angitt ansatt ikke i databasen. Henting feilet. Ansattnr = " + ansattNr);
                }

                var ansattViewReader = new AnsattViewReader(reader);
                string strPassword;

                // When the flag is on, the stored value is decrypted with the class's
                // PasswordEncryptionKey; otherwise the column value is used as it is.
                if (Krypter_Passord)
                {
                    var krypterer = new Krypterer();
                    strPassword = krypterer.Dekrypter(ansattViewReader.Password, PasswordEncryptionKey);
                }
                else
                {
                    strPassword = ansattViewReader.Password;
                }

                // The argument list is positional and long. The same list appears in
                // HentAnsattMedBrukernavn and ListAnsatt, so a change to the AnsattCargo
                // constructor must be made in all three places. Email and Phone are trimmed here.
                ansattCargo = new AnsattCargo(ansattViewReader.ExternalEmployeeId
                    , ansattViewReader.AnsattNr
                    , ansattViewReader.CompanyId
                    , ansattViewReader.DepartmentId
                    , ansattViewReader.AccessGroupId
                    , ansattViewReader.SalaryTableId
                    , ansattViewReader.PField1Id
                    , ansattViewReader.PField2Id
                    , ansattViewReader.PField3Id
                    , ansattViewReader.PField4Id
                    , ansattViewReader.PField5Id
                    , ansattViewReader.FirstName
                    , ansattViewReader.LastName
                    , ansattViewReader.CardNumber
                    , ansattViewReader.SalaryId
                    , ansattViewReader.Gender
                    , ansattViewReader.WorkingPercentage
                    , ansattViewReader.VacationRemaining
                    , ansattViewReader.MailboxNr
                    , ansattViewReader.PinCode
                    , ansattViewReader.PositionStartDate
                    , ansattViewReader.PositionEndDate
                    , ansattViewReader.BirthDate
                    , ansattViewReader.NumberOfUsersAssigned
                    , ansattViewReader.PositionCategoryId
                    , ansattViewReader.VacationAllowanceOriginal
                    , ansattViewReader.Initials
                    , ansattViewReader.SocialSecurityNumber
                    , ansattViewReader.VacationTaken
                    , ansattViewReader.VacationAllowanceCurrent
                    , ansattViewReader.MailboxDato
                    , ansattViewReader.UserName
                    , ansattViewReader.CanFinishJob
                    , ansattViewReader.CostCenterId
                    , ansattViewReader.OplNr
                    , ansattViewReader.Oppdeling
                    , ansattViewReader.MailboxSentBy
                    , ansattViewReader.PositionLastChangedDate
                    , ansattViewReader.PositionLastChangedBy
                    , ansattViewReader.DefaultJobSelection
                    , ansattViewReader.VacationCountedInDays
                    , ansattViewReader.SweWorkingDaysPerWeek
                    , ansattViewReader.SweDaysBeforeDoctorNotice
                    , ansattViewReader.SweOvertimeAvailableHours
                    , ansattViewReader.SweOvertimeHoursLimit
                    , ansattViewReader.AnsAnsattNr
                    , ansattViewReader.MaxSickChild
                    , ansattViewReader.SelfDeclaredSuspendedUntilDate
                    , ansattViewReader.VacationAllowanceLastYear
                    , ansattViewReader.IsWorkingShift
                    , ansattViewReader.CostCenterType
                    , ansattViewReader.VarExtraDefaultType
                    , strPassword
                    , ansattViewReader.SetupId
                    , ansattViewReader.Email.Trim()
                    , ansattViewReader.Phone.Trim()
                    , ansattViewReader.ProjectSetupId
                    , ansattViewReader.VacationTransferYear
                    , ansattViewReader.CanEnterQtyDefects
                    , ansattViewReader.WintidOffice
                    , ansattViewReader.MintidMobile
                    , ansattViewReader.ManagerEmployeeId
                    , ansattViewReader.EmployeeId
                    , ansattViewReader.PositionId
                    , ansattViewReader.Description
                    , ansattViewReader.VacationAllowanceWithoutPay
                    , ansattViewReader.VacationWithoutPayBalance
                    , ansattViewReader.EmployeeStartDate
                    , ansattViewReader.EmployeeEndDate
                    , ansattViewReader.HourlyWage
                    , ansattViewReader.PositionCorrelationId
                    , ansattViewReader.ExternalPositionId);
            }
            finally
            {
                // The reader is closed whether the cargo was built or an exception such as
                // DataNotFoundException or a decryption failure was raised.
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(ansattCargo);
            return ansattCargo;
        }

        /// <summary>
        /// Looks up one free-text field definition by its id. It returns null when none exists, and
        /// errors are not wrapped.
        /// </summary>
        public AuxiliaryInfoEmployeeCargo GetAuxiliaryInfoEmployee(string infoId, ITransactionHelper transaction)
        {
            Log.TraceEntry(infoId, transaction);
            AuxiliaryInfoEmployeeCargo auxiliaryInfoEmployeeCargo = null;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string sql = "SELECT * FROM fritekst WHERE fritekst_id = " + DataHelper.GetParameterName("infoId");
            try
            {
                var parameters = new IDataParameter[] { DataHelper.GetParameter("infoId", infoId) };
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // Reading happens in the same try as execution, so a single finally covers both;
                // only the first matching row is used.
                if (reader.Read())
                {
                    var auxiliaryInfoEmployeeReader = new AuxiliaryInfoEmployeeReader(reader);
                    auxiliaryInfoEmployeeCargo = new AuxiliaryInfoEmployeeCargo(auxiliaryInfoEmployeeReader.FritekstId
                        , auxiliaryInfoEmployeeReader.FritekstNavn
                        , auxiliaryInfoEmployeeReader.FritekstEditeringsmaske
                        , auxiliaryInfoEmployeeReader.FritekstJustering
                        , auxiliaryInfoEmployeeReader.FritekstSideNr
                        , auxiliaryInfoEmployeeReader.FritekstLinjeNr
                        , auxiliaryInfoEmployeeReader.FritekstSortering
                        , auxiliaryInfoEmployeeReader.ShowInMyPage);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(auxiliaryInfoEmployeeCargo);
            return auxiliaryInfoEmployeeCargo;
        }

        /// <summary>
        /// Loads an employee by login name and builds the same cargo as HentAnsatt. The difference
        /// is that the name is matched without regard to case.
        /// </summary>
        public AnsattCargo HentAnsattMedBrukernavn(string brukernavn, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukernavn, transaction);
            var grunndataSqlDb = new GrunndataSqlDb();
            AnsattCargo ansattCargo;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // lower() is applied to both the column and the parameter, so "Ola" and "OLA" find the
            // same row. If several rows differ only in case, the first one the database returns is
            // used, and no ORDER BY fixes which one that is.
            string sql = "SELECT * FROM ansatt WHERE lower(logginn_brukernavn) = lower(" + DataHelper.GetParameterName("brukernavn") + ")";
            try
            {
                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("brukernavn", brukernavn) };
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av ansatt med loginnavn=" + brukernavn, e);
            }

            try
            {
                // A missing login name raises DataNotFoundException with the name in the message,
                // and the finally closes the reader.
                if (reader.Read() == false)
                {
                    throw new DataNotFoundException("Angitt ansatt ikke i databasen. Henting feilet. loginnavn = " + brukernavn);
                }

                var ansattViewReader = new AnsattViewReader(reader);
                string strPassword;

                // Unlike HentAnsatt, the encryption flag is read here, after the query and while
                // the reader is still open. A parse failure therefore happens inside the try and
                // still closes the reader, and it is not wrapped either.
                if (Convert.ToBoolean(int.Parse(grunndataSqlDb.HentWtSystemVerdi(wtSystemNokkelEnum.CryptIsOn, transaction))))
                {
                    var krypterer = new Krypterer();
                    strPassword = krypterer.Dekrypter(ansattViewReader.Password, PasswordEncryptionKey);
                }
                else
                {
                    strPassword = ansattViewReader.Password;
                }

                // This list must stay in step with HentAnsatt and with the AnsattCargo
                // constructor; Email and Phone are trimmed here as well.
                ansattCargo = new AnsattCargo(ansattViewReader.ExternalEmployeeId
                    , ansattViewReader.AnsattNr
                    , ansattViewReader.CompanyId
                    , ansattViewReader.DepartmentId
                    , ansattViewReader.AccessGroupId
                    , ansattViewReader.SalaryTableId
                    , ansattViewReader.PField1Id
                    , ansattViewReader.PField2Id
                    , ansattViewReader.PField3Id
                    , ansattViewReader.PField4Id
                    , ansattViewReader.PField5Id
                    , ansattViewReader.FirstName
                    , ansattViewReader.LastName
                    , ansattViewReader.CardNumber
                    , ansattViewReader.SalaryId
                    , ansattViewReader.Gender
                    , ansattViewReader.WorkingPercentage
                    , ansattViewReader.VacationRemaining
                    , ansattViewReader.MailboxNr
                    , ansattViewReader.PinCode
                    , ansattViewReader.PositionStartDate
                    , ansattViewReader.PositionEndDate
                    , ansattViewReader.BirthDate
                    , ansattViewReader.NumberOfUsersAssigned
                    , ansattViewReader.PositionCategoryId
                    , ansattViewReader.VacationAllowanceOriginal
                    , ansattViewReader.Initials
                    , ansattViewReader.SocialSecurityNumber
                    , ansattViewReader.VacationTaken
                    , ansattViewReader.VacationAllowanceCurrent
                    , ansattViewReader.MailboxDato
                    , ansattViewReader.UserName
                    , ansattViewReader.CanFinishJob
                    , ansattViewReader.CostCenterId
                    , ansattViewReader.OplNr
                    , ansattViewReader.Oppdeling
                    , ansattViewReader.MailboxSentBy
                    , ansattViewReader.PositionLastChangedDate
                    , ansattViewReader.PositionLastChangedBy
                    , ansattViewReader.DefaultJobSelection
                    , ansattViewReader.VacationCountedInDays
                    , ansattViewReader.SweWorkingDaysPerWeek
                    , ansattViewReader.SweDaysBeforeDoctorNotice
                    , ansattViewReader.SweOvertimeAvailableHours
                    , ansattViewReader.SweOvertimeHoursLimit
                    , ansattViewReader.AnsAnsattNr
                    , ansattViewReader.MaxSickChild
                    , ansattViewReader.SelfDeclaredSuspendedUntilDate
                    , ansattViewReader.VacationAllowanceLastYear
                    , ansattViewReader.IsWorkingShift
                    , ansattViewReader.CostCenterType
                    , ansattViewReader.VarExtraDefaultType
                    , strPassword
                    , ansattViewReader.SetupId
                    , ansattViewReader.Email.Trim()
                    , ansattViewReader.Phone.Trim()
                    , ansattViewReader.ProjectSetupId
                    , ansattViewReader.VacationTransferYear
                    , ansattViewReader.CanEnterQtyDefects
                    , ansattViewReader.WintidOffice
                    , ansattViewReader.MintidMobile
                    , ansattViewReader.ManagerEmployeeId
                    , ansattViewReader.EmployeeId
                    , ansattViewReader.PositionId
                    , ansattViewReader.Description
                    , ansattViewReader.VacationAllowanceWithoutPay
                    , ansattViewReader.VacationWithoutPayBalance
                    , ansattViewReader.EmployeeStartDate
                    , ansattViewReader.EmployeeEndDate
                    , ansattViewReader.HourlyWage
                    , ansattViewReader.PositionCorrelationId
                    , ansattViewReader.ExternalPositionId);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(ansattCargo);
            return ansattCargo;
        }

        /// <summary>
        /// Reports whether a position has at least one non-empty pfield filter row.
        /// </summary>
        public bool CheckIfUserHasPfieldFilters(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };

            // nullif(pfield_filter, '') turns an empty string into NULL, so the condition drops
            // both NULL and '' values. Example: rows with NULL, '' and 'abc' give count(*) = 1.
            string sql = "SELECT count(*) FROM employee_pos_pfield_filter WHERE position_id = " + DataHelper.GetParameterName("positionId") + " AND nullif(pfield_filter, '') is not null";

            // The scalar is converted to int and compared with 0, so any positive count gives
            // true; a position with no rows gives 0 and false.
            bool result = Convert.ToInt32(
                    transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters) :
                                                dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters)
                ) != 0;

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Returns the non-empty pfield filters for the given positions, grouped by position id.
        /// Positions without filters get no key at all, so callers must look keys up with
        /// ContainsKey or TryGetValue rather than the indexer.
        /// </summary>
        public Dictionary<long, List<PfieldFilterModel>> ListPfieldFiltersForPositionsInList(List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, transaction);

            var resultDict = new Dictionary<long, List<PfieldFilterModel>>();
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // {0} is replaced by the expanded position_id condition below; the parentheses around
            // it keep that expression grouped before the AND conditions.
            string sql = @"
        SELECT position_id, pfield_level, pfield_filter FROM employee_pos_pfield_filter
            WHERE ({0}) AND pfield_filter IS NOT NULL";
            try
            {
                EmployeePositionPfieldFilterReader cargoReader;
                try
                {
                    string inClause;
                    string sqlToRun;

                    // The ids are expanded into the SQL text itself and not into parameters, which
                    // is why ExecuteReader below is called without a parameter array.
                    inClause = SQLHelper.ExpandInClause("position_id IN ({0})", positionIds, 1000);
                    sqlToRun = string.Format(sql, inClause);
                    // Together with IS NOT NULL, LEN(...) > 0 keeps only non-empty filters.
                    // Because SQL Server's LEN ignores trailing spaces, a filter made only of
                    // spaces is dropped as well.
                    sqlToRun += " AND LEN(pfield_filter) > 0";

                    if (transaction == null)
                        reader = dataHelper.ExecuteReader(CommandType.Text, sqlToRun);
                    else
                        reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlToRun);
                }
                catch (Exception e)
                {
                    // The error is logged and rethrown with "throw;", which keeps the original
                    // exception type and stack trace; nothing is wrapped.
                    Log.TraceCatch("Error retrieving pfield filters for positionIds in list", e);
                    throw;
                }

                // The wrapper is created once around the same reader, and its properties are read
                // after each Read, so they describe the row that was just reached.
                cargoReader = new EmployeePositionPfieldFilterReader(reader);
                while (reader.Read())
                {
                    // The first row for a position creates its list, and later rows append to it.
                    // Example: rows (7, level 1), (7, level 2) and (9, level 1) give key 7 with
                    // two entries and key 9 with one, in reader order.
                    if (!resultDict.ContainsKey(cargoReader.PositionId))
                    {
                        resultDict.Add(cargoReader.PositionId, new List<PfieldFilterModel>());
                    }
                    resultDict[cargoReader.PositionId].Add(new PfieldFilterModel(cargoReader.PfieldLevel, cargoReader.PfieldFilter));
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(resultDict);
            return resultDict;
        }

        /// <summary>
        /// Loads every free-text field definition, keyed by its FritekstId.
        /// </summary>
        public GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo> ListAuxiliaryInfoEmployee(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            var auxiliaryInfoEmployeeList = new Dictionary<string, AuxiliaryInfoEmployeeCargo>();

            // The ORDER BY only fixes the order in which rows are read; the Dictionary that
            // receives them does not keep that order.
            string sql = "SELECT * FROM fritekst ORDER BY fritekst_id";

            try
            {
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                var auxiliaryInfoReader = new AuxiliaryInfoEmployeeReader(reader);

                while (reader.Read())
                {
                    var auxiliaryInfoEmployeeCargo = new AuxiliaryInfoEmployeeCargo(auxiliaryInfoReader.FritekstId
                        , auxiliaryInfoReader.FritekstNavn
                        , auxiliaryInfoReader.FritekstEditeringsmaske
                        , auxiliaryInfoReader.FritekstJustering
                        , auxiliaryInfoReader.FritekstSideNr
                        , auxiliaryInfoReader.FritekstLinjeNr
                        , auxiliaryInfoReader.FritekstSortering
                        , auxiliaryInfoReader.ShowInMyPage);
                    // Dictionary.Add throws ArgumentException on a repeated FritekstId, and that
                    // exception leaves the method after the finally closes the reader.
                    auxiliaryInfoEmployeeList.Add(auxiliaryInfoEmployeeCargo.FritekstId, auxiliaryInfoEmployeeCargo);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // The dictionary is handed to the list type together with a false flag, and the flag
            // is passed on unchanged.
            var retval = new GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo>(auxiliaryInfoEmployeeList, false);
            Log.TraceExit(retval);
            return retval;
        }

        /// <summary>
        /// Loads every employee row except those whose external_employee_id is -999999, keyed by
        /// AnsattNr.
        /// </summary>
        public AnsattCargoListe ListAnsatt(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var grunndataSqlDb = new GrunndataSqlDb();
            var ansattCargoListe = new AnsattCargoListe();
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Rows with external_employee_id -999999 are left out of the result.
            string sql = "SELECT * FROM ansatt WHERE external_employee_id <> -999999";

            try
            {
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                // One wrapper serves the whole loop and reads the current row after each Read.
                var ansattViewReader = new AnsattViewReader(reader);
                while (reader.Read())
                {
                    // Unlike the single-employee lookups, the password column is passed on as
                    // stored and never decrypted, and Email and Phone are not trimmed.
                    string strPassword = ansattViewReader.Password;
                    var ansatt = new AnsattCargo(ansattViewReader.ExternalEmployeeId,
                        ansattViewReader.AnsattNr, ansattViewReader.CompanyId, ansattViewReader.DepartmentId, ansattViewReader.AccessGroupId,
                        ansattViewReader.SalaryTableId, ansattViewReader.PField1Id, ansattViewReader.PField2Id, ansattViewReader.PField3Id,
                        ansattViewReader.PField4Id, ansattViewReader.PField5Id, ansattViewReader.FirstName, ansattViewReader.LastName,
                        ansattViewReader.CardNumber, ansattViewReader.SalaryId, ansattViewReader.Gender, ansattViewReader.WorkingPercentage,
                        ansattViewReader.VacationRemaining, ansattViewReader.MailboxNr,
                        ansattViewReader.PinCode, ansattViewReader.PositionStartDate, ansattViewReader.PositionEndDate,
                        ansattViewReader.BirthDate, ansattViewReader.NumberOfUsersAssigned,
                        ansattViewReader.PositionCategoryId, ansattViewReader.VacationAllowanceOriginal, ansattViewReader.Initials,
                        ansattViewReader.SocialSecurityNumber, ansattViewReader.VacationTaken, ansattViewReader.VacationAllowanceCurrent,
                        ansattViewReader.MailboxDato, ansattViewReader.UserName, ansattViewReader.CanFinishJob, ansattViewReader.CostCenterId, ansattViewReader.OplNr, ansattViewReader.Oppdeling,
                        ansattViewReader.MailboxSentBy, ansattViewReader.PositionLastChangedDate, ansattViewReader.PositionLastChangedBy, ansattViewReader.DefaultJobSelection,
                        ansattViewReader.VacationCountedInDays, ansattViewReader.SweWorkingDaysPerWeek, ansattViewReader.SweDaysBeforeDoctorNotice,
                        ansattViewReader.SweOvertimeAvailableHours, ansattViewReader.SweOvertimeHoursLimit,
                        ansattViewReader.AnsAnsattNr, ansattViewReader.MaxSickChild, ansattViewReader.SelfDeclaredSuspendedUntilDate, ansattViewReader.VacationAllowanceLastYear,
                        ansattViewReader.IsWorkingShift, ansattViewReader.CostCenterType, ansattViewReader.VarExtraDefaultType, strPassword, ansattViewReader.SetupId,
                        ansattViewReader.Email, ansattViewReader.Phone, ansattViewReader.ProjectSetupId, ansattViewReader.VacationTransferYear, ansattViewReader.CanEnterQtyDefects
                        , ansattViewReader.WintidOffice, ansattViewReader.MintidMobile, ansattViewReader.ManagerEmployeeId, ansattViewReader.EmployeeId,
                        ansattViewReader.PositionId, ansattViewReader.Description, ansattViewReader.VacationAllowanceWithoutPay, ansattViewReader.VacationWithoutPayBalance,
                        ansattViewReader.EmployeeStartDate, ansattViewReader.EmployeeEndDate, ansattViewReader.HourlyWage, ansattViewReader.PositionCorrelationId, ansattViewReader.ExternalPositionId);
                    // Each employee is added under its AnsattNr.
                    ansattCargoListe.Add(ansatt.AnsattNr, ansatt);
                }
            }
            catch (Exception e)
            {
                // Any failure during execution, reading or adding to the list is wrapped in a
                // single CouldNotFetchDataException, and the finally still closes the reader.
                throw new CouldNotFetchDataException("Feil oppsto under henting av alle ansatte", e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(ansattCargoListe);
            return ansattCargoListe;
        }

        #endregion

    }
}
