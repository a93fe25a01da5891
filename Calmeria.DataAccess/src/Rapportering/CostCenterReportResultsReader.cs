using System;
#if !APPSCONST_COREDLL
#endif
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Rapportering
{
    public class CostCenterReportResultsReader : DataReaderWrapper
    {
        private enum CostCenterReportResultsReaderEnum
        { 
            AnsattNr,
            ExternalEmployeeId,
            AnsattNavn,
            Dato,
            KategoriNr,
            JobbNr,
            KorrigertResultat,
            KorrigertResultatMin,
            DagligResultatResultatMin,
            DagligResultatResultat,
            KorrigertResultatDager,
            DagligResultatDager,
            AnsattDatoPskjema,
            AnsattDatoSisteOtKode,
            KategoriNavn,
            KategoriDager,
            SortingField1,
            SortingField2,
            SortingField3,
            SortingField4,
            SortingField5
        }

        public CostCenterReportResultsReader(IDataReader reader) : base(reader, typeof(CostCenterReportResultsReaderEnum))
        {
        }

        public long AnsattNr                     { get { return DataHelper.Null2LongMin(   dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.AnsattNr                  ]]); } }
        public long ExternalEmployeeId           { get { return DataHelper.Null2LongMin(   dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.ExternalEmployeeId        ]]); } }
        public string AnsattNavn                 { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.AnsattNavn               ]]); } }
        public DateTime Dato                     { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.Dato                   ]]); } }
        public int KategoriNr                    { get { return DataHelper.Null2IntMin(    dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.KategoriNr               ]]); } }
        public long JobbNr                       { get { return DataHelper.Null2LongMin(   dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.JobbNr                  ]]); } }
        public double KorrigertResultat          { get { return DataHelper.Null2doubleMin( dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.KorrigertResultat       ]]); } }
        public double KorrigertResultatMin       { get { return DataHelper.Null2doubleMin( dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.KorrigertResultatMin    ]]); } }
        public int DagligResultatResultatMin     { get { return DataHelper.Null2IntMin(    dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.DagligResultatResultatMin ]]); } }
        public double DagligResultatResultat     { get { return DataHelper.Null2doubleMin( dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.DagligResultatResultat  ]]); } }
        public double KorrigertResultatDager     { get { return DataHelper.Null2doubleMin( dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.KorrigertResultatDager  ]]); } }
        public double DagligResultatDager        { get { return DataHelper.Null2doubleMin( dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.DagligResultatDager     ]]); } }
        public int AnsattDatoPskjema             { get { return DataHelper.Null2IntMin(    dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.AnsattDatoPskjema          ]]); } }
        public int AnsattDatoSisteOtKode         { get { return DataHelper.Null2IntMin(    dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.AnsattDatoSisteOtKode      ]]); } }
        public string KategoriNavn               { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.KategoriNavn            ]]); } }
        public int KategoriDager                 { get { return DataHelper.Null2IntMin(    dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.KategoriDager             ]]); } }
        public String SortingField1              { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.SortingField1        ]]); } }
        public String SortingField2              { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.SortingField2        ]]); } }
        public String SortingField3              { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.SortingField3        ]]); } }
        public String SortingField4              { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.SortingField4        ]]); } }
        public String SortingField5              { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterReportResultsReaderEnum.SortingField5        ]]); } }
        
    }
}
