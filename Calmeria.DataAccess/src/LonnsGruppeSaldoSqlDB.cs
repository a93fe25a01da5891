/*
 * Reads two kinds of per-employee and per-group data from the database and returns them as keyed
 * lists of cargo objects. Both queries follow the same steps: build parameterized SQL, run it
 * alone or inside the given transaction, wrap the reader in a column-mapping reader, then add one
 * cargo per row under a running integer key. Any failure is rethrown as
 * CouldNotFetchDataException, and the reader is disposed in every case.
 */
namespace Calmeria.DataAccess
{
    using System;
    using System.Data;
    using System.Data.Common;

    using Calmeria.Cargo;
    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.Resultat;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Logging;

    public class LonnsGruppeSaldoSqlDB : AbstractDataAccess
    {
        #region Private Fields

        /// <summary>
        /// Shared by all instances; the constructor only records entry and exit through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(LonnsGruppeSaldoSqlDB));

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="LonnsGruppeSaldoSqlDB"/> class.</summary>
        public LonnsGruppeSaldoSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns yesterday's out-values for the employee, limited to the four category numbers in
        /// kategorier and to jobb_nr 0. kategorier needs at least four elements; a shorter or null
        /// array fails inside the try and comes back as CouldNotFetchDataException.
        /// </summary>
        public LonnsgruppeSaldoListe HentLonnsGruppeSaldoListe(long ansattNr, int[] kategorier, ITransactionHelper transaction)
        {
            var info = new LonnsgruppeSaldoListe();
            // Computed from DateTime.Today minus one day, so rows from any other date, including
            // today, are not returned.
            var yesterday = DataHelper.DateTime2dbDateTimeFormat(DateTime.Today.AddDays(-1));
            IDataReader reader = null;

            // Bound to the jobb_nr condition, so only rows whose jobb_nr is 0 match.
            var resKonstant = 0;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string sql =
                "SELECT kategori_nr,daglig_resultat_ut,daglig_resultat_ut_dager FROM daglig_resultat where ansatt_nr="
                + DataHelper.GetParameterName("ansattNr")
                + " AND ((daglig_resultat.kategori_nr ="
                + DataHelper.GetParameterName("0")
                + ") OR (daglig_resultat.kategori_nr ="
                + DataHelper.GetParameterName("1")
                + ") OR (daglig_resultat.kategori_nr ="
                + DataHelper.GetParameterName("2")
                + ") OR (daglig_resultat.kategori_nr ="
                + DataHelper.GetParameterName("3")
                + ")) and daglig_resultat.dato ="
                + DataHelper.GetParameterName("gaarsdagenDato")
                + " AND daglig_resultat.jobb_nr="
                + DataHelper.GetParameterName("resKonstant");
            try
            {
                // Each parameter name here must match a GetParameterName placeholder in the SQL
                // above.
                IDataParameter[] param =
                {
                        DataHelper.GetParameter("ansattNr", ansattNr),
                        DataHelper.GetParameter("0", DataHelper.IntMin2inull(kategorier[0])),
                        DataHelper.GetParameter("1", DataHelper.IntMin2inull(kategorier[1])),
                        DataHelper.GetParameter("2", DataHelper.IntMin2inull(kategorier[2])),
                        DataHelper.GetParameter("3", DataHelper.IntMin2inull(kategorier[3])),
                        DataHelper.GetParameter("gaarsdagenDato", yesterday),
                        DataHelper.GetParameter("resKonstant", resKonstant)
                    };
                // With a null transaction the query runs on its own; otherwise it runs inside the
                // caller's transaction.
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql, param) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
                var resultatReader = new LonnsGruppeSaldoReader(reader);
                // Keys follow the row order the database returns, starting at 0. The SQL has no
                // ORDER BY, so that order is not fixed.
                int id = 0;
                while (reader.Read())
                {
                    var cargo = new LonnsgruppeSaldoCargo { KategoriNr = resultatReader.KategoriNr, ResultatDager = resultatReader.KorrrigertUtDager.ToString() };
                    // VisningsModus is read from the cargo just built, which has only KategoriNr
                    // and ResultatDager set, not from a column of the row.
                    if (cargo.VisningsModus == VisningsModusEnum.Hours)
                    {
                        // In hours mode the hours value goes through Konverter100Til60deler; the
                        // other branch keeps the raw number as text.
                        cargo.ResultatTimer = DataHelper.Konverter100Til60deler(resultatReader.KorrigertUtTimer);
                    }
                    else
                    {
                        cargo.ResultatTimer = resultatReader.KorrigertUtTimer.ToString();
                    }

                    info.Add(id, cargo);
                    id++;
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppesaldo til ansatt ID=" + ansattNr, e);
            }
            finally
            {
                // The null check covers an exception thrown before ExecuteReader assigned the
                // reader.
                reader?.Dispose();
            }

            return info;
        }

