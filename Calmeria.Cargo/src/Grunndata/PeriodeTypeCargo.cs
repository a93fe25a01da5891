/*
 * Holds one period type row, with its name, number, type, start day, count and two rounding
 * values, and tracks whether it is new and whether it has been edited. The parameterless
 * constructor marks the object new; the full constructor marks it loaded and unchanged. Each
 * setter stores the value every time but raises the change flag only when it differs.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable()]
    public class PeriodeTypeCargo : IPersistable
    {
        private bool _isChanged;
        private bool _isNew;

        /// <summary>
        /// Numeric fields start at int.MinValue or double.MinValue and the name at an empty string
        /// until a constructor or setter assigns them.
        /// </summary>
        private int _periode_type_nr             = int.MinValue;
        private string _periode_type_navn        = string.Empty;
        private int     _periode_type_type       = int.MinValue;
        private int     _periode_type_start_dag  = int.MinValue;
        private int     _periode_type_antall     = int.MinValue;
        private double  _avrund_res_med_grense   = double.MinValue;
        private double  _avrund_res_til          = double.MinValue;

        /// <summary>
        /// Only this constructor sets IsNew; setting properties afterwards leaves it true, while
        /// IsChanged becomes true as soon as a value differs from its starting default.
        /// </summary>
        public PeriodeTypeCargo()
        {
            _isNew = true;
        }

        public PeriodeTypeCargo(  
                                    int periode_type_nr,             string periode_type_navn,    int periode_type_type,
                                    int periode_type_start_dag,    int periode_type_antall,     double avrund_res_med_grense,
                                    double avrund_res_til
                                )
        {

            _periode_type_navn                  = periode_type_navn;
            _periode_type_type                  = periode_type_type;
            _periode_type_start_dag             = periode_type_start_dag;
            _periode_type_antall                = periode_type_antall;
            _avrund_res_med_grense              = avrund_res_med_grense;
            _avrund_res_til                     = avrund_res_til;
            _periode_type_nr                    = periode_type_nr;
            _isChanged                          = false;
            // Both flags are cleared so the object starts as existing and unedited, whatever
            // values were passed.
            _isNew                              = false;
        }

        public int PeriodeTypeNr
        {
            get { return _periode_type_nr; }
            set
            {
                // Assigning the same number again leaves the flag as it was; a flag already set is
                // not cleared by any setter, only through IsChanged.
                if (_periode_type_nr != value)
                    _isChanged = true;

                _periode_type_nr = value;
            }
        }

        
        public string PeriodeTypeNavn
        {
            get { return _periode_type_navn; }
            set
            {
                if (_periode_type_navn != value)
                    _isChanged = true;

                _periode_type_navn = value;
            }
        }

        
        public int PeriodeTypeType
        {
            get { return _periode_type_type; }
            set
            {
                if (_periode_type_type != value)
                    _isChanged = true;

                _periode_type_type = value;
            }
        }

        
        public int PeriodeTypeStartDag
        {
            get { return _periode_type_start_dag; }
            set
            {
                if (_periode_type_start_dag != value)
                    _isChanged = true;

                _periode_type_start_dag = value;
            }
        }

        
        public int PeriodeTypeAntall
        {
            get { return _periode_type_antall; }
            set
            {
                if (_periode_type_antall != value)
                    _isChanged = true;

                _periode_type_antall = value;
            }
        }

        
        public double AvrundResMedGrense
        {
            get { return _avrund_res_med_grense; }
            set
            {
                // The double fields are compared exactly, so any difference in the last bit, such
                // as 0.1 + 0.2 against 0.3, marks the object changed.
                if (_avrund_res_med_grense != value)
                    _isChanged = true;

                _avrund_res_med_grense = value;
            }
        }

        
        public double AvrundResTil
        {
            get { return _avrund_res_til; }
            set
            {
                if (_avrund_res_til != value)
                    _isChanged = true;

                _avrund_res_til = value;
            }
        }


        /// <summary>
        /// Set the value of _IsChanged
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                    return true;
                return false;
            }

            set { _isChanged = value; }
        }

        public bool IsNew 
        {
            get { return _isNew; }
            // IsNew has a setter, so the flag can be changed independently of the constructors and
            // of IsChanged.
            set { _isNew = value; }
        }

    }
}
