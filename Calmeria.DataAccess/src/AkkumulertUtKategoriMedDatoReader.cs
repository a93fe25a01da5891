/*
 * Exposes the same five typed columns as AkkumulertUtKategoriDatoReader over an IDataReader. Each
 * value is read through the indexArray slot for its enum member, and DataHelper converts database
 * nulls.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class AkkumulertUtKategoriMedDatoReader : DataReaderWrapper
    {
        public AkkumulertUtKategoriMedDatoReader(IDataReader reader) : base(reader, typeof(AkkumulertUtKategoriMedDatoReaderEnum)) {}

        /// <summary>
        /// A null resultat_dager goes through Null2doubleZero, while resultat_timer uses
        /// Null2doubleMin, so the two are converted by different helpers.
        /// </summary>
        public double ResultatDager => DataHelper.Null2doubleZero(dataReader[indexArray[(int) AkkumulertUtKategoriMedDatoReaderEnum.resultat_dager]]);

        public double ResultatTimer => DataHelper.Null2doubleMin(dataReader[indexArray[(int)AkkumulertUtKategoriMedDatoReaderEnum.resultat_timer]]);

        public string KategoriNavn => DataHelper.Null2EmptyString(dataReader[indexArray[(int) AkkumulertUtKategoriMedDatoReaderEnum.kategori_navn]]);

        public DateTime Dato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AkkumulertUtKategoriMedDatoReaderEnum.dato]]);

        public int KategoriNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)AkkumulertUtKategoriMedDatoReaderEnum.kategori_nr]]);

        /// <summary>
        /// Member values index indexArray, so declaration order decides which slot each property
        /// reads; dato comes first here, unlike in the other two Akkumulert readers.
        /// </summary>
        private enum AkkumulertUtKategoriMedDatoReaderEnum
        {
            dato,
            resultat_dager,
            resultat_timer,
            kategori_navn,
            kategori_nr
        }
    }
}
