/*
 * Reads and writes rows of the utlaan table, where each row ties a position (ansatt_nr) to a user
 * id for a date range, and gathers related calendar data for sets of positions. Each public method
 * builds a parameterised SQL text, gets a DataHelper object for that call, and runs the statement
 * on its own when the transaction argument is null or within the given transaction otherwise.
 * HentOversikt fills caller-supplied AnsattOversiktCargo objects by running five private queries
 * one after another; each returns an open IDataReader that HentOversikt reads and disposes before
 * starting the next. GetPositionsSchemesOnDatesReader is shared by HentOversikt,
 * ListSchemesForPositions and ListPositionCalculationSchemaDates, and returns its SqlInPartHelper
 * along with the reader, so each caller disposes both once reading is done. The class keeps no
 * state apart from a static trace logger.
 */
namespace Calmeria.DataAccess.Utlaan
{
    using Calmeria.Cargo.Ansatt;
    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.Godkjenning;
    using Calmeria.Cargo.Sikkerhet;
    using Calmeria.Cargo.Utlaan;
    using Calmeria.DataAccess.Ansatt;
    using Calmeria.DataAccess.Felles;
    using Calmeria.DataAccess.Godkjenning;
    using Calmeria.DataAccess.Sikkerhet;
    using Calmeria.DataAccess.Shared;
    using SupportLibrary.Data;
    using SupportLibrary.Extensions;
    using SupportLibrary.Logging;
    using SupportLibrary.SupportLib;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Calmeria.Cargo;

    /// <summary>
    /// Klasse som håndterer underliggende databasekall for klassen: UtlaanDB.
    /// </summary>
    public class UtlaanSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Static and shared by all instances. It is used for entry, exit and throw tracing in the
        /// methods that trace explicitly; the methods marked [Log] do not call it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(UtlaanSqlDB));



        /// <summary>
        /// Oppretter en instans av UtlaanSqlDB.
        /// </summary>
        public UtlaanSqlDB()
        {
            // The constructor only traces. No connection or other resource is opened here, because
            // each method gets its own DataHelper object when it runs.
            Log.TraceEntry();
            Log.TraceExit();
        }



        /// <summary>
        /// Hent data om utlaan (og utlaaneres) beregningsskjema, fravær og utlaan for en ansatteliste i et gitt tidsrom.
        /// </summary>
        /// <param name="ansattListe">Dictionary med ansattnr som key og AnsattOversiktCargo som cargo. Returneres med data hvis det finnes noen. Et output-parameter</param>
        /// <param name="fraDato">Starttid for aktuelt tidsrom</param>
        /// <param name="tilDato">Sluttid for aktuelt tidsrom</param>
        /// <param name="transaction">Et evt database transaction objekt</param>
        /// <exception cref="NotSupportedException">Ved kall med ansattListe >1000</exception>
        [Log]
        public Dictionary<long, AnsattOversiktCargo> HentOversikt(Dictionary<long, AnsattOversiktCargo> ansattListe, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // The limit is strict: a dictionary with exactly 1000 entries passes, and 1001 throws
            // before any query runs. The keys are inlined as IN lists by the helper queries, so
            // this check bounds the size of those lists.
            if (ansattListe.Count > 1000)
            {
                throw new NotSupportedException("Maximum tillatt antall ansatte = 1000. Forsøkt å kalle med " + ansattListe.Count.ToString());
            }
            // Holds the dictionary keys, which are the position numbers passed to every query
            // below.
            var posIdList = new List<long>();
            // All readers and the helper are declared outside the try so the finally block can
            // dispose whichever of them were opened if a query or a row conversion throws part way
            // through.
            IDataReader dataReader = null;
            IDataReader fravReader = null;
            IDataReader sykfReader = null;
            IDataReader utlaanReader = null;
            IDataReader approvalReader = null;
            SqlInPartHelper sqlInPartHelper = null;

            // With an empty dictionary no query runs, and the same unchanged dictionary is
            // returned.
            if (ansattListe.Count > 0)
            {
                posIdList.AddRange(ansattListe.Select((pair) => pair.Key));


                try
                {
                    // Caches the cargo for the last row's position so consecutive rows for the
                    // same ansatt_nr skip the dictionary lookup. The scheme, absence and loan
                    // queries order their rows by position, so for them a lookup normally happens
                    // once per position.
                    AnsattOversiktCargo currentAnsatt = null;

                    (dataReader, sqlInPartHelper) = GetPositionsSchemesOnDatesReader(posIdList, fraDato, tilDato, transaction);
                    // The reader wrapper is created once and reads whatever row dataReader is on
                    // after each Read call.
                    var r = new UtlaanBeregningskjemaReader(dataReader);
                    while (dataReader.Read())
                    {
                        // The dictionary indexer throws KeyNotFoundException if a row carries a
                        // position that is not a key of ansattListe. Every query here filters on
                        // those same keys.
                        if (currentAnsatt == null || currentAnsatt.AnsattNr != r.AnsattNr)
                        {
                            currentAnsatt = ansattListe[r.AnsattNr];
                        }

                        // Adds one calendar entry per position and date returned by the scheme
                        // view, carrying the scheme number and description.
                        currentAnsatt.BeregningsskjemaKalender.Add(r.dato, r.skjemaNr, r.beskrivelse);
                    }
                    // The scheme reader and its helper are released before the next query, so only
                    // one reader from this method is open at a time. The matching calls in the
                    // finally block matter only when an exception left them open.
                    dataReader.Dispose();
                    sqlInPartHelper?.Dispose();

                    // Planned absences that overlap the period. See HjelperHentPlanlagtFravaer for
                    // how rows without an end date are handled.
                    fravReader = HjelperHentPlanlagtFravaer(posIdList, fraDato, tilDato, transaction);
                    currentAnsatt = null;
                    var fravaerReader = new UtlaanFravaerReader(fravReader);
                    while (fravReader.Read())
                    {
                        if (currentAnsatt == null || currentAnsatt.AnsattNr != fravaerReader.AnsattNr)
                        {
                            currentAnsatt = ansattListe[fravaerReader.AnsattNr];
                        }
                        // Each planned absence becomes a KalenderTekstCargo<string> spanning the
                        // absence dates, with the absence code name as its text.
                        currentAnsatt.FravaerListe.Add(new KalenderTekstCargo<string>(fravaerReader.FraDato, fravaerReader.TilDato, fravaerReader.beskrivelse));
                    }
                    fravReader.Dispose();

                    // Sick leave from ansatt_avvik goes into its own list. The same
                    // UtlaanFravaerReader type can be reused because that query returns the same
                    // aliases: ansatt_nr, fra_dato, til_dato and beskrivelse.
                    sykfReader = HjelperHentSykeFravaer(posIdList, fraDato, tilDato, transaction);
                    currentAnsatt = null;
                    fravaerReader = new UtlaanFravaerReader(sykfReader);
                    while (sykfReader.Read())
                    {
                        if (currentAnsatt == null || currentAnsatt.AnsattNr != fravaerReader.AnsattNr)
                        {
                            currentAnsatt = ansattListe[fravaerReader.AnsattNr];
                        }
                        currentAnsatt.SykeFravaerListe.Add(new KalenderTekstCargo<string>(fravaerReader.FraDato, fravaerReader.TilDato, fravaerReader.beskrivelse));
                    }
                    sykfReader.Dispose();

                    // Loans that overlap the period, including loans with no end date, ordered by
                    // position and then start date.
                    utlaanReader = HjelperHentUtlaan(posIdList, fraDato, tilDato, transaction);
                    currentAnsatt = null;
                    var oversiktReader = new UtlaanOversiktReader(utlaanReader);
                    while (utlaanReader.Read())
                    {
                        if (currentAnsatt == null || currentAnsatt.AnsattNr != oversiktReader.AnsattNr)
                        {
                            currentAnsatt = ansattListe[oversiktReader.AnsattNr];
                        }
                        // Each loan is wrapped twice. UtlaanCargo holds the loan fields, including
                        // the borrowing user's id and name, and KalenderTekstCargo places it on
                        // the calendar by its from and to dates.
                        UtlaanCargo uc = new UtlaanCargo(oversiktReader.UtlaanNr, oversiktReader.AnsattNr, oversiktReader.UtlaantTilBrukerID, oversiktReader.UtlaantTilBrukerNavn, oversiktReader.FraDato, oversiktReader.TilDato);
                        KalenderTekstCargo<UtlaanCargo> ut = new KalenderTekstCargo<UtlaanCargo>(oversiktReader.FraDato, oversiktReader.TilDato, uc);
                        currentAnsatt.UtlaanListe.Add(ut);

                    }
                    utlaanReader.Dispose();

                    // Approved or transferred days. This query has no ORDER BY, so rows for one
                    // position may be interleaved with others; the cache then does more dictionary
                    // lookups but gives the same result.
                    approvalReader = HelperGetApprovDates(posIdList, fraDato, tilDato, transaction);
                    currentAnsatt = null;
                    ManagerApprovalDaysCargoReader approvalDaysReader = new ManagerApprovalDaysCargoReader(approvalReader);
                    while (approvalReader.Read())
                    {
                        if (currentAnsatt == null || currentAnsatt.AnsattNr != approvalDaysReader.AnsattNr)
                        {
                            currentAnsatt = ansattListe[approvalDaysReader.AnsattNr];
                        }

                        // Copies the approval and transfer flags for one position and date, taken
                        // from the ansatt_dato row and any matching daglig_resultat row.
                        ManagerApprovalDaysCargo approvalCargo = new ManagerApprovalDaysCargo(approvalDaysReader.AnsattNr, approvalDaysReader.Date,
                            approvalDaysReader.AnsattDatoApproved, approvalDaysReader.TransferredToSalary, approvalDaysReader.TransferredAbsences,
                            approvalDaysReader.TransferredToProduction, approvalDaysReader.DagligResultatApproved, approvalDaysReader.DagligResultatTransferred);
                        currentAnsatt.ApprovedList.Add(approvalCargo);
                    }
                    approvalReader.Dispose();
                }
                finally
                {
                    // Also runs on success, when these readers are already disposed. After an
                    // exception it releases whichever query was still open.
                    dataReader?.Dispose();
                    fravReader?.Dispose();
                    sykfReader?.Dispose();
                    utlaanReader?.Dispose();
                    approvalReader?.Dispose();
                    sqlInPartHelper?.Dispose();
                }
            }
            // Returns the caller's own dictionary instance with its cargo lists appended to.
            // Entries for positions that had no rows are left as they were.
            return ansattListe;
        }


