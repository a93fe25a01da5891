/*
 * Reads and writes calculation-extra rows, schema series (number ranges of calculation forms), the
 * assignment of series to users, and a planned-hours total for employees. Every method follows the
 * same pattern. It gets an IDataHelper, builds SQL whose placeholders come from
 * DataHelper.GetParameterName, and binds values by the same names through DataHelper.GetParameter.
 * It runs the statement alone when the transaction is null and inside the caller's transaction
 * otherwise. Readers are closed in finally blocks, and several methods wrap failures in typed
 * exceptions that carry a resource key. The long ID returned by NewSchemaSeries is the key that
 * CheckIfSchemaSeriesIsInUse, UpdateSchemaSeries and DeleteSchemaSeries take.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Handles ADO.Net Calls for Working Scheme/Calculation Scheme
    /// </summary>
    /// <include file='../../../Calmeria.DataAccess.xml' path='doc/class[@name="SchemaSqlDB"]/*' />
    public partial class BeregningskjemaSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Update Schemaextra for the specified Schema
        /// </summary>
        /// <param name="calculationExtraCargo"></param>
        /// <param name="transaction"></param>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="UpdateCalculationExtraForCalculationForms"]/*' />
        public void UpdateCalculationExtraForCalculationForms(CalculationExtrasCargo calculationExtraCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationExtraCargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Overwrites every listed column of the ber_tillegg row selected by
            // CalculationExtrasID, so a caller must supply the full set of values, not only the
            // changed ones. Each placeholder here needs a GetParameter entry of the same name in
            // the array below, or it is left unbound.
            string SQLCommand = "UPDATE ber_tillegg " +
                                "  SET ber_till_navn =" + DataHelper.GetParameterName("CalculationExtraNewName") +
                                ",kategori_nr = " + DataHelper.GetParameterName("CategoryNr") +
                                ",ber_till_param_1 =" + DataHelper.GetParameterName("CalculationExtraParam1") +
                                ",ber_till_param_2 = " + DataHelper.GetParameterName("CalculationExtraParam2") +
                                ",ber_till_param_5 = " + DataHelper.GetParameterName("CalculationExtraParam5") +
                                ",ber_till_fra_klokke_1 =" + DataHelper.GetParameterName("CalculationExtraFromTime1") +
                                ",ber_till_til_klokke_1 =" + DataHelper.GetParameterName("CalculationExtraToTime1") +
                                ",ber_till_fra_klokke_2 =" + DataHelper.GetParameterName("CalculationExtraFromTime2") +
                                ",ber_till_til_klokke_2 =" + DataHelper.GetParameterName("CalculationExtraToTime2") +
                                ",ber_till_fra_klokke_3 = " + DataHelper.GetParameterName("CalculationExtraFromTime3") +
                                ",ber_till_til_klokke_3 = " + DataHelper.GetParameterName("CalculationExtraToTime3") +
                                ",ber_till_fra_klokke_4 = " + DataHelper.GetParameterName("CalculationExtraFromTime4") +
                                ",ber_till_til_klokke_4 = " + DataHelper.GetParameterName("CalculationExtraToTime4") +
                                ",ber_till_fra_klokke_5 = " + DataHelper.GetParameterName("CalculationExtraFromTime5") +
                                ",ber_till_til_klokke_5 = " + DataHelper.GetParameterName("CalculationExtraToTime5") +
                                ",ber_till_dagnr_1 = " + DataHelper.GetParameterName("CalculationExtraDayNr1") +
                                ",ber_till_dagnr_2 = " + DataHelper.GetParameterName("CalculationExtraDayNr2") +
                                ",ber_till_dagnr_3 = " + DataHelper.GetParameterName("CalculationExtraDayNr3") +
                                ",ber_till_dagnr_4 = " + DataHelper.GetParameterName("CalculationExtraDayNr4") +
                                ",ber_till_dagnr_5 = " + DataHelper.GetParameterName("CalculationExtraDayNr5") +
                                ",ber_till_alle = " + DataHelper.GetParameterName("CalculationExtraAll") +
                                ",ber_till_dagtype = " + DataHelper.GetParameterName("CalculationExtraDayType") +
                                ",ber_till_mandag = " + DataHelper.GetParameterName("CalculationExtraMonday") +
                                ",ber_till_tirsdag =" + DataHelper.GetParameterName("CalculationExtraTuesday") +
                                ",ber_till_onsdag = " + DataHelper.GetParameterName("CalculationExtraWednesday") +
                                ",ber_till_torsdag =" + DataHelper.GetParameterName("CalculationExtraThursday") +
                                ",ber_till_fredag = " + DataHelper.GetParameterName("CalculationExtraFriday") +
                                ",ber_till_lordag = " + DataHelper.GetParameterName("CalculationExtraSaturday") +
                                ",ber_till_sondag = " + DataHelper.GetParameterName("CalculationExtraSunday") +
                                ",erstatt_kategori_nr = " + DataHelper.GetParameterName("ReplacedCategoryNr") +
                                " WHERE    CalculationExtrasID = " + DataHelper.GetParameterName("CalculationExtrasID");

            try
            {
                // Each cargo value passes through the DataHelper conversion for its type (string,
                // int, double or DateTime) before binding. The row key CalculationExtrasID is
                // bound unconverted.
                IDataParameter[] @params = new IDataParameter[]
                        {
                            DataHelper.GetParameter("CalculationExtraNewName", DataHelper.EmptyString2Null(calculationExtraCargo.CalculationExtraNewName)),
                            DataHelper.GetParameter("CategoryNr", DataHelper.IntMin2inull(calculationExtraCargo.CategoryNr)),
                            DataHelper.GetParameter("CalculationExtraParam1", DataHelper.DoubleMinToDBNull(calculationExtraCargo.CalculationExtraParam1)),
                            DataHelper.GetParameter("CalculationExtraParam2", DataHelper.DoubleMinToDBNull(calculationExtraCargo.CalculationExtraParam2)),
                            DataHelper.GetParameter("CalculationExtraParam5", DataHelper.DoubleMinToDBNull(calculationExtraCargo.CalculationExtraParam5)),
                            DataHelper.GetParameter("CalculationExtraFromTime1", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraFromTime1)),
                            DataHelper.GetParameter("CalculationExtraToTime1", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraToTime1)),
                            DataHelper.GetParameter("CalculationExtraFromTime2", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraFromTime2)),
                            DataHelper.GetParameter("CalculationExtraToTime2", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraToTime2)),
                            DataHelper.GetParameter("CalculationExtraFromTime3", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraFromTime3)),
                            DataHelper.GetParameter("CalculationExtraToTime3", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraToTime3)),
                            DataHelper.GetParameter("CalculationExtraFromTime4", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraFromTime4)),
                            DataHelper.GetParameter("CalculationExtraToTime4", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraToTime4)),
                            DataHelper.GetParameter("CalculationExtraFromTime5", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraFromTime5)),
                            DataHelper.GetParameter("CalculationExtraToTime5", DataHelper.EmptyDateTime2Null(calculationExtraCargo.CalculationExtraToTime5)),
                            DataHelper.GetParameter("CalculationExtraDayNr1", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraDayNr1)),
                            DataHelper.GetParameter("CalculationExtraDayNr2", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraDayNr2)),
                            DataHelper.GetParameter("CalculationExtraDayNr3", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraDayNr3)),
                            DataHelper.GetParameter("CalculationExtraDayNr4", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraDayNr4)),
                            DataHelper.GetParameter("CalculationExtraDayNr5", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraDayNr5)),
                            DataHelper.GetParameter("CalculationExtraAll", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraAll)),
                            DataHelper.GetParameter("CalculationExtraDayType", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraDayType)),
                            DataHelper.GetParameter("CalculationExtraMonday", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraMonday)),
                            DataHelper.GetParameter("CalculationExtraTuesday", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraTuesday)),
                            DataHelper.GetParameter("CalculationExtraWednesday", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraWednesday)),
                            DataHelper.GetParameter("CalculationExtraThursday", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraThursday)),
                            DataHelper.GetParameter("CalculationExtraFriday", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraFriday)),
                            DataHelper.GetParameter("CalculationExtraSaturday", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraSaturday)),
                            DataHelper.GetParameter("CalculationExtraSunday", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtraSunday)),
                            DataHelper.GetParameter("ReplacedCategoryNr", DataHelper.IntMin2inull(calculationExtraCargo.ReplacedCategoryNr)),
                            DataHelper.GetParameter("CalculationExtrasID", calculationExtraCargo.CalculationExtrasID)
                        };
                // With a null transaction the helper runs the statement on its own. Otherwise it
                // runs inside the caller's transaction and commits or rolls back with it. The same
                // branch recurs in every method below.
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(System.Data.CommandType.Text, SQLCommand, @params);
                else
                    reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, SQLCommand, @params);
            }
            finally
            {
                // The statement runs through ExecuteReader, so the reader it returns must be
                // closed here. There is no catch block, so database errors reach the caller
                // unwrapped.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Description:<BR>
        /// List the Calculatation Form Nrs that are using the specified Calculation Extra.<BR>
        /// </summary>
        /// <param name="calculationExtrasId"></param>
        /// <param name="transaction"></param>
        /// <returns>List with Calculation Form Nr</returns>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="ListCalculationFormUsedByCalculationExtraId"]/*' />
        public List<int> ListCalculationFormUsedByCalculationExtraId(int calculationExtrasId, ITransactionHelper transaction){
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<int> formNrList = new List<int>();
            // DISTINCT makes each skjema_nr appear once, even when several ber_tillegg rows with
            // this extra ID belong to the same form.
            string SQLCommand =
                "SELECT DISTINCT skjema_nr " +
                "FROM ber_tillegg " +
                "WHERE CalculationExtrasId=" + DataHelper.GetParameterName("calculationExtrasId");
            try
            {
                IDataParameter[] @params = new IDataParameter[]
                    {
                        DataHelper.GetParameter("calculationExtrasId", calculationExtrasId)
                    };
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(System.Data.CommandType.Text, SQLCommand, @params);
                else
                    reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, SQLCommand, @params);
                // Only the first column is read. NULL form numbers are skipped, and other values
                // go through text and int.Parse, so a value outside the int range throws. When
                // nothing matches, the empty list is returned.
                while (reader.Read()){
                    if (reader[0] != DBNull.Value)
                        formNrList.Add(int.Parse(reader[0].ToString()));
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(formNrList);
            return formNrList;
        }

        /// <summary>
        /// Lists Schema Series
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns>List of Series</returns>
        /// <exception cref="CouldNotFetchDataException"></exception>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="ListSchemaSeries"]/*' />
        public List<SchemaSeriesCargo> ListSchemaSeries(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<SchemaSeriesCargo> schemas = new List<SchemaSeriesCargo>();

            // Selects all columns and leaves the mapping by column to SchemaSeriesReader.
            string SQLCommand =
                "select * from SchemaSeries";
            try
            {
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(System.Data.CommandType.Text,
                                                      SQLCommand);
                else
                    reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text,
                                                      SQLCommand);
                // The wrapper is created once, before the loop, and its properties are read after
                // each Read call. Each cargo therefore gets the values of the row just advanced
                // to.
                SchemaSeriesReader schemaReader = new SchemaSeriesReader(reader);

                while (reader.Read())
                {
                    // The cargo constructor takes ID, description, FromNr and ToNr in that order.
                    SchemaSeriesCargo cargo = new SchemaSeriesCargo(schemaReader.SchemaSeriesID,
                        schemaReader.Description,schemaReader.FromNr,schemaReader.ToNr);

                    schemas.Add(cargo);
                }

            }
            catch (Exception e)
            {
                // Any exception from running the query or mapping rows is wrapped here with the
                // resource key for a display error. The finally block still closes the reader
                // after the rethrow.
                CouldNotFetchDataException error = new CouldNotFetchDataException(
                    "Error while retreiving SchemaSeries details: ", e);
                error.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw error;
            }
            finally
            {

                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(schemas);
            return schemas;

        }


        /// <summary>
        /// Check if the schema series is in use
        /// </summary>
        /// <param name="schemaSeriesId"></param>
        /// <param name="transaction"></param>
        /// <returns>True if the schemaSeriesId is used</returns>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="CheckIfSchemaSeriesIsInUse"]/*' />
        public bool CheckIfSchemaSeriesIsInUse(long schemaSeriesId, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemaSeriesId,transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] @params = new IDataParameter[]
                {
                    DataHelper.GetParameter("schemaSeriesId", schemaSeriesId)
                };
            // Counts the user assignment rows that point at this series. Any non-zero count means
            // in use: a count of 2 gives true and 0 gives false.
            string sqlCommand = "SELECT COUNT(*) FROM BrukerSchemaSeries " +
                                      "WHERE SchemaSeriesID = " + DataHelper.GetParameterName("schemaSeriesId");


            // There is no try/catch, so a failing scalar query propagates unwrapped.
            bool inUse = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text,
                                               sqlCommand, @params) :
                                         dataHelper.ExecuteScalar(transaction, CommandType.Text,
                                               sqlCommand, @params)) != 0;

            Log.TraceExit(inUse);
            return inUse;
        }

        /// <summary>
        /// Creates a new SchemaSerie
        /// </summary>
        /// <param name="cargo"></param>
        /// <param name="transaction"></param>
        /// <exception cref="CouldNotSaveDataException"></exception>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="NewSchemaSeries"]/*' />
        public long NewSchemaSeries(SchemaSeriesCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            long counter;
            // The INSERT and the SELECT run as one batch. SCOPE_IDENTITY therefore returns the
            // identity generated by this insert in the same scope, and the batch writes it to the
            // output parameter.
            string sqlCommand =
                "INSERT INTO SchemaSeries(" +
                "  fromNr, toNr, description)" +
                " VALUES (" +
                DataHelper.GetParameterName("FromNr") + "," +
                DataHelper.GetParameterName("ToNr") + "," +
                DataHelper.GetParameterName("Description") + ")" +
                " SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            try
            {
                // The output parameter is BigInt with size 8 and sits at index 3, and the code
                // reads it back by that index. Adding or reordering entries must keep that index
                // in step. Description is bound without conversion, unlike FromNr and ToNr.
                IDataParameter[] @params = new IDataParameter[]
                        {
                            DataHelper.GetParameter("FromNr", DataHelper.IntMin2inull(cargo.FromNr)),
                            DataHelper.GetParameter("ToNr", DataHelper.IntMin2inull(cargo.ToNr)),
                            DataHelper.GetParameter("Description", cargo.Description),
                            DataHelper.GetParameter("output", GeneralDbType.BigInt, 8, ParameterDirection.Output)
                        };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sqlCommand, @params);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sqlCommand, @params);
                }


                // The new SchemaSeriesID is read only after execution has filled the output
                // parameter. A failure to convert it is wrapped by the catch below like any other
                // error.
                counter = Convert.ToInt64(@params[3].Value);
            }
            catch (Exception e)
            {
                // Every failure in the try block, whether from execution or conversion, becomes a
                // CouldNotSaveDataException with the save-error resource key.
                CouldNotSaveDataException error = new CouldNotSaveDataException("Error while inserting Schema Series data", e);
                error.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                throw error;
            }
            Log.TraceExit(counter);
            return counter ;
        }

        /// <summary>
        /// Updates a schemaSerie
        /// </summary>
        /// <param name="cargo"></param>
        /// <param name="transaction"></param>
        /// <exception cref="CouldNotSaveDataException"></exception>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="UpdateSchemaSeries"]/*' />
        public void UpdateSchemaSeries(SchemaSeriesCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            // Replaces fromNr, toNr and description of the single row keyed by the cargo's
            // SchemarSeriesID. The ID itself is never changed.
            string sqlCommand =
                "UPDATE SchemaSeries SET " +
                "fromNr =" + DataHelper.GetParameterName("FromNr") +
                ", toNr =" + DataHelper.GetParameterName("ToNr") +
                ", description =" + DataHelper.GetParameterName("Description") +
                " WHERE SchemaSeriesID=" + DataHelper.GetParameterName("SchemarSeriesID");
            try
            {
                IDataParameter[] @params = new IDataParameter[]
                        {
                            DataHelper.GetParameter("FromNr", DataHelper.IntMin2inull(cargo.FromNr)),
                            DataHelper.GetParameter("ToNr", DataHelper.IntMin2inull(cargo.ToNr)),
                            DataHelper.GetParameter("Description", cargo.Description),
                            DataHelper.GetParameter("SchemarSeriesID",cargo.SchemarSeriesID)
                        };
                // The returned count from ExecuteNonQuery is only traced. Zero matched rows is not
                // treated as an error.
                result  = transaction == null ? dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sqlCommand, @params) : dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sqlCommand, @params);
            }
            catch (Exception e)
            {
                CouldNotSaveDataException error = new CouldNotSaveDataException("Error while updating Schema Series data.", e);
                error.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                throw error;
            }
            Log.TraceExit(result);
        }

        /// <summary>
        /// Deletes a schemaSerie
        /// </summary>
        /// <param name="schemaSeriesId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        /// <exception cref="CouldNotDeleteDataException"></exception>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="DeleteSchemaSeries"]/*' />
        public int DeleteSchemaSeries(long schemaSeriesId, ITransactionHelper transaction)
        {
            Log.TraceEntry( schemaSeriesId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            // Removes the series row itself. It does not consult BrukerSchemaSeries;
            // CheckIfSchemaSeriesIsInUse is the query for that.
            string sqlCommand =
                "DELETE FROM SchemaSeries where SchemaSeriesID =" + DataHelper.GetParameterName("schemaSeriesId");
            try
            {
                IDataParameter[] @params = new IDataParameter[]
                        {
                            DataHelper.GetParameter("schemaSeriesId", schemaSeriesId)
                        };
                // The count from ExecuteNonQuery is returned to the caller, so 0 tells the caller
                // that no row had this ID.
                result  = transaction == null ? dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sqlCommand, @params) : dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sqlCommand, @params);
            }
            catch (Exception e)
            {
                CouldNotDeleteDataException error = new CouldNotDeleteDataException("Error while deleting schema series data.", e);
                error.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
                throw error;
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// List Schema by series
        /// </summary>
        /// <param name="brukerId"></param>
        /// <param name="transaction"></param>
        /// <returns> Beregninsskjema cargo list</returns>
        /// <exception cref="CouldNotFetchDataException"></exception>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="ListSchemaSeriesByBruker"]/*' />
        public BeregningsskjemaListe ListSchemaSeriesByBruker(string brukerId, ITransactionHelper transaction){
            Log.TraceEntry(brukerId, transaction);
            BeregningsskjemaListe list = new BeregningsskjemaListe();
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Cross-joins forms with every series. For each series row, the correlated subqueries
            // return that series' fromNr and toNr only if the user has an assignment to it, and
            // return nothing otherwise. ANY over an empty set is false, so unassigned series never
            // match. A form is kept when it lies inside one assigned range. With assigned ranges
            // 100–199 and 300–399, form 150 matches and form 250 does not. DISTINCT removes
            // repeats from overlapping ranges or duplicate assignments.
            string SQLCommand =
                "Select distinct bs.* from beregningsskjema bs,schemaSeries ss " +
                "where bs.skjema_nr>=any " +
                "(select ss.fromNr from brukerSchemaSeries  bss " +
                "where bss.schemaSeriesID  = ss.schemaSeriesID  and brukerid=" + DataHelper.GetParameterName("brukerId") + ") " +
                "and bs.skjema_nr<= any (select ss.toNr from brukerSchemaSeries  bss " +
                "where bss.schemaSeriesID  = ss.schemaSeriesID  and brukerid=" + DataHelper.GetParameterName("brukerId1") + ")";
            try
            {
                // The user ID is bound twice under two names because the SQL contains two separate
                // placeholders for it.
                IDataParameter[] @params = new IDataParameter[]
                        {
                            DataHelper.GetParameter("brukerId", brukerId),
                            DataHelper.GetParameter("brukerId1", brukerId)
                        };
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(System.Data.CommandType.Text, SQLCommand, @params);
                else
                    reader = dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, SQLCommand, @params);
                while (reader.Read())
                {
                    // Unlike the other list methods, this one creates a new wrapper for each row.
                    // It reads the current row of the same underlying reader.
                    BeregningsskjemaReader myReader = new BeregningsskjemaReader(reader);
                    BeregningsskjemaCargo cargo
                        = new BeregningsskjemaCargo(
                                    myReader.SkjemaNr,
                                    myReader.SkjemaNavn,
                                    myReader.BerAvrNr,
                                    myReader.BerFrvNr,
                                    myReader.BerFleksNr,
                                    myReader.SkjemaArbLengde,
                                    myReader.DognUtvidelse,
                                    myReader.NydagEtter,
                                    myReader.MinMaksNr,
                                    myReader.DognUtvidelseMinus,
                                    myReader.SkalByttes,
                                    myReader.HelligdagVerdi,
                                    myReader.BrukOtOppsett,
                                    myReader.KortSkjemaNavn,
                                    myReader.PauseNr,
                                    myReader.UseFixedValueForVacation,
                                    myReader.NumberOfHours,
                                    myReader.NumberOfDays,
                                    myReader.SchemaTypeCode);

                    // The list is keyed by form number, with the cargo as the value.
                    list.Add(cargo.SkjemaNr, cargo);
                }
            }
            catch (DbException e)
            {
                CouldNotFetchDataException error = new CouldNotFetchDataException("Hent Beregninskjema Liste feilet.", e);
                error.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw error;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Check if schema series is defined.
        /// </summary>
        /// <param name="brukerId"></param>
        /// <param name="transaction"></param>
        /// <returns>True if the user has schema series defined</returns>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="CheckIfSchemaSeriesIsDefined"]/*' />
        public bool CheckIfSchemaSeriesIsDefined(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] @params = new IDataParameter[]
                {
                    DataHelper.GetParameter("brukerId", brukerId)
                };
            // Returns true when the user has at least one series assignment row. Zero rows gives
            // false.
            string sqlCommand = "SELECT COUNT(*) FROM brukerSchemaSeries " +
                                      "WHERE BrukerId = " + DataHelper.GetParameterName("brukerId");

            // There is no try/catch, so a failing scalar query propagates unwrapped.
            bool result = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text,
                                               sqlCommand, @params) :
                                         dataHelper.ExecuteScalar(transaction, CommandType.Text,
                                               sqlCommand, @params)) != 0;

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// This method returns the future planned hours for employees in the specified list based on the dimensions of the database search.
        /// </summary>
        /// <param name="ansatteIdListe"></param>
        /// <param name="fraDato"></param>
        /// <param name="tilDato"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="GetFuturePlannedHoursTotal"]/*' />
        public double GetFuturePlannedHoursTotal(IEnumerable<long> ansatteIdListe, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansatteIdListe, fraDato, tilDato, transaction);
            // For each employee and calendar day in the range, it picks the form number in
            // priority order: the per-employee date override, then the deviation calendar, then
            // the calendar's own form. It sums the form's working length as minutes and divides by
            // 60. Working lengths of 07:30 on two days give (450 + 450) / 60 = 15.0 hours. Only
            // the employee calendar in force on each date counts (latest fra_dato not after the
            // date), along with the calendar_data row with the highest kalender_data_tid for that
            // date. Both range ends are inclusive.
            string hoursQuery = @"SELECT (SUM(CAST(DATEPART(hh,skjema_arb_lengde) as float) * 60 + DATEPART(mi, skjema_arb_lengde))/60) total
                            FROM ansatt_kalender ak
                            INNER JOIN kalender_data kd
                            ON ak.kalender_nr = kd.kalender_nr
                            LEFT JOIN ansatt_dato ad ON ak.ansatt_nr = ad.ansatt_nr AND kd.dato = ad.dato
                            LEFT JOIN ansatt_avvik_kalender aak ON ak.ansatt_nr = aak.ansatt_nr AND kd.dato = aak.dato
                            LEFT JOIN beregningsskjema bs
                            ON COALESCE(ad.ansatt_dato_mskjema,COALESCE(aak.mskjema,kd.skjema_nr)) = bs.skjema_nr
                            INNER JOIN ansatt ON ansatt.ansatt_nr = ak.ansatt_nr
                            AND ansatt.ansatt_fra_dato <= " + DataHelper.GetParameterName("tilDato") + @" AND (ansatt.ansatt_til_dato is null OR (ansatt.ansatt_til_dato >= " + DataHelper.GetParameterName("fraDato") + @" AND ansatt.ansatt_til_dato >= kd.dato))
                            WHERE ansatt_kalender_fra_dato =
	                            (SELECT MAX(ansatt_kalender_fra_dato)
	                            FROM ansatt_kalender
	                            WHERE ansatt_kalender_fra_dato <= kd.dato AND ansatt_nr = ak.Ansatt_nr) AND kd.kalender_data_tid=
		                            (SELECT MAX(kd2.kalender_data_tid)
		                            FROM kalender_data kd2
		                            WHERE kd2.kalender_nr=kd.kalender_nr AND kd2.dato=kd.dato) AND kd.dato BETWEEN " + DataHelper.GetParameterName("fraDato1") + @" AND " + DataHelper.GetParameterName("tilDato1") + @" AND ({0})";

            // The helper turns the employee ID list into the SQL condition on ak.ansatt_nr. The
            // query executes inside the using block, so the helper is disposed only after
            // ExecuteScalar has returned.
            using (var ansattIds = new SqlInPartHelper(transaction, 200, 1000, "GetFuturePlannedHoursTotal"))
            {
                string inClause = ansattIds.GetInPart(ansatteIdListe, "ak.ansatt_nr");

                // The condition is inserted at {0} with string.Format. Any literal brace later
                // added to hoursQuery would have to be doubled.
                string commandText = string.Format(hoursQuery, inClause);
                // Each placeholder in the SQL has its own name, so both dates are bound twice:
                // once for the employment test and once for the date range.
                IDataParameter[] @params = new IDataParameter[]
                    {
                        DataHelper.GetParameter("tilDato", tilDato),
                        DataHelper.GetParameter("fraDato", fraDato),
                        DataHelper.GetParameter("fraDato1", fraDato),
                        DataHelper.GetParameter("tilDato1", tilDato)
                    };


            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var result = transaction == null ? dataHelper.ExecuteScalar(CommandType.Text,
              commandText, @params) :
              dataHelper.ExecuteScalar(transaction, CommandType.Text,
              commandText, @params);

            // SUM over no rows returns NULL, which arrives as DBNull and is reported as 0 hours.
            double futurePlannedHoursTotal = result is DBNull ? 0 : Convert.ToDouble(result);

            Log.TraceExit(futurePlannedHoursTotal);

            return futurePlannedHoursTotal;
            }
        }

        /// <inheritdoc cref="IBeregningsskjemaSqlDB" />
        /// <include file='../../Calmeria.DataAccess.xml' path='doc/method[@name="GetBeregningsskjemaCargoesBySkjemaNr"]/*' />
        public IEnumerable<BeregningsskjemaCargo> GetBeregningsskjemaCargoesBySkjemaNr(IEnumerable<int> skjemaNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNrList, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var cargolist = new List<BeregningsskjemaCargo>();

            // ExpandInClause writes the form numbers from skjemaNrList straight into the SQL text
            // as an IN list, so the query is run without parameters.
            var sql = $"SELECT * FROM beregningsskjema where {SQLHelper.ExpandInClause("skjema_nr in ({0})", skjemaNrList)}";

            try
            {
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);

                // The wrapper is created once, and its properties are read after each Read call,
                // so each cargo gets the values of the current row.
                var readr = new BeregningsskjemaReader(reader);
                while (reader.Read())
                {
                    // The constructor arguments follow the same order as in
                    // ListSchemaSeriesByBruker, and that order must match the
                    // BeregningsskjemaCargo constructor.
                    BeregningsskjemaCargo cargo
                        = new BeregningsskjemaCargo(
                                    readr.SkjemaNr,
                                    readr.SkjemaNavn,
                                    readr.BerAvrNr,
                                    readr.BerFrvNr,
                                    readr.BerFleksNr,
                                    readr.SkjemaArbLengde,
                                    readr.DognUtvidelse,
                                    readr.NydagEtter,
                                    readr.MinMaksNr,
                                    readr.DognUtvidelseMinus,
                                    readr.SkalByttes,
                                    readr.HelligdagVerdi,
                                    readr.BrukOtOppsett,
                                    readr.KortSkjemaNavn,
                                    readr.PauseNr,
                                    readr.UseFixedValueForVacation,
                                    readr.NumberOfHours,
                                    readr.NumberOfDays,
                                    readr.SchemaTypeCode);

                    // Cargoes are kept in the order the database returns them, with no keying by
                    // form number.
                    cargolist.Add(cargo);
                }
            }
            finally
            {
                // There is no catch block, so any error from the query or the mapping reaches the
                // caller unwrapped after the reader has been closed.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(cargolist);
            return cargolist;
        }
    }
}
