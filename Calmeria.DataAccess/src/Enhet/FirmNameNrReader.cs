/*
 * Exposes a firm's number and name from the current row of an IDataReader as typed properties.
 * Each property finds its column through indexArray at the ordinal of the matching enum member.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Enhet
{
    public class FirmNameNrReader : DataReaderWrapper
    {
        enum FirmNameNrReaderEnum
        {
            firma_nr, firma_navn
        }

        public FirmNameNrReader(IDataReader reader) : base(reader, typeof(FirmNameNrReaderEnum))
        {
        }

        public int FirmNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)FirmNameNrReaderEnum.firma_nr]]);
        public string FirmName => DataHelper.Null2EmptyString(dataReader[indexArray[(int)FirmNameNrReaderEnum.firma_navn]]);
    }
}
