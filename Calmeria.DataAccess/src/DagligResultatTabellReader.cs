/*
 * Wraps a reader over a full daily result table row and exposes each of its twenty-four columns as
 * a typed property. The columns run from employee and date through result, correction, transfer,
 * lock and approval fields. The private enum is given to DataReaderWrapper at construction. Every
 * getter looks up its column through indexArray at its enum member's value and converts it with a
 * DataHelper helper chosen by type: longs via Null2LongMin, ints via Null2IntMin, doubles via
 * Null2doubleMin, text via Null2EmptyString, dates via Null2EmptyDateTime and flags via Int2bool.
 * Each read uses the current row of the wrapped reader.
 */
namespace Calmeria.DataAccess
{
    using System;
    using System.Data;
    using SupportLibrary.Data;

    /// <summary>
    /// Data reader for DagligResultatTabell
    /// </summary>
    public class DagligResultatTabellReader : DataReaderWrapper
    {
        /// <summary>
        /// Member values run from 0 to 23 without gaps. They follow the column list, not the order
        /// of the properties below. FakturaTekst and ok_Date keep their mixed-case spelling, and
        /// renaming any member changes the type handed to the base class.
        /// </summary>
        private enum DagligResultatTabellReaderEnum
        {
            ansatt_nr = 0,
            dato = 1,
            jobb_nr = 2,
            kategori_nr = 3,
            daglig_resultat_ut = 4,
            daglig_resultat_resultat = 5,
            daglig_resultat_inn = 6,
            daglig_resultat_korreksjon = 7,
            daglig_resultat_resultat_min = 8,
            daglig_resultat_dager = 9,
            daglig_resultat_godkjent = 10,
            daglig_resultat_overfort = 11,
            korrigert_resultat = 12,
            korrigert_resultat_min = 13,
            korrigert_resultat_dager = 14,
            daglig_resultat_ut_dager = 15,
            daglig_resultat_inn_dager = 16,
            korr_type_nr = 17,
            daglig_resultat_kommer_fra = 18,
            FakturaTekst = 19,
            is_locked = 20,
            is_ok = 21,
            ok_Date = 22,
            ok_by = 23
        }

        /// <summary>
        /// Init new instance of data object with reader supplied
        /// </summary>
        /// <param name="reader">Supplied reader</param>
        public DagligResultatTabellReader(IDataReader reader) : base(reader, typeof(DagligResultatTabellReaderEnum))
        {
        }

