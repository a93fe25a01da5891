namespace Calmeria.DataAccess
{
    using System.Data;
    using SupportLibrary.Data;

    /// <summary>
    /// Data reader for LonnsGruppeSaldo
    /// </summary>
    public class LonnsGruppeSaldoReader : DataReaderWrapper
    {
        /// <summary>
        /// The values index indexArray in column order. The getters below read them by name, so
        /// their declaration order does not matter.
        /// </summary>
        private enum LonnsGruppeSaldoReaderEnum
        {
            kategori_nr = 0,
            daglig_resultat_ut = 1,
            daglig_resultat_ut_dager = 2
        }

        /// <summary>
        /// Init new instance of data object with reader supplied
        /// </summary>
        /// <param name="reader">Supplied reader</param>
        public LonnsGruppeSaldoReader(IDataReader reader) : base(reader, typeof(LonnsGruppeSaldoReaderEnum))
        {
        }

        /// <summary>
        /// KorrigertUtTimer
        /// </summary>
        public double KorrigertUtTimer
        {
            get
            {
                // Both balance values map null to the Min value, not zero, so check for that
                // before summing across pay groups.
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)LonnsGruppeSaldoReaderEnum.daglig_resultat_ut]]);
            }
        }

        /// <summary>
        /// KorrrigertUtDager
        /// </summary>
        public double KorrrigertUtDager
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)LonnsGruppeSaldoReaderEnum.daglig_resultat_ut_dager]]);
            }
        }

        /// <summary>
        /// KategoriNr
        /// </summary>
        public int KategoriNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnsGruppeSaldoReaderEnum.kategori_nr]]);
            }
        }
    }
}
