/*
 * Reads rows of a mustering export result set into typed values, one property per column. The
 * private enum fixes each column's slot, and each getter takes that slot from indexArray and
 * converts the current row's value with a DataHelper routine. WeekNr is the exception and uses
 * Convert.ToString instead. The class is internal to this assembly.
 */
using System;
using System.Data;
using Calmeria.Cargo.Integration;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
    internal class MusteringVariousExportReader : DataReaderWrapper
    {
        /// <summary>
        /// Seventeen members valued 0 to 16; the values are used directly as indexes into
        /// indexArray, so a new column needs a member here and a property that reads it.
        /// </summary>
        private enum MusteringVariousExportReaderEnum
        {
            position_id = 0,
            ansatt_lonnsnummer = 1,
            firma_nr = 2,
            avdeling_nr = 3,
            avdeling_nr_alfa = 4,
            dato = 5,
            lonnart = 6,
            korrigert_resultat = 7,
            korrigert_resultat_dager = 8,
            stillingskategori_nr = 9,
            ansatt_person_nr = 10,
            exportResultOption = 11,
            external_employee_id = 12,
            uke_nr = 13,
            birth_date = 14,
            external_position_id = 15,
            position_correlation_id = 16
        }

        public MusteringVariousExportReader(IDataReader reader) : base(reader, typeof(MusteringVariousExportReaderEnum))
        {
        }

        /// <summary>
        /// Read with Null2EmptyString like the other text columns in this reader, whereas
        /// IntegrationAbsenceImportReader uses Null2NullString for its text.
        /// </summary>
        public string ExternalPositionId
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.external_position_id]]);
            }
        }

        public long PositionId
        {
            get 
            {
                return DataHelper.Null2LongMin(this.dataReader[indexArray[(int)MusteringVariousExportReaderEnum.position_id]]);
            }
        }
        
        /// <summary>
        /// EmployeeWageNr reads ansatt_lonnsnummer as text, while EmployeePersonNumber reads
        /// ansatt_person_nr as a long.
        /// </summary>
        public string EmployeeWageNr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.ansatt_lonnsnummer]]);
            }
        }        
        
        public int FirmId
        {
            get 
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.firma_nr]]);
            }
        }

        public int DepartmentId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.avdeling_nr]]);
            }
        }

        /// <summary>
        /// DepartmentAlfaId reads avdeling_nr_alfa as text, alongside the numeric DepartmentId from
        /// avdeling_nr.
        /// </summary>
        public string DepartmentAlfaId
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.avdeling_nr_alfa]]);
            }
        }

        public DateTime Date
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.dato]]);
            }
        }

        public String WageType
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.lonnart]]);
            }
        }

        /// <summary>
        /// Result and ResultInDays read two separate columns, korrigert_resultat and
        /// korrigert_resultat_dager, both as doubles.
        /// </summary>
        public double Result
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.korrigert_resultat]]);
            }
        }

        public double ResultInDays
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.korrigert_resultat_dager]]);
            }
        }

        public int JobCategoryId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.stillingskategori_nr]]);
            }
        }

        public long EmployeePersonNumber
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.ansatt_person_nr]]);
            }
        }

        public ExportResultIn ExportResultOption
        {
            get
            {
                // The cast does not check that the number is a defined ExportResultIn member, so
                // any stored int becomes an enum value; for example, 7 yields (ExportResultIn)7
                // even if no member has that value.
                return (ExportResultIn)DataHelper.Null2IntMin(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.exportResultOption]]);
            }
        }

        public long ExternalEmployeeId
        {
            get 
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)MusteringVariousExportReaderEnum.external_employee_id]]);
            }
        }

        public string WeekNr
        {
            get
            {
                // Convert.ToString turns any column type into text, such as 42 into "42", and
                // turns DBNull into an empty string rather than throwing.
                return Convert.ToString(dataReader[indexArray[(int) MusteringVariousExportReaderEnum.uke_nr]]);
            }
        }

        public DateTime? EmployeeDateOfBirth
        {
            get
            {
                // Returns DateTime? rather than DateTime, unlike Date.
                return DataHelper.Null2NullableDateTime(dataReader[indexArray[(int) MusteringVariousExportReaderEnum.birth_date]]);
            }
        }

        public string CorrelationId
        {
            get
            {
                // Reads position_correlation_id, the last enum member.
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int) MusteringVariousExportReaderEnum.position_correlation_id]]);
            }
        }
    }
}
