/*
 * Writes a setup's menu, stamping-type, result, category, category-alert, extra and
 * calculation-scheme rows, and reads back its overtime codes, variable extras, cost centres and
 * jobs. Each single-row insert builds parameterised SQL from DataHelper.GetParameterName
 * placeholders. It runs ExecuteNonQuery inside the caller's transaction when one is given, or on
 * its own otherwise. Database errors and zero affected rows both become CouldNotSaveDataException.
 * The readers make the same transaction choice with ExecuteReader, copy rows through a typed
 * reader wrapper into a list or dictionary, and close the reader in a finally block.
 * TilleggOppsett rows written by LagreTilleggOppsett are what HentVariableTilleggListe and
 * MapVariableExtras filter deler by.
 */
using System.Collections.Generic;
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Varsling;
using Calmeria.DataAccess.Shared;
using Calmeria.Cargo.Ansatt;
using System.Text;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Grunndata;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Data tilgang for OppsettSql
    /// </summary>
    public partial class OppsettSqlDB : AbstractDataAccess
    {

        #region MenyOppsett

        /// <summary>
        /// Inserts one (OppsettId, MenyId) row. Both ids are bound as given with no conversion, so
        /// zero or negative values reach the database unchanged.
        /// </summary>
        public void LagreMenyOppsett(int oppsettId, int menyId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, menyId, transaction);
            // Assigned only inside the try. The zero check below still compiles because the catch
            // always throws, so control reaches that check only after ExecuteNonQuery has
            // returned.
            int numberOfRecordsAffected;
            IDataParameter[] dataParameters = null;
            // Placeholder names come from DataHelper.GetParameterName and are the same strings
            // later given to DataHelper.GetParameter, so the two must be changed together when
            // columns are added or renamed.
            string cmd = "Insert into MenyOppsett(OppsettId, MenyId) values (" +
                DataHelper.GetParameterName("oppsettId") + "," + DataHelper.GetParameterName("menyId") + ")";
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new[] {
                    DataHelper.GetParameter("oppsettId", oppsettId),
                    DataHelper.GetParameter("menyId", menyId)
                };
                // A null transaction runs the insert as a standalone command. Otherwise the
                // overload taking the transaction is used, so the row is written as part of the
                // caller's transaction.
                if (transaction == null)
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(CommandType.Text, cmd, dataParameters);
                }
                else
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cmd, dataParameters);
                }
            }
            catch (DbException ex)
            {
                // Only DbException is wrapped here, and the database message is appended to the
                // text. Any other exception leaves the method unchanged, and in both cases
                // TraceExit is not reached.
                throw new CouldNotSaveDataException("Lagre MenyOppsett feilet: " +
                    "oppsettId=" + oppsettId.ToString() + "Feilmelding:" + ex.Message);
            }
            // An insert that reports no affected rows also counts as a failed save. It throws the
            // same exception type, but without a database message.
            if (numberOfRecordsAffected == 0)
            {
                throw new CouldNotSaveDataException("Lagre MenyOppsett feilet: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        #endregion

        #region AvailableCalculationSchemeIds

       
        /// <summary>
        /// Writes one available_calculation_schemes row per id through the shared batch insert
        /// helper. A null list is replaced by an empty one, so the options are always built from a
        /// non-null source.
        /// </summary>
        [Log]
        public void SaveAvailableCalculationSchemes(int oppsettId, List<int> availableCalculationSchemes, ITransactionHelper transaction)
        {
            
            // FromBase combines the table, columns and batch size from
            // BatchOptionsAvailableCalculationSchemeIds with the ids as items. For example, ids
            // [4, 7] give two items, each paired with the same oppsettId.
            var opt = BatchInsertOptions<int, int>.FromBase(BatchOptionsAvailableCalculationSchemeIds, availableCalculationSchemes ?? new List<int>());
            
            // Called per item. The captured oppsettId comes first and the scheme id second,
            // matching the order of the Properties columns oppsett_id and
            // available_calculation_scheme_id.
            opt.GetParametersFromObject = (int availableCalculationSchemeId) =>
            {
                return new List<IDataParameter> {
                                        DataHelper.GetParameter("oppsettId",oppsettId),
                                        DataHelper.GetParameter("availableCalculationSchemeId", availableCalculationSchemeId)};
            };

            // The transaction is passed through unchanged. Unlike the single-row inserts in this
            // class, this method neither wraps DbException nor checks for zero rows itself.
            BatchInsertAndSetItemIds(opt, transaction);

            
        }
        /// <summary>
        /// Expression-bodied, so every read builds a new BatchOptions instance, and changing the
        /// returned object does not affect the next call. BatchSize is 10.
        /// </summary>
        private BatchOptions<int> BatchOptionsAvailableCalculationSchemeIds => new BatchOptions<int>
        {
            BatchSize = 10,
            Properties = new List<string>{"oppsett_id", "available_calculation_scheme_id"},
            TableName = "available_calculation_schemes"
        };

        #endregion

        #region StemplingOppsett

        /// <summary>
        /// Inserts one (OppsettId, StemplingType) row. stemplingType is bound as given with no
        /// conversion, so a null or empty string is passed straight to the parameter.
        /// </summary>
        public void LagreStemplingTypeOppsett(int oppsettId, string stemplingType, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, stemplingType, transaction);
            int numberOfRecordsAffected;
            IDataParameter[] dataParameters = null;
            string cmd = "Insert into StemplingTypeOppsett(OppsettId, StemplingType) values (" +
                DataHelper.GetParameterName("oppsettId") + "," + DataHelper.GetParameterName("stemplingType") + ")";
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new[] {
                    DataHelper.GetParameter("oppsettId", oppsettId),
                    DataHelper.GetParameter("stemplingType", stemplingType)
                };
                if (transaction == null)
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(CommandType.Text, cmd, dataParameters);
                }
                else
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cmd, dataParameters);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Lagre StemplingTypeOppsett feilet: " +
                    "oppsettId=" + oppsettId.ToString() + "Feilmelding:" + ex.Message);
            }
            // As in the other inserts, zero affected rows raises CouldNotSaveDataException even
            // when no database error occurred.
            if (numberOfRecordsAffected == 0)
            {
                throw new CouldNotSaveDataException("Lagre StemplingTypeOppsett feilet: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        #endregion

        #region ResultatOppsett

        /// <summary>
        /// Inserts one ResultatOppsett row from the cargo. Integer fields pass through
        /// DataHelper.IntMin2inull, the TotalFraDato flag through DataHelper.Bool2Int, and the date
        /// through DataHelper.DateTime2dbDateTimeFormat before binding.
        /// </summary>
        public void LagreResultatOppsett(int oppsettId, Calmeria.Cargo.Konfigurasjon.ResultatOppsettCargo roc, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, roc, transaction);
            int numberOfRecordsAffected;
            // The last placeholder is named LimitForTotalsOfClassSecondary while its column is
            // TotalsOfClassSecondaryLimit. The parameter in the list below must keep the
            // placeholder's name, not the column's.
            string cmd = "Insert into ResultatOppsett(OppsettId,KategoriNr,AkkumulertType,SumType,VisningsModus,TotalFraDato,TotalRegnesFraDato, TotalsOfClassSecondaryLimit) values (" +
                DataHelper.GetParameterName("oppsettId") + "," + DataHelper.GetParameterName("KategoriNr") + "," +
                DataHelper.GetParameterName("AkkumulertType") + "," +
                DataHelper.GetParameterName("SumType") + "," + DataHelper.GetParameterName("VisningsModus") + "," +
                DataHelper.GetParameterName("TotalFraDato") + "," + 
                DataHelper.GetParameterName("TotalRegnesFraDato") + "," + 
                DataHelper.GetParameterName("LimitForTotalsOfClassSecondary") + ")";
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                // Eight parameters, one per placeholder, listed in column order. The limit is
                // clamped so values at or below zero store 0: -3 becomes 0, 0 stays 0 and 12 stays
                // 12. A null roc throws NullReferenceException here, which the DbException catch
                // does not wrap.
                IDataParameter[] dataParameters = new[]  {
                    DataHelper.GetParameter("oppsettId", DataHelper.IntMin2inull(oppsettId)),
                    DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(roc.KategoriNr)),
                    DataHelper.GetParameter("AkkumulertType",DataHelper.IntMin2inull(roc.AkkumulertType)),
                    DataHelper.GetParameter("SumType", DataHelper.IntMin2inull(roc.SumType)),
                    DataHelper.GetParameter("VisningsModus",DataHelper.IntMin2inull(roc.VisningsModus)),
                    DataHelper.GetParameter("TotalFraDato",DataHelper.Bool2Int(roc.TotalFraDato)),
                    // ResultatControl will fail (independet if the ResultatOppsett is shown or not) if there are no values for TotalRegnesFraDato.
                    // Since ROC.TotalRegnesFraDato is not nullable, we need to insert aom dummy-value (1753-01-01) instead of null
                    DataHelper.GetParameter("TotalRegnesFraDato",DataHelper.DateTime2dbDateTimeFormat(roc.TotalRegnesFraDato)),
                    DataHelper.GetParameter("LimitForTotalsOfClassSecondary", roc.LimitForTotalsOfClassSecondary > 0 ? roc.LimitForTotalsOfClassSecondary: 0),
                };

                if (transaction == null)
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(CommandType.Text, cmd, dataParameters);
                }
                else
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cmd, dataParameters);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Lagre ResultatOppsett feilet: " +
                    "oppsettId=" + oppsettId.ToString() + "Feilmelding:" + ex.Message);
            }
            // Zero affected rows is reported with the setup id only, since there is no database
            // message to add.
            if (numberOfRecordsAffected == 0)
            {
                throw new CouldNotSaveDataException("Lagre ResultatOppsett feilet: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        #endregion

        #region KategoriOppsett

        /// <summary>
        /// Inserts one KategoriOppsett row with a category number and its sort position. All three
        /// ints pass through DataHelper.IntMin2inull. A null koc fails with NullReferenceException,
        /// which is not wrapped.
        /// </summary>
        public void LagreKategoriOppsett(int oppsettId, Calmeria.Cargo.KategoriOppsettCargo koc, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, koc, transaction);
            int numberOfRecordsAffected;
            IDataParameter[] dataParameters = null;
            string cmd = "Insert into KategoriOppsett(OppsettId,KategoriNr,Sortering) values (" +
                DataHelper.GetParameterName("oppsettId") + "," +
                DataHelper.GetParameterName("KategoriNr") + "," +
                DataHelper.GetParameterName("Sortering") + ")";
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new[]  {
                    DataHelper.GetParameter("oppsettId",DataHelper.IntMin2inull(oppsettId)),
                    DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(koc.KategoriNr)),
                    DataHelper.GetParameter("Sortering",DataHelper.IntMin2inull(koc.Sortering))
                };
                if (transaction == null)
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(CommandType.Text, cmd, dataParameters);
                }
                else
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cmd, dataParameters);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Lagre KategoriOppsett feilet: " +
                    "oppsettId=" + oppsettId.ToString() + "Feilmelding:" + ex.Message);
            }
            // Raised when the database accepted the statement but inserted nothing.
            if (numberOfRecordsAffected == 0)
            {
                throw new CouldNotSaveDataException("Lagre KategoriOppsett feilet: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        #endregion

        #region KategoriVarsling

        /// <summary>
        /// Inserts one KategoriVarsling alert definition. Navn goes through
        /// DataHelper.EmptyString2Null, SjekkVerdiType is bound as given, the two limits go through
        /// DataHelper.IntMin2inull, and SendEmailNotification goes through DataHelper.Bool2Int.
        /// </summary>
        public void LagreKategoriVarsling(int oppsettId, KategoriVarslingDefinisjonCargo kategoriVarslingDefinisjonCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, kategoriVarslingDefinisjonCargo, transaction);
            int numberOfRecordsAffected;
            // The seventh column, send_email_notification, is fed by the placeholder
            // SendEmailNotification. Because the names differ, any edit to the column list needs a
            // matching edit to the parameter list below.
            string cmd = "Insert into KategoriVarsling(OppsettId,KategoriNr,Navn,SjekkVerdiType,VerdiStorreEnn,VerdiMindreEnn,send_email_notification) values (" +
                DataHelper.GetParameterName("oppsettId") + "," +
                DataHelper.GetParameterName("KategoriNr") + "," +
                DataHelper.GetParameterName("Navn") + "," +
                DataHelper.GetParameterName("SjekkVerdiType") + "," +
                DataHelper.GetParameterName("VerdiStorreEnn") + "," +
                DataHelper.GetParameterName("VerdiMindreEnn") + "," +
                DataHelper.GetParameterName("SendEmailNotification") + ")";
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                // Each GetParameter name matches one placeholder in cmd, and the order follows the
                // column list, seven in all.
                IDataParameter[] dataParameters = new[]  {
                    DataHelper.GetParameter("oppsettId",DataHelper.IntMin2inull(oppsettId)),
                    DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(kategoriVarslingDefinisjonCargo.KategoriNr)),
                    DataHelper.GetParameter("Navn",DataHelper.EmptyString2Null(kategoriVarslingDefinisjonCargo.Navn)),
                    DataHelper.GetParameter("SjekkVerdiType",kategoriVarslingDefinisjonCargo.SjekkVerdiType),
                    DataHelper.GetParameter("VerdiStorreEnn",DataHelper.IntMin2inull(kategoriVarslingDefinisjonCargo.VerdiStorreEnn)),
                    DataHelper.GetParameter("VerdiMindreEnn",DataHelper.IntMin2inull(kategoriVarslingDefinisjonCargo.VerdiMindreEnn)),
                    DataHelper.GetParameter("SendEmailNotification",DataHelper.Bool2Int(kategoriVarslingDefinisjonCargo.SendEmailNotification))
                };

                if (transaction == null)
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(CommandType.Text, cmd, dataParameters);
                }
                else
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cmd, dataParameters);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Lagre KategoriVarsling feilet: " +
                    "oppsettId=" + oppsettId.ToString() + "Feilmelding:" + ex.Message);
            }
            // Zero affected rows is treated as a failed save, as in the other inserts.
            if (numberOfRecordsAffected == 0)
            {
                throw new CouldNotSaveDataException("Lagre KategoriVarsling feilet: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        #endregion

        #region TilleggOppsett

        /// <summary>
        /// Inserts one (OppsettId, del_nr) link. HentVariableTilleggListe and MapVariableExtras
        /// later use these rows to decide which deler rows belong to a setup.
        /// </summary>
        public void LagreTilleggOppsett(int oppsettId, string delNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, delNr, transaction);
            int numberOfRecordsAffected;
            IDataParameter[] dataParameters = null;
            string cmd = "Insert into TilleggOppsett(OppsettId, del_nr) values (" +
                DataHelper.GetParameterName("oppsettId") + "," + DataHelper.GetParameterName("delNr") + ")";
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new[]
                {
                    DataHelper.GetParameter("oppsettId", oppsettId),
                    DataHelper.GetParameter("delNr", delNr)
                };
                if (transaction == null)
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(CommandType.Text, cmd, dataParameters);
                }
                else
                {
                    numberOfRecordsAffected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cmd, dataParameters);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Lagre TilleggOppsett feilet: " +
                    "oppsettId=" + oppsettId.ToString() + "Feilmelding:" + ex.Message);
            }
            if (numberOfRecordsAffected == 0)
            {
                throw new CouldNotSaveDataException("Lagre TilleggOppsett feilet: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        #endregion

        #region OTKodeOppsett

        /// <summary>
        /// Hent liste med overtidskoder knyttet til Oppsett med ID
        /// </summary>
        /// <param name="oppsettId">Oppsettets Id</param>             
        public IdOgStrengListe HentOTKodeListe(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, transaction);
            IdOgStrengListe om = new IdOgStrengListe();
            IDataReader dataReader = null;
            IDataParameter[] dataParameters;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Inner joins ApplikasjonOppsett, OTKodeOppsett and overtidskode. A setup id with no
            // ApplikasjonOppsett row, or a code number with no overtidskode row, yields no rows
            // for that entry. Results are sorted by code name.
            string cmd = "Select OTKodeOppsett.overtidskode_nr, overtidskode_navn From ApplikasjonOppsett,OTKodeOppsett, overtidskode " +
                "Where ApplikasjonOppsett.oppsettId = " + DataHelper.GetParameterName("oppsettId") + " And ApplikasjonOppsett.oppsettId=OTKodeOppsett.oppsettId And OTKodeOppsett.overtidskode_nr=overtidskode.overtidskode_nr ORDER BY  overtidskode_navn";
            try
            {
                dataParameters = new[]
                {
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, cmd, dataParameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, cmd, dataParameters);
                }
            }
            catch (DbException e)
            {
                // Both catches use the same message. C# requires the more specific DbException
                // catch to come before the general one. Only opening the reader is covered; errors
                // while reading below propagate unwrapped.
                throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av oppsettdata med ID=" + oppsettId.ToString(), e);
            }
            catch (Exception e)
            {
                throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av oppsettdata med ID=" + oppsettId.ToString(), e);
            }
            // The wrapper's properties are read inside the loop, after each successful Read, so
            // they always refer to the current row.
            OTKodeListeReader otKodeListeReader = new OTKodeListeReader(dataReader);
            try
            {
                while (dataReader.Read())
                {
                    om.Add(otKodeListeReader.OTKodeID, otKodeListeReader.OTKodeNavn);
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    // Closing in finally releases the reader even when Read or Add throws.
                    dataReader.Close();
                }
            }

            Log.TraceExit(om);
            return om;
        }
                
        /// <summary>
        /// Returns full overtime code rows for a setup through Dapper instead of a typed reader.
        /// The anonymous object's setupId property supplies the value for the setupId placeholder.
        /// The method has no TraceEntry or TraceExit calls of its own; only the Log attribute is
        /// applied.
        /// </summary>
        [Log]
        public List<OvertidsKodeCargo> ListOvertimeCodes(int setupId, ITransactionHelper transaction)
        {
            // There is no ORDER BY, so row order is whatever the database returns. There is no
            // try/catch, so database errors reach the caller unwrapped. Only the listed columns
            // are returned for mapping to OvertidsKodeCargo, and the result is materialised with
            // AsList.
            return DapperHelper.Query<OvertidsKodeCargo>(@"SELECT overtidskode.overtidskode_nr,overtidskode_navn,ot_regn_min,ot_regn_maks,ot_over_til_kat,ot_multiplisere,ot_nullstill,
            ot_2_timer,ot_vakt,ot_kode_9,ot_2_antall_timer,ot_min_grense,ot_deltid,ot_till_kat,fast_kategori,sone_kat,kat_i_norm,oppdat_sum_ot,
            oppdat_sum_tid,oppdat_monst,oppdat_ksted,oppdat_prod,tilstedetid,fast_kat_tilstede, sone_kat_tilstede,stemp_krav,min_krav,oppdat_sum_ot_reell,
            oppdat_sum_tid_reell,type_kode,bruk_fleks_sone,oppdat_tillegg,overskytende,reason_text_mandatory,exempt_from_wea_rest_violation,help_text
            FROM overtidskode
            JOIN otkodeoppsett ON otkodeoppsett.overtidskode_nr = overtidskode.overtidskode_nr
            JOIN applikasjonoppsett ON applikasjonoppsett.oppsettid = otkodeoppsett.oppsettid
            WHERE applikasjonoppsett.oppsettid=" + DataHelper.GetParameterName("setupId"), new { setupId }, transaction).AsList();
        }

        #endregion

        #region KostnadsstedTillegg

        /// <summary>
        /// Hent liste med kostnadssted Id og navn på tilleggskoster. Henter Id'er for ansatte hovedkostnadssted og eventuelt byttede kostnadssted.
        /// </summary>
        /// <param name="ansattNr">Ansattnummer</param>             
        public LongIdOgStrengListe HentKstedTilleggListe(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, dato, transaction);
            LongIdOgStrengListe om = new LongIdOgStrengListe();
            IDataReader dataReader = null;
            IDataParameter[] dataParameters;
            // The query below returns the employee's type-0 cost centre whose ksted_fradato is the
            // latest on or before dato, plus every cost centre named in a KS stamping on that
            // date. For example, with type-0 start dates d1 < d2 ≤ dato < d3, the d2 row is
            // chosen.
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            //Hent ansattes hovedkostnadssted eller eventuelt byttet kostnadssted
            string cmd = "Select  ks_id,ks_navn From kostnadssted Where ks_id =(select ksted_nr from ansatt_ksted where ansatt_nr = " +
                DataHelper.GetParameterName("ansattNr") +
                " " + "and ksted_fradato = (select max(ksted_fradato) from ansatt_ksted where ansatt_nr = " +
                DataHelper.GetParameterName("ansattNr1") + " and ksted_type = 0 and ksted_fradato<=" +
                DataHelper.GetParameterName("dato") + ") and " + "   ksted_type = 0) or " +
                "ks_id in (Select stemp_ksted_nr from stemplinger where ansatt_nr= " + DataHelper.GetParameterName("ansattNr2") +
                " and  stempling_type=" + DataHelper.GetParameterName("REGTYPE_BYTT_KSTED") + " AND stemplet_dato = " +
                DataHelper.GetParameterName("dato1") + ") " + "ORDER BY ks_navn";

            try
            {
                // Each placeholder appears once in the SQL text, so the same employee number is
                // bound as ansattNr, ansattNr1 and ansattNr2, and the same date as dato and dato1.
                // The stamping type is fixed to the literal KS.
                dataParameters = new[]
                {
                     DataHelper.GetParameter("ansattNr", ansattNr),
                     DataHelper.GetParameter("ansattNr1", ansattNr),
                     DataHelper.GetParameter("dato", dato),
                     DataHelper.GetParameter("ansattNr2", ansattNr),
                     DataHelper.GetParameter("REGTYPE_BYTT_KSTED", "KS"),
                     DataHelper.GetParameter("dato1", dato)

                };
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, cmd, dataParameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, cmd, dataParameters);
                }
            }
            catch (DbException e)
            {
                // The DbException catch and the general catch build the same message. Errors from
                // reading rows later are not wrapped here.
                throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av ksteddata med AnsattNr=" + ansattNr.ToString(), e);
            }
            catch (Exception e)
            {
                throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av ksteddata med AnsattNr=" + ansattNr.ToString(), e);
            }
            KostnadsstedListeReader kstedListeReader = new KostnadsstedListeReader(dataReader);
            try
            {
                // Both branches of the OR filter the same kostnadssted table. A centre that is
                // both the home centre and a stamped one therefore appears once.
                while (dataReader.Read())
                {
                    om.Add(kstedListeReader.KsId, kstedListeReader.KsNavn);
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    // Closed in finally, so the reader is released even when reading fails.
                    dataReader.Close();
                }
            }

            Log.TraceExit(om);
            return om;
        }

        #endregion

        #region VariabletilleggOppsett


        /// <summary>
        /// Returns del_nr and del_navn for every deler row linked to the setup through
        /// TilleggOppsett, sorted by name. MapVariableExtras uses the same filter but returns full
        /// DelerCargo objects keyed by del_nr.
        /// </summary>
        public StringIdOgStringListe HentVariableTilleggListe(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, transaction);
            StringIdOgStringListe vtm = new StringIdOgStringListe();
            IDataParameter[] dataParameters;
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string cmd = "Select del_nr,del_navn From deler Where del_nr in (Select del_nr from TilleggOppsett where OppsettId=" +
                DataHelper.GetParameterName("oppsettId") + ") ORDER BY del_navn";
            try
            {
                dataParameters = new[]
                {
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, cmd, dataParameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, cmd, dataParameters);
                }
            }
            catch (DbException e)
            {
                // Both catches use the same message. Only opening the reader is wrapped, not the
                // read loop.
                throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av variabletillegg data av oppsettId=" + oppsettId.ToString(), e);
            }
            catch (Exception e)
            {
                throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av variabletillegg data av oppsettId=" + oppsettId.ToString(), e);
            }
            VariabletilleggListeReader variabletilleggListeReader = new VariabletilleggListeReader(dataReader);
            try
            {
                while (dataReader.Read())
                {
                    vtm.Add(variabletilleggListeReader.DelNr, variabletilleggListeReader.DelNavn);
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(vtm);
            return vtm;
        }

        #endregion

        #region Mapping VariableExtra

        /// <summary>
        /// Map variableExtras configured for a configuration (with given oppsettId)
        /// </summary>
        /// <param name="oppsettId">Oppsettets Id</param>             
        public Dictionary<string, DelerCargo> MapVariableExtras(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, transaction);
            var extrasByDelNr = new Dictionary<string, DelerCargo>();
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Uses the same setup filter as HentVariableTilleggListe but selects every column that
            // DelerCargo is built from.
            string cmd = "SELECT del_nr,del_navn,del_tildelt_kategori,oppdater_kategori,type_reisetid,reason_text_mandatory, use_country_code, country_code_mandatory, help_text FROM deler " +
                "WHERE del_nr IN (SELECT del_nr FROM TilleggOppsett WHERE OppsettId=" +
                DataHelper.GetParameterName("oppsettId") + ") ORDER BY del_navn";
            try
            {
                IDataParameter[] dataParameters = new[]
                {
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };
                // A single catch covers DbException and any other exception from opening the
                // reader, wrapping both in SystemException like the paired catches in the earlier
                // readers.
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, cmd, dataParameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, cmd, dataParameters);
            }
            catch (Exception e)
            {
                throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av variabletillegg data av oppsettId=" + oppsettId.ToString(), e);
            }
            var variableExtrasReader = new DelerReader(dataReader);
            try
            {
                while (dataReader.Read())
                {
                    // Dictionary.Add throws ArgumentException on a repeated del_nr and
                    // ArgumentNullException on a null one. Both happen outside the first try, so
                    // they reach the caller unwrapped after the finally closes the reader.
                    extrasByDelNr.Add(variableExtrasReader.DelNr, new DelerCargo(variableExtrasReader.DelNr, variableExtrasReader.DelNavn, variableExtrasReader.DelTildeltKategori, variableExtrasReader.OppdaterKategori, variableExtrasReader.TypeReisetid, variableExtrasReader.ReasonTextMandatory, variableExtrasReader.UseCountryCode, variableExtrasReader.CountryCodeMandatory, variableExtrasReader.HelpText));
                }
            }
            finally
            {
                // The null-conditional call has the same effect as the explicit null checks in the
                // other readers.
                dataReader?.Close();
            }
            Log.TraceExit(extrasByDelNr);
            return extrasByDelNr;
        }

        #endregion

        #region JobbTillegg

        /// <summary>
        /// Hent liste med Job id og navn på Jobbtillegg. 
        /// Henter Id'er på aktuelt jobbnr, og de som er konfigurert på pfelt-nivåene.
        /// </summary>
        /// <param name="employeePosition">the employee's position</param>
        /// <param name="date">date when current expenses was registered</param>
        public LongIdOgStrengListe HentJobbTilleggListe(EmployeePositionCargo employeePosition, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeePosition, date, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            LongIdOgStrengListe om = new LongIdOgStrengListe();
            // The SQL is built in pieces because the pfield part depends on which of the five
            // position fields are set.
            StringBuilder cmdBuilder = new StringBuilder();
            List<IDataParameter> dataParameters = new List<IDataParameter>();

            try
            {
                //Query to fetch jobs from job changes and pfields
                cmdBuilder.Append(@"SELECT jobb_nr, jobb_navn FROM jobb WHERE jobb_nr IN (
                    SELECT stemp_jobb_nr from stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("PositionId") + " AND stempling_type = " + DataHelper.GetParameterName("REGTYPE_BYTT_JOBB") + " AND dato = " + DataHelper.GetParameterName("date") + @"
                )");
                // The position id is compared with the ansatt_nr column of stemplinger. Stampings
                // of type FE on the given date supply the stemp_jobb_nr values.
                dataParameters.Add(DataHelper.GetParameter("PositionId", employeePosition.PositionId));
                dataParameters.Add(DataHelper.GetParameter("REGTYPE_BYTT_JOBB", "FE"));
                dataParameters.Add(DataHelper.GetParameter("date", date));

                // Pairs each position field value with its jobb column. Every field adds a
                // condition, so the pfield match below covers all five columns together.
                List<(string, string)> pFields = new List<(string, string)>
            {
                (employeePosition.Pfield1Id, "pfelt1_nr"),
                (employeePosition.Pfield2Id, "pfelt2_nr"),
                (employeePosition.Pfield3Id, "pfelt3_nr"),
                (employeePosition.Pfield4Id, "pfelt4_nr"),
                (employeePosition.Pfield5Id, "pfelt5_nr"),
            };
                List<string> pFieldConditions = new List<string>();
                bool anyPField = false;

                foreach ((string pFieldValue, string tableColumn) in pFields)
                {
                    // Null and empty strings both become IS null. A job then matches only if its
                    // column for each unset field is also null.
                    if (String.IsNullOrEmpty(pFieldValue))
                    {
                        pFieldConditions.Add(tableColumn + " IS null");
                    }
                    else
                    {
                        // Parameter names are made unique per column, for example
                        // PfieldId_pfelt2_nr, because several fields can be set in one call.
                        pFieldConditions.Add(tableColumn + " = " + DataHelper.GetParameterName("PfieldId_" + tableColumn));
                        dataParameters.Add(DataHelper.GetParameter("PfieldId_" + tableColumn, pFieldValue));
                        anyPField = true;
                    }
                }

                // With only Pfield1Id set to X, the text gains OR (pfelt1_nr = <param> AND
                // pfelt2_nr IS null AND pfelt3_nr IS null AND pfelt4_nr IS null AND pfelt5_nr IS
                // null). With no field set, the five IS null conditions are left out and only the
                // stamping subquery remains.
                if (anyPField)
                {
                    //job fetched from the position can be the same as in one of the pfields. Just concat with the results of pfield-conditions
                    cmdBuilder.Append($" OR ({String.Join(" AND ", pFieldConditions)})");
                }

                // Appended last, so it follows the optional OR clause.
                cmdBuilder.Append(" ORDER BY jobb_navn");
                string cmd = cmdBuilder.ToString();

                // dataParameters grows with each set field, so the array is taken only now, after
                // every condition has been added.
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, cmd, dataParameters.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, cmd, dataParameters.ToArray());

                JobbListeReader jobbListeReader = new JobbListeReader(dataReader);
                // Unlike the earlier readers, this loop runs inside the try, so failures while
                // reading rows are wrapped as well.
                while (dataReader.Read())
                {
                    om.Add(jobbListeReader.JobbNr, jobbListeReader.JobbNavn);
                }
            }
            catch (Exception e)
            {
                // Every exception from building, running or reading the query becomes
                // CouldNotFetchDataException, with the original kept as the inner exception. The
                // finally still closes the reader.
                throw new CouldNotFetchDataException($"Error while retrieving job list for position {employeePosition.PositionId}", e);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(om);
            return om;
        }
        #endregion
    }
}
