/*
 * Writes and checks database rows for the partial AnsattSqlDB class. One method overwrites a full
 * ansatt row from an AnsattCargo. Three methods rewrite or delete shift rows that refer to a given
 * position id. The last four check, update and insert rows of the fritekst and ansatt_fritekst
 * tables. Every method builds SQL text from placeholders made by DataHelper.GetParameterName and
 * binds values through DataHelper.GetParameter, listed in the order the placeholders appear. Each
 * method takes an optional ITransactionHelper: when it is null the helper runs the command on its
 * own, otherwise the command joins that transaction, so a caller can group several of these calls
 * into one unit.
 */
#region

using System;
using System.Data;
using Calmeria.Cargo;
using Calmeria.DataAccess.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

#endregion

namespace Calmeria.DataAccess
{
    /// <summary>
    ///     Description of AnsattSqlDB.
    /// </summary>
    public partial class AnsattSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Overwrites every listed column of the one ansatt row selected by cargo.AnsattNr, so a
        /// cargo property left at its default is still written rather than skipped. Exceptions are
        /// not caught here. They leave through the finally block, which closes any open reader, and
        /// Log.TraceExit is then not reached.
        /// </summary>
        public void LagreAnsatt(AnsattCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            // This instance is only used to read the CryptIsOn system value, which decides whether
            // the password is encrypted before it is stored.
            var grunndataDBinstans = new GrunndataSqlDb();
            var helper = DataHelper.GetDataHelperObject();
            // Declared outside the try so the finally block can see it. It stays null if anything
            // throws before ExecuteReader returns.
            IDataReader idr = null;
            // Each column is paired with a placeholder whose name must match one passed to
            // DataHelper.GetParameter below; a name added on only one side leaves a placeholder
            // unbound or a value unused. godkjenn_egne_dager is written as the literal 0 on every
            // save, so no cargo value reaches it. The extra ansatt_nr condition means a call with
            // AnsattNr -999999 matches no row and changes nothing. That is the same number the
            // shift methods below write in place of a removed position.
            var sSQLCmd = "UPDATE ansatt " +
                          "SET " +
                          "firma_nr=" + DataHelper.GetParameterName("FirmaNr") +
                          ",avdeling_nr=" + DataHelper.GetParameterName("AvdelingNr") +
                          ",adgangsgruppe_nr=" + DataHelper.GetParameterName("AdgangsGruppeNr") +
                          ",lonnsarttabell_nr=" + DataHelper.GetParameterName("LonnartTabellNr") +
                          ",pfelt1_nr=" + DataHelper.GetParameterName("Pfelt1") +
                          ",pfelt2_nr=" + DataHelper.GetParameterName("Pfelt2") +
                          ",pfelt3_nr=" + DataHelper.GetParameterName("Pfelt3") +
                          ",pfelt4_nr=" + DataHelper.GetParameterName("Pfelt4") +
                          ",pfelt5_nr=" + DataHelper.GetParameterName("Pfelt5") +
                          ",ansatt_navn=" + DataHelper.GetParameterName("Navn") +
                          ",ansatt_fornavn=" + DataHelper.GetParameterName("Fornavn") +
                          ",ansatt_etternavn=" + DataHelper.GetParameterName("EtterNavn") +
                          ",ansatt_kort=" + DataHelper.GetParameterName("KortNr") +
                          ",ansatt_lonnsnummer=" + DataHelper.GetParameterName("LonnsNr") +
                          ",ansatt_kjonn=" + DataHelper.GetParameterName("Kjonn") +
                          ",ansatt_deltidsprosent=" + DataHelper.GetParameterName("Deltidsprosent") +
                          ",ansatt_ferie_dager=" + DataHelper.GetParameterName("Feriedager") +
                          ",ansatt_mailbox_nr=" + DataHelper.GetParameterName("MailboxNr") +
                          ",ansatt_pin_kode=" + DataHelper.GetParameterName("Pinkode") +
                          ",ansatt_fra_dato=" + DataHelper.GetParameterName("AnsattFraDato") +
                          ",ansatt_til_dato=" + DataHelper.GetParameterName("AnsattTilDato") +
                          ",ansatt_fodsels_dato=" + DataHelper.GetParameterName("FodselDato") +
                          ",tildelt_antall_brukere=" + DataHelper.GetParameterName("TildeltAntallBrukere") +
                          ",stillingskategori_nr=" + DataHelper.GetParameterName("StillingskategoriNr") +
                          ",ansatt_ferie_oppr=" + DataHelper.GetParameterName("Ferieopprinelig") +
                          ",ansatt_signatur=" + DataHelper.GetParameterName("Signatur") +
                          ",ansatt_person_nr=" + DataHelper.GetParameterName("Personnummer") +
                          ",ansatt_ferie_tatt=" + DataHelper.GetParameterName("FerieTatt") +
                          ",ansatt_ferie_rett_til=" + DataHelper.GetParameterName("FerieRettTil") +
                          ",ansatt_mailbox_dato=" + DataHelper.GetParameterName("MailboxDato") +
                          ",logginn_brukernavn=" + DataHelper.GetParameterName("LoggInnBrukernavn") +
                          ",ansatt_kan_ferdigmelde=" + DataHelper.GetParameterName("KanFerdigMelde") +
                          ",ansatt_kostnadsted=" + DataHelper.GetParameterName("Kostnadsted") +
                          ",ansatt_opl_nr=" + DataHelper.GetParameterName("OplNr") +
                          ",ansatt_oppdeling=" + DataHelper.GetParameterName("Oppdeling") +
                          ",ansatt_mailbox_sendtav=" + DataHelper.GetParameterName("MailboxSendAv") +
                          ",ansatt_sist_endret=" + DataHelper.GetParameterName("Now") +
                          ",ansatt_sist_endret_av=" + DataHelper.GetParameterName("SistEndretAv") +
                          ",ansatt_fast_jobb=" + DataHelper.GetParameterName("FastJobb") +
                          ",ansatt_ferie_dager_timer=" + DataHelper.GetParameterName("FeriedagerTimer") +
                          ",ansatt_arbdager_per_uke=" + DataHelper.GetParameterName("ArbeidsdagerPrUke") +
                          ",ansatt_lege_bevis=" + DataHelper.GetParameterName("LegeBevis") +
                          ",ansatt_ot_disp_timer=" + DataHelper.GetParameterName("OtDisponibleTimer") +
                          ",ansatt_ot_disp_grense=" + DataHelper.GetParameterName("OtDisponibelGrense") +
                          ",ans_ansatt_nr=" + DataHelper.GetParameterName("AnsAnsattNr") +
                          ",ansatt_maks_sykbarn=" + DataHelper.GetParameterName("MaksSykBarn") +
                          ",ansatt_egn_sperret_tildato=" + DataHelper.GetParameterName("EgenmeldingSperretTilDato") +
                          ",ansatt_ferie_rett_til_ifjor=" + DataHelper.GetParameterName("RettTilFerieIFjor") +
                          ",ansatt_skiftarbeider=" + DataHelper.GetParameterName("ErSkiftArbeider") +
                          ",ansatt_ksted_type=" + DataHelper.GetParameterName("KostnadsstedType") +
                          ",ansatt_var_default=" + DataHelper.GetParameterName("TilleggsOppsett") +
                          ",logginn_passord=" + DataHelper.GetParameterName("passord") +
                          ",godkjenn_egne_dager=0" +
                          ",melde_antall_vrak=" + DataHelper.GetParameterName("MeldeAntallVrak") +
                          ",ansatt_oppsettID=" + DataHelper.GetParameterName("OppsettID") +
                          ",ferie_overfort_aar=" + DataHelper.GetParameterName("FerieOverfoertAar") +
                          ",epostadresse=" + DataHelper.GetParameterName("EpostAdresse") +
                          ",phone=" + DataHelper.GetParameterName("Phone") +
                          ",prosjektoppsett_id=" + DataHelper.GetParameterName("ProsjektOppsettID") +
                          ", wintidoffice=" + DataHelper.GetParameterName("WintidOffice") +
                          ", mintidmobile=" + DataHelper.GetParameterName("MintidMobile") +
                          ", manager_ansatt_nr=" + DataHelper.GetParameterName("ManagerEmployeeId") +
                          " WHERE ansatt_nr=" + DataHelper.GetParameterName("AnsattNr") +
                          " AND ansatt.ansatt_nr <> -999999";

            // The try also covers the CryptIsOn lookup and the encryption, so a failure in either
            // still passes through the finally block before reaching the caller.
            try
            {
                // Filled by exactly one of the two branches below before it is bound as the
                // passord parameter.
                var passord = string.Empty;
                // The stored system value is parsed as an integer and then turned into a bool. "0"
                // gives false, and any other number, such as "1" or "2", gives true. A non-numeric
                // value makes int.Parse throw a FormatException, and the update is never sent. The
                // lookup receives the same transaction argument as the update.
                var krypter = Convert.ToBoolean(int.Parse(grunndataDBinstans.HentWtSystemVerdi(wtSystemNokkelEnum.CryptIsOn, transaction)));
                if (krypter)
                {
                    var krypterer = new Kryptering.Krypterer();
                    // With encryption on, only the encrypted form of cargo.LoggInnPassord, made
                    // with PasswordEncryptionKey, reaches logginn_passord. The plain text is never
                    // bound.
                    passord = krypterer.Krypter(cargo.LoggInnPassord, PasswordEncryptionKey);
                }
                else
                {
                    // With encryption off, the password is bound as given. It then passes through
                    // EmptyString2Null like the other text fields.
                    passord = cargo.LoggInnPassord;
                }

                // Most values go through a DataHelper converter chosen by their type
                // (IntMin2inull, LongMin2null, DoubleMinToDBNull, DecimalMin2dcnull,
                // EmptyString2Null, EmptyDateTime2Null, Bool2Int), so that helper decides what is
                // stored for a given cargo value. FodselDato and AnsattNr are bound without a
                // converter. AnsattFraDato alone uses EmptyDateTime2Null1900. KanFerdigMelde goes
                // through Convert.ToInt16 instead of Bool2Int, and Kjonn is cast to int first. Now
                // is DateTime.Now on the machine running this code.
                var cmdParameters = new[]
                                        {
                                            DataHelper.GetParameter("FirmaNr",
                                                                    DataHelper.IntMin2inull(cargo.FirmaNr)),
                                            DataHelper.GetParameter("AvdelingNr",
                                                                    DataHelper.IntMin2inull(cargo.AvdelingNr)),
                                            DataHelper.GetParameter("AdgangsGruppeNr",
                                                                    DataHelper.IntMin2inull(cargo.AdgangsGruppeNr)),
                                            DataHelper.GetParameter("LonnartTabellNr",
                                                                    DataHelper.IntMin2inull(cargo.LonnartTabellNr)),
                                            DataHelper.GetParameter("Pfelt1", DataHelper.EmptyString2Null(cargo.Pfelt1)),
                                            DataHelper.GetParameter("Pfelt2", DataHelper.EmptyString2Null(cargo.Pfelt2)),
                                            DataHelper.GetParameter("Pfelt3", DataHelper.EmptyString2Null(cargo.Pfelt3)),
                                            DataHelper.GetParameter("Pfelt4", DataHelper.EmptyString2Null(cargo.Pfelt4)),
                                            DataHelper.GetParameter("Pfelt5", DataHelper.EmptyString2Null(cargo.Pfelt5)),
                                            DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(cargo.Navn)),
                                            DataHelper.GetParameter("Fornavn",
                                                                    DataHelper.EmptyString2Null(cargo.Fornavn)),
                                            DataHelper.GetParameter("EtterNavn",
                                                                    DataHelper.EmptyString2Null(cargo.EtterNavn)),

                                            //Kortnr felt.
                                            DataHelper.GetParameter("KortNr", DataHelper.LongMin2null(cargo.KortNr)),
                                            DataHelper.GetParameter("LonnsNr", DataHelper.EmptyString2Null(cargo.LonnsNr)),
                                            DataHelper.GetParameter("Kjonn",
                                                                    DataHelper.IntMin2inull((int) cargo.Kjonn)),
                                            DataHelper.GetParameter("Deltidsprosent",
                                                                    DataHelper.DoubleMinToDBNull(cargo.Deltidsprosent)),
                                            DataHelper.GetParameter("Feriedager",
                                                                    DataHelper.DoubleMinToDBNull(cargo.Feriedager)),
                                            DataHelper.GetParameter("MailboxNr",
                                                                    DataHelper.EmptyString2Null(cargo.MailboxNr)),
                                            DataHelper.GetParameter("Pinkode", DataHelper.IntMin2inull(cargo.Pinkode)),
                                            DataHelper.GetParameter("AnsattFraDato",
                                                                    DataHelper.EmptyDateTime2Null1900(
                                                                        cargo.AnsattFraDato)),
                                            DataHelper.GetParameter("AnsattTilDato",
                                                                    DataHelper.EmptyDateTime2Null(cargo.AnsattTilDato)),
                                            DataHelper.GetParameter("FodselDato", cargo.FodselDato),
                                            DataHelper.GetParameter("TildeltAntallBrukere",
                                                                    DataHelper.IntMin2inull(cargo.TildeltAntallBrukere)),
                                            DataHelper.GetParameter("StillingskategoriNr",
                                                                    DataHelper.IntMin2inull(cargo.StillingskategoriNr)),
                                            DataHelper.GetParameter("Ferieopprinelig",
                                                                    DataHelper.DoubleMinToDBNull(cargo.Ferieopprinelig)),
                                            DataHelper.GetParameter("Signatur", DataHelper.EmptyString2Null(cargo.Signatur)),
                                            DataHelper.GetParameter("Personnummer",
                                                                    DataHelper.DecimalMin2dcnull(cargo.Personnummer)),
                                            DataHelper.GetParameter("FerieTatt", DataHelper.DoubleMinToDBNull(cargo.FerieTatt)),
                                            DataHelper.GetParameter("FerieRettTil",
                                                                    DataHelper.DoubleMinToDBNull(cargo.FerieRettTil)),
                                            DataHelper.GetParameter("MailboxDato",
                                                                    DataHelper.EmptyDateTime2Null(cargo.MailboxDato)),
                                            DataHelper.GetParameter("LoggInnBrukernavn",
                                                                    DataHelper.EmptyString2Null(cargo.LoggInnBrukernavn)),
                                            DataHelper.GetParameter("KanFerdigMelde", Convert.ToInt16(cargo.KanFerdigMelde)),
                                            DataHelper.GetParameter("Kostnadsted",
                                                                    DataHelper.IntMin2inull(cargo.Kostnadsted)),
                                            DataHelper.GetParameter("OplNr", DataHelper.EmptyString2Null(cargo.OplNr)),
                                            DataHelper.GetParameter("Oppdeling", DataHelper.IntMin2inull(cargo.Oppdeling)),
                                            DataHelper.GetParameter("MailboxSendAv",
                                                                    DataHelper.EmptyString2Null(cargo.MailboxSendAv)),
                                            DataHelper.GetParameter("Now",
                                                                    DataHelper.DateTime2dbDateTimeFormat(
                                                                        DateTime.Now)),
                                            DataHelper.GetParameter("SistEndretAv",
                                                                    DataHelper.EmptyString2Null(cargo.SistEndretAv)),
                                            DataHelper.GetParameter("FastJobb", DataHelper.IntMin2inull(cargo.FastJobb)),
                                            DataHelper.GetParameter("FeriedagerTimer",
                                                                    DataHelper.IntMin2inull(cargo.FeriedagerTimer)),
                                            DataHelper.GetParameter("ArbeidsdagerPrUke",
                                                                    DataHelper.DoubleMinToDBNull(cargo.ArbeidsdagerPrUke)),
                                            DataHelper.GetParameter("LegeBevis",
                                                                    DataHelper.IntMin2inull(cargo.LegeBevis)),
                                            DataHelper.GetParameter("OtDisponibleTimer",
                                                                    DataHelper.IntMin2inull(cargo.OtDisponibleTimer)),
                                            DataHelper.GetParameter("OtDisponibelGrense",
                                                                    DataHelper.IntMin2inull(cargo.OtDisponibelGrense)),
                                            DataHelper.GetParameter("AnsAnsattNr",
                                                                    DataHelper.DecimalMin2dcnull(cargo.AnsAnsattNr)),
                                            DataHelper.GetParameter("MaksSykBarn",
                                                                    DataHelper.DoubleMinToDBNull(cargo.MaksSykBarn)),
                                            DataHelper.GetParameter("EgenmeldingSperretTilDato",
                                                                    DataHelper.EmptyDateTime2Null(
                                                                        cargo.EgenmeldingSperretTilDato)),
                                            DataHelper.GetParameter("RettTilFerieIFjor",
                                                                    DataHelper.DoubleMinToDBNull(cargo.RettTilFerieIFjor)),
                                            DataHelper.GetParameter("ErSkiftArbeider",
                                                                    DataHelper.Bool2Int(cargo.ErSkiftArbeider)),
                                            DataHelper.GetParameter("KostnadsstedType",
                                                                    DataHelper.IntMin2inull(cargo.KostnadsstedType)),
                                            DataHelper.GetParameter("TilleggsOppsett",
                                                                    DataHelper.IntMin2inull(cargo.TilleggsOppsett)),
                                            DataHelper.GetParameter("passord", DataHelper.EmptyString2Null(passord)),
                                            DataHelper.GetParameter("MeldeAntallVrak",
                                                                    DataHelper.IntMin2inull(cargo.MeldeAntallVrak)),
                                            DataHelper.GetParameter("OppsettID", DataHelper.IntMin2inull(cargo.OppsettID)),
                                            DataHelper.GetParameter("FerieOverfoertAar",
                                                                    DataHelper.IntMin2inull(cargo.FerieOverfoertAar)),
                                            DataHelper.GetParameter("EpostAdresse",
                                                                    DataHelper.EmptyString2Null(cargo.EpostAdresse)),
                                            DataHelper.GetParameter("Phone", DataHelper.EmptyString2Null(cargo.Phone)),
                                            DataHelper.GetParameter("ProsjektOppsettID",
                                                                    DataHelper.IntMin2inull(cargo.ProsjektOppsettID)),
                                            DataHelper.GetParameter("WintidOffice", DataHelper.Bool2Int(cargo.WintidOffice)),
                                            DataHelper.GetParameter("MintidMobile", DataHelper.Bool2Int(cargo.MintidMobile)),
                                            DataHelper.GetParameter("ManagerEmployeeId",
                                                                    DataHelper.IntMin2inull(cargo.ManagerEmployeeId)),

                                            //Where
                                            DataHelper.GetParameter("AnsattNr", cargo.AnsattNr)
                                        };

                // Execute the query in the Database
                if (transaction == null)
                {
                    // The UPDATE is sent through ExecuteReader. The returned reader is kept only
                    // so the finally block can close it, and no rows are read from it.
                    idr = helper.ExecuteReader(CommandType.Text, sSQLCmd, cmdParameters);
                }
                else
                {
                    // With a transaction the update joins it, so committing or rolling back is
                    // left to whoever owns the transaction.
                    idr = helper.ExecuteReader(transaction, CommandType.Text, sSQLCmd, cmdParameters);
                }
            }
            finally
            {
                // idr is still null when the lookup, the encryption or the execution threw.
                // Skipping Close then avoids a NullReferenceException that would replace the
                // original exception.
                if (idr != null)
                {
                    idr.Close();
                }
            }

