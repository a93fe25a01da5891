/*
 * Reads and maintains rows of the fravaerskode table: listing and fetching absence codes, checking
 * names, ids and page visibility, and inserting, updating and deleting rows. Each method gets its
 * own data helper from DataHelper.GetDataHelperObject, builds its SQL, and runs it inside the
 * caller's transaction when one is passed, or on its own when that argument is null. The read
 * methods map result rows to FravaerskodeCargo objects through AbsenceCodeReader and close the
 * reader in a finally block. Rows whose fremtidig_fravaerskode is 1 get their own handling:
 * GetTomorrowAbsenceCode and DeleteAbsenceTomorrowCodeForAbsenceCode select them by category
 * number, while ListAbsenceCodeNotTomorrowCode and GetAbsenceCode leave them out. Only the static
 * trace logger is shared, so the methods need no particular call order.
 */
using SupportLibrary.Extensions;

#region Using Directives

using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.DataAccess.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Felles;
#endregion

namespace Calmeria.DataAccess.Fravaer
{
    /// <summary>
    /// Derives from AbstractDataAccess. The methods use only static helpers and the static logger,
    /// so an instance carries no state from one call to the next.
    /// </summary>
    public class FravaerskodeSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One trace logger shared by every instance. Methods without the [Log] attribute call its
        /// TraceEntry and TraceExit themselves, passing their arguments and their result.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(FravaerskodeSqlDB));

        #region Constructors

        /// <summary>
        /// Only traces entry and exit. No connection or reader is opened until a method runs.
        /// </summary>
        public FravaerskodeSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Lists all fravaerskode to the given list. If the list is empty or null will a full list be returned.
        /// </summary>
        /// <param name="absenceCodes"></param>
        /// <returns></returns>
        public Dictionary<int, FravaerskodeCargo> ListAbsenceCodesInListOrAll(List<int> absenceCodes, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { absenceCodes, transaction });

