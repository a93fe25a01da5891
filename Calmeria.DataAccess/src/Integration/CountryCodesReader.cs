/*
 * Reads one row of a wage-type country-code result set, giving its wage_type, code and date
 * columns as typed properties for whichever row the wrapped reader is on.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.Integration
{
    internal class CountryCodesReader : DataReaderWrapper
    {
        enum CountryCodesReaderEnum
        {
            wage_type,
            code,
            date
        }

        public CountryCodesReader(IDataReader reader) : base(reader, typeof(CountryCodesReaderEnum)) { }

        public string WageType { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CountryCodesReaderEnum.wage_type]]); } }
        public string CountryCode { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CountryCodesReaderEnum.code]]).ToString(); } }
        public DateTime Date { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CountryCodesReaderEnum.date]]); } }
    }
}
