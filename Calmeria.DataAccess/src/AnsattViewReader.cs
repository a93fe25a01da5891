/*
 * Gives typed access, by property name, to one row of an employee and position result set, so
 * callers never handle column indexes or raw objects. The constructor passes the reader and the
 * type of the private column enum to DataReaderWrapper. Each property takes its enum member's
 * ordinal, looks up that slot in indexArray, reads dataReader at the position found and passes the
 * raw value through a DataHelper converter chosen for the column's type. Properties read whatever
 * row the underlying reader is on, so their values change as that reader moves.
 */
using SupportLibrary.Data;
using System;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// The dataReader and indexArray fields read by every property come from DataReaderWrapper;
	/// this class adds no state of its own.
	/// </summary>
	public class AnsattViewReader : DataReaderWrapper
	{
		/// <summary>
		/// Has one member per column this reader knows. The base receives this enum's type, and
		/// each member's place in the declaration is the ordinal used to index indexArray.
		/// Inserting or reordering members shifts the ordinals of later members, but properties
		/// name members rather than numbers, so they follow the change.
		/// </summary>
		private enum AnsattViewReaderEnum
		{
			external_employee_id,
			position_correlation_id,
			external_position_id,
			ansatt_nr,
			firma_nr,
			avdeling_nr,
			adgangsgruppe_nr,
			lonnsarttabell_nr,
			pfelt1_nr,
			pfelt2_nr,
			pfelt3_nr,
			pfelt4_nr,
			pfelt5_nr,
			ansatt_navn,
			ansatt_fornavn,
			ansatt_etternavn,
			ansatt_kort,
			ansatt_lonnsnummer,
			ansatt_kjonn,
			ansatt_deltidsProsent,
			ansatt_ferie_dager,
			ansatt_mailbox_nr,
			ansatt_pin_kode,
			ansatt_fra_dato,
			ansatt_til_dato,
			ansatt_fodsels_dato,
			tildelt_antall_brukere,
			stillingskategori_nr,
			ansatt_ferie_oppr,
			ansatt_signatur,
			ansatt_person_nr,
			ansatt_ferie_tatt,
			ansatt_ferie_rett_til,
			ansatt_mailbox_dato,
			logginn_brukernavn,
			ansatt_kan_ferdigmelde,
			ansatt_kostnadsted,
			ansatt_opl_nr,
			ansatt_oppdeling,
			ansatt_mailbox_sendtav,
			ansatt_sist_endret,
			ansatt_sist_endret_av,
			ansatt_fast_jobb,
			ansatt_ferie_dager_timer,
			ansatt_arbdager_per_uke,
			ansatt_lege_Bevis,
			ansatt_ot_disp_timer,
			ansatt_ot_disp_grense,
			ans_ansatt_nr,
			ansatt_maks_sykbarn,
			ansatt_egn_sperret_tildato,
			ansatt_ferie_rett_til_ifjor,
			ansatt_skiftarbeider,
			ansatt_ksted_type,
			ansatt_var_default,
			logginn_passord,
			ansatt_oppsettID,
			melde_antall_vrak,
			ferie_overfort_aar,
			epostadresse,
			prosjektoppsett_id,
			wintidoffice,
			mintidmobile,
			manager_ansatt_nr,
			employee_id,
			position_id,
			description,
			vacation_allowance_without_pay,
			vacation_without_pay_balance,
			phone,
			employee_start_date,
			employee_end_date,
			hourly_wage,
		}

		// constructors
		public AnsattViewReader(IDataReader reader)
			: base(reader, typeof(AnsattViewReaderEnum))
		{
		}

		public long ExternalEmployeeId { get { return DataHelper.Null2LongMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.external_employee_id])]); } }
		/// <summary>
		/// PositionCorrelationId and ExternalPositionId use Null2NullString, while every other
		/// string property here uses Null2EmptyString. Callers of these two get a different null
		/// converter from the rest.
		/// </summary>
		public string PositionCorrelationId { get { return DataHelper.Null2NullString(dataReader[(indexArray[(int)AnsattViewReaderEnum.position_correlation_id])]); } }
		public string ExternalPositionId { get { return DataHelper.Null2NullString(dataReader[(indexArray[(int)AnsattViewReaderEnum.external_position_id])]); } }
		public long AnsattNr { get { return DataHelper.Null2LongMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_nr])]); } }
		/// <summary>
		/// VacationTransferYear reads ferie_overfort_aar, which sits far down the enum. Lookup goes
		/// by member, so property order need not follow column order.
		/// </summary>
		public int VacationTransferYear { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ferie_overfort_aar])]); } }
		public int CompanyId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.firma_nr])]); } }
		public int DepartmentId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.avdeling_nr])]); } }
		public int SetupId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_oppsettID])]); } }
		public int CostCenterType { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_ksted_type])]); } }
		public int DefaultJobSelection { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_fast_jobb])]); } }
		public int CostCenterId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_kostnadsted])]); } }
		public string Email { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.epostadresse])]); } }

		/// <summary>
		/// The five PField ids are read as strings through Null2EmptyString, not as ints, although
		/// their column names end in _nr.
		/// </summary>
		public string PField1Id { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.pfelt1_nr])]); } }
		public string PField2Id { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.pfelt2_nr])]); } }
		public string PField3Id { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.pfelt3_nr])]); } }
		public string PField4Id { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.pfelt4_nr])]); } }
		public string PField5Id { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.pfelt5_nr])]); } }

		public int AccessGroupId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.adgangsgruppe_nr])]); } }
		public int SalaryTableId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.lonnsarttabell_nr])]); } }
		/// <summary>
		/// Name, FirstName and LastName read three separate columns; nothing here builds one from
		/// the others.
		/// </summary>
		public string Name { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_navn])]); } }

		public string FirstName { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_fornavn])]); } }
		public string LastName { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_etternavn])]); } }
		public long CardNumber { get { return DataHelper.Null2LongMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_kort])]); } }
		public string SalaryId { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_lonnsnummer])]); } }
		/// <summary>
		/// The int from Null2IntMin is cast straight to GenderEnum. C# does not check enum casts,
		/// so any stored value, including whatever the helper returns for null, comes back as a
		/// GenderEnum even if no member has that value.
		/// </summary>
		public GenderEnum Gender { get { return (GenderEnum)DataHelper.Null2IntMin((dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_kjonn])])); } }
		/// <summary>
		/// Percentages, vacation balances and wages are doubles read through Null2doubleMin.
		/// EmployeeHolidayTransferReader reads some vacation columns through Null2doubleZero
		/// instead.
		/// </summary>
		public double WorkingPercentage { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_deltidsProsent])]); } }
		public double VacationRemaining { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_ferie_dager])]); } }
		public string MailboxNr { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_mailbox_nr])]); } }
		public int PinCode { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_pin_kode])]); } }
		/// <summary>
		/// PositionStartDate and BirthDate go through Null2EmptyDateTime1900, while every other
		/// date property here uses Null2EmptyDateTime, so null dates are converted differently for
		/// these two.
		/// </summary>
		public DateTime PositionStartDate { get { return DataHelper.Null2EmptyDateTime1900(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_fra_dato])]); } }
		public DateTime PositionEndDate { get { return DataHelper.Null2EmptyDateTime(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_til_dato])]); } }
		public DateTime BirthDate { get { return DataHelper.Null2EmptyDateTime1900(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_fodsels_dato])]); } }
		public int NumberOfUsersAssigned { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.tildelt_antall_brukere])]); } }
		public int PositionCategoryId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.stillingskategori_nr])]); } }
		public double VacationAllowanceOriginal { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_ferie_oppr])]); } }
		public string Initials { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_signatur])]); } }
		public long SocialSecurityNumber { get { return DataHelper.Null2LongMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_person_nr])]); } }
		public double VacationTaken { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_ferie_tatt])]); } }
		public double VacationAllowanceCurrent { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_ferie_rett_til])]); } }
		public DateTime MailboxDato { get { return DataHelper.Null2EmptyDateTime(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_mailbox_dato])]); } }
		public string UserName { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.logginn_brukernavn])]); } }
		/// <summary>
		/// Flag columns go through Int2bool rather than a Null2 helper; CanFinishJob,
		/// IsWorkingShift, WintidOffice and MintidMobile are all read this way.
		/// </summary>
		public bool CanFinishJob { get { return DataHelper.Int2bool(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_kan_ferdigmelde])]); } }
		public string OplNr { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_opl_nr])]); } }
		public int Oppdeling { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_oppdeling])]); } }
		public string MailboxSentBy { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_mailbox_sendtav])]); } }
		public DateTime PositionLastChangedDate { get { return DataHelper.Null2EmptyDateTime(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_sist_endret])]); } }
		public string PositionLastChangedBy { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_sist_endret_av])]); } }
		public int VacationCountedInDays { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_ferie_dager_timer])]); } }
		public double SweWorkingDaysPerWeek { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_arbdager_per_uke])]); } }
		public int SweDaysBeforeDoctorNotice { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_lege_Bevis])]); } }
		public int SweOvertimeAvailableHours { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_ot_disp_timer])]); } }
		public int SweOvertimeHoursLimit { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_ot_disp_grense])]); } }
		/// <summary>
		/// AnsAnsattNr reads ans_ansatt_nr, a column separate from the ansatt_nr behind AnsattNr.
		/// </summary>
		public long AnsAnsattNr { get { return DataHelper.Null2LongMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ans_ansatt_nr])]); } }
		public double MaxSickChild { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_maks_sykbarn])]); } }
		public DateTime SelfDeclaredSuspendedUntilDate { get { return DataHelper.Null2EmptyDateTime(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_egn_sperret_tildato])]); } }
		public double VacationAllowanceLastYear { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_ferie_rett_til_ifjor])]); } }
		public bool IsWorkingShift { get { return DataHelper.Int2bool(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_skiftarbeider])]); } }
		public int VarExtraDefaultType { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.ansatt_var_default])]); } }
		public string Password { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[(int)AnsattViewReaderEnum.logginn_passord])]); } }
		public int ProjectSetupId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.prosjektoppsett_id])]); } }
		public int CanEnterQtyDefects { get { return DataHelper.Null2IntMin(dataReader[(indexArray[(int)AnsattViewReaderEnum.melde_antall_vrak])]); } }
		/// <summary>
		/// From here on the ordinal comes from GetHashCode instead of an (int) cast. For an
		/// int-backed enum this returns the member's underlying value, so the indexArray slot is
		/// the same either way.
		/// </summary>
		public bool WintidOffice { get { return DataHelper.Int2bool(dataReader[(indexArray[AnsattViewReaderEnum.wintidoffice.GetHashCode()])]); } }
		public bool MintidMobile { get { return DataHelper.Int2bool(dataReader[(indexArray[AnsattViewReaderEnum.mintidmobile.GetHashCode()])]); } }
		/// <summary>
		/// ManagerEmployeeId and EmployeeId are read as int through Null2IntMin, while AnsattNr,
		/// AnsAnsattNr and PositionId are read as long.
		/// </summary>
		public int ManagerEmployeeId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[AnsattViewReaderEnum.manager_ansatt_nr.GetHashCode()])]); } }
		public int EmployeeId { get { return DataHelper.Null2IntMin(dataReader[(indexArray[AnsattViewReaderEnum.employee_id.GetHashCode()])]); } }
		/// <summary>
		/// PositionId reads position_id, which is separate from the ansatt_nr column behind
		/// AnsattNr. The delete methods in AnsattSqlDB match their positionId argument against
		/// ansatt_nr-style columns.
		/// </summary>
		public long PositionId { get { return DataHelper.Null2LongMin(dataReader[(indexArray[AnsattViewReaderEnum.position_id.GetHashCode()])]); } }
		public string Description { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[AnsattViewReaderEnum.description.GetHashCode()])]); } }
		public double VacationAllowanceWithoutPay { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[AnsattViewReaderEnum.vacation_allowance_without_pay.GetHashCode()])]); } }
		public double VacationWithoutPayBalance { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[AnsattViewReaderEnum.vacation_without_pay_balance.GetHashCode()])]); } }
		public string Phone { get { return DataHelper.Null2EmptyString(dataReader[(indexArray[AnsattViewReaderEnum.phone.GetHashCode()])]); } }
		public DateTime EmployeeStartDate { get { return DataHelper.Null2EmptyDateTime(dataReader[(indexArray[AnsattViewReaderEnum.employee_start_date.GetHashCode()])]); } }
		public DateTime EmployeeEndDate { get { return DataHelper.Null2EmptyDateTime(dataReader[(indexArray[AnsattViewReaderEnum.employee_end_date.GetHashCode()])]); } }
		public double HourlyWage { get { return DataHelper.Null2doubleMin(dataReader[(indexArray[AnsattViewReaderEnum.hourly_wage.GetHashCode()])]); } }
	}
}
