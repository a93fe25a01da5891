/*
 * Authenticates logins against the bruker and ansatt tables and returns a BrukerInformasjon built
 * from the first matching row. Each public method builds SQL text with provider-specific parameter
 * placeholders and runs it through an IDataHelper reader. It uses the supplied transaction when
 * there is one and runs without one otherwise, reads at most one row through
 * BrukerInformasjonReader, and closes the reader in a finally block. The four LoggPaa methods each
 * accept one concrete cargo type, checked by its runtime type name, throw ArgumentException for
 * any other, and throw LogonFailedException when no row matches, while the two Get…LoginData
 * methods return null instead. PassordInfoReader exposes password-state columns of a row as typed
 * properties.
 */
using System;
using System.Data;
using System.Data.Common;
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Kryptering;
using DataHelper = SupportLibrary.Data.DataHelper;

namespace Calmeria.DataAccess
{
	public class PaaloggingSqlDB : AbstractDataAccess
	{
		/// <summary>
		/// Static and shared by every instance; each public method pairs TraceEntry with TraceExit,
		/// or with TraceThrow or a rethrow on failure.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(PaaloggingSqlDB));


		/// <summary>
		/// Constructor.
		/// </summary>
		public PaaloggingSqlDB()
		{
			Log.TraceEntry();
			Log.TraceExit();
		}