        /// <summary>
        /// AnsattNr
        /// </summary>
        public long AnsattNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.ansatt_nr]]);
            }
        }

        /// <summary>
        /// Dato
        /// </summary>
        public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.dato]]);
            }
        }

        /// <summary>
        /// KategoriNr
        /// </summary>
        public int KategoriNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.kategori_nr]]);
            }
        }
        
        /// <summary>
        /// JobbNr
        /// </summary>
        public long JobbNr
        {
            get
            {
                // JobbNr is declared after KategoriNr, but its enum member comes before
                // kategori_nr; only the enum member decides which column is read.
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.jobb_nr]]);
            }
        }

        /// <summary>
        /// DagligResultatUt
        /// </summary>
        public double DagligResultatUt
        {
            get
            {
                // The out and in values each have an hours column and a _dager column.
                // DailyResultReader maps these same daglig_resultat_ut and daglig_resultat_inn
                // columns to TotalResultAfterOutReg and TotalResultBeforeInReg.
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_ut]]);
            }
        }

        /// <summary>
        /// DagligResultatResultat
        /// </summary>
        public double DagligResultatResultat
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_resultat]]);
            }
        }

        /// <summary>
        /// DagligResultatInn
        /// </summary>
        public double DagligResultatInn
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_inn]]);
            }
        }

        /// <summary>
        /// DagligResultatKorreksjon
        /// </summary>
        public double DagligResultatKorreksjon
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_korreksjon]]);
            }
        }

        /// <summary>
        /// DagligResultatResultatMin
        /// </summary>
        public int DagligResultatResultatMin
        {
            get
            {
                // This stays an int through Null2IntMin, while KorrigertResultatMin is exposed as
                // a double; keep the differing types in mind when comparing the two.
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_resultat_min]]);
            }
        }

        /// <summary>
        /// DagligResultatDager
        /// </summary>
        public double DagligResultatDager
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_dager]]);
            }
        }

        /// <summary>
        /// DagligResultatGodkjent
        /// </summary>
        public int DagligResultatGodkjent
        {
            get
            {
                // Approval comes back as a plain int here, whereas DailyResultReader casts the
                // same daglig_resultat_godkjent column to ApprovalStatusEnum.
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_godkjent]]);
            }
        }

        /// <summary>
        /// DagligResultatOverfort
        /// </summary>
        public int DagligResultatOverfort
        {
            get
            {
                // The transfer value is kept as an int, not converted with Int2bool like is_locked
                // and is_ok.
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_overfort]]);
            }
        }

        /// <summary>
        /// KorrigertResultat
        /// </summary>
        public double KorrigertResultat
        {
            get
            {
                // KorrigertResultat, KorrigertResultatMin and KorrigertResultatDager are the
                // corrected values. KstedResultatSqlDB sums korrigert_resultat and
                // korrigert_resultat_dager of daglig_resultat for its accumulated totals.
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.korrigert_resultat]]);
            }
        }

        /// <summary>
        /// KorrigertResultatMin
        /// </summary>
        public double KorrigertResultatMin
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.korrigert_resultat_min]]);
            }
        }

        /// <summary>
        /// KorrigertResultatDager
        /// </summary>
        public double KorrigertResultatDager
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.korrigert_resultat_dager]]);
            }
        }

        /// <summary>
        /// DagligResultatUtDager
        /// </summary>
        public double DagligResultatUtDager
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_ut_dager]]);
            }
        }

        /// <summary>
        /// DagligResultatInnDager
        /// </summary>
        public double DagligResultatInnDager
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_inn_dager]]);
            }
        }

        /// <summary>
        /// KorrTypeNr
        /// </summary>
        public int KorrTypeNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.korr_type_nr]]);
            }
        }

        /// <summary>
        /// DagligResultatKommerFra
        /// </summary>
        public int DagligResultatKommerFra
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.daglig_resultat_kommer_fra]]);
            }
        }

        /// <summary>
        /// FakturaTekst
        /// </summary>
        public string FakturaTekst
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DagligResultatTabellReaderEnum.FakturaTekst]]);
            }
        }

        /// <summary>
        /// IsLocked 
        /// </summary>
        public bool IsLocked
        {
            get
            {
                // Int2bool turns the stored integer into a flag, so callers see only the converted
                // value, never the raw number.
                return DataHelper.Int2bool(dataReader[this.indexArray[(int)DagligResultatTabellReaderEnum.is_locked]]);
            }
        }

        /// <summary>
        /// IsOk
        /// </summary>
        public bool IsOk
        {
            get
            {
                return DataHelper.Int2bool(dataReader[this.indexArray[(int)DagligResultatTabellReaderEnum.is_ok]]);
            }
        }

        /// <summary>
        /// OkDate
        /// </summary>
        public DateTime? OkDate
        {
            get
            {
                // Null2EmptyDateTime returns a non-nullable DateTime, as its use for Dato shows.
                // The value is wrapped implicitly, so this nullable always has a value, and a null
                // ok_Date column does not come back as null.
                return DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)DagligResultatTabellReaderEnum.ok_Date]]);
            }
        }

        /// <summary>
        /// OkBy
        /// </summary>
        public string OkBy
        {
            get
            {
                // This is converted the same way as FakturaTekst, so both text properties share
                // one rule for null columns.
                return DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)DagligResultatTabellReaderEnum.ok_by]]);
            }
        }
    }
}
