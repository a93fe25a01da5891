using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Felles;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Grunndata
{
	public partial class GrunndataSqlDb : AbstractDataAccess
	{
		#region Hellidagsprofil
		/// <summary>
		/// Returnerer en generisk liste med hellligdagsprofilskifter
		/// </summary>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Generisk Liste med informasjon om <see cref="HellidagsprofilSkiftCargo">Hellidagsprofilskift</see></returns>
		public GeneriskIdOgCargoListe<int, HellidagsprofilSkiftCargo> ListHellidagsprofilSkift(ITransactionHelper transaction)
		{
			// The arguments are traced on entry, and the result is traced on the way out.
			Log.TraceEntry(new object[] { transaction });

			//DataHelper instans for databasehåndtering
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;

			//Preparerer en strukturert liste til å håndtere informasjon
			Dictionary<int, HellidagsprofilSkiftCargo> indexedTable = new Dictionary<int, HellidagsprofilSkiftCargo>();

			//SQL-spørringen
			const string sql = "Select * from hell_profil_skift";

			//prøver å hente ut informasjonen fra sql spørringen
			try
			{
				//utfører spørringen med eller uten transaksjon avhengig av om transaction er null
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql);

				//typet leser over spørringsresultatet
				HellidagsprofilSkiftReader sDr = new HellidagsprofilSkiftReader(dr);

				// dr is advanced here, while sDr reads the column values of the row it is
				// positioned on.
				while (dr.Read())
				{
					//preparerer et nodeobjekt til å holde informasjonen om den hentet hellidagsprofilskifter node
					HellidagsprofilSkiftCargo nodeToBeAppended = new HellidagsprofilSkiftCargo(
						sDr.HellProfilSkiftNr,
						sDr.HellProfilSkiftNavn);
					//legger informasjonen som er henta inn i en struktur over idene og den totale informasjonen
					indexedTable.Add(nodeToBeAppended.HellProfilSkiftNr, nodeToBeAppended);
				}
			}
			finally
			{
				//lukker datareaderen

				if (dr != null)
				{
					// The reader is closed in finally so that the connection is released even when
					// reading or building the list throws.
					dr.Close();
				}
			}

			//returnerer resultatene i en generisk liste
			GeneriskIdOgCargoListe<int, HellidagsprofilSkiftCargo> retVal = new GeneriskIdOgCargoListe<int, HellidagsprofilSkiftCargo>(indexedTable, false);

			Log.TraceExit(retVal);

			return retVal;
		}

		/// <summary>
		/// Sletter hellidagsprofilens eksisterende hellidagseliminasjon node i databasen
		/// </summary>
		/// <param name="hellidagsProfilNr">Hellidagsprofilens unike ID</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Antall håndterte databaseoperasjoner</returns>
		public int SlettKalHellidags(int hellidagsProfilNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { hellidagsProfilNr, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;
			int retVal;

			//sql spørringen, parametrisert
			string sql = "Delete from kal_hell where hell_profil_nr =" + DataHelper.GetParameterName("hellidagsProfilNr");

			//prøver å kontakte sql tjeneren
			try
			{
				//sqlparameterne, forsikrer seg om at alle parametere er i formen av som er forventet i sql-sporringen
				IDataParameter[] sqlParameters = {DataHelper.GetParameter("hellidagsProfilNr", hellidagsProfilNr)};

				//ser om transaction er tom og utfører spørring til databasen med datahelper
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);

				//antall slettede rader i databasen
				retVal = dr.RecordsAffected;
			}
			finally
			{
				//lukker datareaderen
				if (dr != null)
				{
					dr.Close();
				}
			}

			Log.TraceExit(retVal);

			return retVal;
		}

		/// <summary>
		/// Lager ny hellidagsprofilkalendernode i databasen
		/// </summary>
		/// <param name="c">hellidagsprofilkalendernode</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		public void NyKalHellidags(KalHellidagsprofilCargo c, ITransactionHelper transaction)
		{

			Log.TraceEntry(new object[] { c, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;

			//Sql spørringen, parametrisert
			string sql = "Insert Into kal_hell (kal_hell_tid,hell_profil_nr,hell_typer_type,skjema_nr,skjema_nr_prod,sjekk_bytte) " +
				"Values(" + DataHelper.GetParameterName("KalHellTid") + ","
					  + DataHelper.GetParameterName("HellProfilNr") + ","
					  + DataHelper.GetParameterName("HellTyperType") + ","
					  + DataHelper.GetParameterName("SkjemaNr") + ","
					  + DataHelper.GetParameterName("SkjemaNrProd") + ","
					  + DataHelper.GetParameterName("SjekkBytte") + ")";
			//prøver å hente ut informasjon fra sql spørringen i databasen
			try
			{
				//setter opp sqlparametrerene slik at alle er i formen den sqlspørringen forventer
				IDataParameter[] sqlParameters = {
						DataHelper.GetParameter("KalHellTid", DataHelper.DateTime2dbDateTimeFormat(c.KalHellTid)),
						DataHelper.GetParameter("HellProfilNr", c.HellProfilNr),
						DataHelper.GetParameter("HellTyperType", c.HellTyperType),
						DataHelper.GetParameter("SkjemaNr", c.SkjemaNr),
						DataHelper.GetParameter("SkjemaNrProd", c.SkjemaNrProd),
						DataHelper.GetParameter("SjekkBytte", DataHelper.IntMin2inull(c.SjekkBytte))
				};

				//utfører spørringen med eller uten transaksjon
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);

			}
			finally
			{
				//lukker datareaderen
				if (dr != null)
				{
					dr.Close();
				}
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Sjekker databasen om ény eksisterende hellidagsprofilnode har den spesifiserte hellidagsprofilid
		/// </summary>
		/// <param name="hellidagsprofilId">Unikt hellidagsprofilid</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Om noden er i bruk eller ikke</returns>
		public bool CheckIfHellidagsprofilIdIsInUse(int hellidagsprofilId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { hellidagsprofilId, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//sql-parametrene prepareres her
			IDataParameter[] sqlParameters = { DataHelper.GetParameter("hellidagsprofilId", hellidagsprofilId) };

			//Sql spørringen
			string sql = "SELECT COUNT(*) FROM kalender WHERE hell_profil_nr = " + DataHelper.GetParameterName("hellidagsprofilId");

			//preparer et bool svar på om noden er i bruk, utfører spørrings på kalender i databasen med hjelp av datahelper.
			bool retVal = Convert.ToInt32(transaction == null ? dh.ExecuteScalar(CommandType.Text, sql, sqlParameters) : dh.ExecuteScalar(transaction, CommandType.Text, sql, sqlParameters)) != 0;

			Log.TraceExit(retVal);

			return retVal;
		}
		/// <summary>
		/// Sletter en spesifisert hellidagsprofilnode i databasen
		/// </summary>
		/// <param name="hellidagsprofilId">Det unike hellidagsprofilidet</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Antall håndterte databaseoperasjoner</returns>
		public int SlettHellidagsprofil(int hellidagsprofilId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { hellidagsprofilId, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;
			int retVal;

			//sql spørringen, parametrisert
			string sql = "Delete from hell_profil where hell_profil_nr =" + DataHelper.GetParameterName("hellidagsprofilId");

			//prøver å kontakte sql tjeneren
			try
			{
				//sqlparameterne, forsikrer seg om at alle parametere er i formen av som er forventet i sql-sporringen
				IDataParameter[] sqlParameters = {DataHelper.GetParameter("hellidagsprofilId", hellidagsprofilId)};

				//sjekker om transaction er tom og eksekverer sql-spørringen med datahelper
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);

				//returnerer antall slettede rader fra hellidagsprofil i databasen
				retVal = dr.RecordsAffected;
			}
			finally
			{
				//lukker datareaderen
				if (dr != null)
				{
					dr.Close();
				}
			}

			Log.TraceExit(retVal);

			return retVal;
		}
		#endregion

		#region HellidagsprofilSkift
		/// <summary>
		/// Sjekker databasen om hellidagsprofilskiftnavnet er i bruk av et annet hellidagsprofilskift
		/// </summary>
		/// <param name="hellidagsProfilSkiftNr">Hellidagsprofilskiftets unike nummer</param>
		/// <param name="hellidagsProfilSkiftNavn">Navn på hellidagsprofilskiftet, Unikt</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Om navnet er i bruk</returns>
		public bool CheckIfHellidagsprofilSkiftNameExist(int hellidagsProfilSkiftNr, string hellidagsProfilSkiftNavn, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { hellidagsProfilSkiftNr, hellidagsProfilSkiftNavn, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//sql-parameterne
			IDataParameter[] sqlParameters = { DataHelper.GetParameter("hellidagsProfilSkiftNavn", hellidagsProfilSkiftNavn), DataHelper.GetParameter("hellidagsProfilSkiftNr", hellidagsProfilSkiftNr) };

			//sql spørringen
			string sql = "SELECT COUNT(*) FROM hell_profil_skift WHERE hell_profil_skift_navn =" + DataHelper.GetParameterName("hellidagsProfilSkiftNavn") + " and hell_profil_skift_nr<>" + DataHelper.GetParameterName("hellidagsProfilSkiftNr");

			//sjekker om transaction er null og sender sql spørring med forhåndeskodet datahelper til databasen
			bool retVal = Convert.ToInt32(transaction == null ? dh.ExecuteScalar(CommandType.Text, sql, sqlParameters) : dh.ExecuteScalar(transaction, CommandType.Text, sql, sqlParameters)) != 0;

			Log.TraceExit(retVal);

			return retVal;
		}

		/// <summary>
		/// Henter den neste ledige primarynoden i databasen
		/// </summary>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Den neste ledige primaryID fra hellidagsprofilskift databasen</returns>
		public int GetNextAvailableHellidagsprofilSkiftNr(ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;
			// This number is read and not reserved, so the insert in NyHellidagsprofilSkift has to
			// follow with the same value for the id to still be free.
			int retVal;

			//Sql spørringen
			const string sql = "select max(hell_profil_skift_nr)+1 from hell_profil_skift";

			//prøver å hente ut svar fra spørringen
			try
			{
				//sjekker om transaction er null og utfører sql spørringen til databasen med datahelper
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql);

				//leser av databasen
				dr.Read();

				//spørrer databasen om neste ledige nummer, bruker null2intmin som går fra databasens nullverdi, til min int
				retVal = DataHelper.Null2IntMin(dr[0]);

				//om denne er den laveste tallverdien starter vi ny telling i databasen på 1, ellers returnerer vi numeriske verdien
				if (retVal == Int32.MinValue)
				{
					retVal = 1;
				}
			}
			finally
			{
				//lukker datareaderen
				if (dr != null)
				{
					dr.Close();
				}
			}

			Log.TraceExit(retVal);

			return retVal;
		}

		/// <summary>
		/// Lager ny hellidagsprofilskiftnode i databasen
		/// </summary>
		/// <param name="c">Hellidagsprofilskifts cargo begrepet med informasjon om noden</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		public void NyHellidagsprofilSkift(HellidagsprofilSkiftCargo c, ITransactionHelper transaction)
		{

			Log.TraceEntry(new object[] { c, transaction });

			//DataHelper instans til å kontakte SQl Databasen
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;

			//SQL spørringen, parametrisert
			string sql = "Insert Into hell_profil_skift (hell_profil_skift_nr,hell_profil_skift_navn) " +
				"Values(" + DataHelper.GetParameterName("HellProfilSkiftNr") + "," + DataHelper.GetParameterName("HellProfilSkiftNavn") + ")";

			//prøver å sende sql spørringen til databasen
			try
			{
				//Setter opp sqlparameterne med referanser til hellidagsprofil og dermed i formen som sql-spørringen forventer
				IDataParameter[] sqlParameters = {
						DataHelper.GetParameter("HellProfilSkiftNr", c.HellProfilSkiftNr),
						DataHelper.GetParameter("HellProfilSkiftNavn", c.HellProfilSkiftNavn)
				};

				//ser om transaction er null og sender sql spørringen til sql tjeneren
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);

			}
			finally
			{
				//lukker datareaderen
				if (dr != null)
				{
					dr.Close();
				}
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Endrer den spesifiserte hellidagsprofilskiftnoden som sendt til metoden
		/// </summary>
		/// <param name="c">Noden som omstruktureres</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		public void EndreHellidagsprofilSkift(HellidagsprofilSkiftCargo c, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { c, transaction });

			//DataHelper instans, skal kontakte sql databasen
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;

			//Sql spørringen, parametrisert
			string sql = "Update hell_profil_skift set hell_profil_skift_navn=" + DataHelper.GetParameterName("HellProfilSkiftNavn") + " where" +
			" hell_profil_skift_nr=" + DataHelper.GetParameterName("HellProfilSkiftNr");
			//prøver å utføre spørringen
			try
			{
				//setter opp parameterene slik at de er i formen sql-spørringen forventer
				IDataParameter[] sqlParameters = {DataHelper.GetParameter("HellProfilSkiftNavn", c.HellProfilSkiftNavn),
						DataHelper.GetParameter("HellProfilSkiftNr", c.HellProfilSkiftNr)};

				//utfører spørringen med eller uten transaksjon
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);
			}
			finally
			{
				//lukker datareaderen
				if (dr != null)
				{
					dr.Close();
				}
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Sletter hellidagsprofilskiftens eksisterende hellidagseliminasjon node i databasen
		/// </summary>
		/// <param name="hellidagsprofilSkiftNr">Hellidagsprofilskiftets unike ID</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Antall håndterte databaseoperasjoner</returns>
		public int SlettKalHellidagsSkift(int hellidagsprofilSkiftNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { hellidagsprofilSkiftNr, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;
			int retVal;

			//sql spørringen, parametrisert
			string sql = "Delete from kal_hell_skift where hell_profil_skift_nr =" + DataHelper.GetParameterName("hellidagsprofilSkiftNr");

			//prøver å kontakte sql tjeneren
			try
			{
				//sqlparameterne, forsikrer seg om at alle parametere er i formen av som er forventet i sql-sporringen
				IDataParameter[] sqlParameters = { DataHelper.GetParameter("hellidagsprofilSkiftNr", hellidagsprofilSkiftNr) };

				//ser om transaction er tom og utfører spørring til databasen med datahelper
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);

				//antall slettede rader i databasen
				retVal = dr.RecordsAffected;
			}
			finally
			{
				//lukker datareaderen
				if (dr != null)
				{
					dr.Close();
				}
			}

			Log.TraceExit(retVal);

			return retVal;
		}

		/// <summary>
		/// Lager ny skiftenavn hellidagsprofilkalendernode i databasen
		/// </summary>
		/// <param name="c">hellidagsprofilkalendernode som skal lages nytt</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		public void NyKalHellidagsSkift(KalHellidagsprofilSkiftCargo c, ITransactionHelper transaction)
		{

			Log.TraceEntry(new object[] { c, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;

			//Sql spørringen, parametrisert
			string sql = "Insert Into kal_hell_skift (hell_profil_skift_nr,hell_typer_type,fra_skjema_nr,til_skjema_nr) " +
				"Values(" + DataHelper.GetParameterName("HellProfilSkiftNr") + ","
					  + DataHelper.GetParameterName("HellTyperType") + ","
					  + DataHelper.GetParameterName("FraSkjemaNr") + ","
					  + DataHelper.GetParameterName("TilSkjemaNr") + ")";
			//prøver å hente ut informasjon fra sql spørringen i databasen
			try
			{
				//setter opp sqlparametrerene slik at alle er i formen den sqlspørringen forventer
				IDataParameter[] sqlParameters = {
						DataHelper.GetParameter("HellProfilSkiftNr", c.HellProfilSkiftNr),
						DataHelper.GetParameter("HellTyperType", c.HellTyperType),
						DataHelper.GetParameter("FraSkjemaNr", c.FraSkjemaNr),
						DataHelper.GetParameter("TilSkjemaNr", c.TilSkjemaNr)
				};

				//utfører spørringen med eller uten transaksjon
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);

			}
			finally
			{
				//lukker datareaderen
				if (dr != null)
				{
					dr.Close();
				}
			}
			Log.TraceExit();
		}
		/// <summary>
		/// Sjekker databasen om ény eksisterende hellidagsprofilskiftnode har den spesifiserte hellidagsprofilskiftid
		/// </summary>
		/// <param name="hellidagsprofilSkiftId">Unikt hellidagsprofilskiftid</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Om noden er i bruk eller ikke</returns>
		public bool CheckIfHellidagsprofilSkiftIdIsInUse(int hellidagsprofilSkiftId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { hellidagsprofilSkiftId, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//sql-parametrene prepareres her
			IDataParameter[] sqlParameters = { DataHelper.GetParameter("hellidagsprofilSkiftId", hellidagsprofilSkiftId) };

			//Sql spørringen
			string sql = "SELECT COUNT(*) FROM kalender WHERE hell_profil_skift_nr = " + DataHelper.GetParameterName("hellidagsprofilSkiftId");

			//preparer et bool svar på om noden er i bruk, utfører spørrings på kalender i databasen med hjelp av datahelper.
			bool retVal = Convert.ToInt32(transaction == null ? dh.ExecuteScalar(CommandType.Text, sql, sqlParameters) : dh.ExecuteScalar(transaction, CommandType.Text, sql, sqlParameters)) != 0;

			Log.TraceExit(retVal);

			return retVal;
		}

		/// <summary>
		/// Sletter en spesifisert hellidagsprofilskiftnode i databasen
		/// </summary>
		/// <param name="hellidagsprofilSkiftId">Det unike hellidagsprofilskiftidet</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Antall håndterte databaseoperasjoner</returns>
		public int SlettHellidagsprofilSkift(int hellidagsprofilSkiftId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { hellidagsprofilSkiftId, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//datareader for resultatet av spørringen
			IDataReader dr = null;
			int retVal;

			//sql spørringen, parametrisert
			string sql = "Delete from hell_profil_skift where hell_profil_skift_nr =" + DataHelper.GetParameterName("hellidagsprofilSkiftId");

			//prøver å kontakte sql tjeneren
			try
			{
				//sqlparameterne, forsikrer seg om at alle parametere er i formen av som er forventet i sql-sporringen
				IDataParameter[] sqlParameters = { DataHelper.GetParameter("hellidagsprofilSkiftId", hellidagsprofilSkiftId) };

				//sjekker om transaction er tom og eksekverer sql-spørringen med datahelper
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);

				//returnerer antall slettede rader fra hellidagsprofilskift i databasen
				retVal = dr.RecordsAffected;
			}
			finally
			{
				//lukker datareaderen
				if (dr != null)
				{
					dr.Close();
				}
			}

			Log.TraceExit(retVal);

			return retVal;
		}

		/// <summary>
		/// Henter svartypen for en registreringskonstant fra online_svar i databasen
		/// </summary>
		/// <param name="registrationConstant">Registreringskonstanten</param>
		/// <param name="transaction">TransaksjonsHåndterer</param>
		/// <returns>Svartypen for registreringskonstanten</returns>
		public int GetValueForTerminalAnswer(string registrationConstant, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { registrationConstant, transaction });

			//DataHelper instans
			IDataHelper dh = DataHelper.GetDataHelperObject();

			//sql parameterne
			IDataParameter[] sqlParameters = { DataHelper.GetParameter("registrationConstant", registrationConstant) };

			//sql spørringen
			string sql = "SELECT osvar_svar_type FROM online_svar WHERE osvar_sttype = " + DataHelper.GetParameterName("registrationConstant");

			//sjekker om transaksjonen er tom og henter svartypen fra databasen
			int retVal = Convert.ToInt32(transaction == null ? dh.ExecuteScalar(CommandType.Text, sql, sqlParameters) : dh.ExecuteScalar(transaction, CommandType.Text, sql, sqlParameters));

			Log.TraceExit(retVal);

			return retVal;
		}
		#endregion

		#region OtRule

		public GeneriskIdOgCargoListe<long, OtRuleZoneCargo> ListOtRuleZoneByDayTypeId(long dayTypeId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { dayTypeId, transaction });
			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader dr = null;
			IDataParameter[] sqlParameters = {DataHelper.GetParameter("dayTypeId", dayTypeId)};
			Dictionary<long, OtRuleZoneCargo> indexedTable = new Dictionary<long, OtRuleZoneCargo>();
			// The rows are sorted by day and then by start time, so zones come out in that order,
			// as far as the dictionary keeps insertion order.
			string sql = "SELECT * FROM ot_regel_soner WHERE ot_dagtype_id=" + DataHelper.GetParameterName("dayTypeId") + " ORDER BY " +
							   "dag_nr, fra_klokke ASC";
			try
			{
				// With no transaction, the DataHelper runs the query without one. Otherwise the
				// query runs inside the caller's transaction, so it sees that transaction's
				// uncommitted changes.
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);
				OtRuleZoneReader sDr = new OtRuleZoneReader(dr);
				while (dr.Read())
				{
					OtRuleZoneCargo nodeToBeAppended = new OtRuleZoneCargo(
						sDr.OtRegelSonerId,
						sDr.OtDagtypeId,
						sDr.FraKlokke,
						sDr.BerTidsTypeNr,
						sDr.KategoriNr,
						sDr.DagNr);
					// Adding a duplicate OtRegelSonerId throws ArgumentException and no list is
					// returned.
					indexedTable.Add(nodeToBeAppended.OtRegelSonerId, nodeToBeAppended);
				}
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
				}
			}

			GeneriskIdOgCargoListe<long, OtRuleZoneCargo> retVal = new GeneriskIdOgCargoListe<long, OtRuleZoneCargo>(indexedTable, false);
			Log.TraceExit(retVal);
			return retVal;
		}

		public GeneriskIdOgCargoListe<int, OtRuleCargo> ListOtRule(ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { transaction });
			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader dr = null;
			Dictionary<int, OtRuleCargo> indexedTable = new Dictionary<int, OtRuleCargo>();
			// The rules are sorted by rule number so that they go into the dictionary in ascending
			// order.
			const string sql = "Select * from ot_regel ORDER BY ot_regel_nr ASC";
			try
			{
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql);
				OtRuleReader sDr = new OtRuleReader(dr);
				while (dr.Read())
				{
					OtRuleCargo nodeToBeAppended = new OtRuleCargo(
						sDr.OtRegelNr,
						sDr.OtRegelNavn);
					// OtRegelNr is used as the key and must be unique, or Add throws.
					indexedTable.Add(nodeToBeAppended.OtRegelNr, nodeToBeAppended);
				}
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
				}
			}

			GeneriskIdOgCargoListe<int, OtRuleCargo> retVal = new GeneriskIdOgCargoListe<int, OtRuleCargo>(indexedTable, false);
			Log.TraceExit(retVal);
			return retVal;
		}


		public List<OtGeneralRuleCargo> ListOtGeneralRule(ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { new { transaction } });

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader dr = null;
			// A plain list is used here and not a dictionary, so rows with the same id are all
			// kept and no key check takes place.
			List<OtGeneralRuleCargo> tmpRetVal = new List<OtGeneralRuleCargo>();
			const string sql = "SELECT * FROM ot_regel_generell";

			try
			{
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql);
				OtGeneralRuleReader sDr = new OtGeneralRuleReader(dr);

				// The loop advances through sDr, whereas the other readers in this file step dr
				// directly.
				while (sDr.Read())
				{
					OtGeneralRuleCargo nodeToBeAppended = new OtGeneralRuleCargo(
											sDr.OtRegelGenerellId,
											sDr.OtDagtypeId,
											sDr.Mandag,
											sDr.Tirsdag,
											sDr.Onsdag,
											sDr.Torsdag,
											sDr.Fredag,
											sDr.Lordag,
											sDr.Sondag,
											sDr.MinMaksRegelNr);
					tmpRetVal.Add(nodeToBeAppended);
				}
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
				}
			}

			Log.TraceExit(tmpRetVal);
			return tmpRetVal;
		}

		public GeneriskIdOgCargoListe<long, OtDayTypeCargo> ListOtDayType(ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { new { transaction } });

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader dr = null;
			GeneriskIdOgCargoListe<long, OtDayTypeCargo> retVal;
			Dictionary<long, OtDayTypeCargo> indexedTable = new Dictionary<long, OtDayTypeCargo>();
			const string sql = "SELECT * FROM ot_dagtype";

			try
			{
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql);
				OtDayTypeReader sDr = new OtDayTypeReader(dr);
				while (dr.Read())
				{
					OtDayTypeCargo nodeToBeAppended = new OtDayTypeCargo(
						sDr.OtDagtypeId,
						sDr.OtRegelNr,
						sDr.HellType,
						sDr.OtDagtypeNavn);
					// A repeated OtDagtypeId throws ArgumentException before retVal is assigned.
					indexedTable.Add(nodeToBeAppended.OtDagtypeId, nodeToBeAppended);
				}
				// retVal is only assigned when the whole loop succeeds. An exception skips the
				// return, so an unassigned value never reaches the caller.
				retVal = new GeneriskIdOgCargoListe<long, OtDayTypeCargo>(indexedTable, false);
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
				}
			}

			// The dictionary is traced and not the wrapper list.
			Log.TraceExit(indexedTable);
			return retVal;
		}

		public GeneriskIdOgCargoListe<long, OtRuleZoneCargo> ListOtRuleZone(ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { new { transaction } });

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader dr = null;
			GeneriskIdOgCargoListe<long, OtRuleZoneCargo> retVal;
			Dictionary<long, OtRuleZoneCargo> indexedTable = new Dictionary<long, OtRuleZoneCargo>();
			const string sql = "SELECT * FROM ot_regel_soner";

			try
			{
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql) : dh.ExecuteReader(transaction, CommandType.Text, sql);
				OtRuleZoneReader sDr = new OtRuleZoneReader(dr);
				while (dr.Read())
				{
					OtRuleZoneCargo nodeToBeAppended = new OtRuleZoneCargo(
						sDr.OtRegelSonerId,
						sDr.OtDagtypeId,
						sDr.FraKlokke,
						sDr.BerTidsTypeNr,
						sDr.KategoriNr,
						sDr.DagNr);
					indexedTable.Add(nodeToBeAppended.OtRegelSonerId, nodeToBeAppended);
				}
				// The list is built inside try, so a failed read never returns a partial result.
				retVal = new GeneriskIdOgCargoListe<long, OtRuleZoneCargo>(indexedTable, false);
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
				}
			}

			Log.TraceExit(retVal);
			return retVal;
		}

		public GeneriskIdOgCargoListe<long, OtGeneralRuleCargo> ListOtGeneralRuleByRuleNrDayTypeIdKey(int ruleNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { ruleNr, transaction });
			IDataHelper dh = DataHelper.GetDataHelperObject();
			Dictionary<long, OtGeneralRuleCargo> indexedTable = new Dictionary<long, OtGeneralRuleCargo>();

			IDataReader dr = null;

			IDataParameter[] sqlParameters = { DataHelper.GetParameter("ruleNr", ruleNr) };
			// The subquery picks the day types that belong to the given rule, and the join keeps
			// only the general rule rows for those day types.
			string sql = "SELECT org.* FROM ot_regel_generell org JOIN (SELECT ot_dagtype_id FROM ot_dagtype WHERE ot_regel_nr=" +
							   DataHelper.GetParameterName("ruleNr") +
							   ") od ON od.ot_dagtype_id = org.ot_dagtype_id " +
							   "ORDER BY ot_regel_generell_id ASC";
			try
			{
				dr = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, sqlParameters);
				OtGeneralRuleReader sDr = new OtGeneralRuleReader(dr);
				while (dr.Read())
				{
					OtGeneralRuleCargo nodeToBeAppended = new OtGeneralRuleCargo(
						sDr.OtRegelGenerellId,
						sDr.OtDagtypeId,
						sDr.Mandag,
						sDr.Tirsdag,
						sDr.Onsdag,
						sDr.Torsdag,
						sDr.Fredag,
						sDr.Lordag,
						sDr.Sondag,
						sDr.MinMaksRegelNr
						);
					// The key is the day type id and not the general rule id. Each day type may
					// therefore have at most one ot_regel_generell row, or Add throws
					// ArgumentException.
					indexedTable.Add(nodeToBeAppended.OtDagtypeId, nodeToBeAppended);
				}
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
				}
			}

			// An unknown rule number gives an empty list and not an exception.
			GeneriskIdOgCargoListe<long, OtGeneralRuleCargo> retVal = new GeneriskIdOgCargoListe<long, OtGeneralRuleCargo>(indexedTable, false);
			Log.TraceExit(retVal);
			return retVal;
		}
		#endregion
	}
}
