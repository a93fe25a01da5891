/*
 * Reads and writes an employee's personal projects (PersonligProsjekt), their dated results
 * (PersonligProsjektResultat), the jobb entries linked through AnsattFordelingsvalgJobb, and
 * daglig_resultat rows. Each method builds SQL text with placeholders from
 * DataHelper.GetParameterName, binds values with DataHelper.GetParameter, gets an IDataHelper and
 * runs the command on its own or inside the given ITransactionHelper, so a caller can group
 * several calls into one unit of work. Read methods walk an IDataReader through a reader wrapper
 * into cargo lists and close the reader in finally. Flag changes come in pairs: the ...ToDefault
 * methods clear SystemTray or Valgt for every row of the employee, and the ...Value methods set it
 * only for listed numbers, so replacing a selection means calling the reset first, best on the
 * same transaction.
 */
using SupportLibrary.Data;
using System.Data;
using System.Data.Common;
using SupportLibrary.Exceptions;
using Calmeria.Cargo;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Prosjekt;
using Calmeria.DataAccess.Felles;
using System;
using System.Collections.Generic;
using SupportLibrary.Logging;


namespace Calmeria.DataAccess.Prosjekt
{
    /// <summary>
    /// Holds no per-instance state; every method gets its own IDataHelper per call and receives
    /// everything else through its parameters.
    /// </summary>
    public class PersonalProjectSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Shared by all instances. Each method calls TraceEntry first and TraceExit only on normal
        /// return, so a thrown exception leaves an entry without a matching exit in the trace.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(PersonalProjectSqlDB));
        public PersonalProjectSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Returns one mixed list for the employee: personal projects marked Valgt = 1 together
        /// with the jobb entries marked SystemTray = 1. IsMainProject tells the two kinds apart.
        /// </summary>
        public List<ActiveProjectCargo> ListActiveProjects(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            IDataReader reader = null;
            List<ActiveProjectCargo> retVal = new List<ActiveProjectCargo>();

            // Both halves of the UNION must return five columns in the same order, and the result
            // takes its column names from the first select. Jobb rows therefore arrive with
            // ProsjektNr null, jobb_nr in the HovedProsjektNr column and IsMainProject 1, while
            // personal projects carry 0. Because the union has no ALL, identical rows are returned
            // once. The same employee number needs two placeholders because each appears once in
            // the text.
            string sql = "select ProsjektNr,Navn ,HovedProsjektNr,AnsattNr,0 as IsMainProject from PersonligProsjekt where Valgt = 1 and AnsattNr = " + DataHelper.GetParameterName("ansattNr")
                       + " union select null,jb.jobb_navn,jb.jobb_nr,ansatt_nr, 1 from jobb JB inner join AnsattFordelingsvalgJobb AFJB on AFJB.jobb_nr = JB.jobb_nr where SystemTray = 1 and AFJB.ansatt_nr = "
                       + DataHelper.GetParameterName("ansattNr1");

            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();

                // Both parameters carry the same ansattNr and are bound as BigInt to match the
                // long argument.
                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("ansattNr", ansattNr, GeneralDbType.BigInt), DataHelper.GetParameter("ansattNr1", ansattNr, GeneralDbType.BigInt) };
                // A null transaction runs the query on its own. Otherwise it joins the caller's
                // transaction, and commit or rollback stays with the caller.
                reader = transaction == null ?
                             helper.ExecuteReader(CommandType.Text, sql, parameters) :
                             helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                // The wrapper is built once over the reader. Its properties read whichever row the
                // last Read() moved to, so a property must only be read inside the loop.
                var ar = new ActiveProjectReader(reader);

