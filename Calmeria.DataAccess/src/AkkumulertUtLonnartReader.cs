/*
 * Exposes one accumulated wage-type row as four typed properties over a wrapped IDataReader. The
 * constructor hands the private enum's type to DataReaderWrapper. Each getter uses its enum
 * member's value as a position in indexArray, reads that column from dataReader, and converts the
 * raw value with a DataHelper helper. Getters read whatever row the caller has moved the
 * underlying reader to.
 */
namespace Calmeria.DataAccess
{
    using System.Data;
    using SupportLibrary.Data;

    /// <summary>
    /// Data reader for AkkumulertUtLonnart
    /// </summary>
    public class AkkumulertUtLonnartReader : DataReaderWrapper
    {
        /// <summary>
        /// These member names and values decide which columns the base class resolves, so a new
        /// property needs a matching member here.
        /// </summary>
        private enum AkkumulertUtLonnartReaderEnum
        {
            kategori_nr = 0,
            lonnart = 1,
            resultat_dager = 2,
            resultat_timer = 3
        }

        /// <summary>
        /// Init new instance of data object with reader supplied
        /// </summary>
        /// <param name="reader">Supplied reader</param>
        public AkkumulertUtLonnartReader(IDataReader reader) : base(reader, typeof(AkkumulertUtLonnartReaderEnum))
        {
        }

        /// <summary>
        /// KategoriNr
        /// </summary>
        public int KategoriNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AkkumulertUtLonnartReaderEnum.kategori_nr]]);
            }
        }

        /// <summary>
        /// ResultatDager
        /// </summary>
        public double ResultatDager
        {
            get
            {
				// Unlike ResultatTimer, which uses Null2doubleMin, this column goes through
				// Null2doubleZero, so a null day count and a null hour count need not convert to
				// the same value.
				return DataHelper.Null2doubleZero(dataReader[indexArray[(int)AkkumulertUtLonnartReaderEnum.resultat_dager]]);
            }
        }

        /// <summary>
        /// ResultatTimer
        /// </summary>
        public double ResultatTimer
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AkkumulertUtLonnartReaderEnum.resultat_timer]]);
            }
        }

        /// <summary>
        /// Lonnart
        /// </summary>
        public string Lonnart
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AkkumulertUtLonnartReaderEnum.lonnart]]);
            }
        }
    }
}
