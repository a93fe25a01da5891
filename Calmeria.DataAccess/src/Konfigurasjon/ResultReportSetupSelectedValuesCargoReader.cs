/*
 * Wraps a data reader so each row's setup id, column number, calculation method and header come
 * out as typed values, located through the enum handed to DataReaderWrapper.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    internal class ResultReportSetupSelectedValuesCargoReader : DataReaderWrapper
    {
        private enum ResultReportSetupSelectedValuesCargoReaderEnum
        {
            SetupId = 0,
            ColumnNo = 1,
            CalculationMethod = 2,
            Header = 3
        }

        public ResultReportSetupSelectedValuesCargoReader(IDataReader reader)
            : base(reader, typeof(ResultReportSetupSelectedValuesCargoReaderEnum))
        {
        }

        public int SetupId
        {
            // The index is each member's enum value, for example indexArray[2] for
            // CalculationMethod. Numbers go through Null2IntMin and the header through
            // Null2EmptyString instead of direct casts.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[0]]); }
        }

        public int ColumnNo
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[1]]); }
        }

        public int CalculationMethod
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[2]]); }
        }

        public string Header
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[3]]); }
        }
    }
}