                while (reader.Read())
                {

                    ActiveProjectCargo cargo = new ActiveProjectCargo()
                    {
                        AnsattNr = ar.AnsattNr,
                        HovedProsjektNr = ar.HovedProsjektNr,
                        IsMainProject = ar.IsMainProject,
                        Navn = ar.Navn,
                        ProsjektNr = ar.ProsjektNr,
                    };
                    retVal.Add(cargo);
                }

            }
            catch (Exception exc)
            {

                // Not expected to happen, and also not really necessary for user to know. 
                throw new CouldNotFetchDataException("Error while selecting My active projects: ", exc);
            }
            finally
            {
                // The reader is still null when ExecuteReader itself threw. In every other case it
                // is closed here, whether the loop finished or failed.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(retVal);

            return retVal;
        }

        /// <summary>
        /// Returns -1 when no row exists for this project, employee and date, so callers can tell
        /// "no row" apart from a stored value. A row whose Resultat is NULL gives 0.
        /// </summary>
        public double GetPersonalProjectHourForDate(int prosjektNr, long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(prosjektNr, ansattNr, dato, transaction);
            double retVal;
            string sql = "SELECT Resultat FROM PersonligProsjektResultat WHERE ProsjektNr = " + DataHelper.GetParameterName("prosjektNr") + " and AnsattNr = " + DataHelper.GetParameterName("ansattNr") + " and Dato = " + DataHelper.GetParameterName("dato");

            try
            {

                // Only ansattNr gets an explicit BigInt type. The int project number and the date
                // take whatever type GetParameter picks for their values.
                IDataParameter[] parameters = new IDataParameter[]{
                        DataHelper.GetParameter("prosjektNr", prosjektNr),
                        DataHelper.GetParameter("ansattNr", ansattNr, GeneralDbType.BigInt),
                        DataHelper.GetParameter("dato", dato) 
                      
                    };

                IDataHelper helper = DataHelper.GetDataHelperObject();

                object retValObj = transaction == null ?
                                        helper.ExecuteScalar(CommandType.Text, sql, parameters) :
                                        helper.ExecuteScalar(transaction, CommandType.Text, sql, parameters);

                retVal = retValObj == null ? -1 : retValObj == DBNull.Value ? 0 : Convert.ToDouble(retValObj);
            }
            catch (DbException exc)
            {

                throw new CouldNotFetchDataException("Unable to retrieve AllocateHours for Personal project", exc);
            }
            Log.TraceExit(retVal);
            return retVal;

        }

        /// <summary>
        /// Inserts one result row without checking whether one already exists for the same project,
        /// employee and date. When GetPersonalProjectHourForDate returns something other than -1,
        /// UpdateAllocateHoursToPersonalProject is the matching call.
        /// </summary>
        public void AddAllocateHoursToPersonalProject(PersonalProjectResultsCargo personligProsjektResultatCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(personligProsjektResultatCargo, transaction);

            string sql = "INSERT INTO PersonligProsjektResultat (ProsjektNr,AnsattNr,Dato,Resultat) VALUES (" + DataHelper.GetParameterName("ProsjektNr") + "," + DataHelper.GetParameterName("ansattNr") + ","
                                                  + DataHelper.GetParameterName("Dato") + "," + DataHelper.GetParameterName("Resultat") + ")";
            try
            {

                IDataParameter[] parameters = new IDataParameter[]{
                        DataHelper.GetParameter("ProsjektNr", personligProsjektResultatCargo.ProsjektNr),
                        DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt), 
                        DataHelper.GetParameter("Dato", personligProsjektResultatCargo.Dato),
                        DataHelper.GetParameter("Resultat", DataHelper.DoubleMinToDBNull(personligProsjektResultatCargo.Resultat))
                    };

                // Index 1 is the ansattNr entry above. Reordering the array without changing this
                // index would put the employee number into the wrong parameter.
                parameters[1].Value = personligProsjektResultatCargo.AnsattNr;

                IDataHelper helper = DataHelper.GetDataHelperObject();

                if (transaction == null)
                {
                    helper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while inserting data into PersonligProsjektResultat", exc);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Overwrites Resultat on an existing row. It requires the row to be there: zero affected
        /// rows is reported as a save failure.
        /// </summary>
        public void UpdateAllocateHoursToPersonalProject(PersonalProjectResultsCargo personligProsjektResultatCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(personligProsjektResultatCargo, transaction);

            string sql = "UPDATE PersonligProsjektResultat SET Resultat=" + DataHelper.GetParameterName("Resultat") + " WHERE ProsjektNr = " + DataHelper.GetParameterName("ProsjektNr") + " and AnsattNr = " + DataHelper.GetParameterName("ansattNr") + " and Dato = " + DataHelper.GetParameterName("Dato");
            int retVal;
            try
            {

                IDataParameter[] parameters = new IDataParameter[]{
                        DataHelper.GetParameter("Resultat", DataHelper.DoubleMinToDBNull(personligProsjektResultatCargo.Resultat)),
                        DataHelper.GetParameter("ProsjektNr", personligProsjektResultatCargo.ProsjektNr),
                        DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt), 
                        DataHelper.GetParameter("Dato", personligProsjektResultatCargo.Dato)
                    };

                // Index 2 is the ansattNr entry in the array above and must move with it.
                parameters[2].Value = personligProsjektResultatCargo.AnsattNr;

                IDataHelper helper = DataHelper.GetDataHelperObject();

                retVal = (transaction == null) ?
                             helper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                             helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while updating data into PersonligProsjektResultat", exc);
            }

            // This check sits outside the try, so CouldNotSaveDataException reaches the caller as
            // is instead of being rewrapped by the catch above.
            if (retVal == 0)
            {
                throw new CouldNotSaveDataException(string.Format("Lagre PersonligProsjektResultat tabell feilet: Ansattnr={0}", personligProsjektResultatCargo.AnsattNr));
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Writes the daily result for one employee, date and jobb number. Only DbException is
        /// caught, so any other exception passes through unwrapped.
        /// </summary>
        public void UpdateAllocateHoursForMainProject(DagligResultatTabellCargo dagligResultatTabellCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(dagligResultatTabellCargo, transaction);

            string sql = "UPDATE daglig_resultat SET daglig_resultat_resultat=" + DataHelper.GetParameterName("DagligResultatResultat") + " WHERE ansatt_nr=" + DataHelper.GetParameterName("ansattNr")
                         + " and dato=" + DataHelper.GetParameterName("Dato") + " and jobb_nr=" + DataHelper.GetParameterName("JobbNr");
            int retVal;
            try
            {

                IDataParameter[] parameters = new IDataParameter[]{
                        DataHelper.GetParameter("DagligResultatResultat", DataHelper.DoubleMinToDBNull(dagligResultatTabellCargo.DagligResultatResultat)),
                        DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt), 
                        DataHelper.GetParameter("Dato", DataHelper.EmptyDateTime2Null(dagligResultatTabellCargo.Dato)),
                        DataHelper.GetParameter("JobbNr", DataHelper.DecimalMin2dcnull (dagligResultatTabellCargo.JobbNr))
                    };


                // Index 1 is the ansattNr entry, which was created with a type only.
                parameters[1].Value = dagligResultatTabellCargo.AnsattNr;

                IDataHelper helper = DataHelper.GetDataHelperObject();

                retVal = transaction == null ?
                             helper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                           :
                             helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (DbException exc)
            {
                throw new CouldNotSaveDataException($"Lagre daglig_resultat tabell feilet: Ansattnr={dagligResultatTabellCargo.AnsattNr}{exc.Message}", exc);

            }

            // Zero matched rows means no daglig_resultat row exists for this employee, date and
            // jobb. That is raised as a save failure, since this method never inserts.
            if (retVal == 0)
            {
                throw new CouldNotSaveDataException($"Lagre daglig_resultat tabell feilet: Ansattnr={dagligResultatTabellCargo.AnsattNr}");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Lists every jobb linked to the employee in AnsattFordelingsvalgJobb, whatever its
        /// SystemTray value, and returns the flag with each entry. ListActiveProjects, by contrast,
        /// keeps only entries where the flag is 1.
        /// </summary>
        public List<MainProjectCargo> ListMainProject(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            IDataReader reader = null;
            var retVal = new List<MainProjectCargo>();


            string sql = "select jb.jobb_navn as Navn, jb.jobb_nr as MainprosjektNr, AFJB.SystemTray from jobb JB inner join AnsattFordelingsvalgJobb AFJB on AFJB.jobb_nr = JB.jobb_nr where AFJB.ansatt_nr = "
                       + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();

                // Unlike the other methods, this parameter gets no explicit BigInt type, so its
                // database type comes from the long value alone.
                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("ansattNr", ansattNr) };
                reader = transaction == null ?
                             helper.ExecuteReader(CommandType.Text, sql, parameters) :
                             helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                var ar = new MainProjectReader(reader);
                while (reader.Read())
                {

                    var cargo = new MainProjectCargo()
                    {
                        MainProsjektNr = ar.MainprosjektNr,
                        Navn = ar.Navn,
                        SystemTray = ar.SystemTray
                    };


                    retVal.Add(cargo);
                }

            }
            catch (Exception exc)
            {

                // Not expected to happen, and also not really necessary for user to know. 
                throw new CouldNotFetchDataException("Error while selecting Main project list: ", exc);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(retVal);

            return retVal;
        }

        /// <summary>
        /// Returns all personal projects of the employee, whether Valgt is set or not. The Valgt
        /// column lets the caller show the current selection.
        /// </summary>
        public List<PersonalProjectCargo> ListPersonalProject(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            IDataReader reader = null;
            var retVal = new List<PersonalProjectCargo>();

            string sql = "select ProsjektNr,Navn,HovedProsjektNr,Valgt,AnsattNr from PersonligProsjekt where AnsattNr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt) };
                // The value is assigned after creation because this GetParameter overload takes
                // only the type.
                parameters[0].Value = ansattNr;
                reader = transaction == null ?
                             helper.ExecuteReader(CommandType.Text, sql, parameters) :
                             helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                var ar = new PersonalProjectReader(reader);
                while (reader.Read())
                {

                    var cargo = new PersonalProjectCargo

                    {
                        AnsattNr = ar.AnsattNr,
                        HovedProsjektNr = ar.HovedProsjektNr,
                        Navn = ar.Navn,
                        ProsjektNr = ar.ProsjektNr,
                        Valgt = ar.Valgt,
                    };

                    retVal.Add(cargo);
                }

            }
            catch (Exception exc)
            {

                // Not expected to happen, and also not really necessary for user to know. 
                throw new CouldNotFetchDataException("Error while selecting Export Type Recurrence Pattern setup: ", exc);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(retVal);

            return retVal;
        }

        /// <summary>
        /// Clears SystemTray on every jobb link of the employee. Zero affected rows is not an error
        /// here; the count is only traced.
        /// </summary>
        public void UpdateSystemTrayToDefault(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            string sql = "UPDATE AnsattFordelingsvalgJobb set SystemTray = 0 where ansatt_nr = " + DataHelper.GetParameterName("ansattNr");
            int retVal;
            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt) };
                parameters[0].Value = ansattNr;

                retVal = transaction == null ?
                               helper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                               helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while updating system tray value to 0 in AnsattFordelingsvalgJobb: ", exc);
            }
            Log.TraceExit(retVal);
        }

        /// <summary>
        /// Sets SystemTray = 1 only for the listed jobb numbers. Other rows of the employee keep
        /// their value, so replacing the tray selection needs UpdateSystemTrayToDefault first.
        /// </summary>
        public void UpdateSystemTrayValue(long ansattNr, IEnumerable<long> jobbNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, jobbNrList, transaction);
            string inClause = SQLHelper.ExpandInClause("jobb_nr IN ({0})", jobbNrList, 1000);
            // The parentheses around the expanded clause keep any OR it contains bound under the
            // AND with ansatt_nr. Without them, rows of other employees could be matched.
            string sql = "UPDATE AnsattFordelingsvalgJobb set SystemTray = 1 where ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + " and (" + inClause + ")";
            int retVal;
            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt) };
                parameters[0].Value = ansattNr;

                retVal = transaction == null ?
                               helper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                               helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while updating system tray value in AnsattFordelingsvalgJobb: ", exc);
            }
            Log.TraceExit(retVal);
        }

        /// <summary>
        /// Clears Valgt on every personal project of the employee. Zero rows is not treated as an
        /// error.
        /// </summary>
        public void UpdateValgtToDefault(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            string sql = "UPDATE PersonligProsjekt set Valgt = 0 where AnsattNr = " + DataHelper.GetParameterName("ansattNr");
            int retVal;
            try
            {

                IDataHelper helper = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt) };
                parameters[0].Value = ansattNr;

                retVal = transaction == null ?
                               helper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                               helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while updating Valgt value to 0 in PersonligProsjekt: " , exc);
            }
            Log.TraceExit(retVal);
        }

        /// <summary>
        /// Sets Valgt = 1 only for the listed project numbers. Other projects keep their flag, so
        /// UpdateValgtToDefault must come first when the list is meant to be the whole selection.
        /// </summary>
        public void UpdateValgtValue(long ansattNr, IEnumerable<int> prosjektNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, prosjektNrList, transaction);
            // The project numbers are written into the SQL text as a comma-separated list, while
            // only ansattNr is bound as a parameter.
            string sql = $"UPDATE PersonligProsjekt set Valgt = 1 where AnsattNr = " + DataHelper.GetParameterName("ansattNr") +
                $" and ProsjektNr in ({Hjelper.ReturnerListeSomCSV(prosjektNrList)})";
            int retVal;

            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt) };
                parameters[0].Value = ansattNr;

                retVal = transaction == null ?
                               helper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                               helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while updating Valgt value in PersonligProsjekt: ", exc);
            }
            Log.TraceExit(retVal);
        }

        /// <summary>
        /// Inserts a new personal project without a ProsjektNr column, so the number comes from the
        /// database side and is not read back to the cargo here. The bool Valgt is stored through
        /// Bool2Int.
        /// </summary>
        public void NewPersonligProsjekt(PersonalProjectCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            int retVal;
            string sql = "INSERT INTO PersonligProsjekt(Navn,HovedProsjektNr,Valgt,AnsattNr) VALUES (" + DataHelper.GetParameterName("Navn") + ","
                                                  + DataHelper.GetParameterName("HovedProsjektNr") + "," + DataHelper.GetParameterName("Valgt") + "," + DataHelper.GetParameterName("ansattNr") + ")";

            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[]{
                        DataHelper.GetParameter("Navn", cargo.Navn),
                        DataHelper.GetParameter("HovedProsjektNr", cargo.HovedProsjektNr), 
                        DataHelper.GetParameter("Valgt", DataHelper.Bool2Int(cargo.Valgt)),
                        DataHelper.GetParameter("ansattNr", cargo.AnsattNr, GeneralDbType.BigInt)
                    };

                if (transaction == null)
                {

                    retVal = helper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {

                    retVal = helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }

            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while inserting PersonligProsjekt: ", exc);
            }
            Log.TraceExit(retVal);
        }

        /// <summary>
        /// Returns the number of deleted rows: 0 when the employee has no project with that number,
        /// which raises no exception. The AnsattNr filter limits the delete to the employee's own
        /// rows. Dated rows in PersonligProsjektResultat are left alone;
        /// DeletePersonligProsjektResultat removes those.
        /// </summary>
        public int DeletePersonligProsjekt(long ansattNr, int prosjektNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            int retVal;
            string sql = "delete from PersonligProsjekt where AnsattNr = " + DataHelper.GetParameterName("ansattNr") + " and ProsjektNr = " + DataHelper.GetParameterName("prosjektNr");
            try
            {

                IDataHelper helper = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt),
                                                       DataHelper.GetParameter("prosjektNr", prosjektNr)
                                                     };

                parameters[0].Value = ansattNr;

                retVal = transaction == null ?
                               helper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                               helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while Deleting from PersonligProsjekt: ", exc);
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Removes every dated result of one project for the employee. The affected count is only
        /// traced, and zero rows is not an error.
        /// </summary>
        public void DeletePersonligProsjektResultat(long ansattNr, int prosjektNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            int retVal;
            string sql = "delete from PersonligProsjektResultat where AnsattNr = " + DataHelper.GetParameterName("ansattNr") + " and ProsjektNr = " + DataHelper.GetParameterName("prosjektNr");
            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt),
                                                       DataHelper.GetParameter("prosjektNr", prosjektNr)
                                                     };

                parameters[0].Value = ansattNr;

                retVal = transaction == null ?
                               helper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                               helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while Deleting from PersonligProsjektResultat: ", exc);
            }
            Log.TraceExit(retVal);
        }

        /// <summary>
        /// Changes only HovedProsjektNr of the project identified by employee and project number. A
        /// project that does not match updates zero rows without an error.
        /// </summary>
        public void UpdatePersonligProsjektWithMainProject(PersonalProjectCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            int retVal;

            string sql = "UPDATE PersonligProsjekt set HovedProsjektNr = " + DataHelper.GetParameterName("HovedProsjektNr") + " where AnsattNr = " + DataHelper.GetParameterName("ansattNr")
                                                       + " and ProsjektNr = " + DataHelper.GetParameterName("ProsjektNr");

            try
            {

                IDataHelper helper = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[]{
                        DataHelper.GetParameter("HovedProsjektNr", cargo.HovedProsjektNr), 
                        DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt),
                        DataHelper.GetParameter("ProsjektNr", cargo.ProsjektNr)
                    };

                // Index 1 is the ansattNr entry in the array above.
                parameters[1].Value = cargo.AnsattNr;

                retVal = transaction == null ?
                              helper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                              helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            }
            catch (Exception exc)
            {

                throw new CouldNotFetchDataException("Error while updating Valgt value in PersonligProsjekt: ", exc);
            }
            Log.TraceExit(retVal);
        }

    }
}
