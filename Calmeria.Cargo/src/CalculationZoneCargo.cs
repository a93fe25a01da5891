/*
 * Holds one zone row for a schema as plain integers: SkTidssoneNr, SkKategori, SkTillTypeNr,
 * SkDagNr, SkDagtype, the seven values SkMandag through SkSondag, and ErstattKategoriNr. Unlike
 * the cargo classes built on auto-properties, it keeps its change and new-state flags in its own
 * fields: setters raise _isChanged only on a real change, and _isNew is fixed at construction.
 * Copy gives a shallow clone, the audit hooks exclude SkjemaNr, and Equals compares most but not
 * all of the fields.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo
{
    [Serializable()]
    public class CalculationZoneCargo : IPersistable, ICloneable, IAuditable, IEquatable<CalculationZoneCargo>
	{
        #region Private declarations
        /// <summary>
        /// Raised by every setter on a real change and cleared only through the IsChanged setter.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// readonly, so only a constructor can set it; the parameterless one sets true and the full
        /// one leaves it false.
        /// </summary>
        private readonly bool _isNew;
        /// <summary>
        /// Every integer starts at int.MinValue until the full constructor or a setter assigns it.
        /// </summary>
        private int _skjema_nr = int.MinValue;
        private int _sk_tidssone_nr = int.MinValue;
        private int _sk_kategori = int.MinValue;
        private int _sk_till_type_nr = int.MinValue;
        private int _sk_dag_nr = int.MinValue;
        private int _sk_dagtype = int.MinValue;
        private int _sk_mandag = int.MinValue;
        private int _sk_tirsdag = int.MinValue;
        private int _sk_onsdag = int.MinValue;
        private int _sk_torsdag = int.MinValue;
        private int _sk_fredag = int.MinValue;
        private int _sk_lordag = int.MinValue;
        private int _sk_sondag = int.MinValue;
        private int _erstatt_kategori_nr = int.MinValue;
        #endregion

        #region Constructors/Destructors
        public CalculationZoneCargo()
		{
			_isNew = true;
		}
        public CalculationZoneCargo(   int skjema_nr,
            int sk_tidssone_nr,
            int sk_kategori,
            int sk_till_type_nr,
            int sk_dag_nr,
            int sk_dagtype,
            int sk_mandag,
            int sk_tirsdag,
            int sk_onsdag,
            int sk_torsdag,
            int sk_fredag,
            int sk_lordag,
            int sk_sondag,
            int erstatt_kategori_nr)
		{
            _skjema_nr = skjema_nr;
            _sk_tidssone_nr = sk_tidssone_nr;
            _sk_kategori = sk_kategori;
            _sk_till_type_nr = sk_till_type_nr;
            _sk_dag_nr = sk_dag_nr;
            _sk_dagtype = sk_dagtype;
            _sk_mandag = sk_mandag;
            _sk_tirsdag = sk_tirsdag;
            _sk_onsdag = sk_onsdag;
            _sk_torsdag = sk_torsdag;
            _sk_fredag = sk_fredag;
            _sk_lordag = sk_lordag;
            _sk_sondag = sk_sondag;
            _erstatt_kategori_nr = erstatt_kategori_nr;
			// A freshly built row starts unchanged; later setters raise the flag again.
			_isChanged = false;
		}
		#endregion

		#region SkjemaNr
		public int SkjemaNr
		{
			get
			{
				return _skjema_nr;
			}
			set
			{
                // All setters share this pattern: an equal value leaves the flag alone, so
                // re-assigning loaded values does not mark the row changed.
                if (_skjema_nr != value)
					_isChanged = true;
                _skjema_nr = value;
			}
		}
		#endregion

		#region SkTidssoneNr
		public int SkTidssoneNr
		{
			get
			{
				return _sk_tidssone_nr;
			}
			set
			{
                if (_sk_tidssone_nr != value)
					_isChanged = true;
                _sk_tidssone_nr = value;
			}
		}
		#endregion

		#region SkKategori
		public int SkKategori
		{
			get
			{
				return _sk_kategori;
			}
			set
			{
                if (_sk_kategori != value)
					_isChanged = true;
                _sk_kategori = value;
			}
		}
		#endregion

		#region SkTillTypeNr
		public int SkTillTypeNr
		{
			get
			{
				return _sk_till_type_nr;
			}
			set
			{
                if (_sk_till_type_nr != value)
					_isChanged = true;
                _sk_till_type_nr = value;
			}
		}
		#endregion

		#region SkDagNr
		public int SkDagNr
		{
			get
			{
				return _sk_dag_nr;
			}
			set
			{
                if (_sk_dag_nr != value)
					_isChanged = true;
                _sk_dag_nr = value;
			}
		}
		#endregion

		#region SkDagtype
		public int SkDagtype
		{
			get
			{
				return _sk_dagtype;
			}
			set
			{
                if (_sk_dagtype != value)
					_isChanged = true;
                _sk_dagtype = value;
			}
		}
		#endregion

		#region SkMandag
		/// <summary>
		/// SkMandag through SkSondag follow the same change check, and Equals compares all seven.
		/// </summary>
		public int SkMandag
		{
			get
			{
				return _sk_mandag;
			}
			set
			{
                if (_sk_mandag != value)
					_isChanged = true;
                _sk_mandag = value;
			}
		}
		#endregion

		#region SkTirsdag
		public int SkTirsdag
		{
			get
			{
				return _sk_tirsdag;
			}
			set
			{
                if (_sk_tirsdag != value)
					_isChanged = true;
                _sk_tirsdag = value;
			}
		}
		#endregion

		#region SkOnsdag
		public int SkOnsdag
		{
			get
			{
				return _sk_onsdag;
			}
			set
			{
                if (_sk_onsdag != value)
					_isChanged = true;
                _sk_onsdag = value;
			}
		}
		#endregion

		#region SkTorsdag
		public int SkTorsdag
		{
			get
			{
				return _sk_torsdag;
			}
			set
			{
                if (_sk_torsdag != value)
					_isChanged = true;
                _sk_torsdag = value;
			}
		}
		#endregion

		#region SkFredag
		public int SkFredag
		{
			get
			{
				return _sk_fredag;
			}
			set
			{
                if (_sk_fredag != value)
					_isChanged = true;
                _sk_fredag = value;
			}
		}
		#endregion

		#region SkLordag
		public int SkLordag
		{
			get
			{
				return _sk_lordag;
			}
			set
			{
                if (_sk_lordag != value)
					_isChanged = true;
                _sk_lordag = value;
			}
		}
		#endregion

		#region SkSondag
		public int SkSondag
		{
			get
			{
				return _sk_sondag;
			}
			set
			{
                if (_sk_sondag != value)
					_isChanged = true;
                _sk_sondag = value;
			}
		}
		#endregion

		#region ErstattKategoriNr
		public int ErstattKategoriNr
		{
			get
			{
				return _erstatt_kategori_nr;
			}
			set
			{
                if (_erstatt_kategori_nr != value)
					_isChanged = true;
                _erstatt_kategori_nr = value;
			}
		}
		#endregion

        #region IsChanged
        /// <summary>
        /// Backed by _isChanged so the setters can raise it without going through this property.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // Returns the field as is; the branch is equivalent to returning _isChanged.
                if(_isChanged)
                {
                    return true;
                }
                return false;
            }
            set
            {
                // Lets callers clear or set the flag directly.
                _isChanged = value;
            }
        }        
        #endregion

        #region IsNew
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
        }
        #endregion

		public override string ToString()
		{
			// Shows only SkjemaNr, SkKategori and SkTidssoneNr, with a trailing space; an unset
			// field prints as int.MinValue.
			return string.Format("Skjema:{0}, Kategori:{1}, TidsSoneNr:{2} ", 
                this.SkjemaNr,
                this.SkKategori,
                this.SkTidssoneNr);
		}
        #region ICloneable Members

        public object Clone()
        {
            return Copy();
        }
        #endregion
        public CalculationZoneCargo Copy()
        {
            // Shallow copy; every field is a value type, and the readonly _isNew is copied as
            // well, so a copy of a new row is also new.
            return (CalculationZoneCargo)MemberwiseClone();
        }

        #region IAuditable Members

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            // SkjemaNr is the only property named for exclusion from the audit.
            return new string[] { "SkjemaNr" };
        }

        #endregion

        public bool Equals(CalculationZoneCargo other)
        {
            // SkTillTypeNr and ErstattKategoriNr are not compared; all other data fields must
            // match, so two rows differing only in ErstattKategoriNr are equal. A null other makes
            // the first comparison false and stops the chain before other is dereferenced.
            return this.SkjemaNr == other?.SkjemaNr && this.SkTidssoneNr == other.SkTidssoneNr && this.SkKategori == other.SkKategori && this.SkDagNr == other.SkDagNr && this.SkDagtype == other.SkDagtype && this.SkMandag == other.SkMandag && this.SkTirsdag == other.SkTirsdag && this.SkOnsdag == other.SkOnsdag && this.SkTorsdag == other.SkTorsdag && this.SkFredag == other.SkFredag && this.SkLordag == other.SkLordag && this.SkSondag == other.SkSondag;
        }
    }
}
