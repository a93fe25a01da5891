/*
 * Holds one employee position as a serializable, self-validating record with change tracking. Each
 * tracked setter compares the new value with the stored one and raises IsChanged only on a real
 * difference. The full constructors assign through those setters and then clear IsNew and
 * IsChanged, while the short constructors mark the object new and changed with PositionId -1.
 * Positions are built from, or refreshed by, an AnsattCargo through FromAnsattCargo and
 * UpdateEmployeePositionCargoFromAnsattCargo. A sentinel date from PublicConstants stands for an
 * open end date in every date helper, and validation attributes plus a self-validation method
 * check ranges and date order before GetAuditData feeds the audit log.
 */
namespace Calmeria.Cargo.Ansatt
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using Itenso.TimePeriod;
	using Microsoft.Practices.EnterpriseLibrary.Validation;
	using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
	using SupportLibrary;
	using SupportLibrary.Extensions;
	using SupportLibrary.SupportLib;
	using Calmeria.Cargo.AuditLog;
	using Calmeria.Cargo.Felles;

	/// <summary>
	/// Represents a position for an employee in WinTid.
	/// </summary>
	[Serializable]
	[HasSelfValidation]
	public class EmployeePositionCargo : IPersistable, IPfeltFromCargo, IAuditable
	{
		/// <summary>
		/// Gets or sets whether end date of the position should be updated when the employee's end date is cleared. Defaults to true. Should *only* be disabled for AD synching scenarios.
		/// </summary>
		public bool UpdateEndDateOnEmployeeEndDateClear { get; set; } = true;

		/// <summary>
		/// Backing field for PositionId, where -1 marks a position with no id yet; the constructors
		/// write it directly, bypassing the setter's once-only rule.
		/// </summary>
		private long _positionId;
		private string _externalPositionId;

		/// <summary>
		/// Full constructor taking the job selection as a raw short code that is stored unchanged.
		/// Values pass through the tracked setters, so the flags are reset further down to leave a
		/// loaded position marked as neither new nor changed.
		/// </summary>
		public EmployeePositionCargo(long positionId, string externalPositionId, string correlationId, bool isDeleted,
			long cardNumber, int accessGroupId, bool canEnterQuantityAndDefects, bool canFinishJob, int companyId, int costCenterId, short costCenterType,
			short defaultJobSelection, int departmentId, int employeeId, DateTime endDate, DateTime lastChangeDate, string lastChangedBy, int managerEmployeeId,
			string pfield1Id, string pfield2Id, string pfield3Id, string pfield4Id, string pfield5Id, int positionCategoryId, int projectSetupId, string salaryId,
			int salaryTableId, int setupId, DateTime startDate, int variableExtrasDefaultType, bool wintidofficeAccess, double workingPercentage, double hourlyWage,
			string description, bool isPrimaryPosition, PositionJobChoiceMethodEnum jobChoiceMethod, double weekWorkHours, bool updateEndDateOnEmployeeEndDateClear = true)
		{
			_positionId = positionId;
			_externalPositionId = externalPositionId;
			this.CorrelationId = correlationId;
			this.IsDeleted = isDeleted;
			this.CardNumber = cardNumber;
			this.AccessGroupId = accessGroupId;
			this.CanEnterQuantityAndDefects = canEnterQuantityAndDefects;
			this.CanFinishJob = canFinishJob;
			this.CompanyId = companyId;
			this.CostCenterId = costCenterId;
			this.CostCenterType = costCenterType;
			this.DefaultJobSelection = defaultJobSelection;
			this.DepartmentId = departmentId;
			this.EmployeeId = employeeId;
			this.EndDate = endDate;
			this.LastChangeDate = lastChangeDate;
			this.LastChangedBy = lastChangedBy;
			this.ManagerEmployeeId = managerEmployeeId;
			this.Pfield1Id = pfield1Id;
			this.Pfield2Id = pfield2Id;
			this.Pfield3Id = pfield3Id;
			this.Pfield4Id = pfield4Id;
			this.Pfield5Id = pfield5Id;
			this.PositionCategoryId = positionCategoryId;
			this.ProjectSetupId = projectSetupId;
			this.SalaryId = salaryId;
			this.SalaryTableId = salaryTableId;
			this.SetupId = setupId;
			this.StartDate = startDate;
			this.VariableExtrasDefaultType = variableExtrasDefaultType;
			this.WintidofficeAccess = wintidofficeAccess;
			this.WorkingPercentage = workingPercentage;
			this.HourlyWage = hourlyWage;
			this.Description = description;
			this.IsPrimaryPosition = isPrimaryPosition;
			this.JobChoiceMethod = jobChoiceMethod;
			// Clears the IsChanged that the setter calls above raised. It must stay after those
			// assignments or the object would look edited as soon as it is built.
			this.IsNew = false;
			this.IsChanged = false;
			this.UpdateEndDateOnEmployeeEndDateClear = updateEndDateOnEmployeeEndDateClear;
			this.WeekWorkHours = weekWorkHours;
		}

		/// <summary>
		/// Same as the constructor above except that the job selection arrives as an
		/// AnsattFastJobbStatusEnum and is translated into the short code by the
		/// DefaultJobSelectionStatus setter.
		/// </summary>
		public EmployeePositionCargo(long positionId, string externalPositionId, string correlationId, bool isDeleted,
			long cardNumber, int accessGroupId, bool canEnterQuantityAndDefects, bool canFinishJob, int companyId, int costCenterId, short costCenterType,
			AnsattFastJobbStatusEnum defaultJobSelectionStatus, int departmentId, int employeeId, DateTime endDate, DateTime lastChangeDate, string lastChangedBy, int managerEmployeeId,
			string pfield1Id, string pfield2Id, string pfield3Id, string pfield4Id, string pfield5Id, int positionCategoryId, int projectSetupId, string salaryId,
			int salaryTableId, int setupId, DateTime startDate, int variableExtrasDefaultType, bool wintidofficeAccess, double workingPercentage, double hourlyWage,
			string description, bool isPrimaryPosition, PositionJobChoiceMethodEnum jobChoiceMethod, double weekWorkHours, bool updateEndDateOnEmployeeEndDateClear = true)
		{
			_positionId = positionId;
			_externalPositionId = externalPositionId;
			this.CorrelationId = correlationId;
			this.IsDeleted = isDeleted;
			this.CardNumber = cardNumber;
			this.AccessGroupId = accessGroupId;
			this.CanEnterQuantityAndDefects = canEnterQuantityAndDefects;
			this.CanFinishJob = canFinishJob;
			this.CompanyId = companyId;
			this.CostCenterId = costCenterId;
			this.CostCenterType = costCenterType;
			// Goes through the status mapping, so FastJobb and ForrigeJobb both end up as code 0
			// and the distinction between them is recomputed later from the P-fields.
			this.DefaultJobSelectionStatus = defaultJobSelectionStatus;
			this.DepartmentId = departmentId;
			this.EmployeeId = employeeId;
			this.EndDate = endDate;
			this.LastChangeDate = lastChangeDate;
			this.LastChangedBy = lastChangedBy;
			this.ManagerEmployeeId = managerEmployeeId;
			this.Pfield1Id = pfield1Id;
			this.Pfield2Id = pfield2Id;
			this.Pfield3Id = pfield3Id;
			this.Pfield4Id = pfield4Id;
			this.Pfield5Id = pfield5Id;
			this.PositionCategoryId = positionCategoryId;
			this.ProjectSetupId = projectSetupId;
			this.SalaryId = salaryId;
			this.SalaryTableId = salaryTableId;
			this.SetupId = setupId;
			this.StartDate = startDate;
			this.VariableExtrasDefaultType = variableExtrasDefaultType;
			this.WintidofficeAccess = wintidofficeAccess;
			this.WorkingPercentage = workingPercentage;
			this.HourlyWage = hourlyWage;
			this.Description = description;
			this.IsPrimaryPosition = isPrimaryPosition;
			this.JobChoiceMethod = jobChoiceMethod;
			this.IsNew = false;
			this.IsChanged = false;
			this.UpdateEndDateOnEmployeeEndDateClear = updateEndDateOnEmployeeEndDateClear;
			this.WeekWorkHours = weekWorkHours;
		}

		/// <summary>
		/// Starts an unsaved position for an employee: the start date is cut to midnight and
		/// written straight to the field, and PositionId is -1 so one real id can be assigned
		/// later.
		/// </summary>
		public EmployeePositionCargo(int employeeId, DateTime startDate) {
			this.EmployeeId = employeeId;
			this.IsNew = true;
			this.IsChanged = true;
			_startDate = startDate.Date;
			_positionId = -1;
		}

		/// <summary>
		/// Unsaved position with every field at its declared default, flagged new and changed, with
		/// PositionId -1.
		/// </summary>
		public EmployeePositionCargo() {
			this.IsNew = true;
			this.IsChanged = true;
			_positionId = -1;
		}

		/// <summary>
		/// Start date exactly as stored, already truncated to midnight by the setter or
		/// constructor.
		/// </summary>
		public DateTime SanitizedStartDate { get { return _startDate; } }
		/// <summary>
		/// Maps the open-end sentinel to DateTime.MaxValue so an open position compares as ending
		/// after any real date; any real end date is returned unchanged.
		/// </summary>
		public DateTime SanitizedEndDate { get { return _endDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? DateTime.MaxValue : _endDate; } }

		/// <summary>
		/// Write-once id: a change is accepted only when the current value or the new value is -1,
		/// and assigning the same value does nothing. For example -1 to 42 is accepted, 42 to -1 is
		/// accepted (Clone relies on this), and 42 to 43 throws ArgumentException.
		/// </summary>
		public long PositionId {
			get { return _positionId; }
			set {
				if(_positionId != value) {
					if(_positionId == -1 || value == -1) {
						_positionId = value;
						this.IsChanged = true;
					} else {
						throw new ArgumentException("Can not change the positionId after it has been set.", "value");
					}
				}
			}
		}

		private long _cardNumber = long.MinValue;
		private int _accessGroupId = int.MinValue;

		/// <summary>
		/// Like the other tracked properties, this setter stores the value and raises IsChanged
		/// only when the value differs, so reassigning the current value leaves the object clean.
		/// </summary>
		public int AccessGroupId { get { return _accessGroupId; } set { if(_accessGroupId != value) { _accessGroupId = value; this.IsChanged = true; } } }

		private bool _canEnterQuantityAndDefects;
		public bool CanEnterQuantityAndDefects { get { return _canEnterQuantityAndDefects; } set { if(_canEnterQuantityAndDefects != value) { _canEnterQuantityAndDefects = value; this.IsChanged = true; } } }

		/// <summary>
		/// Defaults to true, so a position built with the short constructors may finish jobs until
		/// told otherwise.
		/// </summary>
		private bool _canFinishJob = true;
		public bool CanFinishJob { get { return _canFinishJob; } set { if(_canFinishJob != value) { _canFinishJob = value; this.IsChanged = true; } } }

		private int _companyId;
		/// <summary>
		/// Rejects negative company numbers during validation; the default of 0 passes.
		/// </summary>
		[RangeValidator(0, RangeBoundaryType.Inclusive, 2147483647, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public int CompanyId { get { return _companyId; } set { if(_companyId != value) { _companyId = value; this.IsChanged = true; } } }

		private int _costCenterId = int.MinValue;
		[ObjectValidator]
		public int CostCenterId { get { return _costCenterId; } set { if(_costCenterId != value) { _costCenterId = value; this.IsChanged = true; } } }

		private short _costCenterType;
		[ObjectValidator]
		public short CostCenterType { get { return _costCenterType; } set { if(_costCenterType != value) { _costCenterType = value; this.IsChanged = true; } } }

		/// <summary>
		/// Codes stored in DefaultJobSelection. The field default of 2 matches none of them, so
		/// DefaultJobSelectionStatus reports it through its default branch as
		/// IngenProduksjonsBeregning.
		/// </summary>
		public const short DefaultAndPreviousJob = 0;
		public const short NoRegistrationCalculation = 1;
		public const short NoProductionCalculation = 3;

		private short _defaultJobSelection = 2;
		[ObjectValidator]
		public short DefaultJobSelection { get { return _defaultJobSelection; } set { if(_defaultJobSelection != value) { _defaultJobSelection = value; this.IsChanged = true; } } }

		/// <summary>
		/// True only when all five P-field ids are null or empty; a single non-empty field makes it
		/// false.
		/// </summary>
		public bool NoPfields {
			get {
				return String.IsNullOrEmpty(Pfield1Id) &&
					String.IsNullOrEmpty(Pfield2Id) &&
					String.IsNullOrEmpty(Pfield3Id) &&
					String.IsNullOrEmpty(Pfield4Id) &&
					String.IsNullOrEmpty(Pfield5Id);
			}
		}


		/// <summary>
		/// The status is derived, not stored: it depends on both the short code and NoPfields. Code
		/// 0 gives ForrigeJobb without P-fields and FastJobb with them, and code 1 gives
		/// IngenProdBeregningForStempling without them and FastJobb with them. Codes 3, 2 and any
		/// other value give IngenProduksjonsBeregning. Setting ForrigeJobb and reading it back
		/// therefore returns FastJobb if any P-field is filled.
		/// </summary>
		public AnsattFastJobbStatusEnum DefaultJobSelectionStatus {
			get {
				switch(this.DefaultJobSelection) {
					case DefaultAndPreviousJob:
						if(NoPfields) return AnsattFastJobbStatusEnum.ForrigeJobb;
						return AnsattFastJobbStatusEnum.FastJobb;
					case NoRegistrationCalculation:
						if(NoPfields) return AnsattFastJobbStatusEnum.IngenProdBeregningForStempling;
						return AnsattFastJobbStatusEnum.FastJobb;
					case NoProductionCalculation:
						return AnsattFastJobbStatusEnum.IngenProduksjonsBeregning;
					default:
						return AnsattFastJobbStatusEnum.IngenProduksjonsBeregning;
				}
			}
			// Collapses the enum to a code: FastJobb and ForrigeJobb become 0,
			// IngenProdBeregningForStempling 1, and IngenProduksjonsBeregning or any other value
			// 3. Writing through DefaultJobSelection raises IsChanged when the code changes.
			set {
				switch(value) {
					case AnsattFastJobbStatusEnum.FastJobb:
					case AnsattFastJobbStatusEnum.ForrigeJobb:
						this.DefaultJobSelection = DefaultAndPreviousJob;
						break;
					case AnsattFastJobbStatusEnum.IngenProdBeregningForStempling:
						this.DefaultJobSelection = NoRegistrationCalculation;
						break;
					case AnsattFastJobbStatusEnum.IngenProduksjonsBeregning:
						this.DefaultJobSelection = NoProductionCalculation;
						break;
					default:
						this.DefaultJobSelection = NoProductionCalculation;
						break;
				}
			}
		}

		private int _departmentId;
		/// <summary>
		/// Negative department numbers fail validation; the default of 0 is accepted.
		/// </summary>
		[RangeValidator(0, RangeBoundaryType.Inclusive, 2147483647, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public int DepartmentId { get { return _departmentId; } set { if(_departmentId != value) { _departmentId = value; this.IsChanged = true; } } }

		/// <summary>
		/// Plain auto-property with no change tracking, so editing the owning employee id never
		/// raises IsChanged.
		/// </summary>
		public int EmployeeId { get; set; }

		/// <summary>
		/// The sentinel default means the position has no end; IsHistoric, IsActiveOn,
		/// SanitizedEndDate, PositionDescriptionOrDates and the self-validation all test for it.
		/// </summary>
		private DateTime _endDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		/// <summary>
		/// Compares against value.Date, so assigning the stored day with a different time of day is
		/// a no-op and the time part is never kept.
		/// </summary>
		[ObjectValidator]
		public DateTime EndDate { get { return _endDate; } set { if(_endDate != value.Date) { _endDate = value.Date; this.IsChanged = true; } } }

		private DateTime _lastChangeDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		/// <summary>
		/// Unlike the start and end dates, the full timestamp is kept here without truncation.
		/// </summary>
		[ObjectValidator]
		public DateTime LastChangeDate { get { return _lastChangeDate; } set { if(_lastChangeDate != value) { _lastChangeDate = value; this.IsChanged = true; } } }

		private string _lastChangedBy;

		/// <summary>
		/// Allows null or up to 254 characters.
		/// </summary>
		[StringLengthValidator(0, 254, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public string LastChangedBy { get { return _lastChangedBy; } set { if(_lastChangedBy != value) { _lastChangedBy = value; this.IsChanged = true; } } }


		private int _managerEmployeeId = int.MinValue;
		public int ManagerEmployeeId { get { return _managerEmployeeId; } set { if(_managerEmployeeId != value) { _managerEmployeeId = value; this.IsChanged = true; } } }

		/// <summary>
		/// Derived from SetupId: only a positive setup id grants access, so the int.MinValue
		/// default reads as false.
		/// </summary>
		public bool MinwintidAccess { get { return _setupId > 0; } }

		private string _pfield1Id = string.Empty;
		/// <summary>
		/// Each P-field id allows at most 20 characters; the empty-string default passes.
		/// </summary>
		[StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public string Pfield1Id { get { return _pfield1Id; } set { if(_pfield1Id != value) { _pfield1Id = value; this.IsChanged = true; } } }

		private string _pfield2Id = string.Empty;
		[StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public string Pfield2Id { get { return _pfield2Id; } set { if(_pfield2Id != value) { _pfield2Id = value; this.IsChanged = true; } } }

		private string _pfield3Id = string.Empty;
		[StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public string Pfield3Id { get { return _pfield3Id; } set { if(_pfield3Id != value) { _pfield3Id = value; this.IsChanged = true; } } }

		private string _pfield4Id = string.Empty;
		[StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public string Pfield4Id { get { return _pfield4Id; } set { if(_pfield4Id != value) { _pfield4Id = value; this.IsChanged = true; } } }

		private string _pfield5Id = string.Empty;
		[StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public string Pfield5Id { get { return _pfield5Id; } set { if(_pfield5Id != value) { _pfield5Id = value; this.IsChanged = true; } } }


		private int _positionCategoryId = int.MinValue;
		[ObjectValidator]
		public int PositionCategoryId { get { return _positionCategoryId; } set { if(_positionCategoryId != value) { _positionCategoryId = value; this.IsChanged = true; } } }


		private int _projectSetupId = int.MinValue;
		[ObjectValidator]
		public int ProjectSetupId { get { return _projectSetupId; } set { if(_projectSetupId != value) { _projectSetupId = value; this.IsChanged = true; } } }


		private string _salaryId = string.Empty;
		[StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public string SalaryId { get { return _salaryId; } set { if(_salaryId != value) { _salaryId = value; this.IsChanged = true; } } }


		private int _salaryTableId = int.MinValue;
		[ObjectValidator]
		public int SalaryTableId { get { return _salaryTableId; } set { if(_salaryTableId != value) { _salaryTableId = value; this.IsChanged = true; } } }

		private int _setupId = int.MinValue;
		[ObjectValidator]
		public int SetupId { get { return _setupId; } set { if(_setupId != value) { _setupId = value; this.IsChanged = true; } } }

		/// <summary>
		/// The start default uses the separate 1900-based sentinel from PublicConstants, not the
		/// one used for open end dates.
		/// </summary>
		private DateTime _startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900();

		[ObjectValidator]
		public DateTime StartDate { get { return _startDate; } set { if(_startDate != value.Date) { _startDate = value.Date; this.IsChanged = true; } } }

		/// <summary>
		/// Defaults to -1 until a value is assigned.
		/// </summary>
		private int _variableExtrasDefaultType = -1;
		[ObjectValidator]
		public int VariableExtrasDefaultType { get { return _variableExtrasDefaultType; } set { if(_variableExtrasDefaultType != value) { _variableExtrasDefaultType = value; this.IsChanged = true; } } }

		private bool _wintidofficeAccess;
		public bool WintidofficeAccess { get { return _wintidofficeAccess; } set { if(_wintidofficeAccess != value) { _wintidofficeAccess = value; this.IsChanged = true; } } }

		public long CardNumber { get { return _cardNumber; } set { if(_cardNumber != value) { _cardNumber = value; this.IsChanged = true; } } }

		/// <summary>
		/// Defaults to full time (100). Validation allows 0 through 100 inclusive, and the setter
		/// compares within a tolerance so floating-point noise does not mark the position changed.
		/// </summary>
		private double _workingPercentage = 100.0;
		[RangeValidator(0.0, RangeBoundaryType.Inclusive, 100.0, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public double WorkingPercentage { get { return _workingPercentage; } set { if(!_workingPercentage.IsEqualToWithinTolerance(value)) { _workingPercentage = value; this.IsChanged = true; } } }

		private double _hourlyWage = 0;
		/// <summary>
		/// Uses the same tolerance comparison; the FromAnsattCargo path for existing employees sets
		/// this to double.MinValue.
		/// </summary>
		public double HourlyWage { get { return _hourlyWage; } set { if(!_hourlyWage.IsEqualToWithinTolerance(value)) { _hourlyWage = value; this.IsChanged = true; } } }

		private string _description = string.Empty;
		public string Description { get { return _description; } set { if(_description != value) { _description = value; this.IsChanged = true; } } }

		/// <summary>
		/// Returns the description when it is non-empty, otherwise a range built from the current
		/// culture's short date format. An open end shows as "...", so an open position reads as
		/// the start date followed by " - ...".
		/// </summary>
		public string PositionDescriptionOrDates {
			get {
				if(!String.IsNullOrEmpty(this.Description)) {
					return this.Description;
				}

				var start = this.StartDate.ToShortDateString();
				var end = this.EndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? "..." : this.EndDate.ToShortDateString();

				return String.Concat(start, " - ", end); ;
			}
		}

		/// <summary>
		/// Fallback chain for a display name: description, then external id, then the numeric
		/// PositionId, which gives "-1" for an unsaved position with neither text set.
		/// </summary>
		public string SanitizedPositionDescription {
			get {
				if(!string.IsNullOrEmpty(Description)) {
					return Description;
				}

				if(!string.IsNullOrEmpty(ExternalPositionId)) {
					return ExternalPositionId;
				}

				return PositionId.ToString();
			}
		}

		/// <summary>
		/// New positions count as primary unless told otherwise.
		/// </summary>
		private bool _isPrimaryPosition = true;
		public bool IsPrimaryPosition { get { return _isPrimaryPosition; } set { if(_isPrimaryPosition != value) { _isPrimaryPosition = value; this.IsChanged = true; } } }

		#region job choice stuff

		private PositionJobChoiceMethodEnum _jobChoiceMethod;

		public PositionJobChoiceMethodEnum JobChoiceMethod { get { return _jobChoiceMethod; } set { if(_jobChoiceMethod != value) { _jobChoiceMethod = value; this.IsChanged = true; } } }

		#endregion

		/// <summary>
		/// True only when a real end date exists and lies strictly before today; a position ending
		/// today is not historic, and an open position never is.
		/// </summary>
		public bool IsHistoric {
			get {
				return this.EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && this.EndDate < DateTime.Today;
			}
		}

		/// <summary>
		/// Both ends are inclusive and the argument is cut to midnight first. A position from day D
		/// to day D+5 is active on D and on D+5 at any time of day, and one with the open-end
		/// sentinel is active on every day from its start onwards.
		/// </summary>
		public bool IsActiveOn(DateTime date) {
			date = date.Date;
			return this.StartDate <= date && (this.EndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || this.EndDate >= date);
		}

		/// <summary>
		/// Tracked like the other fields; the FromAnsattCargo path for existing employees passes
		/// null.
		/// </summary>
		public string ExternalPositionId {
			get { return _externalPositionId; }
			set {
				if(_externalPositionId != value) {
					_externalPositionId = value;
					this.IsChanged = true;
				}
			}
		}

		private double _weekWorkHours;

		/// <summary>
		/// Change-tracking flags read by persistence. Setting them directly, as the constructors,
		/// Clone and FromAnsattCargo do, overrides whatever the setters recorded.
		/// </summary>
		public bool IsChanged { get; set; }
		public bool IsNew { get; set; }

		/// <summary>
		/// Validation allows 0 through 168 hours, the number of hours in a week. The setter uses
		/// the tolerance comparison and raises IsChanged before storing the value.
		/// </summary>
		[RangeValidator(0.0, RangeBoundaryType.Inclusive, 168.0, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
		public double WeekWorkHours {
			get { return _weekWorkHours; }
			set { if(!_weekWorkHours.IsEqualToWithinTolerance(value)) {	this.IsChanged = true; _weekWorkHours = value; } }
		}

		bool _isDeleted;

		/// <summary>
		/// Gets or sets whether this employee position has been deleted
		/// </summary>
		public bool IsDeleted { get { return _isDeleted; } set { if(_isDeleted != value) { _isDeleted = value; this.IsChanged = true; } } }

		/// <summary>
		/// Starts as the literal "__default" until a correlation id is assigned.
		/// </summary>
		string _correlationId = "__default";
		/// <summary>
		/// Gets or sets the correlation id, a unique identifier preserved between updates (and not client side).
		/// </summary>
		public string CorrelationId {
			get { return _correlationId; }
			set {
				if(_correlationId != value) {
					_correlationId = value;
					this.IsChanged = true;
				}
			}
		}

		/// <summary>
		/// Copies every field, all of them value types or strings, then turns the copy into an
		/// unsaved position. Setting PositionId to -1 passes the once-only rule, and both flags are
		/// raised so the copy is persisted as new.
		/// </summary>
		public EmployeePositionCargo Clone() {
			var clone = (EmployeePositionCargo)this.MemberwiseClone();
			clone.PositionId = -1;
			clone.IsChanged = true;
			clone.IsNew = true;
			return clone;
		}

		/// <summary>
		/// Writes the backing field directly, so IsChanged is not raised. A new position gets code
		/// 3 without P-fields and code 0 with them. An existing position moves to code 0 only when
		/// it has P-fields and otherwise keeps its code.
		/// </summary>
		public void UpdateFastJobFromFastJobStatus() {
			if(this.IsNew) {
				this._defaultJobSelection = NoPfields ? NoProductionCalculation : DefaultAndPreviousJob;
			} else if(!NoPfields) {
				// only allow to change from no production to default if the position has pfields
				this._defaultJobSelection = DefaultAndPreviousJob;
			}
		}

		/// <summary>
		/// Two construction paths. A new employee goes through the short constructor with employee
		/// id -1; PositionId is then taken from ExternalEmployeeId, which the once-only rule allows
		/// because it starts at -1. Description, external id and the job choice method stay at
		/// their defaults on this path. An existing employee goes through the full constructor with
		/// AnsattNr as PositionId, as the primary position with JobSearch. Both paths end by
		/// copying the employee's flags.
		/// </summary>
		public static EmployeePositionCargo FromAnsattCargo(AnsattCargo ansatt) {
			EmployeePositionCargo result;
			if(ansatt.IsNew) {
				// Employee id -1 here is later left unchanged by this method, since only the
				// existing-employee path passes an employee id.
				result = new EmployeePositionCargo(-1, ansatt.AnsattFraDato);
				result.PositionId = ansatt.ExternalEmployeeId;
				result.AccessGroupId = ansatt.AdgangsGruppeNr;
				result.CanEnterQuantityAndDefects = Convert.ToBoolean(ansatt.MeldeAntallVrak);
				result.CanFinishJob = ansatt.KanFerdigMelde;
				result.CardNumber = ansatt.KortNr;
				result.CompanyId = ansatt.FirmaNr;
				result.CostCenterId = ansatt.Kostnadsted;
				result.CostCenterType = (short)ansatt.KostnadsstedType;
				result.DefaultJobSelection = (short)ansatt.FastJobb;
				result.DepartmentId = ansatt.AvdelingNr;
				result.EndDate = ansatt.AnsattTilDato;
				result.LastChangeDate = ansatt.SistEndret;
				result.LastChangedBy = ansatt.SistEndretAv;
				result.ManagerEmployeeId = ansatt.ManagerEmployeeId;
				result.Pfield1Id = ansatt.Pfelt1;
				result.Pfield2Id = ansatt.Pfelt2;
				result.Pfield3Id = ansatt.Pfelt3;
				result.Pfield4Id = ansatt.Pfelt4;
				result.Pfield5Id = ansatt.Pfelt5;
				result.PositionCategoryId = ansatt.StillingskategoriNr;
				result.ProjectSetupId = ansatt.ProsjektOppsettID;
				result.SalaryId = ansatt.LonnsNr;
				result.SalaryTableId = ansatt.LonnartTabellNr;
				result.SetupId = ansatt.OppsettID;
				result.StartDate = ansatt.AnsattFraDato;
				result.VariableExtrasDefaultType = ansatt.TilleggsOppsett;
				result.WintidofficeAccess = ansatt.WintidOffice;
				result.WorkingPercentage = ansatt.Deltidsprosent;
				result.CorrelationId = ansatt.PositionCorrelationId;
				result.WeekWorkHours = 0;
			} else {
				result = new EmployeePositionCargo(
					positionId: ansatt.AnsattNr,
					externalPositionId: null, isDeleted: false,
					correlationId: ansatt.PositionCorrelationId,
					cardNumber: ansatt.KortNr,
					accessGroupId: ansatt.AdgangsGruppeNr,
					canEnterQuantityAndDefects: Convert.ToBoolean(ansatt.MeldeAntallVrak),
					canFinishJob: ansatt.KanFerdigMelde,
					companyId: ansatt.FirmaNr,
					costCenterId: ansatt.Kostnadsted,
					costCenterType: (short)ansatt.KostnadsstedType,
					defaultJobSelection: (short)ansatt.FastJobb,
					departmentId: ansatt.AvdelingNr,
					employeeId: ansatt.EmployeeId,
					endDate: ansatt.AnsattTilDato,
					lastChangeDate: ansatt.SistEndret,
					lastChangedBy: ansatt.SistEndretAv,
					managerEmployeeId: ansatt.ManagerEmployeeId,
					pfield1Id: ansatt.Pfelt1,
					pfield2Id: ansatt.Pfelt2,
					pfield3Id: ansatt.Pfelt3,
					pfield4Id: ansatt.Pfelt4,
					pfield5Id: ansatt.Pfelt5,
					positionCategoryId: (short)ansatt.StillingskategoriNr,
					projectSetupId: ansatt.ProsjektOppsettID,
					salaryId: ansatt.LonnsNr,
					salaryTableId: ansatt.LonnartTabellNr,
					setupId: ansatt.OppsettID,
					startDate: ansatt.AnsattFraDato,
					variableExtrasDefaultType: ansatt.TilleggsOppsett,
					wintidofficeAccess: ansatt.WintidOffice,
					workingPercentage: ansatt.Deltidsprosent,
					description: ansatt.Description,
					isPrimaryPosition: true,
					jobChoiceMethod: PositionJobChoiceMethodEnum.JobSearch,
					hourlyWage: double.MinValue,
					weekWorkHours: 0);
			}
			// Overrides whatever the setters or constructor left, so the position mirrors the
			// employee's new and changed state exactly.
			result.IsChanged = ansatt.IsChanged;
			result.IsNew = ansatt.IsNew;
			return result;
		}

		/// <summary>
		/// Exposes the P-field ids under the interface's Pfelt names without adding public members.
		/// </summary>
		string IPfeltFromCargo.Pfelt1 { get { return this.Pfield1Id; } }
		string IPfeltFromCargo.Pfelt2 { get { return this.Pfield2Id; } }
		string IPfeltFromCargo.Pfelt3 { get { return this.Pfield3Id; } }
		string IPfeltFromCargo.Pfelt4 { get { return this.Pfield4Id; } }
		string IPfeltFromCargo.Pfelt5 { get { return this.Pfield5Id; } }

		/// <summary>
		/// Picked up through HasSelfValidation. It reports an error against EndDate only when a
		/// real end date lies before the start, so equal dates and open-ended positions pass.
		/// </summary>
		[SelfValidation]
		public void ValidateStartDateEarlierThanEndDate(ValidationResults results) {
			if(this.StartDate > this.EndDate && EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID()) {
				results.AddResult(new ValidationResult(Resources.WinTid.Validation_EmployeePositionCargo_PositionStartDateMustBeEarlierThanPositionEndDate, this, "EndDate", null, null));
			}
		}

		/// <summary>
		/// Mutates the given position in place through the tracked setters, so IsChanged rises only
		/// if some copied value actually differs. PositionId, EmployeeId, ExternalPositionId,
		/// CorrelationId, IsPrimaryPosition, JobChoiceMethod, HourlyWage, WeekWorkHours and
		/// IsDeleted are not touched.
		/// </summary>
		public static void UpdateEmployeePositionCargoFromAnsattCargo(ref EmployeePositionCargo position, AnsattCargo ansatt) {
			position.CardNumber = ansatt.KortNr;
			position.AccessGroupId = ansatt.AdgangsGruppeNr;
			position.CanEnterQuantityAndDefects = Convert.ToBoolean(ansatt.MeldeAntallVrak);
			position.CanFinishJob = ansatt.KanFerdigMelde;
			position.CompanyId = ansatt.FirmaNr;
			position.CostCenterId = ansatt.Kostnadsted;
			position.StartDate = ansatt.AnsattFraDato;
			position.EndDate = ansatt.AnsattTilDato;
			position.CostCenterType = (short)ansatt.KostnadsstedType;
			position.DefaultJobSelection = (short)ansatt.FastJobb;
			position.DepartmentId = ansatt.AvdelingNr;
			position.LastChangeDate = ansatt.SistEndret;
			position.LastChangedBy = ansatt.SistEndretAv;
			position.ManagerEmployeeId = ansatt.ManagerEmployeeId;
			position.Pfield1Id = ansatt.Pfelt1;
			position.Pfield2Id = ansatt.Pfelt2;
			position.Pfield3Id = ansatt.Pfelt3;
			position.Pfield4Id = ansatt.Pfelt4;
			position.Pfield5Id = ansatt.Pfelt5;
			position.PositionCategoryId = ansatt.StillingskategoriNr;
			position.ProjectSetupId = ansatt.ProsjektOppsettID;
			position.SalaryId = ansatt.LonnsNr;
			position.SalaryTableId = ansatt.LonnartTabellNr;
			position.SetupId = ansatt.OppsettID;
			position.VariableExtrasDefaultType = ansatt.TilleggsOppsett;
			position.WintidofficeAccess = ansatt.WintidOffice;
			position.WorkingPercentage = ansatt.Deltidsprosent;
			position.Description = ansatt.Description;
		}

		/// <summary>
		/// Uses IsNullOrWhiteSpace, so a blank description falls back to the id printed in
		/// invariant culture. For example, external id "X" with no description gives "X: 42", and
		/// no external id gives just "42".
		/// </summary>
		public override string ToString() {
			var positionIdentifier = string.IsNullOrWhiteSpace(this.Description) ? this.PositionId.ToString(CultureInfo.InvariantCulture) : this.Description;
			return (string.IsNullOrEmpty(this.ExternalPositionId) ? "" : this.ExternalPositionId + ": ") + positionIdentifier;
		}

		#region auditlogg

		/// <summary>
		/// Builds the audit dictionary with the GetProperties extension and then swaps a StartDate
		/// entry, when present, for a DateTime1900 wrapper. The cast assumes that entry holds a
		/// DateTime.
		/// </summary>
		public Dictionary<AuditLogDataKey, object> GetAuditData() {
			var dict = this.GetProperties();

			// due to discrepencies in implementation used DateTime1900 instead of DateTimeOffset.
			if(dict.ContainsKey(AuditLogDataKey.StartDate)) {
				dict[AuditLogDataKey.StartDate] = new DateTime1900((DateTime)dict[AuditLogDataKey.StartDate]);
			}

			return dict;
		}

		/// <summary>
		/// Names of the derived, read-only properties. They are plain strings, so renaming any of
		/// those properties requires updating this list by hand.
		/// </summary>
		public string[] ListPropertiesExcludedFromAudit() {
			return new[] { "PositionDescriptionOrDates", "SanitizedPositionDescription", "UpdateEndDateOnEmployeeEndDateClear", "IsHistoric", "SanitizedStartDate", "SanitizedEndDate", "NoPfields" };
		}

		#endregion

		/// <summary>
		/// Produces prefix, underscore, counter, dollar sign and a short random suffix.
		/// </summary>
		private const string externalPositionFormat = "{0}_{1}${2}";
		/// <summary>
		/// The suffix is the first three characters of a new GUID's default string form, which are
		/// hexadecimal digits, so prefix "P" with counter 7 gives "P_7$" followed by three hex
		/// characters.
		/// </summary>
		public static string AutogenerateExternalPositionId(string prefix, int counter) {
			return String.Format(externalPositionFormat, prefix, counter, System.Guid.NewGuid().ToString().Substring(0, 3));
		}
	}
}
