/*
 * Carries a customer string, a status string, a set of boolean flags and a set of integer counts,
 * most of them paired as a flag and an employee count per module. It is a plain serializable
 * holder with no validation and no change tracking. Every property except Status can be
 * reassigned, while Status is fixed by the full constructor.
 */
using System;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class LisensCargo
	{
		/// <summary>
		/// Leaves the flags false, the counts 0, and Kunde and Status null. Status cannot be filled
		/// in afterwards, because it has no setter and its field is readonly.
		/// </summary>
		public LisensCargo() {}

		/// <summary>
		/// Assigns every field, including the read-only Status. Callers must follow the parameter
		/// order rather than the property layout: kunde comes first, status sits between the flags
		/// and the counts, and staffing with its count comes last.
		/// </summary>
		public LisensCargo(string kunde, bool engelskVersjon, bool baseModule, bool minTid, bool prosjekt, bool produksjon, bool plugin, bool export, bool phoneSwitchBoard, bool mpsERP, bool mobileApplication, bool import, bool wintidOffice, bool mintidMobile, string status, int numberEmployeeBaseModule, int numberEmployeeMinTid, int numberEmployeeProject, int numberEmployeeProduction, int numberEmployeeWintidOffice, int numberEmployeeMintidMobile, bool staffing, int numberEmployeeStaffing)
		{
			_engelskversjon = engelskVersjon;
			_baseModule = baseModule;
			_minTid = minTid;
			_prosjekt = prosjekt;
			_produksjon = produksjon;
			_plugin = plugin;
			_export = export;
			_phoneSwitchBoard = phoneSwitchBoard;
			_mpsERP = mpsERP;
            _mobileApplication = mobileApplication;
			_import = import;
			_wintidOffice = wintidOffice;
			_mintidMobile = mintidMobile;
			_numberEmployeeBaseModule = numberEmployeeBaseModule;
			_numberEmployeeMinTid = numberEmployeeMinTid;
			_numberEmployeeProject = numberEmployeeProject;
			_numberEmployeeProduction = numberEmployeeProduction;
			_numberEmployeeWintidOffice = numberEmployeeWintidOffice;
			_numberEmployeeMintidMobile = numberEmployeeMintidMobile;
			_kunde = kunde;
			_status = status;
			_staffing = staffing;
			_numberEmployeeStaffing = numberEmployeeStaffing;
		}

		public string Kunde
		{
			get
			{
				return _kunde;
			}

			set
			{
				_kunde = value;
			}
		}

		public bool Prosjekt
		{
			get
			{
				return _prosjekt;
			}

			set
			{
				_prosjekt = value;
			}
		}

		public bool Produksjon
		{
			get
			{
				return _produksjon;
			}

			set
			{
				_produksjon = value;
			}
		}

		public bool MinTid
		{
			get
			{
				return _minTid;
			}

			set
			{
				_minTid = value;
			}
		}

		public bool EngelskVersjon
		{
			get
			{
				return _engelskversjon;
			}

			set
			{
				_engelskversjon = value;
			}
		}

		public bool PlugIn
		{
			get
			{
				return _plugin;
			}

			set
			{
				_plugin = value;
			}
		}

		/// <summary>
		/// The value can come only from the full constructor; an object built with the
		/// parameterless constructor returns null here.
		/// </summary>
		public string Status
		{
			get
			{
				return _status;
			}
		}

		public bool BaseModule
		{
			get
			{
				return _baseModule;
			}

			set
			{
				_baseModule = value;
			}
		}

		public bool Export
		{
			get
			{
				return _export;
			}

			set
			{
				_export = value;
			}
		}

		public bool MobileApplication
		{
			get
			{
				return _mobileApplication;
			}

			set
			{
				_mobileApplication = value;
			}
		}

		public bool Import
		{
			get
			{
				return _import;
			}

			set
			{
				_import = value;
			}
		}

    /// <summary>
    /// No range is enforced on this or the other counts; zero or negative values are stored as
    /// given.
    /// </summary>
    public int NumberEmployeeBaseModule
    {
      get
      {
        return _numberEmployeeBaseModule;
      }

      set
      {
        _numberEmployeeBaseModule = value;
      }
    }

    public int NumberEmployeeMinTid
    {
      get
      {
        return _numberEmployeeMinTid;
      }

      set
      {
        _numberEmployeeMinTid = value;
      }
    }

    public int NumberEmployeeProject
    {
      get
      {
        return _numberEmployeeProject;
      }

      set
      {
        _numberEmployeeProject = value;
      }
    }

    public int NumberEmployeeProduction
    {
      get
      {
        return _numberEmployeeProduction;
      }

      set
      {
        _numberEmployeeProduction = value;
      }
    }

		public bool PhoneSwitchBoard
		{
			get
			{
				return _phoneSwitchBoard;
			}

			set
			{
				_phoneSwitchBoard= value;
			}
		}

		/// <summary>
		/// The property is spelled MpsErp while the constructor parameter and field use mpsERP;
		/// they are the same value.
		/// </summary>
		public bool MpsErp
		{
			get
			{
				return _mpsERP;
			}

				set
			{
				_mpsERP = value;
			}
		}

		public bool WintidOffice
		{
			get
			{
				return _wintidOffice;
			}

			set
			{
				_wintidOffice = value;
			}
		}

		public int NumberEmployeeWintidOffice
		{
			get
			{
				return _numberEmployeeWintidOffice;
			}

			set
			{
				_numberEmployeeWintidOffice = value;
			}
		}

        public int NumberEmployeeStaffing
        {
            get
            {
                return _numberEmployeeStaffing;
            }

            set
            {
                _numberEmployeeStaffing = value;
            }
        }

		public bool MintidMobile
		{
			get
			{
				return _mintidMobile;
			}

			set
			{
				_mintidMobile = value;
			}
		}

        public bool Staffing
        {
            get
            {
                return _staffing;
            }

            set
            {
                _staffing = value;
            }
        }

		public int NumberEmployeeMintidMobile
		{
			get
			{
				return _numberEmployeeMintidMobile;
			}

			set
			{
				_numberEmployeeMintidMobile = value;
			}
		}

		private bool _engelskversjon;
		private bool _baseModule;
		private bool _minTid;
		private bool _prosjekt;
		private bool _produksjon;
		private bool _plugin;
		private bool _export;
		private bool _phoneSwitchBoard;
		private bool _mpsERP;
		private bool _mobileApplication;
		private bool _import;
		private bool _wintidOffice;
		private bool _mintidMobile;
        private bool _staffing;
		private int _numberEmployeeBaseModule;
		private int _numberEmployeeMinTid;
		private int _numberEmployeeProject;
		private int _numberEmployeeProduction;
		private int _numberEmployeeWintidOffice;
		private int _numberEmployeeMintidMobile;
        private int _numberEmployeeStaffing;
        private string _kunde;
		/// <summary>
		/// Readonly, so only a constructor can assign it, which is what keeps Status without a
		/// setter.
		/// </summary>
		private readonly string _status;
	}
}
