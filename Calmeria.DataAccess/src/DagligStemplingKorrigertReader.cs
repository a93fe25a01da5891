namespace Calmeria.DataAccess
{
    using System;
    using System.Data;
    using SupportLibrary.Data;

    /// <summary>
    /// Data reader for DagligStemplingKorrigert
    /// </summary>
    public class DagligStemplingKorrigertReader : DataReaderWrapper
    {
        /// <summary>
        /// The single value 0 still has to index indexArray, so the reader exposes one column only.
        /// </summary>
        private enum DagligStemplingKorrigertReaderEnum
        {
            dato = 0
        }

        /// <summary>
        /// Init new instance of data object with reader supplied
        /// </summary>
        /// <param name="reader">Supplied reader</param>
        public DagligStemplingKorrigertReader(IDataReader reader) : base(reader, typeof(DagligStemplingKorrigertReaderEnum))
        {
        }

        /// <summary>
        /// Dato
        /// </summary>
        public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DagligStemplingKorrigertReaderEnum.dato]]);
            }
        }
    }
}
