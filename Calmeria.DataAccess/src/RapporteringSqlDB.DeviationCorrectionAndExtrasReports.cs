/*
 * Builds and runs the SQL for five date-range reports. Each report is limited to the position ids
 * in an employee list and, when department ids are given, to positions joined to those departments
 * through employee_position. Each method assembles its query in a StringBuilder and gets the
 * employee-id condition from a SqlInPartHelper that lives until the query has run. It binds the
 * dates as named parameters and executes through an IDataHelper, either on its own or inside the
 * caller's transaction. The planned absence, deviation and correction reports rename the resulting
 * DataSet and its first table and return its XML in lowercase. The extras registration report
 * returns the DataSet itself, and the calculation extras report reads rows through a data reader
 * into DagligResultatTabellCargo objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess
{
    public partial class RapporteringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// List planned absence report data from <paramref name="fraDato"/> to 
        /// and including <paramref name="tilDato"/>.
        /// </summary>
        /// <param name="fraDato">From DateTime</param>
        /// <param name="tilDato">To DateTime</param>
        /// <param name="ansattListe">EmployeeAssignmentCargoDictionaryList</param>
        /// <param name="koderListe">IdOgStrengListe</param>
        /// <param name="selectedDepartments">List of selected department IDs (empty = no filtering)</param>
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>XML document with the report data.</returns>
        public XmlDocumentSerializable ListPlanlagtFravaerRapport(
            DateTime fraDato,
            DateTime tilDato,
            EmployeeAssignmentCargoDictionaryList ansattListe,
            IdOgStrengListe koderListe,
            List<int> selectedDepartments,
            ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { fraDato, tilDato, ansattListe, koderListe, transaction});
            // Stays an empty document and is returned as is when ansattListe has no entries,
            // because the query below is then skipped.
            XmlDocumentSerializable result = new XmlDocumentSerializable();
            // Tail of the WHERE clause: its leading parenthesis closes the fravaerskode_nr in(
            // list, and the three ORed branches keep every absence that touches the range. For the
            // range 1 to 31 March, 10–15 March matches the first branch, 20 February–5 March the
            // second, and 25 March–5 April the third. A row with a null end date counts as
            // open-ended in every branch. A row starting 1 April matches none.
            string sqlQuery2 = ") and(((planlagt_fravaer_fra_dato >= " + DataHelper.GetParameterName("fraDato") + @" and planlagt_fravaer_fra_dato <= "
                + DataHelper.GetParameterName("tilDato") + @") and (planlagt_fravaer_til_dato <= "
                + DataHelper.GetParameterName("tilDato1") + " or planlagt_fravaer_til_dato is null))\r\n                                 or (planlagt_fravaer_fra_dato <= "
                + DataHelper.GetParameterName("fraDato1") + @" and (planlagt_fravaer_til_dato >= "
                + DataHelper.GetParameterName("fraDato2") + " or planlagt_fravaer_til_dato is null))" + "\r\n                                 or (planlagt_fravaer_fra_dato <= " + DataHelper.GetParameterName("tilDato2") + " and (planlagt_fravaer_til_dato >= "
                + DataHelper.GetParameterName("tilDato3") + " or planlagt_fravaer_til_dato is null))) ORDER BY planlagt_fravaer_fra_dato";

            // Only runs the query when there are employees, so an empty list never produces an
            // empty IN condition.
            if (ansattListe.Count > 0)
            {

                // Starts as an empty dataset so the finally block below always has an object to
                // dispose. On success it is replaced by the dataset the helper returns.
                DataSet ds = new DataSet("FravaerRapport");
                IDataHelper helper = DataHelper.GetDataHelperObject();
                // The column aliases become the XML element names after GetXml, and
                // ListAnsattAvvikRapport uses the same aliases so both reports share one row
                // shape.
                StringBuilder sqlQuery = new StringBuilder("SELECT fravaerskode_nr as FravaerskodeNr, ansatt_nr as AnsattNr, planlagt_fravaer_fra_dato as FravaerFraDato,\r\n                    planlagt_fravaer_fra_tid AS FravaerFraTid, planlagt_fravaer_til_dato as FravaerTilDato, planlagt_fravaer_til_tid AS FravaerTilTid,\r\n                    fravaeraarsak AS ReasonText, is_all_day_absence AS IsAllDayAbsence FROM planlagt_fravaer ");
                
                // Add department filter if departments are specified
                if (selectedDepartments != null && selectedDepartments.Count > 0)
                {
                    // The join on employee_position matches each absence's ansatt_nr to a
                    // position_id, so only positions with a department row can pass the department
                    // filter below.
                    sqlQuery.Append(" INNER JOIN employee_position empp ON (planlagt_fravaer.ansatt_nr = empp.position_id) ");
                    // The integer ids are joined with commas straight into the IN list; for
                    // departments 3 and 7 this yields department_id IN (3,7). The trailing "AND ("
                    // opens the group that sqlQuery2's leading parenthesis later closes.
                    sqlQuery.AppendFormat(" WHERE empp.department_id IN ({0}) AND (", string.Join(",", selectedDepartments));
                }
                else
                {
                    // With a null or empty department list there is no join, and only the employee
                    // and code conditions apply.
                    sqlQuery.Append(" WHERE (");
                }
                
                // The helper is created on the same transaction and disposed only after the query
                // has run, so whatever it prepared for the IN condition stays available while the
                // command executes.
                using (SqlInPartHelper sqlInPartHelper = new SqlInPartHelper(transaction))
                {
                    // Builds the condition on ansatt_nr from every position id in the employee
                    // list. This text sits inside the parenthesis opened just before.
                    string inPart = sqlInPartHelper.GetInPart(ansattListe.Values.Select(x => x.PositionId), "ansatt_nr");
                    sqlQuery.Append(inPart);
                    // Closes the employee group and opens the code list, which the first character
                    // of sqlQuery2 closes.
                    sqlQuery.Append(") and fravaerskode_nr in(");
                    // StringBuilder.Append on an object appends its ToString text, so the list
                    // must render as the comma-separated codes expected inside in(.
                    sqlQuery.Append(koderListe);
                    sqlQuery.Append(sqlQuery2);
                    // Each placeholder in sqlQuery2 has its own name, so the array supplies one
                    // parameter per name. The fraDato* entries carry fraDato and the tilDato*
                    // entries carry tilDato, which keeps every comparison on the same two bounds.
                    IDataParameter[] sqlParms = {
                        DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                        DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                        DataHelper.GetParameter("tilDato1", DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                        DataHelper.GetParameter("fraDato1", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                        DataHelper.GetParameter("fraDato2", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                        DataHelper.GetParameter("tilDato2", DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                        DataHelper.GetParameter("tilDato3", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                    };
                    try
                    {
                        // Without a transaction the helper runs the command on its own; otherwise
                        // it runs within the caller's transaction.
                        ds = transaction == null ?
                            helper.ExecuteDataset(CommandType.Text, sqlQuery.ToString(), sqlParms) :
                            helper.ExecuteDataset(transaction, CommandType.Text, sqlQuery.ToString(), sqlParms);

                        // Fixed names give the XML a fixed root and row element whatever the
                        // provider named the dataset and its first table.
                        ds.DataSetName = "FravaerRapport";
                        ds.Tables[0].TableName = "Fravaer";

                        // Lowercases the whole XML text, element names and values alike, so the
                        // root becomes fravaerrapport, the rows become fravaer, and reason texts
                        // also come back in lowercase. Readers must match these lowercase names.
                        result.LoadXml(ds.GetXml().ToLower());
                    }
                    finally
                    {
                        // Runs whether or not the query succeeded. The XML has already been copied
                        // into result, so disposing the dataset does not affect the returned
                        // document.
                        ds.Dispose();
                    }
                }
            }

            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// List report data for <see cref="AnsattAvvik"/> from <paramref name="fraDato"/> to 
        /// and including <paramref name="tilDato"/>.
        /// </summary>
        /// <param name="fraDato">From DateTime</param>
        /// <param name="tilDato">To DateTime</param>
        /// <param name="ansattListe">EmployeeAssignmentCargoDictionaryList</param>
        /// <param name="koderListe">IdOgStrengListe</param>
        /// <param name="selectedDepartments">List of selected department IDs (empty = no filtering)</param>
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>XML document with the report data.</returns>    
        public XmlDocumentSerializable ListAnsattAvvikRapport(DateTime fraDato,
            DateTime tilDato,
            EmployeeAssignmentCargoDictionaryList ansattListe,
            IdOgStrengListe koderListe,
            List<int> selectedDepartments,
            ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { fraDato, tilDato, ansattListe, koderListe, transaction});
            XmlDocumentSerializable result = new XmlDocumentSerializable();

            // Same three-branch overlap test as the planned absence report, applied to
            // avvik_fradato and avvik_tildato. For example, a deviation from 20 February with no
            // end date is kept for any range starting on or after 20 February, through the second
            // branch.
            string sqlQuery2 = ") and (((avvik_fradato >= " + DataHelper.GetParameterName("fraDato") + " and avvik_fradato <= "
                + DataHelper.GetParameterName("tilDato") + ")\r\n                                 and (avvik_tildato <= "
                + DataHelper.GetParameterName("tilDato1") + " or avvik_tildato is null))" + "\r\n                                 or (avvik_fradato <= "
                + DataHelper.GetParameterName("fraDato1") + " and (avvik_tildato >= "
                + DataHelper.GetParameterName("fraDato2") + " or avvik_tildato is null))" + "\r\n                                 or (avvik_fradato <= " + DataHelper.GetParameterName("tilDato2") + " and (avvik_tildato >= "
                + DataHelper.GetParameterName("tilDato3") + " or avvik_tildato is null)))\r\n                                 ORDER BY avvik_fradato";

            // Empty placeholder so the finally block can dispose something even when the query
            // throws before assignment.
            DataSet ds = new DataSet("FravaerRapport");

            IDataHelper helper = DataHelper.GetDataHelperObject();

            // The empty time columns and the IsAllDayAbsence parameter give each row the same
            // columns, under the same aliases, as ListPlanlagtFravaerRapport. avviks_nr is
            // reported under the FravaerskodeNr alias.
            StringBuilder sqlQuery = new StringBuilder("Select avviks_nr as FravaerskodeNr, ansatt_nr as AnsattNr, avvik_fradato as FravaerFradato, '' AS FravaerFraTid,\r\n                                                 avvik_tildato as FravaerTildato, '' AS FravaerTilTid, " + DataHelper.GetParameterName("IsAllDayAbsence") + " AS IsAllDayAbsence from ansatt_avvik ");
            
            // Add department filter if departments are specified
            if (selectedDepartments != null && selectedDepartments.Count > 0)
            {
                // Joins deviations to employee_position by ansatt_nr so the department list can
                // restrict which positions appear.
                sqlQuery.Append(" INNER JOIN employee_position empp ON (ansatt_avvik.ansatt_nr = empp.position_id) ");
                sqlQuery.AppendFormat(" WHERE empp.department_id IN ({0}) AND (", string.Join(",", selectedDepartments));
            }
            else
            {
                sqlQuery.Append(" WHERE (");
            }
            using (var sqlInPartHelper = new SqlInPartHelper(transaction))
            {
                // Builds the ansatt_nr condition from all position ids in ansattListe. Unlike the
                // planned absence report, no check for an empty list is made first.
                string inPart = sqlInPartHelper.GetInPart(ansattListe.Values.Select(x => x.PositionId), "ansatt_nr");
                sqlQuery.Append(inPart);
                // Closes the employee group and opens the avviks_nr list, which sqlQuery2's first
                // parenthesis closes.
                sqlQuery.Append(") and avviks_nr in(");
                sqlQuery.Append(koderListe);
                sqlQuery.Append(sqlQuery2);
                // The first parameter binds the string "true" to the IsAllDayAbsence column, so
                // every deviation row reports itself as all-day. The rest repeat the named date
                // bounds of the overlap test.
                IDataParameter[] sqlParms = {
                    DataHelper.GetParameter("IsAllDayAbsence", "true"),
                    DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                    DataHelper.GetParameter("tilDato1", DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                    DataHelper.GetParameter("fraDato1", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    DataHelper.GetParameter("fraDato2", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    DataHelper.GetParameter("tilDato2", DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                    DataHelper.GetParameter("tilDato3", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                };
                try
                {
                    // Runs alone or within the caller's transaction, depending on whether one was
                    // passed.
                    ds = transaction == null ?
                        helper.ExecuteDataset(CommandType.Text, sqlQuery.ToString(), sqlParms) :
                        helper.ExecuteDataset(transaction, CommandType.Text, sqlQuery.ToString(), sqlParms);

                    ds.DataSetName = "FravaerRapport";
                    ds.Tables[0].TableName = "Fravaer";

                    // Lowercasing means consumers read the same fravaerrapport and fravaer element
                    // names as in the planned absence report, with values also in lowercase.
                    result.LoadXml(ds.GetXml().ToLower());
                }
                finally
                {
                    ds.Dispose();
                }
            }
            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// List report data for <see cref="RegistreringKorreksjon"/> from 
        /// <paramref name="fraDato"/> to and including <paramref name="tilDato"/>.
        /// </summary>
        /// <param name="fraDato">From DateTime</param>
        /// <param name="tilDato">To DateTime</param>
        /// <param name="ansattListe">EmployeeAssignmentCargoDictionaryList</param>
        /// <param name="selectedDepartments">List of selected department IDs (empty = no filtering)</param>
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>XML document with the report data.</returns>
        public XmlDocumentSerializable ListRegistreringKorreksjonRapport(
            DateTime fraDato,
            DateTime tilDato,
            EmployeeAssignmentCargoDictionaryList ansattListe,
            List<int> selectedDepartments,
            ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { fraDato, tilDato, ansattListe, selectedDepartments, transaction});
            XmlDocumentSerializable result = new XmlDocumentSerializable();

            // Its leading parenthesis closes the employee group. The date test is inclusive at
            // both ends: a correction dated exactly on tilDato is kept.
            string sqlQuery2 = ") AND korr_dato>=" + DataHelper.GetParameterName("fraDato") + " AND korr_dato<="
                + DataHelper.GetParameterName("tilDato") + " ORDER BY korr_dato";      
            DataSet ds = new DataSet("RegistreringKorreksjonRapport");
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // Selects both sides of each correction, the gm_ columns and the matching ny_ columns,
            // together with who made it and why. There are no aliases, so the lowercased XML uses
            // the raw column names.
            StringBuilder sqlQuery = new StringBuilder("SELECT korr_sekvensnummer, bruker_id, forrige_korr_nr, korr_type, korr_ansatt_nr, korr_dato,\r\n"
                + "                                                 gm_tid, gm_stempling_type, gm_stemp_kode, gm_stemp_fravaerskode, gm_stemp_ot_kode, gm_stemp_jobb_nr, gm_stemp_pfelt1,\r\n"
                + "                                                 gm_stemp_pfelt2, gm_stemp_pfelt3, gm_stemp_pfelt4, gm_stemp_pfelt5, gm_stemp_antall, gm_stemp_vrak, gm_stemp_skift_nr,\r\n"
                + "                                                 gm_stemp_retur_dato, gm_stemp_retur_tid, ny_tid, ny_stempling_type, ny_stemp_kode, ny_stemp_fravaerskode, ny_stemp_ot_kode,\r\n"
                + "                                                 ny_stemp_jobb_nr, ny_stemp_pfelt1, ny_stemp_pfelt2, ny_stemp_pfelt3, ny_stemp_pfelt4, ny_stemp_pfelt5, ny_stemp_antall,\r\n"
                + "                                                 ny_stemp_vrak, ny_stemp_skift_nr, ny_stemp_retur_dato, ny_stemp_retur_tid, korr_opprettet, aarsak, gm_var_tillegg, ny_var_tillegg,\r\n"
                + "                                                 gm_vt_antall, ny_vt_antall FROM stempling_korreksjon ");
            
            // Add department filter if departments are specified
            if (selectedDepartments != null && selectedDepartments.Count > 0)
            {
                // Joins on korr_ansatt_nr, the employee column of this table, rather than
                // ansatt_nr.
                sqlQuery.Append(" INNER JOIN employee_position empp ON (stempling_korreksjon.korr_ansatt_nr = empp.position_id) ");
                sqlQuery.AppendFormat(" WHERE empp.department_id IN ({0}) AND (", string.Join(",", selectedDepartments));
            }
            else
            {
                sqlQuery.Append(" WHERE (");
            }
            using (var sqlInPartHelper = new SqlInPartHelper(transaction))
            {
                // The IN condition targets korr_ansatt_nr, matching the join and the date columns
                // of stempling_korreksjon.
                string inPart = sqlInPartHelper.GetInPart(ansattListe.Values.Select(x => x.PositionId), "korr_ansatt_nr");
                sqlQuery.Append(inPart);
                // Unlike the two absence reports, there is no code list here, so sqlQuery2 follows
                // the employee condition directly.
                sqlQuery.Append(sqlQuery2);
                // Only two bounds are needed because korr_dato is compared once against each.
                IDataParameter[] sqlParms = {
                            DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                            DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                        };
                try
                {
                    ds = transaction == null ?
                        helper.ExecuteDataset(CommandType.Text, sqlQuery.ToString(), sqlParms) :
                        helper.ExecuteDataset(transaction, CommandType.Text, sqlQuery.ToString(), sqlParms);

                    // The renamed dataset and table give the XML the root
                    // registreringkorreksjonrapport and rows registreringkorreksjon after
                    // lowercasing.
                    ds.DataSetName = "RegistreringKorreksjonRapport";
                    ds.Tables[0].TableName = "RegistreringKorreksjon";

                    result.LoadXml(ds.GetXml().ToLower());
                }
                finally
                {
                    ds.Dispose();
                }
            }
            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// List report data for TilleggRegistreringerRapport from 
        /// <paramref name="fraDato"/> to and including <paramref name="tilDato"/>.
        /// </summary>
        /// <param name="fraDato">From DateTime</param>
        /// <param name="tilDato">To DateTime</param>
        /// <param name="ansattListe">EmployeeAssignmentCargoDictionaryList</param>
        /// <param name="selectedDepartments">List of selected department IDs (empty = no filtering)</param>
        /// <param name="tilleggListe">StringIdOgStringListe</param>
        /// <param name="monstring">bool</param>
        /// <param name="jobb">bool</param>
        /// <param name="ksted">bool</param>
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>DataSet with the report data.</returns>
        public DataSet ListTilleggRegistreringerRapport(
            DateTime fraDato,
            DateTime tilDato,
            EmployeeAssignmentCargoDictionaryList ansattListe,
            List<int> selectedDepartments,
            StringIdOgStringListe tilleggListe,
            bool monstring,
            bool jobb,
            bool ksted,
            ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { fraDato, tilDato, ansattListe, tilleggListe, monstring, jobb, ksted, transaction});
            XmlDocumentSerializable result = new XmlDocumentSerializable();
            // Replaced by the helper's dataset once the query runs. The returned DataSet is not
            // disposed here, so the caller owns it.
            DataSet retVal = new DataSet("TilleggRegistreringerRapport");
            List<IDataParameter> parms = new List<IDataParameter>();
            // Tracks whether a jobb_nr group has been opened. Later flags then join with OR, and a
            // single closing parenthesis is added at the end.
            bool start = false;
            IDataHelper helper = DataHelper.GetDataHelperObject();

            // Also returns the category number and its kategori_dager from the joined kategori
            // row. fradato and tildato appear twice, the second time under the aliases frakl and
            // tilkl.
            StringBuilder sqlQuery = new StringBuilder("SELECT deler_uttak.ansatt_nr,deler_uttak.dato,deler_uttak.jobb_nr,deler_uttak.del_nr,deler_uttak.deler_registrert,\r\n"
                + "                                                 deler_uttak.deler_uttak_antall,deler_uttak.deler_merk,deler_uttak.deler_uttak_bruker_id,");
            sqlQuery.Append("deler_uttak.deler_uttak_tasmed,deler_uttak.deler_uttak_belastes,deler_uttak.deler_uttak_monstr,deler_uttak.FraDato,deler_uttak.TilDato,\r\n"
                + "                                                 deler_uttak.Generelt,deler_uttak.fradato as frakl,deler_uttak.tildato as tilkl,kategori.kategori_nr,kategori.kategori_dager,\r\n"
                + "                                                 deler_uttak.country_code_id ");
            sqlQuery.Append(" FROM deler_uttak ");
            // The inner joins through deler to kategori drop any withdrawal whose part or category
            // row is missing.
            sqlQuery.Append(" INNER JOIN deler ON (deler_uttak.del_nr = deler.del_nr) ");
            sqlQuery.Append(" INNER JOIN kategori ON (deler.del_tildelt_kategori = kategori.kategori_nr) ");
            
            // Add department filter if departments are specified
            if (selectedDepartments != null && selectedDepartments.Count > 0)
            {
                sqlQuery.Append(" INNER JOIN employee_position empp ON (deler_uttak.ansatt_nr = empp.position_id) ");
                // Department ids are joined with commas into the IN list. The employee group
                // opened next is preceded by the visibility test on the category.
                sqlQuery.AppendFormat(" WHERE empp.department_id IN ({0})", string.Join(",", selectedDepartments));
                sqlQuery.Append(" AND kategori.kategori_vis=1 AND (");
            }
            else
            {
                // Without departments only visible categories (kategori_vis=1) are kept. The
                // parenthesis opened here is closed by the ") AND" in sqlQuery1.
                sqlQuery.Append(" WHERE kategori.kategori_vis=1 AND (");
            }
            // Unlike the other reports this tail starts with AND, not a closing parenthesis,
            // because sqlQuery1 closes the employee group. It is appended only after the optional
            // jobb_nr group.
            string sqlQuery2 = " AND deler_uttak.dato>=" + DataHelper.GetParameterName("fraDato") + " AND deler_uttak.dato<=" + DataHelper.GetParameterName("tilDato") + " ORDER BY deler_uttak.dato";
            using (var sqlInPartHelper = new SqlInPartHelper(transaction))
            {
                // The column is qualified with deler_uttak because kategori and deler are joined
                // into the same query.
                string inPart = sqlInPartHelper.GetInPart(ansattListe.Values.Select(x => x.PositionId), "deler_uttak.ansatt_nr");
                sqlQuery.Append(inPart);
                // Expands the keys of tilleggListe into the {0} of the template. The expanded text
                // comes back in Query and its parameters in Parameters, which are added to parms
                // below.
                QueryWithParameters expanded = SQLHelper.ExpandInClauseAndParameterList("deler_uttak.del_nr In({0})",
                                                                                        tilleggListe.Keys);

                // Closes the employee group, then ANDs in the del_nr list as its own group.
                string sqlQuery1 = string.Format(") AND ({0}) ", expanded.Query);
                sqlQuery.Append(sqlQuery1);
                parms.AddRange(expanded.Parameters);
                // The date parameters are added after the expanded IN parameters, and all are
                // bound by name, so their order in the list does not change the query.
                parms.Add(DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)));
                parms.Add(DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato)));
                // Each flag adds one jobb_nr sign test: monstring means jobb_nr=0, jobb means
                // greater than 0, ksted means less than 0. With monstring and ksted set, the
                // result is AND (deler_uttak.jobb_nr=0 OR deler_uttak.jobb_nr<0).
                if (monstring)
                {
                    sqlQuery.Append(" AND (deler_uttak.jobb_nr=0");
                    start = true;
                }
                // Continues the open group with OR, or opens it if monstring did not.
                if (jobb)
                {
                    if (start)
                    {
                        sqlQuery.Append(" OR deler_uttak.jobb_nr>0");
                    }
                    else
                    {
                        sqlQuery.Append(" AND (deler_uttak.jobb_nr>0");
                        start = true;
                    }
                }
                if (ksted)
                {
                    // When ksted is the only flag, the text brings its own closing parenthesis and
                    // start stays false, so no second one is added. With no flag set, no jobb_nr
                    // filter is applied at all.
                    sqlQuery.Append(start ? " OR deler_uttak.jobb_nr<0" : " AND (deler_uttak.jobb_nr<0)");
                }
                // Closes the OR group only when one of the first two flags opened it.
                if (start)
                {
                    sqlQuery.Append(")");
                }

                sqlQuery.Append(sqlQuery2);
                // The full parameter list, including the expanded del_nr parameters, goes to the
                // command, which runs on the caller's transaction when one is given.
                retVal = transaction == null ?
                    helper.ExecuteDataset(CommandType.Text, sqlQuery.ToString(), parms.ToArray()) :
                    helper.ExecuteDataset(transaction, CommandType.Text, sqlQuery.ToString(), parms.ToArray());
                // Renames the dataset and its first table so callers can find the rows under
                // TilleggRegistreringer.
                retVal.DataSetName = "TilleggRegistreringerRapport";
                retVal.Tables[0].TableName = "TilleggRegistreringer";
            }
            _log.TraceExit(result);
            return retVal;
        }

        /// <summary>
        /// Lists the calculation extras report.
        /// </summary>
        /// <param name="positionsList">The person id list.</param>
        /// <param name="dates">The dates.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>List of DagligResultatTabellCargo</returns>
        public List<DagligResultatTabellCargo> ListCalculationExtrasReport(
            EmployeeAssignmentCargoDictionaryList positionsList,
            DateTimeInterval dates,
            ITransactionHelper? transaction)
        {
            _log.TraceEntry(new object[] { positionsList, dates, transaction});
            List<DagligResultatTabellCargo> retVal = new List<DagligResultatTabellCargo>();
            IDataReader? reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();

            // The {0} slot takes the employee condition. BETWEEN makes both dates inclusive. A
            // category passes if it lies in the fixed 100–200 range, or if it is above 1999 and
            // its kategori_type is tillegg. Only visible categories are kept. Rows come out
            // ordered by employee, then date, then category.
            string baseSql =
                "SELECT daglig_resultat.ansatt_nr,daglig_resultat.dato,daglig_resultat.jobb_nr,daglig_resultat.kategori_nr,daglig_resultat_inn,daglig_resultat_resultat,daglig_resultat_korreksjon,\r\n"
                + "                            daglig_resultat_ut,daglig_resultat_resultat_min,daglig_resultat_dager,daglig_resultat_godkjent,daglig_resultat_overfort,korrigert_resultat,korrigert_resultat_min,\r\n"
                + "                            korrigert_resultat_dager,daglig_resultat_inn_dager,daglig_resultat_ut_dager,korr_type_nr,daglig_resultat_kommer_fra,fakturatekst,is_locked, ok_by, ok_date, is_ok\r\n"
                + "                            FROM daglig_resultat\r\n"
                + "                            INNER JOIN kategori ON (daglig_resultat.kategori_nr=kategori.kategori_nr)\r\n"
                + "                            WHERE ({0})\r\n"
                + "                            AND dato between " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + "\r\n"
                + "                            AND ((daglig_resultat.kategori_nr >= " + DataHelper.GetParameterName("KAT_TILLEGG_FAST_FRA") + " AND daglig_resultat.kategori_nr <= "
                + DataHelper.GetParameterName("KAT_TILLEGG_FAST_TIL") + ") OR (daglig_resultat.kategori_nr > "
                + DataHelper.GetParameterName("KAT_FRAVAER_TIL") + " and kategori.kategori_type = "
                + DataHelper.GetParameterName("tillegg") + "))\r\n"
                + "                            AND kategori_vis = 1\r\n"
                + "                            ORDER BY daglig_resultat.ansatt_nr,dato,daglig_resultat.kategori_nr";

            using (var sqlInPartHelper = new SqlInPartHelper(transaction))
            {
                // Builds the IN condition for every position id in positionsList on the qualified
                // ansatt_nr column, since kategori is joined.
                string inPart = sqlInPartHelper.GetInPart(positionsList.Values.Select(x => x.PositionId), "daglig_resultat.ansatt_nr");
                // Substitutes the condition into {0}. string.Format leaves the other text as is,
                // because baseSql contains no other braces.
                string sql = string.Format(baseSql, inPart);

                try
                {
                    // The dates are bound as DateTime values directly, not through
                    // DateTime2dbDateTimeFormat. For example, category 150 passes whatever its
                    // type, category 2000 passes only when its type is tillegg, and category 500
                    // fails both tests.
                    IDataParameter[] sqlParms =
                    { DataHelper.GetParameter("Start", dates.Start),
                        DataHelper.GetParameter("End", dates.End),
                        DataHelper.GetParameter("KAT_TILLEGG_FAST_FRA", 100),
                        DataHelper.GetParameter("KAT_TILLEGG_FAST_TIL", 200),
                        DataHelper.GetParameter("KAT_FRAVAER_TIL", 1999),
                        DataHelper.GetParameter("tillegg", KategoriTypeEnum.tillegg)};
                    // Runs on the caller's transaction when one is given. The reader must stay
                    // open until the loop below has finished.
                    reader = transaction == null ?
                        helper.ExecuteReader(CommandType.Text, sql, sqlParms) :
                        helper.ExecuteReader(transaction, CommandType.Text, sql, sqlParms);
                    // The wrapper is built once over the reader, and its properties are read after
                    // each successful Read, so each cargo is filled from the current row.
                    DagligResultatTabellReader? dagligResultatTabellListReader = new DagligResultatTabellReader(reader);
                    // Adds one DagligResultatTabellCargo per row in query order. An empty result
                    // gives an empty list, not null.
                    while (reader.Read())
                    {
                        retVal.Add(new DagligResultatTabellCargo(dagligResultatTabellListReader.AnsattNr,
                            dagligResultatTabellListReader.Dato,
                            dagligResultatTabellListReader.JobbNr,
                            dagligResultatTabellListReader.KategoriNr,
                            dagligResultatTabellListReader.DagligResultatInn,
                            dagligResultatTabellListReader.DagligResultatResultat,
                            dagligResultatTabellListReader.DagligResultatKorreksjon,
                            dagligResultatTabellListReader.DagligResultatUt,
                            dagligResultatTabellListReader.DagligResultatResultatMin,
                            dagligResultatTabellListReader.DagligResultatDager,
                            dagligResultatTabellListReader.DagligResultatGodkjent,
                            dagligResultatTabellListReader.DagligResultatOverfort,
                            dagligResultatTabellListReader.KorrigertResultat,
                            dagligResultatTabellListReader.KorrigertResultatMin,
                            dagligResultatTabellListReader.KorrigertResultatDager,
                            dagligResultatTabellListReader.DagligResultatInnDager,
                            dagligResultatTabellListReader.DagligResultatUtDager, 
                            dagligResultatTabellListReader.KorrTypeNr,
                            dagligResultatTabellListReader.DagligResultatKommerFra,
                            dagligResultatTabellListReader.FakturaTekst,
                            dagligResultatTabellListReader.IsLocked,
                            dagligResultatTabellListReader.OkBy,
                            dagligResultatTabellListReader.OkDate,
                            dagligResultatTabellListReader.IsOk
                        ));
                    }
                }
                finally
                {
                    // Closes the reader in the finally block, so it is closed even when a row
                    // fails to convert. It is closed before the SqlInPartHelper is disposed at the
                    // end of the using block.
                    if (reader != null)
                        reader.Close();
                }
            }
            _log.TraceExit(retVal);
            // The list keeps the query's order: by employee, date and category.
            return retVal;
        }
    }
}
