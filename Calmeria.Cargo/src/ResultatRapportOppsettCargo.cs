/*
 * Serializable IOppsett setup record holding names, an owner id, a sharing flag, the last-modified
 * time and user, a settable type string, and a list of ResultReportSetupSelectedValuesCargo.
 * Scalar setters raise _isChanged only on a differing value, except SistEndret, which raises it on
 * every assignment. IsChanged is a plain flag and does not look at the selected-values list. An
 * OppsettId of -1 marks the setup as new.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Calmeria.Cargo.Konfigurasjon;


namespace Calmeria.Cargo
{
	[Serializable]
    public class ResultatRapportOppsettCargo : IOppsett
    {
		private int _oppsettId = -1;
		private string _navn;
		private string _brukerId;
        /// <summary>
        /// Starts at the value returned by
        /// SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID() instead of the default
        /// DateTime.
        /// </summary>
        private DateTime _sistEndret = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private bool _kanBrukesAvAndre;
		private string _rapportNavn;
        private string _lastModifiedBy;
	    /// <summary>
	    /// Neither constructor sets this, so it stays null until assigned; GodkjenningOppsettCargo,
	    /// by contrast, returns a fixed type.
	    /// </summary>
	    private string _oppsettType;

		private bool _isChanged;
        /// <summary>
        /// Both constructors create an empty list, so it is non-null unless a caller assigns null.
        /// </summary>
        private List<ResultReportSetupSelectedValuesCargo> _selectedValuesList;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ResultatRapportOppsettCargo()
		{
            _selectedValuesList = new List<ResultReportSetupSelectedValuesCargo>();
		}

        /// <summary>
        /// Leaves IsChanged false and does not set OppsettType.
        /// </summary>
        public ResultatRapportOppsettCargo(int oppsettId, string navn, string rapportNavn, string brukerId, bool kanBrukesAvAndre, DateTime sistEndret, string lastModifiedBy)
		{
			this._oppsettId = oppsettId;
			this._navn = navn;
			this._rapportNavn = rapportNavn;
			this._brukerId = brukerId;
			this._kanBrukesAvAndre = kanBrukesAvAndre;
            this._sistEndret = sistEndret;
            this._lastModifiedBy = lastModifiedBy;
			this._isChanged = false;
            _selectedValuesList = new List<ResultReportSetupSelectedValuesCargo>();
        }

		public bool IsChanged
		{
			get { return _isChanged; }
			// Only the own flag; adding to or replacing SelectedValuesList does not change it.
			set { _isChanged = value; }
		}

        public bool IsNew
        {
            get
            {
                // Example: the default constructor leaves -1, so IsNew is true; assigning
                // OppsettId = 5 makes it false and also sets IsChanged.
                if (_oppsettId == -1)
                {
                    return true;
                }
                return false;
            }
        }

        public DateTime SistEndret
        {
            get { return _sistEndret; }
            set
            {
                // Raises the flag even when the same timestamp is assigned again.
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

	    public string RapportNavn
	    {
	        get { return _rapportNavn; }
	        set
	        {
	            if (value != _rapportNavn)
	            {
	                _rapportNavn = value;
	                _isChanged = true;
	            }
	        }
	    }

        public string LastModifiedBy
        {
            get { return _lastModifiedBy; }
            set
            {
                if (value != _lastModifiedBy)
                {
                    _lastModifiedBy = value;
                    _isChanged = true;
                }
            }
        }

        public List<ResultReportSetupSelectedValuesCargo> SelectedValuesList
        {
            get { return _selectedValuesList; }
            // Replacing the list does not raise IsChanged.
            set
            {
                _selectedValuesList = value;
            }
        }

		public int OppsettId
		{
			get { return _oppsettId; }
			set
			{
				if (value != _oppsettId)
				{
					_oppsettId = value;
					_isChanged = true;
				}
			}
		}

        public string OppsettType
        {
            get { return _oppsettType; }
            set
            {
                // Same compare-then-flag rule as the other string setters, so assigning an equal
                // string leaves IsChanged as it was.
                if (value != _oppsettType)
                {
                    _oppsettType = value;
                    _isChanged = true;
                }
            }
        }

		public string BrukerId
		{
			get { return _brukerId; }
			set
			{
				if (value != _brukerId)
				{
					_brukerId = value;
					_isChanged = true;
				}
			}
		}

		public string Navn
		{
			get { return _navn; }
			set
			{
				if (value != _navn)
				{
					_navn = value;
					_isChanged = true;
				}
			}
		}
	}
}
