/*
 * Holds a project allocation setup as a serializable object that implements IOppsett. Many setters
 * raise a private change flag, and IsChanged adds the change flag of the SelectedCategories list
 * to it. The default constructor prepares an empty name construction and an empty category list.
 * The loading constructor chains to it, writes the fields directly without raising the flag, and
 * then assigns the auto-properties. ProjectNameConstruction stores category ids as joined text,
 * and GetSequenceIds and GetSequenceString convert between that text and lists of ints. The file
 * also defines the row types for selected categories and the dictionary, keyed on category number,
 * that the setup holds.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using SupportLibrary;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Project allocation setup. Changes are tracked through _isChanged and through the flag of
    /// SelectedCategories.
    /// </summary>
    [Serializable]
    public class ProsjektOppsettCargo : IOppsett
    {
        /// <summary>
        /// Separates category ids in ProjectNameConstruction, for example "3;7;12".
        /// </summary>
        public const string ConstructionSequenceSeparator = ";";

        /// <summary>
        /// IsNew compares against this value, so a setup stays new until a real id is assigned.
        /// </summary>
        private int _oppsettID = -1;
		private string _navn;
		private string _brukerID;
        /// <summary>
        /// Unsaved setups keep this date until SistEndret is assigned or the loading constructor
        /// supplies one.
        /// </summary>
        private DateTime _sistEndret = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private bool _kanBrukesAvAndre;
		/// <summary>
		/// Defaults to a full day. The validator allows any value of zero or more.
		/// </summary>
		private int _maksTimerPrDag = 24;
		private bool _friFordeling;
		private bool _haandtereMaanedSlutt;
		/// <summary>
		/// Raw int behind SelectionMode, which casts it on every read.
		/// </summary>
		private int _seleksjonsModus;
        /// <summary>
        /// int.MinValue marks the count as unset when the default constructor is used.
        /// </summary>
        private int _mandatoryPFieldCount = int.MinValue;
		private bool _kanAngiTimeType;
		private bool _kanAngiFakturaTekst;
        private bool _kanGodkjenneFoerFordelt;
        private int _kategoriNr;
    	/// <summary>
    	/// The default constructor leaves this at 0, so GetDefaultCategoryToUseOnActivityAllocation
    	/// returns 0, not 98, until the value is set.
    	/// </summary>
    	private int _defaultCategoryForActivityAllocation;
		private bool _automaticAllocExportOnSave;
        private string _lastModifiedBy;

        /// <summary>
        /// Number and name search flags for the project itself and for P fields 1 to 5. The loading
        /// constructor overwrites all of them.
        /// </summary>
        private Boolean _projektNrSok = false;
        private Boolean _pfelt1NrSok = false;
        private Boolean _pfelt1NavnSok = false;
        private Boolean _pfelt2NrSok = false;
        private Boolean _pfelt2NavnSok = false;
        private Boolean _pfelt3NrSok = false;
        private Boolean _pfelt3NavnSok = false;
        private Boolean _pfelt4NrSok = false;
        private Boolean _pfelt4NavnSok = false;
        private Boolean _pfelt5NrSok = false;
        private Boolean _pfelt5NavnSok = false;
        /// <summary>
        /// Only name search is on by default.
        /// </summary>
        private Boolean _projektNavnSok = true;
        
        /// <summary>
        /// Covers only the scalar fields of this class; changes inside SelectedCategories are
        /// combined in by the IsChanged getter.
        /// </summary>
        private bool _isChanged;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProsjektOppsettCargo()
        {
            // Lets GetSequenceIds on a fresh object split an empty string and return an empty list
            // instead of throwing.
            ProjectNameConstruction = string.Empty;
            // Gives the IsChanged getter a list to read, so a default-constructed object can
            // report its state.
            SelectedCategories = new SelectedCategoryAbstractList(new List<SelectedCategoryForSetup>());
        }

        /// <summary>
        /// Chains to the default constructor, so a null selectedCategories is replaced by an empty
        /// list and the flag starts out clear.
        /// </summary>
        public ProsjektOppsettCargo(int oppsettId, string navn, string brukerId, DateTime sistEndret, bool kanBrukesAvAndre, int maksTimerPrDag, 
            bool friFordeling, bool haandtereMaanedSlutt, int seleksjonsModus, int mandatoryPFieldCount, bool kanAngiTimetype, 
            bool kanAngiFakturatekst, bool kanGodkjenneFoerFordelt, int kategoriNr,
            bool projektNrSok, bool projektNavnSok, bool pfelt1NrSok, bool pfelt1NavnSok, bool pfelt2NrSok, bool pfelt2NavnSok, bool pfelt3NrSok, bool pfelt3NavnSok, bool pfelt4NrSok, bool pfelt4NavnSok, bool pfelt5NrSok, bool pfelt5NavnSok, 
            string lastModifiedBy, bool allowedToGenerateProjects, bool hideInactivePfields, string projectNameConstruction, int defaultCategoryOnActivityAllocation,bool automaticAllocExportOnSave, 
            SelectedCategoryAbstractList selectedCategories = null)
            : this() //Denne krever at standardkonstruktøren er der
		{
			// Fields are written directly rather than through the setters, so loading does not
			// raise _isChanged. IsChanged therefore starts false unless the supplied category list
			// already reports a change.
			this._oppsettID = oppsettId;
			this._navn = navn;
			this._brukerID = brukerId;
			this._sistEndret = sistEndret;
			this._kanBrukesAvAndre = kanBrukesAvAndre;
			this._maksTimerPrDag = maksTimerPrDag;
			this._friFordeling = friFordeling;
			this._haandtereMaanedSlutt = haandtereMaanedSlutt;
			this._seleksjonsModus = seleksjonsModus;
			this._mandatoryPFieldCount = mandatoryPFieldCount;
			this._kanAngiTimeType = kanAngiTimetype;
			this._kanAngiFakturaTekst = kanAngiFakturatekst;
            this._kanGodkjenneFoerFordelt = kanGodkjenneFoerFordelt;
            this._kategoriNr = kategoriNr;

            // The caller's projektNavnSok replaces the field default of true, so a loaded setup
            // may have every search flag off.
            this._projektNrSok = projektNrSok;
            this._projektNavnSok = projektNavnSok;
            this._pfelt1NrSok = pfelt1NrSok;
            this._pfelt1NavnSok = pfelt1NavnSok;
            this._pfelt2NrSok = pfelt2NrSok;
            this._pfelt2NavnSok = pfelt2NavnSok;
            this._pfelt3NrSok = pfelt3NrSok;
            this._pfelt3NavnSok = pfelt3NavnSok;
            this._pfelt4NrSok = pfelt4NrSok;
            this._pfelt4NavnSok = pfelt4NavnSok;
            this._pfelt5NrSok = pfelt5NrSok;
            this._pfelt5NavnSok = pfelt5NavnSok;

		    this._lastModifiedBy = lastModifiedBy;
		    this._defaultCategoryForActivityAllocation = defaultCategoryOnActivityAllocation;
		    this._automaticAllocExportOnSave = automaticAllocExportOnSave;

			// These two have no backing field and no change tracking, so assigning them here or
			// later never affects IsChanged.
			AllowedToGenerateProjects = allowedToGenerateProjects;
			HideInactivePfields = hideInactivePfields;
			// A null here makes GetSequenceIds throw.
			ProjectNameConstruction = projectNameConstruction;
			// The caller's list is stored as given, so any change flag it already carries shows
			// through IsChanged at once.
			SelectedCategories = selectedCategories ?? new SelectedCategoryAbstractList(new List<SelectedCategoryForSetup>());
		}

        public int OppsettId
        {
            get
            {
                return _oppsettID;
            }
			set
			{
				// Assigning the same id leaves the flag alone. Changing it away from -1 also makes
				// IsNew return false.
				if (value != _oppsettID)
				{
					_oppsettID = value;
					_isChanged = true;
				}
			}
        }

        /// <summary>
        /// The name must be 1 to 30 characters when the validator is run. The setter does not
        /// enforce this.
        /// </summary>
        [StringLengthValidator(1, 30, MessageTemplateResourceType = typeof(Calmeria.Resources.WinTid),
            MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Navn
        {
            get { return _navn; }
			set
			{
				// String != compares values, so assigning an equal name does not mark a change,
				// but going from null to "" does.
				if (value != _navn)
				{
					_navn = value;
					_isChanged = true;
				}
			}
		}

        public string BrukerId
        {
            get { return _brukerID; }
			set
			{
				if (value != _brukerID)
				{
					_brukerID = value;
					_isChanged = true;
				}
			}
        }

        public DateTime SistEndret
        {
            get { return _sistEndret; }
            set
            {
                // Unlike most setters here, there is no equality check, so refreshing the date
                // after a save raises the flag again.
                _sistEndret = value;
                _isChanged = true;
            }
        }

        public bool KanBrukesAvAndre
        {
            get { return _kanBrukesAvAndre; }
			set
			{
				if (value != _kanBrukesAvAndre)
				{
					_kanBrukesAvAndre = value;
					_isChanged = true;
				}
			}
        }

        /// <summary>
        /// The setter accepts negative values; they are reported only when validation is run on the
        /// object.
        /// </summary>
        [RangeValidator(0,
		                RangeBoundaryType.Inclusive,
		                Int32.MaxValue,
		                RangeBoundaryType.Inclusive,
						MessageTemplateResourceType = typeof(Calmeria.Resources.WinTid),
						MessageTemplateResourceName = "Validation_FieldValueMustBeBetween"
			)]
        public int MaksTimerPrDag
        {
            get { return _maksTimerPrDag; }
			set
			{
				if (value != _maksTimerPrDag)
				{
					_maksTimerPrDag = value;
					_isChanged = true;
				}
			}
        }

        public bool FriFordeling
        {
            get { return _friFordeling; }
			set
			{
				if (value != _friFordeling)
				{
					_friFordeling = value;
					_isChanged = true;
				}
			}
        }

        public bool HaandtereMaanedSlutt
        {
            get { return _haandtereMaanedSlutt; }
			set 
			{
				if (value != _haandtereMaanedSlutt)
				{
					_haandtereMaanedSlutt = value;
					_isChanged = true;
				}
			}
        }

        public int SeleksjonsModus
        {
            get { return _seleksjonsModus; }
            set 
			{
				if (value != _seleksjonsModus)
				{
					_seleksjonsModus = value;
					_isChanged = true;
				}
			}
        }

        /// <summary>
        /// Casts the stored int without checking it, so a value with no matching member passes
        /// through unchanged.
        /// </summary>
        public ProjectSelectionMode SelectionMode
        {
            get { return (ProjectSelectionMode)SeleksjonsModus; }
        }

        public int MandatoryPFieldCount 
        {
            get { return _mandatoryPFieldCount; }
			set
			{
				// After the default constructor the count is int.MinValue, so the first assignment
				// of any other value marks a change.
				if (value != _mandatoryPFieldCount)
				{
					_mandatoryPFieldCount = value;
					_isChanged = true;
				}
			}
        }

        /// <summary>
        /// Along with the search flags and the three auto-properties, this value never marks the
        /// setup as changed.
        /// </summary>
        public bool KanAngiTimeType
        {
            get { return _kanAngiTimeType; }
            // Plain field write, the same as KanAngiFakturaTekst below.
            set { _kanAngiTimeType = value; }
        }

        public bool KanAngiFakturaTekst
        {
            get { return _kanAngiFakturaTekst; }
            set { _kanAngiFakturaTekst = value; }
        }

        /// <summary>
        /// These setters mark a change even when the value is the same.
        /// </summary>
        public bool KanGodkjenneFoerFordelt
        {
            get { return _kanGodkjenneFoerFordelt; }
            set 
            { 
                _kanGodkjenneFoerFordelt = value;
                _isChanged = true;
            }
        }

        public int KategoriNr
        {
            get { return _kategoriNr; }
            set 
            { 
                _kategoriNr = value;
                _isChanged = true;
            }
        }

		public int DefaultCategoryOnActivityAllocation
		{
			get { return _defaultCategoryForActivityAllocation; }
			set
			{
				_defaultCategoryForActivityAllocation = value;
				_isChanged = true;
			}
		}

		public bool AutomaticAllocExportOnSave
		{
			get { return _automaticAllocExportOnSave; }
			set
			{
				_automaticAllocExportOnSave = value;
				_isChanged = true;
			}
		}

        /// <summary>
        /// Reads SelectedCategories, so it throws if that property is null. Setting false leaves
        /// the category list's flag as it is.
        /// </summary>
        public bool IsChanged
        {
            // Example: load a setup, then change one entry in SelectedCategories. IsChanged reads
            // true while _isChanged is still false. Setting IsChanged to false afterwards still
            // reads true until the list's own flag is cleared.
            get { return (_isChanged) || SelectedCategories.IsChanged; }
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            get
            {
                // Only -1 counts as new; any other id, including other negative ones, counts as
                // stored.
                if (_oppsettID == -1)
                {
                    return true;
                }
                return false;
            }
        }

        public bool ProjektNrSok
        {
            get { return _projektNrSok; }
            set { _projektNrSok = value; }
        }

        public bool ProjektNavnSok
        {
            get { return _projektNavnSok; }
			set { _projektNavnSok = value; }
        }

        public bool Pfelt1NrSok
        {
            get { return _pfelt1NrSok; }
            set { _pfelt1NrSok = value; }
        }

        public bool Pfelt1NavnSok
        {
            get { return _pfelt1NavnSok; }
            set { _pfelt1NavnSok = value; }
        }

        public bool Pfelt2NrSok
        {
            get { return _pfelt2NrSok; }
            set { _pfelt2NrSok = value; }
        }

        public bool Pfelt2NavnSok
        {
            get { return _pfelt2NavnSok; }
            set { _pfelt2NavnSok = value; }
        }

        public bool Pfelt3NrSok
        {
            get { return _pfelt3NrSok; }
            set { _pfelt3NrSok = value; }
        }

        public bool Pfelt3NavnSok
        {
            get { return _pfelt3NavnSok; }
            set { _pfelt3NavnSok = value; }
        }

        public bool Pfelt4NrSok
        {
            get { return _pfelt4NrSok; }
            set { _pfelt4NrSok = value; }
        }

        public bool Pfelt4NavnSok
        {
            get { return _pfelt4NavnSok; }
            set { _pfelt4NavnSok = value; }
        }

        public bool Pfelt5NrSok
        {
            get { return _pfelt5NrSok; }
            set { _pfelt5NrSok = value; }
        }

        public bool Pfelt5NavnSok
        {
            get { return _pfelt5NavnSok; }
            set { _pfelt5NavnSok = value; }
        }


        public string LastModifiedBy
        {
            get { return _lastModifiedBy; }
            set
            {
                // Same equality check as Navn, so restoring the same user name after a load does
                // not mark a change.
                if (value != _lastModifiedBy)
                {
                    _lastModifiedBy = value;
                    _isChanged = true;
                }
            }
        }
		public bool AllowedToGenerateProjects { get; set; }
		public bool HideInactivePfields { get; set; }
		public string ProjectNameConstruction { get; set; }
		/// <summary>
		/// Turns the stored sequence into ids, skipping empty and non-numeric parts. For example,
		/// "3;;x;12" gives [3, 12], and an empty string gives an empty list.
		/// </summary>
		public List<int> GetSequenceIds()
		{
			// RemoveEmptyEntries drops the empty parts that come from ";;" and from a leading or
			// trailing separator. A part made only of spaces is kept here and is then skipped
			// because it does not parse.
			string[] parts = ProjectNameConstruction.Split(new[] { ProsjektOppsettCargo.ConstructionSequenceSeparator }, StringSplitOptions.RemoveEmptyEntries);
			// The part count is an upper bound on the result, because parts that fail to parse are
			// left out.
			List<int> ids = new List<int>(parts.Length);
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				int id;
				// TryParse with default settings accepts surrounding white space and a leading
				// sign, so " 3" gives 3 and "-4" gives -4. Text such as "x" or a value beyond the
				// int range is skipped without an error.
				if (Int32.TryParse(part, out id))
				{
					ids.Add(id);
				}
			}
			return ids;
		}
		public SelectedCategoryAbstractList SelectedCategories { get; set; }
	    /// <summary>
	    /// Does the reverse of GetSequenceIds, so [3, 12] becomes "3;12". An empty list gives an
	    /// empty string.
	    /// </summary>
	    public string GetSequenceString(IList<int> idSequence)
	    {
		    // Each int is turned into text and joined with ";". A null list throws, and the result
		    // is not stored in ProjectNameConstruction by this method.
		    return string.Join(ProsjektOppsettCargo.ConstructionSequenceSeparator, idSequence);
	    }
	    public string OppsettType { get { return oppsettCargoTypeEnum.Prosjekt.ToString(); } }

	    /// <summary>
	    /// Int32.MinValue marks the value as unset, in which case category 98 is used.
	    /// </summary>
	    public int GetDefaultCategoryToUseOnActivityAllocation()
	    {
			// Only the exact Int32.MinValue triggers the fallback. Every other value, including 0
			// and negative numbers, is returned as stored.
			if (DefaultCategoryOnActivityAllocation == Int32.MinValue)
			{
				return 98;
			}
			return DefaultCategoryOnActivityAllocation;
	    }
    }

	/// <summary>
	/// One category chosen for a setup, with a flag telling whether it counts toward the total. It
	/// has no change tracking of its own.
	/// </summary>
	[Serializable]
	public class SelectedCategoryForSetup
	{
		#region Props
		public int CategoryNr { get; set; }
		public int SetupId { get; set; }
		public bool IsPartOfTotal { get; set; }
		#endregion
	}

	/// <summary>
	/// Carries a category name alongside the number and the total flag, for showing choices. It
	/// holds no setup id.
	/// </summary>
	[Serializable]
	public class CategorySelectionFormModel
	{
		#region Props
		public int CategoryNr { get; set; }
		public string CategoryName { get; set; }
		public bool IsPartOfTotal { get; set; }
		#endregion
	}

	/// <summary>
	/// Keyed by CategoryNr, so each category number may appear only once in the input list.
	/// </summary>
	[Serializable]
	public class SelectedCategoryAbstractList : AbstractStatusChangingIdAndCargoDictionary<int, SelectedCategoryForSetup>
	{
		/// <summary>
		/// Entries are added in list order. A null list throws when Count is read.
		/// </summary>
		public SelectedCategoryAbstractList(List<SelectedCategoryForSetup> selectedCategories)
		{
			for (int i = 0; i < selectedCategories.Count; i++)
			{
				var selectedCategory = selectedCategories[i];
				// A null entry in the list throws here when its CategoryNr is read.
				Add(selectedCategory.CategoryNr, selectedCategory);
			}
		}
	}
}
