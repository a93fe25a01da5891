/*
 * Exposes one row of a cost-center export result set as typed properties. The enum lists the
 * columns and is handed to the base DataReaderWrapper. Each getter resolves its column through
 * indexArray by enum ordinal before converting the raw value. The class holds no state beyond the
 * wrapped reader, so every property reflects the row the reader currently sits on.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
    internal class CostCenterVariousExportReader : DataReaderWrapper
    {
        /// <summary>
        /// Members carry the column-style names while properties use English ones: for example
        /// ks_v_data_nr feeds CostCenterId, ks_v_nivaa_nr feeds CostCenterLevel and ks_v_ks_id
        /// feeds CostCenterJobId.
        /// </summary>
        enum CostCenterVariousExportReaderEnum
        {
            position_id,
            ansatt_lonnsnummer,
            firma_nr, 
            avdeling_nr, 
            avdeling_nr_alfa, 
            dato, 
            lonnart, 
            korrigert_resultat, 
            ks_v_data_nr, 
            ks_v_nivaa_nr, 
            ks_v_ks_id, 
            korrigert_resultat_dager,           
            stillingskategori_nr, 
            ansatt_person_nr,
            exportResultOption,
            external_employee_id,
            uke_nr,
            birth_date,
            category_count_for_wage_type,
            external_position_id,
            position_correlation_id
        }

        public CostCenterVariousExportReader(IDataReader reader) : base(reader, typeof(CostCenterVariousExportReaderEnum)) { }

        public string ExternalPositionId { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.external_position_id]]); } }
        public long PositionId { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.position_id]]); } }
        public string EmployeeWageNr { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.ansatt_lonnsnummer]]); } }
        public int FirmID { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.firma_nr]]); } }
        public int DepartmentID { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.avdeling_nr]]); } }
        public string DepartmentAlfaID { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.avdeling_nr_alfa]]); } }
        public DateTime Date { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.dato]]); } }
        public string WageType { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.lonnart]]); } }
        public Double Result { get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.korrigert_resultat]]); } }
        public string CostCenterId { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.ks_v_data_nr]]); } }
        public double ResultInDays { get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.korrigert_resultat_dager]]); } }
        public int JobCategoryId { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.stillingskategori_nr]]); } }

        public int CostCenterLevel { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.ks_v_nivaa_nr]]); } }
        public int CostCenterJobId { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.ks_v_ks_id]]); } }

        public long EmployeePersonNumber { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.ansatt_person_nr]]); } }
        /// <summary>
        /// The stored integer is cast directly to ExportResultIn with no range check, so a number
        /// with no matching enum member still comes back as that enum value. A null goes through
        /// Null2IntMin first and is cast the same way.
        /// </summary>
        public Cargo.Integration.ExportResultIn ExportResultOption { get { return (Cargo.Integration.ExportResultIn)DataHelper.Null2IntMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.exportResultOption]]); } }
        public long ExternalEmployeeId { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.external_employee_id]]); } }
        /// <summary>
        /// This getter uses Convert.ToString rather than a DataHelper helper, so a DBNull becomes
        /// an empty string and a numeric week number becomes its text, e.g. 7 becomes "7".
        /// </summary>
        public string WeekNr { get { return Convert.ToString(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.uke_nr]]); } }
        /// <summary>
        /// Unlike Date, the birth date is nullable, so a missing value can reach callers as null
        /// instead of going through Null2EmptyDateTime.
        /// </summary>
        public DateTime? EmployeeDateOfBirth { get { return DataHelper.Null2NullableDateTime(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.birth_date]]); } } 
        public int CategoryCountForWageType { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.category_count_for_wage_type]]); } }
        public string CorrelationId { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CostCenterVariousExportReaderEnum.position_correlation_id]]); } }
    }
}
