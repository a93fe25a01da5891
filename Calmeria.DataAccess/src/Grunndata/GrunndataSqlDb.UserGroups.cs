/*
 * Reads and writes user groups and several related lookup tables: user groups and their function
 * links, correction types, functions, conversion codes, overtime rules, wt_system settings and
 * wage groups. Each method builds one SQL text, with values passed as parameters where it needs
 * any. Each method takes a fresh IDataHelper from DataHelper. When the transaction argument is
 * null the statement runs by itself; otherwise it runs inside the caller's transaction, so several
 * calls can commit or roll back together. Each method that opens a reader closes it in a finally
 * block, and rows are mapped to cargo objects through small reader wrappers. Some methods wrap
 * failures in CouldNotFetchDataException naming the keys involved; the others let errors reach the
 * caller unchanged.
 */
namespace Calmeria.DataAccess.Grunndata
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using SupportLibrary.Logging;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using SqlHelper = DataAccess.Felles.SQLHelper;
    using System.Linq;
    using Cargo;
    using Cargo.Felles;
    using Cargo.Grunndata;
    using Cargo.Registrering;

    public partial class GrunndataSqlDb : AbstractDataAccess
    {
        #region "Brukergruppe"

        /// <summary>
        /// Links one function to one user group by inserting a row and returns the row count the
        /// helper reports, normally 1. Placeholder names come from GetParameterName rather than
        /// being written into the text, and the values are bound separately, never spliced into the
        /// SQL.
        /// </summary>
        public int NyBrukerGruppeFunksjon(int brukergruppeNr, int funksjonNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                brukergruppeNr,
                funksjonNr,
                transaction
            });

            IDataHelper helper = DataHelper.GetDataHelperObject();
            int antallRader;

            var sql = "INSERT INTO brukergruppefunksjon(brukergruppe_nr,funksjon_nr) " +
                        "VALUES(" + DataHelper.GetParameterName("brukergruppeNr") + "," + DataHelper.GetParameterName("funksjonNr") + ")";

            try
            {
                IDataParameter[] parameters = {
                    DataHelper.GetParameter("brukergruppeNr",brukergruppeNr)
                    ,DataHelper.GetParameter("funksjonNr",funksjonNr)
                };
                // With no transaction the helper runs the insert on its own; with one, the row
                // only becomes permanent when the caller commits that transaction.
                antallRader = transaction == null
                     ? helper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                     : helper.ExecuteNonQuery(transaction,
                                              CommandType.Text,
                                              sql,
                                              parameters);

            }
            catch (Exception ex)
            {
                // Any failure is rethrown as CouldNotFetchDataException carrying both numbers in
                // its message, with the original exception kept as the inner exception so its
                // details survive.
                throw new CouldNotFetchDataException(string.Format("Innlegging av brukergruppefunksjon feilet for brukergruppe={0} og funksjon={1}", brukergruppeNr, funksjonNr), ex);
            }

            // Not reached when an exception is thrown, so a failed call leaves only the entry
            // trace.
            Log.TraceExit(antallRader);
            return antallRader;
        }

        /// <summary>
        /// Removes every function link of one user group, whatever the function, and returns how
        /// many rows went. A group with no links gives 0, not an error. The group row itself stays;
        /// SlettBrukerGruppe removes that.
        /// </summary>
        public int SlettBrukerGruppeFunksjon(int brukergruppeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                brukergruppeNr,
                transaction
            });

            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int antallRader;

            var sql = "Delete from brukergruppefunksjon where brukergruppe_nr =" + DataHelper.GetParameterName("brukergruppeNr");

            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("brukergruppeNr", brukergruppeNr) };
                // The DELETE is run through ExecuteReader and the count is read from the reader
                // afterwards, so the reader must exist before the count is taken and is closed in
                // the finally block.
                reader = transaction == null
                     ? helper.ExecuteReader(CommandType.Text, sql, parameters)
                     : helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                // RecordsAffected gives the number of deleted rows; a group linked to three
                // functions gives 3.
                antallRader = reader.RecordsAffected;
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException(string.Format("Sletting fra brukergruppefunksjon hvor brukergruppe_nr = {0} feilet.", brukergruppeNr), ex);
            }
            finally
            {
                // The null check covers a failure inside ExecuteReader, where no reader was ever
                // assigned.
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(antallRader);
            return antallRader;
        }
        /// <summary>
        /// Deletes the user group row with the given number and returns the rows removed: 1 if it
        /// existed, 0 if not. It does not touch rows in brukergruppefunksjon or brukerbrukergruppe.
        /// Callers that also remove links use SlettBrukerGruppeFunksjon or check
        /// CheckIfBrukerGruppeIdIsInUse first, passing the same transaction so all the steps commit
        /// or roll back together.
        /// </summary>
        public int SlettBrukerGruppe(int brukergruppeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                brukergruppeNr,
                transaction
            });

            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int antallRader;

            var sql = "Delete from brukergruppe where brukergruppe_nr =" + DataHelper.GetParameterName("brukergruppeNr");

            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("brukergruppeNr", brukergruppeNr) };
                reader = transaction == null
                     ? helper.ExecuteReader(CommandType.Text, sql, parameters)
                     : helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                // Counted the same way as in SlettBrukerGruppeFunksjon: the reader carries only
                // the affected-row count, no rows.
                antallRader = reader.RecordsAffected;
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException(string.Format("Sletting fra brukergruppe hvor brukergruppe_nr = {0} feilet.", brukergruppeNr), ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(antallRader);

            return antallRader;
        }

        /// <summary>
        /// Returns every correction type as id and name pairs, in whatever order the database
        /// yields them, since the query has no ORDER BY. An empty table gives an empty list.
        /// </summary>
        public IdOgStrengListe ListKorreksjonType(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                transaction
            });

            IdOgStrengListe korreksjonTypes = new IdOgStrengListe();
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();

            // The columns are aliased Id and Navn so that IdOgNavnReader, also used by
            // ListOtRegelOppsett, can read this table.
            var sql = "Select korreksjon_type_nr Id, korreksjon_type_navn Navn from korreksjon_type";
            try
            {
                reader = transaction == null
                          ? helper.ExecuteReader(CommandType.Text, sql)
                          : helper.ExecuteReader(transaction, CommandType.Text, sql);
                while (reader.Read())
                {
                    // A new wrapper is made for each row here, whereas ListOtRegelOppsett builds
                    // one before its loop. Both read the row that the last Read moved to.
                    IdOgNavnReader idognavn = new IdOgNavnReader(reader);
                    korreksjonTypes.Add(idognavn.Id, idognavn.Navn);
                }
            }
            catch (Exception ex)
            {
                // Unlike the user-group methods, this wrapper exception carries no message of its
                // own, only the inner exception.
                throw new CouldNotFetchDataException(ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(korreksjonTypes);
            return korreksjonTypes;
        }

        /// <summary>
        /// Lister ut alle funksjonene som fins i systemet
        /// </summary>
        /// <returns>Alle funksjonene i en dictionary med funksjonsnr</returns>
        public GeneriskIdOgCargoListe<int, FunksjonCargo> ListFunksjonCargo(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<int, FunksjonCargo> funksjonListe = new Dictionary<int, FunksjonCargo>();

            // Every function except number 20000 is listed. That row is filtered out in the SQL,
            // so it never reaches the dictionary.
            const string sql = "SELECT funksjon_nr,navn,kunles,applikasjon_nr,funksjon_type FROM funksjon WHERE funksjon_nr <> 20000";

            try
            {
                reader = transaction == null
                         ? helper.ExecuteReader(CommandType.Text, sql)
                         : helper.ExecuteReader(transaction, CommandType.Text, sql);
                // The wrapper is created once and reads whichever row the last Read moved to, so
                // it is only used after Read has returned true.
                FunksjonReader funksjonReader = new FunksjonReader(reader);
                
                while (reader.Read())
                {
                    FunksjonCargo fCargo = new FunksjonCargo(funksjonReader.FunksjonNr,
                                                             funksjonReader.Navn,
                                                             funksjonReader.Kunles,
                                                             funksjonReader.ApplikasjonNr,
                                                             funksjonReader.FunksjonType);

                    // Dictionary.Add throws ArgumentException if two rows share a funksjon_nr.
                    // There is no catch here, so that error or any database error reaches the
                    // caller unwrapped, after the finally block closes the reader.
                    funksjonListe.Add(fCargo.FunksjonNr, fCargo);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            var retur = new GeneriskIdOgCargoListe<int, FunksjonCargo>(funksjonListe, false);
            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Sjekk om navn finnes på noen andre brukergrupper
        /// </summary>
        public bool CheckIfBrukerGruppeNameExist(int brukerGruppeNr, String name, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                brukerGruppeNr,
                name,
                transaction
            });

            IDataHelper helper = DataHelper.GetDataHelperObject();
            int number;

            var parameters = new[] { DataHelper.GetParameter("name", name), DataHelper.GetParameter("brukerGruppeNr", brukerGruppeNr) };

            // The group's own number is excluded, so keeping a group's current name is not a
            // clash. With group 5 named Admin, calling with 5 and Admin counts 0 rows and returns
            // false, while calling with 6 and Admin counts 1 and returns true. For a new group,
            // passing a number that no row has makes every row count.
            var sql = "SELECT COUNT(*) FROM brukergruppe WHERE navn =" + DataHelper.GetParameterName("name") +
                      " and brukergruppe_nr<>" + DataHelper.GetParameterName("brukerGruppeNr");

            // COUNT(*) always yields one row, so ExecuteScalar returns a number, which
            // Convert.ToInt32 turns into an int. There is no try block, so database errors
            // propagate unwrapped.
            number = Convert.ToInt32(transaction == null
                                         ? helper.ExecuteScalar(CommandType.Text, sql, parameters)
                                         : helper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));

            var retur = number != 0;
            Log.TraceExit(retur);
            return retur;
        }


        /// <summary>
        /// Inserts a new user group using the number stored in the cargo; nothing here allocates
        /// that number, and GetNextAvailableBrukerGruppeNr is the method that proposes one.
        /// AccessLevel goes through NullableInt2Null and Kanslettes through Bool2Int before
        /// binding. No row count is returned, and failures propagate unwrapped.
        /// </summary>
        public void NyBrukerGruppe(BrukerGruppeCargo brukergruppeCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukergruppeCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            var sql = "Insert Into brukergruppe " +
                        "(brukergruppe_nr,navn,access_level,kanslettes) " +
                        "Values(" + DataHelper.GetParameterName("BrukergruppeNr") +
                        "," + DataHelper.GetParameterName("Navn") +
                        "," + DataHelper.GetParameterName("AccessLevel") +
                        "," + DataHelper.GetParameterName("Kanslettes") + ")";

            try
            {
                IDataParameter[] parameter = {
                        DataHelper.GetParameter("BrukergruppeNr", brukergruppeCargo.BrukergruppeNr),
                        DataHelper.GetParameter("Navn", brukergruppeCargo.Navn),
                        DataHelper.GetParameter("AccessLevel", DataHelper.NullableInt2Null(brukergruppeCargo.AccessLevel)),
                        DataHelper.GetParameter("Kanslettes", DataHelper.Bool2Int(brukergruppeCargo.Kanslettes))
                };

                // The INSERT runs through ExecuteReader; the reader is only kept so the finally
                // block can close it.
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, parameter)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameter);
            }

            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit();
        }


        /// <summary>
        /// Endrer en innlest brukergruppe
        /// </summary>
        public void EndreBrukerGruppe(BrukerGruppeCargo brukergruppeCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukergruppeCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Overwrites the name, access level and deletable flag of the group identified by
            // BrukergruppeNr; the number itself cannot be changed here. If no row has that number,
            // nothing is updated and no error is raised.
            var sql = "UPDATE brukergruppe SET navn = " + DataHelper.GetParameterName("Navn") +
                      ",access_level = " + DataHelper.GetParameterName("AccessLevel") +
                      ",kanslettes =" + DataHelper.GetParameterName("Kanslettes") +
                      " WHERE brukergruppe_nr=" + DataHelper.GetParameterName("BrukergruppeNr");

            try
            {
                // The array lists the parameters in the same order as their placeholders in the
                // SQL, with BrukergruppeNr last to match the WHERE clause. Keeping that order
                // matters wherever parameters are bound by position rather than by name.
                IDataParameter[] parameter = {
                        DataHelper.GetParameter("Navn", brukergruppeCargo.Navn),
                        DataHelper.GetParameter("AccessLevel", DataHelper.NullableInt2Null(brukergruppeCargo.AccessLevel)),
                        DataHelper.GetParameter("Kanslettes", DataHelper.Bool2Int(brukergruppeCargo.Kanslettes)),
                        DataHelper.GetParameter("BrukergruppeNr", brukergruppeCargo.BrukergruppeNr)
                };

                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, parameter)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameter);
            }

            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Proposes the next user group number as the highest existing number plus one; when the
        /// largest is 7 it returns 8.
        /// </summary>
        public int GetNextAvailableBrukerGruppeNr(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                transaction
            });

            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int brukergruppeNr;

            // MAX over an empty table is NULL, and NULL + 1 stays NULL, so the empty case comes
            // back as a database null rather than a number.
            var sql = "select max(brukergruppe_nr)+1 from brukergruppe";

            try
            {
                reader = transaction == null
                    ? helper.ExecuteReader(CommandType.Text, sql)
                    : helper.ExecuteReader(transaction, CommandType.Text, sql);

                // The aggregate always returns exactly one row, so the result of Read is not
                // checked.
                reader.Read();
                // The check below expects a database null to arrive as int.MinValue and turns it
                // into 0, so an empty table starts numbering at 0.
                brukergruppeNr = DataHelper.Null2IntMin(reader[0]);

                if (brukergruppeNr == int.MinValue)
                    brukergruppeNr = 0;
            }

            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(brukergruppeNr);
            return brukergruppeNr;
        }

        /// <summary>
        /// Hent om denne gruppen er benyttet i brukerbrukergruppe
        /// </summary>
        public bool CheckIfBrukerGruppeIdIsInUse(int brukerGruppeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                brukerGruppeNr,
                transaction
            });

            IDataHelper helper = DataHelper.GetDataHelperObject();

            var parameters = new[] { DataHelper.GetParameter("brukerGruppeNr", brukerGruppeNr) };

            // Counts the links in brukerbrukergruppe only. Any count above zero, for example two
            // users in the group, gives true. Links in brukergruppefunksjon are not looked at.
            var sql = "SELECT COUNT(*) FROM brukerbrukergruppe WHERE brukergruppe_nr = " + DataHelper.GetParameterName("brukerGruppeNr");

            int number = Convert.ToInt32(transaction == null
                                       ? helper.ExecuteScalar(CommandType.Text, sql, parameters)
                                       : helper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));

            var retur = number != 0;
            Log.TraceExit(retur);
            return retur;
        }

        #endregion

        #region "Koder"

        /// <summary>
        /// Lister ut alle konvertin_koder som fins i systemet
        /// </summary>
        /// <returns>Alle konvertin_kodene</returns>
        public List<KonversionKoderCargo> ListKonvertingKoder(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                transaction
            });

            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<KonversionKoderCargo> retur;

            // SELECT * leaves the column lookup to KonversionKoderReader. The cargo gets three of
            // the row's values: KodeWintid, KodeAvsender and TabellNr.
            var sql = "Select * from konvertering_koder";

            try
            {
                reader = transaction == null
                    ? helper.ExecuteReader(CommandType.Text, sql)
                    : helper.ExecuteReader(transaction, CommandType.Text, sql);
                // As with FunksjonReader, one wrapper serves every row and reads the current one
                // after each Read.
                KonversionKoderReader konvertingKoderReader = new KonversionKoderReader(reader);
                var koder = new List<KonversionKoderCargo>();

                while (reader.Read())
                {
                    KonversionKoderCargo pens = new KonversionKoderCargo(konvertingKoderReader.KodeWintid, konvertingKoderReader.KodeAvsender, konvertingKoderReader.TabellNr);
                    koder.Add(pens);
                }

                // retur is only assigned after the loop ends, so an exception leaves the method
                // before any partial list can escape. An empty table gives an empty list, never
                // null.
                retur = koder;
            }

            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(retur);
            return retur;
        }
        #endregion


        #region Ot_regel_oppsett


        /// <summary>
        /// Returns every overtime rule number with its name, keyed by number. Dictionary.Add throws
        /// if an ot_regel_nr repeats, and that error reaches the caller unwrapped.
        /// </summary>
        public GeneriskIdOgVerdiListe<int,string> ListOtRegelOppsett(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var dict =new Dictionary<int,string>();
            // The Id and Navn aliases match those in ListKorreksjonType, so the same
            // IdOgNavnReader reads both tables.
            const string sql = "Select ot_regel_nr Id,ot_regel_navn Navn from ot_regel";

            try
            {
                reader = transaction == null
                              ? helper.ExecuteReader(CommandType.Text, sql)
                              : helper.ExecuteReader(transaction, CommandType.Text, sql);
                IdOgNavnReader idognavn = new IdOgNavnReader(reader);
                while (reader.Read())
                {
                    dict.Add(idognavn.Id,idognavn.Navn);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            var retur = new GeneriskIdOgVerdiListe<int, string>(dict);

            Log.TraceExit(retur);
            return retur;
        }





        #endregion

        /// <summary>
        /// Lists the specified wt system values, filtered by the given keys.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="transaction">The transaction.</param>
        public Dictionary<wtSystemNokkelEnum, WtSystemCargo> ListWtSystemValuesByKeysOrAll(List<wtSystemNokkelEnum> values, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                values,
                transaction
            });

            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();

            // {0} is filled either with an empty string, which selects every wt_system row, or
            // with a WHERE clause built from the requested keys.
            const string baseSQL = @"SELECT * FROM wt_system {0}";

            try
            {
                Dictionary<wtSystemNokkelEnum, WtSystemCargo> dictionary = new Dictionary<wtSystemNokkelEnum, WtSystemCargo>();
                List<IDataParameter> parameters = new List<IDataParameter>();

                string where = "";

                // IsNullOrEmpty covers both a null list and an empty one, so either one means all
                // rows rather than none.
                if (!values.IsNullOrEmpty())
                {
                    // Each enum value is passed as its name text, the same form GetWtSystemValue
                    // compares wt_system_nokkel against. SqlHelper turns the template and these
                    // names into the query text and the parameter list used below.
                    QueryWithParameters queryWithParameters =
                        SqlHelper.ExpandInClauseAndParameterList("wt_system_nokkel in ({0})", values.Select(x => x.ToString()));

                    where = string.Format(" WHERE ({0})", queryWithParameters.Query);
                    parameters = queryWithParameters.Parameters;
                }

                // With keys requested, the SQL ends in a parenthesised WHERE built by SqlHelper.
                // With none, it is SELECT * FROM wt_system followed by an empty filter.
                var sql = string.Format(baseSQL, where);

                reader = transaction == null
                             ? helper.ExecuteReader(CommandType.Text, sql, parameters.ToArray())
                             : helper.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());

                while (reader.Read())
                {
                    WtSystemReader wtSystemReader = new WtSystemReader(reader);

                    wtSystemNokkelEnum nokkel;

                    // Rows whose key text does not parse into wtSystemNokkelEnum are skipped
                    // silently, so extra keys in the table are ignored. Enum.TryParse here is
                    // case-sensitive and also accepts numeric text. A requested key with no row is
                    // simply absent from the result.
                    if (Enum.TryParse(wtSystemReader.Key, out nokkel))
                    {
                        WtSystemCargo wtSystemCargo = new WtSystemCargo(wtSystemReader.Key, wtSystemReader.Value, wtSystemReader.Filter, wtSystemReader.Sort);
                        // Add throws if two rows parse to the same enum value. The catch below
                        // logs that error and rethrows it.
                        dictionary.Add(nokkel, wtSystemCargo);
                    }
                }

                Log.TraceExit(dictionary);
                return dictionary;

            }
            catch (Exception ex)
            {
                // The error is traced and rethrown with a bare throw, so the original stack trace
                // is kept; the finally block still closes the reader.
                Log.TraceCatch("Failure listing wt system values by keys", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

        }

        /// <summary>
        /// Gets the wt system value for the given key.
        /// </summary>
        /// <param name="nokkel">The nokkel.</param>
        /// <param name="transaction">The transaction.</param>
        public WtSystemCargo GetWtSystemValue(wtSystemNokkelEnum nokkel, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                nokkel,
                transaction
            });

            WtSystemCargo retur = null;

            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // Looks up one key by its enum name.
            var sql = "SELECT * FROM wt_system WHERE wt_system_nokkel=" + DataHelper.GetParameterName("nokkel");

            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("nokkel", nokkel.ToString()) };

                reader = transaction == null
                             ? helper.ExecuteReader(CommandType.Text, sql, parameters)
                             : helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                // Only the first row is read. If no row matches, retur stays null and the caller
                // gets null rather than an exception.
                if (reader.Read())
                {
                    WtSystemReader wtSystemReader = new WtSystemReader(reader);

                    retur = new WtSystemCargo(wtSystemReader.Key, wtSystemReader.Value, wtSystemReader.Filter, wtSystemReader.Sort);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Overwrites every listed column of the wage group identified by LonnsgruppeNr with the
        /// cargo's values. Each optional field passes through a DataHelper converter chosen by its
        /// type before binding. Only LonnsgruppeNr, the key, is bound unchanged.
        /// </summary>
        public void UpdateWageGroup(LonnsgruppeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                cargo,
                transaction
            });

            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();

            // The verbatim strings carry line breaks and indentation into the SQL, which the
            // database reads as whitespace. The SET list here and the parameter array below must
            // stay in step: one parameter for each column, plus the key.
            var sql = @"
        UPDATE lonnsgruppe SET periode_type_nr=" + DataHelper.GetParameterName("PeriodeTypeNr") +
                               @",fravaerskode_nr_helligdag=" + DataHelper.GetParameterName("FravaerskodeNrHelligdag") +
                               @",fravaerskode_nr_skoft=" + DataHelper.GetParameterName("FravaerskodeNrSkoft") +
                               @",lonnsgruppe_navn=" + DataHelper.GetParameterName("LonnsgruppeNavn") + @",
            lonnsgruppe_ot_tast_tillatt=" + DataHelper.GetParameterName("LonnsgruppeOtTastTillatt") +
                               @",lonnsgruppe_frav_tast_tillatt=" + DataHelper.GetParameterName("LonnsgruppeFravTastTillatt") +
                               @",lonnsgruppe_halv_fravdag=" + DataHelper.GetParameterName("LonnsgruppeHalvFravdag") +
                               @",lonnsgruppe_hel_fravdag=" + DataHelper.GetParameterName("LonnsgruppeHelFravdag") + @",
            prosentsats_for_ot1=" + DataHelper.GetParameterName("ProsentsatsForOt1") +
                               @",prosentsats_for_ot2=" + DataHelper.GetParameterName("ProsentsatsForOt2") +
                               @",prosentsats_for_ot3=" + DataHelper.GetParameterName("ProsentsatsForOt3") +
                               @",prosentsats_for_ot4=" + DataHelper.GetParameterName("ProsentsatsForOt4") +
                               @",prosentsats_for_ot5=" + DataHelper.GetParameterName("ProsentsatsForOt5") + @",
            kategori_saldo_1=" + DataHelper.GetParameterName("KategoriSaldo1") +
                               @",kategori_saldo_2=" + DataHelper.GetParameterName("KategoriSaldo2") +
                               @",kategori_saldo_3=" + DataHelper.GetParameterName("KategoriSaldo3") +
                               @",kategori_saldo_4=" + DataHelper.GetParameterName("KategoriSaldo4") +
                               @",saldo_visning=" + DataHelper.GetParameterName("SaldoVisning") +
                               @",lonnsgruppe_frav_utvidet=" + DataHelper.GetParameterName("LonnsgruppeFravUtvidet") + @",
            overtid_for_etter=" + DataHelper.GetParameterName("OvertidForEtter") +
                               @",sykeavtale_nr=" + DataHelper.GetParameterName("SykeavtaleNr") +
                               @",ot_regeloppsett_nr=" + DataHelper.GetParameterName("OtRegeloppsettNr") +
                               @",godkjenn_egne_dager=" + DataHelper.GetParameterName("GodkjennEgneDager") + @"
        WHERE lonnsgruppe_nr=" + DataHelper.GetParameterName("LonnsgruppeNr");

            try
            {
                IDataParameter[] parameters = {
                        DataHelper.GetParameter("PeriodeTypeNr", DataHelper.IntMin2inull(cargo.PeriodeTypeNr)),
                        DataHelper.GetParameter("FravaerskodeNrHelligdag", DataHelper.IntMin2inull(cargo.FravaerskodeNrHelligdag)),
                        DataHelper.GetParameter("FravaerskodeNrSkoft", DataHelper.IntMin2inull(cargo.FravaerskodeNrSkoft)),
                        DataHelper.GetParameter("LonnsgruppeNavn", DataHelper.EmptyString2Null(cargo.LonnsgruppeNavn)),
                        DataHelper.GetParameter("LonnsgruppeOtTastTillatt", DataHelper.IntMin2inull(cargo.LonnsgruppeOtTastTillatt)),
                        DataHelper.GetParameter("LonnsgruppeFravTastTillatt", DataHelper.IntMin2inull(cargo.LonnsgruppeFravTastTillatt)),
                        DataHelper.GetParameter("LonnsgruppeHalvFravdag", DataHelper.DoubleMinToDBNull(cargo.LonnsgruppeHalvFravdag)),
                        DataHelper.GetParameter("LonnsgruppeHelFravdag", DataHelper.DoubleMinToDBNull(cargo.LonnsgruppeHelFravdag)),
                        DataHelper.GetParameter("ProsentsatsForOt1", DataHelper.LongMin2null(cargo.ProsentsatsForOt1)),
                        DataHelper.GetParameter("ProsentsatsForOt2", DataHelper.LongMin2null(cargo.ProsentsatsForOt2)),
                        DataHelper.GetParameter("ProsentsatsForOt3", DataHelper.LongMin2null(cargo.ProsentsatsForOt3)),
                        DataHelper.GetParameter("ProsentsatsForOt4", DataHelper.LongMin2null(cargo.ProsentsatsForOt4)),
                        DataHelper.GetParameter("ProsentsatsForOt5", DataHelper.LongMin2null(cargo.ProsentsatsForOt5)),
                        DataHelper.GetParameter("KategoriSaldo1", DataHelper.IntMin2inull(cargo.KategoriSaldo1)),
                        DataHelper.GetParameter("KategoriSaldo2", DataHelper.IntMin2inull(cargo.KategoriSaldo2)),
                        DataHelper.GetParameter("KategoriSaldo3", DataHelper.IntMin2inull(cargo.KategoriSaldo3)),
                        DataHelper.GetParameter("KategoriSaldo4", DataHelper.IntMin2inull(cargo.KategoriSaldo4)),
                        DataHelper.GetParameter("SaldoVisning", DataHelper.IntMin2inull(cargo.SaldoVisning)),
                        DataHelper.GetParameter("LonnsgruppeFravUtvidet", DataHelper.IntMin2inull(cargo.LonnsgruppeFravUtvidet)),
                        DataHelper.GetParameter("OvertidForEtter", DataHelper.IntMin2inull(cargo.OvertidForEtter)),
                        DataHelper.GetParameter("SykeavtaleNr", DataHelper.IntMin2inull(cargo.SykeavtaleNr)),
                        DataHelper.GetParameter("OtRegeloppsettNr", DataHelper.IntMin2inull(cargo.OtRegeloppsettNr)),
                        DataHelper.GetParameter("GodkjennEgneDager", DataHelper.IntMin2inull(cargo.GodkjennEgneDager)),
                        DataHelper.GetParameter("LonnsgruppeNr", cargo.LonnsgruppeNr)
                };

                // No row count is read, so an unknown LonnsgruppeNr updates nothing and reports
                // nothing. Errors propagate unwrapped after the reader is closed.
                reader = transaction == null
                    ? helper.ExecuteReader(CommandType.Text, sql, parameters)
                    : helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }

            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit();
        }
    }
}