		/// <summary>
		/// Returns the bruker row for a user name, joined to ansatt, with the roles Ansatt and
		/// Leder, or null when nothing matches. The cast throws InvalidCastException unless the
		/// cargo is a WintidBrukerPaaloggingCargo, and no password is checked here.
		/// </summary>
		public BrukerInformasjon GetBrukerLoginData(IPaaloggingCargo loginCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(loginCargo, transaction);

			// The transaction is resolved before the try, so a failure here leaves nothing to
			// close; the null test below then picks transactional or standalone execution.
			transaction = DataHelper.GetTransactionObject(transaction);
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			var brukerLoginData = (WintidBrukerPaaloggingCargo)loginCargo;
			IDataParameter[] dataParameters =
			{
				DataHelper.GetParameter("username", brukerLoginData.BrukerNavn)
			};

			// dummy_1 is aliased to logginn_passord so BrukerInformasjonReader finds the password
			// under the same column name as in the ansatt queries. LEFT JOIN keeps users with no
			// linked employee; their ansatt columns come back NULL. Names match
			// case-insensitively, so 'Ola' finds bruker_id 'OLA'.
			string getUserSql =
				"SELECT a.ansatt_nr as Ansatt_nr, ansatt_fornavn +  ' ' + ansatt_etternavn AS ansatt_navn, \r\n                b.bruker_id as logginn_brukernavn, dummy_1 as logginn_passord, ansatt_oppsettID, a.epostadresse, a.prosjektoppsett_id, a.employee_id                \r\n                FROM bruker b\r\n                LEFT JOIN ansatt a ON b.bruker_ansatt_nr = a.employee_id\r\n                WHERE lower(bruker_id) = lower(" + DataHelper.GetParameterName("username") + ")";

			try
			{
				reader = transaction != null
					? dataHelper.ExecuteReader(transaction, CommandType.Text, getUserSql, dataParameters)
					: dataHelper.ExecuteReader(CommandType.Text, getUserSql, dataParameters);

				BrukerInformasjon brukerInformasjon = null;
				// Only the first row is used; if several rows match, the one the database returns
				// first wins.
				if (reader.Read())
				{
					var readeren = new BrukerInformasjonReader(reader);
					brukerInformasjon = new BrukerInformasjon(
						readeren.AnsattID,
						readeren.AnsattNavn,
						new[] { "Ansatt", "Leder" },
						readeren.Brukernavn,
						readeren.Passord,
						readeren.OppsettID,
						readeren.EpostAdresse,
						readeren.ProsjektOppsettID,
						readeren.EmployeeId);
				}

				Log.TraceExit(brukerInformasjon);
				return brukerInformasjon;

			}
			finally
			{
				// reader is still null if ExecuteReader threw, hence the check; the finally closes
				// it on both the return and the exception path.
				if (reader != null)
				{
					reader.Close();
				}
			}
		}
		/// <summary>
		/// Gets data to verify login for employees
		/// </summary>
		public BrukerInformasjon GetAnsattLoginData(IPaaloggingCargo loginCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(loginCargo, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			// Cast fails with InvalidCastException for any cargo type other than
			// PassordBrukerNavnPaalogging; the stored password is returned without being compared.
			var brukerLoginData = (PassordBrukerNavnPaalogging)loginCargo;
			// The second parameter binds the literal user_resigned, so a row whose login name is
			// exactly that value is never returned.
			IDataParameter[] dataParameters =
			{
				DataHelper.GetParameter("@username0", brukerLoginData.BrukerNavn),
				DataHelper.GetParameter("@username1", "user_resigned")
			};

			string getLoginDataSql =
				"SELECT Ansatt_nr, ansatt_fornavn + ' ' + ansatt_etternavn AS ansatt_navn,\r\n                logginn_brukernavn, logginn_passord, ansatt_oppsettID, epostadresse, prosjektoppsett_id, employee_id\r\n                FROM ansatt WHERE lower(logginn_brukernavn) = lower(" + DataHelper.GetParameterName("username0") + ") AND logginn_brukernavn <> " + DataHelper.GetParameterName("username1");

			try
			{
				// Here the transaction is resolved inside the try, so an exception from it still
				// reaches the finally, with reader null.
				transaction = DataHelper.GetTransactionObject(transaction);
				reader = transaction != null
					? dataHelper.ExecuteReader(transaction, CommandType.Text, getLoginDataSql, dataParameters)
					: dataHelper.ExecuteReader(CommandType.Text, getLoginDataSql, dataParameters);

				
				BrukerInformasjon brukerInformasjon = null;
				// No match gives null rather than LogonFailedException; callers must test the
				// result.
				if (reader.Read())
				{
					var readeren = new BrukerInformasjonReader(reader);
					brukerInformasjon = new BrukerInformasjon(
						readeren.AnsattID,
						readeren.AnsattNavn,
						new[] { "Ansatt" },
						readeren.Brukernavn,
						readeren.Passord,
						readeren.OppsettID,
						readeren.EpostAdresse,
						readeren.ProsjektOppsettID,
						readeren.EmployeeId);
				}

				Log.TraceExit(brukerInformasjon);
				return brukerInformasjon;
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
		/// Logger på en ansatt mot databasen. Støtter følgende type IPaaloggingCargo:
		/// 
		///		PassordBrukerNavnPaalogging		– Paaloggingsdata med brukernavn og passord.
		/// </summary>
		/// <exception cref="DbServerConnectionException">Thrown if there is an error accessing the database server.</exception>
		/// <exception cref="ArgumentException">Thrown if the type of IPaaloggingCargo is not supported.</exception>
		/// <exception cref="LogonFailedException">Thrown if there is no match between input and db. This is considered a normal error.</exception>
		public BrukerInformasjon LoggPaaAnsatt(IPaaloggingCargo paaloggingCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(paaloggingCargo, transaction);

			/*
			 * Ta database kallet for å hente om alle innlogginger skal benytte passord kryptering.
			 */
			var grunndataSqlDb = new GrunndataSqlDb();
			IDataReader reader = null;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			// The CryptIsOn system value is parsed as an integer: "0" gives false and any other
			// integer, such as "1", gives true. Text that is not an integer makes int.Parse throw,
			// and since this runs before the cargo type check, it fails even for unsupported
			// cargo.
			bool passordKryptering = Convert.ToBoolean(
				int.Parse(grunndataSqlDb.HentWtSystemVerdi(wtSystemNokkelEnum.CryptIsOn, transaction)));

			// User name matches case-insensitively, while the password comparison uses a case- and
			// accent-sensitive collation, so "Hemmelig" and "hemmelig" are different passwords.
			string logonSql =
				"SELECT Ansatt_nr,ansatt_fornavn +  ' ' + ansatt_etternavn as ansatt_navn,logginn_brukernavn,logginn_passord,ansatt_oppsettID, epostadresse, prosjektoppsett_id, employee_id FROM ansatt WHERE lower(logginn_brukernavn) = lower(" +
				DataHelper.GetParameterName("BrukerNavn") + ") AND logginn_passord = " +
				DataHelper.GetParameterName("Passord") + " COLLATE Danish_Norwegian_CS_AS";

			// Matching on the simple type name means a subclass of PassordBrukerNavnPaalogging has
			// a different name and falls through to the ArgumentException.
			if (paaloggingCargo.GetType().Name == "PassordBrukerNavnPaalogging")
			{
				var passordBrukerNavnPaaloggingCargo = (PassordBrukerNavnPaalogging)paaloggingCargo;

				IDataParameter[] dataParameters;
				// With encryption on, the typed password is encrypted with Krypterer and
				// PasswordEncryptionKey and compared for equality with the stored value. A match
				// therefore needs the stored column to hold exactly what Krypter produces for that
				// password and key.
				if (passordKryptering)
				{
					var krypterer = new Krypterer();
					dataParameters = new[]
										 {
											 DataHelper.GetParameter("BrukerNavn",
																	 passordBrukerNavnPaaloggingCargo.BrukerNavn),
											 DataHelper.GetParameter("Passord",
																	 krypterer.Krypter(
																		 passordBrukerNavnPaaloggingCargo.Passord,
																		 PasswordEncryptionKey))
										 };
				}
				else
				{
					dataParameters = new[]
										 {
											 DataHelper.GetParameter("BrukerNavn",
																	 passordBrukerNavnPaaloggingCargo.BrukerNavn),
											 DataHelper.GetParameter("Passord",
																	 passordBrukerNavnPaaloggingCargo.Passord)
										 };
				}

				try
				{
					reader = transaction != null
						? dataHelper.ExecuteReader(transaction, CommandType.Text, logonSql, dataParameters)
						: dataHelper.ExecuteReader(CommandType.Text, logonSql, dataParameters);

					// No row means a wrong name or password. The reader is closed before throwing,
					// and the finally below runs again after the throw.
					if (!reader.Read())
					{
						var ex = new LogonFailedException("Angitt brukernavn eller passord er ugyldig. Pålogging feilet.");
						if (reader != null)
						{
							reader.Close();
						}
						throw ex;
					}

					var brukerInformasjonReader = new BrukerInformasjonReader(reader);
					BrukerInformasjon brukerInformasjonEtterInnlogging;

					// The stored password is decrypted with the same key before going into
					// BrukerInformasjon; without encryption it is passed on as stored.
					if (passordKryptering)
					{
						var krypterer = new Krypterer();
						brukerInformasjonEtterInnlogging = new BrukerInformasjon(
							brukerInformasjonReader.AnsattID,
							brukerInformasjonReader.AnsattNavn,
							new[] { "Ansatt" },
							brukerInformasjonReader.Brukernavn,
							krypterer.Dekrypter(brukerInformasjonReader.Passord, PasswordEncryptionKey),
							brukerInformasjonReader.OppsettID,
							brukerInformasjonReader.EpostAdresse,
							brukerInformasjonReader.ProsjektOppsettID,
							brukerInformasjonReader.EmployeeId);
					}
					else  // NO PASS ENC
					{
						brukerInformasjonEtterInnlogging = new BrukerInformasjon(
							brukerInformasjonReader.AnsattID,
							brukerInformasjonReader.AnsattNavn,
							new[] { "Ansatt" },
							brukerInformasjonReader.Brukernavn,
							brukerInformasjonReader.Passord,
							brukerInformasjonReader.OppsettID,
							brukerInformasjonReader.EpostAdresse,
							brukerInformasjonReader.ProsjektOppsettID,
							brukerInformasjonReader.EmployeeId);
					}

					Log.TraceExit(brukerInformasjonEtterInnlogging);
					return brukerInformasjonEtterInnlogging;
				}
				// Server is down? DbServerConnectionException
				catch (DbException e)
				{
					// Only a DbException carrying this one error code is wrapped as
					// DbServerConnectionException. Other DbExceptions are rethrown unchanged, and
					// LogonFailedException is not a DbException, so it passes through.
					if (e.ErrorCode == -2147467259)
					{
						throw new DbServerConnectionException("Feilet oppstå ved tilgang til database server:", e);
					}
					throw;
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}
			// ELSE
			var ex3 = new ArgumentException(
				$"Angitt type IPaaloggingCargo ({paaloggingCargo.GetType().Name}) er ikke støttet for pålogging av ansatte.",
				nameof(paaloggingCargo));

			// Logged with TraceThrow before throwing, so the rejected type name appears in the
			// trace.
			Log.TraceThrow(ex3);
			throw ex3;
		}

		/// <summary>
		/// Authenticates a bruker row, optionally linked to an ansatt row, and grants Ansatt and
		/// Leder. Only WintidBrukerPaaloggingCargo is accepted.
		/// </summary>
		public BrukerInformasjon LoggPaaWintidUser(IPaaloggingCargo paaloggingCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(paaloggingCargo, transaction);
			IDataReader reader = null;

			var grunndataSqlDb = new GrunndataSqlDb();
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();

			bool passordKryptering = Convert.ToBoolean(
				int.Parse(grunndataSqlDb.HentWtSystemVerdi(wtSystemNokkelEnum.CryptIsOn, transaction)));

			// The login name is ansatt.logginn_brukernavn when the user has one, else
			// bruker.bruker_id. The password passes if it equals logginn_passord (Passord) or
			// dummy_1 (Passord1). The final condition keeps only the employee linked from the
			// bruker row with that bruker_id, or rows with no employee at all. A scalar subquery
			// that returns more than one row raises a database error.
			string logonSql =
				"SELECT Ansatt_nr, ansatt_fornavn +   ' ' +  ansatt_etternavn as ansatt_navn, coalesce(logginn_brukernavn, bruker_id) as logginn_brukernavn, logginn_passord, ansatt_oppsettID, ansatt.epostadresse, prosjektoppsett_id, ansatt.employee_id FROM bruker left join ansatt on bruker.bruker_ansatt_nr = ansatt.employee_id WHERE lower(coalesce(logginn_brukernavn, bruker_id)) = lower(" + DataHelper.GetParameterName("BrukerNavn") + @")	AND (logginn_passord = " +
					DataHelper.GetParameterName("Passord") + " OR dummy_1 = " +
					DataHelper.GetParameterName("Passord1") + ") and (ansatt.employee_id = (select  bruker_ansatt_nr from bruker where lower(bruker_id) = lower(" + DataHelper.GetParameterName("BrukerNavn1") + ")) OR ansatt.employee_id is null)";
			if (paaloggingCargo.GetType().Name == "WintidBrukerPaaloggingCargo")
			{
				var wintidBrukerPaaloggingCargo = (WintidBrukerPaaloggingCargo)paaloggingCargo;

				IDataParameter[] dataParameters;
				// Passord follows the CryptIsOn setting, but Passord1 is always built with
				// BrukerPassordManager.EncryptUserPassord, so the dummy_1 comparison does not
				// depend on that setting. BrukerNavn1 repeats the user name because the subquery
				// uses its own placeholder.
				if (passordKryptering)
				{
					var krypterer = new Krypterer();
					dataParameters = new[]
										 {
											 DataHelper.GetParameter("BrukerNavn",
																	 wintidBrukerPaaloggingCargo.BrukerNavn),
											 DataHelper.GetParameter("Passord",
																	 krypterer.Krypter(
																		 wintidBrukerPaaloggingCargo.Passord,
																		 PasswordEncryptionKey)),
											 DataHelper.GetParameter("Passord1",
																	 BrukerPassordManager.EncryptUserPassord(
																		 wintidBrukerPaaloggingCargo.Passord)),
											 DataHelper.GetParameter("BrukerNavn1",
											 wintidBrukerPaaloggingCargo.BrukerNavn)
										 };
				}
				else //NO PASS ENC
				{
					dataParameters = new[]
										 {
											 DataHelper.GetParameter("BrukerNavn",
																	 wintidBrukerPaaloggingCargo.BrukerNavn),
											 DataHelper.GetParameter("Passord",
																	 wintidBrukerPaaloggingCargo.Passord),
											 DataHelper.GetParameter("Passord1",
																	 BrukerPassordManager.EncryptUserPassord(
																		 wintidBrukerPaaloggingCargo.Passord)),
											 DataHelper.GetParameter("BrukerNavn1",
											 wintidBrukerPaaloggingCargo.BrukerNavn)
										 };
				}

				try
				{
					reader = transaction != null
						? dataHelper.ExecuteReader(transaction, CommandType.Text, logonSql, dataParameters)
						: dataHelper.ExecuteReader(CommandType.Text, logonSql, dataParameters);

					// The message also mentions missing rights, since the employee-link condition
					// can reject a correct name and password.
					if (!reader.Read())
					{
						var ex = new LogonFailedException(
							"Angitt brukernavn eller passord er ugyldig eller bruker har ikke nok rettigheter til tjenester. Pålogging feilet.");
						if (reader != null)
						{
							reader.Close();
						}
						throw ex;
					}

					var brukerInformasjonReader = new BrukerInformasjonReader(reader);
					BrukerInformasjon brukerInformasjonEtterInnlogging;
					// Decryption is applied to logginn_passord even when the match came through
					// dummy_1.
					if (passordKryptering)
					{
						var krypterer = new Krypterer();
						brukerInformasjonEtterInnlogging =
							new BrukerInformasjon(brukerInformasjonReader.AnsattID,
												  brukerInformasjonReader.AnsattNavn,
												  new[] { "Ansatt", "Leder" },
												  brukerInformasjonReader.Brukernavn,
												  krypterer.Dekrypter(brukerInformasjonReader.Passord,
																	  PasswordEncryptionKey),
												  brukerInformasjonReader.OppsettID,
												  brukerInformasjonReader.EpostAdresse,
												  brukerInformasjonReader.ProsjektOppsettID,
												  brukerInformasjonReader.EmployeeId);
					}
					else  // NO PASS ENC
					{
						brukerInformasjonEtterInnlogging =
							new BrukerInformasjon(brukerInformasjonReader.AnsattID,
												  brukerInformasjonReader.AnsattNavn,
												  new[] { "Ansatt", "Leder" },
												  brukerInformasjonReader.Brukernavn,
												  brukerInformasjonReader.Passord,
												  brukerInformasjonReader.OppsettID,
												  brukerInformasjonReader.EpostAdresse,
												  brukerInformasjonReader.ProsjektOppsettID,
												  brukerInformasjonReader.EmployeeId);
					}

					Log.TraceExit(brukerInformasjonEtterInnlogging);
					return brukerInformasjonEtterInnlogging;
				}
				// Server is down? DbServerConnectionException
				catch (DbException e)
				{
					// Same error-code mapping as in LoggPaaAnsatt.
					if (e.ErrorCode == -2147467259)
					{
						throw new DbServerConnectionException("Feilet oppstå ved tilgang til database server:", e);
					}
					throw;
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}
			// ELSE
			throw new ArgumentException(
				$"Angitt type IPaaloggingCargo ({paaloggingCargo.GetType().Name}) er ikke støttet for pålogging av ansatte.",
				nameof(paaloggingCargo));
		}


		/// <summary>
		/// Overload for logon for windows users running the custom kiosk/dashboard button based version of WinTid.
		/// Differs mainly in that it doesn't use password based logon.
		/// 
		/// Type of parameters passed is: WindowsUserDashboardPaaloggingCargo.
		/// </summary>
		public BrukerInformasjon LoggPaaWindowsUserDashboard(IPaaloggingCargo paaloggingCargo,
															 ITransactionHelper transaction)
		{
			// Looks up the user by name alone, so any user whose name resolves passes. Roles
			// Ansatt and Leder are granted, and the stored password is returned undecrypted.
			Log.TraceEntry(paaloggingCargo, transaction);
			IDataReader reader = null;

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();

			/*
			 * Perform the logon
			 */

			string logonSql =
				"SELECT Ansatt_nr, ansatt_fornavn  +  ' ' +  ansatt_etternavn as ansatt_navn, coalesce(logginn_brukernavn, bruker_id) as logginn_brukernavn, logginn_passord, ansatt_oppsettID, ansatt.epostadresse, prosjektoppsett_id, ansatt.employee_id FROM bruker left join ansatt on bruker.bruker_ansatt_nr = ansatt.employee_id WHERE lower(coalesce(logginn_brukernavn, bruker_id)) = lower(" + DataHelper.GetParameterName("BrukerNavn") + ") and (ansatt.employee_id = (select  bruker_ansatt_nr from bruker where lower(bruker_id) = lower(" + DataHelper.GetParameterName("BrukerNavn1") + ")) OR ansatt_nr is null)";

			// Only WindowsUserDashboardPaaloggingCargo is accepted; any other type name ends in
			// the ArgumentException below.
			if (paaloggingCargo.GetType().Name == "WindowsUserDashboardPaaloggingCargo")
			{
				var wintidBrukerPaaloggingCargo = (WindowsUserDashboardPaaloggingCargo)paaloggingCargo;

				// The same user name is bound twice because the main filter and the subquery use
				// separate placeholders.
				IDataParameter[] dataParameters = new[]
													  {
														  DataHelper.GetParameter("BrukerNavn",
																				  wintidBrukerPaaloggingCargo.BrukerNavn),
														  DataHelper.GetParameter("BrukerNavn1",
																				  wintidBrukerPaaloggingCargo.BrukerNavn)
													  };

				try
				{
					reader = transaction != null
						? dataHelper.ExecuteReader(transaction, CommandType.Text, logonSql, dataParameters)
						: dataHelper.ExecuteReader(CommandType.Text, logonSql, dataParameters);

					// No row for the name, or a name tied to another user's employee, ends the
					// logon here.
					if (!reader.Read())
					{
						var ex = new LogonFailedException("Angitt brukernavn eller pinkode er ugyldig. Pålogging feilet.");
						if (reader != null)
						{
							reader.Close();
						}
						throw ex;
					}

					var brukerInformasjonReader = new BrukerInformasjonReader(reader);
					BrukerInformasjon brukerInformasjonEtterInnlogging;
					brukerInformasjonEtterInnlogging =
						new BrukerInformasjon(brukerInformasjonReader.AnsattID,
											  brukerInformasjonReader.AnsattNavn,
											  new[] { "Ansatt", "Leder" },
											  brukerInformasjonReader.Brukernavn,
											  brukerInformasjonReader.Passord,
											  brukerInformasjonReader.OppsettID,
											  brukerInformasjonReader.EpostAdresse,
											  brukerInformasjonReader.ProsjektOppsettID,
											  brukerInformasjonReader.EmployeeId);

					Log.TraceExit(brukerInformasjonEtterInnlogging);
					return brukerInformasjonEtterInnlogging;
				}
				catch (Exception e)
				{
					// Every exception, LogonFailedException included, is trace-logged and rethrown
					// unchanged; unlike the password logons, no DbException is mapped to
					// DbServerConnectionException.
					Log.TraceCatch("Exception occurred during logon.", e);
					throw;
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}
			// ELSE
			var ex3 = new ArgumentException(
				$"Angitt type IPaaloggingCargo ({paaloggingCargo.GetType().Name}) er ikke støttet for pålogging av ansatte.",
				nameof(paaloggingCargo));

			Log.TraceThrow(ex3);
			throw ex3;
		}

		/// <summary>
		/// Overload for logon for windows users.
		/// Differs from the standard logon in that no password is required (nor checked for)
		/// to log on, the unlocking of the windows session provides the needed security.
		/// 
		/// Type of parameters passed is: WindowsUserPaaloggingCargo.
		/// 
		/// </summary>
		public BrukerInformasjon LoggPaaWindowsUser(IPaaloggingCargo paaloggingCargo, ITransactionHelper transaction)
		{
			// Reads the employee by login name alone from ansatt, with no password condition. The
			// row whose name is exactly user_resigned is excluded, and only the role Ansatt is
			// granted.
			Log.TraceEntry(paaloggingCargo, transaction);
			IDataReader reader = null;

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();

			/*
			* Perform the logon
			*/
			string logonSql =
				"SELECT Ansatt_nr,ansatt_fornavn +  ' ' + ansatt_etternavn as ansatt_navn,logginn_brukernavn,logginn_passord,ansatt_oppsettID,epostadresse,prosjektoppsett_id,employee_id FROM ansatt WHERE lower(logginn_brukernavn) = lower(" +
				DataHelper.GetParameterName("BrukerNavn") + ") AND logginn_brukernavn <> " + DataHelper.GetParameterName("USER_RESIGNED_ID");

			// Only WindowsUserPaaloggingCargo is accepted, compared by simple type name.
			if (paaloggingCargo.GetType().Name == "WindowsUserPaaloggingCargo")
			{
				var windowsUserPaaloggingCargo = (WindowsUserPaaloggingCargo)paaloggingCargo;

				IDataParameter[] dataParameters = new[]
													  {
														  DataHelper.GetParameter("BrukerNavn",
																				  windowsUserPaaloggingCargo.
																					  BrukerNavn),
														  DataHelper.GetParameter("USER_RESIGNED_ID", "user_resigned")
													  };

				try
				{
					reader = transaction != null
						? dataHelper.ExecuteReader(transaction, CommandType.Text, logonSql, dataParameters)
						: dataHelper.ExecuteReader(CommandType.Text, logonSql, dataParameters);

					if (!reader.Read())
					{
						// Debug-logs the user name that failed before throwing.
						Log.Debug("No employee with logginn_brukernavn = " + windowsUserPaaloggingCargo.BrukerNavn +
								  " was found in the db. Login fails.");

						var ex = new LogonFailedException(
							"Angitt brukernavn eller pinkode er ugyldig. Pålogging feilet.");
						if (reader != null)
						{
							reader.Close();
						}
						throw ex;
					}

					var brukerInformasjonReader = new BrukerInformasjonReader(reader);
					BrukerInformasjon brukerInformasjonEtterInnlogging;
					// The password field is copied as stored; nothing here decrypts it.
					brukerInformasjonEtterInnlogging =
						new BrukerInformasjon(brukerInformasjonReader.AnsattID,
											  brukerInformasjonReader.AnsattNavn,
											  new[] { "Ansatt" },
											  brukerInformasjonReader.Brukernavn,
											  brukerInformasjonReader.Passord,
											  brukerInformasjonReader.OppsettID,
											  brukerInformasjonReader.EpostAdresse,
											  brukerInformasjonReader.ProsjektOppsettID,
											  brukerInformasjonReader.EmployeeId);

					Log.TraceExit(brukerInformasjonEtterInnlogging);
					return brukerInformasjonEtterInnlogging;
				}
				catch (Exception e)
				{
					// Trace-logged and rethrown unchanged, as in the dashboard logon.
					Log.TraceCatch("Exception occurred during logon.", e);
					throw;
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}

			// ELSE
			var ex3 = new ArgumentException(
				$"Angitt type IPaaloggingCargo ({paaloggingCargo.GetType().Name}) er ikke støttet for pålogging av ansatte.",
				nameof(paaloggingCargo));

			Log.TraceThrow(ex3);
			throw ex3;
		}
	}
	/// <summary>
	/// Typed view over a row of password state. The enum below is handed to the base constructor,
	/// and each property reads dataReader at indexArray[(int)member], so a property depends on its
	/// enum member's position.
	/// </summary>
	public class PassordInfoReader : DataReaderWrapper
	{
		/// <summary>
		/// Member names are the column names each property reads; order matters because the ordinal
		/// is the indexArray slot.
		/// </summary>
		private enum PassordInfoReaderEnum
		{
			ansatt_nr,
			bruker_id,
			PassordOppsettId,
			SistEndretPassord,
			AntallFeilForsok,
			PassordMaaByttes,
			Sperret,
			ForrigePassord1,
			ForrigePassord2,
			ForrigePassord3,
			ForrigePassord4
		}

		public PassordInfoReader(IDataReader reader)
			: base(reader, typeof(PassordInfoReaderEnum))
		{

		}

		/// <summary>
		/// Each getter reads the current row only and hands NULL handling to the DataHelper
		/// conversion it calls, so the reader must already be positioned on a row.
		/// </summary>
		public long AnsattNr => DataHelper.Null2LongMin(dataReader[indexArray[(int)PassordInfoReaderEnum.ansatt_nr]]);

		public string BrukerId => DataHelper.Null2EmptyString(dataReader[indexArray[(int)PassordInfoReaderEnum.bruker_id]]);


		public int PassordOppsettId => DataHelper.Null2IntMin(dataReader[indexArray[(int)PassordInfoReaderEnum.PassordOppsettId]]);


		/// <summary>
		/// The property name SistEndret differs from the column it reads, SistEndretPassord.
		/// </summary>
		public DateTime SistEndret
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)PassordInfoReaderEnum.SistEndretPassord]]); }
		}


		public int AntallFeilForsok
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PassordInfoReaderEnum.AntallFeilForsok]]); }
		}


		/// <summary>
		/// The PassordMaaByttes column is read as an integer flag through Int2bool, as is Sperret
		/// below.
		/// </summary>
		public bool MaaByttes
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)PassordInfoReaderEnum.PassordMaaByttes]]); }
		}

		public bool Sperret
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)PassordInfoReaderEnum.Sperret]]); }
		}


		/// <summary>
		/// Four previous passwords are kept in separate columns, read one per property, with NULL
		/// turned into an empty string.
		/// </summary>
		public string ForrigePassord1
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PassordInfoReaderEnum.ForrigePassord1]]); }
		}


		public string ForrigePassord2
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PassordInfoReaderEnum.ForrigePassord2]]); }
		}


		public string ForrigePassord3
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PassordInfoReaderEnum.ForrigePassord3]]); }
		}


		public string ForrigePassord4
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PassordInfoReaderEnum.ForrigePassord4]]); }
		}
	}
}
