/*
 * Typed reader over an IDataReader that exposes two DateTime columns, Id and Verdi. Each getter
 * indexes indexArray by the enum member's ordinal and passes the raw value through
 * DataHelper.Null2EmptyDateTime.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Felles
{
    public class DateTimeIdAndDateTimeReader : DataReaderWrapper
    {
        public DateTimeIdAndDateTimeReader(IDataReader reader)
            : base(reader, typeof(DateTimeIdAndDateTimeReaderEnum))
        {
        }

        public DateTime Id
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DateTimeIdAndDateTimeReaderEnum.Id]]); }
        }

        public DateTime Verdi
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DateTimeIdAndDateTimeReaderEnum.Verdi]]); }
        }

        private enum DateTimeIdAndDateTimeReaderEnum
        {
            Id,
            Verdi
        }
    }
}
