using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    using System;
    /// <summary>
    /// En Cargo-klasse representerer en datatransportklasse.
    /// I dette tilfellet inneholder klassen informasjon om aktuell ansatt status.
    /// </summary>
    [Serializable]
    public class AnsattStatusCargo
    {
        public AnsattStatusCargo()
        {
            
        }

        /// <summary>
        /// The ansattNr argument is stored in _positionId, the same field behind AnsattNr and
        /// IsNew. ExternalEmployeeId has no parameter and stays at Int64.MinValue.
        /// </summary>
        public AnsattStatusCargo(long ansattNr, int sendt, string stempType, int stempKode, DateTime returDato, 
            DateTime returTid, DateTime datoTid)
        {
            _positionId = ansattNr;
            _sendt = sendt;
            _stempType = stempType;
            _stempKode = stempKode;
            _returDato = returDato;
            _returTid = returTid;
            _datoTid = datoTid;
            _isChanged = false;
        }

        #region Keyfields

        /// <summary>
        /// The AnsattNr property gets and sets the AnsattNr property. 
        /// </summary>
        public long AnsattNr
        {
            get { return _positionId; }
            set
            {
                // The dirty flag is raised only on a real change. Any value other than -1 makes
                // IsNew false.
                if ( _positionId != value ) 
                {
                    _isChanged = true;
                }                
                _positionId = value;
            }
        }
        #endregion

        #region FieldProperties

        /// <summary>
        /// The Sendt property gets and sets the Sendt property. 
        /// </summary>
        public int Sendt
        {
            get { return _sendt; }
            set 
            {
                if ( _sendt != value ) 
                {
                    _isChanged = true;
                }
                _sendt = value;
            }
        }

        /// <summary>
        /// The StempType property gets and sets the StempType property. 
        /// </summary>
        public string StempType
        {
            get { return _stempType; }
            set 
            {
                // String comparison here is by value, so assigning an equal string does not mark
                // the status changed.
                if ( _stempType != value ) 
                {
                    _isChanged = true;
                }                
                _stempType = value;
            }
        }

        /// <summary>
        /// The StempKode property gets and sets the StempKode property. 
        /// </summary>
        public int StempKode
        {
            get { return _stempKode; }
            set 
            {
                if ( _stempKode != value ) 
                {
                    _isChanged = true;
                }                
                _stempKode = value;
            }
        }

        /// <summary>
        /// The ReturDato property gets and sets the ReturDato property. 
        /// </summary>
        public DateTime ReturDato
        {
            get { return _returDato; }
            set 
            {
                if ( _returDato != value ) 
                {
                    _isChanged = true;
                }                
                _returDato = value;
            }
        }

        /// <summary>
        /// The ReturTid property gets and sets the ReturTid property. 
        /// </summary>
        public DateTime ReturTid
        {
            get { return _returTid; }
            set 
            {
                if ( _returTid != value ) 
                {
                    _isChanged = true;
                }                
                _returTid = value;
            }
        }

        /// <summary>
        /// The DatoTid property gets and sets the DatoTid property. 
        /// </summary>
        public DateTime DatoTid
        {
            get { return _datoTid; }
            set 
            {
                if ( _datoTid != value ) 
                {
                    _isChanged = true;
                }                
                _datoTid = value;
            }
        }

        public long ExternalEmployeeId
        {
            get { return _externalEmployeeId; }
            set 
            {
                if (_externalEmployeeId != value) 
                {
                    _isChanged = true;
                }
                _externalEmployeeId = value;
            }
        }
        #endregion

        #region Varables

        private long _positionId = -1;
        private int _sendt ;
        private string _stempType ;
        /// <summary>
        /// MinValue marks a stamp code that has not been set yet, which keeps it distinct from a
        /// real code of 0.
        /// </summary>
        private int _stempKode = Int32.MinValue;
        /// <summary>
        /// Return date, return time and the timestamp all start at the shared minimum date until
        /// they are set.
        /// </summary>
        private DateTime _returDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _returTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _datoTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// MinValue means no external id. Because the constructor never sets it, loaded rows keep
        /// this value unless it is assigned afterwards.
        /// </summary>
        private long _externalEmployeeId = Int64.MinValue;
        private bool _isChanged;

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
            set { _isChanged = value; }
        }

        /// <summary>
        /// The IsNew property indicates the Cargo state, relative to the underlying data in the database.
        /// </summary>
        public bool IsNew
        {
            get 
            {
                // A status is new only while AnsattNr is the -1 default; there is no setter.
                if (_positionId == -1) 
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
    }

}
