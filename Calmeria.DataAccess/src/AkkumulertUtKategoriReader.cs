/*
 * Wraps an IDataReader and exposes four columns of the current row (the two results and the
 * category number and name) as typed properties. It is the dateless counterpart of the other
 * Akkumulert readers: it reads each value through indexArray at its enum member's value and
 * converts nulls through DataHelper.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class AkkumulertUtKategoriReader : DataReaderWrapper
    {
        public AkkumulertUtKategoriReader(IDataReader reader) : base(reader, typeof(AkkumulertUtKategoriReaderEnum)) {}

        /// <summary>
        /// As in the dated readers, the days column uses the Zero helper and the hours column the
        /// Min helper.
        /// </summary>
        public double ResultatDager => DataHelper.Null2doubleZero(dataReader[indexArray[(int)AkkumulertUtKategoriReaderEnum.resultat_dager]]);

        public double ResultatTimer => DataHelper.Null2doubleMin(dataReader[indexArray[(int)AkkumulertUtKategoriReaderEnum.resultat_timer]]);

        public int KategoriNr => DataHelper.Null2IntMin(dataReader[indexArray[(int) AkkumulertUtKategoriReaderEnum.kategori_nr]]);
        public string KategoriNavn => DataHelper.Null2EmptyString(dataReader[indexArray[(int) AkkumulertUtKategoriReaderEnum.kategori_navn]]);

        /// <summary>
        /// Same order as AkkumulertUtKategoriDatoReader without dato, so member values 0 to 3
        /// select the indexArray slots.
        /// </summary>
        private enum AkkumulertUtKategoriReaderEnum
        {
            resultat_dager,
            resultat_timer,
            kategori_nr,
            kategori_navn
        }
    }
}
