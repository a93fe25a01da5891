/*
 * Holds one employee's SyktBarn and Egenmelding values as a record that tracks changes and can be
 * validated. Every setter except EmployeeId compares the new value with the old one and sets
 * IsChanged when they differ. IsNew tells an object made by the empty constructor apart from one
 * filled by the full constructor. Unset numbers and dates start at sentinel values, which the
 * Enterprise Library range validators either reject or explicitly allow. SickChildDays and
 * SickChildTotal check SyktBarnType, so they only give data for the SyktBarnITimer type.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;

// ReSharper disable CheckNamespace
namespace Calmeria.Cargo {
	// ReSharper restore CheckNamespace
    [Serializable]
    [HasSelfValidation]
	public class AnsattDataCargo : IPersistable {
		/// <summary>
		/// -1 and the MinValue defaults below stand for a value that was never set, because these
		/// fields are not nullable.
		/// </summary>
		private long _employeeId = -1;
		private int _syktBarnType = int.MinValue;
		private double _syktBarnMaksTimer = double.MinValue;
		private int _rettTilDagerMedSyktBarn = int.MinValue;
		private DateTime _egenmeldingSperretTilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private int _rettTilAntallEgenmeldinger = int.MinValue;
		private int _maksDageriEgenmelding = int.MinValue;
		private int _regelForFravaersjekk;
		private DateTime _regelGjelderFraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private double _advancedWorkHours = double.MinValue;
		private double? _sickChildAdjustment;
		private int? _sickChildDays;
		private bool _soleCustody;

		/// <summary>
		/// Only this constructor sets IsNew. IsChanged stays false, so a new object counts as
		/// unchanged until a setter receives a different value.
		/// </summary>
		public AnsattDataCargo() {
			IsNew = true;
		}

		/// <summary>
		/// Assigns the fields directly, bypassing the setters, then clears both flags so the object
		/// starts as existing and unmodified. The int employeeId widens into the long field.
		/// </summary>
		public AnsattDataCargo(int employeeId, int rettTilDagerMedSyktBarn, DateTime egenmeldingSperretTilDato, int rettTilAntallEgenmeldinger,
		                       int maksDageriEgenmelding, int regelForFravaersjekk, DateTime regelGjelderFraDato, int syktBarnType,
		                       double syktBarnMaksTimer, double advancedWorkHours, double? sickChildAdjustment, int? sickChildDays, bool soleCustody) {
			_employeeId = employeeId;
			_rettTilDagerMedSyktBarn = rettTilDagerMedSyktBarn;
			_egenmeldingSperretTilDato = egenmeldingSperretTilDato;
			_rettTilAntallEgenmeldinger = rettTilAntallEgenmeldinger;
			_maksDageriEgenmelding = maksDageriEgenmelding;
			_regelForFravaersjekk = regelForFravaersjekk;
			_regelGjelderFraDato = regelGjelderFraDato;
			_syktBarnType = syktBarnType;
			_syktBarnMaksTimer = syktBarnMaksTimer;
			_advancedWorkHours = advancedWorkHours;
			_sickChildAdjustment = sickChildAdjustment;
			_sickChildDays = sickChildDays;
			_soleCustody = soleCustody;
			IsChanged = false;
			IsNew = false;
		}

		public long EmployeeId {
			get { return _employeeId; }
			set {
				// Unlike the other setters, this one never sets IsChanged, so changing only the id
				// leaves the object looking unmodified.
				if (value != _employeeId) _employeeId = value;
			}
		}

		public int SyktBarnType {
			get { return _syktBarnType; }
			set {
				if (_syktBarnType != value) IsChanged = true;
				_syktBarnType = value;
			}
		}

		/// <summary>
		/// The double.MinValue default is outside 1 to 750, so a fresh object fails this rule until
		/// the value is set.
		/// </summary>
		[RangeValidator(1d, RangeBoundaryType.Inclusive, 750d, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))] //750 pga 150 dager * 5 timer
		public double SyktBarnMaksTimer {
			get { return _syktBarnMaksTimer; }
			set {
				// The doubles are compared with IsEqualToWithinTolerance, so a tiny rounding
				// difference does not flag a change, but the new value is still stored.
				if (!_syktBarnMaksTimer.IsEqualToWithinTolerance(value)) IsChanged = true;
				_syktBarnMaksTimer = value;
			}
		}

		/// <summary>
		/// The int.MinValue default lies outside 1 to 100, so an unset value fails validation.
		/// </summary>
		[RangeValidator(1, RangeBoundaryType.Inclusive, 100, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public int RettTilDagerMedSyktBarn {
			get { return _rettTilDagerMedSyktBarn; }
			set {
				if (_rettTilDagerMedSyktBarn != value) IsChanged = true;
				_rettTilDagerMedSyktBarn = value;
			}
		}

		public DateTime EgenmeldingSperretTilDato {
			get { return _egenmeldingSperretTilDato; }
			set {
				if (_egenmeldingSperretTilDato != value) IsChanged = true;
				_egenmeldingSperretTilDato = value;
			}
		}

		/// <summary>
		/// With the Or composition a value passes if either range matches: 0 to 999, or exactly
		/// int.MinValue. So the unset sentinel is accepted, while values such as -5 or 1000 are
		/// rejected.
		/// </summary>
		[ValidatorComposition(CompositionType.Or)]
		[RangeValidator(0, RangeBoundaryType.Inclusive, 999, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		[RangeValidator(int.MinValue, RangeBoundaryType.Inclusive, int.MinValue, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		//Enten har har eller har ikke satt
		public int RettTilAntallEgenmeldinger {
			get { return _rettTilAntallEgenmeldinger; }
			set {
				if (_rettTilAntallEgenmeldinger != value) IsChanged = true;
				_rettTilAntallEgenmeldinger = value;
			}
		}

		/// <summary>
		/// Same rule as RettTilAntallEgenmeldinger: 0 to 999, or the int.MinValue sentinel.
		/// </summary>
		[ValidatorComposition(CompositionType.Or)]
		[RangeValidator(0, RangeBoundaryType.Inclusive, 999, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		[RangeValidator(int.MinValue, RangeBoundaryType.Inclusive, int.MinValue, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		//Enten har har eller har ikke satt
		public int MaksDageriEgenmelding {
			get { return _maksDageriEgenmelding; }
			set {
				if (_maksDageriEgenmelding != value) IsChanged = true;
				_maksDageriEgenmelding = value;
			}
		}

		/// <summary>
		/// This field has no sentinel: it defaults to 0 and has no validator.
		/// </summary>
		public int RegelForFravaersjekk {
			get { return _regelForFravaersjekk; }
			set {
				if (_regelForFravaersjekk != value) IsChanged = true;
				_regelForFravaersjekk = value;
			}
		}

		public DateTime RegelGjelderFraDato {
			get { return _regelGjelderFraDato; }
			set {
				if (_regelGjelderFraDato != value) IsChanged = true;
				_regelGjelderFraDato = value;
			}
		}
		 
		/// <summary>
		/// Valid range is 0.1 to 24 inclusive, so the double.MinValue default fails. SickChildTotal
		/// treats any value at or below 0 as a plain day count.
		/// </summary>
		[RangeValidator(0.1, RangeBoundaryType.Inclusive, 24, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public double AdvancedWorkHours {
			get { return _advancedWorkHours; }
			set {
				// Returns early when the value is within tolerance. Unlike SyktBarnMaksTimer, a
				// near-equal value is not even stored.
				if (_advancedWorkHours.IsEqualToWithinTolerance(value)) return;
				
				_advancedWorkHours = value;
				IsChanged = true;
			}
		}

		public double? SickChildAdjustment {
			get { return _sickChildAdjustment; }
			set {
				// Only a change between two non-null values that differ by less than 0.001 is
				// ignored, such as 2.0 to 2.0005. Any assignment involving null, even null to
				// null, sets IsChanged.
				if (_sickChildAdjustment != null && value != null && Math.Abs(_sickChildAdjustment.Value - value.Value) < 0.001)
					return;

				IsChanged = true;
				_sickChildAdjustment = value;
			}
		}

		public int? SickChildDays
		{
			get
			{
				// The stored days are hidden unless SyktBarnType is SyktBarnITimer, so other types
				// always read null here.
				return SyktBarnType == (int) SyktBarnTypeEnum.SyktBarnITimer ? _sickChildDays : null;
			}
			set {
				// This is a lifted nullable comparison: null to 5 or 5 to null counts as a change,
				// but null to null does not. The value is stored whatever SyktBarnType is, so it
				// reappears in the getter once the type becomes SyktBarnITimer.
				if(_sickChildDays != value) IsChanged = true;
				_sickChildDays = value;
			}
		}

		/// <summary>
		/// Zero unless the type is SyktBarnITimer. With AdvancedWorkHours 7.5, 10 days and adjustment 2
		/// this gives 77; with AdvancedWorkHours at or below 0 it gives 12, counting days directly.
		/// </summary>
		public double SickChildTotal {
			get {
				if (SyktBarnType != (int) SyktBarnTypeEnum.SyktBarnITimer) return 0;
				
				if (AdvancedWorkHours > 0)
					return ((SickChildDays ?? 0) * AdvancedWorkHours) + (SickChildAdjustment ?? 0);
				return (SickChildDays ?? 0) + (SickChildAdjustment ?? 0);
			}
		}

		public bool SoleCustody {
			get { return _soleCustody; }
			set {
				if(_soleCustody != value) IsChanged = true;
				_soleCustody = value;
			}
		}

		#region IPersistable Members

        /// <summary>
        /// The setters never clear this flag, so setting a property back to its old value leaves it
        /// true.
        /// </summary>
        public bool IsChanged { get; set; }

        public bool IsNew { get; set; }

		/// <summary>
		/// MemberwiseClone makes a shallow copy, but every field is a value type, so the copy
		/// shares nothing with the source. Both flags are copied as they are.
		/// </summary>
		public AnsattDataCargo Copy() {
			return (AnsattDataCargo) MemberwiseClone();
		}

		#endregion

	}
}
