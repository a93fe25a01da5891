using System;
#if !APPSCONST_COREDLL
#endif
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Rapportering
{
    public class CostCenterReportCorrectionsCargoReader : DataReaderWrapper
    {
        private enum CostCenterReportCorrectionsCargoReaderEnum
        {
            ansatt_nr,
            dato,
            jobb_nr,
            kategori_nr,
            bruker_id,
            resultat_korreksjon_verdi,
            resultat_korreksjon_opprettet,
            korreksjon_type_nr,
            resultat_korreksjon_grunn,
            SortingField1,  
            SortingField2,
            SortingField3,
            SortingField4,
            SortingField5
        }

        public CostCenterReportCorrectionsCargoReader(IDataReader reader) : base(reader, typeof(CostCenterReportCorrectionsCargoReaderEnum))
        {
            
        }

        public long AnsattNr                      { get { return DataHelper.Null2LongMin   (dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.ansatt_nr                     ]]); } }
        public DateTime Dato                      { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.dato                          ]]); } }
        public DateTime KorreksjonOpprettet       { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.resultat_korreksjon_opprettet]]); } }
        public int KategoriNr                     { get { return DataHelper.Null2IntMin(       dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.kategori_nr                  ]]); } }
        public long JobbNr                        { get { return DataHelper.Null2LongMin   (dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.jobb_nr                     ]]); } }
        public string BrukerId                    { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.bruker_id                   ]]); } }
        public string Aarsak                      { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.resultat_korreksjon_grunn]]); } }
        public int KorreksjonTypeNr               { get { return DataHelper.Null2IntMin(       dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.korreksjon_type_nr           ]]); } }
        public Double Korreksjonverdi             { get { return DataHelper.Null2doubleMin(    dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.resultat_korreksjon_verdi    ]]); } }
        public String SortingField1               { get { return DataHelper.Null2EmptyString(  dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.SortingField1                 ]]); } }
        public String SortingField2               { get { return DataHelper.Null2EmptyString(  dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.SortingField2]                 ]); } }
        public String SortingField3               { get { return DataHelper.Null2EmptyString(  dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.SortingField3]                 ]); } }
        public String SortingField4               { get { return DataHelper.Null2EmptyString(  dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.SortingField4]                 ]); } }
        public String SortingField5               { get { return DataHelper.Null2EmptyString(  dataReader[indexArray[(int)CostCenterReportCorrectionsCargoReaderEnum.SortingField5]                 ]); } }
        
    }
}
