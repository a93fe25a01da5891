/*
 * Reads and writes rows in the country_codes, ansatt_dato, ansatt_status and stemplinger tables
 * through the IDataHelper returned by DataHelper.GetDataHelperObject. Each method builds its SQL
 * text with provider-specific parameter names from DataHelper.GetParameterName and binds values
 * with DataHelper.GetParameter. A null ITransactionHelper runs the statement on its own, while a
 * supplied one runs it inside the caller's transaction. DbException is usually rewrapped as
 * CouldNotSave/Delete/FetchDataException with a readable message. The Lagre methods choose between
 * insert and edit and hand off to methods such as NyRegistrering, RedigerAnsattDato and
 * SaveAnsattDatoCargosInList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary;
using Calmeria.Cargo;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Registrering;
using Calmeria.DataAccess.Shared;


namespace Calmeria.DataAccess
{
    public partial class RegistreringSqlDB : AbstractDataAccess
    {
        private readonly FormatterWithNamedParameters formatter = new FormatterWithNamedParameters();


        /// <summary>
        /// Does nothing beyond trace logging. Every method obtains a fresh IDataHelper per call, so
        /// an instance carries no open connection or reader between calls.
        /// </summary>
        public RegistreringSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        // BRIK10
        /// <summary>
        /// Save a country code in the database.
        /// </summary>
        /// <param name="cargo">The cargo with the country code to be saved.</param>
        /// <param name="transaction">The current transaction.</param>
        public void SaveCountryCode(CountryCodeCargo cargo, ITransactionHelper transaction)
        {
            // Only the entry trace is written before any work. If the statement fails, the
            // exception leaves the method before Log.TraceExit, so no exit trace is written on
            // that path.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            // EmptyString2Null turns an empty Code or Name into a database NULL rather than an
            // empty string, so blank input is stored as NULL.
            IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("Code", DataHelper.EmptyString2Null(cargo.Code)),
                    DataHelper.GetParameter("Name", DataHelper.EmptyString2Null(cargo.Name))
                };

            // The INSERT has no column list, so the values bind by column position, Code first and
            // then Name. Any change to the columns of country_codes must be mirrored in this
            // order.
            string sqlString =
                String.Concat(
                    "INSERT INTO country_codes VALUES (",
                    DataHelper.GetParameterName("Code"), ",",
                    DataHelper.GetParameterName("Name"), ")"
                    );

            try
            {
                // Without a transaction the insert stands alone. With one it joins the caller's
                // unit of work and is committed or rolled back together with the caller's other
                // statements.
                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sqlString, parameters);
                }
            }
            catch (DbException ex)
            {
                // Only DbException is converted. The new exception keeps the database error as its
                // inner exception and puts the code and name in the message. ResourceName attaches
                // a key naming the failure alongside that text.
                CouldNotSaveDataException cnsde = new CouldNotSaveDataException("Country code saving failed. (" +
                                                                                cargo.Code + " - " + cargo.Name + ")",
                                                                                ex);
                cnsde.ResourceName = "SavingCountryCodeFailed";
                throw cnsde;
            }
            Log.TraceExit();
        }


        // BRIK10
        /// <summary>
        /// Update the country code in the database.
        /// </summary>
        /// <param name="cargo">The cargo with the country code to be updated.</param>
        /// <param name="transaction">The current transaction.</param>
        public void UpdateCountryCode(CountryCodeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            // Id goes through the same IntMin2inull conversion used for the other integer
            // parameters in this class before it is bound as the WHERE key.
            IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("Code", DataHelper.EmptyString2Null(cargo.Code)),
                    DataHelper.GetParameter("Name", DataHelper.EmptyString2Null(cargo.Name)),
                    DataHelper.GetParameter("Id", DataHelper.IntMin2inull(cargo.Id))
                };

            // The row is matched only on id, so both code and name are overwritten. The
            // affected-row count from ExecuteNonQuery is discarded, so an id that matches no row
            // ends without an error.
            string sqlString =
                String.Concat(
                    "UPDATE country_codes SET code = ", DataHelper.GetParameterName("Code"),
                    ", name = ", DataHelper.GetParameterName("Name"),
                    " WHERE id = ", DataHelper.GetParameterName("Id")
                    );

            try
            {
                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sqlString, parameters);
                }
            }
            catch (DbException ex)
            {
                // Update failures reuse the save message and the SavingCountryCodeFailed key, so
                // callers cannot tell an update failure from an insert failure by these alone.
                CouldNotSaveDataException cnsde = new CouldNotSaveDataException("Country code saving failed. (" +
                                                                                cargo.Code + " - " + cargo.Name + ")",
                                                                                ex);
                cnsde.ResourceName = "SavingCountryCodeFailed";
                throw cnsde;
            }
            Log.TraceExit();
        }


        // BRIK10
        /// <summary>
        /// Deletes a country code from the database.
        /// </summary>
        /// <param name="id">The id of the country code.</param>
        /// <param name="transaction">The current transaction.</param>
        public void DeleteCountryCode(int id, ITransactionHelper transaction)
        {
            Log.TraceEntry(id, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The parameter name is lower-case "id" here. It has to match the name passed to
            // GetParameterName in the DELETE text below, because that is how the value is bound.
            IDataParameter[] parameters = new IDataParameter[]
                                              {
                                                  DataHelper.GetParameter("id", DataHelper.IntMin2inull(id))
                                              };

            // Deletes by primary id only. Nothing here checks for references first;
            // IsCountryCodeInUse is the separate check against deler_uttak.
            string sqlString = "DELETE FROM country_codes WHERE id = " + DataHelper.GetParameterName("id");

            try
            {
                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sqlString, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sqlString, parameters);
                }
            }
            catch (DbException ex)
            {
                // The message includes the numeric id, since the deleted code's text is not known
                // in this method.
                CouldNotDeleteDataException cndde = new CouldNotDeleteDataException(
                    String.Format("Deleting country {0} code failed.", id), ex);
                cndde.ResourceName = "DeletingCountryCodeFailed";
                throw cndde;
            }
            Log.TraceExit();
        }


        // BRIK10
        /// <summary>
        /// Gets all country codes from the database.
        /// </summary>
        /// <param name="transaction">The current transaction.</param>
        /// <returns>Returns a list of all country codes.</returns>
        public List<CountryCodeCargo> GetCountryCodes(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            // The list is created before the query runs, so a table with no rows yields an empty
            // list rather than null.
            List<CountryCodeCargo> resultList = new List<CountryCodeCargo>();

            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // SELECT * hands every column to CountryCodeReader, which pulls out Id, Code and Name
            // for each row.
            string sqlString = "SELECT * FROM country_codes";
            try
            {
                if (transaction == null)
                {
                    dr = dh.ExecuteReader(CommandType.Text, sqlString);
                }
                else
                {
                    dr = dh.ExecuteReader(transaction, CommandType.Text, sqlString);
                }

                // Builds one cargo per row, in whatever order the database returns them, since the
                // query has no ORDER BY.
                while (dr.Read())
                {
                    CountryCodeReader ccr = new CountryCodeReader(dr);
                    CountryCodeCargo cargo = new CountryCodeCargo(ccr.Id, ccr.Code, ccr.Name);
                    resultList.Add(cargo);
                }
            }
            catch (DbException ex)
            {
                CouldNotFetchDataException cnfde = new CouldNotFetchDataException(
                    "Getting country codes failed. Error:" + ex.Message, ex);
                cnfde.ResourceName = "SavingCountryCodeFailed";
                throw cnfde;
            }
            finally
            {
                // The reader is closed in finally, so it is released both after a normal read and
                // when the DbException path throws.
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit(resultList);
            return resultList;
        }


        // BRIK10
        /// <summary>
        /// Is the country code in use by any of the Deler employees?
        /// </summary>
        /// <param name="countryCodeId">The id of the country code.</param>
        /// <param name="transaction">The current transaction.</param>
        /// <returns>True if the country code is in use.</returns>
        public bool IsCountryCodeInUse(int countryCodeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            // The id is bound as a parameter for the count query below. The trace at entry records
            // only the transaction, not this id.
            IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("countryCodeId", DataHelper.IntMin2inull(countryCodeId))
                };

            // Counts the rows in deler_uttak that point at this country code. Only this table is
            // consulted, so references held elsewhere do not affect the result.
            string sqlString =
                "SELECT COUNT(*) FROM deler_uttak WHERE country_code_id = " + DataHelper.GetParameterName("countryCodeId");

            try
            {
                IDataHelper dh = DataHelper.GetDataHelperObject();
                // ExecuteScalar returns the COUNT as an object whose numeric type depends on the
                // provider, so Convert.ToInt32 normalises it. Any non-zero count means in use:
                // three referencing rows give 3 != 0, which is true, while none gives false.
                bool result =
                    Convert.ToInt32(transaction == null
                                        ? dh.ExecuteScalar(CommandType.Text, sqlString, parameters)
                                        : dh.ExecuteScalar(transaction, CommandType.Text, sqlString, parameters)) !=
                    0;

                Log.TraceExit(result);
                return result;
            }
            catch (DbException ex)
            {
                CouldNotFetchDataException cnfde = new CouldNotFetchDataException(
                    "Failed checking if country code is in use.", ex);
                cnfde.ResourceName = "DeletingCountryCodeFailed";
                throw cnfde;
            }
        }


        // BRIK10
        /// <summary>
        /// Gets a country code by its code and name.
        /// </summary>
        /// <param name="cargo">The cargo to be used for comparison.</param>
        /// <param name="transaction">The current transaction.</param>
        public CountryCodeCargo GetCountryCodeByNameAndCode(CountryCodeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // Stays null when no row matches, and null is what the caller receives in that case.
            CountryCodeCargo resultCargo = null;

            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[]
                                              {
                                                  DataHelper.GetParameter("Code", DataHelper.EmptyString2Null(cargo.Code)),
                                                  DataHelper.GetParameter("Name", DataHelper.EmptyString2Null(cargo.Name))
                                              };

            // Both code and name must match. Because empty strings were turned into NULL above,
            // and code = NULL is never true under standard SQL comparison, a blank Code or Name
            // finds no row and the method returns null.
            string sqlString =
                String.Concat(
                    "SELECT * FROM country_codes WHERE code = "
                    , DataHelper.GetParameterName("Code")
                    , " AND name = "
                    , DataHelper.GetParameterName("Name")
                    );

            IDataReader dr = null;

            try
            {
                dr = transaction == null
                         ? dh.ExecuteReader(CommandType.Text, sqlString, parameters)
                         : dh.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);

                // Each row read overwrites resultCargo, so if several rows share the same code and
                // name, the last one the reader returns is the result.
                while (dr.Read())
                {
                    CountryCodeReader ccr = new CountryCodeReader(dr);

                    resultCargo = new CountryCodeCargo(ccr.Id, ccr.Code, ccr.Name);
                }
            }
            catch (DbException ex)
            {
                CouldNotFetchDataException cnfde = new CouldNotFetchDataException("Failed getting country code.", ex);
                cnfde.ResourceName = "SavingCountryCodeFailed";
                throw cnfde;
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit(resultCargo);
            return resultCargo;
        }

        /// <summary>
        /// Saves an employee-date record by first looking up the row for the same AnsattNr and
        /// Dato. A new row is inserted when none is found, and the existing one is edited
        /// otherwise.
        /// </summary>
        public void LagreAnsattDato(AnsattDatoCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // Stays false when the lookup finds a row, which routes the cargo to
            // RedigerAnsattDato.
            bool isNew = false;

            // Hvis vi ikke får tak i noe, så lager vi ny.
            try
            {
                // The lookup uses a one-element id list with the cargo's date and runs in the same
                // transaction, so it can see rows written earlier in that transaction. Any
                // failure, including the CouldNotFetchDataException from HentAnsattDato, is
                // rewrapped as a save failure that names the employee and date.
                AnsattDatoCargo ansattDatoCargo = HentAnsattDato(new List<long> { cargo.AnsattNr }, cargo.Dato, transaction);

                if (ansattDatoCargo == null)
                    isNew = true;
            }
            catch (Exception ex)
            {
                throw new CouldNotSaveDataException("En feil oppsto ved lagring av ansattdato for ansatt med ansattnr: " +
                                                    cargo.AnsattNr + ", på dato: " +
                                                    cargo.Dato + " Sjekk om ansattdato finnes fra før feilet.", ex);
            }

            // Insert and edit run outside the try block above, so their own exceptions reach the
            // caller without this method's wrapping.
            if (isNew)
            {
                SaveAnsattDatoCargosInList(new List<AnsattDatoCargo> { cargo }, transaction);
            }
            else
            {
                RedigerAnsattDato(cargo, transaction);
            }

            Log.TraceExit();
        }


        /// <summary>
        /// Unlike LagreAnsattDato, it does no database lookup and trusts the cargo's IsNew flag to
        /// choose between inserting and editing.
        /// </summary>
        public void LagreAnsattDatoJobb(AnsattDatoJobbCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            if (cargo.IsNew)
            {
                SaveAnsattDatoJobbCargosInList(new List<AnsattDatoJobbCargo> { cargo }, transaction);
            }
            else
            {
                RedigerAnsattDatoJobb(cargo, transaction);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns the registration's sequence number. For a new cargo it is whatever
        /// NyRegistrering returns. For an existing one it is rc.Sekvensnummer, returned unchanged
        /// while RedigerRegistrering updates the row.
        /// </summary>
        public long LagreRegistrering(Calmeria.Cargo.RegistreringCargo rc, ITransactionHelper transaction)
        {
            Log.TraceEntry(rc, transaction);

            long retur;

            if (rc.IsNew)
                retur = NyRegistrering(rc, transaction);
            else
            {
                retur = rc.Sekvensnummer;
                RedigerRegistrering(rc, transaction);
            }
            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Inserts many registrations with a single BatchInsert call that takes the column list,
        /// the rows and a lambda that turns one cargo into its value list.
        /// </summary>
        public void SaveRegistrationBatch(IEnumerable<RegistreringCargo> registrations, ITransactionHelper transaction)
        {
            Log.TraceEntry(registrations, transaction);
            try
            {
                // The lambda's list holds 37 values matched by position to the 37 columns named in
                // the INSERT, so adding or reordering a column requires the same change in both
                // places. opprettet takes DateTime.Now at the moment each row's values are built.
                // PositionId, Time and RegistrationTimeCountedAs are passed without any null
                // conversion.
                BatchInsert(@"INSERT INTO stemplinger (ansatt_nr, dato, tid, flagg, stempling_error_kode, bpa_mode, stempling_type, bpa_ci, alarm_identifikasjon, bruker_id, opprettet, stemp_kode, stemp_pfelt1, stemp_pfelt2, stemp_pfelt3, stemp_pfelt4, stemp_pfelt5, stemp_skift_nr, stemp_del_nr, stemp_del_antall, stemp_antall, stemp_vrak, terminal, stemp_fravaerskode, stemp_ot_kode, stemp_retur_dato, stemp_retur_tid,stemplet_dato, stemp_tid_regnes_som, stemp_jobb_nr, stemp_ksted_nr, stemp_dato_tid, dato_regnes_som, stemp_versjon, stemp_kjaernetid,stemp_dato_regnes_som,stempling_begrunnelse )",
                    registrations, rc => new List<object>
                    {
                    rc.PositionId, DataHelper.EmptyDateTime2Null(rc.Dato), rc.Time,
                    DataHelper.IntMin2inull(rc.Flagg), DataHelper.IntMin2inull(rc.StemplingErrorKode),
                    DataHelper.EmptyString2Null(rc.BpaMode),
                    DataHelper.EmptyString2Null(rc.RegistrationType),
                    DataHelper.EmptyString2Null(rc.BpaCi),
                    DataHelper.EmptyString2Null(rc.AlarmIdentifikasjon), DataHelper.EmptyString2Null(rc.UserId),
                    DataHelper.DateTime2dbDateTimeFormat(DateTime.Now),
                    DataHelper.IntMin2inull(rc.StempKode), 
                    DataHelper.EmptyString2Null(rc.StempPfelt1),
                    DataHelper.EmptyString2Null(rc.StempPfelt2), 
                    DataHelper.EmptyString2Null(rc.StempPfelt3),
                    DataHelper.EmptyString2Null(rc.StempPfelt4), 
                    DataHelper.EmptyString2Null(rc.StempPfelt5),
                    DataHelper.IntMin2inull(rc.StempSkiftNr), DataHelper.EmptyString2Null(rc.StempDelNr),
                    DataHelper.DoubleMinToDBNull(rc.RegistrationExtraQuantity),
                    DataHelper.DoubleMinToDBNull(rc.RegistrationQuantity),
                    DataHelper.DoubleMinToDBNull(rc.RegistrationDefects),
                    DataHelper.EmptyString2Null(rc.Terminal),
                    DataHelper.IntMin2inull(rc.RegistrationAbsenceCode),
                    DataHelper.IntMin2inull(rc.RegistrationOvertimeCode),
                    DataHelper.EmptyDateTime2Null(rc.RegistrationReturnDate),
                    DataHelper.EmptyDateTime2Null(rc.RegistrationReturnTime),
                    DataHelper.EmptyDateTime2Null(rc.RegistrationDate),
                    rc.RegistrationTimeCountedAs,
                    DataHelper.DecimalMin2dcnull(rc.RegistrationJobId), 
                    DataHelper.DecimalMin2dcnull(rc.RegistrationCostCenterId),
                    DataHelper.EmptyDateTime2Null(rc.RegistrationDateAndTime),
                     DataHelper.EmptyDateTime2Null(rc.DateCountedAs), 
                    DataHelper.DecimalMin2dcnull(rc.StempVersjon),
                    DataHelper.IntMin2inull(rc.CoreTime),
                    DataHelper.EmptyDateTime2Null(rc.RegistrationDateCountedAs),
                    DataHelper.EmptyString2Null(rc.RegistrationReason)                   
                    }, 1, transaction);
                // The exit trace runs only when BatchInsert returns normally.
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                // Any exception is logged and then rethrown with a bare throw, which keeps the
                // original type and stack trace. Unlike the single-row methods, nothing is
                // rewrapped here.
                Log.TraceCatch("Failure inserting multiple registrations", ex);
                throw;
            }
        }

        /// <summary>
        /// Replaces an employee's status: the old ansatt_status rows are deleted through
        /// SlettAnsattStatus and then the cargo is inserted as the new row.
        /// </summary>
        public void LagreAnsattStatus(AnsattStatusCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // The INSERT has no column list, so the seven values must follow the table's column
            // order, starting with the employee number and ending with DatoTid.
            string sqlInsert =
                "INSERT INTO ansatt_status VALUES ("
                + DataHelper.GetParameterName("AnsattNr1") + ","
                + DataHelper.GetParameterName("Sendt") + ","
                + DataHelper.GetParameterName("StempType") + ","
                + DataHelper.GetParameterName("StempKode") + ","
                + DataHelper.GetParameterName("ReturDato") + ","
                + DataHelper.GetParameterName("ReturTid") + ","
                + DataHelper.GetParameterName("DatoTid") + ") ";

            // The delete runs inside this try, so its failures meet the catch blocks below. Both
            // the delete and the insert get the same transaction argument, so with a transaction
            // they succeed or roll back together. With null, a failed insert after a successful
            // delete leaves no status row.
            try
            {
                //Sletter gammel ansatt status før den nye legges til
                SlettAnsattStatus(cargo, transaction);

                // AnsattNr is bound as it is, without a null conversion, because it is the key of
                // the row. The other fields map empty or default values to NULL.
                IDataHelper dh = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("AnsattNr1", cargo.AnsattNr),
                        DataHelper.GetParameter("Sendt", DataHelper.IntMin2inull(cargo.Sendt)),
                        DataHelper.GetParameter("StempType", DataHelper.EmptyString2Null(cargo.StempType)),
                        DataHelper.GetParameter("StempKode", DataHelper.IntMin2inull(cargo.StempKode)),
                        DataHelper.GetParameter("ReturDato", DataHelper.EmptyDateTime2Null(cargo.ReturDato)),
                        DataHelper.GetParameter("ReturTid", DataHelper.EmptyDateTime2Null(cargo.ReturTid)),
                        DataHelper.GetParameter("DatoTid", DataHelper.EmptyDateTime2Null(cargo.DatoTid))
                    };

                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sqlInsert, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sqlInsert, parameters);
                }
            }
            catch (DbException ex)
            {
                // Catches a DbException from the insert, or from the delete if one escapes it
                // unwrapped, and reports it as a save failure with the employee number.
                throw new CouldNotSaveDataException("Lagre ansatt status feilet: Ansattnr=" + cargo.AnsattNr, ex);
            }
            catch (CouldNotDeleteDataException ex)
            {
                // A CouldNotDeleteDataException from SlettAnsattStatus is rewrapped with a message
                // saying the delete happened while saving the new status, which keeps the original
                // as the inner exception.
                throw new CouldNotDeleteDataException("Sletting av ansatt_status i forbindelse med lagring av ny status feilet: Ansattnr=" + cargo.AnsattNr, ex);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Returns the employee's registration with the latest stemp_dato_tid. The subquery finds
        /// that maximum time, and the outer query returns every row at that time, ordered by
        /// sekvensnummer descending.
        /// </summary>
        public RegistreringCargo HentSisteGjeldendeRegistrering(Int64 positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);

            RegistreringCargo retur;

            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sqlString = "SELECT * FROM stemplinger WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId") + " and stemp_dato_tid  = (SELECT max(stemp_dato_tid) FROM stemplinger WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + ") ORDER BY sekvensnummer desc";

            try
            {
                // The same id is bound twice under separate names, once for the outer filter and
                // once for the subquery.
                IDataParameter[] parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("positionId1", positionId)
                    };
                dr = transaction == null
                         ? dh.ExecuteReader(CommandType.Text, sqlString, parameters)
                         : dh.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);

                // Only the first row is read. For example, two rows that share the latest time
                // with sequence numbers 10 and 12 come back as 12 then 10, so 12 is returned. With
                // no rows, DataNotFoundException is raised; it is not a DbException, so it reaches
                // the caller unwrapped after finally closes the reader.
                if (!dr.Read())
                    throw new DataNotFoundException("Registrering fantes ikke for ansatt med ID=" + positionId);

                RegistreringReader rr = new RegistreringReader(dr);

                // The constructor takes these values strictly by position, so the argument order
                // must match the RegistreringCargo constructor's parameter list.
                retur = new RegistreringCargo(rr.Sekvensnummer
                                              , rr.AnsattNr
                                              , rr.Dato
                                              , rr.Tid
                                              , rr.StempVersjon
                                              , rr.Flagg
                                              , rr.StemplingErrorKode
                                              , rr.BpaMode
                                              , rr.StemplingType
                                              , rr.BpaCi
                                              , rr.BrukerId
                                              , rr.Opprettet
                                              , rr.StempKode
                                              , rr.StempPfelt1
                                              , rr.StempPfelt2
                                              , rr.StempPfelt3
                                              , rr.StempPfelt4
                                              , rr.StempPfelt5
                                              , rr.StempSkiftNr
                                              , rr.StempDelNr
                                              , rr.StempDelAntall
                                              , rr.StempAntall
                                              , rr.StempVrak
                                              , rr.Terminal
                                              , rr.StempFravaerskode
                                              , rr.StempOtKode
                                              , rr.StempReturDato
                                              , rr.StempReturTid
                                              , rr.KjaerneTid
                                              , rr.StempletDato
                                              , rr.StempTidRegnesSom
                                              , rr.StempJobbNr
                                              , rr.AlarmIdentifikasjon
                                              , rr.StempDatoRegnesSom
                                              , rr.StempKstedNr
                                              , rr.StempDatoTid
                                              , rr.DatoRegnesSom
                                              , rr.StemplingBegrunnelse);
            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av siste gjeldende registrering for ansatt med ID=" + positionId, ex);
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Returns the employee's current status row, or a default status with StempKode 0 when
        /// none exists, so a caller never receives null from this method.
        /// </summary>
        public AnsattStatusCargo HentAnsattStatus(Int64 positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);

            AnsattStatusCargo retur;

            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sqlString = "SELECT * FROM ansatt_status WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId");

            try
            {
                IDataParameter[] parameters;
                // The inner try wraps only the parameter setup and the query execution. Exceptions
                // from Read or AnsattStatusReader below are not converted, but the outer finally
                // still closes the reader.
                try
                {
                    // Hämta ansattstatus
                    parameters = new IDataParameter[]
                            {
                                DataHelper.GetParameter("positionId", positionId)
                            };

                    dr = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, sqlString, parameters)
                            : dh.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                }
                catch (DbException ex)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av ansatt status for ansatt med ID=" + positionId, ex);
                }

                // Only the first row is used. An employee with no status row yet gets an empty
                // cargo instead of an exception.
                if (!dr.Read())
                {
                    // Kan være tomt, dette vil vanligvis gjelde de første status'ene for ansettjelser
                    retur = new AnsattStatusCargo { StempKode = 0 };
                }
                else
                {
                    AnsattStatusReader asr = new AnsattStatusReader(dr);
                    retur = new AnsattStatusCargo(asr.AnsattNr, asr.Sendt, asr.StempType, asr.StempKode, asr.ReturDato, asr.ReturTid, asr.DatoTid);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Looks up one ansatt_dato row for the given date among the listed employees and returns
        /// null when there is none. The date is bound as a parameter, while the employee ids are
        /// written into the SQL text.
        /// </summary>
        public AnsattDatoCargo HentAnsattDato(List<Int64> positionIdList, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdList, date, transaction);

            AnsattDatoCargo retur = null;

            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The {0} placeholder inside WHERE is filled with the employee-id condition by
            // String.Format below. The column list is spelled out, so the reader only sees these
            // columns.
            string sqlString = @"
        SELECT
            ansatt_nr,dato,periode_nr,ansatt_dato_berkode,ansatt_dato_siste_ot_kode,ansatt_dato_siste_frv_kode,
            ansatt_dato_siste_jobb_nr,ansatt_dato_mskjema, ansatt_dato_pskjema,ansatt_dato_korr_mskjema,
            ansatt_dato_korr_pskjema,ansatt_dato_rest_sumtid,ansatt_dato_godkjent,ansatt_dato_godkjent_av,ansatt_dato_godkjent_dato,
            siste_frv_kode_type,ansatt_dato_berfra,ansatt_dato_fordelt_ferdig,ansatt_dato_siste_ksted,prod_overfort,
            lonn_overfort,frav_overfort,overfortav,overfortdato,aml_is_calculated
        FROM ansatt_dato
            WHERE ({0}) AND dato = " + DataHelper.GetParameterName("date");

            try
            {
                string innerQueryPart = "";

                // The IN condition is built only when the list has entries.
                // SQLHelper.ExpandInClause writes the ids into the ansatt_nr IN text.
                if (positionIdList.IsNullOrEmpty() == false)
                {
                    innerQueryPart = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionIdList, 1000);
                }

                // String.Format only sees {0} here because the SQL contains no other braces.
                // Adding literal braces to sqlString would break this call.
                string sql = String.Format(sqlString, innerQueryPart);

                IDataParameter[] parameters = new IDataParameter[]
                        {
                            DataHelper.GetParameter("date", date)
                        };

                try
                {
                    dr = transaction == null
                                 ? dh.ExecuteReader(CommandType.Text, sql, parameters)
                                 : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                    // Reads at most one row. With several ids in the list, which employee's row
                    // comes back depends on the database's order, since there is no ORDER BY.
                    // LagreAnsattDato always passes a single id.
                    if (dr.Read())
                    {
                        AnsattDatoReader ar = new AnsattDatoReader(dr);

                        retur = new AnsattDatoCargo
                            (
                            ar.AnsattNr,
                            ar.Dato,
                            ar.PeriodeNr,
                            ar.BerKode,
                            ar.SisteOtKode,
                            ar.SisteFravaerKode,
                            ar.SisteJobbNr,
                            ar.MSkjema,
                            ar.PSkjema,
                            ar.KorrMskjema,
                            ar.KorrPskjema,
                            ar.RestSumTid,
                            ar.Godkjent,
                            ar.GodkjentAv,
                            ar.GodkjentDato,
                            ar.BerFra,
                            ar.FordeltFerdig,
                            ar.SisteKsted,
                            ar.ProdOverfort,
                            ar.LonnOverfort,
                            ar.FravOverfort,
                            ar.OverfortAv,
                            ar.OverfortDato,
                            ar.AmlIsCalculated
                            );


                    }
                }
                catch (Exception ex)
                {
                    // Catches every exception type, not only DbException, so failures in query
                    // execution, reading or the reader mapping all arrive as
                    // CouldNotFetchDataException.
                    throw new CouldNotFetchDataException("Feil oppsto under henting av ansattdato", ex);
                }

            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Returns ansatt_dato rows for the interval grouped first by employee number and then by
        /// date. Employees with no rows in the interval have no key in the outer dictionary.
        /// </summary>
        public Dictionary<Int64, Dictionary<DateTime, AnsattDatoCargo>> ListAnsattDatoForPositionsInInterval(List<Int64> positions, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positions, fromDate, toDate, transaction);

            IDataReader dr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // BETWEEN includes both ends, so rows dated exactly fromDate or toDate are returned.
            // {0} receives an optional AND clause that filters on employees.
            string sqlString = "SELECT * FROM ansatt_dato WHERE dato BETWEEN " +
                               DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") +
                                " {0}";

            // SqlInPartHelper is created with the caller's transaction and disposed by the using
            // block after the reader is closed. It produces the ansatt_nr condition from the
            // position list.
            using (SqlInPartHelper inHelper = new SqlInPartHelper(transaction, 200, 100, "ListAnsattDatoForPositionsInInterval"))
            {
                try
                {
                    // Fetch details about all workers' position from transaction or connection
                    Dictionary<Int64, Dictionary<DateTime, AnsattDatoCargo>> retur = new Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>>();
                    string innerQueryPart = "";

                    // With a null or empty position list no employee filter is added, so every
                    // employee's rows in the interval are returned.
                    if (positions.IsNullOrEmpty() == false)
                    {
                        string inPart = inHelper.GetInPart( positions , "ansatt_nr");
                        innerQueryPart = "AND (" + inPart + ")";
                    }

                    string sql = string.Format(sqlString, innerQueryPart);

                    // Both bounds pass through DateTime2dbDateTimeFormat before binding.
                    // HentAnsattDato, by contrast, binds its DateTime directly.
                    IDataParameter[] parameters = new IDataParameter[]
                                                      {
                                                          DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)),
                                                          DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate))
                                                      };

                    dr = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, sql, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                    while (dr.Read())
                    {
                        AnsattDatoReader ar = new AnsattDatoReader(dr);

                        AnsattDatoCargo ac = new AnsattDatoCargo
                            (
                                 ar.AnsattNr,
                                 ar.Dato,
                                 ar.PeriodeNr,
                                 ar.BerKode,
                                 ar.SisteOtKode,
                                 ar.SisteFravaerKode,
                                 ar.SisteJobbNr,
                                 ar.MSkjema,
                                 ar.PSkjema,
                                 ar.KorrMskjema,
                                 ar.KorrPskjema,
                                 ar.RestSumTid,
                                 ar.Godkjent,
                                 ar.GodkjentAv,
                                 ar.GodkjentDato,
                                 ar.BerFra,
                                 ar.FordeltFerdig,
                                 ar.SisteKsted,
                                 ar.ProdOverfort,
                                 ar.LonnOverfort,
                                 ar.FravOverfort,
                                 ar.OverfortAv,
                                 ar.OverfortDato,
                                 ar.AmlIsCalculated
                            );


                        // The inner dictionary is created the first time an employee appears, so
                        // each employee key maps to their dated rows.
                        if (retur.ContainsKey(ar.AnsattNr) == false)
                        {
                            retur.Add(ar.AnsattNr, new Dictionary<DateTime, AnsattDatoCargo>());
                        }

                        // For example, two rows on different days for employee 42 leave retur[42]
                        // with two entries. Dictionary.Add throws ArgumentException if the same
                        // employee and date appear twice, which surfaces here without being
                        // wrapped.
                        retur[ar.AnsattNr].Add(ac.Dato, ac);
                    }

                    Log.TraceExit(retur);
                    return retur;
                }
                finally
                {
                    // This finally sits inside the using block, so the reader is closed before
                    // inHelper is disposed, whether the method returns or throws.
                    if (dr != null)
                        dr.Close();
                }
            }
        }
    }
}
