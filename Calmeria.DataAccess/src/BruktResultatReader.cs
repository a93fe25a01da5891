namespace Calmeria.DataAccess
{
    using System.Data;
    using SupportLibrary.Data;

    /// <summary>
    /// Data reader for BruktResultat
    /// </summary>
    public class BruktResultatReader : DataReaderWrapper
    {
        /// <summary>
        /// The values index indexArray, so keep them contiguous from zero when adding columns.
        /// </summary>
        private enum BruktResultatReaderEnum
        {
            dager_brukt = 0,
            timer_brukt = 1
        }

        /// <summary>
        /// Init new instance of data object with reader supplied
        /// </summary>
        /// <param name="reader">Supplied reader</param>
        public BruktResultatReader(IDataReader reader) : base(reader, typeof(BruktResultatReaderEnum))
        {
        }

        /// <summary>
        /// DagerBrukt
        /// </summary>
        public double DagerBrukt
        {
            get
            {
                // Both balances use the Zero helper, so a row with null sums can be added to other
                // totals without a separate null check.
                return DataHelper.Null2doubleZero(dataReader[indexArray[(int)BruktResultatReaderEnum.dager_brukt]]);
            }
        }

        /// <summary>
        /// TimerBrukt
        /// </summary>
        public double TimerBrukt
        {
            get
            {
                return DataHelper.Null2doubleZero(dataReader[indexArray[(int)BruktResultatReaderEnum.timer_brukt]]);
            }
        }
    }
}
