/*
 * Holds a report selection that records whether it has been edited. It keeps a date range,
 * employees, a general list object, report and sort types, a language, a setup code, three include
 * switches, and five P-field lists. Most setters set the change flag only when the new value
 * differs from the current one. The flag stays set until a caller clears it through IsChanged.
 */
using System;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.Cargo
{
	[Serializable]
	public class RapportUtvalgsCargo
	{
		/// <summary>
		/// Both dates default to the WINTID minimum constant, not DateTime.MinValue.
		/// </summary>
		private DateTime _fraDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _tilDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private EmployeeAssignmentCargoDictionaryList _ansattListe;
		private object _liste;
		private string _spraakKode;
		private RapportTypeEnum _rapporttype;
		private SorteringTypeEnum _sorteringType;
		private int _oppsettkode;
		private bool _monstring;
		private bool _jobb;
		private bool _ksted;
		private bool _visDetaljer;
		private PfeltListe _pfelt1Liste;
		private PfeltListe _pfelt2Liste;
		private PfeltListe _pfelt3Liste;
		private PfeltListe _pfelt4Liste;
		private PfeltListe _pfelt5Liste;
		private bool _isChanged;

		/// <summary>
		/// Creates five empty P-field lists, each tagged with its own type. All other fields keep
		/// their defaults, so AnsattListe, Liste and SpraakKode are null.
		/// </summary>
		public RapportUtvalgsCargo()
		{
			this._pfelt1Liste = new PfeltListe(PfeltTypeEnum.pfelt1);
			this._pfelt2Liste = new PfeltListe(PfeltTypeEnum.pfelt2);
			this._pfelt3Liste = new PfeltListe(PfeltTypeEnum.pfelt3);
			this._pfelt4Liste = new PfeltListe(PfeltTypeEnum.pfelt4);
			this._pfelt5Liste = new PfeltListe(PfeltTypeEnum.pfelt5);
		}

		/// <summary>
		/// Unlike the default constructor, this one leaves all five P-field lists null and
		/// VisDetaljer false. IsChanged starts false.
		/// </summary>
		public RapportUtvalgsCargo(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansattListe, object liste, RapportTypeEnum rapportType, SorteringTypeEnum sorteringType, string spraakKode, int oppsettKode, bool monstring, bool jobb, bool ksted)
		{
			this._ansattListe = ansattListe;
			this._liste = liste;
			this._spraakKode = spraakKode;
			this._rapporttype = rapportType;
			this._sorteringType = sorteringType;
			this._fraDato = fraDato;
			this._tilDato = tilDato;
			this._oppsettkode = oppsettKode;
			this._monstring = monstring;
			this._jobb = jobb;
			this._ksted = ksted;
			this._isChanged = false;
		}

		/// <summary>
		/// Sets every field including the five P-field lists; IsChanged starts false because the
		/// values come from the arguments, not from an edit.
		/// </summary>
		public RapportUtvalgsCargo(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansattListe, object liste, RapportTypeEnum rapportType, SorteringTypeEnum sorteringType, string spraakKode, int oppsettKode, bool monstring, bool jobb, bool ksted, bool visDetaljer, PfeltListe pfelt1Liste, PfeltListe pfelt2Liste, PfeltListe pfelt3Liste, PfeltListe pfelt4Liste, PfeltListe pfelt5Liste)
		{
			this._ansattListe = ansattListe;
			this._liste = liste;
			this._spraakKode = spraakKode;
			this._rapporttype = rapportType;
			this._sorteringType = sorteringType;
			this._fraDato = fraDato;
			this._tilDato = tilDato;
			this._oppsettkode = oppsettKode;
			this._monstring = monstring;
			this._jobb = jobb;
			this._ksted = ksted;
			this._isChanged = false;
			this._pfelt1Liste = pfelt1Liste;
			this._pfelt2Liste = pfelt2Liste;
			this._pfelt3Liste = pfelt3Liste;
			this._pfelt4Liste = pfelt4Liste;
			this._pfelt5Liste = pfelt5Liste;
			this._visDetaljer = visDetaljer;
		}

		public DateTime FraDato
		{
			get { return this._fraDato; }
			// Marks the selection changed only when the value differs; setting the same value
			// again leaves the flag as it was. Setting a new value never clears the flag.
			set
			{
				if (this._fraDato != value)
				{
					this._isChanged = true;
				}
				this._fraDato = value;
			}
		}

		public DateTime TilDato
		{
			get { return this._tilDato; }
			set
			{
				if (this._tilDato != value)
				{
					this._isChanged = true;
				}
				this._tilDato = value;
			}
		}

		public EmployeeAssignmentCargoDictionaryList AnsattListe
		{
			get { return this._ansattListe; }
			set
			{
				// The list is compared with the type's != operator, not by its contents.
				if (_ansattListe != value)
				{
					this._isChanged = true;
				}
				this._ansattListe = value;
			}
		}

		public object Liste
		{
			get { return this._liste; }
			set
			{
				// Both sides are typed object, so this compares references: a new boxed int equal
				// to the old one still counts as a change.
				if (this._liste != value)
				{
					this._isChanged = true;
				}
				this._liste = value;
			}
		}

		public int OppsettKode
		{
			get { return this._oppsettkode; }
			set
			{
				if (this._oppsettkode != value)
				{
					this._isChanged = true;
				}
				this._oppsettkode = value;
			}
		}

		public string SpraakKode
		{
			get { return this._spraakKode; }
			set
			{
				// String != compares contents, so an equal new string does not mark a change.
				if (this._spraakKode != value)
				{
					this._isChanged = true;
				}
				this._spraakKode = value;
			}
		}

		public RapportTypeEnum RapportType
		{
			get { return this._rapporttype; }
			set
			{
				if (this._rapporttype != value)
				{
					this._isChanged = true;
				}
				this._rapporttype = value;
			}
		}

		public SorteringTypeEnum SorteringType
		{
			get { return this._sorteringType; }
			set
			{
				if (this._sorteringType != value)
				{
					this._isChanged = true;
				}
				this._sorteringType = value;
			}
		}

		public bool Monstring
		{
			get { return this._monstring; }
			set
			{
				if (this._monstring != value)
				{
					this._isChanged = true;
				}
				this._monstring = value;
			}
		}

		public bool Jobb
		{
			get { return this._jobb; }
			set
			{
				if (this._jobb != value)
				{
					this._isChanged = true;
				}
				this._jobb = value;
			}
		}

		public bool Ksted
		{
			get { return this._ksted; }
			set
			{
				if (this._ksted != value)
				{
					this._isChanged = true;
				}
				this._ksted = value;
			}
		}

		public bool IsChanged
		{
			get
			{
				// Returns the flag as it is; the setter is the only way to clear it, for example
				// after the selection has been used.
				if (this._isChanged)
					return true;

				return false;
			}
			set { this._isChanged = value; }
		}

		/// <summary>
		/// VisDetaljer and the five P-field list setters do not touch the change flag, so changing
		/// them leaves IsChanged as it was.
		/// </summary>
		public bool VisDetaljer
		{
			get { return this._visDetaljer; }
			set { this._visDetaljer = value; }
		}

		public PfeltListe Pfelt1Liste
		{
			get { return this._pfelt1Liste; }
			set { this._pfelt1Liste = value; }
		}

		public PfeltListe Pfelt2Liste
		{
			get { return this._pfelt2Liste; }
			set { this._pfelt2Liste = value; }
		}

		public PfeltListe Pfelt3Liste
		{
			get { return this._pfelt3Liste; }
			set { this._pfelt3Liste = value; }
		}

		public PfeltListe Pfelt4Liste
		{
			get { return this._pfelt4Liste; }
			set { this._pfelt4Liste = value; }
		}

		public PfeltListe Pfelt5Liste
		{
			get { return this._pfelt5Liste; }
			set { this._pfelt5Liste = value; }
		}

		/// <summary>
		/// Null until set, and it is not part of change tracking.
		/// </summary>
		public System.Collections.Generic.List<int> SelectedDepartments { get; set; }
	}
}
