/*
 * Holds one rounding record for a schema: from and to times, a rounded time, a type character and
 * three day numbers, with change tracking for persistence. Every property setter raises IsChanged
 * only when the new value differs and never clears it, so resetting the flag is up to the caller.
 * The parameterless constructor marks the object new, while the full constructor builds an
 * unchanged, not-new one. Copy gives a shallow clone, GetAuditData feeds the audit log, and Equals
 * compares only a subset of the fields.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo
{
    [Serializable()]
    public class CalculationRoundingCargo : IPersistable, ICloneable, IAuditable, IEquatable<CalculationRoundingCargo>
	{
		#region Private declarations
        private char _type_tid;
        /// <summary>
        /// Integer fields start at int.MinValue until the full constructor or a setter assigns
        /// them.
        /// </summary>
        private int _skjema_nr = int.MinValue;
        /// <summary>
        /// Time fields start at the value PublicConstants.DATETIME_MINVALUE_FOR_WINTID returns
        /// rather than at DateTime.MinValue.
        /// </summary>
        private DateTime _fra_tid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _til_tid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(); 
        private DateTime _avrundet_tid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _bsa_dag_nr = int.MinValue;
        private int _fratid_dagnr = int.MinValue;
        private int _tiltid_dagnr = int.MinValue;
        #endregion

        #region Constructors/Destructors
        public CalculationRoundingCargo()
		{
			// Only this constructor sets IsNew; the full constructor leaves it at its default
			// false.
			IsNew = true;
		}
		public CalculationRoundingCargo( int skjema_nr,
            DateTime fra_tid,
            DateTime til_tid,
            DateTime avrundet_tid,
            char type_tid,
            int bsa_dag_nr,
            int fratid_dagnr,
            int tiltid_dagnr)
		{
            _skjema_nr = skjema_nr;
            _fra_tid = fra_tid;
            _til_tid = til_tid;
            _avrundet_tid = avrundet_tid;
            _type_tid = type_tid;
            _bsa_dag_nr = bsa_dag_nr;
            _fratid_dagnr = fratid_dagnr;
            _tiltid_dagnr = tiltid_dagnr;
			// Starts unchanged; only a later setter call with a different value raises IsChanged
			// again.
			IsChanged = false;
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
                // Assigning the same value leaves IsChanged as it was, so re-applying loaded data
                // does not mark the record changed.
                if (_skjema_nr != value)
					IsChanged = true;
                _skjema_nr = value;
			}
		}
		#endregion
        #region FraTid
        public DateTime FraTid
        {
            get
            {
                return _fra_tid;
            }
            set
            {
                if (_fra_tid != value)
                    IsChanged = true;
                _fra_tid = value;
            }
        }
        #endregion

        #region TilTid
        public DateTime TilTid
        {
            get
            {
                return _til_tid;
            }
            set
            {
                if (_til_tid != value)
                    IsChanged = true;
                _til_tid = value;
            }
        }
        #endregion

        #region AvrundetTid
        public DateTime AvrundetTid
        {
            get
            {
                return _avrundet_tid;
            }
            set
            {
                if (_avrundet_tid != value)
                    IsChanged = true;
                _avrundet_tid = value;
            }
        }
        #endregion

        #region TypeTid
        public char TypeTid
        {
            get
            {
                return _type_tid;
            }
            set
            {
                if (_type_tid != value)
                    IsChanged = true;
                _type_tid = value;
            }
        }
        #endregion

        #region BsaDagNr
        public int BsaDagNr
        {
            get
            {
                return _bsa_dag_nr;
            }
            set
            {
                if (_bsa_dag_nr != value)
                    IsChanged = true;
                _bsa_dag_nr = value;
            }
        }
        #endregion

        #region FratidDagnr
        public int FratidDagnr
        {
            get
            {
                return _fratid_dagnr;
            }
            set
            {
                if (_fratid_dagnr != value)
                    IsChanged = true;
                _fratid_dagnr = value;
            }
        }
        #endregion

        #region TiltidDagnr
        public int TiltidDagnr
        {
            get
            {
                return _tiltid_dagnr;
            }
            set
            {
                if (_tiltid_dagnr != value)
                    IsChanged = true;
                _tiltid_dagnr = value;
            }
        }
        #endregion

        #region IsChanged		
		/// <summary>
		/// The property setters only ever set this to true; clearing it is left to the caller.
		/// </summary>
		public bool IsChanged {set; get;}
		#endregion
		#region IsNew
		public bool IsNew { get; set; }
		#endregion

		public object Clone()
		{
			return Copy();
		}

		public CalculationRoundingCargo Copy()
		{
			// Every field is a value type, so the shallow copy is fully independent of the
			// original, and it carries over the IsChanged and IsNew flags.
			return (CalculationRoundingCargo)MemberwiseClone();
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

        public bool Equals(CalculationRoundingCargo other)
        {
            // Compares only SkjemaNr, FraTid, TypeTid and BsaDagNr; TilTid, AvrundetTid and the
            // two other day numbers are ignored. For a null other, other?.SkjemaNr is null and
            // comparing an int with null is false, so the chain stops before other is
            // dereferenced.
            return this.SkjemaNr == other?.SkjemaNr && this.FraTid == other.FraTid && this.TypeTid == other.TypeTid && this.BsaDagNr == other.BsaDagNr;
        }
    }
}