            // Reached only when the update and everything before it succeeded.
            Log.TraceExit();
        }

        /// <summary>
        ///     Replaces the positions employee id with employee resigned id:
        ///     -999999.
        /// </summary>
        public void ReplaceEmployeesShiftRequestsPositionIdWithEmployeeResigned(long positionId,
                                                                                ITransactionHelper transaction)
        {
            // Sets every shift_shift_request row that points at positionId to -999999, so the
            // requests remain but no longer refer to that position. For example, with positionId
            // 42, every row whose position_id is 42 then holds -999999. A position with no
            // requests changes nothing and is not treated as an error.
            Log.TraceEntry(positionId, transaction);
            var helper = DataHelper.GetDataHelperObject();
            IDataReader idr = null;
            // Both the replacement value and the filter are bound as parameters rather than
            // written into the SQL text.
            var command = "UPDATE shift_shift_request SET position_id = " + DataHelper.GetParameterName("resignedId") +
                          " WHERE position_id = " + DataHelper.GetParameterName("positionId");

            try
            {
                // -999999L is a long literal, so it is bound with the same type as the long
                // positionId it replaces.
                var cmdParameters = new[]
                                        {
                                            DataHelper.GetParameter("resignedId", -999999L),
                                            DataHelper.GetParameter("positionId", positionId)
                                        };

                // Execute the query in the Database
                if (transaction == null)
                {
                    idr = helper.ExecuteReader(CommandType.Text, command, cmdParameters);
                }
                else
                {
                    idr = helper.ExecuteReader(transaction, CommandType.Text, command, cmdParameters);
                }

                // TraceExit sits inside the try, so it is logged only on success; on failure the
                // catch logs instead.
                Log.TraceExit();
            }
            catch (Exception exception)
            {
                // Records the position id and the replacement value together with the exception
                // before it is passed on.
                Log.TraceCatch(
                    string.Format("Failure replacing position id {0} in shift_shift_Request table with {1}", positionId,
                                  -999999L), exception);
                // A bare throw rethrows the same exception with its original stack trace, so the
                // caller still sees the database error and can roll back its transaction.
                throw;
            }
            finally
            {
                // Closes the reader on both the success and the failure path.
                if (idr != null)
                {
                    idr.Close();
                }
            }
        }

        /// <summary>
        ///     Deletes shifts that have the position id as substition for. This is only done if they have no requests.
        /// </summary>
        public void DeleteShiftsSubstitutingPositionThatHaveNoRequests(long positionId, ITransactionHelper transaction)
        {
            // Removes published shifts whose substitution_for equals positionId, but only those
            // that no shift_shift_request row refers to through shift_id; shifts with at least one
            // request are kept.
            // ReplaceShiftPositionsThatAreSubstitutingEmployeWithEmployeeResigned rewrites
            // substitution_for from positionId to -999999. Calling it first for the same position
            // therefore leaves this delete with nothing to match.
            Log.TraceEntry(positionId, transaction);
            var helper = DataHelper.GetDataHelperObject();
            IDataReader idr = null;
            // The correlated subquery counts requests for each candidate shift. A shift with
            // shift_id 10 and two requests gives 2 and survives, while one with no requests gives
            // 0 and is deleted. The count matches on shift_id only, so rewriting position_id on
            // requests does not change it. The leading newline and indentation of the verbatim
            // string are just whitespace to SQL.
            var command =
                @"
            DELETE FROM shift_published_shift
            WHERE substitution_for = " + DataHelper.GetParameterName("positionId") +
                " AND (SELECT COUNT(*) FROM shift_shift_request ssr WHERE ssr.shift_id = shift_published_shift.shift_id) = 0";

            try
            {
                // positionId is the only bound value. It is used in the outer WHERE, not in the
                // subquery.
                var cmdParameters = new[] { DataHelper.GetParameter("positionId", positionId) };

                // Execute the query in the Database
                if (transaction == null)
                {
                    idr = helper.ExecuteReader(CommandType.Text, command, cmdParameters);
                }
                else
                {
                    idr = helper.ExecuteReader(transaction, CommandType.Text, command, cmdParameters);
                }

                // Logged only after the delete returned without an exception.
                Log.TraceExit();
            }
            catch (Exception exception)
            {
                // Logs the failure and lets the exception continue to the caller unchanged.
                Log.TraceCatch("Failure deleting positions shifts that have no request", exception);
                throw;
            }
            finally
            {
                if (idr != null)
                {
                    // Closes the reader whether the delete succeeded or threw.
                    idr.Close();
                }
            }
        }

        /// <summary>
        ///     Replaces shift position that are substituting an employee id with employee resigned id:
        ///     -999999.
        /// </summary>
        public void ReplaceShiftPositionsThatAreSubstitutingEmployeWithEmployeeResigned(long positionId,
                                                                                        ITransactionHelper transaction)
        {
            // Points every shift_published_shift row whose substitution_for is positionId at
            // -999999 instead. When DeleteShiftsSubstitutingPositionThatHaveNoRequests ran first
            // for the same position, these are exactly the shifts that had requests and were kept.
            Log.TraceEntry(positionId, transaction);
            var helper = DataHelper.GetDataHelperObject();
            IDataReader idr = null;
            // Only substitution_for is changed. Each shift's shift_id stays the same, so its
            // requests in shift_shift_request keep pointing at it.
            var command = "UPDATE shift_published_shift SET substitution_for = " +
                          DataHelper.GetParameterName("resignedId") +
                          " WHERE substitution_for = " + DataHelper.GetParameterName("positionId");

            try
            {
                var cmdParameters = new[]
                                        {
                                            DataHelper.GetParameter("resignedId", -999999L),
                                            DataHelper.GetParameter("positionId", positionId)
                                        };

                // Execute the query in the Database
                if (transaction == null)
                {
                    idr = helper.ExecuteReader(CommandType.Text, command, cmdParameters);
                }
                else
                {
                    idr = helper.ExecuteReader(transaction, CommandType.Text, command, cmdParameters);
                }

                Log.TraceExit();
            }
            catch (Exception exception)
            {
                // The two formatted parts are joined into one message. For example, positionId 42
                // gives "Failure replacing substitution_for in shift_published_shift table for
                // position id 42 with -999999".
                Log.TraceCatch(string.Format("Failure replacing substitution_for in shift_published_shift table " +
                                             "for position id {0} ", positionId) + string.Format(
                                                                                                  "with {0}",
                                                                                                  -999999L),
                               exception);
                // Rethrown unchanged after logging so the caller decides what happens to the
                // transaction.
                throw;
            }
            finally
            {
                if (idr != null)
                {
                    idr.Close();
                }
            }
        }

        /// <summary>
        ///     Method is used to check if the auxillary info ID is already being used for emmployee  to BLO.
        /// </summary>
        /// <param name="fritekstId">fritekstId</param>
        /// <param name="transaction">transaction</param>
        /// <returns>if an id is already being used.:true else false</returns>
        public bool CheckIfAuxiliaryInfoEmployeeIsInUse(string fritekstId, ITransactionHelper transaction)
        {
            // Counts ansatt_fritekst rows that reference fritekstId and returns true for any
            // nonzero count. For example, 3 rows gives true and none gives false. There is no try
            // block, so database errors reach the caller without a TraceCatch entry and TraceExit
            // is skipped.
            Log.TraceEntry(fritekstId, transaction);
            var helper = DataHelper.GetDataHelperObject();

            // fritekstId is a string here and is bound as such, so any id format the table accepts
            // can be checked.
            var paramArray = new[] { DataHelper.GetParameter("fritekstId", fritekstId) };

            var sSQLCmd = "SELECT COUNT(*) FROM ansatt_fritekst WHERE fritekst_id = " +
                          DataHelper.GetParameterName("fritekstId");

            // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*),
            // where a direct cast to int would require it to be exactly Int32.
            var inUse = Convert.ToInt32(transaction == null
                                            ? helper.ExecuteScalar(CommandType.Text, sSQLCmd, paramArray)
                                            : helper.ExecuteScalar(transaction, CommandType.Text, sSQLCmd, paramArray)) !=
                        0;
            Log.TraceExit(inUse);
            return inUse;
        }

        /// <summary>
        ///     Method is used to check if the auxillary employee name is already being used for emmployee  to BLO.
        /// </summary>
        /// <param name="fritekstId">fritekstId</param>
        /// <param name="fritekstName">fritekstName</param>
        /// <param name="transaction">transaction</param>
        /// <returns>if an employee name is already being used.:true else false</returns>
        public bool CheckIfAuxiliaryInfoEmployeeNameExist(string fritekstId, string fritekstName,
                                                          ITransactionHelper transaction)
        {
            // Counts fritekst rows with the same name but a different id, so an entry keeping its
            // own name is not a clash. For example, for id "7" named "Size", checking "Size" with
            // id "7" gives 0 and false, while checking "Size" with id "8" gives 1 and true.
            Log.TraceEntry(fritekstId, fritekstName, transaction);
            var helper = DataHelper.GetDataHelperObject();

            // The name is bound first and the id second, matching their order in the SQL text.
            var paramArray = new[]
                                 {
                                     DataHelper.GetParameter("fritekstName", fritekstName),
                                     DataHelper.GetParameter("fritekstId", fritekstId)
                                 };

            // The fritekst_id condition excludes only the entry being checked. For an id not yet
            // in the table it excludes nothing, so every existing use of the name counts.
            var sSQLCmd = "SELECT COUNT(*) FROM fritekst WHERE fritekst_navn =" +
                          DataHelper.GetParameterName("fritekstName") + " and fritekst_id<>" +
                          DataHelper.GetParameterName("fritekstId");
            // Any nonzero count becomes true, so two other rows sharing the name give the same
            // answer as one.
            var name = Convert.ToInt32(transaction == null
                                           ? helper.ExecuteScalar(CommandType.Text, sSQLCmd, paramArray)
                                           : helper.ExecuteScalar(transaction, CommandType.Text, sSQLCmd, paramArray)) != 0;
            Log.TraceExit(name);
            return name;
        }

        /// <summary>
        /// Overwrites the seven columns of the fritekst row whose fritekst_id equals
        /// cargo.FritekstId. An id with no row matches nothing, and the method returns normally
        /// because the affected count is never inspected. Exceptions are not caught, and TraceExit
        /// is then skipped.
        /// </summary>
        public void UpdateAuxiliaryInfoEmployee(AuxiliaryInfoEmployeeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var helper = DataHelper.GetDataHelperObject();
            IDataReader idr = null;
            // fritekst_id appears only in the WHERE clause, so this method cannot change an
            // entry's id.
            var sSQLCmd =
                "update fritekst set fritekst_navn=" + DataHelper.GetParameterName("FritekstNavn") +
                ",fritekst_editeringsmaske=" + DataHelper.GetParameterName("FritekstEditeringsmaske") +
                ",fritekst_justering=" + DataHelper.GetParameterName("FritekstJustering") +
                ",fritekst_side_nr=" + DataHelper.GetParameterName("FritekstSideNr") +
                ",fritekst_linje_nr=" + DataHelper.GetParameterName("FritekstLinjeNr") +
                ",fritekst_sortering=" + DataHelper.GetParameterName("FritekstSortering") +
                ", show_in_my_page=" + DataHelper.GetParameterName("ShowInMyPage") +
                " where fritekst_id=" + DataHelper.GetParameterName("FritekstId");


            try
            {
                // Values follow the placeholder order and use the same converters as
                // NewAuxiliaryInfoEmployee, so an insert and a later update store a given cargo
                // value in the same way.
                var cmdParameters = new[]
                                        {
                                            DataHelper.GetParameter("FritekstNavn",
                                                                    DataHelper.EmptyString2Null(cargo.FritekstNavn)),
                                            DataHelper.GetParameter("FritekstEditeringsmaske",
                                                                    DataHelper.EmptyString2Null(
                                                                        cargo.FritekstEditeringsmaske)),
                                            DataHelper.GetParameter("FritekstJustering",
                                                                    DataHelper.EmptyString2Null(cargo.FritekstJustering)),
                                            DataHelper.GetParameter("FritekstSideNr",
                                                                    DataHelper.IntMin2inull(cargo.FritekstSideNr)),
                                            DataHelper.GetParameter("FritekstLinjeNr",
                                                                    DataHelper.IntMin2inull(cargo.FritekstLinjeNr)),
                                            DataHelper.GetParameter("FritekstSortering",
                                                                    DataHelper.IntMin2inull(cargo.FritekstSortering)),
                                            DataHelper.GetParameter("ShowInMyPage", DataHelper.Bool2Int(cargo.ShowInMyPage)),
                                            DataHelper.GetParameter("FritekstId", cargo.FritekstId)
                                        };

                if (transaction == null)
                {
                    // As in LagreAnsatt, ExecuteReader is used for the UPDATE, and the reader is
                    // only held so it can be closed.
                    idr = helper.ExecuteReader(CommandType.Text, sSQLCmd, cmdParameters);
                }
                else
                {
                    idr = helper.ExecuteReader(transaction, CommandType.Text, sSQLCmd, cmdParameters);
                }
            }
            finally
            {
                // Guards against closing a reader that was never returned because execution threw.
                if (idr != null)
                {
                    idr.Close();
                }
            }

            // Logged only when the update did not throw.
            Log.TraceExit();
        }

        /// <summary>
        ///     Method is used to generate new auxillary info employee into the fritekst table.
        /// </summary>
        /// <param name="cargo">cargo</param>
        /// <param name="transaction">transaction</param>
        public int NewAuxiliaryInfoEmployee(AuxiliaryInfoEmployeeCargo cargo, ITransactionHelper transaction)
        {
            // Inserts one fritekst row using cargo.FritekstId as given, so the id is not generated
            // here and is not checked for duplicates. CheckIfAuxiliaryInfoEmployeeNameExist looks
            // for name clashes in this same table.
            Log.TraceEntry(cargo, transaction);
            var helper = DataHelper.GetDataHelperObject();

            // FritekstId is bound without a converter. Every other field passes through the same
            // converter UpdateAuxiliaryInfoEmployee uses for it.
            var paramArray = new[]
                                 {
                                     DataHelper.GetParameter("FritekstId", cargo.FritekstId),
                                     DataHelper.GetParameter("FritekstNavn", DataHelper.EmptyString2Null(cargo.FritekstNavn)),
                                     DataHelper.GetParameter("FritekstEditeringsmaske",
                                                             DataHelper.EmptyString2Null(cargo.FritekstEditeringsmaske)),
                                     DataHelper.GetParameter("FritekstJustering",
                                                             DataHelper.EmptyString2Null(cargo.FritekstJustering)),
                                     DataHelper.GetParameter("FritekstSideNr", DataHelper.IntMin2inull(cargo.FritekstSideNr)),
                                     DataHelper.GetParameter("FritekstLinjeNr",
                                                             DataHelper.IntMin2inull(cargo.FritekstLinjeNr)),
                                     DataHelper.GetParameter("FritekstSortering",
                                                             DataHelper.IntMin2inull(cargo.FritekstSortering)),
                                     DataHelper.GetParameter("ShowInMyPage", DataHelper.Bool2Int(cargo.ShowInMyPage))
                                 };

            // The column list and the placeholders must stay in the same order, because an INSERT
            // pairs them by position, not by name.
            var sSQLCmd =
                "insert into fritekst(fritekst_id,fritekst_navn,fritekst_editeringsmaske,fritekst_justering,fritekst_side_nr,fritekst_linje_nr,fritekst_sortering,show_in_my_page) values (" +
                DataHelper.GetParameterName("FritekstId") + "," +
                DataHelper.GetParameterName("FritekstNavn") + "," +
                DataHelper.GetParameterName("FritekstEditeringsmaske") + "," +
                DataHelper.GetParameterName("FritekstJustering") + "," +
                DataHelper.GetParameterName("FritekstSideNr") + "," +
                DataHelper.GetParameterName("FritekstLinjeNr") + "," +
                DataHelper.GetParameterName("FritekstSortering") + "," +
                DataHelper.GetParameterName("ShowInMyPage") + ")";


            // Unlike the other writers in this class, this one uses ExecuteNonQuery and returns
            // its result to the caller as the method's int value.
            var res = transaction == null
                          ? helper.ExecuteNonQuery(CommandType.Text, sSQLCmd, paramArray)
                          : helper.ExecuteNonQuery(transaction, CommandType.Text, sSQLCmd, paramArray);
            // The returned value is logged before it is handed back.
            Log.TraceExit(res);
            return res;
        }
    }
}
