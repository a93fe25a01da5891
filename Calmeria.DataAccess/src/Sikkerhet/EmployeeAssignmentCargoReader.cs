/*
 * Gives typed access to the current row of an IDataReader that holds employee and position data.
 * The constructor passes the reader and the private column enum to DataReaderWrapper. Each
 * property finds its column position in indexArray by the enum member's ordinal, reads that value
 * from dataReader and converts it with a DataHelper function suited to its type. Values come from
 * whichever row the reader is on, so callers advance it with Read before they use the properties.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Sikkerhet
{
	/// <summary>
	/// No property keeps a copy of its value: each one reads from the wrapped reader when it is
	/// called, so a value read after the next Read belongs to the new row.
	/// </summary>
	public class EmployeeAssignmentCargoReader : DataReaderWrapper
	{
		/// <summary>
		/// Each of the 34 members is read by exactly one property below, and always as an ordinal
		/// index into indexArray.
		/// </summary>
		enum EmployeeAssignmentCargoReaderEnum
		{
			employee_id,
			ansatt_lonnsnummer,
			external_employee_id,
			ansatt_nr,
			avdeling_nr,
			ansatt_fornavn,
			ansatt_etternavn,
			ansatt_kort,
			epostadresse,
			prosjektoppsett_id,
			ansatt_fra_dato,
			ansatt_til_dato,
			ansatt_fodsels_dato,
			firma_nr,
			ansatt_fast_jobb,
			description,
			ansatt_person_nr,
			ansatt_oppsettID,
			phone,
			employee_start_date,
			employee_end_date,
			lonnsarttabell_nr,
			hourly_wage,
			pfelt1_nr,
			pfelt2_nr,
			pfelt3_nr,
			pfelt4_nr,
			pfelt5_nr,
			external_position_id,
			position_correlation_id,
            deleted,
            WorkingPercentage,
            read_only,
            primary_position
		};

		/// <summary>
		/// The enum type goes to the base class along with the reader, and indexArray, which every
		/// getter uses, is indexed by that enum's ordinals.
		/// </summary>
		public EmployeeAssignmentCargoReader(IDataReader reader)
			: base(reader, typeof(EmployeeAssignmentCargoReaderEnum))
		{
		}

		/// <summary>
		/// This getter converts with Null2NullString, as CorrelationId does. Every other string
		/// getter in this class uses Null2EmptyString, so these two are converted differently from
		/// the rest.
		/// </summary>
		public string ExternalPositionId
		{
			get
			{
				return DataHelper.Null2NullString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.external_position_id]]);
			}
		}

        /// <summary>
        /// FirstName, Email and LastName read ansatt_fornavn, epostadresse and ansatt_etternavn
        /// through Null2EmptyString.
        /// </summary>
        public string FirstName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_fornavn]]); } }
        public string Email { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.epostadresse]]); } }
        public string LastName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_etternavn]]); } }
        /// <summary>
        /// Integer and long identifiers go through Null2IntMin or Null2LongMin, depending on the
        /// property's type. EmployeeId reads employee_id, while PositionId further down reads
        /// ansatt_nr, so the two come from different columns.
        /// </summary>
        public int EmployeeId { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.employee_id]]); } }
        public long WageGroupId { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.lonnsarttabell_nr]]); } }
        public string SalaryId { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_lonnsnummer]]); } }
        public long ExternalEmployeeId { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.external_employee_id]]); } }
        public long PositionId { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_nr]]); } }
        public int DepartmentNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.avdeling_nr]]); } }
        public long PositionsCardNr { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_kort]]); } }
        public int CompanyNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.firma_nr]]); } }
        public int ProjectSetupId { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.prosjektoppsett_id]]); } }
        /// <summary>
        /// DefaultJob reads ansatt_fast_jobb as an int through Null2IntMin, not through Int2bool.
        /// </summary>
        public int DefaultJob { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_fast_jobb]]); } }
        /// <summary>
        /// Every DateTime getter converts through Null2EmptyDateTime. PositionStartDate and
        /// PositionsEndDate come from ansatt_fra_dato and ansatt_til_dato, which are separate
        /// columns from employee_start_date and employee_end_date.
        /// </summary>
        public System.DateTime PositionStartDate { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_fra_dato]]); } }
        public System.DateTime PositionsEndDate { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_til_dato]]); } }
        public System.DateTime EmployeesBirthday { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_fodsels_dato]]); } }
        public string Description { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.description]]); } }
        /// <summary>
        /// IsDeleted, ReadOnly and IsPrimaryPosition are the only getters here that use Int2bool.
        /// </summary>
        public bool IsDeleted => DataHelper.Int2bool(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.deleted]]);
        public bool ReadOnly => DataHelper.Int2bool(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.read_only]]);
        public bool IsPrimaryPosition => DataHelper.Int2bool(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.primary_position]]);
        public long SocialSecurityNumber { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_person_nr]]); } }
        public int PositionsApplicationSetupId { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.ansatt_oppsettID]]); } }
        public string Phone { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.phone]]); } }
        public System.DateTime EmployeeStartDate { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.employee_start_date]]); } }
        public System.DateTime EmployeeEndDate { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.employee_end_date]]); } }
        /// <summary>
        /// HourlyWage and WorkingPercentage are the two double values, and both convert with
        /// Null2doubleMin.
        /// </summary>
        public double HourlyWage { get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.hourly_wage]]); } }
        /// <summary>
        /// The five Pfield getters return text from pfelt1_nr through pfelt5_nr, even though their
        /// names end in Nr.
        /// </summary>
        public string Pfield1Nr { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.pfelt1_nr]]); } }
        public string Pfield2Nr { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.pfelt2_nr]]); } }
        public string Pfield3Nr { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.pfelt3_nr]]); } }
        public string Pfield4Nr { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.pfelt4_nr]]); } }
        public string PField5Nr { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.pfelt5_nr]]); } }

        public string CorrelationId { get { return DataHelper.Null2NullString(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.position_correlation_id]]); } }
        public double WorkingPercentage
        {
            // The enum member used here is spelled WorkingPercentage, not lower case like most
            // others, and the getter indexes with it in the same way.
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)EmployeeAssignmentCargoReaderEnum.WorkingPercentage]]); }
        }


    }
}
