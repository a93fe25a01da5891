/*
 * Wraps an IDataReader and exposes five columns of its current row (resultat_dager,
 * resultat_timer, kategori_nr, kategori_navn and dato) as typed properties. Each property looks up
 * its column through the indexArray slot for its enum member and converts a database null with a
 * DataHelper helper. The wrapper must therefore be read while the reader is positioned on a row.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class AkkumulertUtKategoriDatoReader : DataReaderWrapper
    {
        public AkkumulertUtKategoriDatoReader(IDataReader reader) : base(reader, typeof(AkkumulertUtKategoriDatoReaderEnum)) {}

        /// <summary>
        /// ResultatDager uses Null2doubleZero while ResultatTimer uses Null2doubleMin, so nulls in
        /// the two columns go through different helpers.
        /// </summary>
        public double ResultatDager => DataHelper.Null2doubleZero(dataReader[indexArray[(int)AkkumulertUtKategoriDatoReaderEnum.resultat_dager]]);

        public double ResultatTimer => DataHelper.Null2doubleMin(dataReader[indexArray[(int)AkkumulertUtKategoriDatoReaderEnum.resultat_timer]]);

        public int KategoriNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)AkkumulertUtKategoriDatoReaderEnum.kategori_nr]]);

        public string KategoriNavn => DataHelper.Null2EmptyString(dataReader[indexArray[(int)AkkumulertUtKategoriDatoReaderEnum.kategori_navn]]);

        public DateTime Dato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AkkumulertUtKategoriDatoReaderEnum.dato]]);

        /// <summary>
        /// A member's integer value picks its indexArray slot, so adding or reordering members
        /// changes which slot each property reads.
        /// </summary>
        private enum AkkumulertUtKategoriDatoReaderEnum
        {
            resultat_dager,
            resultat_timer,
            kategori_nr,
            kategori_navn,
            dato
        }
    }
}
