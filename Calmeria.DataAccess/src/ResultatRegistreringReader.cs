/*
 * Exposes the columns of a daily-result row set as typed properties over an IDataReader. The
 * private enum names the expected columns, and its type is passed to DataReaderWrapper. Each
 * property uses its enum member's value to find a column position in indexArray, then reads that
 * column from the current row of dataReader. Null values go through the DataHelper Null2...
 * converters instead of reaching callers as DBNull. The wrapped reader must already be on a row,
 * through Read, before any property is read.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess
{
    public class ResultatRegistreringReader : DataReaderWrapper
    {
        /// <summary>
        /// Each member's integer value, which follows declaration order, is the slot read from
        /// indexArray. Adding a column means adding a member here and a property that uses it.
        /// </summary>
        private enum ResultatRegistreringReaderEnum
        {
            ansatt_nr,
            dato,
            jobb_nr,
            kategori_nr,
            daglig_resultat_inn,
            daglig_resultat_resultat,
            daglig_resultat_korreksjon,
            daglig_resultat_ut,
            daglig_resultat_resultat_min,
            daglig_resultat_dager,
            daglig_resultat_godkjent,
            daglig_resultat_overfort,
            korrigert_resultat,
            korrigert_resultat_min,
            korrigert_resultat_dager,
            daglig_resultat_inn_dager,
            daglig_resultat_ut_dager,
            korr_type_nr,
            daglig_resultat_kommer_fra
        }

        public ResultatRegistreringReader(IDataReader reader) : base(reader, typeof(ResultatRegistreringReaderEnum))
        {
        }

        public Int64 AnsattNr
        {
            // For an int-based enum, GetHashCode returns the member's underlying value, so
            // ansatt_nr reads slot 0, dato reads slot 1, and so on.
            get { return DataHelper.Null2LongMin(dataReader[indexArray[ResultatRegistreringReaderEnum.ansatt_nr.GetHashCode()]]); }
        }

        public DateTime Dato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[ResultatRegistreringReaderEnum.dato.GetHashCode()]]); }
        }

        public Int64 JobbNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[ResultatRegistreringReaderEnum.jobb_nr.GetHashCode()]]); }
        }

        public Int32 KategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ResultatRegistreringReaderEnum.kategori_nr.GetHashCode()]]); }
        }

        /// <summary>
        /// The amount columns are read as doubles through Null2doubleMin, while codes and flags
        /// such as Godkjent use Null2IntMin.
        /// </summary>
        public double Inn
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_inn.GetHashCode()]]); }
        }

        public double Resultat
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_resultat.GetHashCode()]]); }
        }

        public double Korreksjon
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_korreksjon.GetHashCode()]]); }
        }

        public double Ut
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_ut.GetHashCode()]]); }
        }

        /// <summary>
        /// ResultatMin is read as an int, whereas KorrigertResultatMin below is read as a double;
        /// callers comparing them need the conversion.
        /// </summary>
        public Int32 ResultatMin
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_resultat_min.GetHashCode()]]); }
        }

        public double Dager
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_dager.GetHashCode()]]); }
        }

        public Int32 Godkjent
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_godkjent.GetHashCode()]]); }
        }

        public Int32 Overfort
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_overfort.GetHashCode()]]); }
        }

        public double KorrigertResultat
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.korrigert_resultat.GetHashCode()]]); }
        }

        public double KorrigertResultatMin
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.korrigert_resultat_min.GetHashCode()]]); }
        }

        public double KorrigertResultatDager
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.korrigert_resultat_dager.GetHashCode()]]); }
        }

        public double InnDager
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_inn_dager.GetHashCode()]]); }
        }

        public double UtDager
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_ut_dager.GetHashCode()]]); }
        }

        public Int32 KorreksjonTypeNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ResultatRegistreringReaderEnum.korr_type_nr.GetHashCode()]]); }
        }

        public Int32 KommerFra
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ResultatRegistreringReaderEnum.daglig_resultat_kommer_fra.GetHashCode()]]); }
        }
    }
}
