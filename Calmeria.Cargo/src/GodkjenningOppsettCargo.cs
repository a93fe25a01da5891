/*
 * Serializable IOppsett setup record holding a name, an owner id, several boolean options, the
 * last-modified time and user, and an optional KategoriOppsettListe. Most setters raise _isChanged
 * only when the value actually differs, while SistEndret raises it on every assignment. Setting
 * IsChanged to false also clears the flag on the attached category list, but reading IsChanged
 * does not look at that list. A setup counts as new while OppsettId is -1.
 */
using System;
using System.Xml.Serialization;
using Calmeria.Cargo.Konfigurasjon;
using SupportLibrary;
using SupportLib = SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
	[Serializable]
    public class GodkjenningOppsettCargo : IOppsett
	{
		int _oppsettId = -1;
		string _navn;
		string _brukerId;
        /// <summary>
        /// Starts at the value returned by
        /// SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID() instead of the default
        /// DateTime.
        /// </summary>
        DateTime _sistEndret = SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		bool _kostnadstedSomDefault;
		bool _kanBrukesAvAndre;
        private bool _hideApprovePeriod;
        /// <summary>
        /// Null until assigned; the IsChanged setter checks for null before touching it.
        /// </summary>
        KategoriOppsettListe _kategoriOppsettListe = null;
        private string _lastModifiedBy;
        private bool _isChanged;

		/// <summary>
		/// Default constructor
		/// </summary>
		public GodkjenningOppsettCargo(){}

		/// <summary>
		/// Leaves IsChanged false, so the new object starts clean; KategoriOppsettListe is not set
		/// here and stays null.
		/// </summary>
		public GodkjenningOppsettCargo(int oppsettId, string navn, string brukerId, bool kostnadstedSomDefault, bool kanBrukesAvAndre, bool hideApprovePeriod, DateTime sistEndret, string lastModifiedBy)
		{
			this._oppsettId = oppsettId;
			this._navn = navn;
			this._brukerId = brukerId;
			this._kostnadstedSomDefault = kostnadstedSomDefault;
			this._kanBrukesAvAndre = kanBrukesAvAndre;
		    this._hideApprovePeriod = hideApprovePeriod;
            this._sistEndret = sistEndret;
            this._lastModifiedBy = lastModifiedBy;
			this._isChanged = false;
		}

		public int OppsettId
		{
			get{ return _oppsettId; }
			set
			{
				if(value != _oppsettId)
				{
					_oppsettId = value;
					_isChanged = true;
				}
			}
		}

		public bool IsChanged
		{
            get { return _isChanged;}
			// Clearing the flag cascades to the category list so that one reset marks the whole
			// setup clean; setting it to true does not propagate.
			set {if(!value && _kategoriOppsettListe != null)
                {
                    _kategoriOppsettListe.IsChanged = false;
                }
                _isChanged = value;
			}
		}

		public string BrukerId
		{
			get { return _brukerId; }
			set
			{
				if(value != _brukerId)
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
				if(value != _navn)
				{
					_navn = value;
					_isChanged = true;
				}
			}
		}

        public DateTime SistEndret
        {
            get { return _sistEndret; }
            set
            {
                // Unlike the other setters, this raises the flag even when the same timestamp is
                // assigned again.
                _sistEndret = value;
                _isChanged = true;
            }
        }

		public bool KanBrukesAvAndre
		{
			get { return _kanBrukesAvAndre; }
			set
			{
				if(value != _kanBrukesAvAndre)
				{
					_kanBrukesAvAndre = value;
					_isChanged = true;
				}
			}
		}

		public bool KostnadstedSomDefault
		{
			get { return _kostnadstedSomDefault; }
			set
			{
				if(value != _kostnadstedSomDefault)
				{
					_kostnadstedSomDefault = value;
					_isChanged = true;
				}
			}
		}

        public bool HideApprovePeriod
        {
            get { return _hideApprovePeriod; }
            set
            {
                if (value != _hideApprovePeriod)
                {
                    _hideApprovePeriod = value;
                    _isChanged = true;
                }
            }
        }

        public KategoriOppsettListe KategoriOppsettListe
        {
            get { return _kategoriOppsettListe; }
            set
            {
                // Replacing the list does not raise IsChanged.
                _kategoriOppsettListe = value;
            }
        }

        public bool IsNew
        {
            get
            {
                // The value -1 is the field's initial value, so a setup built with the default
                // constructor counts as new until an id is assigned.
                if (_oppsettId == -1)
                {
                    return true;
                }
                return false;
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

        /// <summary>
        /// Type of oppsett
        /// </summary>
        public string OppsettType
        {
            // Fixed to the Godkjenning member of oppsettCargoTypeEnum, and there is no setter.
            get { return oppsettCargoTypeEnum.Godkjenning.ToString(); }
        }
    }
}