        /// <summary>
        /// Lagrer detaljene om et utlaan (UtlaanNr må være satt og >0).
        /// </summary>
        /// <param name="utlaanCargo">Cargoen med dataene som skal endres</param>
        /// <param name="transaction">Evt database transaction objekt</param>
        /// <exception cref="ArgumentException">Av UtlaanNr <= 0</exception>
        public void Lagre(UtlaanCargo utlaanCargo, ITransactionHelper transaction)
        {
            // Tracing comes before validation, so a rejected call still appears in the trace with
            // its arguments.
            Log.TraceEntry(utlaanCargo, transaction);

            // Denne metoden endrer ett utlaan, det skal ikke opprettes en ny utlaanCargo
            if (utlaanCargo.UtlaanNr < 1)
            {
                // Zero and negative numbers are rejected. Ny accepts only 0, so a cargo's UtlaanNr
                // decides which of the two methods can take it.
                var ex = new ArgumentException("UtlaanNr må være >0 for at det skal være en endring av en eksisterende, gyldig Utlaancargo.");
                Log.TraceThrow(ex);
                throw ex;
            }

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            // Dates go through DateTime2dbDateTimeFormat here, a different conversion from the
            // EmptyDateTime2Null1900 that Ny applies to the same fields.
            var para = new IDataParameter[]
                {
                    DataHelper.GetParameter("AnsattNr", utlaanCargo.AnsattNr),
                    DataHelper.GetParameter("BrukerIDUtlaantTil", utlaanCargo.BrukerIDUtlaantTil),
                    DataHelper.GetParameter("FraDato", DataHelper.DateTime2dbDateTimeFormat(utlaanCargo.FraDato)),
                    DataHelper.GetParameter("TilDato", DataHelper.DateTime2dbDateTimeFormat(utlaanCargo.TilDato)),
                    DataHelper.GetParameter("UtlaanNr", utlaanCargo.UtlaanNr),
                };

            // Overwrites all four loan columns of the row with this utlaan_nr. A number that
            // matches no row updates nothing, and the affected-row count is not passed back to the
            // caller.
            var query = "update utlaan set ansatt_nr = " + DataHelper.GetParameterName("AnsattNr") + ", utlaant_til_bruker_id = " +
                DataHelper.GetParameterName("BrukerIDUtlaantTil") + ", utlaan_fra_dato = " + DataHelper.GetParameterName("FraDato") + ", utlaan_til_dato = " +
                DataHelper.GetParameterName("TilDato") + " where utlaan_nr = " + DataHelper.GetParameterName("UtlaanNr");
            // The same null test and two-way call appear in every method of this class: null runs
            // the statement on its own, and otherwise it runs within the given transaction.
            if (transaction == null)
            {
                dhObj.ExecuteNonQuery(CommandType.Text, query, para);
            }
            else
            {
                dhObj.ExecuteNonQuery(transaction, CommandType.Text, query, para);
            }

            Log.TraceExit();
        }



        /// <summary>
        /// Lager nytt utlaan
        /// </summary>
        /// <param name="utlaanCargo">Informasjon om det som skal lages = UtlaanNr MÅ være 0</param>
        /// <param name="transaction">Evt databasetransaction objektet</param>
        /// <returns>UtlaanNr</returns>
        /// <exception cref="ArgumentException">Ved ugyldige input-verdier</exception>
        public int Ny(UtlaanCargo utlaanCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(utlaanCargo, transaction);

            // Denne metoden legger inn maksnr+ 1,  det skal ikke sendes med nr for cargo som skal legges inn
            if (utlaanCargo.UtlaanNr != 0)
            {
                // Any non-zero number is rejected, including negative ones, because the new number
                // comes from the database rather than from the cargo.
                var ex = new ArgumentException("UtlaanNr Må være 0 for å kunne lagre et nytt utlaan. Skal et utlaan endres må Lagre() kalles i stedet.");
                Log.TraceThrow(ex);
                throw ex;
            }

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            // The output parameter must stay the fifth element, because the new id is read back
            // through para[4] after execution.
            var para = new IDataParameter[]
                {
                    DataHelper.GetParameter("AnsattNr", utlaanCargo.AnsattNr),
                    DataHelper.GetParameter("BrukerIDUtlaantTil", utlaanCargo.BrukerIDUtlaantTil),
                    DataHelper.GetParameter("FraDato", DataHelper.EmptyDateTime2Null1900(utlaanCargo.FraDato)),
                    DataHelper.GetParameter("TilDato", DataHelper.EmptyDateTime2Null1900(utlaanCargo.TilDato)),
                    DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)
                };

