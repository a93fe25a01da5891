namespace Calmeria.DataAccess
{
    using System;
    using System.Data;
    using SupportLibrary.Data;

    /// <summary>
    /// Data reader for DagligStempling
    /// </summary>
    public class DagligStemplingReader : DataReaderWrapper
    {
        private enum DagligStemplingReaderEnum
        {
            /// <summary>
            /// Both columns are dates. Dato identifies the day and Stempling is the punch time, and
            /// both map null through the same empty-date helper.
            /// </summary>
            dato = 0,
            stempling = 1
        }

        /// <summary>
        /// Init new instance of data object with reader supplied
        /// </summary>
        /// <param name="reader">Supplied reader</param>
        public DagligStemplingReader(IDataReader reader) : base(reader, typeof(DagligStemplingReaderEnum))
        {
        }

        /// <summary>
        /// Dato
        /// </summary>
        public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DagligStemplingReaderEnum.dato]]);
            }
        }

        /// <summary>
        /// Stempling
        /// </summary>
        public DateTime Stempling
        {
            get
            {
                // A null punch is not returned as null, so check for the helper's empty value
                // before treating it as a real time.
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DagligStemplingReaderEnum.stempling]]);
            }
        }
    }
}
