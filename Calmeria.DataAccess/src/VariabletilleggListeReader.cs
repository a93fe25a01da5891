/*
 * Reads a part number and part name from the current row of a wrapped IDataReader. Both go through
 * DataHelper.Null2EmptyString after an indexArray lookup.
 */
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class VariabletilleggListeReader : DataReaderWrapper
    {
        public VariabletilleggListeReader(System.Data.IDataReader reader)
            : base(reader, typeof(VariabletilleggListeReaderEnum))
        {
        }

        /// <summary>
        /// The del_nr member is slot 0 and del_navn is slot 1. DelNr goes through the same string
        /// helper as DelNavn, so callers receive text rather than a parsed number.
        /// </summary>
        private enum VariabletilleggListeReaderEnum
        {
            del_nr,
            del_navn
        }


        public string DelNr
        {
            get { return DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)VariabletilleggListeReaderEnum.del_nr]]); }
        }

        public string DelNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)VariabletilleggListeReaderEnum.del_navn]]); }
        }
    }
}
