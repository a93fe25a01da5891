using System;
using validation = Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using System.Linq.Expressions;
using System.ServiceModel;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// En cargo for å holde informasjon om JobReport
    /// </summary>
    [Serializable()]
    public class JobReportStempParCargo : JobResultsBaseCargo, IPersistable
    {
        #region private variables
        /// <summary>
        /// Quantity and wreck counts start at zero, so a pair built with the parameterless
        /// constructor contributes nothing to totals.
        /// </summary>
        private double _stempParAntall = 0;
        private double _stempParVrak = 0;
        private bool _isChanged = false;
        /// <summary>
        /// A new instance counts as unsaved until a caller clears this flag after persisting it.
        /// </summary>
        private bool _isNew = true;
        private string _pfelt1Nr;
        private string _pfelt2Nr;
        private string _pfelt3Nr;
        private string _pfelt4Nr;
        private string _pfelt5Nr;
        /// <summary>
        /// In and out times start at the shared "minimum" constant rather than DateTime.MinValue,
        /// so an unset time is compared against that constant, not default(DateTime).
        /// </summary>
        private DateTime _stempParUttid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _stempParInntid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        #endregion

        #region constructors
        /// <summary>
        /// Konstruktør av type JobReportStempParCargo
        /// </summary>
        public JobReportStempParCargo()
        {
            // Tags the row as a clock-in/out pair so it can be told apart from daily-result rows
            // sharing the same base class.
            _resultatType = JobResultCargoEnum.StemplingsPar;
        }

        /// <summary>
        /// Konstruktør av type JobReportStempParCargo
        /// </summary>
        /// <param name="ansattNr">Ansatt nr</param>
        /// <param name="dato">Dato</param>
        /// <param name="jobbNr">Jobb nr</param>
        /// <param name="stempParInntid">Inn tidspunkt</param>
        /// <param name="stempParUttid">Ut tidspunkt</param>
        /// <param name="stempParAntall">Antall</param>
        /// <param name="stempParVrak">Vrak</param>
        /// <param name="pFelt1">Prosjekt felt kode 1</param> 
        /// <param name="pFelt2">Prosjekt felt kode 2</param> 
        /// <param name="pFelt3">Prosjekt felt kode 3</param> 
        /// <param name="pFelt4">Prosjekt felt kode 4</param> 
        /// <param name="pFelt5">Prosjekt felt kode 5</param> 
        public JobReportStempParCargo(Int64 ansattNr, DateTime dato, Int64 jobbNr, 
            DateTime stempParInntid, DateTime stempParUttid, double stempParAntall,
            double stempParVrak, string pFelt1, string pFelt2, string pFelt3, string pFelt4
            , string pFelt5)
        {
            _ansattNr = ansattNr;
            _dato = dato;
            _jobbNr = jobbNr;
            _stempParInntid = stempParInntid;
            _stempParUttid = stempParUttid;
            _stempParAntall = stempParAntall;
            _stempParVrak = stempParVrak;
            _pfelt1Nr = pFelt1;
            _pfelt2Nr = pFelt2;
            _pfelt3Nr = pFelt3;
            _pfelt4Nr = pFelt4;
            _pfelt5Nr = pFelt5;
            // Set again here because this constructor does not chain to the parameterless one.
            _resultatType = JobResultCargoEnum.StemplingsPar;
        }
        #endregion

        #region public properties
        /// <summary>
        /// Property for stemplings par inn tid
        /// </summary>
        public DateTime StempParInntid
        {
            get
            {
                return _stempParInntid;
            }
            set
            {
                _stempParInntid = value;
            }
        }

        /// <summary>
        /// Property for stemplings par ut tid
        /// </summary>
        public DateTime StempParUttid
        {
            get
            {
                return _stempParUttid;
            }
            set
            {
                _stempParUttid = value;
            }
        }

        /// <summary>
        /// Property for stemplings par antall
        /// </summary>
        public double StempParAntall
        {
            get
            {
                return _stempParAntall;
            }
            set
            {
                _stempParAntall = value;
            }
        }

        /// <summary>
        /// Property for stemplings par antall vrak
        /// </summary>
        public double StempParVrak
        {
            get
            {
                return _stempParVrak;
            }
            set
            {
                _stempParVrak = value;
            }
        }

        /// <summary>
        /// Prosjekt felt kode 1
        /// </summary>
        public string Pfelt1Nr
        {
            get
            {
                return _pfelt1Nr;
            }
            set
            {
                _pfelt1Nr = value;
            }
        }

        /// <summary>
        /// Property for PField2
        /// </summary>
        public string Pfelt2Nr
        {
            get
            {
                return _pfelt2Nr;
            }
            set
            {
                _pfelt2Nr = value;
            }
        }

        /// <summary>
        /// Property for PField3
        /// </summary>
        public string Pfelt3Nr
        {
            get
            {
                return _pfelt3Nr;
            }
            set
            {
                _pfelt3Nr = value;
            }
        }

        /// <summary>
        /// Property for PField4
        /// </summary>
        public string Pfelt4Nr
        {
            get
            {
                return _pfelt4Nr;
            }
            set
            {
                _pfelt4Nr = value;
            }
        }

        /// <summary>
        /// Property for PField5
        /// </summary>
        public string Pfelt5Nr
        {
            get
            {
                return _pfelt5Nr;
            }
            set
            {
                _pfelt5Nr = value;
            }
        }

        /// <summary>
        /// Property for IsChanged
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // Returns exactly the stored flag; nothing in this class sets it, so the owner
                // must mark the row changed after editing properties.
                if (_isChanged) { return true; }
                return false;
            }
            set
            {
                _isChanged = value;
            }
        }

        /// <summary>
        /// Part of IPersistable; together with IsChanged it decides whether the row is inserted or
        /// updated.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        #endregion
    }
   
}
