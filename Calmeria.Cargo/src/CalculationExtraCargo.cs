/*
 * Holds one calculation-extra definition as a serializable transfer object: a form number, a name,
 * a category, five numeric parameters, five from/to time pairs with matching day numbers, weekday
 * and day-type flags, and a list of reduced category numbers. Every property setter compares the
 * new value with the stored one and raises IsChanged when they differ. The two constructors set
 * IsNew to tell a fresh instance from one built out of stored values. Parse fills an instance from
 * a CalculationExtrasCargo through those setters, and
 * ConvertDatetimeFieldsDateToValidWintidMinValueDate moves the ten times onto one base date, so
 * GetDayExtraGoesToByExtraTimeNumber can compare them by hour and minute alone. Copy and Clone
 * return a copy that owns its own list, Equals matches on form, category and name, and the audit
 * methods expose the properties and the names excluded from audit.
 */
using System;
using System.Collections.Generic;

using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Dataoverføringsklasse for objekt med beskrivelse av beregningstillegg.
	/// </summary>
	[Serializable]
	public sealed class CalculationExtraCargo : IPersistable, ICloneable, IAuditable, IEquatable<CalculationExtraCargo>
	{
		#region Public

		/// <summary>
		/// For å garantere at instansvariabler blir initiert med gyldige verdier, defineres alle konstruktører med initialisering
		/// av instansvariablene.
		/// </summary>
		public CalculationExtraCargo()
		{
			// Only IsNew is set here, so every field keeps the initial value given in the Private
			// region and IsChanged stays false.
			IsNew = true;
		}

		/// <summary>
		/// For å garantere at instansvariabler blir initiert med gyldige verdier, defineres alle konstruktører med initialisering
		/// av instansvariablene.
		/// </summary>
		/// <param name="skjema_nr"></param>
		/// <param name="ber_till_navn"></param>
		/// <param name="kategori_nr"></param>
		/// <param name="ber_till_param_1"></param>
		/// <param name="ber_till_param_2"></param>
		/// <param name="ber_till_param_3"></param>
		/// <param name="ber_till_param_4"></param>
		/// <param name="ber_till_param_5"></param>
		/// <param name="ber_till_fra_klokke_1"></param>
		/// <param name="ber_till_til_klokke_1"></param>
		/// <param name="ber_till_fra_klokke_2"></param>
		/// <param name="ber_till_til_klokke_2"></param>
		/// <param name="ber_till_fra_klokke_3"></param>
		/// <param name="ber_till_til_klokke_3"></param>
		/// <param name="ber_till_fra_klokke_4"></param>
		/// <param name="ber_till_til_klokke_4"></param>
		/// <param name="ber_till_fra_klokke_5"></param>
		/// <param name="ber_till_til_klokke_5"></param>
		/// <param name="ber_till_typer_nr"></param>
		/// <param name="ber_till_dagnr_1"></param>
		/// <param name="ber_till_dagnr_2"></param>
		/// <param name="ber_till_dagnr_3"></param>
		/// <param name="ber_till_dagnr_4"></param>
		/// <param name="ber_till_dagnr_5"></param>
		/// <param name="kategori_reduser"></param>
		/// <param name="ber_till_alle"></param>
		/// <param name="ber_till_dagtype"></param>
		/// <param name="ber_till_mandag"></param>
		/// <param name="ber_till_tirsdag"></param>
		/// <param name="ber_till_onsdag"></param>
		/// <param name="ber_till_torsdag"></param>
		/// <param name="ber_till_fredag"></param>
		/// <param name="ber_till_lordag"></param>
		/// <param name="ber_till_sondag"></param>
		/// <param name="erstatt_kategori_nr"></param>
		/// <param name="calculationExtrasId"></param>
		public CalculationExtraCargo(int skjema_nr, string ber_till_navn, int kategori_nr, double ber_till_param_1, double ber_till_param_2, double ber_till_param_3, double ber_till_param_4, double ber_till_param_5, DateTime ber_till_fra_klokke_1, DateTime ber_till_til_klokke_1, DateTime ber_till_fra_klokke_2, DateTime ber_till_til_klokke_2, DateTime ber_till_fra_klokke_3, DateTime ber_till_til_klokke_3, DateTime ber_till_fra_klokke_4, DateTime ber_till_til_klokke_4, DateTime ber_till_fra_klokke_5, DateTime ber_till_til_klokke_5, int ber_till_typer_nr, int ber_till_dagnr_1, int ber_till_dagnr_2, int ber_till_dagnr_3, int ber_till_dagnr_4, int ber_till_dagnr_5, int kategori_reduser, int ber_till_alle, int ber_till_dagtype, int ber_till_mandag, int ber_till_tirsdag, int ber_till_onsdag, int ber_till_torsdag, int ber_till_fredag, int ber_till_lordag, int ber_till_sondag, int erstatt_kategori_nr, int calculationExtrasId)
		{
			// Fields are assigned directly rather than through the property setters, so no change
			// check runs while the values are copied in.
			_skjema_nr = skjema_nr;
			_ber_till_navn = ber_till_navn;
			_kategori_nr = kategori_nr;
			_ber_till_param_1 = ber_till_param_1;
			_ber_till_param_2 = ber_till_param_2;
			_ber_till_param_3 = ber_till_param_3;
			_ber_till_param_4 = ber_till_param_4;
			_ber_till_param_5 = ber_till_param_5;
			_ber_till_fra_klokke_1 = ber_till_fra_klokke_1;
			_ber_till_til_klokke_1 = ber_till_til_klokke_1;
			_ber_till_fra_klokke_2 = ber_till_fra_klokke_2;
			_ber_till_til_klokke_2 = ber_till_til_klokke_2;
			_ber_till_fra_klokke_3 = ber_till_fra_klokke_3;
			_ber_till_til_klokke_3 = ber_till_til_klokke_3;
			_ber_till_fra_klokke_4 = ber_till_fra_klokke_4;
			_ber_till_til_klokke_4 = ber_till_til_klokke_4;
			_ber_till_fra_klokke_5 = ber_till_fra_klokke_5;
			_ber_till_til_klokke_5 = ber_till_til_klokke_5;
			_ber_till_typer_nr = ber_till_typer_nr;
			_ber_till_dagnr_1 = ber_till_dagnr_1;
			_ber_till_dagnr_2 = ber_till_dagnr_2;
			_ber_till_dagnr_3 = ber_till_dagnr_3;
			_ber_till_dagnr_4 = ber_till_dagnr_4;
			_ber_till_dagnr_5 = ber_till_dagnr_5;
			_kategori_reduser = kategori_reduser;
			_ber_till_alle = ber_till_alle;
			_ber_till_dagtype = ber_till_dagtype;
			_ber_till_mandag = ber_till_mandag;
			_ber_till_tirsdag = ber_till_tirsdag;
			_ber_till_onsdag = ber_till_onsdag;
			_ber_till_torsdag = ber_till_torsdag;
			_ber_till_fredag = ber_till_fredag;
			_ber_till_lordag = ber_till_lordag;
			_ber_till_sondag = ber_till_sondag;
			_erstatt_kategori_nr = erstatt_kategori_nr;
			// This is the only constructor argument that goes through a property.
			// ReducedExtraListe is not taken here and stays the empty list the field starts with.
			CalculationExtrasId = calculationExtrasId;

			// Setting both flags last marks the instance as unchanged and already existing,
			// whatever values were passed in.
			IsChanged = false;
			IsNew = false;
		}

		/// <summary>
		/// Stays int.MinValue unless it is given by the full constructor, by Parse or by a caller.
		/// Its setter does not touch IsChanged.
		/// </summary>
		public int CalculationExtrasId { get; set; } = int.MinValue;

		/// <summary>
		/// Gjeldende tilleggsskjema.
		/// </summary>
		public int SkjemaNr
		{
			get => _skjema_nr;
            // This is the pattern every setter below follows. The flag is only ever raised, never
            // lowered, so setting a value and then restoring it still leaves IsChanged true.
            set
			{
				if ( _skjema_nr != value )
					IsChanged = true;

				_skjema_nr = value;
			}
		}

		/// <summary>
		/// Beskrivende navn for tillegget.
		/// </summary>
		[StringLengthValidator(1, 80, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public string BerTillNavn
		{
			get => _ber_till_navn;
            set
			{
				// String inequality here compares content, not reference, so assigning an equal
				// string does not mark the instance changed.
				if ( _ber_till_navn != value )
					IsChanged = true;

				_ber_till_navn = value;
			}
		}

		/// <summary>
		/// Kategorinummer for tilleggsutbetalingen.
		/// </summary>
		[RangeValidator(0, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
		public int KategoriNr
		{
			// The range validator on this property accepts 0 through int.MaxValue, so the field's
			// initial value of int.MinValue fails validation until a category is set.
			get => _kategori_nr;
            set
			{
				if ( _kategori_nr != value )
					IsChanged = true;

				_kategori_nr = value;
			}
		}

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		[RangeValidator(0.0, RangeBoundaryType.Inclusive, 24.0, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public double BerTillParam1
		{
			get => _ber_till_param_1;
            set
			{
				// The comparison goes through the tolerance helper instead of !=, so two doubles
				// that differ only by rounding noise within that tolerance do not raise IsChanged.
				// The value is stored either way.
				if ( !_ber_till_param_1.IsEqualToWithinTolerance( value ) )
					IsChanged = true;

				_ber_till_param_1 = value;
			}
		}

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		[RangeValidator(0.0, RangeBoundaryType.Inclusive, 24.0, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public double BerTillParam2
		{
			// Like BerTillParam1, this property is limited by its validator to 0.0 through 24.0.
			// Parameters 3 to 5 carry no range validator.
			get => _ber_till_param_2;
            set
			{
				if ( !_ber_till_param_2.IsEqualToWithinTolerance( value ) )
					IsChanged = true;

				_ber_till_param_2 = value;
			}
		}

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		public double BerTillParam3
		{
			get => _ber_till_param_3;
            set
			{
				if ( !_ber_till_param_3.IsEqualToWithinTolerance( value ) )
					IsChanged = true;

				_ber_till_param_3 = value;
			}
		}

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		public double BerTillParam4
		{
			get => _ber_till_param_4;
            set
			{
				if ( !_ber_till_param_4.IsEqualToWithinTolerance( value ) )
					IsChanged = true;

				_ber_till_param_4 = value;
			}
		}

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		public double BerTillParam5
		{
			get => _ber_till_param_5;
            set
			{
				if ( !_ber_till_param_5.IsEqualToWithinTolerance( value ) )
					IsChanged = true;

				_ber_till_param_5 = value;
			}
		}

		/// <summary>
		/// Starttidspunkt for tilleggsutbetaling.
		/// </summary>
		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillFraKlokke1
		{
			// The validator requires the full date and time to fall inside the stated span. The
			// stored value is compared as a whole DateTime, date part included.
			get => _ber_till_fra_klokke_1;
            set
			{
				if ( _ber_till_fra_klokke_1 != value )
					IsChanged = true;

				_ber_till_fra_klokke_1 = value;
			}
		}

		/// <summary>
		/// Sluttidspunkt for tilleggsutbetaling.
		/// </summary>
		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillTilKlokke1
		{
			get => _ber_till_til_klokke_1;
            set
			{
				if ( _ber_till_til_klokke_1 != value )
					IsChanged = true;

				_ber_till_til_klokke_1 = value;
			}
		}

		/// <summary>
		/// Pairs 2 to 5 repeat the rules of pair 1: each time must fall inside the same date span,
		/// and each change is detected by comparing the whole DateTime.
		/// </summary>
		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillFraKlokke2
		{
			get => _ber_till_fra_klokke_2;
            set
			{
				if ( _ber_till_fra_klokke_2 != value )
					IsChanged = true;

				_ber_till_fra_klokke_2 = value;
			}
		}

		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillTilKlokke2
		{
			get => _ber_till_til_klokke_2;
            set
			{
				if ( _ber_till_til_klokke_2 != value )
					IsChanged = true;

				_ber_till_til_klokke_2 = value;
			}
		}

		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillFraKlokke3
		{
			get => _ber_till_fra_klokke_3;
            set
			{
				if ( _ber_till_fra_klokke_3 != value )
					IsChanged = true;

				_ber_till_fra_klokke_3 = value;
			}
		}


		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillTilKlokke3
		{
			get => _ber_till_til_klokke_3;
            set
			{
				if ( _ber_till_til_klokke_3 != value )
					IsChanged = true;

				_ber_till_til_klokke_3 = value;
			}
		}


		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillFraKlokke4
		{
			get => _ber_till_fra_klokke_4;
            set
			{
				if ( _ber_till_fra_klokke_4 != value )
					IsChanged = true;

				_ber_till_fra_klokke_4 = value;
			}
		}


		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillTilKlokke4
		{
			get => _ber_till_til_klokke_4;
            set
			{
				if ( _ber_till_til_klokke_4 != value )
					IsChanged = true;

				_ber_till_til_klokke_4 = value;
			}
		}


		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillFraKlokke5
		{
			get => _ber_till_fra_klokke_5;
            set
			{
				if ( _ber_till_fra_klokke_5 != value )
					IsChanged = true;

				_ber_till_fra_klokke_5 = value;
			}
		}


		[DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
		public DateTime BerTillTilKlokke5
		{
			get => _ber_till_til_klokke_5;
            set
			{
				if ( _ber_till_til_klokke_5 != value )
					IsChanged = true;

				_ber_till_til_klokke_5 = value;
			}
		}

		/// <summary>
		/// Carries no validator and starts at 1 through its field initializer.
		/// </summary>
		public int BerTillTyperNr
		{
			get => _ber_till_typer_nr;
            set
			{
				if ( _ber_till_typer_nr != value )
					IsChanged = true;

				_ber_till_typer_nr = value;
			}
		}

		/// <summary>
		/// Only the day number for the first time pair has a range check, which allows 0 through 2.
		/// Day numbers 2 to 5 are not limited here.
		/// </summary>
		[RangeValidator(0, RangeBoundaryType.Inclusive, 2, RangeBoundaryType.Inclusive, Ruleset = "", MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
		public int BerTillDagnr1
		{
			get => _ber_till_dagnr_1;
            set
			{
				if ( _ber_till_dagnr_1 != value )
					IsChanged = true;

				_ber_till_dagnr_1 = value;
			}
		}

		/// <summary>
		/// Used by GetDayExtraGoesToByExtraTimeNumber for the second time pair and checked against
		/// 1 by ExtraTimeNumberDefault.
		/// </summary>
		public int BerTillDagnr2
		{
			get => _ber_till_dagnr_2;
            set
			{
				if ( _ber_till_dagnr_2 != value )
					IsChanged = true;

				_ber_till_dagnr_2 = value;
			}
		}

		public int BerTillDagnr3
		{
			get => _ber_till_dagnr_3;
            set
			{
				if ( _ber_till_dagnr_3 != value )
					IsChanged = true;

				_ber_till_dagnr_3 = value;
			}
		}
		public int BerTillDagnr4
		{
			get => _ber_till_dagnr_4;
            set
			{
				if ( _ber_till_dagnr_4 != value )
					IsChanged = true;

				_ber_till_dagnr_4 = value;
			}
		}


		/// <summary>
		/// The fifth day number belongs to BerTillFraKlokke5 and BerTillTilKlokke5, as the switch
		/// cases in the methods below show.
		/// </summary>
		public int BerTillDagnr5
		{
			get => _ber_till_dagnr_5;
            set
			{
				if ( _ber_till_dagnr_5 != value )
					IsChanged = true;

				_ber_till_dagnr_5 = value;
			}
		}


		/// <summary>
		/// Beregningstittelstype. 0=kun normal tid, 1=alle beregningstitteltyper.
		/// </summary>
		public int KategoriReduser
		{
			// Starts at int.MinValue, so an instance from the parameterless constructor holds
			// neither 0 nor 1 until this is set.
			get => _kategori_reduser;
            set
			{
				if ( _kategori_reduser != value )
					IsChanged = true;

				_kategori_reduser = value;
			}
		}

		/// <summary>
		/// Inngår i alle normale timer. 0=nei, 1=ja.
		/// </summary>
		public int BerTillAlle
		{
			get => _ber_till_alle;
            set
			{
				if ( _ber_till_alle != value )
					IsChanged = true;

				_ber_till_alle = value;
			}
		}

		/// <summary>
		/// Type dag, arbeidsdag, ikke-arbeidsdag, helligdag eller alle dager .
		/// </summary>
		public int BerTillDagtype
		{
			// Unlike the other int flags, the backing field has no initializer and starts at 0.
			get => _ber_till_dagtype;
            set
			{
				if ( _ber_till_dagtype != value )
					IsChanged = true;

				_ber_till_dagtype = value;
			}
		}

		/// <summary>
		/// Tillegget inngår i normale timer på mandag. 0=nei, 1=ja.
		/// </summary>
		public int BerTillMandag
		{
			get => _ber_till_mandag;
            set
			{
				if ( _ber_till_mandag != value )
					IsChanged = true;

				_ber_till_mandag = value;
			}
		}

		/// <summary>
		/// Tillegget inngår i normale timer på tirsdag. 0=nei, 1=ja.
		/// </summary>
		public int BerTillTirsdag
		{
			get => _ber_till_tirsdag;
            set
			{
				if ( _ber_till_tirsdag != value )
					IsChanged = true;

				_ber_till_tirsdag = value;
			}
		}

		/// <summary>
		/// Tillegget inngår i normale timer på onsdag. 0=nei, 1=ja.
		/// </summary>
		public int BerTillOnsdag
		{
			get => _ber_till_onsdag;
            set
			{
				if ( _ber_till_onsdag != value )
					IsChanged = true;

				_ber_till_onsdag = value;
			}
		}

		/// <summary>
		/// Tillegget inngår i normale timer på torsdag. 0=nei, 1=ja.
		/// </summary>
		public int BerTillTorsdag
		{
			get => _ber_till_torsdag;
            set
			{
				if ( _ber_till_torsdag != value )
					IsChanged = true;

				_ber_till_torsdag = value;
			}
		}

		/// <summary>
		/// Tillegget inngår i normale timer på fredag. 0=nei, 1=ja.
		/// </summary>
		public int BerTillFredag
		{
			get => _ber_till_fredag;
            set
			{
				if ( _ber_till_fredag != value )
					IsChanged = true;

				_ber_till_fredag = value;
			}
		}

		/// <summary>
		/// Tillegget inngår i normale timer på lørdag. 0=nei, 1=ja.
		/// </summary>
		public int BerTillLordag
		{
			get => _ber_till_lordag;
            set
			{
				if ( _ber_till_lordag != value )
					IsChanged = true;

				_ber_till_lordag = value;
			}
		}

		/// <summary>
		/// Tillegget inngår i normale timer på søndag. 0=nei, 1=ja.
		/// </summary>
		public int BerTillSondag
		{
			get => _ber_till_sondag;
            set
			{
				if ( _ber_till_sondag != value )
					IsChanged = true;

				_ber_till_sondag = value;
			}
		}

		/// <summary>
		/// Erstatter kategorinummeret med angitt alternativ kategorinummer.
		/// </summary>
		public int ErstattKategoriNr
		{
			get => _erstatt_kategori_nr;
            set
			{
				if ( _erstatt_kategori_nr != value )
					IsChanged = true;

				_erstatt_kategori_nr = value;
			}
		}

		/// <summary>
		/// The setter compares list references, not contents. Assigning a different list with the
		/// same numbers raises IsChanged, while calling Add on the current list does not.
		/// </summary>
		public List<int> ReducedExtraListe
		{
			get => _reducedExtraListe;
            set
			{
				//dirty check
				if ( _reducedExtraListe != value )
					IsChanged = true;

				_reducedExtraListe = value;
			}
		}

		/// <summary>
		/// Returns the day number of the chosen time pair, plus one when the start time is later
		/// than the end time. For example, from 22:00 to 06:00 with day number 1 gives 2, while
		/// 06:00 to 22:00 gives 1. The comparison uses the whole DateTime, so the times should
		/// share a base date first (see ConvertDatetimeFieldsDateToValidWintidMinValueDate).
		/// </summary>
		public int GetDayExtraGoesToByExtraTimeNumber(ExtraTimeNumber timeNumberenum)
		{
			// If the value passed is not one of the five enum members, no case matches and
			// int.MinValue is returned.
			var dayToExtraGoesTo = int.MinValue;
			switch (timeNumberenum)
			{
				case ExtraTimeNumber.FirstTime:
					{
						// Equal start and end times are not treated as later, so they return the
						// stored day number unchanged.
						dayToExtraGoesTo = _ber_till_fra_klokke_1 > _ber_till_til_klokke_1 ? _ber_till_dagnr_1 + 1 : _ber_till_dagnr_1;
						break;
					}

				case ExtraTimeNumber.SecondTime:
					{
						dayToExtraGoesTo = _ber_till_fra_klokke_2 > _ber_till_til_klokke_2 ? _ber_till_dagnr_2 + 1 : _ber_till_dagnr_2;
						break;
					}

				case ExtraTimeNumber.ThirdTime:
					{
						dayToExtraGoesTo = _ber_till_fra_klokke_3 > _ber_till_til_klokke_3 ? _ber_till_dagnr_3 + 1 : _ber_till_dagnr_3;
						break;
					}

				case ExtraTimeNumber.FourthTime:
					{
						dayToExtraGoesTo = _ber_till_fra_klokke_4 > _ber_till_til_klokke_4 ? _ber_till_dagnr_4 + 1 : _ber_till_dagnr_4;
						break;
					}

				case ExtraTimeNumber.FifthTime:
					{
						dayToExtraGoesTo = _ber_till_fra_klokke_5 > _ber_till_til_klokke_5 ? _ber_till_dagnr_5 + 1 : _ber_till_dagnr_5;
						break;
					}
			}

			return dayToExtraGoesTo;
		}

		/// <summary>
		/// Each member's number matches the suffix of the field set it selects, from FirstTime = 1
		/// for the fields ending in _1 to FifthTime = 5 for those ending in _5.
		/// </summary>
		public enum ExtraTimeNumber
		{
			FirstTime = 1,
			SecondTime = 2,
			ThirdTime = 3,
			FourthTime = 4,
			FifthTime = 5
		}

		/// <summary>
		/// Reports whether the chosen time pair still holds its initial state: both times equal to
		/// the base constant and the day number equal to 1, which are exactly the field
		/// initializers below.
		/// </summary>
		public bool ExtraTimeNumberDefault(ExtraTimeNumber timeNumber)
		{
			// Starts as true, so an argument outside the five enum members is reported as default.
			var isDefault = true;

			switch (timeNumber)
			{
				case ExtraTimeNumber.FirstTime:
					{
						// All three conditions must hold. For example, a pair whose times are
						// still the base value but whose day number is 2 is not default.
						isDefault = _ber_till_fra_klokke_1 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() &&
						            _ber_till_til_klokke_1 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && _ber_till_dagnr_1 == 1;

						break;
					}
				case ExtraTimeNumber.SecondTime:
					{
						isDefault = _ber_till_fra_klokke_2 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() &&
						            _ber_till_til_klokke_2 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && _ber_till_dagnr_2 == 1;

						break;
					}
				case ExtraTimeNumber.ThirdTime:
					{
						isDefault = _ber_till_fra_klokke_3 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() &&
						            _ber_till_til_klokke_3 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && _ber_till_dagnr_3 == 1;

						break;
					}
				case ExtraTimeNumber.FourthTime:
					{
						isDefault = _ber_till_fra_klokke_4 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() &&
						            _ber_till_til_klokke_4 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && _ber_till_dagnr_4 == 1;

						break;
					}
				case ExtraTimeNumber.FifthTime:
					{
						isDefault = _ber_till_fra_klokke_5 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() &&
						            _ber_till_til_klokke_5 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && _ber_till_dagnr_5 == 1;

						break;
					}
			}

			return isDefault;
		}

		#endregion

		#region Private

		/// <summary>
		/// Gjeldende tilleggsskjema.
		/// </summary>
		int _skjema_nr = int.MinValue;

		/// <summary>
		/// Beskrivende navn for tillegget.
		/// </summary>
		string _ber_till_navn = string.Empty;

		/// <summary>
		/// Kategorinummer for tilleggsutbetalingen.
		/// </summary>
		int _kategori_nr = int.MinValue;

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		double _ber_till_param_1 = double.MinValue;

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		double _ber_till_param_2 = double.MinValue;

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		double _ber_till_param_3 = double.MinValue;

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		double _ber_till_param_4 = double.MinValue;

		/// <summary>
		/// Antall timer som skal inngå i tilleggsutbetalingen.
		/// </summary>
		double _ber_till_param_5 = double.MinValue;

		/// <summary>
		/// Starttidspunkt for tilleggsutbetaling.
		/// </summary>
		DateTime _ber_till_fra_klokke_1 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		/// <summary>
		/// Sluttidspunkt for tilleggsutbetaling.
		/// </summary>
		DateTime _ber_till_til_klokke_1 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		/// <summary>
		/// Time pairs 2 to 5 start at the same base constant as pair 1. Together with a day number
		/// of 1, this is the state ExtraTimeNumberDefault recognizes as unset.
		/// </summary>
		DateTime _ber_till_fra_klokke_2 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		DateTime _ber_till_til_klokke_2 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		DateTime _ber_till_fra_klokke_3 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		DateTime _ber_till_til_klokke_3 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		DateTime _ber_till_fra_klokke_4 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		DateTime _ber_till_til_klokke_4 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		DateTime _ber_till_fra_klokke_5 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		DateTime _ber_till_til_klokke_5 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		/// <summary>
		/// Beregningstype, A=Antall, B=Timer.
		/// </summary>
		int _ber_till_typer_nr = 1;

		/// <summary>
		/// Each day number starts at 1, the value ExtraTimeNumberDefault expects for an unset time
		/// pair.
		/// </summary>
		int _ber_till_dagnr_1 = 1;

		int _ber_till_dagnr_2 = 1;

		int _ber_till_dagnr_3 = 1;

		int _ber_till_dagnr_4 = 1;

		int _ber_till_dagnr_5 = 1;

		/// <summary>
		/// Beregningstittelstype. 0=kun normal tid, 1=alle beregningstitteltyper.
		/// </summary>
		int _kategori_reduser = int.MinValue;

		/// <summary>
		/// Inngår i alle normale timer. 0=nei, 1=ja.
		/// </summary>
		int _ber_till_alle = int.MinValue;

		/// <summary>
		/// Type dag, arbeidsdag, ikke-arbeidsdag, helligdag eller alle dager .
		/// </summary>
		int _ber_till_dagtype;

		/// <summary>
		/// Tillegget inngår i normale timer på mandag. 0=nei, 1=ja.
		/// </summary>
		int _ber_till_mandag = int.MinValue;

		/// <summary>
		/// Tillegget inngår i normale timer på tirsdag. 0=nei, 1=ja.
		/// </summary>
		int _ber_till_tirsdag = int.MinValue;

		/// <summary>
		/// Tillegget inngår i normale timer på onsdag. 0=nei, 1=ja.
		/// </summary>
		int _ber_till_onsdag = int.MinValue;

		/// <summary>
		/// Tillegget inngår i normale timer på torsdag. 0=nei, 1=ja.
		/// </summary>
		int _ber_till_torsdag = int.MinValue;

		/// <summary>
		/// Tillegget inngår i normale timer på fredag. 0=nei, 1=ja.
		/// </summary>
		int _ber_till_fredag = int.MinValue;

		/// <summary>
		/// Tillegget inngår i normale timer på lørdag. 0=nei, 1=ja.
		/// </summary>
		int _ber_till_lordag = int.MinValue;

		/// <summary>
		/// Tillegget inngår i normale timer på søndag. 0=nei, 1=ja.
		/// </summary>
		int _ber_till_sondag = int.MinValue;

		/// <summary>
		/// Erstatter kategorinummeret med angitt alternativ kategorinummer.
		/// </summary>
		int _erstatt_kategori_nr = int.MinValue;

		/// <summary>
		/// Starts as an empty list, so Parse can add to it at once. Copy replaces it in the copy
		/// with a list of its own.
		/// </summary>
		List<int> _reducedExtraListe = new List<int>();

        /// <summary>
        /// Raised by any property setter whose value differs from the stored one. Within this class
        /// only the full constructor sets it back to false.
        /// </summary>
        public bool IsChanged { get; set; }

		/// <summary>
		/// True after the parameterless constructor and false after the full constructor. Nothing
		/// else in this class changes it.
		/// </summary>
		public bool IsNew { get; set; }

		/// <summary>
		/// Builds a new instance from a CalculationExtrasCargo and uses calculationFormId as
		/// SkjemaNr. A null cargo throws when its first property is read.
		/// </summary>
		public static CalculationExtraCargo Parse(CalculationExtrasCargo cargo, int calculationFormId)
		{
			// The object initializer runs after the parameterless constructor and goes through the
			// setters. IsNew therefore stays true, and any value that differs from a field's
			// initial value raises IsChanged.
			var cargoInst = new CalculationExtraCargo
			{
				SkjemaNr = calculationFormId,
				CalculationExtrasId = cargo.CalculationExtrasID,

				KategoriNr = cargo.CategoryNr,
				BerTillNavn = cargo.CalculationExtraName,
				BerTillAlle = cargo.CalculationExtraAll,
				BerTillDagtype = cargo.CalculationExtraDayType,
				BerTillMandag = cargo.CalculationExtraMonday,
				BerTillTirsdag = cargo.CalculationExtraTuesday,
				BerTillOnsdag = cargo.CalculationExtraWednesday,
				BerTillTorsdag = cargo.CalculationExtraThursday,
				BerTillFredag = cargo.CalculationExtraFriday,
				BerTillLordag = cargo.CalculationExtraSaturday,
				BerTillSondag = cargo.CalculationExtraSunday,
				BerTillFraKlokke1 = cargo.CalculationExtraFromTime1,
				BerTillFraKlokke2 = cargo.CalculationExtraFromTime2,
				BerTillFraKlokke3 = cargo.CalculationExtraFromTime3,
				BerTillFraKlokke4 = cargo.CalculationExtraFromTime4,
				BerTillFraKlokke5 = cargo.CalculationExtraFromTime5,
				BerTillTilKlokke1 = cargo.CalculationExtraToTime1,
				BerTillTilKlokke2 = cargo.CalculationExtraToTime2,
				BerTillTilKlokke3 = cargo.CalculationExtraToTime3,
				BerTillTilKlokke4 = cargo.CalculationExtraToTime4,
				BerTillTilKlokke5 = cargo.CalculationExtraToTime5,
				BerTillDagnr1 = cargo.CalculationExtraDayNr1,
				BerTillDagnr2 = cargo.CalculationExtraDayNr2,
				BerTillDagnr3 = cargo.CalculationExtraDayNr3,
				BerTillDagnr4 = cargo.CalculationExtraDayNr4,
				BerTillDagnr5 = cargo.CalculationExtraDayNr5,
				BerTillParam1 = cargo.CalculationExtraParam1,
				BerTillParam2 = cargo.CalculationExtraParam2,
				BerTillParam5 = cargo.CalculationExtraParam5,
				ErstattKategoriNr = cargo.ReplacedCategoryNr
			};

			// Only the CategoryNr of each reduced entry is kept, appended in the order the source
			// list yields them. Duplicates are kept as they are.
			foreach (var extra in cargo.ReducedList)
			{
				cargoInst.ReducedExtraListe.Add(extra.CategoryNr);
			}

			return cargoInst;
		}

		/// <summary>
		/// Rebuilds each of the ten times as the base date plus the hour and minute of its current
		/// value, dropping the original date, seconds and milliseconds. For example, a value at
		/// 14:37:25 becomes the base date at 14:37. The assignments go through the setters, so any
		/// value that actually moves raises IsChanged.
		/// </summary>
		public void ConvertDatetimeFieldsDateToValidWintidMinValueDate()
		{
			var startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

			startDate = startDate.AddHours(BerTillFraKlokke1.Hour);
			BerTillFraKlokke1 = startDate.AddMinutes(BerTillFraKlokke1.Minute);

			// startDate is reset before each field because AddHours and AddMinutes return new
			// values. Without the reset, the hours of the previous field would carry over into the
			// next one.
			startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			startDate = startDate.AddHours(BerTillTilKlokke1.Hour);
			BerTillTilKlokke1 = startDate.AddMinutes(BerTillTilKlokke1.Minute);

			startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			startDate = startDate.AddHours(BerTillFraKlokke2.Hour);
			BerTillFraKlokke2 = startDate.AddMinutes(BerTillFraKlokke2.Minute);

			startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			startDate = startDate.AddHours(BerTillTilKlokke2.Hour);
			BerTillTilKlokke2 = startDate.AddMinutes(BerTillTilKlokke2.Minute);

			startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			startDate = startDate.AddHours(BerTillFraKlokke3.Hour);
			BerTillFraKlokke3 = startDate.AddMinutes(BerTillFraKlokke3.Minute);

			startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			startDate = startDate.AddHours(BerTillTilKlokke3.Hour);
			BerTillTilKlokke3 = startDate.AddMinutes(BerTillTilKlokke3.Minute);

			startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			startDate = startDate.AddHours(BerTillFraKlokke4.Hour);
			BerTillFraKlokke4 = startDate.AddMinutes(BerTillFraKlokke4.Minute);

			startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			startDate = startDate.AddHours(BerTillTilKlokke4.Hour);
			BerTillTilKlokke4 = startDate.AddMinutes(BerTillTilKlokke4.Minute);

			startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			startDate = startDate.AddHours(BerTillFraKlokke5.Hour);
			BerTillFraKlokke5 = startDate.AddMinutes(BerTillFraKlokke5.Minute);

			startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			startDate = startDate.AddHours(BerTillTilKlokke5.Hour);
			BerTillTilKlokke5 = startDate.AddMinutes(BerTillTilKlokke5.Minute);
		}

        /// <summary>
        /// Satisfies ICloneable by returning the same result as Copy, typed as object.
        /// </summary>
        public object Clone()
		{
			return Copy();
		}

		public CalculationExtraCargo Copy()
		{
			// MemberwiseClone copies every field as it stands, including IsChanged and IsNew.
			// Until the next line runs, both instances share the same list.
			var copy = (CalculationExtraCargo) MemberwiseClone();
			// Giving the copy its own list lets it be changed without affecting this instance. The
			// assignment goes through the setter, and since the reference differs, the copy's
			// IsChanged becomes true.
			copy.ReducedExtraListe = new List<int>( ReducedExtraListe );
			return copy;
		}

		/// <summary>
		/// Property gathering is left to the shared AuditableExtensions helper, which receives this
		/// instance.
		/// </summary>
		public Dictionary<AuditLogDataKey, object> GetAuditData()
		{
			return AuditableExtensions.GetProperties(this);
		}

		/// <summary>
		/// Of the public properties, only CalculationExtrasId, BerTillNavn, ReducedExtraListe,
		/// IsChanged and IsNew are left off this list.
		/// </summary>
		public string[] ListPropertiesExcludedFromAudit()
		{
			return new []{
				nameof(SkjemaNr),
				nameof(KategoriNr),
				nameof(BerTillParam1),
				nameof(BerTillParam2),
				nameof(BerTillParam3),
				nameof(BerTillParam4),
				nameof(BerTillParam5),
				nameof(BerTillFraKlokke1),
				nameof(BerTillTilKlokke1),
				nameof(BerTillFraKlokke2),
				nameof(BerTillTilKlokke2),
				nameof(BerTillFraKlokke3),
				nameof(BerTillTilKlokke3),
				nameof(BerTillFraKlokke4),
				nameof(BerTillTilKlokke4),
				nameof(BerTillFraKlokke5),
				nameof(BerTillTilKlokke5),
				nameof(BerTillTyperNr),
				nameof(BerTillDagnr1),
				nameof(BerTillDagnr2),
				nameof(BerTillDagnr3),
				nameof(BerTillDagnr4),
				nameof(BerTillDagnr5),
				nameof(KategoriReduser),
				nameof(BerTillAlle),
				nameof( BerTillDagtype),
				nameof( BerTillMandag),
				nameof( BerTillTirsdag),
				nameof( BerTillOnsdag),
				nameof( BerTillTorsdag),
				nameof( BerTillFredag),
				nameof( BerTillLordag),
				nameof( BerTillSondag),
				nameof( ErstattKategoriNr),
			};
		}

		/// <summary>
		/// Two instances count as equal when SkjemaNr, KategoriNr and BerTillNavn match, even if
		/// their times, parameters or flags differ.
		/// </summary>
		public bool Equals(CalculationExtraCargo other)
		{
			// For a null other, the lifted comparison of SkjemaNr with a null int? is false, and
			// the && stops before other.KategoriNr is read, so the result is false rather than an
			// exception.
			return SkjemaNr == other?.SkjemaNr && KategoriNr == other.KategoriNr && BerTillNavn == other.BerTillNavn;
		}

		#endregion
	}

}