        /// <summary>
        /// Returns the categories named in the four kategori_saldo columns of one lonnsgruppe row.
        /// If no lonnsgruppe row has that number, every subquery yields NULL, nothing matches, and
        /// the list comes back empty.
        /// </summary>
        public ResultatKategoriListe ListLonnsGruppeKategorier(int lonnsgruppeNr, ITransactionHelper transaction)
        {
            var info = new ResultatKategoriListe();
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string sql =
                "SELECT kategori_nr,kategori_navn,kategori_dager, kategori_vis FROM "
                + " kategori WHERE (kategori_nr = (SELECT kategori_saldo_1 FROM " + " lonnsgruppe " + " WHERE lonnsgruppe_nr= "
                + DataHelper.GetParameterName("lonnsgruppeNr") + ")) " + " OR (kategori_nr = (SELECT kategori_saldo_2 FROM "
                + " lonnsgruppe " + " WHERE lonnsgruppe_nr= " + DataHelper.GetParameterName("lonnsgruppeNr1") + "))"
                + " OR (kategori_nr = (SELECT kategori_saldo_3 FROM " + " lonnsgruppe " + " WHERE lonnsgruppe_nr= "
                + DataHelper.GetParameterName("lonnsgruppeNr2") + "))" + " OR (kategori_nr = (SELECT kategori_saldo_4 FROM "
                + " lonnsgruppe " + " WHERE lonnsgruppe_nr= " + DataHelper.GetParameterName("lonnsgruppeNr3") + "))";
            try
            {
                // The same group number is bound four times under four names, once for each
                // subquery placeholder.
                IDataParameter[] param =
                {
                        DataHelper.GetParameter("lonnsgruppeNr", lonnsgruppeNr), DataHelper.GetParameter("lonnsgruppeNr1", lonnsgruppeNr),
                        DataHelper.GetParameter("lonnsgruppeNr2", lonnsgruppeNr), DataHelper.GetParameter("lonnsgruppeNr3", lonnsgruppeNr)
                    };
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql, param) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sql, param);
                var kategorierReader = new KategorierReader(reader);
                int id = 0;
                while (reader.Read())
                {
                    // Unlike the saldo method, the display mode here comes from the reader and is
                    // passed to the constructor.
                    var cargo = new ResultatKategoriCargo(kategorierReader.KategoriNr, kategorierReader.KategoriNavn, kategorierReader.VisningsModus, kategorierReader.KategoriVis);
                    info.Add(id, cargo);
                    id++;
                }
            }
            catch (DbException dbEx)
            {
                // The DbException and general catch blocks wrap the error the same way, with the
                // same message.
                throw new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppe kategorier til saldo av lonnsgruppe ID=" + lonnsgruppeNr, dbEx);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppe kategorier til saldo av lonnsgruppe ID=" + lonnsgruppeNr, ex);
            }
            finally
            {
                reader?.Dispose();
            }

            return info;
        }

        #endregion
    }
}
