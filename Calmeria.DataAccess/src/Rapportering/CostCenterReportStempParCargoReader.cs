using System;
#if !APPSCONST_COREDLL
#endif
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Rapportering
{
    public class CostCenterReportStempParCargoReader : DataReaderWrapper
    {
        private enum CostCenterReportStempParCargoReaderEnum
        {
            ansatt_nr,
            dato,
            jobb_nr,
            stemp_par_inntid,
            stemp_par_uttid,
            SortingField1,  
            SortingField2,
            SortingField3,
            SortingField4,
            SortingField5
        }
        public CostCenterReportStempParCargoReader(IDataReader reader) : base(reader, typeof(CostCenterReportStempParCargoReaderEnum))
        {
        }

        public long     AnsattNr                  { get { return DataHelper.Null2LongMin(       dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.ansatt_nr]]); } }
        public DateTime Dato                      { get { return DataHelper.Null2EmptyDateTime( dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.dato]]); } }
        public long     JobbNr                    { get { return DataHelper.Null2LongMin(       dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.jobb_nr]]); } }
        public DateTime StempParInntid            { get { return DataHelper.Null2EmptyDateTime( dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.stemp_par_inntid]]); } }
        public DateTime StempParUttid             { get { return DataHelper.Null2EmptyDateTime( dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.stemp_par_uttid]]); } }
        public String   SortingField1             { get { return DataHelper.Null2EmptyString(   dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.SortingField1]]); } }
        public String   SortingField2             { get { return DataHelper.Null2EmptyString(   dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.SortingField2]]); } }
        public String   SortingField3             { get { return DataHelper.Null2EmptyString(   dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.SortingField3]]); } }
        public String   SortingField4             { get { return DataHelper.Null2EmptyString(   dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.SortingField4]]); } }
        public String   SortingField5             { get { return DataHelper.Null2EmptyString(   dataReader[indexArray[(int)CostCenterReportStempParCargoReaderEnum.SortingField5]]); } }

    }
}
