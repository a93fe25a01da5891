/*
 * Loads attendance, absence, overtime-reason and registration-pair rows for reports, each method
 * against its own table or join. Most methods build their SQL text around a position filter from
 * SqlInPartHelper, bind the date bounds as parameters, and run the command through IDataHelper. A
 * command joins the supplied transaction when one is passed and runs on its own when it is null.
 * Rows are mapped through the matching reader class into cargo objects. Results come back as a
 * cargo list, as lowercased XML, or as dictionaries grouped by date (and in three cases by
 * position within each date). Readers are closed and data sets disposed in finally blocks, so they
 * are released even when a query throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess
{
    public partial class RapporteringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Returns the daily result rows for the given category numbers and positions whose date
        /// falls inside the interval, counting only rows with job number 0. The rows come back in
        /// whatever order the database returns them, since the query has no ORDER BY.
        /// </summary>
        [Log]
        public RelationCargoList<DagligResultatTabellCargo> ResultsForCategories(List<int> categoryCodes, DateTimeInterval interval, List<long> positionsIds, ITransactionHelper t)
        {
            RelationCargoList<DagligResultatTabellCargo> cargo = new RelationCargoList<DagligResultatTabellCargo>();
            // A null or empty category list returns an empty list without touching the database;
            // the position list gets no such check.
            if (categoryCodes.IsNullOrEmpty())
            {
                return cargo;
            }

            // The helper is created with the same transaction as the query and is disposed when
            // the using block ends, after the reader has been closed in the inner finally.
            using (var inPartHelper = new SqlInPartHelper(t, callingMethodName: "ResultsForCategories"))
            {
                IDataReader idr = null;
                try
                {
                    // Turns the position ids into an IN condition on ansatt_nr; the method
                    // summaries further down describe it as splitting into OR-joined IN groups
                    // past 1000 values.
                    string posList = inPartHelper.GetInPart(positionsIds, "ansatt_nr");
                    List<DagligResultatTabellCargo> list = new List<DagligResultatTabellCargo>();
                    IDataHelper dh = DataHelper.GetDataHelperObject();
                    string categories = inPartHelper.GetInPart(categoryCodes, "kategori_nr");
                    
                    // Each IN condition is wrapped in parentheses so that an OR-joined split stays
                    // bound to its own AND. BETWEEN includes both the start and end dates.
                    string str = @"SELECT * FROM daglig_resultat
                        WHERE (" + posList + ") AND (" + categories + ") AND dato between " + DataHelper.GetParameterName("Start") + " and " + DataHelper.GetParameterName("End") + @" AND daglig_resultat.jobb_nr=0";


                    // Both bounds are converted with DateTime2dbDateTimeFormat before binding, the
                    // same as in AbsenceForSSBReport and
                    // ListRegistrationPairEntriesInDateInterval; the attendance dictionary methods
                    // bind raw DateTime values instead.
                    var parameters = new[]
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(interval.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(interval.End))
                    };

                    // A null transaction selects the overload without one, so the read runs
                    // outside any caller's unit of work.
                    idr = t == null ?
                        dh.ExecuteReader(CommandType.Text, str, parameters)
                        : dh.ExecuteReader(t, CommandType.Text, str, parameters);

                    // One reader wrapper is built over the data reader before the loop, and its
                    // properties give the values of whichever row Read last advanced to.
                    DagligResultatTabellReader r = new DagligResultatTabellReader(idr);
                    while (idr.Read())
                    {
                        DagligResultatTabellCargo pc = new DagligResultatTabellCargo(r.AnsattNr, r.Dato, r.JobbNr, r.KategoriNr,
                            r.DagligResultatInn, r.DagligResultatResultat, r.DagligResultatKorreksjon, r.DagligResultatUt, r.DagligResultatResultatMin, r.DagligResultatDager,
                            r.DagligResultatGodkjent, r.DagligResultatOverfort, r.KorrigertResultat, r.KorrigertResultatMin, r.KorrigertResultatDager, r.DagligResultatInnDager, r.DagligResultatUtDager,
                            r.KorrTypeNr, r.DagligResultatKommerFra, r.FakturaTekst, r.IsLocked, r.OkBy, r.OkDate, r.IsOk);
                        list.Add(pc);
                    }

                    return new RelationCargoList<DagligResultatTabellCargo>(list);

                }
                finally
                {
                    // The reader stays null if ExecuteReader throws, so the null check keeps the
                    // finally block from masking that exception.
                    if (idr != null)
                    {
                        idr.Close();
                    }

                }
            }
        }

        /// <summary>
        /// Returns absence periods with one of the requested absence codes for the given positions
        /// that overlap the report interval, rather than only those lying wholly inside it. For an
        /// interval of days 10 to 20, an absence from day 5 to day 12 is returned, because 12 is at
        /// least 10 and 5 is at most 20.
        /// </summary>
        public RelationCargoList<BeregnetFravaerCargo> AbsenceForSSBReport(AbsenceStatisticsSSBReportCargo reportCargo, List<long> positionsIdList, ITransactionHelper transaction)
        {
            _log.TraceEntry(reportCargo, positionsIdList, transaction);

            RelationCargoList<BeregnetFravaerCargo> cargo = new RelationCargoList<BeregnetFravaerCargo>();
            List<BeregnetFravaerCargo> cargolist = new List<BeregnetFravaerCargo>();
            string sqlStr = @"SELECT ansatt_nr,fravaerskode_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,antall_dogn,
                    sum_frav_minutter,sum_frav_tid,frav_jobb_nr,fravaer_godkjent,fravaer_overfort,til_sykedag,fravaer_behandlet,absence_percentage,is_initial_sick_absence FROM fravaer
                    WHERE ({0}) and fravaerskode_nr in({1}) AND (fravaer_til_dato >= " + DataHelper.GetParameterName("Start") + " AND fravaer_fra_dato <= " + DataHelper.GetParameterName("End") + ")";
            //Hente inn fravær som kommer delvis i perioden inkludert. Vi må sjekke det etterpå med Datoer
            using (var inPartHelper = new SqlInPartHelper(transaction, callingMethodName: "AbsenceForSSBReport"))
            {
                // The IN part is built before the guard below, so it is produced even when the
                // method then returns an empty list.
                string posList = inPartHelper.GetInPart(positionsIdList, "ansatt_nr");

                // Both the employee list and the absence code list must hold at least one entry;
                // otherwise the query is skipped and the empty cargo from above is returned. The
                // SQL itself filters on positionsIdList, not on EmployeeList.
                if (reportCargo.EmployeeList.Count > 0 && reportCargo.AbsenceCodes.Count > 0)
                {
                    IDataHelper dh = DataHelper.GetDataHelperObject();
                    IDataReader idr = null;

                    // Placeholder {0} gets the position condition and {1} the absence codes as
                    // comma-separated text from Hjelper.ReturnerListeSomCSV. The date placeholders
                    // are already in sqlStr as parameter names, so string.Format leaves them
                    // alone.
                    string query = string.Format(sqlStr, posList, Hjelper.ReturnerListeSomCSV(reportCargo.AbsenceCodes));
                    try
                    {
                        var parameters = new[]
                        {
                            DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.Start)),
                            DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.End))
                        };

                        idr = transaction == null ?
                            dh.ExecuteReader(CommandType.Text, query, parameters)
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                        // Columns are read by the reader wrapper, so the order of the selected
                        // columns in sqlStr does not have to match the constructor arguments.
                        var reader = new CalculatedAbsenceReader(idr);
                        while (idr.Read())
                        {
                            var calculatedAbsenceCargo = new BeregnetFravaerCargo(
                                reader.PositionId,
                                reader.AbsenceCodeId,
                                reader.AbsenceFromDate,
                                reader.AbsenceToDate,
                                reader.NumberOfCalendarDays,
                                reader.NumberOfDaysCalculated,
                                reader.NumberOfContinuousDays,
                                reader.SumAbsenceMinutes,
                                reader.SumAbsenceTime,
                                reader.AbsenceJobId,
                                reader.AbsenceApproved,
                                reader.AbsenceTransferred,
                                reader.SickDaysSoFar,
                                reader.AbsenceHandled,
                                reader.AbsencePercentage,
                                reader.IsInitialSickAbsence
                            );

                            cargolist.Add(calculatedAbsenceCargo);
                        }
                    }
                    finally
                    {
                        if (idr != null)
                        {
                            idr.Close();
                        }
                    }

                    // The cargo list is only replaced here, after the reader has been closed, so a
                    // thrown exception leaves nothing half-built to return.
                    cargo = new RelationCargoList<BeregnetFravaerCargo>(cargolist);
                }
            }

            // TraceExit runs on both the guarded path and the skipped path, because the empty
            // cargo falls through to it.
            _log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Lists the registrations whose type equals the REGTYPE_OVERTID parameter, with their
        /// reason text, for the selected employees and optional departments between FraDato and
        /// TilDato, ordered by date and then by position. The rows are returned as an XML document.
        /// </summary>
        public XmlDocumentSerializable ListOvertidMedBegrunnelseRapport
        (
            RapportUtvalgsCargo cargo,
            ITransactionHelper transaction
        )
        {
            // The SQL is built in three pieces: the opening text below, then the employee and
            // department conditions, then restOfQuery. The opening ends with "WHERE (" and
            // restOfQuery begins with ")", which keeps the parentheses balanced.
            _log.TraceEntry(cargo, transaction);

            XmlDocumentSerializable xml = new XmlDocumentSerializable();
            DataSet ds = new DataSet("otmedbegrunnelserapport");
            IDataHelper dh = DataHelper.GetDataHelperObject();
            StringBuilder sqlStr = new StringBuilder(@"Select ansatt_nr,dato,stempling_begrunnelse from stemplinger
                                               INNER JOIN employee_position ON (employee_position.position_id = stemplinger.ansatt_nr) WHERE ("
            );

            // The registration type is bound as a parameter like the dates, and the same parameter
            // name and value are used in
            // ListAttendanceReportRegistrationsForEmployeesInDateInterval to exclude these rows
            // instead.
            string restOfQuery = @") AND stempling_type=" + DataHelper.GetParameterName("REGTYPE_OVERTID") + @" and dato between " + DataHelper.GetParameterName("FraDato") + " and " + DataHelper.GetParameterName("TilDato") + @" order by dato,ansatt_nr";

            using (var inPartHelper = new SqlInPartHelper(transaction, callingMethodName: "ListOvertidMedBegrunnelseRapport"))
            {
                // Position ids are taken from the values of the AnsattListe dictionary and matched
                // against employee_position.position_id, which the join ties to
                // stemplinger.ansatt_nr.
                string inPart = inPartHelper.GetInPart(cargo.AnsattListe.Values.Select(x => x.PositionId), "position_id");
                //apend in part for employees list
                sqlStr.Append("(" + inPart + ")");
                // The department filter is only added when at least one department is selected;
                // with none selected, every department of the listed positions is included.
                if (cargo.SelectedDepartments != null && cargo.SelectedDepartments.Count > 0)
                {
                    // Department ids are joined into the SQL text directly rather than bound as
                    // parameters, so each value ends up literally inside the IN list.
                    sqlStr.AppendFormat(" AND employee_position.department_id IN ({0})", string.Join(",", cargo.SelectedDepartments));
                }
                sqlStr.Append(restOfQuery);

                try
                {
                    // The overtime type, FraDato and TilDato are the only bound values; everything
                    // else in the command is literal text.
                    var parameters = new[]
                    {
                        DataHelper.GetParameter("REGTYPE_OVERTID", "B6"),
                        DataHelper.GetParameter("FraDato", DataHelper.DateTime2dbDateTimeFormat(cargo.FraDato)), 
                        DataHelper.GetParameter("TilDato", DataHelper.DateTime2dbDateTimeFormat(cargo.TilDato))
                    };

                    // ExecuteDataset replaces the data set created above, so the name given at
                    // construction is not what ends up in the XML; the two renames below set it
                    // again.
                    ds = transaction == null ?
                        dh.ExecuteDataset(CommandType.Text, sqlStr.ToString(), parameters)
                        : dh.ExecuteDataset(transaction, CommandType.Text, sqlStr.ToString(), parameters);

                    // The data set and table names become the root and row element names in
                    // GetXml, so these two lines fix the XML shape callers read.
                    ds.DataSetName = "otmedbegrunnelserapport";
                    // Tables[0] assumes the command returned at least one result table.
                    ds.Tables[0].TableName = "otmedbegrunnelse";

                    // ToLower applies to the whole XML string, values included, so reason texts
                    // come back in lowercase and element names are all lowercase.
                    xml.LoadXml(ds.GetXml().ToLower());
                }
                finally
                {
                    // Disposes whichever data set ds refers to at this point: the one returned by
                    // the query, or the initial one if the query threw.
                    ds.Dispose();
                }
            }
            _log.TraceExit(xml);
            return xml;
        }
        /// <summary>
        /// Lists each day's corrected results for the selected employees, optional departments and
        /// given categories, limited to visible categories and to rows where the corrected hours or
        /// corrected days are non-zero. The rows are returned as XML ordered by category number.
        /// </summary>
        public XmlDocumentSerializable ListResultsToOvertimeWithReasonReport
        (RapportUtvalgsCargo cargo,
            ITransactionHelper transaction
        )
        {
            _log.TraceEntry(cargo, transaction);

            XmlDocumentSerializable xml = new XmlDocumentSerializable();
            DataSet ds = new DataSet("ResultatPrDatoRapport");
            // Throws InvalidCastException if Liste is not an IdOgStrengListe, since this is a
            // direct cast rather than an as-cast.
            IdOgStrengListe catList = (IdOgStrengListe)cargo.Liste;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            StringBuilder sqlStr = new StringBuilder(@"SELECT daglig_resultat.ansatt_nr ansatt,daglig_resultat.dato dato,korrigert_resultat_dager resultat_dager,
                                                korrigert_resultat resultat_timer,kategori_navn,daglig_resultat.kategori_nr FROM daglig_resultat
                                                INNER JOIN kategori ON (daglig_resultat.kategori_nr=kategori.kategori_nr)
                                                INNER JOIN employee_position ON (employee_position.position_id = daglig_resultat.ansatt_nr) WHERE ("
            );

            // GROUP BY covers every selected column, so identical rows are merged into one. This
            // happens, for example, when the employee_position join matches more than one row for
            // the same position and date.
            string restOfQuery = @") AND jobb_nr=" + DataHelper.GetParameterName("jobbNr") + " AND dato between " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato") + @" AND kategori.kategori_vis=1 AND (korrigert_resultat <> 0 OR korrigert_resultat_dager <> 0)
                     GROUP BY daglig_resultat.ansatt_nr,dato,daglig_resultat.kategori_nr,kategori_navn,korrigert_resultat_dager,korrigert_resultat ORDER BY daglig_resultat.kategori_nr";

            using (var inPartHelper = new SqlInPartHelper(transaction, callingMethodName: "ListResultsToOvertimeWithReasonReport"))
            {
                string inPart = inPartHelper.GetInPart(cargo.AnsattListe.Values.Select(x => x.PositionId), "position_id");
                // The position condition gets its own parentheses inside the opening "WHERE (",
                // which the ") AND" appended two lines down then closes.
                sqlStr.Append("(" + inPart + ")");
                if (cargo.SelectedDepartments != null && cargo.SelectedDepartments.Count > 0)
                {
                    sqlStr.AppendFormat(" AND employee_position.department_id IN ({0})",string.Join(",", cargo.SelectedDepartments));
                }
                // This closes the employee and department group and opens the category IN list;
                // restOfQuery begins with the ")" that ends that list.
                sqlStr.Append(") AND daglig_resultat.kategori_nr IN(");
                // Append(object) writes catList.ToString(), so that text must be a comma-separated
                // list that is valid inside IN( ).
                sqlStr.Append(catList);
                sqlStr.Append(restOfQuery);

                // Only job number 0 is read; the value is bound as the jobbNr parameter instead of
                // being written into the SQL.
                long jobbNr = 0;

                try
                {

                    var parameters = new[]
                    {
                        DataHelper.GetParameter("jobbNr", jobbNr), 
                        DataHelper.GetParameter("FraDato", DataHelper.DateTime2dbDateTimeFormat(cargo.FraDato)), 
                        DataHelper.GetParameter("TilDato", DataHelper.DateTime2dbDateTimeFormat(cargo.TilDato))
                    };

                    ds = transaction == null ?
                        dh.ExecuteDataset(CommandType.Text, sqlStr.ToString(), parameters)
                        : dh.ExecuteDataset(transaction, CommandType.Text, sqlStr.ToString(), parameters);

                    // As in the overtime report, these names become the XML root and row elements,
                    // and after ToLower they read "resultatprdatorapport" and "resultatprdato".
                    ds.DataSetName = "ResultatPrDatoRapport";
                    ds.Tables[0].TableName = "ResultatPrDato";

                    xml.LoadXml(ds.GetXml().ToLower());
                }
                finally
                {
                    ds.Dispose();
                }

            }

            _log.TraceExit(xml);
            return xml;
        }

        
        // ReSharper disable RedundantNameQualifier
        // ReSharper disable PossibleMultipleEnumeration
        // ReSharper disable UseObjectOrCollectionInitializer
        /// <summary>
        /// Ny håndtering av IN-setninger så SqlInPartHelper har tatt i bruk "In (values)" når det er mindre enn 1000 verdier, og andre "position_id In (...) or position_id In (...)" hvis det er flere enn 1000
        /// </summary>
        public Dictionary<DateTime, Dictionary<long, List<RegistreringCargo>>> ListAttendanceReportRegistrationsForEmployeesInDateInterval(
            List<long> positionIds,
            DateTime from,
            DateTime to,
            ITransactionHelper transaction
        )
        {
            // Groups attendance registrations with job number 0 by date and then by position,
            // excluding registrations whose type equals the REGTYPE_OVERTID parameter. Each list
            // is in sequence-number order. For example, rows (position 7, day A), (position 7, day
            // A) and (position 9, day A) give one date key holding position 7 with two entries and
            // position 9 with one.
            _log.TraceEntry(new object[] {
                positionIds,
                from,
                to,
                transaction
            });

            IDataReader rdr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Placeholder {0} is either empty or a position condition that ends in " AND", so
            // "WHERE {0} dato" reads correctly either way.
            string queryTemplate = @"SELECT * FROM stemplinger WHERE {0} dato BETWEEN " + DataHelper.GetParameterName("from") + @" AND " + DataHelper.GetParameterName("to") + @" AND stemp_jobb_nr=0 AND stempling_type <> " + DataHelper.GetParameterName("REGTYPE_OVERTID") + @" ORDER BY sekvensnummer";
            using (var inPartHelper = new SqlInPartHelper(transaction, callingMethodName: "ListAttendanceReportRegistrationsForEmployeesInDateInterval"))
            {
                try
                {
                    var parameters = new[]
                    {
                        DataHelper.GetParameter("from", from), 
                        DataHelper.GetParameter("to", to), 
                        DataHelper.GetParameter("REGTYPE_OVERTID", "B6"), 
                    };

                    // An empty string is the default, so a null or empty position list adds no
                    // filter and registrations of all positions in the interval are returned.
                    string inParts = "";
                    if (!positionIds.IsNullOrEmpty())
                    {
                        string posAnsattInList = inPartHelper.GetInPart(positionIds, "ansatt_nr");
                        // The trailing AND joins the position condition to the date condition that
                        // follows the placeholder in the template.
                        inParts = "(" + posAnsattInList + ") AND";
                    }

                    string query = string.Format(queryTemplate, inParts);

                    rdr = transaction == null ?
                        dh.ExecuteReader(CommandType.Text, query, parameters)
                        : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                    var reportRegistrations = new Dictionary<DateTime, Dictionary<long, List<RegistreringCargo>>>();

                    while (rdr.Read())
                    {
                        // Unlike the other methods, this one creates a new reader wrapper for each
                        // row.
                        RegistreringReader registreringReader = new RegistreringReader(rdr);
                        
                        var registreringCargo = new RegistreringCargo(
                            registreringReader.Sekvensnummer,
                            registreringReader.AnsattNr,
                            registreringReader.Dato,
                            registreringReader.Tid,
                            registreringReader.StempVersjon,
                            registreringReader.Flagg,
                            registreringReader.StemplingErrorKode,
                            registreringReader.BpaMode,
                            registreringReader.StemplingType,
                            registreringReader.BpaCi,
                            registreringReader.BrukerId,
                            registreringReader.Opprettet,
                            registreringReader.StempKode,
                            registreringReader.StempPfelt1,
                            registreringReader.StempPfelt2,
                            registreringReader.StempPfelt3,
                            registreringReader.StempPfelt4,
                            registreringReader.StempPfelt5,
                            registreringReader.StempSkiftNr,
                            registreringReader.StempDelNr,
                            registreringReader.StempDelAntall,
                            registreringReader.StempAntall,
                            registreringReader.StempVrak,
                            registreringReader.Terminal,
                            registreringReader.StempFravaerskode,
                            registreringReader.StempOtKode,
                            registreringReader.StempReturDato,
                            registreringReader.StempReturTid,
                            registreringReader.KjaerneTid,
                            registreringReader.StempletDato,
                            registreringReader.StempTidRegnesSom,
                            registreringReader.StempJobbNr,
                            registreringReader.AlarmIdentifikasjon,
                            registreringReader.StempDatoRegnesSom,
                            registreringReader.StempKstedNr,
                            registreringReader.StempDatoTid,
                            registreringReader.DatoRegnesSom,
                            registreringReader.StemplingBegrunnelse
                        );

                        // Date keys use Dato exactly as read, with no .Date truncation, so values
                        // that differ in time of day would become separate keys.
                        if (!reportRegistrations.ContainsKey(registreringReader.Dato))
                        {
                            reportRegistrations.Add(registreringReader.Dato, new Dictionary<long, List<RegistreringCargo>>());
                        }
                        if (!reportRegistrations[registreringReader.Dato].ContainsKey(registreringReader.AnsattNr))
                        {
                            reportRegistrations[registreringReader.Dato].Add(registreringReader.AnsattNr, new List<RegistreringCargo>());
                        }
                        // Because the query orders by sekvensnummer and rows are appended in read
                        // order, each inner list keeps that order.
                        reportRegistrations[registreringReader.Dato][registreringReader.AnsattNr].Add(registreringCargo);
                    }

                    // TraceExit is only reached on success, and the reader is still open at this
                    // point; the finally block closes it after the return value has been taken.
                    _log.TraceExit(reportRegistrations);
                    return reportRegistrations;

                }
                finally
                {
                    if (rdr != null)
                    {
                        rdr.Close();
                    }
                }
            }
        }
        // ReSharper restore PossibleMultipleEnumeration
        // ReSharper restore UseObjectOrCollectionInitializer
        // ReSharper restore RedundantNameQualifier

        /// <summary>
        /// Ny håndtering av IN-setninger så SqlInPartHelper har tatt i bruk "In (values)" når det er mindre enn 1000 verdier, og andre "position_id In (...) or position_id In (...)" hvis det er flere enn 1000
        /// </summary>
        public Dictionary<DateTime, Dictionary<long, List<DagligResultatTabellCargo>>> ListAttendanceReportDayResultsForEmployeesInDateInterval(
            List<long> positionIds,
            DateTime from,
            DateTime to,
            ITransactionHelper transaction
        )
        {
            // Groups visible-category daily results with job number 0 for the given positions by
            // date and then by position. Unlike the registration method, the position list is
            // always used to build the filter, with no empty-list shortcut.
            _log.TraceEntry(new object[] {
                positionIds,
                from,
                to,
                transaction

            });

            var dh = DataHelper.GetDataHelperObject();
            IDataReader rdr = null;
            // The comma join with kategori plus the kategori_nr equality in WHERE works as an
            // inner join, so results whose category row is missing are dropped along with those
            // whose kategori_vis is not 1.
            string queryTemplate = @"
        SELECT * FROM daglig_resultat,kategori WHERE ({0}) AND daglig_resultat.dato BETWEEN " + DataHelper.GetParameterName("from") + " AND " + DataHelper.GetParameterName("to") + @" AND daglig_resultat.kategori_nr = kategori.kategori_nr
            AND kategori.kategori_vis = 1 AND daglig_resultat.jobb_nr=0";
            using (var inPartHelper = new SqlInPartHelper(transaction, callingMethodName: "ListAttendanceReportDayResultsForEmployeesInDateInterval"))
            {
                try
                {
                    var parameters = new[]
                    {
                        DataHelper.GetParameter("from", from), 
                        DataHelper.GetParameter("to", to), 
                    };

                    // The column is qualified with the table name because both daglig_resultat and
                    // kategori are in the FROM list.
                    string posAnsattInList = inPartHelper.GetInPart(positionIds, "daglig_resultat.ansatt_nr");
                    string query = string.Format(queryTemplate, posAnsattInList);

                    rdr = transaction == null ?
                        dh.ExecuteReader(CommandType.Text, query, parameters)
                        : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                    var reportDayResults = new Dictionary<DateTime, Dictionary<long, List<DagligResultatTabellCargo>>>();

                    // One wrapper is created over the reader before the loop and reads the current
                    // row on each pass.
                    DagligResultatTabellReader dagligResultatTabellReader = new DagligResultatTabellReader(rdr);
                    while (rdr.Read())
                    {
                        var dagligResultatTabellCargo = new DagligResultatTabellCargo(
                            dagligResultatTabellReader.AnsattNr,
                            dagligResultatTabellReader.Dato,
                            dagligResultatTabellReader.JobbNr,
                            dagligResultatTabellReader.KategoriNr,
                            dagligResultatTabellReader.DagligResultatInn,
                            dagligResultatTabellReader.DagligResultatResultat,
                            dagligResultatTabellReader.DagligResultatKorreksjon,
                            dagligResultatTabellReader.DagligResultatUt,
                            dagligResultatTabellReader.DagligResultatResultatMin,
                            dagligResultatTabellReader.DagligResultatDager,
                            dagligResultatTabellReader.DagligResultatGodkjent,
                            dagligResultatTabellReader.DagligResultatOverfort,
                            dagligResultatTabellReader.KorrigertResultat,
                            dagligResultatTabellReader.KorrigertResultatMin,
                            dagligResultatTabellReader.KorrigertResultatDager,
                            dagligResultatTabellReader.DagligResultatInnDager,
                            dagligResultatTabellReader.DagligResultatUtDager,
                            dagligResultatTabellReader.KorrTypeNr,
                            dagligResultatTabellReader.DagligResultatKommerFra,
                            dagligResultatTabellReader.FakturaTekst,
                            dagligResultatTabellReader.IsLocked,
                            dagligResultatTabellReader.OkBy,
                            dagligResultatTabellReader.OkDate,
                            dagligResultatTabellReader.IsOk
                        );

                        // Grouping keys come from the built cargo rather than from the reader, but
                        // they hold the same Dato and AnsattNr values.
                        if (!reportDayResults.ContainsKey(dagligResultatTabellCargo.Dato))
                        {
                            reportDayResults.Add(dagligResultatTabellCargo.Dato, new Dictionary<long, List<DagligResultatTabellCargo>>());
                        }
                        if (!reportDayResults[dagligResultatTabellCargo.Dato].ContainsKey(dagligResultatTabellCargo.AnsattNr))
                        {
                            reportDayResults[dagligResultatTabellCargo.Dato].Add(dagligResultatTabellCargo.AnsattNr, new List<DagligResultatTabellCargo>());
                        }
                        reportDayResults[dagligResultatTabellCargo.Dato][dagligResultatTabellCargo.AnsattNr].Add(dagligResultatTabellCargo);
                    }

                    _log.TraceExit(reportDayResults);
                    return reportDayResults;
                }
                finally
                {
                    if (rdr != null)
                    {
                        rdr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Ny håndtering av IN-setninger så SqlInPartHelper har tatt i bruk "In (values)" når det er mindre enn 1000 verdier, og andre "position_id In (...) or position_id In (...)" hvis det er flere enn 1000
        /// </summary>
        public Dictionary<DateTime, Dictionary<long, List<ResultatkorreksjonCargo>>> ListAttendanceReportCorrectionsForEmployeesInDateInterval(
            List<long> positionIds,
            DateTime from,
            DateTime to,
            ITransactionHelper transaction
        )
        {
            // Groups result corrections by date and then by position, keeping only corrections
            // with job number 0, a correction type above 0, and a visible category outside the
            // excluded list.
            _log.TraceEntry(new object[] {
                positionIds,
                from,
                to,
                transaction

            });

            var dh = DataHelper.GetDataHelperObject();
            IDataReader rdr = null;
            // Category numbers 0, 95, 96 and 97 are excluded as literals in the SQL text; there is
            // no ORDER BY, so the order within each list follows whatever order the database
            // returns.
            string queryTemplate = @"SELECT * FROM resultat_korreksjon,kategori WHERE resultat_korreksjon.kategori_nr=kategori.kategori_nr AND ({0})
                  AND resultat_korreksjon.dato BETWEEN " + DataHelper.GetParameterName("from") + " AND " + DataHelper.GetParameterName("to") + @" AND resultat_korreksjon.jobb_nr=0 AND resultat_korreksjon.korreksjon_type_nr>0
                  AND kategori.kategori_vis=1 AND kategori.kategori_nr NOT IN(0,95,96,97) ";
            using (var inPartHelper = new SqlInPartHelper(transaction, callingMethodName: "ListAttendanceReportCorrectionsForEmployeesInDateInterval"))
            {
                try
                {
                    var parameters = new[]
                    {
                        DataHelper.GetParameter("from", from), 
                        DataHelper.GetParameter("to", to), 
                    };

                    // The column is qualified because resultat_korreksjon and kategori both appear
                    // in the FROM list.
                    string posAnsattInList = inPartHelper.GetInPart(positionIds, "resultat_korreksjon.ansatt_nr");
                    string query = string.Format(queryTemplate, posAnsattInList);

                    rdr = transaction == null ?
                        dh.ExecuteReader(CommandType.Text, query, parameters)
                        : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                    var reportCorrections = new Dictionary<DateTime, Dictionary<long, List<ResultatkorreksjonCargo>>>();

                    ResultatKorreksjonReader resultatKorreksjonReader = new ResultatKorreksjonReader(rdr);
                    while (rdr.Read())
                    {
                        var resultatkorreksjonCargo = new ResultatkorreksjonCargo(
                            resultatKorreksjonReader.AnsattNr,
                            resultatKorreksjonReader.Dato,
                            resultatKorreksjonReader.JobbNr,
                            resultatKorreksjonReader.KategoriNr,
                            resultatKorreksjonReader.Korreksjonverdi,
                            resultatKorreksjonReader.Aarsak,
                            resultatKorreksjonReader.KorreksjonTypeNr,
                            resultatKorreksjonReader.BrukerId,
                            resultatKorreksjonReader.KorreksjonOpprettet
                        );

                        // The same date-then-position grouping as the two methods above, so all
                        // three dictionaries can be looked up with the same keys.
                        if (!reportCorrections.ContainsKey(resultatkorreksjonCargo.Dato))
                        {
                            reportCorrections.Add(resultatkorreksjonCargo.Dato, new Dictionary<long, List<ResultatkorreksjonCargo>>());
                        }
                        if (!reportCorrections[resultatkorreksjonCargo.Dato].ContainsKey(resultatkorreksjonCargo.AnsattNr))
                        {
                            reportCorrections[resultatkorreksjonCargo.Dato].Add(resultatkorreksjonCargo.AnsattNr, new List<ResultatkorreksjonCargo>());
                        }
                        reportCorrections[resultatkorreksjonCargo.Dato][resultatkorreksjonCargo.AnsattNr].Add(resultatkorreksjonCargo);
                    }

                    _log.TraceExit(reportCorrections);
                    return reportCorrections;
                }
                finally
                {
                    if (rdr != null)
                    {
                        rdr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns registration pairs of all employees in the interval that have at least one
        /// matching row in stemp_par_resultater, grouped by the calendar date of each pair. There
        /// is no position filter, so no SqlInPartHelper is needed.
        /// </summary>
        public Dictionary<DateTime, RelationCargoList<StempParCargo>> ListRegistrationPairEntriesInDateInterval(DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            _log.TraceEntry(startDate, endDate, transaction);

            var dh = DataHelper.GetDataHelperObject();
            IDataReader pherIdr = null;
            // The EXISTS subquery matches on employee, date, job number and in time, so a pair
            // without a result row for that exact combination is left out. The ORDER BY on in time
            // sets the order within each day's list.
            string queryTemplate = @"
        SELECT * FROM stemp_par WHERE dato BETWEEN " + DataHelper.GetParameterName("startDate") + " AND " + DataHelper.GetParameterName("endDate") + @" AND EXISTS
            (SELECT * FROM stemp_par_resultater WHERE ansatt_nr=stemp_par.ansatt_nr
                AND dato=stemp_par.dato AND jobb_nr=stemp_par.jobb_nr AND stemp_par_inntid=stemp_par.stemp_par_inntid)
        ORDER BY stemp_par.stemp_par_inntid";
            try
            {
                // Both bounds are formatted with DateTime2dbDateTimeFormat before binding, like in
                // ResultsForCategories.
                var parameters = new[]
                    {
                        DataHelper.GetParameter("startDate", DataHelper.DateTime2dbDateTimeFormat(startDate)), 
                        DataHelper.GetParameter("endDate", DataHelper.DateTime2dbDateTimeFormat(endDate)), 
                    };

                pherIdr = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, queryTemplate, parameters)
                    : dh.ExecuteReader(transaction, CommandType.Text, queryTemplate, parameters);

                // The wrapper is built once over the reader and reads each row as Read advances.
                var pherReader = new StempParReader(pherIdr);
                var allEmployeesPairs = new Dictionary<DateTime, RelationCargoList<StempParCargo>>();

                while (pherIdr.Read())
                {
                    var pair = new StempParCargo(
                        pherReader.AnsattNr,
                        pherReader.Dato,
                        pherReader.JobbNr,
                        pherReader.StempParInntid,
                        pherReader.StempParStartDag,
                        pherReader.StempParInnVersjon,
                        pherReader.StempParUttid,
                        pherReader.StempParUtVersjon,
                        pherReader.StempParSluttDag,
                        pherReader.StempParAntall,
                        pherReader.StempParVrak
                    );

                    // Keys use Dato.Date, so pairs on the same calendar day share one list even if
                    // their stored date values carry different times.
                    if (!allEmployeesPairs.ContainsKey(pherReader.Dato.Date))
                    {
                        allEmployeesPairs.Add(pherReader.Dato.Date, new RelationCargoList<StempParCargo>());
                    }
                    allEmployeesPairs[pherReader.Dato.Date].Add(pair);
                }
                _log.TraceExit(allEmployeesPairs);
                return allEmployeesPairs;

            }
            finally
            {
                // Closed in finally so the reader is released on both the return path and the
                // exception path.
                if (pherIdr != null)
                {
                    pherIdr.Close();
                }
            }
        }

    }

}
