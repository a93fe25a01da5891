/*
 * Holds one time-and-attendance registration for a position: in, out, absence, overtime, cost
 * center change, extra quantities, or a job step. Most public setters compare the new value with
 * the stored one and raise a shared change flag. The long constructor writes the fields directly,
 * so a registration rebuilt from storage starts unchanged. The static factories all go through one
 * generic CreateRegistrering. It fills the date and time fields, derives StempKode from the
 * registration type and hands the object back as a role interface. Ordering and validation use
 * RegistrationDateAndTime, the sequence number and the new/changed state.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Registrering;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;
using ProtoBuf;


namespace Calmeria.Cargo
{
	/// <summary>
	/// Each role interface is a view onto the same fields, partly through explicit implementations.
	/// For example, IAbsenceRegistration.AbsenceReason and IOvertimeRegistration.OvertimeReason
	/// both read and write RegistrationReason. Several absence interfaces share
	/// RegistrationAbsenceCode.
	/// </summary>
	[Serializable()]
	public class RegistreringCargo : IComparable<RegistreringCargo>, IInnRegistrering, IRegistrering, IPersistable, IOutRegistration, IFulldayAbsenceRegistration, IAbsenceRegistration, IAbsenceOutRegistration, IAbsenceInRegistration, IOvertimeRegistration, IChangeCostCenterRegistration, IExtraInJobProductionRegistration, IJobbRegistrering, IPfeltFromCargo, IExtraInMusteringRegistration, IStartJobbRegistrering, IAvsluttJobbRegistrering, IJobbregistreringWithAntallAndVrak, IRestartJobbRegistrering, IAvbrytJobbRegistrering, IByttJobbRegistrering, IByttAvsluttJobbRegistrering, IFortsettJobbRegistrering
	{
		/// <summary>
		/// Kept as a plain int. IRegistrering.Flagg casts it to RegistreringsFlaggEnum on each
		/// read, so an int with no enum member still comes back as an enum value.
		/// </summary>
		private int _flagg;
		/// <summary>
		/// Raised by the tracked setters whenever a value differs. Neither constructor raises it.
		/// Only the IsChanged setter ever clears it.
		/// </summary>
		private bool _isChanged;
		private int _kjaerneTid;
		private int _stempFravaerskode;
		private long _stempJobbNr;
		private int _stemplingErrorKode;
		private long _stempVersjon;
		private string _alarmIdentifikasjon;
		private long _ansattNr;
		private string _bpaCi;
		private string _bpaMode;
		private string _brukerId;
		/// <summary>
		/// The factories store only a midnight date here. The time of day goes into _tid on the
		/// date of DATETIME_MINVALUE_FOR_WINTID(). The DateTime property joins the two halves.
		/// </summary>
		private DateTime _dato;
		private DateTime _datoRegnesSom;
		private DateTime _opprettet;
		private long _sekvensnummer;
		private double _stempAntall;
		private DateTime _stempDatoRegnesSom;
		private DateTime _stempDatoTid;
		private double _stempDelAntall;
		private string _stempDelNr;
		private int _stempKode;
		private long _stempKstedNr;
		private DateTime _stempletDato;
		private string _stemplingBegrunnelse;
		private string _stemplingType;
		private int _stempOtKode;
		private string _stempPfelt1;
		private string _stempPfelt2;
		private string _stempPfelt3;
		private string _stempPfelt4;
		private string _stempPfelt5;
		private DateTime _stempReturDato;
		private DateTime _stempReturTid;
		private int _stempSkiftNr;
		private DateTime _stempTidRegnesSom;
		private double _stempVrak;
		private string _terminal;
		private DateTime _tid;
		private int _skjemaNr;
		private int _kalenderNr;

		/// <summary>
		/// A registration not saved yet: the sequence number is SequenceNrDefaultValue, so IsNew is
		/// true, and schema and calendar are -1 (unknown).
		/// </summary>
		public RegistreringCargo()
		{
			// Because the sequence number starts at -1, IsNew is true. Schema and calendar start
			// at -1 rather than 0, so a zero can still mean a real number.
			_sekvensnummer = SequenceNrDefaultValue;
			_skjemaNr = -1;
			_kalenderNr = -1;
		}

		/// <summary>
		/// A registration read from storage, one argument per column. The fields are written
		/// directly, so IsChanged stays false.
		/// </summary>
		public RegistreringCargo(long sekvensnummer, long ansattNr, DateTime dato, DateTime tid, long stempVersjon, int flagg, int stemplingErrorKode,
			string bpaMode, string stemplingType, string bpaCi, string brukerId, DateTime opprettet, int stempKode,
			string stempPfelt1, string stempPfelt2, string stempPfelt3, string stempPfelt4, string stempPfelt5,
			int stempSkiftNr, string stempDelNr, double stempDelAntall, double stempAntall, double stempVrak, string terminal,
			int stempFravaerskode, int stempOtKode, DateTime stempReturDato, DateTime stempReturTid, int kjaerneTid,
			DateTime stempletDato, DateTime stempTidRegnesSom, long stempJobbNr, string alarmIdentifikasjon,
			DateTime stempDatoRegnesSom, long stempKstedNr, DateTime stempDatoTid, DateTime datoRegnesSom, string stemplingBegrunnelse)
			: this()
		{
			// this() runs first, so skjema and kalender stay -1. The auto properties (cost center
			// levels, IsDatoSet, JobStatus, RegistrationJobs) stay at their defaults. The fields
			// are assigned without going through the setters, so _isChanged stays false.
			_sekvensnummer = sekvensnummer;
			_ansattNr = ansattNr;
			_dato = dato;
			_tid = tid;
			_stempVersjon = stempVersjon;
			_flagg = flagg;
			_stemplingErrorKode = stemplingErrorKode;
			_bpaMode = bpaMode;
			_stemplingType = stemplingType;
			_bpaCi = bpaCi;
			_brukerId = brukerId;
			_opprettet = opprettet;
			_stempKode = stempKode;
			_stempPfelt1 = stempPfelt1;
			_stempPfelt2 = stempPfelt2;
			_stempPfelt3 = stempPfelt3;
			_stempPfelt4 = stempPfelt4;
			_stempPfelt5 = stempPfelt5;
			_stempSkiftNr = stempSkiftNr;
			_stempDelNr = stempDelNr;
			_stempDelAntall = stempDelAntall;
			_stempAntall = stempAntall;
			_stempVrak = stempVrak;
			_terminal = terminal;
			_stempFravaerskode = stempFravaerskode;
			_stempOtKode = stempOtKode;
			_stempReturDato = stempReturDato;
			_stempReturTid = stempReturTid;
			_kjaerneTid = kjaerneTid;
			_stempletDato = stempletDato;
			_stempTidRegnesSom = stempTidRegnesSom;
			_stempJobbNr = stempJobbNr;
			_alarmIdentifikasjon = alarmIdentifikasjon;
			_stempDatoRegnesSom = stempDatoRegnesSom;
			_stempKstedNr = stempKstedNr;
			_stempDatoTid = stempDatoTid;
			_datoRegnesSom = datoRegnesSom;
			_stemplingBegrunnelse = stemplingBegrunnelse;
		}

		/// <summary>
		/// None of the cost center level properties is tracked by IsChanged, and neither
		/// constructor nor any factory sets them. They are public, though, so ErIdentisk compares
		/// them.
		/// </summary>
		public string CostCenterLevel1 { get; set; }

		public string CostCenterLevel2 { get; set; }

		public string CostCenterLevel3 { get; set; }

		public string CostCenterLevel4 { get; set; }

		public string CostCenterLevel5 { get; set; }

		/// <summary>
		/// Gets or sets schema nr. Should be -1 if unknown
		/// </summary>
		public int SkjemaNr
		{
			get
			{
				return this._skjemaNr;
			}

			set
			{
				// This setter does not raise the change flag, unlike most setters in this class.
				// The same holds for KalenderNr.
				this._skjemaNr = value;
			}
		}

		/// <summary>
		/// Gets or sets kalender nr. Should be -1 if unknown
		/// </summary>
		public int KalenderNr
		{
			get
			{
				return this._kalenderNr;
			}

			set
			{
				this._kalenderNr = value;
			}
		}

		public long Sekvensnummer
		{
			get
			{
				return _sekvensnummer;
			}
			set
			{
				// This is the change-tracking pattern repeated by most setters: assigning an equal
				// value leaves the flag alone, and any difference raises it. For strings the
				// comparison is ordinal, so null versus "" counts as a change.
				if (_sekvensnummer != value)
					_isChanged = true;

				_sekvensnummer = value;
			}
		}

		/// <summary>
		/// The position id lives in the field named _ansattNr. The storage constructor fills it
		/// from its ansattNr argument.
		/// </summary>
		public long PositionId
		{
			get
			{
				return _ansattNr;
			}
			set
			{
				if (_ansattNr != value)
					_isChanged = true;

				_ansattNr = value;
			}
		}

		public DateTime Dato
		{
			get
			{
				return _dato;
			}
			set
			{
				if (_dato != value)
					_isChanged = true;

				_dato = value;
			}
		}

		public DateTime Time
		{
			get
			{
				return _tid;
			}
			set
			{
				if (_tid != value)
					_isChanged = true;

				_tid = value;
			}
		}

		public DateTime DateTime
		{
			get
			{
				// Takes the date from Dato and the time of day from Time. Time carries the
				// placeholder date from the factories, so its date part is ignored. Example: Dato
				// at midnight of day D and Time at 08:30 give D 08:30.
				return this.Dato.Date.Add(this.Time.TimeOfDay);
			}
		}

		public long StempVersjon
		{
			get
			{
				return _stempVersjon;
			}
			set
			{
				if (_stempVersjon != value)
					_isChanged = true;

				_stempVersjon = value;
			}
		}

		public int Flagg
		{
			get
			{
				return _flagg;
			}
			set
			{
				if (_flagg != value)
					_isChanged = true;

				_flagg = value;
			}
		}

		/// <summary>
		/// Gets if this registration is added online at once, as opposed to added at a later point.
		/// </summary>
		public bool IsOnlineRegistration
		{
			get
			{
				// The factories write "" for online and "0" for offline, so this reads that choice
				// back. Any non-empty BpaMode, including a count of unsynchronized registrations,
				// makes the registration count as not online.
				return string.IsNullOrEmpty(this._bpaMode) == true;
			}
		}

		public int StemplingErrorKode
		{
			get
			{
				return _stemplingErrorKode;
			}
			set
			{
				if (_stemplingErrorKode != value)
					_isChanged = true;

				_stemplingErrorKode = value;
			}
		}

		/// <summary>
		/// Legal values of BpaMode is null, empty, 0 and 1. If null or empty, the registration is where to start on next synchroinzation. If value is something else it is how many registrations was not synchronized.
		/// </summary>
		public string BpaMode
		{
			get
			{
				return _bpaMode;
			}
			set
			{
				if (_bpaMode != value)
					_isChanged = true;

				_bpaMode = value;
			}
		}

		public string RegistrationType
		{
			get
			{
				return _stemplingType;
			}
			set
			{
				if (_stemplingType != value)
					_isChanged = true;

				_stemplingType = value;
			}
		}

		public string BpaCi
		{
			get
			{
				return _bpaCi;
			}
			set
			{
				if (_bpaCi != value)
					_isChanged = true;

				_bpaCi = value;
			}
		}

		public string UserId
		{
			get
			{
				return _brukerId;
			}
			set
			{
				if (_brukerId != value)
					_isChanged = true;

				_brukerId = value;
			}
		}

		public DateTime CreatedDate
		{
			get
			{
				return _opprettet;
			}
			set
			{
				// CreatedDate is written without raising the change flag. No factory sets it, so
				// it stays DateTime.MinValue until storage supplies it.
				_opprettet = value;
			}
		}

		public int StempKode
		{
			get
			{
				return _stempKode;
			}
			set
			{
				if (_stempKode != value)
					_isChanged = true;

				_stempKode = value;
			}
		}

		/// <summary>
		/// Store several values, added click by click at terminal
		/// </summary>
		public string StempPfelt1
		{
			get
			{
				return _stempPfelt1;
			}
			set
			{
				if (_stempPfelt1 != value)
					_isChanged = true;

				_stempPfelt1 = value;
			}
		}

		public string StempPfelt2
		{
			get
			{
				return _stempPfelt2;
			}
			set
			{
				if (_stempPfelt2 != value)
					_isChanged = true;

				_stempPfelt2 = value;
			}
		}

		public string StempPfelt3
		{
			get
			{
				return _stempPfelt3;
			}
			set
			{
				if (_stempPfelt3 != value)
					_isChanged = true;

				_stempPfelt3 = value;
			}
		}

		public string StempPfelt4
		{
			get
			{
				return _stempPfelt4;
			}
			set
			{
				if (_stempPfelt4 != value)
					_isChanged = true;

				_stempPfelt4 = value;
			}
		}

		public string StempPfelt5
		{
			get
			{
				return _stempPfelt5;
			}
			set
			{
				if (_stempPfelt5 != value)
					_isChanged = true;

				_stempPfelt5 = value;
			}
		}

		public int StempSkiftNr
		{
			get
			{
				return _stempSkiftNr;
			}
			set
			{
				if (_stempSkiftNr != value)
					_isChanged = true;

				_stempSkiftNr = value;
			}
		}

		/// <summary>
		/// From mustering
		/// </summary>
		public string StempDelNr
		{
			get
			{
				return this._stempDelNr;
			}
			set
			{
				if (this._stempDelNr != value)
				{
					this._isChanged = true;
				}

				this._stempDelNr = value;
			}
		}

		/// <summary>
		/// From mustering
		/// </summary>
		public double RegistrationExtraQuantity
		{
			get
			{
				return this._stempDelAntall;
			}
			set
			{
				if (this._stempDelAntall != value)
				{
					this._isChanged = true;
				}

				this._stempDelAntall = value;
			}
		}

		/// <summary>
		/// Mustering: If this value is set to double.MinValue, then no value is set, or it wasn't selected from a CL_Scene = Mengde scene.
		/// </summary>
		public double RegistrationQuantity
		{
			get
			{
				return _stempAntall;
			}
			set
			{
				if (_stempAntall != value)
					_isChanged = true;

				_stempAntall = value;
			}
		}

		/// <summary>
		/// Mustering: If this value is set to double.MinValue, then no value is set, or it wasn't selected from a CL_Scene = Defect scene.
		/// </summary>
		public double RegistrationDefects
		{
			get
			{
				return _stempVrak;
			}
			set
			{
				if (_stempVrak != value)
					_isChanged = true;

				_stempVrak = value;
			}
		}

		public string Terminal
		{
			get
			{
				return _terminal;
			}
			set
			{
				if (_terminal != value)
					_isChanged = true;

				_terminal = value;
			}
		}

		public int RegistrationAbsenceCode
		{
			get
			{
				return _stempFravaerskode;
			}
			set
			{
				if (_stempFravaerskode != value)
					_isChanged = true;

				_stempFravaerskode = value;
			}
		}

		public int RegistrationOvertimeCode
		{
			get
			{
				return _stempOtKode;
			}
			set
			{
				if (_stempOtKode != value)
					_isChanged = true;

				_stempOtKode = value;
			}
		}

		public DateTime RegistrationReturnDate
		{
			get
			{
				return _stempReturDato;
			}
			set
			{
				if (_stempReturDato != value)
					_isChanged = true;

				_stempReturDato = value;
			}
		}

		public DateTime RegistrationReturnTime
		{
			get
			{
				return _stempReturTid;
			}
			set
			{
				if (_stempReturTid != value)
					_isChanged = true;

				_stempReturTid = value;
			}
		}

		public int CoreTime
		{
			get
			{
				return _kjaerneTid;
			}
			set
			{
				if (_kjaerneTid != value)
					_isChanged = true;

				_kjaerneTid = value;
			}
		}

		public DateTime RegistrationDate
		{
			get
			{
				return _stempletDato;
			}
			set
			{
				if (_stempletDato != value)
					_isChanged = true;

				_stempletDato = value;
			}
		}

		public DateTime RegistrationTimeCountedAs
		{
			get
			{
				return _stempTidRegnesSom;
			}
			set
			{
				// Only the time of day is compared. Example: moving the value from day A 08:00 to
				// day B 08:00 stores the new date but leaves IsChanged untouched.
				if (_stempTidRegnesSom.TimeOfDay != value.TimeOfDay)
					_isChanged = true;

				_stempTidRegnesSom = value;
			}
		}

		public long RegistrationJobId
		{
			get
			{
				
				return _stempJobbNr;
				
			}
			set
			{
				if (_stempJobbNr != value)
					_isChanged = true;

				_stempJobbNr = value;
			}
		}

		public string AlarmIdentifikasjon
		{
			get
			{
				return _alarmIdentifikasjon;
			}
			set
			{
				if (_alarmIdentifikasjon != value)
					_isChanged = true;

				_alarmIdentifikasjon = value;
			}
		}

		public DateTime RegistrationDateCountedAs
		{
			get
			{
				return _stempDatoRegnesSom;
			}
			set
			{
				if (_stempDatoRegnesSom != value)
					_isChanged = true;

				_stempDatoRegnesSom = value;
			}
		}

		public long RegistrationCostCenterId
		{
			get
			{
				return _stempKstedNr;
			}
			set
			{
				if (_stempKstedNr != value)
					_isChanged = true;

				_stempKstedNr = value;
			}
		}

		public DateTime RegistrationDateAndTime
		{
			get
			{
				return _stempDatoTid;
			}
			set
			{
				if (_stempDatoTid != value)
					_isChanged = true;

				_stempDatoTid = value;
			}
		}

		public DateTime DateCountedAs
		{
			get
			{
				return _datoRegnesSom;
			}
			set
			{
				if (_datoRegnesSom != value)
					_isChanged = true;

				_datoRegnesSom = value;
			}
		}

		/// <summary>
		/// Either the absence reason or the overtime reason
		/// </summary>
		public string RegistrationReason
		{
			get
			{
				return _stemplingBegrunnelse;
			}
			set
			{
				if (_stemplingBegrunnelse != value)
					_isChanged = true;

				_stemplingBegrunnelse = value;
			}
		}

		/// <summary>
		/// Gets or sets if this object is changed compared to the version last loaded or save from db
		/// </summary>
		public bool IsChanged
		{
			get
			{
				// Returns the raw flag. A registration made by a factory reports true, because
				// every factory assignment goes through a tracked setter.
				if (this._isChanged == true)
				{
					
					return true;
					
				}

				return false;

			}
			set
			{
				this._isChanged = value;
			}
		}
		/// <summary>
		/// Gets if this instance is new
		/// </summary>
		public bool IsNew
		{
			get
			{
				// Checks the literal -1, which is the value the default constructor copies from
				// SequenceNrDefaultValue. Assigning any other sequence number through
				// Sekvensnummer ends the new state. CompareTo and the validity check both branch
				// on this.
				if (_sekvensnummer == -1)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// The default constructor reads this as the marker for "not stored yet".
		/// </summary>
		public static int SequenceNrDefaultValue = -1;

		/// <summary>
		/// If you only sat the date the inn reg was valid valid (InnReg Date)
		/// otherwise only full time was sat.
		/// Moved from cargo.lib
		/// </summary>
		public bool IsDatoSet { get; set; }

		public RegistreringCargo Clone()
		{
			// MemberwiseClone makes a shallow copy. Value fields and strings are copied, but
			// reference-typed members such as the RegistrationJobs list are shared between the
			// original and the copy. The copy also keeps the current IsChanged state.
			return (RegistreringCargo)this.MemberwiseClone();
		}

		/// <summary>
		/// Returns false and a reason when this registration may not follow previousRegistration.
		/// previousRegistration may be null, meaning there is no earlier registration. The time
		/// check runs first and the type check second. When both fail, the reason from the type
		/// check wins, because it is written later.
		/// </summary>
		public bool CheckValidityComparedToPreviousRegistration(RegistreringCargo previousRegistration, out RegistrationOrderValidationFailureReasonEnum reason)
		{
			bool previousRegistrationExists = false;
			bool validityWasForCargo = true;
			reason = RegistrationOrderValidationFailureReasonEnum.NoError;

			if (previousRegistration != null)
				previousRegistrationExists = true;


			//If the stamping is not later than the previous stamping on the employee, it is only allowed on the same time
			//for saved and unchanged registrations where the sequence number is higher than the previous one
			if (previousRegistrationExists && this.RegistrationDateAndTime <= previousRegistration.RegistrationDateAndTime)
			{
				// An earlier-or-equal time passes only when the times are exactly equal, both
				// registrations are saved and unchanged, and this sequence number is higher.
				// Example: previous at 08:00 with sequence 10, this at 08:00 with sequence 11,
				// neither changed, passes. The same pair fails if this is new (sequence -1), has
				// been edited, or has sequence 9.
				if (!(RegistrationDateAndTime == previousRegistration.RegistrationDateAndTime) || IsChanged == true || IsNew == true || previousRegistration.IsChanged == true || previousRegistration.IsNew == true || Sekvensnummer <= previousRegistration.Sekvensnummer)
				{
					validityWasForCargo = false;
					reason = RegistrationOrderValidationFailureReasonEnum.CurrentHasLaterDateThanPreviousRegistration;
				}
			}


			// The switch is on this registration's type, then on the previous one's. A type check
			// only ever sets a failure. It never resets validityWasForCargo, so a failed time
			// check still decides the result.
			switch (this.RegistrationType)
			{
				//In
				case RegistrationTypes.IN:
					
					// With no previous registration an in is accepted. It can only follow an out,
					// an absence out or a full-day absence.
					if (previousRegistrationExists == true)
					{
						
						switch (previousRegistration.RegistrationType)
						{
							case RegistrationTypes.OUT:
							case RegistrationTypes.OUT_ABSENCE:
							case RegistrationTypes.ABSENCE:
								break;
							default:
								validityWasForCargo = false;
								reason = RegistrationOrderValidationFailureReasonEnum.InWhileNotOut;
								break;
						}
					}
					break;
				
				//Out
				case RegistrationTypes.OUT:

					if (previousRegistrationExists == true)
					{
						
						switch (previousRegistration.RegistrationType)
						{
							case RegistrationTypes.IN:
							case RegistrationTypes.IN_ABSENCE:
							case RegistrationTypes.OVERTIME:
							case RegistrationTypes.CHANGE_COST_CENTER:
							case RegistrationTypes.START_JOB:
							case RegistrationTypes.STOP_JOB:
							case RegistrationTypes.CHANGE_JOB:
							case RegistrationTypes.END_JOB:
							case RegistrationTypes.STOP_JOB_END:
							case RegistrationTypes.CONTINUE_JOB:
							case RegistrationTypes.RESTART_JOB:
							case RegistrationTypes.EXTRA_IN_MUSTERING:
							// The literal "SH" is accepted as a previous type only here, for OUT.
							// The OUT_ABSENCE list is otherwise the same but does not include it.
							case "SH":
								break;
							default:
								
								validityWasForCargo = false;
								reason = RegistrationOrderValidationFailureReasonEnum.OutWhileNotIn;
								break;
						}
						
					}
					else
					{
						
						// An out needs some earlier registration. Without one it fails with its
						// own reason rather than OutWhileNotIn.
						validityWasForCargo = false;
						reason = RegistrationOrderValidationFailureReasonEnum.OutWithNoPriorRegistration;
					}
					break;
				
				//Absence full day
				case RegistrationTypes.ABSENCE:
					
					// A full-day absence with no previous registration is accepted. After anything
					// other than an out, absence out or full-day absence, it fails with reason
					// OutWhileNotIn.
					if (previousRegistrationExists == true)
					{
						
						switch (previousRegistration.RegistrationType)
						{
							case RegistrationTypes.OUT:
							case RegistrationTypes.OUT_ABSENCE:
							case RegistrationTypes.ABSENCE:
								break;
							default:
								
								validityWasForCargo = false;
								reason = RegistrationOrderValidationFailureReasonEnum.OutWhileNotIn;
								break;
						}
					}
					break;
				
				//Absence out
				case RegistrationTypes.OUT_ABSENCE:

					// An absence out needs a previous registration that leaves the position
					// present: an in, absence in, overtime, cost center change, extra in mustering
					// or any job step.
					if (previousRegistrationExists == true)
					{
						
						switch (previousRegistration.RegistrationType)
						{
							case RegistrationTypes.IN:
							case RegistrationTypes.IN_ABSENCE:
							case RegistrationTypes.OVERTIME:
							case RegistrationTypes.CHANGE_COST_CENTER:
							case RegistrationTypes.START_JOB:
							case RegistrationTypes.STOP_JOB:
							case RegistrationTypes.CHANGE_JOB:
							case RegistrationTypes.END_JOB:
							case RegistrationTypes.STOP_JOB_END:
							case RegistrationTypes.CONTINUE_JOB:
							case RegistrationTypes.RESTART_JOB:
							case RegistrationTypes.EXTRA_IN_MUSTERING:
								break;
							default:
								
								validityWasForCargo = false;
								reason = RegistrationOrderValidationFailureReasonEnum.OutWhileNotIn;
								break;
						}
					}
					else
					{
						
						validityWasForCargo = false;
						reason = RegistrationOrderValidationFailureReasonEnum.OutWithNoPriorRegistration;
					}
					break;
				
				//Absence in
				case RegistrationTypes.IN_ABSENCE:
					if (previousRegistrationExists == true)
					{
						
						switch (previousRegistration.RegistrationType)
						{
							case RegistrationTypes.OUT:
							case RegistrationTypes.OUT_ABSENCE:
							case RegistrationTypes.ABSENCE:
								break;
							default:
								validityWasForCargo = false;
								reason = RegistrationOrderValidationFailureReasonEnum.InWhileNotOut;
								break;
						}
					}
					break;
				
				//Overtime
				case RegistrationTypes.OVERTIME:
					
					// Overtime accepts the same previous types as absence out, and it also
					// requires that a previous registration exists.
					if (previousRegistrationExists == true)
					{
						
						switch (previousRegistration.RegistrationType)
						{
							case RegistrationTypes.IN:
							case RegistrationTypes.IN_ABSENCE:
							case RegistrationTypes.OVERTIME:
							case RegistrationTypes.CHANGE_COST_CENTER:
							case RegistrationTypes.START_JOB:
							case RegistrationTypes.STOP_JOB:
							case RegistrationTypes.CHANGE_JOB:
							case RegistrationTypes.END_JOB:
							case RegistrationTypes.STOP_JOB_END:
							case RegistrationTypes.CONTINUE_JOB:
							case RegistrationTypes.RESTART_JOB:
							case RegistrationTypes.EXTRA_IN_MUSTERING:
								break;
							default:

								validityWasForCargo = false;
								reason = RegistrationOrderValidationFailureReasonEnum.OvertimeWhileNotIn;
								break;
						}
					}
					else
					{
						
						validityWasForCargo = false;
						reason = RegistrationOrderValidationFailureReasonEnum.OvertimeWithNoPriorRegistration;
					}
					break;
				//Change cost center, extra in mustering and job registrations
				case RegistrationTypes.CHANGE_COST_CENTER:
				case RegistrationTypes.START_JOB:
				case RegistrationTypes.STOP_JOB:
				case RegistrationTypes.CHANGE_JOB:
				case RegistrationTypes.END_JOB:
				case RegistrationTypes.STOP_JOB_END:
				case RegistrationTypes.CONTINUE_JOB:
				case RegistrationTypes.RESTART_JOB:
				case RegistrationTypes.EXTRA_IN_MUSTERING:
					
					// Cost center changes, extra in mustering and job steps share one rule. The
					// previous registration must exist and be one of the present-type
					// registrations listed below. Otherwise the job-change reasons are set.
					if (previousRegistrationExists == true)
					{
						
						switch (previousRegistration.RegistrationType)

						{
							case RegistrationTypes.IN:
							case RegistrationTypes.IN_ABSENCE:
							case RegistrationTypes.OVERTIME:
							case RegistrationTypes.CHANGE_COST_CENTER:
							case RegistrationTypes.START_JOB:
							case RegistrationTypes.STOP_JOB:
							case RegistrationTypes.CHANGE_JOB:
							case RegistrationTypes.END_JOB:
							case RegistrationTypes.STOP_JOB_END:
							case RegistrationTypes.CONTINUE_JOB:
							case RegistrationTypes.RESTART_JOB:
							case RegistrationTypes.EXTRA_IN_MUSTERING:
								break;
							default:
								
								validityWasForCargo = false;
								reason = RegistrationOrderValidationFailureReasonEnum.JobChangeWhileNotIn;
								break;
						}
						
					}
					else
					{
						
						validityWasForCargo = false;
						reason = RegistrationOrderValidationFailureReasonEnum.JobChangeWhileNoPriorRegistration;
					}
					break;
				default:
					// A null RegistrationType also lands here, because a switch on a null string
					// falls to default. Callers must be ready for a ValidationException instead of
					// a false result.
					throw new ValidationException("Invalid registation type when validating in conjunction with previous registration");
			}

			// True only if neither the time check nor the type switch set a failure. In that case
			// reason is still NoError.
			return validityWasForCargo;
		}

		/// <summary>
		/// Reflection-based equality over every public property of this type. This includes derived
		/// ones such as DateTime, IsNew, Pfelt1 to Pfelt5 and HasMultipleJobsSupport.
		/// checkIsChanged = false drops IsChanged from the comparison, so a saved copy and an
		/// edited-back copy can still match.
		/// </summary>
		public bool ErIdentisk(RegistreringCargo other, bool checkIsChanged = true)
		{
			// GetProperties() returns only public properties. Explicit interface implementations,
			// such as IJobbRegistrering.RegistrationJobs, are therefore never compared. other must
			// not be null, because GetValue needs a target for instance properties.
			foreach (PropertyInfo prop in typeof(RegistreringCargo).GetProperties())
			{
				if (prop.Name == "Opprettet")
				{
					continue;
				}
				
				//By default IsChanged is included in the comparison used when testing webresponses and this is included when testing if two registrations are identical.
				//In some cases we don't want to include IsChanged when checking if two registrations are identical, so the situation can handled when passing in checkIsChanged.
				if (checkIsChanged == false && prop.Name == "IsChanged")
				{
					continue;
				}

				// Values come back boxed. A DateTime, a double or a nullable int with no value is
				// compared through the boxed object below, and a null JobStatus becomes a null
				// reference.
				object thisValue = prop.GetValue(this, null);
				object compareValue = prop.GetValue(other, null);

				if (thisValue == null && compareValue != null)
				{
					return false;
				}

				if (compareValue == null && thisValue != null)
				{
					return false;
				}

				if (thisValue == null && compareValue == null)
				{
					continue;
				}

				// object.Equals compares the boxed values. Two doubles both set to
				// double.MinValue, or two equal DateTimes, count as identical.
				if (!thisValue.Equals(compareValue))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Puts the registration-specific fields back to their empty markers through the tracked
		/// setters. Any field that differed therefore raises IsChanged. Identity and time fields
		/// (sequence, position, dates, times) are left as they are.
		/// </summary>
		public void NullStillFelter()
		{
			this.UserId = "";
			this.Flagg = 0;
			// double.MinValue is the "no value" marker that the quantity properties describe, so
			// quantities and defects read as unset rather than zero.
			this.RegistrationQuantity = double.MinValue;
			this.RegistrationExtraQuantity = double.MinValue;
			this.StempDelNr="";
			this.RegistrationAbsenceCode = 0;
			// Job id 0 makes HasMultipleJobsSupport false. That property only reports true for
			// Int64.MinValue.
			this.RegistrationJobId = 0;
			this.StempKode = 1;
			this.RegistrationCostCenterId = Int64.MinValue;
			this.RegistrationReason = "";
			this.RegistrationType = "";
			this.RegistrationOvertimeCode = -1;
			this.RegistrationDefects = double.MinValue;
			this.Terminal = "";
		}

		/// <summary>
		/// Copies the five P-fields from the job straight into the backing fields. This bypasses
		/// the setters, so IsChanged is not raised. A null jobbCargo throws before any field is
		/// written.
		/// </summary>
		public void LeggTilPelter(JobbCargo jobbCargo)
		{
			this._stempPfelt1 = jobbCargo.Pfelt1Nr;
			this._stempPfelt2 = jobbCargo.Pfelt2Nr;
			this._stempPfelt3 = jobbCargo.Pfelt3Nr;
			this._stempPfelt4 = jobbCargo.Pfelt4Nr;
			this._stempPfelt5 = jobbCargo.Pfelt5Nr;
		}

		/// <summary>
		/// Sort is enabled by comparing dateandtime followed by the sequencenr
		/// </summary>
		public int CompareTo(RegistreringCargo other)
		{
			// When either side is unsaved, only the timestamp is compared. Example: a new
			// registration at 08:00 and a saved one at 08:00 compare as 0, so their relative order
			// is left to the sort algorithm. other must not be null.
			if (this.IsNew || other.IsNew)
			{
				return this.RegistrationDateAndTime.CompareTo(other.RegistrationDateAndTime);
			}
			else
			{
				//If id are old and compared then compared on both date and time and sequencenumber
				if (this.RegistrationDateAndTime.CompareTo(other.RegistrationDateAndTime) == 0)
				{
					// Two saved registrations with the same timestamp are ordered by sequence
					// number. Example: sequence 5 sorts before sequence 7 at the same 08:00.
					return this.Sekvensnummer.CompareTo(other.Sekvensnummer);
				}
				else
				{
					return this.RegistrationDateAndTime.CompareTo(other.RegistrationDateAndTime);
				}
			}
		}

		/// <summary>
		/// Read-only aliases of the StempPfelt properties, exposed for IPfeltFromCargo.
		/// </summary>
		public string Pfelt1 { get { return StempPfelt1; } }
		public string Pfelt2 { get { return StempPfelt2; } }
		public string Pfelt3 { get { return StempPfelt3; } }
		public string Pfelt4 { get { return StempPfelt4; } }
		public string Pfelt5 { get { return StempPfelt5; } }

		public override string ToString()
		{
			// Gives the sequence number, type and timestamp, for example "-1: <type> - <time>" for
			// an unsaved registration.
			return string.Format("{0}: {1} - {2}", this.Sekvensnummer, this.RegistrationType, this.RegistrationDateAndTime);
		}

		/// <summary>
		/// The factories call this after setting RegistrationType. Out gives 0, absence out and
		/// full-day absence give the current absence code, and every other listed type gives 1.
		/// </summary>
		public int GetStempKodeBasedOnlyOnStemplingType()
		{
			switch (this._stemplingType)
			{
				case RegistrationTypes.IN:
				case RegistrationTypes.EXTRA_IN_JOB_PRODUCTION:
				case RegistrationTypes.EXTRA_IN_MUSTERING: // skal stå på et skifteskjema 
					return 1;
				case RegistrationTypes.OUT:
					return 0;
				case RegistrationTypes.IN_ABSENCE:
					return 1;
				case RegistrationTypes.OUT_ABSENCE:
				case RegistrationTypes.ABSENCE:
					// At factory time the absence code is still 0 here. The explicit AbsenceCode
					// setters of the full-day and absence-out interfaces then copy the real code
					// into StempKode as well.
					return RegistrationAbsenceCode;
				case RegistrationTypes.OVERTIME:
					return 1;
				case RegistrationTypes.START_JOB:
				case RegistrationTypes.STOP_JOB:
				case RegistrationTypes.CHANGE_JOB:
				case RegistrationTypes.END_JOB:
				case RegistrationTypes.STOP_JOB_END:
				case RegistrationTypes.CONTINUE_JOB:
				case RegistrationTypes.RESTART_JOB:
					return 1;
				case RegistrationTypes.CHANGE_COST_CENTER:
					return 1;

				default:
					// A null type also reaches this throw. Any factory building a type missing
					// from this list throws before it returns.
					throw new NotImplementedException("Unknown registration type. Cannot return a correct StempKode.");
			}
		}

		#region TempForEasyMGratingFromOldCargo


		/// <summary>
		/// IRegistrering sees only a read-only view of the version. Writing still goes through the
		/// public StempVersjon property.
		/// </summary>
		long IRegistrering.StempVersjon
		{
			get { return _stempVersjon; }
		}

		/// <summary>
		/// Time.timeOfDay
		/// </summary>
		public TimeSpan Timestamp
		{
			get
			{
				// Reads the time of day from _tid only. The placeholder date stored alongside it
				// plays no part.
				return this._tid.TimeOfDay;
			}
			set
			{
				// Sets the same time of day on three fields through their tracked setters. Time
				// takes the placeholder date, while RegistrationDateAndTime and
				// RegistrationTimeCountedAs keep their own dates. Example: setting 07:15 moves
				// RegistrationDateAndTime from D 08:00 to D 07:15. Dato is not touched.
				DateTime min = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
				this.Time = min.Date.Add(value);
				this.RegistrationDateAndTime = this.RegistrationDateAndTime.Date.Add(value);
				this.RegistrationTimeCountedAs = this.RegistrationTimeCountedAs.Date.Add(value);
				
			}
		}

		RegistreringsFlaggEnum IRegistrering.Flagg
		{
			// No range check: any stored int becomes an enum value even if it has no named member.
			get { return (RegistreringsFlaggEnum)this._flagg; }
			
		}

		long IRegistrering.Sekvensnummer
		{
			get { return this._sekvensnummer; }
		}

		/// <summary>
		/// True only when StempKode equals the in code (REG_CODE_IN).
		/// </summary>
		bool IRegistrering.IsPresent
		{
			get { return this.StempKode == RegistreringKonstanter.REG_CODE_IN; }
		}

		#endregion // TempForEasyMGratingFromOldCargo

		#region IInnRegistrering interface implementations



		int IInnRegistrering.KalenderNr
		{
			// The getter reads the field and the setter goes through the public property. The two
			// behave the same, and neither raises IsChanged.
			get { return this._kalenderNr; }
			set { this.KalenderNr = value; }
		}

		int IInnRegistrering.SkjemaNr
		{
			get { return this._skjemaNr; }
			set { this.SkjemaNr = value; }
		}

		#endregion

		#region IAbsenceRegistration implementation

		int IAbsenceRegistration.AbsenceCode
		{
			get
			{
				// The general absence view. Setting the code here changes only
				// RegistrationAbsenceCode, not StempKode. Absence in relies on this to keep the
				// StempKode of 1 from creation.
				return this.RegistrationAbsenceCode;
			}
			set
			{
				this.RegistrationAbsenceCode = value;
			}
		}

		string IAbsenceRegistration.AbsenceReason
		{
			get
			{
				// Stored in the same field as OvertimeReason, so setting one overwrites the other.
				return this.RegistrationReason;
			}
			set
			{
				this.RegistrationReason = value;
			}
		}

		#endregion

		#region IFullDayAbsence implementation

		/// <summary>
		/// Overrides same property from IAbsenceRegistration. Value is set both to StempKode and to RegistrationAbsenceCode
		/// </summary>
		int IFulldayAbsenceRegistration.AbsenceCode
		{
			get
			{
				return this.RegistrationAbsenceCode;
			}
			set
			{
				// Keeps StempKode equal to the absence code, matching what
				// GetStempKodeBasedOnlyOnStemplingType returns for ABSENCE.
				this.RegistrationAbsenceCode = value;
				this.StempKode = value;
			}
		}

		#endregion

		#region IAbsenceOutRegistration implementation

		/// <summary>
		/// Overrides same property from IAbsenceRegistration. Value is set both to StempKode and to RegistrationAbsenceCode
		/// </summary>
		int IAbsenceOutRegistration.AbsenceCode
		{
			get
			{
				return this.RegistrationAbsenceCode;
			}
			set
			{
				// Same double write as the full-day view, matching the OUT_ABSENCE branch of
				// GetStempKodeBasedOnlyOnStemplingType.
				this.RegistrationAbsenceCode = value;
				this.StempKode = value;
			}
		}

		#endregion

		#region IJobbRegistration implementation

		public long JobbNr
		{
			get
			{
				// The job number is RegistrationJobId under another name, so it shares that
				// property's change tracking and the Int64.MinValue meaning used by
				// HasMultipleJobsSupport.
				return this.RegistrationJobId;
			}
			set
			{
				this.RegistrationJobId = value;
			}
		}

		/// <summary>
		/// Parallel jobs registration is not suport by old cargos
		/// </summary>
		List<Registrering.RegistrationJobCargo> IJobbRegistrering.RegistrationJobs { get; set; }

		/// <summary>
		/// Parallel jobs registration is not suport by old cargos
		/// </summary>
		public int? JobStatus { get; set; }

		#endregion

		#region IOvertimeRegistration implementation

		int IOvertimeRegistration.OvertimeCode
		{
			get
			{
				// Stores into RegistrationOvertimeCode, where NullStillFelter uses -1 as the empty
				// value.
				return this.RegistrationOvertimeCode;
			}
			set
			{
				this.RegistrationOvertimeCode = value;
			}
		}

		string IOvertimeRegistration.OvertimeReason
		{
			get
			{
				return this.RegistrationReason;
			}
			set
			{
				this.RegistrationReason = value;
			}
		}

		#endregion

		#region IChangeCostCenterRegistration Members

		/// <summary>
		/// From IChangeCostCenterRegistration
		/// </summary>
		long IChangeCostCenterRegistration.CostCenterId
		{
			// Stores into RegistrationCostCenterId, where NullStillFelter uses Int64.MinValue as
			// the empty value.
			get { return this.RegistrationCostCenterId; }
			set { this.RegistrationCostCenterId = value; }
		}

		#endregion



		#region IExtraInJobProductionRegistration implementation

		double IExtraInMusteringRegistration.ExtraQuantity
		{
			get
			{
				// Extra quantity and extra id share StempDelAntall and StempDelNr, the same fields
				// as RegistrationExtraQuantity and StempDelNr.
				return this.RegistrationExtraQuantity;
			}
			set
			{
				this.RegistrationExtraQuantity = value;
			}
		}

		string IExtraInMusteringRegistration.ExtraId
		{
			get
			{
				return this.StempDelNr;
			}
			set
			{
				this.StempDelNr = value;
			}
		}

		#endregion

		#region IJobbregistreringWithAntallAndVrak implementation

		double IJobbregistreringWithAntallAndVrak.Antall
		{
			get
			{
				// Antall and Vrak map onto RegistrationQuantity and RegistrationDefects. A job
				// factory without these arguments leaves both at 0, not at the double.MinValue
				// marker.
				return this.RegistrationQuantity;
			}
			set
			{
				this.RegistrationQuantity = value;
			}
		}

		double IJobbregistreringWithAntallAndVrak.Vrak
		{
			get
			{
				return this.RegistrationDefects;
			}
			set
			{
				this.RegistrationDefects = value;
			}
		}

		#endregion

		#region Static factory methods

		// *** BASES ***
		internal static T CreateRegistrering<T>(string stemplingType, long positionId, DateTime registrationDateTime, string terminal, string brukerId, bool isOnlineRegistration = true) where T : IRegistrering
		{
			// The short form: the actual time equals the registration time and the flag is 0.
			return CreateRegistrering<T>(stemplingType, positionId, registrationDateTime, registrationDateTime, terminal, brukerId, isOnlineRegistration, 0);
		}

		/// <summary>
		/// Builds a new, unsaved registration and fills it through the tracked setters, so the
		/// result has IsNew and IsChanged both true. Sekvensnummer stays -1 and CreatedDate stays
		/// unset.
		/// </summary>
		internal static T CreateRegistrering<T>(string stemplingType, long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, bool isOnlineRegistration = true, int flag = 0) where T : IRegistrering
		{
			var cargo = new RegistreringCargo() { PositionId = positionId };
			// "" marks the registration as online and "0" as offline. IsOnlineRegistration reads
			// this back.
			cargo.BpaMode = isOnlineRegistration ? "" : "0";

			// Only RegistrationDateAndTime takes actualDateTime. Dato, Time, RegistrationDate,
			// DateCountedAs and RegistrationTimeCountedAs all come from registrationDateTime.
			// Example: a stamp made at 08:05 but counted as 08:00 stores 08:05 here and 08:00 in
			// the other fields.
			cargo.RegistrationDateAndTime = actualDateTime;
			cargo.Dato = registrationDateTime.Date;
			IRegistrering iregistrering = cargo;
			// Only the time of day is kept, placed on the WinTid minimum date. DateTime and
			// Timestamp ignore that date part.
			cargo.Time = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID().Date.Add(registrationDateTime.TimeOfDay);

			cargo.RegistrationDate = cargo.Dato;
			cargo.RegistrationTimeCountedAs = cargo.Time;
			cargo.DateCountedAs = cargo.Dato;
			cargo.Terminal = terminal;
			cargo.UserId = brukerId;
			cargo.RegistrationType = stemplingType;
			// Must come after RegistrationType, because the code is read from _stemplingType. A
			// type missing from that method's list throws NotImplementedException here.
			cargo.StempKode = cargo.GetStempKodeBasedOnlyOnStemplingType();
			cargo.Flagg = flag;

			// The cargo implements every role interface, so the cast succeeds for each T these
			// factories use. An IRegistrering type it does not implement would throw
			// InvalidCastException.
			return (T)iregistrering;
		}

		// *** INN REGISTRATION ***

		public static IInnRegistrering CreateInnRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, int skjemaNr = -1, int kalenderNr = -1, bool isOnlineRegistration = true, int flag = 0)
		{
			// Short form with the actual time equal to the registration time. Schema and calendar
			// default to -1, meaning unknown.
			return CreateInnRegistrering(positionId, registrationDateTime, registrationDateTime, terminal, brukerId, skjemaNr, kalenderNr, isOnlineRegistration, flag);
		}

		public static IInnRegistrering CreateInnRegistrering(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, int skjemaNr = -1, int kalenderNr = -1, bool isOnlineRegistration = true, int flag = 0)
		{
			var registrering = CreateRegistrering<IInnRegistrering>(RegistrationTypes.IN, positionId, registrationDateTime, actualDateTime, terminal, brukerId, isOnlineRegistration, flag);
			// These go through the IInnRegistrering setters and do not raise IsChanged, although
			// the base factory has already raised it.
			registrering.SkjemaNr = skjemaNr;
			registrering.KalenderNr = kalenderNr;
			return registrering;
		}

		// *** OUT REGISTRATION ***

		public static IOutRegistration CreateUtRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, bool isOnlineRegistration = true)
		{
			return CreateUtRegistrering(positionId, registrationDateTime, registrationDateTime, terminal, brukerId, isOnlineRegistration);
		}

		public static IOutRegistration CreateUtRegistrering(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, bool isOnlineRegistration = true)
		{
			// An out needs nothing beyond the base fields. Its StempKode comes out as 0 from the
			// type lookup.
			var outReg = CreateRegistrering<IOutRegistration>(RegistrationTypes.OUT, positionId, registrationDateTime, actualDateTime, terminal, brukerId, isOnlineRegistration);
			return outReg;
		}
		// *** OVERTID REGISTRATION ***

		public static IOvertimeRegistration CreateOvertidRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, int overtidskode, string overtidsbegrunnelse, bool isOnlineRegistration = true)
		{
			return CreateOvertidRegistrering(positionId, registrationDateTime, registrationDateTime, terminal, brukerId, overtidskode, overtidsbegrunnelse, isOnlineRegistration);
		}

		public static IOvertimeRegistration CreateOvertidRegistrering(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, int overtidskode, string overtidsbegrunnelse, bool isOnlineRegistration = true)
		{
			var registrering = CreateRegistrering<IOvertimeRegistration>(RegistrationTypes.OVERTIME, positionId, registrationDateTime, actualDateTime, terminal, brukerId, isOnlineRegistration);
			// The overtime reason goes into RegistrationReason, the same field used for absence
			// reasons.
			registrering.OvertimeCode = overtidskode;
			registrering.OvertimeReason = overtidsbegrunnelse;
			return registrering;
		}

		// *** FRAVAER HELDAG REGISTRATION ***

		public static IFulldayAbsenceRegistration CreateFravaerHeldagRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, int fravaerskode, string absenceReason, bool isOnlineRegistration = true)
		{
			// There is no actual-time overload for full-day absence: the actual time equals the
			// registration time and the flag is 0. AbsenceCode set through this interface also
			// updates StempKode.
			var registrering = CreateRegistrering<IFulldayAbsenceRegistration>(RegistrationTypes.ABSENCE, positionId, registrationDateTime, terminal, brukerId, isOnlineRegistration);
			registrering.AbsenceCode = fravaerskode;
			registrering.AbsenceReason = absenceReason;
			return registrering;
		}

		// *** FRAVAER UT REGISTRATION ***

		public static IAbsenceOutRegistration CreateFravaerUtRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, int fravaerskode, string absenceReason, bool isOnlineRegistration = true)
		{
			return CreateFravaerUtRegistrering(positionId, registrationDateTime, registrationDateTime, terminal, brukerId, fravaerskode, absenceReason, isOnlineRegistration);
		}

		public static IAbsenceOutRegistration CreateFravaerUtRegistrering(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, int fravaerskode, string absenceReason, bool isOnlineRegistration = true, int flag = 0)
		{
			// This is the only absence factory that passes a flag to the base. The AbsenceCode set
			// afterwards replaces the 0 StempKode from creation.
			var registrering = CreateRegistrering<IAbsenceOutRegistration>(RegistrationTypes.OUT_ABSENCE, positionId, registrationDateTime, actualDateTime, terminal, brukerId, isOnlineRegistration, flag);
			registrering.AbsenceCode = fravaerskode;
			registrering.AbsenceReason = absenceReason;
			return registrering;
		}

		// *** FRAVAER INN REGISTRATION ***

		public static IAbsenceInRegistration CreateFravaerInnRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, int fravaerskode, string absenceReason, bool isOnlineRegistration = true)
		{
			return CreateFravaerInnRegistrering(positionId, registrationDateTime, registrationDateTime, terminal, brukerId, fravaerskode, absenceReason, isOnlineRegistration);
		}

		public static IAbsenceInRegistration CreateFravaerInnRegistrering(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, int fravaerskode, string absenceReason, bool isOnlineRegistration = true)
		{
			// An absence in keeps StempKode 1 from the type lookup, and the code is stored only in
			// RegistrationAbsenceCode.
			var registrering = CreateRegistrering<IAbsenceInRegistration>(RegistrationTypes.IN_ABSENCE, positionId, registrationDateTime, actualDateTime, terminal, brukerId, isOnlineRegistration);
			registrering.AbsenceCode = fravaerskode;
			registrering.AbsenceReason = absenceReason;
			return registrering;
		}

		// *** BYTT KOSTNADSSTED REGISTRATION ***

		public static IChangeCostCenterRegistration CreateByttKostnadsstedRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, long kostnadsstedNr, bool isOnlineRegistration = true)
		{
			// Sets only the cost center id. The earlier tracked setters have already raised
			// IsChanged.
			var registrering = CreateRegistrering<IChangeCostCenterRegistration>(RegistrationTypes.CHANGE_COST_CENTER, positionId, registrationDateTime, terminal, brukerId, isOnlineRegistration);
			registrering.CostCenterId = kostnadsstedNr;
			return registrering;
		}

		#endregion

		public bool IsInTypeOfRegistration
		{
			// Absence in counts as an in-type registration. Overtime and the job steps do not.
			get { return CheckIsInTypeOfRegistration(this.RegistrationType); }
		}

		public bool IsOutTypeOfRegistration
		{
			get { return CheckIsOutTypeOfRegistration(this.RegistrationType); }
		}

		public bool IsJobTypeOfRegistration
		{
			get { return CheckIsJobTypeOfRegistration(this.RegistrationType); }
		}

		public bool IsOvertimeRegistration
		{
			get { return CheckIsOvertimeRegistration(this.RegistrationType); }
		}

		public bool HasMultipleJobsSupport
		{
			get
			{
				// Int64.MinValue in the job id marks a registration whose jobs are carried
				// elsewhere. 0, the value from NullStillFelter and the default constructor, reads
				// as false.
				return RegistrationJobId == Int64.MinValue;
			}
		}

		#region IStempRegistrering

		#region Static factory methods

		internal static IJobbRegistrering CreateJobbRegistrering(string registreringType, long positionId, DateTime registrationDateTime, string terminal, string brukerId, long jobbNr, bool isOnlineRegistration = true)
		{
			// Quantities stay 0 from the default field values, and RegistrationJobs stays null.
			// Only the WithAntallAndVrak variant fills the list.
			var registrering = CreateRegistrering<IJobbRegistrering>(registreringType, positionId, registrationDateTime, terminal, brukerId, isOnlineRegistration);
			registrering.JobbNr = jobbNr;
			return registrering;
		}

		internal static IJobbregistreringWithAntallAndVrak CreateJobbRegistreringWithAntallAndVrak(string registreringType, long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, long jobbNr, double antall, double vrak, int? jobStatus = null, bool isOnlineRegistration = true, List<RegistrationJobCargo> registrationJobs = null)
		{
			// Passes no flag, so the base sets Flagg to 0.
			var registrering = CreateRegistrering<IJobbregistreringWithAntallAndVrak>(registreringType, positionId, registrationDateTime, actualDateTime, terminal, brukerId, isOnlineRegistration);
			registrering.JobbNr = jobbNr;
			registrering.Antall = antall;
			registrering.Vrak = vrak;
			registrering.JobStatus = jobStatus;
			// The list is replaced with an empty one when null, so registrations from this factory
			// never expose a null RegistrationJobs.
			registrering.RegistrationJobs = registrationJobs ?? new List<RegistrationJobCargo>();
			return registrering;
		}

		// *** START JOB REGISTRATION ***



		#region Cargo legacy support

		public static IStartJobbRegistrering CreateStartJobbregistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, long jobbNr, bool isOnlineRegistration = true)
		{
			
			// The cast succeeds because every factory returns the same RegistreringCargo, which
			// implements IStartJobbRegistrering.
			return (IStartJobbRegistrering)CreateJobbRegistrering(RegistrationTypes.START_JOB, positionId, registrationDateTime, terminal, brukerId, jobbNr, isOnlineRegistration);
		}

		// *** END JOB REGISTRATION ***

		public static IAvsluttJobbRegistrering CreateAvsluttJobbregistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, long jobbNr, double antall = 0, double vrak = 0, int? jobStatus = null, bool isOnlineRegistration = true, List<RegistrationJobCargo> registrationJobs = null)
		{
			// Short form: the actual time equals the registration time, and the quantity and
			// defects default to 0.
			return CreateAvsluttJobbregistrering(positionId, registrationDateTime, registrationDateTime, terminal, brukerId, jobbNr, antall, vrak, jobStatus, isOnlineRegistration, registrationJobs);
		}

		public static IAvsluttJobbRegistrering CreateAvsluttJobbregistrering(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, long jobbNr, double antall = 0, double vrak = 0, int? jobStatus = null, bool isOnlineRegistration = true, List<RegistrationJobCargo> registrationJobs = null)
		{
			
			return (IAvsluttJobbRegistrering)CreateJobbRegistreringWithAntallAndVrak(RegistrationTypes.END_JOB, positionId, registrationDateTime, actualDateTime, terminal, brukerId, jobbNr, antall, vrak, jobStatus, isOnlineRegistration, registrationJobs);
		}

		// *** RESTART JOB REGISTRATION ***

		public static IRestartJobbRegistrering CreateRestartJobbregistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, long jobbNr, bool isOnlineRegistration = true)
		{
			return (IRestartJobbRegistrering)CreateJobbRegistrering(RegistrationTypes.RESTART_JOB, positionId, registrationDateTime, terminal, brukerId, jobbNr, isOnlineRegistration);
		}

		// *** STOP JOB REGISTRATION ***

		public static IAvbrytJobbRegistrering CreateAvbrytJobbregistrering(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, long jobbNr, double antall = 0, double vrak = 0, int? jobStatus = null, bool isOnlineRegistration = true)
		{
			// Shares the STOP_JOB type with CreateStopJobRegistration but takes no job list, so it
			// always gets an empty one.
			return (IAvbrytJobbRegistrering)CreateJobbRegistreringWithAntallAndVrak(RegistrationTypes.STOP_JOB, positionId, registrationDateTime, actualDateTime, terminal, brukerId, jobbNr, antall, vrak, jobStatus, isOnlineRegistration);
		}

		// *** CHANGE JOB REGISTRATION ***

		public static IByttJobbRegistrering CreateByttJobbregistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, long jobbNr, double antall = 0, double vrak = 0, int? jobStatus = null, bool isOnlineRegistration = true, List<RegistrationJobCargo> registrationJobs = null)
		{
			return CreateByttJobbregistrering(positionId, registrationDateTime, registrationDateTime, terminal, brukerId, jobbNr, antall, vrak, jobStatus, isOnlineRegistration, registrationJobs);
		}
	

		public static IByttJobbRegistrering CreateByttJobbregistrering(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, long jobbNr, double antall = 0, double vrak = 0, int? jobStatus = null, bool isOnlineRegistration = true, List<RegistrationJobCargo> registrationJobs = null)
		{
			
			// A job change carries quantity, defects, status and the optional job list, like
			// END_JOB.
			return (IByttJobbRegistrering)CreateJobbRegistreringWithAntallAndVrak(RegistrationTypes.CHANGE_JOB, positionId, registrationDateTime, actualDateTime, terminal, brukerId, jobbNr, antall, vrak, jobStatus, isOnlineRegistration, registrationJobs);
		}

		// *** STOP JOB SLUTT REGISTRATION ***

		public static IAvbrytJobbRegistrering CreateStopJobRegistration(long positionId, DateTime registrationDateTime, string terminal, string brukerId, long jobbNr, double antall = 0, double vrak = 0, int? jobStatus = null, bool isOnlineRegistration = true, List<RegistrationJobCargo> registrationJobs = null)
		{
			return CreateStopJobRegistration(positionId, registrationDateTime, registrationDateTime, terminal, brukerId, jobbNr, antall, vrak, jobStatus, isOnlineRegistration, registrationJobs);
		}


		public static IAvbrytJobbRegistrering CreateStopJobRegistration(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, long jobbNr, double antall = 0, double vrak = 0, int? jobStatus = null, bool isOnlineRegistration = true, List<RegistrationJobCargo> registrationJobs = null)
		{
			// The list-taking counterpart of CreateAvbrytJobbregistrering, giving the same
			// STOP_JOB type.
			return (IAvbrytJobbRegistrering)CreateJobbRegistreringWithAntallAndVrak(RegistrationTypes.STOP_JOB, positionId, registrationDateTime, actualDateTime, terminal, brukerId, jobbNr, antall, vrak, jobStatus, isOnlineRegistration, registrationJobs);
		}


		// *** CHANGE AND STOP JOB REGISTRATION ***

		public static IByttAvsluttJobbRegistrering CreateByttAvsluttJobbregistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, long jobbNr, double antall = 0, double vrak = 0, int? jobStatus = null, bool isOnlineRegistration = true)
		{
			return CreateByttAvsluttJobbregistrering(positionId, registrationDateTime, registrationDateTime, terminal, brukerId, jobbNr, antall, vrak, jobStatus, isOnlineRegistration);
		}

		public static IByttAvsluttJobbRegistrering CreateByttAvsluttJobbregistrering(long positionId, DateTime registrationDateTime, DateTime actualDateTime, string terminal, string brukerId, long jobbNr, double antall = 0, double vrak = 0, int? jobStatus = null, bool isOnlineRegistration = true)
		{
			
			// Uses STOP_JOB_END and takes no job list, so the list is always empty.
			return (IByttAvsluttJobbRegistrering)CreateJobbRegistreringWithAntallAndVrak(RegistrationTypes.STOP_JOB_END, positionId, registrationDateTime, actualDateTime, terminal, brukerId, jobbNr, antall, vrak, jobStatus, isOnlineRegistration);
		}

		// *** CONTINUE JOB REGISTRATION ***

		public static IFortsettJobbRegistrering CreateFortsettJobbRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, long jobbNr, bool isOnlineRegistration = true)
		{
			// A continue step carries only the job number. Its quantities stay at 0.
			return (IFortsettJobbRegistrering)CreateJobbRegistrering(RegistrationTypes.CONTINUE_JOB, positionId, registrationDateTime, terminal, brukerId, jobbNr, isOnlineRegistration);
		}

		// *** EXTRA IN JOB PRODUCTION ***

		public static IExtraInJobProductionRegistration CreateTilleggMotJobbProduksjonRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, long jobbNr, double delAntall = 0, string delNr = "", bool isOnlineRegistration = true)
		{
			// The job factory sets RegistrationType and JobbNr. The cast then reaches the extra
			// quantity and extra id members, which are assigned afterwards.
			var jobRegistration = CreateJobbRegistrering(RegistrationTypes.EXTRA_IN_JOB_PRODUCTION, positionId, registrationDateTime, terminal, brukerId, jobbNr, isOnlineRegistration);
			IExtraInJobProductionRegistration registration = (IExtraInJobProductionRegistration)jobRegistration;
			registration.ExtraQuantity = delAntall;
			registration.ExtraId = delNr;
			return (IExtraInJobProductionRegistration)jobRegistration;
		}

		#endregion

		#endregion

		#region Extra in registrations

		public static IExtraInMusteringRegistration CreateTilleggMotMoenstringRegistrering(long positionId, DateTime registrationDateTime, string terminal, string brukerId, double delAntall = 0, string delNr = "", bool isOnlineRegistration = true)
		{
			// Not a job step: no job number is set. The extra quantity and id go into
			// RegistrationExtraQuantity and StempDelNr.
			var registrering = CreateRegistrering<IExtraInMusteringRegistration>(RegistrationTypes.EXTRA_IN_MUSTERING, positionId, registrationDateTime, terminal, brukerId, isOnlineRegistration);
			registrering.ExtraQuantity = delAntall;
			registrering.ExtraId = delNr;
			return registrering;
		}

		#endregion

		#region Type helpers

		public static bool CheckIsInTypeOfRegistration(string registrationType)
		{
			// Null or any other type gives false. Overtime is kept separate in
			// CheckIsOvertimeRegistration.
			return registrationType == RegistrationTypes.IN || registrationType == RegistrationTypes.IN_ABSENCE;
		}

		public static bool CheckIsOutTypeOfRegistration(string registrationType)
		{
			return registrationType == RegistrationTypes.OUT || registrationType == RegistrationTypes.OUT_ABSENCE;
		}

		public static bool CheckIsOvertimeRegistration(string registrationType)
		{
			return registrationType == RegistrationTypes.OVERTIME;
		}

		public static bool CheckIsJobTypeOfRegistration(string registrationType)
		{
			// The seven job step types. EXTRA_IN_JOB_PRODUCTION and CHANGE_COST_CENTER are not
			// among them. A null type gives false, and the array is rebuilt on each call.
			var jobbRegistrationTypes = new string[] { RegistrationTypes.END_JOB, RegistrationTypes.STOP_JOB, RegistrationTypes.CHANGE_JOB, RegistrationTypes.START_JOB, RegistrationTypes.STOP_JOB_END, RegistrationTypes.CONTINUE_JOB, RegistrationTypes.RESTART_JOB};
			return jobbRegistrationTypes.Contains(registrationType);
		}

		#endregion

		#endregion
	}
}
