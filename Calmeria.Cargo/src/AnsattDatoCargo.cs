/*
 * Serializable record of one employee on one date, keyed by AnsattNr and Dato, that tracks whether
 * any of its values changed. Each setter compares the incoming value with the stored one and
 * raises a shared _isChanged flag only on a real difference. Both constructors leave the flag
 * false. IsNew is not stored but derived from AnsattNr still being -1. For auditing, GetAuditData
 * delegates to AuditableExtensions.GetProperties, and ListPropertiesExcludedFromAudit supplies
 * property names by string.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
	/// <summary>
	/// En Cargo-klasse representerer en datatransportklasse.
	/// I dette tilfellet inneholder klassen informasjon om en ansatts dato.
	/// </summary>
	[Serializable]
	public class AnsattDatoCargo : IAuditable
	{
		#region Constructors and Finalizers

		/// <summary>
		/// Leaves every field at its declared default, so AnsattNr is -1, IsNew is true, IsChanged
		/// is false, and several numeric fields hold their type's MinValue.
		/// </summary>
		public AnsattDatoCargo()
		{
		}

		/// <summary>
		/// Writes the backing fields directly rather than through the setters, so no change is
		/// recorded while the values are loaded. Passing ansattNr -1 still yields an instance whose
		/// IsNew is true.
		/// </summary>
		public AnsattDatoCargo(long ansattNr, DateTime dato, int periodeNr, int berKode, int sisteOtKode, int sisteFravaerKode,
													 long sisteJobbNr, int mSkjema, int pSkjema, int korrMskjema, int korrPskjema, double restSumTid, int godkjent, string godkjentAv, DateTime godkjentDato, bool berFra,
													 bool fordeltFerdig, long sisteKsted, bool prodOverfort, int lonnOverfort, int fravOverfort, string overfortAv,
													 DateTime overfortDato, bool amlIsCalculated)
		{
			_ansattNr = ansattNr;
			_dato = dato;
			_periodeNr = periodeNr;
			_berKode = berKode;
			_amlIsCalculated = amlIsCalculated;
			_sisteOtKode = sisteOtKode;
			_sisteFravaerKode = sisteFravaerKode;
			_sisteJobbNr = sisteJobbNr;
			_mSkjema = mSkjema;
			_pSkjema = pSkjema;
			_korrMskjema = korrMskjema;
			_korrPskjema = korrPskjema;
			_restSumTid = restSumTid;
			_godkjent = godkjent;
			_godkjentAv = godkjentAv;
			_godkjentDato = godkjentDato;
			_berFra = berFra;
			_fordeltFerdig = fordeltFerdig;
			_sisteKsted = sisteKsted;
			_prodOverfort = prodOverfort;
			_lonnOverfort = lonnOverfort;
			_fravOverfort = fravOverfort;
			_overfortAv = overfortAv;
			_overfortDato = overfortDato;
			// Clearing the flag last makes a fully populated instance report IsChanged false until
			// a setter later receives a different value.
			_isChanged = false;
		}

		#endregion

		#region Keyfields

		public long AnsattNr
		{
			get { return _ansattNr; }
			set
			{
				// The flag is only ever raised here, never lowered: changing AnsattNr from 5 to 6
				// and back to 5 leaves IsChanged true. Assigning the same value leaves the flag as
				// it was. Every other setter in the class follows this pattern.
				if (_ansattNr != value)
				{
					_isChanged = true;
				}
				_ansattNr = value;
			}
		}

		public DateTime Dato
		{
			get { return _dato; }
			set
			{
				if (_dato != value)
				{
					_isChanged = true;
				}
				_dato = value;
			}
		}

		#endregion

		#region Properties

		public int PeriodeNr
		{
			get { return _periodeNr; }
			set
			{
				if (_periodeNr != value)
				{
					_isChanged = true;
				}
				_periodeNr = value;
			}
		}

		public int BerKode
		{
			get { return _berKode; }
			set
			{
				if (_berKode != value)
				{
					_isChanged = true;
				}
				_berKode = value;
			}
		}

		/// <summary>
		/// Derived with no backing field: true only when BerKode is exactly 1. The default 0 and
		/// every other code give false.
		/// </summary>
		public bool DayIsCalculated
		{
			get { return BerKode == 1; }
		}

		/// <summary>
		/// Read-only alias that returns BerFra unchanged, so it changes whenever BerFra is set.
		/// </summary>
		public bool DayRequiresAbsenceCalculation
		{
			get { return BerFra; }
		}

		public bool AmlIsCalculated
		{
			get { return _amlIsCalculated; }
			set 
			{
				if (_amlIsCalculated != value)
				{
					_isChanged = true;
				}
				_amlIsCalculated = value;
			}
		}

		public int SisteOtKode
		{
			get { return _sisteOtKode; }
			set
			{
				if (_sisteOtKode != value)
				{
					_isChanged = true;
				}
				_sisteOtKode = value;
			}
		}

		public int SisteFravaerKode
		{
			get { return _sisteFravaerKode; }
			set
			{
				if (_sisteFravaerKode != value)
				{
					_isChanged = true;
				}
				_sisteFravaerKode = value;
			}
		}

		public long SisteJobbNr
		{
			get { return _sisteJobbNr; }
			set
			{
				if (_sisteJobbNr != value)
				{
					_isChanged = true;
				}
				_sisteJobbNr = value;
			}
		}

		public int MSkjema
		{
			get { return _mSkjema; }
			set
			{
				if (_mSkjema != value)
				{
					_isChanged = true;
				}
				_mSkjema = value;
			}
		}

		public int PSkjema
		{
			get { return _pSkjema; }
			set
			{
				if (_pSkjema != value)
				{
					_isChanged = true;
				}
				_pSkjema = value;
			}
		}

		public int KorrMskjema
		{
			get { return _korrMskjema; }
			set
			{
				if (_korrMskjema != value)
				{
					_isChanged = true;
				}
				_korrMskjema = value;
			}
		}

		public int KorrPskjema
		{
			get { return _korrPskjema; }
			set
			{
				if (_korrPskjema != value)
				{
					_isChanged = true;
				}
				_korrPskjema = value;
			}
		}

		public double RestSumTid
		{
			get { return _restSumTid; }
			set
			{
				// The comparison is exact on doubles, so a value that differs only by rounding,
				// such as 0.1 + 0.2 against 0.3, still counts as a change.
				if (_restSumTid != value)
				{
					_isChanged = true;
				}
				_restSumTid = value;
			}
		}

		public int Godkjent
		{
			get { return _godkjent; }
			set
			{
				if (_godkjent != value)
				{
					_isChanged = true;
				}
				_godkjent = value;
			}
		}

		public ApprovalStatusEnum ApprovalStatus
		{
			// A plain cast from the stored int with no range check: a Godkjent value with no
			// matching enum member comes back as an unnamed ApprovalStatusEnum value instead of
			// throwing.
			get { return (ApprovalStatusEnum) Godkjent; }
		}

		public string GodkjentAv
		{
			get { return _godkjentAv; }
			set
			{
				// String != compares contents, so the same text in a new string object is not a
				// change, but null against an empty string is.
				if (_godkjentAv != value)
				{
					_isChanged = true;
				}
				_godkjentAv = value;
			}
		}

		public DateTime GodkjentDato
		{
			get { return _godkjentDato; }
			set
			{
				if (_godkjentDato != value)
				{
					_isChanged = true;
				}
				_godkjentDato = value;
			}
		}

		public bool BerFra
		{
			get { return _berFra; }
			set
			{
				if (_berFra != value)
				{
					_isChanged = true;
				}
				_berFra = value;
			}
		}

		public bool FordeltFerdig
		{
			get { return _fordeltFerdig; }
			set
			{
				if (_fordeltFerdig != value)
				{
					_isChanged = true;
				}
				_fordeltFerdig = value;
			}
		}

		public long SisteKsted
		{
			get { return _sisteKsted; }
			set
			{
				if (_sisteKsted != value)
				{
					_isChanged = true;
				}
				_sisteKsted = value;
			}
		}

		public bool ProdOverfort
		{
			get { return _prodOverfort; }
			set
			{
				if (_prodOverfort != value)
				{
					_isChanged = true;
				}
				_prodOverfort = value;
			}
		}

		public int LonnOverfort
		{
			get { return _lonnOverfort; }
			set
			{
				if (_lonnOverfort != value)
				{
					_isChanged = true;
				}
				_lonnOverfort = value;
			}
		}

		public int FravOverfort
		{
			get { return _fravOverfort; }
			set 
			{
				if (_fravOverfort != value)
				{
					_isChanged = true;
				}
				_fravOverfort = value;
			}
		}

		public string OverfortAv
		{
			get { return _overfortAv; }
			set
			{
				if (_overfortAv != value)
				{
					_isChanged = true;
				}
				_overfortAv = value;
			}
		}

		public DateTime OverfortDato
		{
			get { return _overfortDato; }
			set
			{
				if (_overfortDato != value)
				{
					_isChanged = true;
				}
				_overfortDato = value;
			}
		}

		#endregion

		#region IPersistable Members

		/// <summary>
		/// The IsChanged property indicates the Cargo state, relative to the underlying data in the database.
		/// </summary>
		public bool IsChanged
		{
			get
			{
				if (_isChanged)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			// This setter is the only way to lower the flag after a property setter has raised it.
			set { _isChanged = value; }
		}

		/// <summary>
		/// The IsNew property indicates the Cargo state, relative to the underlying data in the database.
		/// </summary>
		public bool IsNew
		{
			get
			{
				// IsNew has no field or setter of its own; it follows AnsattNr, so assigning -1 to
				// AnsattNr makes the instance count as new again.
				if (_ansattNr == -1)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		#endregion

		#region IAuditable Members

		public Dictionary<AuditLogDataKey, object> GetAuditData()
		{
			// The audit dictionary is built by the shared helper from this instance.
			return AuditableExtensions.GetProperties(this);
		}

		public string[] ListPropertiesExcludedFromAudit()
		{
			// A new array is returned on each call. The names must match property names exactly as
			// strings, so renaming a property without updating this list makes the entry name
			// nothing.
			return new[]
			{
				"IsNew",
				"IsChanged",
				"ApprovalStatus",
				"BerKode",
				"PeriodeNr",
				"SisteKsted",
				"BerFra",
				"SisteOtKode",
				"SisteFravaerKode",
				"SisteJobbNr",
				"MSkjema",
				"PSkjema",
				"KorrMskjema",
				"KorrPskjema",
				"RestSumTid",
				"AmlIsCalculated",
				"DayIsCalculated",
				"DayRequiresAbsenceCalculation"
			};
		}

		#endregion

		#region Protected Variables

		/// <summary>
		/// -1 is the value IsNew tests for; any other number makes the record count as existing.
		/// </summary>
		private long _ansattNr = -1;
		/// <summary>
		/// Date fields start at the shared PublicConstants value rather than default(DateTime), and
		/// GodkjentDato and OverfortDato do the same.
		/// </summary>
		private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private int _periodeNr;
		private int _berKode;
		private int _sisteOtKode;
		private bool _amlIsCalculated;

		private int _sisteFravaerKode;

		/// <summary>
		/// These fields start at their type's MinValue rather than 0, so a default-built instance
		/// holds MinValue here until a value is assigned.
		/// </summary>
		private long _sisteJobbNr = Int64.MinValue;
		private int _mSkjema = Int32.MinValue;
		private int _pSkjema = Int32.MinValue;
		private int _korrMskjema = Int32.MinValue;
		private int _korrPskjema = Int32.MinValue;
		private double _restSumTid;
		private int _godkjent;
		private string _godkjentAv;
		private DateTime _godkjentDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private bool _berFra;
		private bool _fordeltFerdig;
		private long _sisteKsted = Int64.MinValue;
		private bool _prodOverfort;
		private int _lonnOverfort;
		private int _fravOverfort;
		private string _overfortAv;
		private DateTime _overfortDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private bool _isChanged;

		#endregion
	}
}
