/*
 * Reads and updates the password-rule setup in the passordoppsett table, always addressing the row
 * with the smallest OppsettId. GetPasswordRule selects that row, walks it with a
 * PasswordRulesReader and builds a PasswordRulesCargo. UpdatePasswordRules writes a cargo's values
 * back to the same row through named parameters. Both methods run without a transaction when the
 * transaction argument is null and inside it otherwise, and both turn any failure into a
 * CouldNotFetchDataException.
 */
using System;
using System.Data;

using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System.Data.Common;
using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.DataAccess.Sikkerhet
{
	public class PasswordRulesSqlDB : AbstractDataAccess
	{
		static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(PasswordRulesSqlDB));

		public PasswordRulesSqlDB()
		{
			Log.TraceEntry();
			Log.TraceExit();
		}

		/// <summary>
		/// Returns null when passordoppsett has no rows, because the loop never runs and the cargo
		/// is never assigned.
		/// </summary>
		public PasswordRulesCargo GetPasswordRule(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			PasswordRulesCargo passwordRulesCargo = null;

			// The subquery picks the lowest OppsettId, so with rows 3 and 7 only row 3 is
			// returned. The selected column names are the same as the PasswordRulesReader enum
			// member names.
			string cSqlStatement = "SELECT OppsettId,Navn,MinLengde,"+
				"MaksForsok,IkkeSkandinaviskeTegn,"+
				"StoreBokstaver,SmaaBokstaver,Siffer,"+
				"KontrolTegn,MaxFravaerendeReglerForInnhold,"+
				"AntallDagersGyldighet,AntallDagerSperretForBytte,"+
				"Varsling,RegelTekst,SistEndret,SistEndretAv"+
				" FROM passordoppsett "+
				"WHERE OppsettId = (SELECT MIN(OppsettId) FROM passordoppsett)";

			try
			{
				reader = (transaction == null ? dataHelper.ExecuteReader(CommandType.Text, cSqlStatement) : dataHelper.ExecuteReader(transaction, CommandType.Text, cSqlStatement));
				// The wrapper reads from the same reader object, so each reader.Read below moves
				// the row that both of them see.
				PasswordRulesReader Reader = new PasswordRulesReader(reader);

				// If several rows share the minimum OppsettId, each one overwrites the cargo and
				// the last row read is returned.
				while (reader.Read())
				{

					passwordRulesCargo = new PasswordRulesCargo(
                        Reader.OppsettId,
						Reader.Name,
						Reader.MinimumPasswordLength,
						Reader.UnsuccessfullAttemptsLimit,
						Reader.BlockScandinavianLetters,
						Reader.OneCapitalLetter,
						Reader.OneSmallLetter,
						Reader.OneNumber,
						Reader.SpecialCharacters,
						Reader.OmitRequirements,
						Reader.DaysToChangePassword,
						Reader.DaysNotToChangePasswordSinceLastChange,
						Reader.DaysAlertToChangePassword,
						Reader.HelpText,
						Reader.LastChanged,
						Reader.LastChangedBy
						);
				}
			}
			catch(DbException err)
			{
				// Only the database message is kept here, and the DbException itself is not
				// attached as an inner exception.
				throw new CouldNotFetchDataException("Select Password Rule Setup Failed: "+ err.Message);
			}
			catch(Exception err)
			{
				// Any other failure, including one from the cargo constructor, is wrapped with the
				// original as its inner exception.
				throw new CouldNotFetchDataException("Error while selecting password rules setup: ", err);
			}
			finally
			{
				// The finally block closes the reader on success and on both rethrow paths. The
				// reader is still null if ExecuteReader itself threw.
				if(reader != null)
					reader.Close();
			}

			// This line is skipped when an exception propagates, so only successful calls log an
			// exit.
			Log.TraceExit(passwordRulesCargo);

			return passwordRulesCargo;
		}

		/// <summary>
		/// Updates the row with the lowest OppsettId. On an empty table the subquery yields NULL,
		/// the comparison matches nothing, and no row changes without any error being raised.
		/// </summary>
		public void UpdatePasswordRules(PasswordRulesCargo cargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(cargo, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataParameter[] parameters;

			// OppsettId and Navn are left out of the SET list, so they keep their stored values.
			// Each placeholder comes from GetParameterName with the same key that GetParameter
			// receives below, and the two must stay matched.
			string cSqlStatement = "UPDATE passordoppsett SET "+
				"MinLengde = "+DataHelper.GetParameterName("MinimumPasswordLength")+","+
				"MaksForsok="+DataHelper.GetParameterName("UnsuccessfulAttemptsLimit")+","+
				"IkkeSkandinaviskeTegn="+DataHelper.GetParameterName("BlockScandinavianLetters")+","+
				"StoreBokstaver="+DataHelper.GetParameterName("OneCapitalLetter")+","+
				"SmaaBokstaver="+DataHelper.GetParameterName("OneSmallLetter")+","+
				"Siffer="+DataHelper.GetParameterName("OneNumber")+","+
				"KontrolTegn="+DataHelper.GetParameterName("SpecialCharacters")+","+
				"MaxFravaerendeReglerForInnhold="+DataHelper.GetParameterName("OmitRequirements")+","+
				"AntallDagersGyldighet="+DataHelper.GetParameterName("DaysToChangePassword")+","+
				"AntallDagerSperretForBytte="+DataHelper.GetParameterName("DaysNotToChangePasswordSinceLastChange")+","+
				"Varsling="+DataHelper.GetParameterName("DaysAlertToChangePassword")+","+
				"RegelTekst="+DataHelper.GetParameterName("HelpText")+","+
				"SistEndret="+DataHelper.GetParameterName("LastChanged")+","+
				"SistEndretAv="+DataHelper.GetParameterName("LastChangedBy")+" "+
				"WHERE OppsettId = (SELECT MIN(OppsettId) FROM passordoppsett)";

			try
			{
				// Each cargo value passes through a DataHelper conversion chosen by its type:
				// IntMin2inull for ints, Bool2Int for flags, EmptyString2Null for text and
				// DateTime2dbDateTimeFormat for LastChanged. Because the array is built inside the
				// try, a null cargo or a failing conversion also comes out as a
				// CouldNotFetchDataException.
				parameters = new IDataParameter[] {
						DataHelper.GetParameter("MinimumPasswordLength",	DataHelper.IntMin2inull(cargo.MinimumPasswordLength)),
						DataHelper.GetParameter("UnsuccessfulAttemptsLimit", DataHelper.IntMin2inull(cargo.UnsuccessfulAttemptsLimit)),
						DataHelper.GetParameter("BlockScandinavianLetters",	DataHelper.Bool2Int(cargo.BlockScandinavianLetters)),
						DataHelper.GetParameter("OneCapitalLetter", DataHelper.Bool2Int(cargo.OneCapitalLetter)),
						DataHelper.GetParameter("OneSmallLetter", DataHelper.Bool2Int(cargo.OneSmallLetter)),
						DataHelper.GetParameter("OneNumber", DataHelper.Bool2Int(cargo.OneNumber)),
						DataHelper.GetParameter("SpecialCharacters", DataHelper.EmptyString2Null(cargo.SpecialCharacters)),
						DataHelper.GetParameter("OmitRequirements", DataHelper.IntMin2inull(cargo.OmitRequirements)),
						DataHelper.GetParameter("DaysToChangePassword", DataHelper.IntMin2inull(cargo.DaysToChangePassword)),
						DataHelper.GetParameter("DaysNotToChangePasswordSinceLastChange", DataHelper.IntMin2inull(cargo.DaysNotToChangePasswordSinceLastChange)),
						DataHelper.GetParameter("DaysAlertToChangePassword", DataHelper.IntMin2inull(cargo.DaysAlertToChangePassword)),
						DataHelper.GetParameter("HelpText", DataHelper.EmptyString2Null(cargo.HelpText)),
						DataHelper.GetParameter("LastChanged", DataHelper.DateTime2dbDateTimeFormat(cargo.LastChanged)),
						DataHelper.GetParameter("LastChangedBy", DataHelper.EmptyString2Null(cargo.LastChangedBy))
					};

				// This follows the same transaction rule as GetPasswordRule: a null transaction
				// runs the statement without one.
				if (transaction == null)
					dataHelper.ExecuteNonQuery(CommandType.Text, cSqlStatement, parameters);
				else
					dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cSqlStatement, parameters);
			}
			catch(DbException err)
			{
				// The update throws the same CouldNotFetchDataException type as the read, keeping
				// only the message text of a DbException.
				throw new CouldNotFetchDataException("Insert Password Rules Setup Failed "+ err.Message);

			}
			catch(Exception err)
			{
				throw new CouldNotFetchDataException("Error while inserting password rules Setup : ", err);
			}

			Log.TraceExit();
		}
	}
}
