/*
 * Reads and writes absence-check data with SQL. OppdaterBehandlet sets the handled flag on one
 * absence row and throws when the update fails or changes no rows. Three methods list, clear and
 * fill a caller-named table of absence codes, and each one checks the name before putting it into
 * SQL text. HentFravaersSjekk and UpdateFravaersSjekk load and save one fravsjekk rule row through
 * AbsenceCheckCargo. Every method takes an optional ITransactionHelper, so a caller can group
 * several of these calls into one transaction.
 */
using Dapper;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// Data access for absence-check rules and absence rows, built on AbstractDataAccess, which
	/// provides the BatchInsert used below.
	/// </summary>
	public class FravaersSjekkSqlDB : AbstractDataAccess
	{
		/// <summary>
		/// One static tracer is shared by all instances; every public method brackets its work with
		/// TraceEntry and TraceExit.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(FravaersSjekkSqlDB));

		public FravaersSjekkSqlDB()
		{
			Log.TraceEntry();

			Log.TraceExit();
		}

		/// <summary>
		/// Marks one absence row, found by employee number, start date and absence code, as handled
		/// or not handled. Parameter names in the SQL come from GetParameterName, so they match the
		/// provider's placeholder syntax and the names given to GetParameter below.
		/// </summary>
		public void OppdaterBehandlet(long ansattNr, DateTime fraDato, int fravaerskodeNr, bool fravaerBehandlet, ITransactionHelper transaction)
		{
			Log.TraceEntry(ansattNr, fraDato, fravaerskodeNr, fravaerBehandlet, transaction);

			IDataHelper helper = DataHelper.GetDataHelperObject();
			IDataParameter[] parameterArray;
			int rows;

			string sql = "update fravaer set fravaer_behandlet = " + DataHelper.GetParameterName("fravaerBehandlet") +
				" where ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + 
				" and fravaer_fra_dato = " + DataHelper.GetParameterName("fraDato") +
				" and fravaerskode_nr = " + DataHelper.GetParameterName("fravaerskodeNr");


			try
			{
				// The values are converted for the column types: the bool becomes an int through
				// Bool2Int, the date goes through DateTime2dbDateTimeFormat, and the code goes
				// through IntMin2inull.
				parameterArray = new IDataParameter[] {
					DataHelper.GetParameter("fravaerBehandlet",  DataHelper.Bool2Int(fravaerBehandlet)),
					DataHelper.GetParameter("ansattNr", ansattNr),
					DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
					DataHelper.GetParameter("fravaerskodeNr", DataHelper.IntMin2inull(fravaerskodeNr))
				};

				// With no transaction, the helper runs the statement on its own. Otherwise the
				// statement joins the caller's transaction, so a later rollback also undoes it.
				if (transaction == null)
				{
					rows = helper.ExecuteNonQuery(System.Data.CommandType.Text, sql, parameterArray);
				}
				else
				{
					rows = helper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, parameterArray);
				}
			}
			catch (System.Data.Common.DbException e)
			{
				// Only provider DbExceptions are caught here. They are rethrown as
				// CouldNotSaveDataException carrying the key values and the provider message, so
				// the caller can tell which row failed.
				CouldNotSaveDataException cneb = new CouldNotSaveDataException("Lagre fravaer_behandlet feilet. Ansatt: " + ansattNr.ToString() + " fradato: " + fraDato.ToLongDateString() + "Fraværskode: " + fravaerskodeNr.ToString() + " Feilmelding:" + e.Message);
				Log.TraceThrow(cneb);
				throw cneb;
			}

			// A statement that succeeds but matches no row is also treated as a failure. A caller
			// gets an exception instead of a silent no-op when the absence row does not exist.
			if (rows == 0)
			{
				CouldNotSaveDataException cneb = new CouldNotSaveDataException("Lagret ingen rader med fravær behandlet. Ansatt: " + ansattNr.ToString() + " fradato: " + fraDato.ToLongDateString() + "Fraværskode: " + fravaerskodeNr.ToString());
				Log.TraceThrow(cneb);
				throw cneb;
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Table names cannot be bound as SQL parameters, so the three methods that take a table
		/// name check it here before interpolating it. A plain identifier such as codes_tmp or one
		/// schema-qualified name such as work.codes_tmp passes. A name containing spaces, quotes,
		/// semicolons or a second dot throws ArgumentException. Null or empty names skip the
		/// pattern check.
		/// </summary>
		private static void ValidateTableName(string tableName)
		{
			if (!string.IsNullOrEmpty(tableName) && !Regex.IsMatch(tableName, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$"))
			{
				throw new ArgumentException("Ugyldig tabellnavn: " + tableName, nameof(tableName));
			}
		}

		/// <summary>
		/// Reads every absence_code value from the named table, in the order the database returns
		/// them.
		/// </summary>
		public List<int> ListMultipleAbsenceCodes(string tableName, ITransactionHelper t)
		{
			Log.TraceEntry(tableName, t);
			ValidateTableName(tableName);
			var result = DapperHelper.Query<int>($"SELECT absence_code FROM {tableName}", t).AsList();
			Log.TraceExit(result);
			return result;
		}

		/// <summary>
		/// Empties the named table without a WHERE clause, so every row goes. No parameters are
		/// bound, so null is passed for them.
		/// </summary>
		public void DeleteMultipleAbsenceCodes(string tableName, ITransactionHelper t)
		{
			Log.TraceEntry(tableName, t);
			ValidateTableName(tableName);

			DapperHelper.Execute($"DELETE FROM {tableName} ", null, t);

			Log.TraceExit();
		}

		/// <summary>
		/// Adds one row per code to the named table's absence_code column. bindFunc turns each code
		/// into a one-element value list matching that single column, and the base BatchInsert
		/// receives a chunk size of 5.
		/// </summary>
		public void InsertMultipleAbsenceCodes(string tableName, List<int> absenceCodes, ITransactionHelper t)
		{
			Log.TraceEntry(tableName, absenceCodes, t);
			ValidateTableName(tableName);

			BatchInsert<int>(
				sqlInsert: $"INSERT INTO {tableName} (absence_code)",
				items: absenceCodes,
				bindFunc: (codes) => new List<object> { codes },
				chunkSize: 5,
				transaction: t
			);

			Log.TraceExit();
		}

        /// <summary>
        /// Loads the fravsjekk row whose fs_id equals absenceRule. Most columns are aliased to
        /// AbsenceCheckCargo property names so Dapper can map them. The anonymous object's
        /// absenceRule property supplies the value for the parameter named by
        /// GetParameterName("absenceRule").
        /// </summary>
        public AbsenceCheckCargo HentFravaersSjekk(int absenceRule, ITransactionHelper transaction)
        {
			Log.TraceEntry(absenceRule, transaction);

            AbsenceCheckCargo cargo = DapperHelper.QuerySingleOrDefault<AbsenceCheckCargo>(@"SELECT fs_id,fs_arbgiv_periode AS EmployerPeriod,fs_egn_maks AS MaxSelfDeclared,fs_egn_periodelengde AS MaxDuringEmployerPeriod,fs_egn_sperre_nyansatt AS MinMonthsEmployedBeforeSelfDeclared,fs_egn_sjekktype AS FsEgnSjekkType,
            fs_egn_nulles AS CountBeforeSuspendedDate,fs_syktb_sjekktype AS SickChildCheckType,fs_syktb_maks AS SickChildMaxDays,fs_syktb_sperre_nyansatt AS MinWeeksEmployedBeforeSickChild,fs_syktb_sperre_perm AS MinWeeksAfterLeaveSickChild,arb_etter_perm_sb AS SickChildLeaveDuration,
            fs_varsel AS WarningWhenLast,fs_egn_varsel AS WarningWhenLastBut1,fs_syk_sperre_nyansatt AS MinDaysEmployedBeforeSick,fs_egn_varsel_periode AS WarningWhenTooMany,syktb_maks_timer AS SickChildMaxHours,calculated_one_child,
            calculated_two_children,calculated_more_than_two_children,min_weeks_after_leave_before_selfdeclared 
            FROM fravsjekk WHERE fs_id=" + DataHelper.GetParameterName("absenceRule"), new { absenceRule }, transaction);

			Log.TraceExit(cargo);

			return cargo;
		}

        /// <summary>
        /// Writes every rule field of cargo back to the fravsjekk row whose fs_id is cargo.FsId.
        /// Each placeholder name in the command text must equal a name given to GetParameter in the
        /// array below, or the provider cannot bind it.
        /// </summary>
        public void UpdateFravaersSjekk(AbsenceCheckCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
			int rowsAffected;

            IDataHelper helper = DataHelper.GetDataHelperObject();

            string updateCommand = "UPDATE fravsjekk SET  Fs_arbgiv_periode=" + DataHelper.GetParameterName("EmployerPeriod") + @",arb_etter_perm_sb =" + DataHelper.GetParameterName("SickChildLeaveDuration") + @",
                            fs_syk_sperre_nyansatt =" + DataHelper.GetParameterName("MinDaysEmployedBeforeSick") + @",fs_varsel =" + DataHelper.GetParameterName("WarningWhenLast") + @",
                            fs_egn_varsel =" + DataHelper.GetParameterName("WarningWhenLastBut1") + @",fs_egn_varsel_periode =" + DataHelper.GetParameterName("WarningWhenTooMany") + @",
                            fs_egn_nulles =" + DataHelper.GetParameterName("CountBeforeSuspendedDate") + @",fs_egn_sperre_nyansatt =" + DataHelper.GetParameterName("MinMonthsEmployedBeforeSelfDeclared") + @",
                            fs_egn_maks =" + DataHelper.GetParameterName("MaxSelfDeclared") + @",fs_egn_periodelengde =" + DataHelper.GetParameterName("MaxDuringEmployerPeriod") + @",
                            fs_egn_sjekktype =" + DataHelper.GetParameterName("FsEgnSjekkType") + @", fs_syktb_maks=" + DataHelper.GetParameterName("SickChildMaxDays") + @",
                            syktb_maks_timer=" + DataHelper.GetParameterName("SickChildMaxHours") + @", fs_syktb_sperre_nyansatt=" + DataHelper.GetParameterName("MinWeeksEmployedBeforeSickChild") + @",
                            fs_syktb_sperre_perm=" + DataHelper.GetParameterName("MinWeeksAfterLeaveSickChild") + @",fs_syktb_sjekktype=" + DataHelper.GetParameterName("SickChildCheckType") + @",
                            calculated_one_child=" + DataHelper.GetParameterName("CalculatedOneChild") + @",calculated_two_children=" + DataHelper.GetParameterName("CalculatedTwoChildren") + @",
                            calculated_more_than_two_children=" + DataHelper.GetParameterName("CalculatedMoreThanTwoChildren") + @",
                            min_weeks_after_leave_before_selfdeclared=" + DataHelper.GetParameterName("MinWeeksAfterLeaveBeforeSelfdeclared") + @"
                            WHERE fs_id=" + DataHelper.GetParameterName("FsId");
            try
            {
                // Integer fields pass through IntMin2inull. SickChildMaxHours is a double and uses
                // DoubleMinToDBNull instead.
                IDataParameter[] parameterArray = new IDataParameter[]
                {
                    DataHelper.GetParameter("EmployerPeriod",                          DataHelper.IntMin2inull(cargo.EmployerPeriod)),
                    DataHelper.GetParameter("SickChildLeaveDuration",                  DataHelper.IntMin2inull(cargo.SickChildLeaveDuration)),
                    DataHelper.GetParameter("MinDaysEmployedBeforeSick",               DataHelper.IntMin2inull(cargo.MinDaysEmployedBeforeSick)),
                    DataHelper.GetParameter("WarningWhenLast",                         DataHelper.IntMin2inull(cargo.WarningWhenLast)),
                    DataHelper.GetParameter("WarningWhenLastBut1",                     DataHelper.IntMin2inull(cargo.WarningWhenLastBut1)),
                    DataHelper.GetParameter("WarningWhenTooMany",                      DataHelper.IntMin2inull(cargo.WarningWhenTooMany)),
                    DataHelper.GetParameter("CountBeforeSuspendedDate",                DataHelper.IntMin2inull(cargo.CountBeforeSuspendedDate)),
                    DataHelper.GetParameter("MinMonthsEmployedBeforeSelfDeclared",     DataHelper.IntMin2inull(cargo.MinMonthsEmployedBeforeSelfDeclared)),
                    DataHelper.GetParameter("MaxSelfDeclared",                         DataHelper.IntMin2inull(cargo.MaxSelfDeclared)),
                    DataHelper.GetParameter("MaxDuringEmployerPeriod",                 DataHelper.IntMin2inull(cargo.MaxDuringEmployerPeriod)),
                    DataHelper.GetParameter("FsEgnSjekkType",                          DataHelper.IntMin2inull(cargo.FsEgnSjekkType)),
                    DataHelper.GetParameter("SickChildMaxDays",                        DataHelper.IntMin2inull(cargo.SickChildMaxDays)),
                    DataHelper.GetParameter("SickChildMaxHours",                       DataHelper.DoubleMinToDBNull(cargo.SickChildMaxHours)),
                    DataHelper.GetParameter("MinWeeksEmployedBeforeSickChild",         DataHelper.IntMin2inull(cargo.MinWeeksEmployedBeforeSickChild)),
                    DataHelper.GetParameter("MinWeeksAfterLeaveSickChild",             DataHelper.IntMin2inull(cargo.MinWeeksAfterLeaveSickChild)),
                    DataHelper.GetParameter("SickChildCheckType",                      DataHelper.IntMin2inull(cargo.SickChildCheckType)),
                    DataHelper.GetParameter("CalculatedOneChild", DataHelper.IntMin2inull(cargo.CalculatedOneChild)),
                    DataHelper.GetParameter("CalculatedTwoChildren", DataHelper.IntMin2inull(cargo.CalculatedTwoChildren)),
                    DataHelper.GetParameter("CalculatedMoreThanTwoChildren", DataHelper.IntMin2inull(cargo.CalculatedMoreThanTwoChildren)),
                    DataHelper.GetParameter("MinWeeksAfterLeaveBeforeSelfdeclared",    DataHelper.IntMin2inull(cargo.MinWeeksAfterLeaveBeforeSelfdeclared)),
                    DataHelper.GetParameter("FsId",                                    DataHelper.IntMin2inull(cargo.FsId))
                };

                if (transaction == null)
                {
                    rowsAffected = helper.ExecuteNonQuery(System.Data.CommandType.Text, updateCommand, parameterArray);
                }
                else
                {
                    rowsAffected = helper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, updateCommand, parameterArray);
                }
            }
            catch (System.Data.Common.DbException e)
            {
                // Provider errors keep only their message text in the new exception.
                throw new CouldNotFetchDataException("Update SickLeave CheckPoints Failed " + e.Message);
            }
            catch (Exception e)
            {
                // Any other failure, including a null cargo dereferenced while the parameters are
                // built, is wrapped with the original exception kept as its inner exception.
                throw new CouldNotFetchDataException("Error while updating SickLeave CheckPoints:", e);
            }
            Log.TraceExit(rowsAffected);
        }
    }
}
