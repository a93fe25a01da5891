using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers.CargoInterval;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Ansatt
{
	/// <summary>
	/// Class <c>AnsattTilleggCargo</c> Cargo used through all layers. It represents the ANSATT_TILLEGG_TABELL table.
	/// Please set the IsNew to true if a new object generated
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "Kun eksisterende kode flyttet")]
	[Serializable]
	[HasSelfValidation]
	public class AnsattTilleggCargo : IPersistable, IDateIntervalSplittable<AnsattTilleggCargo>
	{
        #region Private variables

        private int _kategoriNr;
        private double _prosentverdi;
        private int _beregningsKategori;
        private bool _monstring;
        private bool _ksted;
        private bool _produksjon;
        /// <summary>
        /// -1 together with IsNew marks a row that has no sequence number yet; the clone methods
        /// use Int32.MinValue for copies that still need one.
        /// </summary>
        private int _sekvensnummer = -1;
        private long _ansattNr = -1L;
        private DateTime _fraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _tilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        #endregion Private variables

        #region Constructors

        /// <summary>
	    /// Standard constructor, sets IsNew to true.
	    /// </summary>
	    public AnsattTilleggCargo()
		{
		    // New objects start as inserts, and each save adds a history row rather than updating
		    // one.
		    IsNew = true; // In general we are always creating new cargo. Insert is then using each save history
		}

		/// <summary>
		/// Constructor that sets all values besides IsChanged and IsNew
		/// </summary>
		/// <param name="sekvensnummer"></param>
		/// <param name="ansattNr"></param>
		/// <param name="kategoriNr"></param>
		/// <param name="prosentverdi"></param>
		/// <param name="beregningsKategori"></param>
		/// <param name="fraDato"></param>
		/// <param name="tilDato"></param>
		/// <param name="monstring"></param>
		/// <param name="ksted"></param>
		/// <param name="produksjon"></param>
	    public AnsattTilleggCargo(int sekvensnummer, long ansattNr,
			int kategoriNr, double prosentverdi,
			int beregningsKategori, DateTime fraDato,
			DateTime tilDato, bool monstring,
			bool ksted, bool produksjon)
		{
			_sekvensnummer = sekvensnummer;
			_ansattNr = ansattNr;
			_kategoriNr = kategoriNr;
			_prosentverdi = prosentverdi;
			_beregningsKategori = beregningsKategori;
			_fraDato = fraDato;
			_tilDato = tilDato;
			_monstring = monstring;
			_ksted = ksted;
			_produksjon = produksjon;

            // Fields were written directly, so both flags are set by hand to mark the object as
            // loaded and unchanged.
            IsChanged = false; // Using set's would automatically make this true
            IsNew = false;
        }

		#endregion Constructors

		#region Properties

        /// <summary>
        /// Properti <c>IsNew</c> gets and sets the new state of the cargo.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Properti <c>IsChanged</c> gets and sets the IsChanged.
        /// </summary>
		public bool IsChanged { get; set; }

        public int Sekvensnummer
		{
		    get { return _sekvensnummer; }
		    set
		    {
                if (_sekvensnummer != value)
                {
                    IsChanged = true;
                }
		        _sekvensnummer = value;
		    }
		}

        public long AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                if (_ansattNr != value)
                {
                    IsChanged = true;
                }
                _ansattNr = value;
            }
        }

        public int KategoriNr
        {
            get { return _kategoriNr; }
            set
            {
                if (_kategoriNr != value)
                {
                    IsChanged = true;
                }
                _kategoriNr = value;
            }
        }

        /// <summary>
        /// Properti <c>Prosentverdi</c>
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, 100, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public double Prosentverdi
        {
            get { return _prosentverdi; }
            set
            {
                // Values differing by 0.00001 or less count as equal, so floating-point noise does
                // not mark the record as changed.
                if (Math.Abs(_prosentverdi - value) > 0.00001)
                {
                    IsChanged = true;
                }
                _prosentverdi = value;
            }
        }

		public int BeregningsKategori
        {
            get { return _beregningsKategori; }
            set
            {
                if (_beregningsKategori != value)
                {
                    IsChanged = true;
                }
                _beregningsKategori = value;
            }
        }

        /// <summary>
        /// FraDato has a declared range, but TilDato does not, because TilDato may hold the minimum
        /// "not set" value.
        /// </summary>
        [DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public DateTime FraDato
        {
            get { return _fraDato; }
            set
            {
                if (_fraDato != value)
                {
                    IsChanged = true;
                }
                _fraDato = value;
            }
        }

        public DateTime TilDato
        {
            get { return _tilDato; }
            set
            {
                if (_tilDato != value)
                {
                    IsChanged = true;
                }
                _tilDato = value;
            }
        }

        public bool Monstring
        {
            get { return _monstring; }
            set
            {
                if (_monstring != value)
                {
                    IsChanged = true;
                }
                _monstring = value;
            }
        }

        public bool Ksted
        {
            get { return _ksted; }
            set
            {
                if (_ksted != value)
                {
                    IsChanged = true;
                }
                _ksted = value;
            }
        }

        public bool Produksjon
        {
            get { return _produksjon; }
            set
            {
                if (_produksjon != value)
                {
                    IsChanged = true;
                }
                _produksjon = value;
            }
        }

		#endregion Properties

        /// <summary>
        /// Runs during Enterprise Library validation. A missing end date (the minimum value) is
        /// accepted; otherwise the end must not fall before the start. Equal dates pass.
        /// </summary>
        [SelfValidation]
        public void ValidateDates(ValidationResults results)
        {
            if (TilDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() &&
                TilDato < FraDato)
            {
                results.AddResult(
                new ValidationResult(WinTid.Validation_FieldFromDateLessThanToDate,  this, "TilDato", null, null));
            }
        }

        #region IDateIntervalSplittable Members

        /// <summary>
        /// IDateIntervalSplittable property. Returns FraDato
        /// </summary>
        public DateTime FromDate
        {
            get { return FraDato; }
        }

        /// <summary>
        /// IDateIntervalSplittable property. Returns TilDato
        /// </summary>
        public DateTime ToDate
        {
            get { return TilDato; }
        }

        /// <summary>
        /// IDateIntervalSplittable property. If TilDato is minimum value, then it returns maximum value, TilDato otherwise.
        /// </summary>
        public DateTime SanitizedToDate
        {
            // For an open-ended allowance this gives the maximum date, so comparisons against an
            // interval end treat it as lasting forever.
            get
            {
                if (ToDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    return DateTime.MaxValue.Date;
                }
                else
                {
                    return ToDate;
                }
            }
        }

        #region GetCloneOfCargoUsingPosition

        /// <summary>
        /// IDateIntervalSplittable method. Copies the cargo and assigns it to the given position.
        /// Signature name: GET_SCOPY_USING_POSITION
        /// </summary>
        public IDateIntervalSplittable<AnsattTilleggCargo> GetCloneOfCargoUsingPosition(IDateIntervalSplittable<AnsattTilleggCargo> cargo, long positionId)
        {
            // The cargo parameter is used, not this. A null or other type makes the cast give null
            // and throws on DeepCopy.
            AnsattTilleggCargo localExtraFixCargo = ((cargo as AnsattTilleggCargo).DeepCopy());
            localExtraFixCargo.AnsattNr = positionId;
            return localExtraFixCargo;
        }

        #endregion GetCloneOfCargoUsingPosition

        #region GetCloneOfCargoOutsideIntervalFromStart

        /// <summary>
        /// IDateIntervalSplittable method. Allow cargo to specify how to clone itself when values are outside interval at start
        /// Signature name: GET_SCOPY_BEFORE
        /// </summary>
        public IDateIntervalSplittable<AnsattTilleggCargo> GetCloneOfCargoOutsideIntervalFromStart(IDateIntervalSplittable<AnsattTilleggCargo> cargo, DateTimeInterval interval)
        {
            // Keeps the part after the interval: the copy starts the day after interval.End and
            // keeps its original end. Example: interval 1–10 Mar gives a copy starting 11 Mar.
            AnsattTilleggCargo localExtraFixCargo = ((cargo as AnsattTilleggCargo).DeepCopy());
            // Int32.MinValue marks the copy as needing a new sequence number when it is saved.
            localExtraFixCargo.Sekvensnummer = Int32.MinValue;
            localExtraFixCargo.FraDato = interval.End.AddDays(1).Date; //NEW, + 1 KAL_Datoavvik_kant_warning
            return localExtraFixCargo;
        }

        #endregion GetCloneOfCargoOutsideIntervalFromStart

        #region GetCloneOfCargoOutsideIntervalFromEnd

        /// <summary>
        /// IDateIntervalSplittable method. Allow cargo to specify how to clone itself when values are outside interval at end
        /// Signature name: GET_SCOPY_AFTER
        /// </summary>
        public IDateIntervalSplittable<AnsattTilleggCargo> GetCloneOfCargoOutsideIntervalFromEnd(IDateIntervalSplittable<AnsattTilleggCargo> cargo, DateTimeInterval interval)
        {
            // Keeps the part before the interval: the copy ends the day before interval.Start.
            // Example: interval starting 5 Mar gives an end date of 4 Mar.
            AnsattTilleggCargo localExtraFixCargo = ((cargo as AnsattTilleggCargo).DeepCopy());
            localExtraFixCargo.TilDato = interval.Start.AddDays(-1); //NEW, - 1 KAL_Datoavvik_kant_warning
            // If the allowance starts on or after interval.Start, the new end would come before
            // the start. It is clamped to a one-day period so that ValidateDates still passes.
            if (localExtraFixCargo.TilDato < localExtraFixCargo.FraDato)
            {
                localExtraFixCargo.TilDato = localExtraFixCargo.FraDato; // Set both dates the same
            }
            localExtraFixCargo.Sekvensnummer = Int32.MinValue;
            return localExtraFixCargo;
        }

        #endregion GetCloneOfCargoOutsideIntervalFromEnd

        #region GetCloneOfCargoWithinInterval

        /// <summary>
        /// IDateIntervalSplittable method. Allow cargo to specify how to clone itself when values are inside interval
        /// Signature name: GET_SCOPY
        /// </summary>
        public IDateIntervalSplittable<AnsattTilleggCargo> GetCloneOfCargoWithinInterval(IDateIntervalSplittable<AnsattTilleggCargo> cargo, DateTimeInterval interval, long? positionId = null)
        {
            // Trims the copy to the overlap with the interval.
            AnsattTilleggCargo localExtraFixCargo = ((cargo as AnsattTilleggCargo).DeepCopy());
            if (localExtraFixCargo.FromDate < interval.Start)
            {
                localExtraFixCargo.FraDato = interval.Start;
            }
            // SanitizedToDate is used so that an open-ended allowance (minimum TilDato) is also
            // capped at interval.End.
            if (localExtraFixCargo.SanitizedToDate > interval.End)
            {
                localExtraFixCargo.TilDato = interval.End; // Actually, if we are copying, we need to put cargo object into limit, because tilDato is not set
            }
            localExtraFixCargo.Sekvensnummer = Int32.MinValue;
            // When a positionId is given, it replaces AnsattNr on the copy.
            if (positionId.HasValue)
            {
                localExtraFixCargo.AnsattNr = positionId.Value;
            }
            return localExtraFixCargo;
        }

        #endregion GetCloneOfCargoWithinInterval

        #endregion
	}
}
