/*
 * Reads category rows of four columns (number, name, display mode and visibility) into typed
 * properties through DataReaderWrapper. The enum type given to the base constructor drives the
 * column lookup via indexArray. Each getter converts the current row's value with a DataHelper
 * helper.
 */
namespace Calmeria.DataAccess
{
    using System.Data;
    using SupportLibrary.Data;

    /// <summary>
    /// Data reader for Kategorier
    /// </summary>
    public class KategorierReader : DataReaderWrapper
    {
        /// <summary>
        /// Member names, not property names, tie each getter to its column.
        /// </summary>
        private enum KategorierReaderEnum
        {
            kategori_nr = 0,
            kategori_navn = 1,
            kategori_dager = 2,
            kategori_vis = 3
        }

        /// <summary>
        /// Init new instance of data object with reader supplied
        /// </summary>
        /// <param name="reader">Supplied reader</param>
        public KategorierReader(IDataReader reader) : base(reader, typeof(KategorierReaderEnum))
        {
        }

        /// <summary>
        /// KategoriNavn
        /// </summary>
        public string KategoriNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)KategorierReaderEnum.kategori_navn]]);
            }
        }

        /// <summary>
        /// KategoriVis
        /// </summary>
        public bool KategoriVis
        {
            get
            {
                // Visibility becomes a bool through Int2bool, whereas
                // DagligResultatAkkumulertReader returns the same column as an int.
                return DataHelper.Int2bool(dataReader[indexArray[(int)KategorierReaderEnum.kategori_vis]]);
            }
        }

        /// <summary>
        /// KategoriNr
        /// </summary>
        public int KategoriNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategorierReaderEnum.kategori_nr]]);
            }
        }

        /// <summary>
        /// VisningsModus
        /// </summary>
        public int VisningsModus
        {
            get
            {
                // The display mode is read from the kategori_dager column.
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategorierReaderEnum.kategori_dager]]);
            }
        }
    }
}
