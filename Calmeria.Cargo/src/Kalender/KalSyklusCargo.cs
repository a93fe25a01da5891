/*
 * Holds one row's values as a serializable object that tracks its own persistence state. Each
 * property setter sets IsChanged only when the new value differs from the stored one. The
 * constructor chosen decides IsNew: true for the empty constructor and false for the full one.
 * Equality looks only at the HH:mm time, the cycle day number and KalSyklusSommertid. For
 * auditing, GetAuditData passes the object to AuditableExtensions.GetProperties, and
 * ListPropertiesExcludedFromAudit names three properties to leave out.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Kalender
{
    /// <summary>
    /// Cargo-klasse for en enkel rad i KAL_SYKLUS-tabellen
    /// </summary>
    [Serializable]
    public class KalSyklusCargo : IPersistable, IAuditable, IEquatable<KalSyklusCargo>
    {

        #region private attributter
        /// <summary>
        /// A setter raises this flag when it changes a value, and nothing in this class clears it
        /// except the IsChanged setter.
        /// </summary>
        private bool _isChanged;
        private bool _isNew;
        /// <summary>
        /// Numeric fields start at int.MinValue and the time at
        /// PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), and a default-constructed instance keeps
        /// these values until they are assigned.
        /// </summary>
        private int _kalenderNr = int.MinValue;
        private int _cycleDayNumber = int.MinValue;
		private DateTime _kal_syklus_tid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private int _kal_syklus_sommertid = int.MinValue;
		private int _skjema_nr = int.MinValue;
		private int _skjema_nr_prod = int.MinValue;

		#endregion

		#region constructor
		public KalSyklusCargo()
        {
            _isChanged = false;
            _isNew = true;
        }

        /// <summary>
        /// Builds an instance that starts as neither new nor changed, so only later setter calls
        /// that alter a value raise IsChanged.
        /// </summary>
        public KalSyklusCargo(int kalenderNr, int cycleDayNumber, DateTime kal_syklus_tid, int kal_syklus_sommertid, int skjema_nr, int skjema_nr_prod)
        {
            _isChanged = false;
            _isNew = false;

            _kalenderNr = kalenderNr;
		    _cycleDayNumber = cycleDayNumber;
            _kal_syklus_tid = kal_syklus_tid;
            _kal_syklus_sommertid = kal_syklus_sommertid;
            _skjema_nr = skjema_nr;
            _skjema_nr_prod = skjema_nr_prod;
        }
		#endregion

		#region Public Properties
		public int KalenderNr
        {
            get { return _kalenderNr; }
            set
            {
                // Because the value is compared before it is assigned, writing the same value
                // again leaves IsChanged as it was.
                if (_kalenderNr != value)
                    _isChanged = true;
                _kalenderNr = value;
            }
        }

        public int CycleDayNumber
        {
            get { return _cycleDayNumber; }
            set
            {
                if (_cycleDayNumber != value)
                    _isChanged = true;
                _cycleDayNumber = value;
            }
        }

        public DateTime KalSyklusTid
        {
            get { return _kal_syklus_tid; }
            set
            {
                if (_kal_syklus_tid != value)
                    _isChanged = true;
                _kal_syklus_tid = value;
            }
        }

        public int KalSyklusSommertid
        {
            get { return _kal_syklus_sommertid; }
            set
            {
                if (_kal_syklus_sommertid != value)
                    _isChanged = true;
                _kal_syklus_sommertid = value;
            }
        }

        public int SkjemaNr
        {
            get { return _skjema_nr; }
            set
            {
                if (_skjema_nr != value)
                    _isChanged = true;
                _skjema_nr = value;
            }
        }

        public int SkjemaNrProd
        {
            get { return _skjema_nr_prod; }
            set
            {
                if (_skjema_nr_prod != value)
                    _isChanged = true;
                _skjema_nr_prod = value;
            }
        }

        #endregion

        #region IPersistable Members

        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; } // Kreves for å oppnå best fungerende IPersistable etc
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; } // Påkrevd, denne skal settes til False UMIDDELBART etter lagring av ev ny rad i meldsbiz
        }
        #endregion


        /// <summary>
        /// Formats only hours and minutes in 24-hour form and drops the date and seconds, so
        /// 14:05:59 gives "14:05".
        /// </summary>
        public string CycleTime { get { return this.KalSyklusTid.ToString("HH:mm"); } }

        #region IEquatable


        /// <summary>
        /// Ignores KalenderNr, SkjemaNr and SkjemaNrProd and compares the time through CycleTime.
        /// So 08:30:15 and 08:30:50 on different dates count as equal when the day number and
        /// KalSyklusSommertid also match.
        /// </summary>
        public bool Equals(KalSyklusCargo other)
        {
            return this.CycleTime == other.CycleTime &&
                this.CycleDayNumber == other.CycleDayNumber && 
                this.KalSyklusSommertid == other.KalSyklusSommertid;
        }

        #endregion

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return AuditableExtensions.GetProperties(this);
        }

        /// <summary>
        /// These strings must match the property names exactly; if one of those properties is
        /// renamed without updating this list, the list no longer matches it.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit() {
            return new string[] { "KalSyklusSommertid", "KalenderNr", "KalSyklusTid" };
        }
    }
}
