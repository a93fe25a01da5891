/*
 * Inserts employee rows into the ansatt table, proposes and checks card numbers and wage IDs
 * against existing employees, and reads wage-type tables and employee calendar assignments. Every
 * method takes an optional transaction and follows one pattern: get a data helper, build SQL text
 * whose placeholders come from DataHelper.GetParameterName and whose values come from matching
 * DataHelper.GetParameter entries, and run it. The SQL joins the caller's transaction when one is
 * given and runs on its own otherwise, and any reader is closed in a finally block. No state is
 * kept between calls. Only NyAnsatt reads a system setting first, which decides whether the
 * password is encrypted before insertion. The insert performs no uniqueness test on card number or
 * wage ID; the Validate methods answer those questions separately.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Kryptering;

namespace Calmeria.DataAccess {
    /// <summary>
    /// AnsattSqlDB
    /// </summary>
    public partial class AnsattSqlDB : AbstractDataAccess {

        /// <summary>
        /// NyAnsatt
        /// </summary>
        [System.CLSCompliant(false)]
        public int NyAnsatt(AnsattCargo cargo, ITransactionHelper transaction) {
            Log.TraceEntry(new Object[]{cargo,transaction});
            // For a Position cargo contain value MinValue in case of a non changed element 
            GrunndataSqlDb grunndataDb = new GrunndataSqlDb();
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // Holds the value for the logginn_passord column, either encrypted or exactly as
            // entered, depending on the system setting read next.
            string krypertPassord;
            // The CryptIsOn system value is read as a numeric string: int.Parse followed by
            // Convert.ToBoolean turns "0" into false and any other integer, e.g. "1", into true. A
            // non-numeric value makes int.Parse throw before any insert is attempted.
            if(Convert.ToBoolean(int.Parse(grunndataDb.HentWtSystemVerdi(wtSystemNokkelEnum.CryptIsOn,transaction))))
            {
               // Encrypts with the class's PasswordEncryptionKey, so any later comparison against
               // the stored value depends on that same key and on the same setting.
               krypertPassord = new Krypterer().Krypter(cargo.LoggInnPassord, PasswordEncryptionKey);
            }
            else
            {
               // With encryption off the password is stored exactly as the cargo holds it.
               krypertPassord = cargo.LoggInnPassord;
            }

            
			// Every name used here must also appear in a GetParameterName call in the SQL below so
			// that each placeholder gets a value. Most values pass through a DataHelper conversion
			// chosen by field type; FodselDato, Signatur and ErSkiftArbeider are passed
			// unconverted. The login name is lowercased first, which throws if LoggInnBrukernavn
			// is null, and Now stamps the row with the local clock at insert time.
			IDataParameter[] parametre = {
			DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
			DataHelper.GetParameter("FirmaNr", DataHelper.IntMin2inull(cargo.FirmaNr)),
			DataHelper.GetParameter("AvdelingNr", DataHelper.IntMin2inull(cargo.AvdelingNr)),
			DataHelper.GetParameter("AdgangsGruppeNr", DataHelper.IntMin2inull(cargo.AdgangsGruppeNr)),
			DataHelper.GetParameter("LonnartTabellNr", DataHelper.IntMin2inull(cargo.LonnartTabellNr)),
			DataHelper.GetParameter("Pfelt1", DataHelper.EmptyString2Null(cargo.Pfelt1)),
			DataHelper.GetParameter("Pfelt2", DataHelper.EmptyString2Null(cargo.Pfelt2)),
			DataHelper.GetParameter("Pfelt3", DataHelper.EmptyString2Null(cargo.Pfelt3)),
			DataHelper.GetParameter("Pfelt4", DataHelper.EmptyString2Null(cargo.Pfelt4)),
			DataHelper.GetParameter("Pfelt5", DataHelper.EmptyString2Null(cargo.Pfelt5)),
			DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(cargo.Navn)),
			DataHelper.GetParameter("Fornavn", DataHelper.EmptyString2Null(cargo.Fornavn)),
			DataHelper.GetParameter("EtterNavn", DataHelper.EmptyString2Null(cargo.EtterNavn)),
			DataHelper.GetParameter("KortNr", DataHelper.LongMin2null(cargo.KortNr)),
			DataHelper.GetParameter("LonnsNr", DataHelper.EmptyString2Null(cargo.LonnsNr)),
			DataHelper.GetParameter("Kjonn", DataHelper.IntMin2inull((int)cargo.Kjonn)),
			DataHelper.GetParameter("Deltidsprosent", DataHelper.DoubleMinToDBNull(cargo.Deltidsprosent)),
			DataHelper.GetParameter("Feriedager", DataHelper.DoubleMinToDBNull(cargo.Feriedager)),
			DataHelper.GetParameter("MailboxNr", DataHelper.EmptyString2Null(cargo.MailboxNr)),
			DataHelper.GetParameter("Pinkode", DataHelper.IntMin2inull(cargo.Pinkode)),
			DataHelper.GetParameter("AnsattFraDato", DataHelper.EmptyDateTime2Null1900(cargo.AnsattFraDato)),
			DataHelper.GetParameter("AnsattTilDato", DataHelper.EmptyDateTime2Null(cargo.AnsattTilDato)),
			DataHelper.GetParameter("FodselDato", cargo.FodselDato),
			DataHelper.GetParameter("TildeltAntallBrukere", DataHelper.IntMin2inull(cargo.TildeltAntallBrukere)),
			DataHelper.GetParameter("StillingskategoriNr", DataHelper.IntMin2inull(cargo.StillingskategoriNr)),
			DataHelper.GetParameter("Ferieopprinelig",DataHelper.DoubleMinToDBNull(cargo.Ferieopprinelig)),
			DataHelper.GetParameter("Signatur", cargo.Signatur),
			DataHelper.GetParameter("Personnummer",DataHelper.DecimalMin2dcnull(cargo.Personnummer)),
			DataHelper.GetParameter("FerieTatt",DataHelper.DoubleMinToDBNull(cargo.FerieTatt)),
			DataHelper.GetParameter("FerieRettTil",DataHelper.DoubleMinToDBNull(cargo.FerieRettTil)),
			DataHelper.GetParameter("MailboxDato", DataHelper.EmptyDateTime2Null(cargo.MailboxDato)),
          	DataHelper.GetParameter("0", DataHelper.EmptyString2Null(cargo.LoggInnBrukernavn.ToLower())),
			DataHelper.GetParameter("KanFerdigMelde",DataHelper.Bool2Int(cargo.KanFerdigMelde)),
			DataHelper.GetParameter("Kostnadsted", DataHelper.IntMin2inull(cargo.Kostnadsted)),
			DataHelper.GetParameter("OplNr", DataHelper.EmptyString2Null(cargo.OplNr)),
			DataHelper.GetParameter("Oppdeling", DataHelper.IntMin2inull(cargo.Oppdeling)),
			DataHelper.GetParameter("MailboxSendAv", DataHelper.EmptyString2Null(cargo.MailboxSendAv)),
			DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
			DataHelper.GetParameter("SistEndretAv", DataHelper.EmptyString2Null(cargo.SistEndretAv)),
			DataHelper.GetParameter("FastJobb", DataHelper.IntMin2inull(cargo.FastJobb)),
			DataHelper.GetParameter("FeriedagerTimer", DataHelper.IntMin2inull(cargo.FeriedagerTimer)),
			DataHelper.GetParameter("ArbeidsdagerPrUke", DataHelper.DoubleMinToDBNull(cargo.ArbeidsdagerPrUke)),
			DataHelper.GetParameter("LegeBevis", DataHelper.IntMin2inull(cargo.LegeBevis)),
			DataHelper.GetParameter("OtDisponibleTimer", DataHelper.IntMin2inull(cargo.OtDisponibleTimer)),
			DataHelper.GetParameter("OtDisponibelGrense", DataHelper.IntMin2inull(cargo.OtDisponibelGrense)),
			DataHelper.GetParameter("AnsAnsattNr", DataHelper.LongMin2null(cargo.AnsAnsattNr)),
			DataHelper.GetParameter("MaksSykBarn", DataHelper.DoubleMinToDBNull(cargo.MaksSykBarn)),
			DataHelper.GetParameter("EgenmeldingSperretTilDato", DataHelper.EmptyDateTime2Null(cargo.EgenmeldingSperretTilDato)),
			DataHelper.GetParameter("RettTilFerieIFjor", DataHelper.DoubleMinToDBNull(cargo.RettTilFerieIFjor)),
			DataHelper.GetParameter("ErSkiftArbeider", cargo.ErSkiftArbeider),
			DataHelper.GetParameter("KostnadsstedType", DataHelper.IntMin2inull(cargo.KostnadsstedType)),
			DataHelper.GetParameter("TilleggsOppsett", DataHelper.IntMin2inull(cargo.TilleggsOppsett)),
			DataHelper.GetParameter("passord", DataHelper.EmptyString2Null(krypertPassord)),
			DataHelper.GetParameter("MeldeAntallVrak", DataHelper.IntMin2inull(cargo.MeldeAntallVrak)),
			DataHelper.GetParameter("OppsettID", DataHelper.IntMin2inull(cargo.OppsettID)),
			DataHelper.GetParameter("FerieOverfoertAar", DataHelper.IntMin2inull(cargo.FerieOverfoertAar)),
			DataHelper.GetParameter("EpostAdresse", DataHelper.EmptyString2Null(cargo.EpostAdresse)),
			DataHelper.GetParameter("Phone", DataHelper.EmptyString2Null(cargo.Phone)),
			DataHelper.GetParameter("ProsjektOppsettID", DataHelper.IntMin2inull(cargo.ProsjektOppsettID)),
			DataHelper.GetParameter("WintidOffice", DataHelper.Bool2Int(cargo.WintidOffice)),
			DataHelper.GetParameter("MintidMobile", DataHelper.Bool2Int(cargo.MintidMobile)),
			DataHelper.GetParameter("ManagerEmployeeId", DataHelper.IntMin2inull(cargo.ManagerEmployeeId)),
            DataHelper.GetParameter("ExternalEmployeeId", DataHelper.LongMin2null(cargo.ExternalEmployeeId))
		};
			// Columns and placeholders pair by position: the n-th column takes the n-th
			// placeholder. So ansatt_sist_endret receives Now, logginn_brukernavn receives the
			// parameter named "0", ansatt_var_default receives TilleggsOppsett and logginn_passord
			// receives passord. Adding or removing a column means changing the column list, the
			// placeholder list and the parameter array together; otherwise values shift into
			// neighbouring columns.
			string SQL = "insert into ansatt(ansatt_nr,firma_nr,avdeling_nr,adgangsgruppe_nr,lonnsarttabell_nr,pfelt1_nr,pfelt2_nr,pfelt3_nr,pfelt4_nr,pfelt5_nr,ansatt_navn,ansatt_fornavn,ansatt_etternavn,ansatt_kort,ansatt_lonnsnummer,ansatt_kjonn,ansatt_deltidsprosent,ansatt_ferie_dager,ansatt_mailbox_nr,ansatt_pin_kode,ansatt_fra_dato,ansatt_til_dato,ansatt_fodsels_dato,tildelt_antall_brukere,stillingskategori_nr,ansatt_ferie_oppr,ansatt_signatur,ansatt_person_nr,ansatt_ferie_tatt,ansatt_ferie_rett_til,ansatt_mailbox_dato,logginn_brukernavn,ansatt_kan_ferdigmelde,ansatt_kostnadsted,ansatt_opl_nr,ansatt_oppdeling,ansatt_mailbox_sendtav,ansatt_sist_endret,ansatt_sist_endret_av,ansatt_fast_jobb,ansatt_ferie_dager_timer,ansatt_arbdager_per_uke,ansatt_lege_bevis,ansatt_ot_disp_timer,ansatt_ot_disp_grense,ans_ansatt_nr,ansatt_maks_sykbarn,ansatt_egn_sperret_tildato,ansatt_ferie_rett_til_ifjor,ansatt_skiftarbeider,ansatt_ksted_type,ansatt_var_default,logginn_passord,melde_antall_vrak,ansatt_oppsettID,ferie_overfort_aar,epostadresse,phone,prosjektoppsett_id, wintidoffice, mintidmobile, manager_ansatt_nr, external_employee_id) values (" +
			DataHelper.GetParameterName("AnsattNr") + ","+
			DataHelper.GetParameterName("FirmaNr") + ","+
			DataHelper.GetParameterName("AvdelingNr") + ","+
			DataHelper.GetParameterName("AdgangsGruppeNr") + ","+
			DataHelper.GetParameterName("LonnartTabellNr") + ","+
			DataHelper.GetParameterName("Pfelt1") + ","+
			DataHelper.GetParameterName("Pfelt2") + ","+
			DataHelper.GetParameterName("Pfelt3") + ","+
			DataHelper.GetParameterName("Pfelt4") + ","+
			DataHelper.GetParameterName("Pfelt5") + ","+
			DataHelper.GetParameterName("Navn") + ","+
			DataHelper.GetParameterName("Fornavn") + ","+
			DataHelper.GetParameterName("EtterNavn") + ","+
			DataHelper.GetParameterName("KortNr") + ","+
			DataHelper.GetParameterName("LonnsNr") + ","+
			DataHelper.GetParameterName("Kjonn") + ","+
			DataHelper.GetParameterName("Deltidsprosent") + ","+
			DataHelper.GetParameterName("Feriedager") + ","+
			DataHelper.GetParameterName("MailboxNr") + ","+
			DataHelper.GetParameterName("Pinkode") + ","+
			DataHelper.GetParameterName("AnsattFraDato") + ","+
			DataHelper.GetParameterName("AnsattTilDato") + ","+
			DataHelper.GetParameterName("FodselDato") + ","+
			DataHelper.GetParameterName("TildeltAntallBrukere") + ","+
			DataHelper.GetParameterName("StillingskategoriNr") + ","+
			DataHelper.GetParameterName("Ferieopprinelig")+","+
			DataHelper.GetParameterName("Signatur") + ","+
			DataHelper.GetParameterName("Personnummer") + ","+
			DataHelper.GetParameterName("FerieTatt")+","+
			DataHelper.GetParameterName("FerieRettTil")+","+
			DataHelper.GetParameterName("MailboxDato") + ","+
			DataHelper.GetParameterName("0") + ","+
			DataHelper.GetParameterName("KanFerdigMelde") + ","+
			DataHelper.GetParameterName("Kostnadsted") + ","+
			DataHelper.GetParameterName("OplNr") + ","+
			DataHelper.GetParameterName("Oppdeling") + ","+
			DataHelper.GetParameterName("MailboxSendAv") + ","+
			DataHelper.GetParameterName("Now") + ","+
			DataHelper.GetParameterName("SistEndretAv") + ","+
			DataHelper.GetParameterName("FastJobb") + ","+
			DataHelper.GetParameterName("FeriedagerTimer") + ","+
			DataHelper.GetParameterName("ArbeidsdagerPrUke") + ","+
			DataHelper.GetParameterName("LegeBevis") + ","+
			DataHelper.GetParameterName("OtDisponibleTimer") + ","+
			DataHelper.GetParameterName("OtDisponibelGrense") + ","+
			DataHelper.GetParameterName("AnsAnsattNr") + ","+
			DataHelper.GetParameterName("MaksSykBarn") + ","+
			DataHelper.GetParameterName("EgenmeldingSperretTilDato") + ","+
			DataHelper.GetParameterName("RettTilFerieIFjor") + ","+
			DataHelper.GetParameterName("ErSkiftArbeider") + ","+
			DataHelper.GetParameterName("KostnadsstedType") + ","+
			DataHelper.GetParameterName("TilleggsOppsett") + ","+
			DataHelper.GetParameterName("passord") + ","+
			DataHelper.GetParameterName("MeldeAntallVrak") + ","+
			DataHelper.GetParameterName("OppsettID") + ","+
			DataHelper.GetParameterName("FerieOverfoertAar") + ","+
			DataHelper.GetParameterName("EpostAdresse") + ","+
			DataHelper.GetParameterName("Phone") + ","+
			DataHelper.GetParameterName("ProsjektOppsettID") + "," +
			DataHelper.GetParameterName("WintidOffice") + "," +
			DataHelper.GetParameterName("MintidMobile") + "," +
			DataHelper.GetParameterName("ManagerEmployeeId") + "," +
			DataHelper.GetParameterName("ExternalEmployeeId") + 
			")"; 
			int result;
			// Without a transaction the helper runs the insert on its own; otherwise it runs
			// inside the caller's transaction, so a rollback there also undoes this row.
			if (transaction == null)
				result = dh.ExecuteNonQuery(CommandType.Text, SQL, parametre);
			else
				result = dh.ExecuteNonQuery(transaction, CommandType.Text, SQL, parametre);

            Log.TraceExit(result);
            // Returns the affected-row count reported by ExecuteNonQuery for the single-row
            // insert.
            return result;
		}

        /// <summary>
        /// GetNextAvailableCardNumber
        /// </summary>
        [System.CLSCompliant(false)]
        public Int64 GetNextAvailableCardNumber(ITransactionHelper transaction) { 
            Log.TraceEntry(new Object[]{transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            Int64 result;
            // Proposes one more than the highest card number in use; with cards 5 and 9 stored it
            // returns 10. Gaps below the maximum are not reused.
            string query = "SELECT max(ansatt_kort)+1 FROM ansatt";            
                try
                {
                    if (transaction == null)
                        dataReader = dh.ExecuteReader(CommandType.Text, query);
                    else
                        dataReader = dh.ExecuteReader(transaction, CommandType.Text, query);

                    // An aggregate query without GROUP BY yields exactly one row, so the result of
                    // Read is not checked.
                    dataReader.Read();
                    result = DataHelper.Null2LongMin(dataReader[0]);

                    // With no stored card numbers, MAX gives NULL, which comes back as MinValue.
                    // The first number handed out is then 1.
                    if (result == Int64.MinValue) 
                        result = 1;
                }
                finally
                {
                    // dataReader is still null if ExecuteReader threw, and this check stops the
                    // finally block from failing a second time.
                    if (dataReader != null)
                        dataReader.Close();
                }

            Log.TraceExit(result);
            return result; 
        }

        /// <summary>
        /// ValidateCardNumberIsAvailableOutsidePosition
        /// Validate if a cardnumber is available outside the given position.
        /// </summary>
        [System.CLSCompliant(false)]
        public Boolean ValidateCardNumberIsAvailableOutsidePosition(int cardNumber, Int64 ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { cardNumber, ansattNr, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            Boolean result;
            // Counts other employees holding the card. Rows belonging to ansattNr are excluded, so
            // an employee keeping the card already assigned to them still gets true.
            string query = "SELECT COUNT(*) FROM ansatt WHERE ansatt_kort = " +
                           DataHelper.GetParameterName("cardNumber") +
                           " AND ansatt_nr <> " +
                           DataHelper.GetParameterName("ansattNr");
            try
            {
                IDataParameter[] parameters ={
                                             DataHelper.GetParameter("cardNumber",cardNumber),
                                             DataHelper.GetParameter("ansattNr",ansattNr)
			                                };
                if (transaction == null)
                    dataReader = dh.ExecuteReader(CommandType.Text, query, parameters);
                else
                    dataReader = dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // COUNT(*) returns one row even when nothing matches, so a single Read is enough.
                dataReader.Read();
                // A count of 0 converts to false and is negated to true, meaning available; any
                // positive count, e.g. 2, becomes false.
                result = !Convert.ToBoolean(Convert.ToInt32(dataReader[0]));
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// ValidateCardNumberIsAvailable
        /// </summary>
        [System.CLSCompliant(false)]
        public Boolean ValidateCardNumberIsAvailable(long cardNumber, ITransactionHelper transaction) {
            Log.TraceEntry(new Object[]{cardNumber,transaction});
			
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            Boolean result;
            // Unlike the OutsidePosition variant, no row is excluded, so a card held by any
            // employee, including the one the caller is working on, yields false.
            string query = "SELECT COUNT(*) FROM ansatt WHERE ansatt_kort = " +
                DataHelper.GetParameterName("cardNumber"); ;
            try {
                IDataParameter[] parameters = {
                                                DataHelper.GetParameter("cardNumber",cardNumber)
			                                };
                if(transaction == null)                                    
                    dataReader = dh.ExecuteReader(CommandType.Text, query, parameters) ;
                else
				    dataReader = dh.ExecuteReader(transaction, CommandType.Text, query, parameters) ;
				
                dataReader.Read();	
                // Same count-to-boolean mapping as above: zero matching rows means available.
                result = !Convert.ToBoolean(Convert.ToInt32(dataReader[0]));
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
			
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// ValidateWageIDIsAvailable
        /// </summary>
        [System.CLSCompliant(false)]
        public Boolean ValidateWageIDIsAvailable(String wageID, ITransactionHelper transaction) {
            Log.TraceEntry(new Object[]{wageID, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            Boolean result;
            // Compares ansatt_lonnsnummer with LIKE against the whole wageID value and counts all
            // employees, with none excluded.
            string query = "SELECT COUNT(*) FROM ansatt WHERE ansatt_lonnsnummer LIKE " +
                DataHelper.GetParameterName("wageID"); ;
            try {
                IDataParameter[] parameters ={
			                                    DataHelper.GetParameter("wageID",wageID)
                                             };
                if (transaction == null)
                    dataReader = dh.ExecuteReader(CommandType.Text, query, parameters) ;
                else
				    dataReader = dh.ExecuteReader(transaction, CommandType.Text, query, parameters) ;
				
                dataReader.Read();	
                // True only when no employee row matches the wage ID.
                result = !Convert.ToBoolean(Convert.ToInt32(dataReader[0]));
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
			
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// ValidateWageIDIsAvailableOutsidePosition
        /// Validate if a wageID is available outside the given position.
        /// </summary>
        [System.CLSCompliant(false)]
        public Boolean ValidateWageIDIsAvailableOutsidePosition(String wageID, Int64 ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { wageID, ansattNr, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            Boolean result;
            // Works like ValidateWageIDIsAvailable, but rows of ansattNr are excluded, so an
            // employee's own wage ID does not count against them.
            string query = "SELECT COUNT(*) FROM ansatt WHERE ansatt_lonnsnummer LIKE " +
                           DataHelper.GetParameterName("wageID") +
                           " AND ansatt_nr <> " +
                           DataHelper.GetParameterName("ansattNr");
            try
            {
                IDataParameter[] parameters ={
			                                    DataHelper.GetParameter("wageID",wageID),
			                                    DataHelper.GetParameter("ansattNr",ansattNr)
                                             };
                if (transaction == null)
                    dataReader = dh.ExecuteReader(CommandType.Text, query, parameters);
                else
                    dataReader = dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                dataReader.Read();
                // Zero matches among other employees gives true; one or more gives false.
                result = !Convert.ToBoolean(Convert.ToInt32(dataReader[0]));
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// HentLonnsartNavn
        /// </summary>
        [System.CLSCompliant(false)]
        public String HentLonnsartNavn(int lonnsarttabellNr, ITransactionHelper transaction) {
            Log.TraceEntry(new Object[]{lonnsarttabellNr,transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            String result;
            // Looks up the name of one wage-type table by its number. The result is the single
            // column of the first row read.
            string query = "Select lonnsarttabell_navn Navn from lonnsarttabell WHERE lonnsarttabell_nr = " + 
                DataHelper.GetParameterName("lonnsarttabellNr") ;
            try {
			    IDataParameter[] parameters = {
			DataHelper.GetParameter("lonnsarttabellNr",lonnsarttabellNr)
			};
			    if (transaction == null) 
				    dataReader = dh.ExecuteReader(CommandType.Text,query, parameters);
			    else 
				    dataReader = dh.ExecuteReader(transaction,CommandType.Text,query, parameters);
			    dataReader.Read();
                // The column value passes through Null2EmptyString before it is returned, so
                // callers receive a string rather than a raw database value.
                result = DataHelper.Null2EmptyString(dataReader[0]);
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// ListLonnartTabell
        /// </summary>
        [System.CLSCompliant(false)]
        public GeneriskIdOgVerdiListe<int, string> ListLonnartTabell(ITransactionHelper transaction) {
            Log.TraceEntry(new Object[]{transaction});

			IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            Dictionary<int, string> result = new Dictionary<int, string>();
            // Aliases the two columns as Id and Navn, matching the IdOgNavnReader wrapper used
            // below.
            string query= "Select lonnsarttabell_nr Id,lonnsarttabell_navn Navn from lonnsarttabell";
            try {
			    if (transaction == null) 
				    dataReader = dh.ExecuteReader(CommandType.Text,query);
			    else 
				    dataReader = dh.ExecuteReader(transaction,CommandType.Text,query);
			// Created once over the reader. On each loop pass, Id and Navn are read after Read has
			// advanced dataReader to the next row.
			IdOgNavnReader reader = new IdOgNavnReader(dataReader);
                while (dataReader.Read()) {
				    // Dictionary.Add throws on a repeated key, so two rows with the same
				    // lonnsarttabell_nr abort the whole listing.
				    result.Add(reader.Id,reader.Navn);
			    }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }

            // Built only after the reader is closed, from the filled dictionary; with no rows the
            // list is empty rather than null.
            GeneriskIdOgVerdiListe<int, string> genriskList = new GeneriskIdOgVerdiListe<int, string>(result);
            Log.TraceExit(genriskList);
            return genriskList;
        }

        /// <summary>
        /// ListAnsattKalender
        /// </summary>
        [System.CLSCompliant(false)]
        public RelationValueList<Int64, int, DateTime> ListAnsattKalender(Int64 ansattNr, ITransactionHelper transaction) {
            Log.TraceEntry(new Object[]{ansattNr,transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            RelationValueList<Int64, int, DateTime> result;

            IDataParameter[] parameters = {
			    DataHelper.GetParameter("ansattNr",ansattNr)
			};

            // Selects a null kalender_navn, so this query returns the same four columns as the one
            // in ListAllPositionsCalendars; both read their rows through PositionCalenderReader.
            // Ordering by from-date puts the employee's calendar assignments in the list earliest
            // first.
            string query = @"
            Select ansatt_nr,kalender_nr,ansatt_kalender_fra_dato,null as kalender_navn from ansatt_kalender
            where ansatt_nr = " + DataHelper.GetParameterName("ansattNr") +
            @" ORDER BY ansatt_kalender_fra_dato";

            try {
			    if (transaction == null)
				    dataReader = dh.ExecuteReader(CommandType.Text,query, parameters);
			    else 
				    dataReader = dh.ExecuteReader(transaction,CommandType.Text,query, parameters);
			    // The wrapper is bound to dataReader once and is read after each successful Read
			    // call.
			    PositionCalenderReader reader = new PositionCalenderReader(dataReader);
			    List<Triple<Int64, int, DateTime>> list = new List<Triple<Int64, int, DateTime>>();
			    while (dataReader.Read()) {
				    // Each row becomes a Triple of employee number, calendar number and that
				    // calendar's from-date, in that order.
				    list.Add(new Triple<Int64, int, DateTime>(reader.PositionId, reader.CalenderId, reader.CalenderFromDate));
                }
                // With no matching rows the result wraps an empty list, not null.
                result = new RelationValueList<Int64, int, DateTime>(list);
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// ListAllPositionsCalendars
        /// </summary>
        [System.CLSCompliant(false)]
        public Dictionary<Int64, List<KeyValuePair<int, DateTime>>> ListAllPositionsCalendars(ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] {transaction});

            // Maps each employee number to that employee's calendar assignments, as pairs of
            // calendar number and from-date.
            Dictionary<Int64, List<KeyValuePair<int, DateTime>>> result = new Dictionary<Int64, List<KeyValuePair<int, DateTime>>>();
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // Reads every employee's calendar rows in one query, sorted by from-date only;
            // grouping by employee happens in memory below.
            string query = @"
            Select ansatt_nr,kalender_nr,ansatt_kalender_fra_dato,null as kalender_navn from ansatt_kalender
            ORDER BY ansatt_kalender_fra_dato";

            try
            {
                if (transaction == null)
                    dataReader = dh.ExecuteReader(CommandType.Text, query);
                else
                    dataReader = dh.ExecuteReader(transaction, CommandType.Text, query);
                PositionCalenderReader reader = new PositionCalenderReader(dataReader);
                while (dataReader.Read()) {
                    // An employee's first row creates their list. Because rows arrive in global
                    // date order, each list also ends up in date order. Example: rows (7, calendar
                    // 2, d1), (3, calendar 1, d2), (7, calendar 4, d3) with d1 < d2 < d3 give 7 →
                    // [(2, d1), (4, d3)] and 3 → [(1, d2)].
                    if (!result.ContainsKey(reader.PositionId)) {
                        result.Add(reader.PositionId, new List<KeyValuePair<int, DateTime>>());
                    }
                    result[reader.PositionId].Add(new KeyValuePair<int, DateTime>(reader.CalenderId, reader.CalenderFromDate));
                }

                // Returning inside try still runs the finally block, which closes the reader
                // before control reaches the caller. If reading throws, no exit trace is written.
                Log.TraceExit(result);
                return result;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
        }
    }
}