            // The insert and the SELECT of SCOPE_IDENTITY() run as one batch, so the output
            // parameter gets the identity value created by this insert in this scope.
            var query = "insert into utlaan (ansatt_nr, utlaant_til_bruker_id, utlaan_fra_dato, utlaan_til_dato) values (" +
                DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("BrukerIDUtlaantTil") + "," +
                DataHelper.GetParameterName("FraDato") + "," + DataHelper.GetParameterName("TilDato") + ") SELECT " +
                DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            if (transaction == null)
            {
                dhObj.ExecuteNonQuery(CommandType.Text, query, para);
            }
            else
            {
                dhObj.ExecuteNonQuery(transaction, CommandType.Text, query, para);
            }

            // The output parameter was declared as a 4-byte Int, so its value is unboxed straight
            // to int and returned as the new UtlaanNr.
            var result = (int)para[4].Value;
            Log.TraceExit(result);

            return result;
        }



        /// <summary>
        /// Sletter ett identifisert utlaan
        /// </summary>
        /// <param name="utlaanNr">Id'en til utlaanet som skal slettes</param>
        /// <param name="transaction">Database transaction objektet</param>
        /// <returns>Antall rader slettet; Må være = 1, ellers har det oppstått mystikk</returns>
        /// <exception cref="ArgumentException">Hvis utlaanNr i parameteren er = 0</exception>
        public int Slett(int utlaanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(utlaanNr, transaction);

            // Zero and negative numbers throw before any database object is created.
            if (utlaanNr <= 0)
            {
                var eException = new ArgumentException("utlaanNr mindre enn 1 er ugyldig.");
                Log.TraceThrow(eException);
                throw eException;
            }

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The DELETE runs through ExecuteReader so that the reader's RecordsAffected gives the
            // number of deleted rows. It is 0 when no row has this number.
            var query = "DELETE FROM utlaan WHERE utlaan_nr = " + DataHelper.GetParameterName("utlaanNr");
            try
            {
                var para = new IDataParameter[] { DataHelper.GetParameter("utlaanNr", utlaanNr), };

                reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, query, para) : dhObj.ExecuteReader(transaction, CommandType.Text, query, para);
                Log.TraceExit(reader?.RecordsAffected);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // RecordsAffected is read after finally has closed the reader; ADO.NET readers allow
            // this property after Close. If ExecuteReader threw, the exception propagates and this
            // line is not reached.
            return reader?.RecordsAffected ?? 0;
        }



        /// <summary>
        /// Returnerer en identifisert utlaanscargo - null hvis inget funnet
        /// </summary>
        /// <param name="utlaanNr">ID til utlaanet som ønskes returnerert</param>
        /// <param name="transaction">Dtabase transaction objektet</param>
        /// <returns>Identifisert utlaan eller null</returns>
        /// <exception cref="ArgumentException">Hvis utlaanNr i parameteren er <= 0</exception>
        public UtlaanCargo Hent(int utlaanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(utlaanNr, transaction);

            if (utlaanNr <= 0)
            {
                var e = new ArgumentException("utlaanNr mindre enn 1 er ugyldig.");
                Log.TraceThrow(e);
                throw e;
            }

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            UtlaanCargo result = null;

            // The inner join with bruker drops any loan whose user id has no bruker row, so such a
            // loan gives null just like a number that does not exist. The aliases fra_dato and
            // til_dato match those used in HjelperHentUtlaan and ListUtlaan, which share
            // UtlaanOversiktReader.
            var query = "SELECT utlaan_nr, u.ansatt_nr, utlaant_til_bruker_id, utlaan_fra_dato fra_dato, utlaan_til_dato til_dato, bruker_navn " +
                "FROM utlaan u JOIN bruker b on u.utlaant_til_bruker_id = b.bruker_id WHERE utlaan_nr = " + DataHelper.GetParameterName("utlaanNr");
            try
            {
                var para = new IDataParameter[] { DataHelper.GetParameter("utlaanNr", utlaanNr), };

                reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, query, para) : dhObj.ExecuteReader(transaction, CommandType.Text, query, para);

                // Only the first row is read. With no row, result stays null and null is returned.
                if (reader.Read())
                {
                    var re = new UtlaanOversiktReader(reader);
                    result = new UtlaanCargo(re.UtlaanNr, re.AnsattNr, re.UtlaantTilBrukerID, re.UtlaantTilBrukerNavn, re.FraDato, re.TilDato);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(result);
            return result;
        }



        /// <summary>
        /// Hent alle ansatte som data for innlånte eller delvis delegerte ansatte er registrert på pr spurt og som aktuell bruker på gitt tidspunkt har tilgang til
        /// </summary>
        /// <param name="brukerId">Innloggede bruker</param>
        /// <param name="fraDato">Fra dataen spurt etter</param>
        /// <param name="tilDato">Til dataen spurt etter</param>
        /// <param name="transaction">Evt database transaction objektet</param>
        /// <param name="departmentId">Er satt skal data kun returneres for innlånte ansatte (som pr nå som har tilgang) som også tilhører denne avdelingen</param>
        /// <returns>Liste med aktuelle ansatte</returns>
        public UtlaanAnsattTildelteListe ListInnlaanteAnsatte(string brukerId, DateTime fraDato, DateTime tilDato, int? departmentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, fraDato, tilDato, transaction);

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var result = new UtlaanAnsattTildelteListe();

            // The {0} placeholder at the start of the WHERE clause receives either a department
            // condition ending in AND or nothing. The date test keeps loans that overlap the
            // requested period. For 15 to 31 January, a loan from 10 to 20 January passes (10 <=
            // 31 and 20 >= 15), a loan starting 1 February fails, and a loan with no end date
            // passes if it starts by 31 January.
            var query = @"
            SELECT DISTINCT
                a.external_position_id, a.position_correlation_id,
                a.employee_id, a.ansatt_lonnsnummer, a.lonnsarttabell_nr, a.external_employee_id, a.ansatt_nr,avdeling_nr,ansatt_fornavn,ansatt_etternavn,ansatt_kort,epostadresse,
                prosjektoppsett_id, ansatt_fra_dato, ansatt_til_dato, ansatt_fodsels_dato, firma_nr, ansatt_fast_jobb, a.description,
                a.ansatt_person_nr, a.ansatt_oppsettID, a.phone, a.employee_start_date, a.employee_end_date, a.hourly_wage,
                a.pfelt1_nr, a.pfelt2_nr, a.pfelt3_nr, a.pfelt4_nr, a.pfelt5_nr, 0 as deleted, 0 as read_only, a.ansatt_deltidsprosent AS WorkingPercentage,
                a.primary_position
            FROM utlaan u JOIN ansatt a ON u.ansatt_nr = a.ansatt_nr
            WHERE {0} utlaant_til_bruker_id = " + DataHelper.GetParameterName("brukerId") +
            " AND utlaan_fra_dato <= " + DataHelper.GetParameterName("tilDato") +
            " AND ((utlaan_til_dato >= " + DataHelper.GetParameterName("fraDato") + ") OR (utlaan_til_dato IS NULL))";
            try
            {
                var para = new IDataParameter[]
                {
                    DataHelper.GetParameter("brukerId", brukerId),
                    DataHelper.GetParameter("tilDato", tilDato),
                    DataHelper.GetParameter("fraDato", fraDato),
                };
                // For departmentId 12 the fragment is "a.avdeling_nr=12 AND", which string.Format
                // places before the user condition. With no value the WHERE clause starts directly
                // with the user condition.
                var partOfTheWhereClauseForSelectingOnDepartmentId = departmentId.HasValue ? $"a.avdeling_nr={departmentId.Value} AND" : "";
                var formattedQuery = string.Format(query, partOfTheWhereClauseForSelectingOnDepartmentId);

                reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, formattedQuery, para) : dhObj.ExecuteReader(transaction, CommandType.Text, formattedQuery, para);

                // Result keys start at 1 and count rows in reader order. They are sequence
                // numbers, not position ids.
                int i = 1;
                var ansatt = new EmployeeAssignmentCargoReader(reader);
                while (reader.Read())
                {
                    // The deleted and read_only columns are the constant 0 in the query, and the
                    // final argument is true for every cargo built here.
                    var assignment = new EmployeeAssignmentCargo(ansatt.ExternalPositionId, ansatt.CorrelationId, ansatt.EmployeeId, ansatt.WageGroupId,
                              ansatt.SalaryId, ansatt.ExternalEmployeeId, ansatt.PositionId, ansatt.LastName, ansatt.FirstName, ansatt.DepartmentNr,
                              ansatt.PositionsCardNr, ansatt.Email, ansatt.ProjectSetupId, ansatt.PositionStartDate, ansatt.PositionsEndDate, ansatt.EmployeesBirthday,
                              ansatt.CompanyNr, ansatt.DefaultJob, ansatt.Description, ansatt.SocialSecurityNumber, ansatt.PositionsApplicationSetupId, 
                              ansatt.EmployeeStartDate, ansatt.EmployeeEndDate, ansatt.Phone, ansatt.HourlyWage, ansatt.Pfield1Nr, ansatt.Pfield2Nr, ansatt.Pfield3Nr,
                              ansatt.Pfield4Nr, ansatt.PField5Nr, ansatt.IsDeleted, ansatt.ReadOnly, ansatt.WorkingPercentage, ansatt.IsPrimaryPosition, true);

                    result.Add(i, assignment);
                    ++i;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(result);

            return result;
        }



        /// <summary>
        /// Hent ut IDene for alle ansatte som data for innlånte eller delvis delegerte ansatte er registrert på pr spurt og som aktuell bruker på gitt tidspunkt har tilgang til
        /// </summary>
        /// <param name="brukerId">Innloggede bruker</param>
        /// <param name="fraDato">Fra dataen spurt etter</param>
        /// <param name="tilDato">Til dataen spurt etter</param>
        /// <param name="transaction">Evt database transaction objektet</param>
        /// <param name="departmentId">Er satt skal data kun returneres for innlånte ansatte (som pr nå som har tilgang) som også tilhører denne avdelingen</param>
        /// <returns>Liste med aktuelle ansatte</returns>
        public List<long> ListIdsOfLoanedInPositions(string brukerId, DateTime fraDato, DateTime tilDato, int? departmentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, fraDato, tilDato, transaction);

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var result = new List<long>();

            // Uses the same user, department and date filter as ListInnlaanteAnsatte but selects
            // only distinct position numbers, so a position with several matching loans appears
            // once.
            var query = @"
            SELECT DISTINCT
                a.ansatt_nr AS Id
            FROM utlaan u JOIN ansatt a ON u.ansatt_nr = a.ansatt_nr
            WHERE {0} utlaant_til_bruker_id = " + DataHelper.GetParameterName("brukerId") +
            " AND utlaan_fra_dato <= " + DataHelper.GetParameterName("tilDato") +
            " AND ((utlaan_til_dato >= " + DataHelper.GetParameterName("fraDato") + ") OR (utlaan_til_dato IS NULL))";
            try
            {
                var para = new IDataParameter[]
                {
                    DataHelper.GetParameter("brukerId", brukerId),
                    DataHelper.GetParameter("tilDato", tilDato),
                    DataHelper.GetParameter("fraDato", fraDato),
                };
                var partOfTheWhereClauseForSelectingOnDepartmentId = departmentId.HasValue ? $"a.avdeling_nr={departmentId.Value} AND" : "";
                var formattedQuery = string.Format(query, partOfTheWhereClauseForSelectingOnDepartmentId);

                reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, formattedQuery, para) : dhObj.ExecuteReader(transaction, CommandType.Text, formattedQuery, para);

                // LongIdReader reads the Id alias from the current row of reader after each Read.
                var idReader = new LongIdReader(reader);
                while (reader.Read())
                {
                    result.Add(idReader.Id);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(result);

            return result;
        }



        /// <summary>
        /// Henter inlånte posisjoner for en gitt bruker. UtloanToDato settes til MaxValue om ingen utlånstidspunkt finnes
        /// </summary>
        /// <param name="username">Brukeren det henvises til</param>
        /// <param name="transaction">Eventuelt transaktionshåndteringsobjekt</param>
        /// <returns>Inline posisjoner for brukeren.</returns>
        public Dictionary<long, List<DateTimeInterval>> ListPositionLoanedInDateMapForUser(string username, ITransactionHelper transaction)
        {
            Log.TraceEntry(username, transaction);

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // There is no date filter: every loan row for the user is returned, past, current and
            // future.
            var query = @"
            SELECT ansatt_nr, utlaan_fra_dato, utlaan_til_dato FROM utlaan WHERE utlaant_til_bruker_id = " + DataHelper.GetParameterName("username");
            try
            {
                var para = new IDataParameter[] { DataHelper.GetParameter("username", username) };
                var result = new Dictionary<long, List<DateTimeInterval>>();

                reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, query, para) : dhObj.ExecuteReader(transaction, CommandType.Text, query, para);
                while (reader.Read())
                {
                    // Columns are read by ordinal, so indexes 0 to 2 must follow the SELECT order
                    // ansatt_nr, utlaan_fra_dato, utlaan_til_dato.
                    long positionId = DataHelper.Null2LongMin(reader[0]);
                    DateTime fromDate = DataHelper.Null2EmptyDateTime(reader[1]);
                    DateTime toDate = DataHelper.Null2EmptyDateTime(reader[2]);

                    // An end date that equals PublicConstants.DATETIME_MINVALUE_FOR_WINTID() after
                    // conversion is replaced by DateTime.MaxValue. The interval then has no upper
                    // bound for callers that test overlap against it.
                    if (toDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        toDate = DateTime.MaxValue;
                    }

                    // Several loans of the same position collect in one list with one interval
                    // each, in reader order, since the query has no ORDER BY.
                    if (!result.ContainsKey(positionId))
                    {
                        result.Add(positionId, new List<DateTimeInterval>());
                    }

                    result[positionId].Add(new DateTimeInterval(fromDate, toDate, false));
                }
                Log.TraceExit(result);
                // The return inside try still runs the finally block, so the reader is closed
                // before the caller gets the dictionary.
                return result;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }



        /// <summary>
        /// Henter inlånte posisjoner for en gitt bruker.
        /// </summary>
        /// <param name="username">Brukeren det henvises til</param>
        /// <param name="transaction">Eventuelt transaktionshåndteringsobjekt</param>
        /// <returns>Inline posisjoner for brukeren.</returns>
        public List<EmployeeAssignmentLoanedInCargo> ListLoanedInEmployeeAssignmentShortCargosForMgr(string username, ITransactionHelper transaction)
        {
            Log.TraceEntry(username, transaction);

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // There is no date filter. DISTINCT removes rows only when all five columns match, so
            // two loans of one position with different dates give two cargos.
            var query = @"
            SELECT DISTINCT
                a.ansatt_nr, a.employee_id, a.avdeling_nr, u.utlaan_fra_dato, u.utlaan_til_dato
            FROM utlaan u JOIN ansatt a ON u.ansatt_nr = a.ansatt_nr
            WHERE utlaant_til_bruker_id = " + DataHelper.GetParameterName("username");
            try
            {
                var para = new IDataParameter[] { DataHelper.GetParameter("username", username), };
                var result = new List<EmployeeAssignmentLoanedInCargo>();

                reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, query, para) : dhObj.ExecuteReader(transaction, CommandType.Text, query, para);
                while (reader.Read())
                {
                    // Ordinal indexes 0 to 4 must follow the SELECT column order. Any change to
                    // the column list has to be mirrored here.
                    var assignment = new EmployeeAssignmentLoanedInCargo
                    {
                        PositionId = DataHelper.Null2LongMin(reader[0]),
                        EmployeeId = DataHelper.Null2IntMin(reader[1]),
                        DepartmentId = DataHelper.Null2IntMin(reader[2]),
                        StartDate = DataHelper.Null2EmptyDateTime(reader[3]),
                        EndDate = DataHelper.Null2EmptyDateTime(reader[4])
                    };

                    result.Add(assignment);
                }
                Log.TraceExit(result);
                return result;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }



        /// <summary>
        /// Metoden henter de tilhørende ansatt objekter som dataen i "ansatte cargoen" refererer til.
        /// </summary>
        /// <param name="ansatte">En EmployeeAssignmentCargoDictionaryList som inneholder datagrunnlaget søkningen bygges på, hver ansatt cargo identifiserer hvilken data som skal hentes tilhørende denne.</param>
        /// <param name="fraDato">Fra dato</param>
        /// <param name="tilDato">Til dato</param>
        /// <param name="transaction">Eventuelt transaktionsobjekt</param>
        /// <returns>Et utlaanteAnsatteTildelte objekt med det data databasen returnerer</returns>
        public UtlaanAnsattTildelteListe ListUtlaanteAnsatte(EmployeeAssignmentCargoDictionaryList ansatte, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansatte, fraDato, tilDato, transaction);

            var result = new UtlaanAnsattTildelteListe();
            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The {0} placeholder gets an id condition from SqlInPartHelper. It sits inside
            // parentheses so that any OR it contains stays apart from the date conditions joined
            // by AND.
            var query = @"
            SELECT DISTINCT
                ansatt.external_position_id, ansatt.position_correlation_id,
                employee_id, ansatt.ansatt_lonnsnummer, ansatt.lonnsarttabell_nr, ansatt.external_employee_id, ansatt.ansatt_nr, avdeling_nr, ansatt_fornavn, ansatt_etternavn,ansatt_kort,
                epostadresse, prosjektoppsett_id, ansatt_fra_dato, ansatt_til_dato, ansatt_fodsels_dato, firma_nr, ansatt_fast_jobb,
                ansatt.description, ansatt.ansatt_person_nr, ansatt.ansatt_oppsettID, ansatt.phone, ansatt.employee_start_date, ansatt.employee_end_date,
                ansatt.hourly_wage, ansatt.pfelt1_nr, ansatt.pfelt2_nr, ansatt.pfelt3_nr, ansatt.pfelt4_nr, ansatt.pfelt5_nr, 0 as deleted, 0 as read_only,
                ansatt.ansatt_deltidsprosent AS WorkingPercentage, ansatt.primary_position
            FROM utlaan
            JOIN ansatt ON utlaan.ansatt_nr = ansatt.ansatt_nr
            WHERE ({0}) and utlaan_fra_dato <= " + DataHelper.GetParameterName("tilDato") +
            " and ((utlaan_til_dato >= " + DataHelper.GetParameterName("fraDato") + ") OR (utlaan_til_dato IS NULL))";
            // The helper is built with batchSize 200 and inlineParameterThreshold 1000. The using
            // block disposes it only after the inner finally has closed the reader.
            using (var sqlPartsHelper = new SqlInPartHelper(transaction, batchSize: 200, inlineParameterThreshold: 1000, callingMethodName: nameof(ListUtlaanteAnsatte)))
            {

                try
                {
                    // Position ids come from the cargo values, not the dictionary keys. posIds is
                    // a lazy query over ansatte.Values, enumerated once by Any and again by
                    // GetInPart.
                    var posIds = ansatte.Values.Select(x => x.PositionId);
                    // With no positions the condition is 1=1. The query then returns every
                    // position with a loan overlapping the period, not an empty list.
                    var formattedWhereClause = posIds.Any() ? sqlPartsHelper.GetInPart(posIds, "ansatt.ansatt_nr") : "1=1";
                    var formattedQuery = string.Format(query, formattedWhereClause);
                    var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("tilDato", tilDato),
                        DataHelper.GetParameter("fraDato", fraDato),
                    };
                    reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, formattedQuery, parameters) : dhObj.ExecuteReader(transaction, CommandType.Text, formattedQuery, parameters);

                    // Result keys are 1-based sequence numbers in reader order, as in
                    // ListInnlaanteAnsatte.
                    int i = 1;
                    var ansatt = new EmployeeAssignmentCargoReader(reader);
                    while (reader.Read())
                    {
                        var employeeCargo = new EmployeeAssignmentCargo(ansatt.ExternalPositionId, ansatt.CorrelationId, ansatt.EmployeeId, ansatt.WageGroupId,
                                      ansatt.SalaryId, ansatt.ExternalEmployeeId, ansatt.PositionId, ansatt.LastName, ansatt.FirstName, ansatt.DepartmentNr,
                                      ansatt.PositionsCardNr, ansatt.Email, ansatt.ProjectSetupId, ansatt.PositionStartDate, ansatt.PositionsEndDate,
                                      ansatt.EmployeesBirthday, ansatt.CompanyNr, ansatt.DefaultJob, ansatt.Description, ansatt.SocialSecurityNumber,
                                      ansatt.PositionsApplicationSetupId, ansatt.EmployeeStartDate, ansatt.EmployeeEndDate, ansatt.Phone, ansatt.HourlyWage,
                                      ansatt.Pfield1Nr, ansatt.Pfield2Nr, ansatt.Pfield3Nr, ansatt.Pfield4Nr, ansatt.PField5Nr, ansatt.IsDeleted,
                                      ansatt.ReadOnly, ansatt.WorkingPercentage, ansatt.IsPrimaryPosition, true);

                        result.Add(i, employeeCargo);
                        ++i;
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            Log.TraceExit(result);
            return result;
        }



        /// <summary>
        /// Hent ut IDene med alle ansatte som gitt bruker pt har delegert til andre brukere på utgående basis.
        /// </summary>
        /// <param name="idsOfAssignedPositions">En liste med ansattnr som kan begrense ytelsen</param>
        /// <param name="fraDato">Fra dato</param>
        /// <param name="tilDato">Til dato</param>
        /// <param name="transaction">Evt database transaksjons objektet</param>
        /// <returns>En liste med id'ene til posisjonen som er delegert til andre brukere på perioden</returns>
        public List<long> ListIdsOfLoanedOutPositions(List<long> idsOfAssignedPositions, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(idsOfAssignedPositions, fraDato, tilDato, transaction);

            var result = new List<long>();
            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var idListClause = "";
            // For a null list the lifted comparison null > 0 is false. Null and empty lists
            // therefore both leave out the id filter.
            if (idsOfAssignedPositions?.Count > 0)
                idListClause = " AND (" + SQLHelper.ExpandInClause("ansatt.ansatt_nr IN ({0})", idsOfAssignedPositions) + ")";

            // WHERE 1=1 lets the optional fragment begin with AND. There is no user condition, so
            // ids come from all loans that overlap the period, whoever they are lent to; without
            // an id list that means every such position.
            var query = string.Format(@"
            SELECT DISTINCT
               ansatt.ansatt_nr AS Id
            FROM utlaan
            INNER JOIN ansatt ON utlaan.ansatt_nr = ansatt.ansatt_nr
            WHERE 1=1 {0} AND utlaan_fra_dato <= " + DataHelper.GetParameterName("tilDato") +
            " AND (utlaan_til_dato >= " + DataHelper.GetParameterName("fraDato") + " OR utlaan_til_dato IS NULL)", idListClause);
            try
            {
                var parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("tilDato", tilDato),
                    DataHelper.GetParameter("fraDato", fraDato),
                };
                reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, query, parameters) : dhObj.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // Distinct ids are read through the Id alias, one per row, in reader order.
                var dr = new LongIdReader(reader);
                while (reader.Read())
                {
                    result.Add(dr.Id);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(result);
            return result;
        }



        /// <summary>
        /// Hent utlaancargo'n tilhørende det aktuelle ansattnr
        /// </summary>
        /// <param name="ansattNr">Det ansattnr som skal utgjøre søkekriterie</param>
        /// <param name="fraDato">Fra dato - brukes ikke i søket</param>
        /// <param name="tilDato">Til dato - brukes ikke i søket</param>
        /// <param name="transaction">Evt database transaction objekt</param>
        /// <returns>Utlaanscargo'ene med id'ene</returns>
        public KalenderTekstCargoListe<UtlaanCargo> ListUtlaan(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, fraDato, tilDato, transaction);

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var result = new KalenderTekstCargoListe<UtlaanCargo>();

            // fraDato and tilDato are not used in the query, so all loans of the position are
            // returned whatever their dates. The inner join with bruker leaves out loans whose
            // user id has no bruker row.
            var query = "select utlaan_nr,ansatt_nr, utlaan_fra_dato fra_dato, utlaan_til_dato til_dato, utlaant_til_bruker_id, bruker_navn" +
                          " from utlaan u join bruker b on u.utlaant_til_bruker_id = b.bruker_id where ansatt_nr = " + DataHelper.GetParameterName("ansattNr");
            try
            {
                var para = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr),
                };

                reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, query, para) : dhObj.ExecuteReader(transaction, CommandType.Text, query, para);

                while (reader.Read())
                {
                    // A new wrapper is created for every row, each reading the current row of the
                    // same underlying reader.
                    var re = new UtlaanOversiktReader(reader);
                    var u = new UtlaanCargo(re.UtlaanNr, re.AnsattNr, re.UtlaantTilBrukerID, re.UtlaantTilBrukerNavn, re.FraDato, re.TilDato);

                    // The calendar entry uses the loan's own from and to dates and carries the
                    // UtlaanCargo as its payload, the same shape HentOversikt adds to UtlaanListe.
                    var uc = new KalenderTekstCargo<UtlaanCargo>(re.FraDato, re.TilDato, u);

                    result.Add(uc);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(result);

            return result;
        }



        #region Funksjoner som kalles fra hent oversikt

        /// <summary>
        /// Henter alle utlan for ansatt innenfor gitt tidsrom
        /// </summary>
        /// <param name="ansatteIdListe">Ansatte som skal være med på søket</param>
        /// <param name="fraDato">Starttid for søket</param>
        /// <param name="tilDato">Slutttid for søket</param>
        /// <param name="transaction">Evt database transaction objekt</param>
        /// <returns>Aktuelt data eller null</returns>
        [Log]
        [GuidelineBreach(GuidelineBreachEnum.DataReaderClosedByParent, "Parent IS properly disposing of the datareader returned from here.")]
        private IDataReader HjelperHentUtlaan(List<long> ansatteIdListe, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // The returned reader is left open, and HentOversikt reads and disposes it. The id
            // list is inlined by SQLHelper.ExpandInClause, while the two dates are passed as
            // parameters.
            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            var ansatteIdIn = SQLHelper.ExpandInClause("ansatt_nr in ({0})", ansatteIdListe);
            // Ordering by ansatt_nr and then utlaan_fra_dato keeps each position's loans together
            // for the caller's cache and lists them by start date. The date test is the same
            // overlap rule as elsewhere, so loans with a null utlaan_til_dato are included once
            // they start.
            var query = string.Format("select utlaan_nr,ansatt_nr, utlaan_fra_dato fra_dato," +
                " utlaan_til_dato til_dato" +
                ", utlaant_til_bruker_id, bruker_navn" +
                " from utlaan u join bruker b on u.utlaant_til_bruker_id = b.bruker_id where ({0}) AND utlaan_fra_dato <= " +
                DataHelper.GetParameterName("tilDato1") + " AND ((utlaan_til_dato >= " + DataHelper.GetParameterName("fraDato1") + ") OR (utlaan_til_dato IS NULL)) order by ansatt_nr, utlaan_fra_dato", ansatteIdIn);
            var parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("tilDato1", tilDato),
                DataHelper.GetParameter("fraDato1", fraDato),
            };
            return transaction == null ?
                dhObj.ExecuteReader(CommandType.Text, query, parameters) :
                dhObj.ExecuteReader(transaction, CommandType.Text, query, parameters);
        }


        /// <summary>
        /// Henter SYKEfravær for ansatt innenfor gitt tidsrom
        /// </summary>
        /// <param name="ansatteIdListe">Ansatte som skal være med på søket</param>
        /// <param name="fraDato">Starttid for søket</param>
        /// <param name="tilDato">Slutttid for søket</param>
        /// <param name="transaction">Evt database transaction objekt</param>
        /// <returns>Aktuelt data eller null</returns>
        [Log]
        [GuidelineBreach(GuidelineBreachEnum.DataReaderClosedByParent, "Parent IS properly disposing of the datareader returned from here.")]
        private IDataReader HjelperHentSykeFravaer(List<long> ansatteIdListe, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // The returned reader is left open for HentOversikt, which reads it into
            // SykeFravaerListe and disposes it.
            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            var ansatteIdIn = SQLHelper.ExpandInClause("ansatt_nr in ({0})", ansatteIdListe);
            // Absence entries are joined to fravaerskode to get the code name as beskrivelse. An
            // entry with a null avvik_tildato is treated as ongoing and matches any period ending
            // on or after its start.
            var query = string.Format("SELECT ansatt_nr, avvik_fradato fra_dato, avvik_tildato til_dato, " +
                "fravaerskode_navn beskrivelse FROM ansatt_avvik aa join fravaerskode fk on aa.avviks_nr = fk.fravaerskode_nr" +
                " WHERE ({0}) AND ((avvik_tildato >= " + DataHelper.GetParameterName("fraDato1") +
                ") OR (avvik_tildato is null)) AND avvik_fradato <= " + DataHelper.GetParameterName("tilDato1")
                + " order by ansatt_nr, fra_dato", ansatteIdIn);
            var parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("fraDato1", fraDato),
                DataHelper.GetParameter("tilDato1", tilDato),
            };
            return transaction == null ?
                dhObj.ExecuteReader(CommandType.Text, query, parameters) :
                dhObj.ExecuteReader(transaction, CommandType.Text, query, parameters);
        }


        /// <summary>
        /// Henter planlagt fravær for ansatt innenfor gitt tidsrom
        /// </summary>
        /// <param name="ansatteIdListe">Ansatte som skal være med på søket</param>
        /// <param name="fraDato">Starttid for søket</param>
        /// <param name="tilDato">Slutttid for søket</param>
        /// <param name="transaction">Evt database transaction objekt</param>
        /// <returns>Aktuelt data eller null</returns>
        [Log]
        [GuidelineBreach(GuidelineBreachEnum.DataReaderClosedByParent, "Parent IS properly disposing of the datareader returned from here.")]
        private IDataReader HjelperHentPlanlagtFravaer(List<long> ansatteIdListe, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // The returned reader is left open for HentOversikt, which reads it into FravaerListe
            // and disposes it.
            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            var ansatteIdIn = SQLHelper.ExpandInClause("ansatt_nr in ({0})", ansatteIdListe);
            // This query has no IS NULL branch, so a planned absence with a null end date fails
            // the comparison and is not returned. DISTINCT collapses identical rows, such as two
            // absences of one position with equal dates and the same code name.
            var query = string.Format("SELECT DISTINCT ansatt_nr, planlagt_fravaer_fra_dato fra_dato, planlagt_fravaer_til_dato til_dato," +
                "fravaerskode_navn beskrivelse" +
                " FROM planlagt_fravaer pf JOIN fravaerskode fk ON pf.fravaerskode_nr = fk.fravaerskode_nr" +
                " WHERE ({0}) AND planlagt_fravaer_fra_dato <= " + DataHelper.GetParameterName("tilDato") +
                " AND planlagt_fravaer_til_dato >= " + DataHelper.GetParameterName("fraDato") + " ORDER BY ansatt_nr, fra_dato", ansatteIdIn);
            var parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("tilDato", tilDato),
                DataHelper.GetParameter("fraDato", fraDato),
            };
            return transaction == null ?
                dhObj.ExecuteReader(CommandType.Text, query, parameters) :
                dhObj.ExecuteReader(transaction, CommandType.Text, query, parameters);
        }


        /// <summary>
        /// Hent alle godkjente eller overførte dager for de ansatte innenfor det gitte tidsrommet.
        /// </summary>
        /// <param name="ansatteIdListe">EmployeeNr - We utilize the database IDs to send it back to the client</param>
        /// <param name="fraDato">Start of period</param>
        /// <param name="tilDato">End of period</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>DB reader</returns>
        [Log]
        [GuidelineBreach(GuidelineBreachEnum.DataReaderClosedByParent, "Parent IS properly disposing of the datareader returned from here.")]
        private IDataReader HelperGetApprovDates(List<long> ansatteIdListe, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // The returned reader is left open for HentOversikt, which reads it into ApprovedList
            // and disposes it.
            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            // The ad. prefix is needed because ansatt_nr exists in both ansatt_dato and
            // daglig_resultat.
            var ansatteIdIn = SQLHelper.ExpandInClause(" ad.ansatt_nr in ({0})", ansatteIdListe);
            // The LEFT JOIN keeps ansatt_dato rows that have no daglig_resultat row. Their
            // daglig_resultat columns are then null and fail the comparisons, so such a row passes
            // only through its own ansatt_dato columns. BETWEEN includes both end dates.
            var query = string.Format(@"SELECT DISTINCT ad.ansatt_nr,ad.dato, ansatt_dato_godkjent, lonn_overfort, frav_overfort, prod_overfort, daglig_resultat_godkjent, daglig_resultat_overfort
                FROM ansatt_dato ad
                LEFT JOIN daglig_resultat dr on ad.ansatt_nr = dr.ansatt_nr and ad.dato = dr.dato
                WHERE ( ansatt_dato_godkjent > 1 or daglig_resultat_godkjent > 1 or daglig_resultat_overfort > 0 or lonn_overfort > 0 or frav_overfort > 0 or prod_overfort > 0 ) and ({0})
                    and ad.dato between " + DataHelper.GetParameterName("fraDato1") + " AND " + DataHelper.GetParameterName("tilDato1"), ansatteIdIn);
            var parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("fraDato1", fraDato),
                DataHelper.GetParameter("tilDato1", tilDato),
            };
            return transaction == null ?
                dhObj.ExecuteReader(CommandType.Text, query, parameters) :
                dhObj.ExecuteReader(transaction, CommandType.Text, query, parameters);
        }


        /// <summary>
        /// Hent alle arbeidsplan dagene som overlapper det gitte tidsrommet.
        /// </summary>
        /// <param name="transaction">Transaction</param>
        /// <returns>DB reader</returns>
        [Log]
        [GuidelineBreach(GuidelineBreachEnum.DataReaderClosedByParent, "Parent IS properly disposing of the datareader returned from here.")]
        private (IDataReader, SqlInPartHelper) GetPositionsSchemesOnDatesReader(List<long> positionIds, DateTime startDate, DateTime endDate, ITransactionHelper t)
        {
            // Equal dates are allowed and fetch a single day. Only a reversed range throws, and it
            // does so before any helper is created.
            if (startDate > endDate)
                throw new InvalidOperationException("The from date cant be after to date");

            // An inline threshold of 0 is passed to the helper. The helper decides whether ids go through an
            // insert-based join or a where part.
            var helper = new SqlInPartHelper(t, batchSize: 200, inlineParameterThreshold: 0, "GetPositionsSchemesOnDatesReader");

            // GetJoinIdsWithListPart returns two optional SQL parts, and whether the insert part
            // is null decides which query form is built below. The helper is returned with the
            // reader, and each caller disposes it after the reader.
            var (usingInsertQuery, usingWhereQuery) = helper.GetJoinIdsWithListPart(positionIds, "position_id", shouldAddLeft: false);
            string query;
            if (usingInsertQuery != null)
            {
                // The insert part's SQL runs first in the same batch, and the where part follows
                // FROM vw_position_date_scheme. Both branches return the same eight aliased
                // columns ordered by position and date, so UtlaanBeregningskjemaReader and
                // PositionCalculationSchemaCargoReader read either result the same way.
                query = @"
                    " + usingInsertQuery?.Query + @"
                    SELECT position_id as ansatt_nr, position_correlation_id, date as dato, bs.kort_snavn as kortnavn,
                        m_scheme_nr as skjema_nr, p_scheme_nr as skjema_nr_prod, bs.skjema_arb_lengde as WorkHourLength,
                        bs.skjema_navn as SchemaName FROM vw_position_date_scheme
                    " + usingWhereQuery?.Query + @"
                    JOIN beregningsskjema bs ON bs.skjema_nr = m_scheme_nr
                    WHERE date BETWEEN " + DataHelper.GetParameterName("startDate") + " AND " + DataHelper.GetParameterName("endDate") + @"
                    ORDER BY position_id, date";
            }
            else
            {
                // Matching view rows are first copied into the temporary table
                // #PositionDateSchemeMaterialized, then joined to beregningsskjema from there, and
                // the table is dropped at the end of the batch. The where part may be null, and
                // adding a null string to the text adds nothing.
                query = @"
                    SELECT
                        position_id,
                        position_correlation_id,
                        date,
                        m_scheme_nr,
                        p_scheme_nr
                    INTO #PositionDateSchemeMaterialized
                    FROM vw_position_date_scheme
                    " + usingWhereQuery?.Query + @"
                    WHERE date BETWEEN " + DataHelper.GetParameterName("startDate") + " AND " + DataHelper.GetParameterName("endDate") + @";

                    SELECT
                        pds.position_id as ansatt_nr,
                        pds.position_correlation_id,
                        pds.date as dato,
                        bs.kort_snavn as kortnavn,
                        pds.m_scheme_nr as skjema_nr,
                        pds.p_scheme_nr as skjema_nr_prod,
                        bs.skjema_arb_lengde as WorkHourLength,
                        bs.skjema_navn as SchemaName
                    FROM #PositionDateSchemeMaterialized pds
                    JOIN beregningsskjema bs ON bs.skjema_nr = pds.m_scheme_nr
                    ORDER BY pds.position_id, pds.date;

                    DROP TABLE #PositionDateSchemeMaterialized;";

            }
            // Only the two date parameters are added here; the ids reach the SQL through the
            // helper's parts.
            List<IDataParameter> para = new List<IDataParameter>
            {
                DataHelper.GetParameter("startDate", startDate),
                DataHelper.GetParameter("endDate", endDate)
            };
            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            // Neither the reader nor the helper is disposed here, since the caller needs both
            // until all rows have been read.
            return (t == null ?
                    dhObj.ExecuteReader(CommandType.Text, query, para.ToArray()) :
                    dhObj.ExecuteReader(t, CommandType.Text, query, para.ToArray()), helper);
        }

        /// <summary>
        /// Method to fetch schemas date for positions
        /// </summary>
        /// <param name="positionIds">position ids</param>
        /// <param name="from">from date</param>
        /// <param name="to">to date</param>
        /// <param name="t">transaction</param>
        /// <returns> list of calender entries, position with work schedule</returns>
        [Log]
        public List<AnsattAvvikKalenderCargo> ListSchemesForPositions(List<long> positionIds, DateTime from, DateTime to, ITransactionHelper t)
        {
            // A null or empty list returns an empty list without creating a helper or querying the
            // database.
            if (positionIds.IsNullOrEmpty())
                return new List<AnsattAvvikKalenderCargo>();
            IDataReader reader = null;
            SqlInPartHelper helper = null;
            try
            {
                var schemes = new List<AnsattAvvikKalenderCargo>();
                (reader, helper) = GetPositionsSchemesOnDatesReader(positionIds, from, to, t);
                var r = new UtlaanBeregningskjemaReader(reader);

                while (reader.Read())
                {
                    // Each calendar entry is tagged with the default source (Corrections) and carries both the
                    // main and the production scheme.
                    var report = new AnsattAvvikKalenderCargo(r.AnsattNr, r.dato, r.skjemaNr, r.ProductionScheme, ComingFromTypeEnum.Corrections) { };
                    schemes.Add(report);
                }
                return schemes;
            }
            finally
            {
                // The reader is disposed before the helper, in the same order every caller of
                // GetPositionsSchemesOnDatesReader uses.
                reader?.Dispose();
                helper?.Dispose();
            }
        }

        /// <summary>
        /// Builds one PositionCalculationSchemaCargo per position and date in the range, from the
        /// same scheme query HentOversikt uses, with scheme id, short name, name and work length.
        /// ansattNrListe must not be null because its Count is read, and an empty list returns an
        /// empty result without a query.
        /// </summary>
        public List<PositionCalculationSchemaCargo> ListPositionCalculationSchemaDates(List<long> ansattNrListe, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNrListe, fraDato, tilDato, transaction);

            var result = new List<PositionCalculationSchemaCargo>();

            IDataReader reader = null;
            SqlInPartHelper helper = null;
            if (ansattNrListe.Count > 0)
            {
                try
                {
                    (reader, helper) = GetPositionsSchemesOnDatesReader(ansattNrListe, fraDato, tilDato, transaction);
                    var day = new PositionCalculationSchemaCargoReader(reader);

                    // Rows arrive ordered by position and date, so result keeps that order.
                    while (reader.Read())
                    {
                        var e = new PositionCalculationSchemaCargo(day.PositionId, day.Date, day.SchemaId, day.SchemaShortName, day.SchemaName, day.WorkHourLength);
                        result.Add(e);
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                    helper?.Dispose();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        #endregion Funksjoner som kalles fra hent oversikt

        #region Handlinger som en AnsattSqlDB delegerer til denne Klassen for utførelse
        /// <summary>
        /// Sletter alt utlaan for en ansatt
        /// </summary>
        /// <param name="ansattNr">Ansattnummeret det skal slettes på</param>
        /// <param name="transaction">Evt database transaction objekt som kallet utføres i kontekst av</param>
        public void SlettAnsattUtlaan(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            var dhObj = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Deletes every loan of the position, however many there are. Any ansattNr is
            // accepted, and the number of deleted rows is not returned.
            var query = "DELETE FROM utlaan WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr");
            try
            {
                var para = new IDataParameter[] { DataHelper.GetParameter("ansattNr", ansattNr), };
                // The DELETE runs through ExecuteReader, as in Slett. The reader is only closed,
                // in finally, and nothing is read from it.
                reader = transaction == null ? dhObj.ExecuteReader(CommandType.Text, query, para) : dhObj.ExecuteReader(transaction, CommandType.Text, query, para);
                Log.TraceExit();
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        #endregion
    }
}
