/*
 * Data-access methods for employee ("ansatt") tables: changing an employee number across many
 * tables, adding and deleting cost-place rows, checking whether a login name, external employee id
 * or position id is in use, and listing employees. Each method gets its own IDataHelper from
 * DataHelper.GetDataHelperObject and runs one parameterized SQL statement, so no state is shared
 * between calls. Each method takes an optional ITransactionHelper: when it is null the statement
 * uses the non-transactional overload, otherwise it joins the caller's transaction, which is what
 * lets a caller group several of these calls so they succeed or fail together. For ansatt_dato and
 * ansatt_dato_jobb the number is moved by copying rows under the new number and then deleting the
 * old ones, so each copy method must run before its matching delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    public partial class AnsattSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Inserts one ansatt_ksted row from the cargo and returns the row count reported by
        /// ExecuteNonQuery, typically 1 for this single-row VALUES insert.
        /// </summary>
        public int NyAnsattKsted(AnsattKstedCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int res;

            // Each placeholder name built by GetParameterName must match the name given to
            // GetParameter below, or the provider cannot bind the value; the five placeholders are
            // listed in the same order as the five columns.
            string sql = "insert into ansatt_ksted(ansatt_nr,ksted_nr,ksted_fradato,ksted_tildato,ksted_type) values (" + DataHelper.GetParameterName("AnsattNr") +
                               "," + DataHelper.GetParameterName("KstedNr") + "," + DataHelper.GetParameterName("KstedFraDato") + "," + DataHelper.GetParameterName("KstedTilDato") + "," + DataHelper.GetParameterName("KstedType") + ")";

            // Only KstedTilDato goes through EmptyDateTime2Null, so an open-ended end date can be
            // stored differently from the other dates, which are passed through unchanged.
            IDataParameter[] param = new[]
                                         {
                                             DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
                                             DataHelper.GetParameter("KstedNr", cargo.KstedNr),
                                             DataHelper.GetParameter("KstedFraDato", cargo.KstedFraDato),
                                             DataHelper.GetParameter("KstedTilDato", DataHelper.EmptyDateTime2Null(cargo.KstedTilDato)),
                                             DataHelper.GetParameter("KstedType", cargo.KstedType)
                                         };

            // A null transaction selects the overload without a transaction; otherwise the insert
            // runs inside the caller's transaction and becomes permanent only when that
            // transaction is committed.
            res = transaction == null
                      ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, param)
                      : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, param);

            Log.TraceExit(res);
            return res;
        }


        /// <summary>
        /// Deletes every ansatt_ksted row for the given employee number and returns how many rows
        /// were removed; 0 means none matched.
        /// </summary>
        public int SlettAnsattKsted(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "Delete from ansatt_ksted where ansatt_nr =" + DataHelper.GetParameterName("ansattNr");

            try
            {
                var param = new[] {DataHelper.GetParameter("ansattNr", ansattNr)};

                // The DELETE is run through ExecuteReader rather than ExecuteNonQuery, so the
                // affected-row count has to be read from the reader's RecordsAffected afterwards.
                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                // Closing the reader in finally releases it even when the command throws; an
                // exception still propagates, so the return statements below are not reached in
                // that case.
                if (dr != null)
                {
                    dr.Close();
                }
            }
            // RecordsAffected is read after Close, when an ADO.NET reader reports its final count;
            // for example, an employee with three cost-place rows gives 3. If the reader was never
            // created the method reports 0.
            Log.TraceExit(dr == null ? null : (int?) dr.RecordsAffected);
            return dr == null ? 0 : dr.RecordsAffected;
        }

        /// <summary>
        /// Returns true when at least one ansatt row has this login name, comparing
        /// case-insensitively.
        /// </summary>
        public bool CheckIfLoginnBrukernavnIsInUseByName(string logginnBrukernavn, ITransactionHelper transaction)
        {
            Log.TraceEntry(logginnBrukernavn, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            bool res;

            // lower() is applied to both the column and the parameter, so "Ola" and "ola" count as
            // the same login name.
            string sql = "SELECT COUNT(*) FROM ansatt WHERE lower(logginn_brukernavn) = lower(" + DataHelper.GetParameterName("logginnBrukernavn") + ")";

            // If the value ends up as a SQL NULL, the equality matches no row, so the count is 0
            // and the method returns false.
            var param = new[]
                            {
                                DataHelper.GetParameter("logginnBrukernavn", DataHelper.EmptyString2Null(logginnBrukernavn))
                            };

            // COUNT(*) comes back as an object whose exact numeric type depends on the provider,
            // so Convert.ToInt32 normalises it before the comparison; a count of 2 gives 2 != 0,
            // which is true.
            res = Convert.ToInt32(transaction == null
                                      ? dataHelper.ExecuteScalar(CommandType.Text, sql, param)
                                      : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, param))
                  != 0;

            Log.TraceExit(res);
            return res;
        }

        /// <summary>
        /// Reads id and name for employees into a dictionary and wraps it in a
        /// GeneriskIdOgVerdiListe keyed by employee number.
        /// </summary>
        public GeneriskIdOgVerdiListe<long, string> ListAlleAnsatte(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            var liste = new Dictionary<long, string>();
            // Columns are aliased Id and Navn, presumably so LongIdOgNavnReader can find them by
            // those names; rows with ansatt_nr -999999 are left out of the list.
            const string sql = "Select ansatt_nr Id,ansatt_navn Navn " +
                               "from ansatt " +
                               "WHERE ansatt_nr <> -999999";
            GeneriskIdOgVerdiListe<long, string> res;
            try
            {
                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                // The typed reader wraps the same IDataReader, so reader.Id and reader.Navn give
                // the values of whatever row dr.Read() last advanced to.
                LongIdOgNavnReader reader = new LongIdOgNavnReader(dr);
                // Dictionary.Add throws ArgumentException on a repeated key, so two rows with the
                // same ansatt_nr would abort the whole listing; the finally block still closes the
                // reader.
                while (dr.Read())
                {
                    liste.Add(reader.Id, reader.Navn);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            // The list is built only after the reader loop succeeds; an empty ansatt table yields
            // an empty list, not null.
            res = new GeneriskIdOgVerdiListe<long, string>(liste);
            Log.TraceExit(res);
            return res;
        }

        /// <summary>
        /// Returns true when any employee row already carries this external_employee_id.
        /// </summary>
        public bool CheckIfExternalEmployeeIdIsInUse(long externalEmployeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalEmployeeId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var param = new[]
                            {
                                DataHelper.GetParameter("externalEmployeeId", externalEmployeeId)
                            };
            string sql = "SELECT COUNT(*) FROM employee WHERE external_employee_id = " + DataHelper.GetParameterName("externalEmployeeId");
            // COUNT(*) is converted to int and compared with zero, so any number of matching rows,
            // one or many, gives true.
            bool res = Convert.ToInt32(transaction == null
                                           ? dataHelper.ExecuteScalar(CommandType.Text, sql, param)
                                           : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, param))!= 0;
            Log.TraceExit(res);
            return res;
        }
        /// <summary>
        /// Returns true when any employee_position row uses this position_id; a failure is logged
        /// together with the position id and then rethrown.
        /// </summary>
        public bool CheckIfPositionIdIsInUse(long positionIdToCheck, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdToCheck, transaction);

            string sql = "SELECT COUNT(*) FROM employee_position WHERE position_id = " + DataHelper.GetParameterName("positionIdToCheck");

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();

                var param = new[] {DataHelper.GetParameter("positionIdToCheck", positionIdToCheck)};
                bool res = Convert.ToInt32(transaction == null
                                               ? dataHelper.ExecuteScalar(CommandType.Text, sql, param)
                                               : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, param))
                           != 0;
                Log.TraceExit(res);
                return res;
            } catch (Exception e)
            {
                // On the failure path only TraceCatch is logged, not TraceExit, and the message
                // includes the position id so the failing call can be identified.
                Log.TraceCatch(string.Format("Failure checking if positionId is in use for position {0}", positionIdToCheck), e);
                // The bare throw rethrows the original exception with its stack trace intact, so
                // callers see the real database error.
                throw;
            }
        }

        /// <summary>
        /// Moves every ansatt_avvik row from the old to the new employee number with a single
        /// UPDATE and reports no row count.
        /// </summary>
        public void ChangeEmployeeIDInAnsattAvvik(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // SET uses the new number and WHERE the old one; if no row has the old number the
            // update changes nothing and raises no error, and if both numbers are equal the rows
            // keep their values.
            string sql = "update ansatt_avvik set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") + 
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                // The UPDATE goes through ExecuteReader, and the reader is only closed, never
                // read, so the caller cannot learn how many rows were moved.
                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to Ansatt_avvik_kalender.
        /// </summary>
        public void ChangeEmployeeIDInAnsattAvvikKalender(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_avvik_kalender set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same UPDATE pattern, but Ansatt_data keys rows by employee_id instead of ansatt_nr, so
        /// the values passed must be the ids held in that column.
        /// </summary>
        public void ChangeEmployeeIDInAnsattData(long oldEmployeeId, long newEmployeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldEmployeeId, newEmployeeId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_data set employee_id = " + DataHelper.GetParameterName("newEmployeeId") +
                               " where employee_id = " + DataHelper.GetParameterName("oldEmployeeId");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newEmployeeId", newEmployeeId), 
                    DataHelper.GetParameter("oldEmployeeId", oldEmployeeId) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Copies every ansatt_dato row of the old employee to a new row under the new number,
        /// leaving the old rows in place until ChangeEmployeeIDDeleteOldAnsattDato removes them.
        /// </summary>
        public void ChangeEmployeeIDCopyAnsattDato(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // INSERT ... SELECT maps values by position: the select list places the new-number
            // parameter first and then repeats the other 24 columns in the same order as the
            // insert list, so adding a column means adding it to both lists at the same place.
            string sql = "insert into ansatt_dato (ansatt_nr,dato,periode_nr,ansatt_dato_berkode," +
                               "ansatt_dato_siste_ot_kode,ansatt_dato_siste_frv_kode,ansatt_dato_siste_jobb_nr,ansatt_dato_mskjema," +
                               "ansatt_dato_pskjema,ansatt_dato_korr_mskjema,ansatt_dato_korr_pskjema,ansatt_dato_rest_sumtid,ansatt_dato_godkjent," +
                               "ansatt_dato_godkjent_av,ansatt_dato_godkjent_dato,siste_frv_kode_type,ansatt_dato_berfra,ansatt_dato_fordelt_ferdig," +
                               "ansatt_dato_siste_ksted,prod_overfort,lonn_overfort,frav_overfort,overfortav,overfortdato,aml_is_calculated) " +
                               "select " + DataHelper.GetParameterName("newAnsattNr") + ", dato, periode_nr, ansatt_dato_berkode," +
                               "ansatt_dato_siste_ot_kode,ansatt_dato_siste_frv_kode,ansatt_dato_siste_jobb_nr,ansatt_dato_mskjema," +
                               "ansatt_dato_pskjema,ansatt_dato_korr_mskjema,ansatt_dato_korr_pskjema,ansatt_dato_rest_sumtid,ansatt_dato_godkjent," +
                               "ansatt_dato_godkjent_av,ansatt_dato_godkjent_dato,siste_frv_kode_type,ansatt_dato_berfra,ansatt_dato_fordelt_ferdig," +
                               "ansatt_dato_siste_ksted,prod_overfort,lonn_overfort,frav_overfort,overfortav,overfortdato,aml_is_calculated " +
                               "FROM ansatt_dato WHERE ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                // Running this copy twice before the delete would try to insert the same rows
                // again. If old and new are equal, the copy duplicates the rows under that number
                // and the following delete then removes originals and copies alike.
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all ansatt_dato rows for the old number; it must run after
        /// ChangeEmployeeIDCopyAnsattDato, otherwise there would be nothing left to copy.
        /// </summary>
        public void ChangeEmployeeIDDeleteOldAnsattDato(long oldAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // Only the old number is bound here; the statement removes every row with that
            // ansatt_nr, including any that were copied under the same number.
            string sql = "delete from ansatt_dato where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Copies ansatt_dato_jobb rows of the old employee under the new number, with the same
        /// copy-then-delete order as ansatt_dato.
        /// </summary>
        public void ChangeEmployeeIDCopyAnsattDatoJobb(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // The insert gives no column list, so the select must supply exactly the table's
            // columns in their stored order: the new number first, then dato, jobb_nr and the
            // three ansatt_dato_jobb_ columns. A table change that adds or reorders columns will
            // make this statement fail or fill the wrong columns.
            string sql = "insert into ansatt_dato_jobb select " + DataHelper.GetParameterName("newAnsattNr") + 
                               ", dato, jobb_nr, ansatt_dato_jobb_avsluttet, ansatt_dato_jobb_godkjent," +
                               " ansatt_dato_jobb_kommer_fra " +
                               "from ansatt_dato_jobb where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all ansatt_dato_jobb rows for the old number; it must follow
        /// ChangeEmployeeIDCopyAnsattDatoJobb in the same sequence.
        /// </summary>
        public void ChangeEmployeeIDDeleteOldAnsattDatoJobb(long oldAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // Like the ansatt_dato delete, this removes every row with the old number, with no
            // check that a copy was made first.
            string sql = "delete from ansatt_dato_jobb where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to Ansatt_dato_merknad.
        /// </summary>
        public void ChangeEmployeeIDInAnsattDatoMerknad(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_dato_merknad set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to Ansatt_fritekst.
        /// </summary>
        public void ChangeEmployeeIDInAnsattFritekst(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_fritekst set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to Ansatt_import.
        /// </summary>
        public void ChangeEmployeeIDInAnsattImport(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_import set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the Ansatt_import rows whose ansatt_nr equals the value passed in positionId; no
        /// rows matching is not an error.
        /// </summary>
        public void DeleteAnsattImport(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // The parameter and placeholder are both named positionId while the column is
            // ansatt_nr, so the caller must pass a value from the ansatt_nr range.
            string sql = "DELETE FROM Ansatt_import WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId");

            try
            {
                var param = new[]{
                    DataHelper.GetParameter("positionId", positionId) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to Ansatt_jobb.
        /// </summary>
        public void ChangeEmployeeIDInAnsattJobb(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_jobb set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to Ansatt_kalender.
        /// </summary>
        public void ChangeEmployeeIDInAnsattKalender(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_kalender set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to ansatt_shiftplan.
        /// </summary>
        public void ChangeEmployeeIdInAnsattShiftPlan(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update ansatt_shiftplan set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to Ansatt_lonnsgruppe.
        /// </summary>
        public void ChangeEmployeeIDInAnsattLonnsgruppe(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_lonnsgruppe set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to Ansatt_status.
        /// </summary>
        public void ChangeEmployeeIDInAnsattStatus(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_status set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to Ansatt_tillegg.
        /// </summary>
        public void ChangeEmployeeIDInAnsattTillegg(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update Ansatt_tillegg set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Same old-to-new UPDATE as for ansatt_avvik, applied to AnsattFordelingsvalgJobb; as with
        /// the other updates, the caller gets no row count.
        /// </summary>
        public void ChangeEmployeeIDInAnsattfordelingsvalgJobb(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "update AnsattFordelingsvalgJobb set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
                               " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                var param = new[]{ 
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr), 
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr) 
                };

                dr = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, sql, param)
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
            } finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }
    }
}