            // Declared outside the try so the finally block can reach it. If ExecuteReader throws,
            // it stays null and the close is skipped.
            IDataReader dr = null;
            string sql ="SELECT * FROM fravaerskode";
            try
            {
                // The helper is fetched inside the try, so a failure here is also logged by the
                // catch below and rethrown.
                var dh = DataHelper.GetDataHelperObject();

                // Keyed by FravaerskodeNr so callers can look up a code directly by its number.
                Dictionary<int, FravaerskodeCargo> dicFravaerskoder = new Dictionary<int, FravaerskodeCargo>();
                string innerSql = sql;
                // A null or empty list adds no WHERE clause, so the whole table is returned,
                // tomorrow codes included. Example: null gives "SELECT * FROM fravaerskode", while
                // [3, 7] gives that text plus " WHERE (" + the expanded IN clause + ")".
                if (!absenceCodes.IsNullOrEmpty())
                {
                    // SQLHelper.ExpandInClause fills the template's placeholder from the list. The
                    // parentheses added next keep the expanded clause together as one condition.
                    string inClause = SQLHelper.ExpandInClause("fravaerskode_nr IN ({0})", absenceCodes);
                    innerSql += " WHERE (" + inClause + ")";
                }

                // A non-null transaction runs the query on the caller's transaction. Otherwise the
                // helper executes it on its own.
                if (transaction != null)
                    dr = dh.ExecuteReader(transaction, CommandType.Text, innerSql);
                else
                    dr = dh.ExecuteReader(CommandType.Text, innerSql);

                // The wrapper is created once and reused for every row after each Read advances
                // dr. It therefore has to wrap the same reader that the loop advances.
                var fravaerskodeReader = new AbsenceCodeReader(dr);
                while (dr.Read())
                {
                    // Positional constructor, so the argument order must match FravaerskodeCargo's
                    // parameter list. The same 35-value mapping appears in
                    // ListAbsenceCodeNotTomorrowCode, GetTomorrowAbsenceCode and GetAbsenceCode,
                    // so a change to the cargo's constructor affects all four methods.
                    FravaerskodeCargo cargo = new FravaerskodeCargo(fravaerskodeReader.AbsenceCodeId,
                        fravaerskodeReader.AbsenceCodeName,
                        fravaerskodeReader.UpdateFlexTime,
                        fravaerskodeReader.UpdateFlexTimeWithoutLimit,
                        fravaerskodeReader.UpdateNormalTime,
                        fravaerskodeReader.UpdateExtra,
                        fravaerskodeReader.UpdateOvertime,
                        fravaerskodeReader.LimitedAbsence,
                        fravaerskodeReader.Picture,
                        fravaerskodeReader.TessCode,
                        fravaerskodeReader.CategoryId,
                        fravaerskodeReader.DrawCategoryId,
                        fravaerskodeReader.FutureAbsenceCode,
                        fravaerskodeReader.UpdateProduction,
                        fravaerskodeReader.HalfAbsenceDay,
                        fravaerskodeReader.WholeAbsenceDay,
                        fravaerskodeReader.CodeForLateIn,
                        fravaerskodeReader.UpdateSumTime,
                        fravaerskodeReader.OverrideHoliday,
                        fravaerskodeReader.LimitToDay,
                        fravaerskodeReader.ReplaceExtra,
                        fravaerskodeReader.OnlyInCoreTime,
                        fravaerskodeReader.WithoutBreak,
                        fravaerskodeReader.ReasonTextMandatory,
                        fravaerskodeReader.VisibleInRegistration,
                        fravaerskodeReader.VisibleInMaintenance,
                        fravaerskodeReader.VisibleInAbsence,
                        fravaerskodeReader.VisibleInSickleave,
                        fravaerskodeReader.VisibleInAbsenceOverlaps,
                        fravaerskodeReader.AbsenceColor,
                        fravaerskodeReader.PrivateAppointment,
                        fravaerskodeReader.OnlyAlldayAbsenceInPlannedAbsence,
                        fravaerskodeReader.ManagedExternally,
                        fravaerskodeReader.RestingTime,
                        fravaerskodeReader.HelpText);

                    // Dictionary.Add throws ArgumentException if two rows yield the same
                    // FravaerskodeNr. The catch below logs that exception and rethrows it like any
                    // other.
                    dicFravaerskoder.Add(cargo.FravaerskodeNr, cargo);
                }

                // Exit is traced only on success. The failure path is traced by TraceCatch
                // instead.
                Log.TraceExit(dicFravaerskoder);
                return dicFravaerskoder;
            }
            catch (Exception ex)
            {
                // Logs the exception, then the bare throw rethrows the same exception with its
                // stack trace. Callers therefore see the original database or mapping error rather
                // than a wrapper.
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                // Runs after the return as well as after the rethrow, so the reader is closed
                // whether mapping finishes or fails.
                if (dr != null)
                    dr.Close();
            }
        }

        /// <summary>
        /// Lists all absenceCode not  tomorrow absence code
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        [Log]
        public GeneriskIdOgCargoListe<int, FravaerskodeCargo> ListAbsenceCodeNotTomorrowCode(ITransactionHelper transaction)
        {
            // This method has no manual TraceEntry or TraceExit calls, unlike the methods around
            // it.
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            var dicFravaerskoder = new Dictionary<int, FravaerskodeCargo>();
            // Leaves out tomorrow codes and the code numbers 0 and 1, sorted by number. Because a
            // comparison with NULL is not true in SQL, rows with a NULL fremtidig_fravaerskode are
            // dropped as well. Example: codes 0, 1, 2 and 5, where 5 has flag 1, return only code
            // 2.
            string sql = "SELECT * FROM fravaerskode WHERE fremtidig_fravaerskode <> 1 AND fravaerskode_nr NOT IN (0,1) ORDER BY fravaerskode_nr ASC";
            try
            {
                // The same choice as elsewhere: the caller's transaction when one is given,
                // otherwise the helper runs the query alone.
                if (transaction != null)
                    dr = dh.ExecuteReader(transaction, CommandType.Text, sql);
                else
                    dr = dh.ExecuteReader(CommandType.Text, sql); 

                // Created once before the loop and read again after every Read, as in
                // ListAbsenceCodesInListOrAll.
                var fravaerskodeReader = new AbsenceCodeReader(dr);
                while (dr.Read())
                {
                    FravaerskodeCargo cargo = new FravaerskodeCargo(fravaerskodeReader.AbsenceCodeId,
                        fravaerskodeReader.AbsenceCodeName,
                        fravaerskodeReader.UpdateFlexTime,
                        fravaerskodeReader.UpdateFlexTimeWithoutLimit,
                        fravaerskodeReader.UpdateNormalTime,
                        fravaerskodeReader.UpdateExtra,
                        fravaerskodeReader.UpdateOvertime,
                        fravaerskodeReader.LimitedAbsence,
                        fravaerskodeReader.Picture,
                        fravaerskodeReader.TessCode,
                        fravaerskodeReader.CategoryId,
                        fravaerskodeReader.DrawCategoryId,
                        fravaerskodeReader.FutureAbsenceCode,
                        fravaerskodeReader.UpdateProduction,
                        fravaerskodeReader.HalfAbsenceDay,
                        fravaerskodeReader.WholeAbsenceDay,
                        fravaerskodeReader.CodeForLateIn,
                        fravaerskodeReader.UpdateSumTime,
                        fravaerskodeReader.OverrideHoliday,
                        fravaerskodeReader.LimitToDay,
                        fravaerskodeReader.ReplaceExtra,
                        fravaerskodeReader.OnlyInCoreTime,
                        fravaerskodeReader.WithoutBreak,
                        fravaerskodeReader.ReasonTextMandatory,
                        fravaerskodeReader.VisibleInRegistration,
                        fravaerskodeReader.VisibleInMaintenance,
                        fravaerskodeReader.VisibleInAbsence,
                        fravaerskodeReader.VisibleInSickleave,
                        fravaerskodeReader.VisibleInAbsenceOverlaps,
                        fravaerskodeReader.AbsenceColor,
                        fravaerskodeReader.PrivateAppointment,
                        fravaerskodeReader.OnlyAlldayAbsenceInPlannedAbsence,
                        fravaerskodeReader.ManagedExternally,
                        fravaerskodeReader.RestingTime,
                        fravaerskodeReader.HelpText);

                    // A duplicate FravaerskodeNr makes Add throw. With no catch in this method,
                    // that exception goes straight to the caller after the finally block closes
                    // the reader.
                    dicFravaerskoder.Add(cargo.FravaerskodeNr, cargo);
                }
            }
            finally
            {
                // Closes the reader whether the loop completes or throws. This method has no
                // trace-and-rethrow step, so exceptions pass through untouched.
                if (dr != null)
                    dr.Close();
            }
            // Rows were added in ascending fravaerskode_nr order, as fixed by the ORDER BY, before
            // the dictionary is wrapped for the caller.
            return new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(dicFravaerskoder, false);
        }

        public FravaerskodeCargo GetTomorrowAbsenceCode(int categoryNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { categoryNr, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            // Starts as an empty cargo, so when no row matches, the method returns this default
            // object rather than null. GetAbsenceCode returns null in the same situation.
            var cargo = new FravaerskodeCargo();
            // The placeholder name comes from DataHelper.GetParameterName("categoryNr") so that it
            // matches the parameter created with the same name below. The category number is bound
            // as a value, not written into the SQL text.
            string sql = "Select * from fravaerskode where fremtidig_fravaerskode=1 and kategori_nr=" + DataHelper.GetParameterName("categoryNr");
            try
            {
                // This inner try covers only building the parameters and executing the query.
                // Failures there become CouldNotFetchDataException carrying the category number,
                // while errors during the row mapping below are not wrapped.
                try
                {
                    var parameters = new IDataParameter[]
                                                 {
                                                     DataHelper.GetParameter("categoryNr", categoryNr)
                                                 };
                    if (transaction != null)
                        dr = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                    else
                        dr = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                catch (DbException ex)
                {
                    // DbException is caught before Exception because C# rejects a more general
                    // catch placed ahead of a more specific one. Both branches produce the same
                    // exception type.
                    throw new CouldNotFetchDataException("Feil oppsto under henting av fravaerskode fra i morgen koblet til kategori =" + categoryNr.ToString(), ex);
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av fravaerskode fra i morgen koblet til kategori ==" + categoryNr.ToString(), ex);
                }

                // Reads only the first row. If a category has several tomorrow codes, for example
                // 90 and 91 both in category 4, whichever the database returns first is used and
                // the rest are ignored.
                if (dr.Read())
                {
                    // Built only after Read succeeded, so it wraps a reader already positioned on
                    // a row.
                    var fravaerskodeReader = new AbsenceCodeReader(dr);
                    cargo = new FravaerskodeCargo(fravaerskodeReader.AbsenceCodeId,
                      fravaerskodeReader.AbsenceCodeName,
                      fravaerskodeReader.UpdateFlexTime,
                      fravaerskodeReader.UpdateFlexTimeWithoutLimit,
                      fravaerskodeReader.UpdateNormalTime,
                      fravaerskodeReader.UpdateExtra,
                      fravaerskodeReader.UpdateOvertime,
                      fravaerskodeReader.LimitedAbsence,
                      fravaerskodeReader.Picture,
                      fravaerskodeReader.TessCode,
                      fravaerskodeReader.CategoryId,
                      fravaerskodeReader.DrawCategoryId,
                      fravaerskodeReader.FutureAbsenceCode,
                      fravaerskodeReader.UpdateProduction,
                      fravaerskodeReader.HalfAbsenceDay,
                      fravaerskodeReader.WholeAbsenceDay,
                      fravaerskodeReader.CodeForLateIn,
                      fravaerskodeReader.UpdateSumTime,
                      fravaerskodeReader.OverrideHoliday,
                      fravaerskodeReader.LimitToDay,
                      fravaerskodeReader.ReplaceExtra,
                      fravaerskodeReader.OnlyInCoreTime,
                      fravaerskodeReader.WithoutBreak,
                      fravaerskodeReader.ReasonTextMandatory,
                      fravaerskodeReader.VisibleInRegistration,
                      fravaerskodeReader.VisibleInMaintenance,
                      fravaerskodeReader.VisibleInAbsence,
                      fravaerskodeReader.VisibleInSickleave,
                      fravaerskodeReader.VisibleInAbsenceOverlaps,
                      fravaerskodeReader.AbsenceColor,
                      fravaerskodeReader.PrivateAppointment,
                      fravaerskodeReader.OnlyAlldayAbsenceInPlannedAbsence,
                      fravaerskodeReader.ManagedExternally,
                      fravaerskodeReader.RestingTime,
                      fravaerskodeReader.HelpText);

                }
            }
            finally
            {
                // If the inner try threw before ExecuteReader returned, dr is still null and there
                // is nothing to close.
                if (dr != null)
                    dr.Close();
            }
            // Traces either the mapped cargo or the empty default object.
            Log.TraceExit(cargo);
            return cargo;
        }

        public FravaerskodeCargo GetAbsenceCode(int absenceNr, ITransactionHelper transaction)
        {
             Log.TraceEntry(new object[] { absenceNr, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            // Stays null when no qualifying row exists. Callers must therefore check for null
            // before using the result.
            FravaerskodeCargo cargo = null;
            // The fremtidig_fravaerskode<>1 condition excludes tomorrow codes and rows whose flag
            // is NULL. Example: code 90 with flag 1 gives true from CheckIfAbsenceIdExist(90) but
            // null from GetAbsenceCode(90).
            string sql = "Select * from fravaerskode where fremtidig_fravaerskode<>1 and fravaerskode_nr=" + DataHelper.GetParameterName("absenceNr");
            try
            {
                // Only query execution is wrapped into CouldNotFetchDataException with the
                // requested id. Mapping errors after Read pass through unchanged.
                try
                {
                    var parameters = new IDataParameter[]
                                                 {
                                                     DataHelper.GetParameter("absenceNr", absenceNr)
                                                 };
                    if (transaction != null)
                        dr = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                    else
                        dr = dh.ExecuteReader(CommandType.Text, sql, parameters);
                }
                catch (DbException ex)
                {
                    throw new CouldNotFetchDataException("Failed to retrieve absence code with id =" + absenceNr.ToString(), ex);
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Failed to retrieve absence code with id  =" + absenceNr.ToString(), ex);
                }

                // At most one row is mapped, even if the query returns more.
                if (dr.Read())
                {
                    var fravaerskodeReader = new AbsenceCodeReader(dr);
                    cargo = new FravaerskodeCargo(fravaerskodeReader.AbsenceCodeId,
                      fravaerskodeReader.AbsenceCodeName,
                      fravaerskodeReader.UpdateFlexTime,
                      fravaerskodeReader.UpdateFlexTimeWithoutLimit,
                      fravaerskodeReader.UpdateNormalTime,
                      fravaerskodeReader.UpdateExtra,
                      fravaerskodeReader.UpdateOvertime,
                      fravaerskodeReader.LimitedAbsence,
                      fravaerskodeReader.Picture,
                      fravaerskodeReader.TessCode,
                      fravaerskodeReader.CategoryId,
                      fravaerskodeReader.DrawCategoryId,
                      fravaerskodeReader.FutureAbsenceCode,
                      fravaerskodeReader.UpdateProduction,
                      fravaerskodeReader.HalfAbsenceDay,
                      fravaerskodeReader.WholeAbsenceDay,
                      fravaerskodeReader.CodeForLateIn,
                      fravaerskodeReader.UpdateSumTime,
                      fravaerskodeReader.OverrideHoliday,
                      fravaerskodeReader.LimitToDay,
                      fravaerskodeReader.ReplaceExtra,
                      fravaerskodeReader.OnlyInCoreTime,
                      fravaerskodeReader.WithoutBreak,
                      fravaerskodeReader.ReasonTextMandatory,
                      fravaerskodeReader.VisibleInRegistration,
                      fravaerskodeReader.VisibleInMaintenance,
                      fravaerskodeReader.VisibleInAbsence,
                      fravaerskodeReader.VisibleInSickleave,
                      fravaerskodeReader.VisibleInAbsenceOverlaps,
                      fravaerskodeReader.AbsenceColor,
                      fravaerskodeReader.PrivateAppointment,
                      fravaerskodeReader.OnlyAlldayAbsenceInPlannedAbsence,
                      fravaerskodeReader.ManagedExternally,
                      fravaerskodeReader.RestingTime,
                      fravaerskodeReader.HelpText);

                }
            }
            finally
            {
                // Closes the reader on every path. dr is null only if execution failed before a
                // reader was returned.
                if (dr != null)
                    dr.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        public bool CheckIfAbsenceCodeCanBeUsedOnPage(int absenceNr, AbsenceCodeFilterEnum pageEnum, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { absenceNr, pageEnum, transaction });

            var dh = DataHelper.GetDataHelperObject();
            string pageName;
            // Maps the page to the suffix of a visible_in_ column. Any enum value without a case
            // throws NotSupportedException before the database is touched.
            switch (pageEnum)
            {
                case AbsenceCodeFilterEnum.Registration:
                    pageName = "registration";
                    break;
                case AbsenceCodeFilterEnum.Maintenance:
                    pageName = "maintenance";
                    break;
                case AbsenceCodeFilterEnum.Absence:
                    pageName = "absence";
                    break;
                case AbsenceCodeFilterEnum.SickLeave:
                    pageName = "sickleave";
                    break;
                case AbsenceCodeFilterEnum.AbsenceOverlaps:
                    pageName = "absence_overlaps";
                    break;
                default:
                    throw new NotSupportedException("Ansece Code filter not supported: " + pageEnum.ToString());
            }

            string sql = string.Format("SELECT COUNT(*) FROM fravaerskode WHERE fravaerskode_nr=" + DataHelper.GetParameterName("absenceNr") + " and visible_in_{0}=1", pageName);

            var parameters = new IDataParameter[] { DataHelper.GetParameter("absenceNr", absenceNr) };
            // The result is COUNT(*) from whichever overload fits the transaction argument.
            var returnvalue = (transaction != null ? dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters) : dh.ExecuteScalar(CommandType.Text, sql, parameters));
            
            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            // Example: code 12 with visible_in_absence=1 counts 1 and gives true. A hidden code
            // and a missing code both count 0 and give false, so false does not tell the two
            // apart.
            bool toReturn = (Convert.ToInt32(returnvalue) != 0);
            Log.TraceExit(toReturn);
            return toReturn;
        }

        public bool CheckIfAbsenceNameExist(int absenceNr, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { absenceNr, name, transaction });

            var dh = DataHelper.GetDataHelperObject();
            // Despite its name, this variable holds a row count from COUNT(*), not a number of
            // columns.
            int columns;
            IDataParameter[] parameters = new IDataParameter[]
                                              {
                                                  DataHelper.GetParameter("name", name),
                                                  DataHelper.GetParameter("absenceNr", absenceNr)
                                              };
            // Counts rows that share the name but have a different number, so a code keeping its
            // own name is not a clash. Example: if code 5 is named "Syk", then (5, "Syk") counts 0
            // and gives false, while (6, "Syk") counts 1 and gives true.
            string sql = "SELECT COUNT(*) FROM fravaerskode WHERE fravaerskode_navn =" + DataHelper.GetParameterName("name") +
                         " and fravaerskode_nr<>" + DataHelper.GetParameterName("absenceNr");
            // The transaction is checked in the opposite order to the other methods, but the
            // effect is the same.
            if (transaction == null)
                columns = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters));
            else
                columns = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));

            // True when at least one other code already uses the name.
            bool toReturn = (columns != 0);
            Log.TraceExit(toReturn);
            return toReturn;
        }

        public bool CheckIfAbsenceIdExist(int absenceNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { absenceNr, transaction });

            var dh = DataHelper.GetDataHelperObject();
            int columns;
            IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("absenceNr", absenceNr) };
            // No fremtidig_fravaerskode condition, so tomorrow codes count as existing too.
            string sql = "SELECT COUNT(*) FROM fravaerskode WHERE fravaerskode_nr=" + DataHelper.GetParameterName("absenceNr");
            if (transaction == null)
                columns = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters));
            else
                columns = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters));

            // Any count above zero gives true. A unique number gives a count of 0 or 1.
            bool toReturn = (columns != 0);
            Log.TraceExit(toReturn);
            return toReturn;
        }

        #region Insert/Update/Delete
        /// <summary>
        /// Overwrites every column named in the SQL for the row whose fravaerskode_nr equals
        /// cargo.FravaerskodeNr and returns the number of rows changed. Example: an existing code
        /// 12 gives 1, and an absent 999 gives 0. The WHERE clause has no tomorrow-code condition,
        /// so tomorrow codes can be updated and their flag changed.
        /// </summary>
        [Log]
        public int UpdateAbsenceCode(FravaerskodeCargo cargo, ITransactionHelper transaction)
        {
            var dh = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // Each @name in this text has a parameter of the same name in the array below. The
            // array does not follow the text order; HelpText comes after FravaerskodeNr. Adding a
            // column means adding both the SET entry and the matching parameter.
            string sql = @"
            UPDATE fravaerskode SET fravaerskode_navn=@FravaerskodeNavn,oppdater_fleks=@OppdaterFleks,oppdater_fleks_uten_grense=@OppdaterFleksUtenGrense,
                oppdater_normaltid=@OppdaterNormaltid, oppdater_tillegg=@OppdaterTillegg,oppdater_overtid=@OppdaterOvertid,begrenset_fravaer=@BegrensetFravaer,
                bilde=@Bilde,tess_kode=@TessKode, kategori_nr=@KategoriNr,trekk_kategori_nr=@TrekkKategoriNr, fremtidig_fravaerskode=@FremtidigFravaerskode,
                oppdater_prod=@OppdaterProd,
                fravaerskode_halv_fravdag=@FravaerskodeHalvFravdag,fravaerskode_hel_fravdag=@FravaerskodeHelFravdag,fravaerskode_sent_inn=@FravaerskodeSentInn,
                oppdater_sumtid=@OppdaterSumtid,overstyr_hellig=@OverstyrHellig,begrens_til_dag=@BegrensTilDag,erstatt_tillegg=@ErstattTillegg,kun_i_ktid=@KunIKtid,
                uten_pause=@UtenPause, reason_text_mandatory=@ReasonTextMandatory,visible_in_registration=@VisibleInRegistration,visible_in_maintenance=@VisibleInMaintenance,
                visible_in_absence=@VisibleInAbsence,visible_in_sickleave=@VisibleInSickLeave, visible_in_absence_overlaps=@VisibleInAbsenceOverlaps,
                absence_color=@AbsenceColor,private_appointment=@PrivateAppointment,only_as_all_day_absence=@OnlyAlldayAbsenceInPlannedAbsence,
                managed_externally = @ManagedExternally, help_text = @HelpText
            WHERE fravaerskode_nr = @FravaerskodeNr";

            try
            {
                // Each cargo value passes through a DataHelper conversion helper before binding.
                // The exception is FravaerskodeNr, the WHERE key, which is bound as the raw value.
                IDataParameter[] parameters =  
                    {   DataHelper.GetParameter("FravaerskodeNavn", DataHelper.EmptyString2Null(cargo.FravaerskodeNavn)),
                        DataHelper.GetParameter("OppdaterFleks", DataHelper.IntMin2inull(cargo.OppdaterFleks)),
                        DataHelper.GetParameter("OppdaterFleksUtenGrense", DataHelper.IntMin2inull(cargo.OppdaterFleksUtenGrense)),
                        DataHelper.GetParameter("OppdaterNormaltid", DataHelper.IntMin2inull(cargo.OppdaterNormaltid)),
                        DataHelper.GetParameter("OppdaterTillegg", DataHelper.IntMin2inull(cargo.OppdaterTillegg)),
                        DataHelper.GetParameter("OppdaterOvertid", DataHelper.IntMin2inull(cargo.OppdaterOvertid)),
                        DataHelper.GetParameter("BegrensetFravaer", DataHelper.DateTime2dbDateTimeFormat(cargo.BegrensetFravaer)),
                        DataHelper.GetParameter("Bilde", DataHelper.EmptyString2Null(cargo.Bilde)),
                        DataHelper.GetParameter("TessKode", DataHelper.IntMin2inull(cargo.TessKode)),
                        DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(cargo.KategoriNr)),
                        DataHelper.GetParameter("TrekkKategoriNr", DataHelper.IntMin2inull(cargo.TrekkKategoriNr)),
                        DataHelper.GetParameter("FremtidigFravaerskode", DataHelper.IntMin2inull(cargo.FremtidigFravaerskode)),
                        DataHelper.GetParameter("OppdaterProd", DataHelper.IntMin2inull(cargo.OppdaterProd)),
                        DataHelper.GetParameter("FravaerskodeHalvFravdag", DataHelper.DoubleMinToDBNull(cargo.FravaerskodeHalvFravdag)),
                        DataHelper.GetParameter("FravaerskodeHelFravdag", DataHelper.DoubleMinToDBNull(cargo.FravaerskodeHelFravdag)),
                        DataHelper.GetParameter("FravaerskodeSentInn", DataHelper.IntMin2inull(cargo.FravaerskodeSentInn)),
                        DataHelper.GetParameter("OppdaterSumtid", DataHelper.IntMin2inull(cargo.OppdaterSumtid)),
                        DataHelper.GetParameter("OverstyrHellig", DataHelper.IntMin2inull(cargo.OverstyrHellig)),
                        DataHelper.GetParameter("BegrensTilDag", DataHelper.IntMin2inull(cargo.BegrensTilDag)),
                        DataHelper.GetParameter("ErstattTillegg", DataHelper.IntMin2inull(cargo.ErstattTillegg)),
                        DataHelper.GetParameter("KunIKtid", DataHelper.IntMin2inull(cargo.KunIKtid)),
                        DataHelper.GetParameter("UtenPause", DataHelper.IntMin2inull(cargo.UtenPause)),
                        DataHelper.GetParameter("ReasonTextMandatory", DataHelper.Bool2Int(cargo.ReasonTextMandatory)),
                        DataHelper.GetParameter("VisibleInRegistration", DataHelper.IntMin2inull(cargo.VisibleInRegistration)),
                        DataHelper.GetParameter("VisibleInMaintenance", DataHelper.IntMin2inull(cargo.VisibleInMaintenance)),
                        DataHelper.GetParameter("VisibleInAbsence", DataHelper.IntMin2inull(cargo.VisibleInAbsence)),
                        DataHelper.GetParameter("VisibleInSickLeave", DataHelper.IntMin2inull(cargo.VisibleInSickLeave)),
                        DataHelper.GetParameter("VisibleInAbsenceOverlaps", DataHelper.IntMin2inull(cargo.VisibleInAbsenceOverlaps)),
                        DataHelper.GetParameter("AbsenceColor", DataHelper.EmptyString2Null(cargo.AbsenceColor)),
                        DataHelper.GetParameter("PrivateAppointment", DataHelper.IntMin2inull(cargo.PrivateAppointment)),
                        DataHelper.GetParameter("OnlyAlldayAbsenceInPlannedAbsence", DataHelper.Bool2Int(cargo.OnlyAlldayAbsenceInPlannedAbsence)),
                        DataHelper.GetParameter("ManagedExternally", DataHelper.Bool2Int(cargo.ManagedExternally)),
                        DataHelper.GetParameter("FravaerskodeNr", cargo.FravaerskodeNr),
                        DataHelper.GetParameter("HelpText", DataHelper.EmptyString2Null(cargo.HelpText)),
                    };

                // The UPDATE runs through a reader, and its RecordsAffected supplies the row
                // count. The finally block then closes that reader.
                dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, parameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                return dr.RecordsAffected;
            }
            finally
            {
                // Closes the reader after the count has been read, including when execution threw
                // and dr is still null.
                if (dr != null) dr.Close();
            }
        }

        /// <summary>
        /// Inserts one row using the fravaerskode_nr supplied in the cargo; no number is generated
        /// here. The method returns the count from ExecuteNonQuery. It has no try block and opens
        /// no reader, so database errors reach the caller directly and nothing needs closing.
        /// </summary>
        [Log]
        public int NewAbsenceCode(FravaerskodeCargo cargo, ITransactionHelper transaction)
        {            
            // Supplies 34 parameters, one for each column in the INSERT below, matched by name to
            // the @ placeholders.
            IDataParameter[] parameters =  
                {   DataHelper.GetParameter("FravaerskodeNr", DataHelper.Null2IntMin(cargo.FravaerskodeNr)),
                    DataHelper.GetParameter("FravaerskodeNavn", DataHelper.EmptyString2Null(cargo.FravaerskodeNavn)),
                    DataHelper.GetParameter("OppdaterFleks", DataHelper.IntMin2inull(cargo.OppdaterFleks)),
                    DataHelper.GetParameter("OppdaterFleksUtenGrense", DataHelper.IntMin2inull(cargo.OppdaterFleksUtenGrense)),
                    DataHelper.GetParameter("OppdaterNormaltid", DataHelper.IntMin2inull(cargo.OppdaterNormaltid)),
                    DataHelper.GetParameter("OppdaterTillegg", DataHelper.IntMin2inull(cargo.OppdaterTillegg)),
                    DataHelper.GetParameter("OppdaterOvertid", DataHelper.IntMin2inull(cargo.OppdaterOvertid)),
                    DataHelper.GetParameter("BegrensetFravaer", DataHelper.DateTime2dbDateTimeFormat(cargo.BegrensetFravaer)),
                    DataHelper.GetParameter("Bilde", DataHelper.EmptyString2Null(cargo.Bilde)),
                    DataHelper.GetParameter("TessKode", DataHelper.IntMin2inull(cargo.TessKode)),
                    DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(cargo.KategoriNr)),
                    DataHelper.GetParameter("TrekkKategoriNr", DataHelper.IntMin2inull(cargo.TrekkKategoriNr)),
                    DataHelper.GetParameter("FremtidigFravaerskode", DataHelper.IntMin2inull(cargo.FremtidigFravaerskode)),
                    DataHelper.GetParameter("OppdaterProd", DataHelper.IntMin2inull(cargo.OppdaterProd)),
                    DataHelper.GetParameter("FravaerskodeHalvFravdag", DataHelper.DoubleMinToDBNull(cargo.FravaerskodeHalvFravdag)),
                    DataHelper.GetParameter("FravaerskodeHelFravdag", DataHelper.DoubleMinToDBNull(cargo.FravaerskodeHelFravdag)),
                    DataHelper.GetParameter("FravaerskodeSentInn", DataHelper.IntMin2inull(cargo.FravaerskodeSentInn)),
                    DataHelper.GetParameter("OppdaterSumtid", DataHelper.IntMin2inull(cargo.OppdaterSumtid)),
                    DataHelper.GetParameter("OverstyrHellig", DataHelper.IntMin2inull(cargo.OverstyrHellig)),
                    DataHelper.GetParameter("BegrensTilDag", DataHelper.IntMin2inull(cargo.BegrensTilDag)),
                    DataHelper.GetParameter("ErstattTillegg", DataHelper.IntMin2inull(cargo.ErstattTillegg)),
                    DataHelper.GetParameter("KunIKtid", DataHelper.IntMin2inull(cargo.KunIKtid)),
                    DataHelper.GetParameter("UtenPause", DataHelper.IntMin2inull(cargo.UtenPause)),
                    DataHelper.GetParameter("ReasonTextMandatory", DataHelper.Bool2Int(cargo.ReasonTextMandatory)),
                    DataHelper.GetParameter("VisibleInRegistration", DataHelper.IntMin2inull(cargo.VisibleInRegistration)),
                    DataHelper.GetParameter("VisibleInMaintenance", DataHelper.IntMin2inull(cargo.VisibleInMaintenance)),
                    DataHelper.GetParameter("VisibleInAbsence", DataHelper.IntMin2inull(cargo.VisibleInAbsence)),
                    DataHelper.GetParameter("VisibleInSickLeave", DataHelper.IntMin2inull(cargo.VisibleInSickLeave)),
                    DataHelper.GetParameter("VisibleInAbsenceOverlaps", DataHelper.IntMin2inull(cargo.VisibleInAbsenceOverlaps)),
                    DataHelper.GetParameter("AbsenceColor", DataHelper.EmptyString2Null(cargo.AbsenceColor)),
                    DataHelper.GetParameter("PrivateAppointment", DataHelper.IntMin2inull(cargo.PrivateAppointment)),
                    DataHelper.GetParameter("OnlyAlldayAbsenceInPlannedAbsence", DataHelper.Bool2Int(cargo.OnlyAlldayAbsenceInPlannedAbsence)),
                    DataHelper.GetParameter("ManagedExternally", DataHelper.Bool2Int(cargo.ManagedExternally)),
                    DataHelper.GetParameter("HelpText", DataHelper.EmptyString2Null(cargo.HelpText)),
                    
                };

            
            // Column names and VALUES entries pair up by position. For example,
            // only_as_all_day_absence receives @OnlyAlldayAbsenceInPlannedAbsence and
            // fremtidig_fravaerskode receives @FremtidigFravaerskode, so both lists must be kept
            // in the same order.
            string sql = @"
                INSERT INTO fravaerskode(fravaerskode_nr,fravaerskode_navn,oppdater_fleks,oppdater_fleks_uten_grense,oppdater_normaltid,
                    oppdater_tillegg,oppdater_overtid,begrenset_fravaer,bilde,tess_kode,kategori_nr,trekk_kategori_nr,
                    fremtidig_fravaerskode,oppdater_prod,fravaerskode_halv_fravdag,fravaerskode_hel_fravdag,
                    fravaerskode_sent_inn,oppdater_sumtid,overstyr_hellig,begrens_til_dag,erstatt_tillegg,
                    kun_i_ktid,uten_pause,reason_text_mandatory,visible_in_registration,
                    visible_in_maintenance,visible_in_absence,visible_in_sickleave,visible_in_absence_overlaps,
                    absence_color,private_appointment, only_as_all_day_absence, managed_externally, help_text)
                VALUES (@FravaerskodeNr, @FravaerskodeNavn, @OppdaterFleks, @OppdaterFleksUtenGrense, @OppdaterNormaltid,
                    @OppdaterTillegg, @OppdaterOvertid, @BegrensetFravaer, @Bilde, @TessKode, @KategoriNr,
                    @TrekkKategoriNr, @FremtidigFravaerskode, @OppdaterProd, @FravaerskodeHalvFravdag, @FravaerskodeHelFravdag,
                    @FravaerskodeSentInn, @OppdaterSumtid, @OverstyrHellig, @BegrensTilDag, @ErstattTillegg,
                    @KunIKtid, @UtenPause, @ReasonTextMandatory, @VisibleInRegistration, @VisibleInMaintenance,
                    @VisibleInAbsence, @VisibleInSickLeave, @VisibleInAbsenceOverlaps, @AbsenceColor, @PrivateAppointment,
                    @OnlyAlldayAbsenceInPlannedAbsence, @ManagedExternally, @HelpText)";

            // The helper is fetched only after the parameters and SQL are built. Nothing runs
            // against the database until the execute call.
            var dh = DataHelper.GetDataHelperObject();
            // The caller's transaction is used when one is given, otherwise the insert runs alone.
            if (transaction != null)
                return dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            return dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Deletes the code with this number whether or not it is a tomorrow code. Returns the
        /// number of rows removed, which is 0 when no such code exists.
        /// </summary>
        public int DeleteAbsenceCode(int fravaerskodeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fravaerskodeNr, transaction });

            var dh = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            // The placeholder comes from GetParameterName so that it matches the parameter named
            // "fravaerskodeNr" below.
            string sql = "Delete from fravaerskode where fravaerskode_nr=" + DataHelper.GetParameterName("fravaerskodeNr");
            try
            {
                var parameters = new IDataParameter[] { DataHelper.GetParameter("fravaerskodeNr", fravaerskodeNr) };
                // The DELETE runs through a reader so that RecordsAffected can be read from it.
                if (transaction != null)
                    dr = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                else
                    dr = dh.ExecuteReader(CommandType.Text, sql, parameters);

                // The count is read before the finally block closes the reader.
                int toReturn = dr.RecordsAffected;
                Log.TraceExit(toReturn);
                return toReturn;
            }
            finally
            {
                // Closes the reader after success or failure. dr stays null if execution threw.
                if (dr != null) 
                    dr.Close();
            }
        }
        /// <summary>
        /// Deletes every tomorrow code in the category and returns how many were removed. Example:
        /// category 4 holding tomorrow codes 90 and 91 gives 2. GetTomorrowAbsenceCode, by
        /// contrast, reads only the first such row.
        /// </summary>
        public int DeleteAbsenceTomorrowCodeForAbsenceCode(int categoryNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {categoryNr, transaction });

            var dh = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            // Both conditions are required: rows in the category whose fremtidig_fravaerskode is
            // not 1 are kept.
            string sql = "Delete from fravaerskode where fremtidig_fravaerskode=1 and kategori_nr=" + DataHelper.GetParameterName("categoryNr");
            try
            {
                var parameters = new IDataParameter[] { DataHelper.GetParameter("categoryNr", categoryNr) };
                if (transaction != null)
                    dr = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                else
                    dr = dh.ExecuteReader(CommandType.Text, sql, parameters);
                
                // A return of 0 means the category had no tomorrow code, not that the delete
                // failed.
                int toReturn = dr.RecordsAffected;
                Log.TraceExit(toReturn);
                return toReturn;
            }
            finally
            {
                // Closes the reader after the count has been read or after a failure.
                if (dr != null)
                    dr.Close();
            }
        }
        #endregion
        #endregion
    }
}
