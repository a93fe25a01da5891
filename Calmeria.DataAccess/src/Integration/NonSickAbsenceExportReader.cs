/*
 * Presents one row of a non-sick absence export query as typed, read-only properties over an
 * IDataReader. The constructor passes the reader and the private column enum to DataReaderWrapper.
 * Every getter then takes the indexArray entry at its enum member's position as a column ordinal,
 * reads that column from the reader's current row and converts it through a DataHelper method.
 * Nothing is cached, so each property reflects whatever row the caller last moved to with Read.
 */
using System;
using System.Data;
using Calmeria.Cargo.Integration;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
	internal class NonSickAbsenceExportReader : DataReaderWrapper
	{
		/// <summary>
		/// Each member's integer value is the indexArray slot its getter reads, so a new column
		/// needs both a member here and a getter that casts that member. The enum is private, so
		/// its slots mean nothing to the other export readers.
		/// </summary>
		private enum NonSickAbsenceExportReaderEnum
		{
			position_id, ansatt_lonnsnummer, firma_nr, avdeling_nr, avdeling_nr_alfa, dato
			, korrigert_resultat, korrigert_resultat_dager, lonnart
			, kategori_dager, stillingskategori_nr, ansatt_person_nr, exportResultOption
			, kategori_nr, external_employee_id, ansatt_dato_mskjema, birth_date, external_position_id
			, position_correlation_id
		}

		/// <summary>
		/// Reads nothing itself; callers must call Read on the reader and get true before touching
		/// any property, because column access on an IDataReader is only valid on a current row.
		/// </summary>
		public NonSickAbsenceExportReader(IDataReader reader)
			: base(reader, typeof(NonSickAbsenceExportReaderEnum))
		{}

		public string ExternalPositionId
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.external_position_id]]);
			}
		}
		public long PositionId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.position_id]]);
			}
		}
		public string EmployeeWageNr
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.ansatt_lonnsnummer]]);
			}
		}
		public int FirmId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.firma_nr]]);
			}
		}
		public int DepartmentId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.avdeling_nr]]);
			}
		}
		public string DepartmentAlfaId
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.avdeling_nr_alfa]]);
			}
		}
		public DateTime Date
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.dato]]);
			}
		}
		public double ResultInHours
		{
			get
			{
				return DataHelper.Null2doubleMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.korrigert_resultat]]);
			}
		}
		public double ResultInDays
		{
			get
			{
				return DataHelper.Null2doubleMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.korrigert_resultat_dager]]);
			}
		}
		public string Lonnart
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.lonnart]]);
			}
		}
		public int CategoryType
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.kategori_dager]]);
			}
		}
		public int JobCategoryId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.stillingskategori_nr]]);
			}
		}
		public long EmployeePersonNumber
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.ansatt_person_nr]]);
			}
		}
		public ExportResultIn ExportResultOption
		{
			get
			{
				// The integer is cast straight to ExportResultIn, and C# enum casts do no range
				// check, so a value outside the declared members comes back as an undefined enum
				// value instead of throwing.
				return (ExportResultIn)DataHelper.Null2IntMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.exportResultOption]]);
			}
		}
		public long ExternalEmployeeId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.external_employee_id]]);
			}
		}
		public int Fravaerskode
		{
			get
			{
				// Fravaerskode reads the kategori_nr column, while CategoryType reads the separate
				// kategori_dager column.
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.kategori_nr]]);
			}
		}
		public int MSkjema
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.ansatt_dato_mskjema]]);
			}
		}

        /// <summary>
        /// Unlike Date, this returns a Nullable, so callers have to check HasValue before using the
        /// birth date.
        /// </summary>
        public Nullable<DateTime> EmployeeDateOfBirth
        {
            get
            {
                return DataHelper.Null2NullableDateTime(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.birth_date]]);
            }
        }
        public string CorrelationId
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)NonSickAbsenceExportReaderEnum.position_correlation_id]]);
            }
        }
    }
}
