/*
 * Presents one row of a production-various export query as typed, read-only properties over an
 * IDataReader, in the same way as the other export readers. The base DataReaderWrapper is given
 * the reader and the private column enum. Each getter reads the column whose ordinal sits in
 * indexArray at its enum member's position, then converts it with a DataHelper method or Convert.
 * Values come from the reader's current row on every access, so the caller drives the row with
 * Read and must have a row before reading any property.
 */
using System;
using System.Data;
using Calmeria.Cargo.Integration;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
	internal class ProductionVariousExportReader : DataReaderWrapper
	{
		/// <summary>
		/// Member values are indexArray slots private to this reader. Here lonnart comes before
		/// korrigert_resultat, the reverse of the non-sick absence enum, which does not matter
		/// because each getter names its member rather than a position number.
		/// </summary>
		private enum ProductionVariousExportReaderEnum
		{
			position_id, ansatt_lonnsnummer, firma_nr, avdeling_nr, avdeling_nr_alfa, dato
			, lonnart, korrigert_resultat, jobb_nr, pfelt1_nr, pfelt2_nr
			, pfelt3_nr, pfelt4_nr, pfelt5_nr
			, korrigert_resultat_dager, stillingskategori_nr,  ansatt_person_nr, exportResultOption
			, FakturaTekst, antall, vrak
			, external_employee_id, uke_nr, birth_date, external_position_id, position_correlation_id
		}

		public ProductionVariousExportReader(IDataReader reader)
			: base(reader, typeof(ProductionVariousExportReaderEnum))
		{}

		public string ExternalPositionId
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.external_position_id]]);
			}
		}
		public long PositionId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.position_id]]);
			}
		}
		public string EmployeeWageNr
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.ansatt_lonnsnummer]]);
			}
		}
		public int FirmId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.firma_nr]]);
			}
		}
		public int DepartmentId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.avdeling_nr]]);
			}
		}
		public string DepartmentAlfaId
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.avdeling_nr_alfa]]);
			}
		}
		public DateTime Date
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.dato]]);
			}
		}
		public string WageType
		{
			get
			{
				// WageType reads the lonnart column, the same column the non-sick absence reader
				// exposes as Lonnart.
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.lonnart]]);
			}
		}
		public double Result
		{
			get
			{
				// Result reads korrigert_resultat and carries no hour or day suffix here; its day
				// counterpart is ResultInDays, read from korrigert_resultat_dager.
				return DataHelper.Null2doubleMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.korrigert_resultat]]);
			}
		}
		public long JobbNr
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.jobb_nr]]);
			}
		}
		public string PField1
		{
			get
			{
				// PField1 to PField5 each read their own pfelt1_nr to pfelt5_nr column as a
				// string, converted independently of the others.
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.pfelt1_nr]]);
			}
		}
		public string PField2
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.pfelt2_nr]]);
			}
		}
		public string PField3
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.pfelt3_nr]]);
			}
		}
		public string PField4
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.pfelt4_nr]]);
			}
		}
		public string PField5
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.pfelt5_nr]]);
			}
		}
		public double ResultInDays
		{
			get
			{
				return DataHelper.Null2doubleMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.korrigert_resultat_dager]]);
			}
		}
		public int JobCategoryId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.stillingskategori_nr]]);
			}
		}
		public long EmployeePersonNumber
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.ansatt_person_nr]]);
			}
		}
		public ExportResultIn ExportResultOption
		{
			get
			{
				// Cast without a range check, so an integer outside ExportResultIn's declared
				// members comes back as an undefined enum value rather than an error.
				return (ExportResultIn)DataHelper.Null2IntMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.exportResultOption]]);
			}
		}
		public string InvoiceText
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.FakturaTekst]]);
			}
		}
		public double Antall
		{
			get
			{
				return DataHelper.Null2doubleMin(DataHelper.Null2doubleMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.antall]]));
			}
		}
		public double Vrak
		{
			get
			{
				return DataHelper.Null2doubleMin(DataHelper.Null2doubleMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.vrak]]));
			}
		}
		public long ExternalEmployeeId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.external_employee_id]]);
			}
		}
		public string WeekNr
		{
			get
			{
				// Convert.ToString turns DBNull or null into an empty string and any other value
				// into its current-culture text, so a week number stored as 7 comes back as "7".
				return Convert.ToString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.uke_nr]]);
			}
		}

        /// <summary>
        /// Returns a Nullable, unlike Date, so a missing birth date has to be checked with HasValue
        /// before use.
        /// </summary>
        public Nullable<DateTime> EmployeeDateOfBirth
        {
            get
            {
                return DataHelper.Null2NullableDateTime(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.birth_date]]);
            }
        }

        public string CorrelationId
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportReaderEnum.position_correlation_id]]);
            }
        }
    }
}
