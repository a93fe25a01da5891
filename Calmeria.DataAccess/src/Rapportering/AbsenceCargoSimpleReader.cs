using System;
#if !APPSCONST_COREDLL
#endif
using System.Data;
using Calmeria.Cargo;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Rapportering
{
    public class AbsenceCargoSimpleReader : DataReaderWrapper
    {
        private enum AbsenceReportSimpleCargoEnum
        {
            Fravaerskode_nr,
            Fravaer_fra_dato,
            Fravaer_til_dato,
            Ansatt_nr
        }

        public AbsenceCargoSimpleReader(IDataReader reader) : base(reader, typeof(AbsenceReportSimpleCargoEnum))
        {
        }

        public int AbsenceCodeNo
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceReportSimpleCargoEnum.Fravaerskode_nr]]); }
        }

        public DateTime FromDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceReportSimpleCargoEnum.Fravaer_fra_dato]]); }
        }

        public DateTime TomDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceReportSimpleCargoEnum.Fravaer_til_dato]]); }
        }

        public long EmployeeNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AbsenceReportSimpleCargoEnum.Ansatt_nr]]); }
        }
    }
}
