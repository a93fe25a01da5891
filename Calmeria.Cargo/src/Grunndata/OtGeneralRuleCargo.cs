/*
 * Holds one general overtime rule row: a day type id, seven bool day flags and a rule number.
 * Every setter compares the new value with the stored one and raises a shared change flag only
 * when they differ. The flag stays raised until a caller assigns IsChanged. The row id is readonly
 * after construction, and the value -1 is what marks the object as new.
 */
namespace Calmeria.Cargo.Grunndata
{
    using System;
    using Calmeria.Cargo.Felles;

    /// <summary>
    /// Cargo wrapper for the Ot_Regel_Generell table.
    /// </summary>
    [Serializable()]
    public class OtGeneralRuleCargo : IPersistable
    {
        /// <summary>
        /// The seven day flags start false in the default constructor and get values only from the
        /// full constructor or their setters.
        /// </summary>
        private bool _mandag;
        private bool _tirsdag;
        private bool _onsdag;
        private bool _torsdag;
        private bool _fredag;
        private bool _lordag;
        private bool _sondag;
        /// <summary>
        /// Dirty flag raised by any setter that receives a different value; no setter ever clears
        /// it, only an assignment to IsChanged does.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// Readonly, so only a constructor can set it; IsNew tests it against -1, so an object
        /// built with id 5 reports IsNew false.
        /// </summary>
        private readonly long _ot_regel_generell_id = -1;
        private long _ot_dagtype_id = -1;
        /// <summary>
        /// Starts at int.MinValue until the full constructor or the setter assigns a rule number.
        /// </summary>
        private int _min_maks_regel_nr = -2147483648;

        public OtGeneralRuleCargo()
        {
            _isChanged = false;
            // Repeats the field initializer, so a default-built object reports IsNew true.
            _ot_regel_generell_id = -1;
        }

        public OtGeneralRuleCargo(long otRegelGenerellId, long otDagtypeId, bool mandag, bool tirsdag, bool onsdag,
                                  bool torsdag, bool fredag, bool lordag, bool sondag, int minMaksRegelNr)
        {
            // The id passed here alone decides IsNew; passing -1 gives a new object whose other
            // fields are already filled.
            _ot_regel_generell_id = otRegelGenerellId;
            _ot_dagtype_id = otDagtypeId;
            _mandag = mandag;
            _tirsdag = tirsdag;
            _onsdag = onsdag;
            _torsdag = torsdag;
            _fredag = fredag;
            _lordag = lordag;
            _sondag = sondag;
            _min_maks_regel_nr = minMaksRegelNr;
            // An object built from stored values starts unchanged and is flagged only after a
            // later edit.
            _isChanged = false;
        }

        public long OtRegelGenerellId
        {
            get { return (_ot_regel_generell_id); }
        }

        public long OtDagtypeId
        {
            get { return (_ot_dagtype_id); }
            set
            {
                // Comparing first means that assigning the value already held, e.g. 3 over 3,
                // leaves IsChanged as it was rather than clearing it.
                if (_ot_dagtype_id != value)
                {
                    _isChanged = true;
                }

                _ot_dagtype_id = value;
            }
        }

        public bool Mandag
        {
            get { return (_mandag); }
            set
            {
                if (_mandag != value)
                {
                    _isChanged = true;
                }

                _mandag = value;
            }
        }

        public bool Tirsdag
        {
            get { return (_tirsdag); }
            set
            {
                if (_tirsdag != value)
                {
                    _isChanged = true;
                }

                _tirsdag = value;
            }
        }

        public bool Onsdag
        {
            get { return (_onsdag); }
            set
            {
                if (_onsdag != value)
                {
                    _isChanged = true;
                }

                _onsdag = value;
            }
        }

        public bool Torsdag
        {
            get { return (_torsdag); }
            set
            {
                if (_torsdag != value)
                {
                    _isChanged = true;
                }

                _torsdag = value;
            }
        }

        public bool Fredag
        {
            get { return (_fredag); }
            set
            {
                if (_fredag != value)
                {
                    _isChanged = true;
                }

                _fredag = value;
            }
        }

        public bool Lordag
        {
            get { return (_lordag); }
            set
            {
                if (_lordag != value)
                {
                    _isChanged = true;
                }

                _lordag = value;
            }
        }

        public bool Sondag
        {
            get { return (_sondag); }
            set
            {
                if (_sondag != value)
                {
                    _isChanged = true;
                }

                _sondag = value;
            }
        }

        public int MinMaksRegelNr 
        { 
            get { return (_min_maks_regel_nr); } 
            set 
            {
                if (_min_maks_regel_nr != value)
                {
                    _isChanged = true;
                }
                _min_maks_regel_nr= value;
            } 
        }

        /// <summary>
        /// Returns the flag as stored; the setter is the only way to lower it once a property
        /// setter has raised it.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged == true)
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
        /// Derived from the id on every read, so it cannot drift from it; only the exact value -1
        /// counts as new.
        /// </summary>
        public bool IsNew
        {
            get { return (_ot_regel_generell_id == -1); }
        }
    }
}
