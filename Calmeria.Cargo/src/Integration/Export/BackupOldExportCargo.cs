/*
 * Holds one record of old export backups with change tracking, as an IPersistable. The
 * parameterless constructor marks a record as new, while the full constructor loads stored values
 * and marks it neither new nor changed. Every data setter raises IsChanged when the incoming value
 * differs from the stored one, so callers can read IsNew and IsChanged to decide between insert,
 * update or nothing.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Integration.Export
{
    /// <summary>
    /// Used to hold data from tabel ExportOldBackups
    /// </summary>
    [Serializable]
    public class BackupOldExportCargo : IPersistable
    {
        // Needed constructor
        public BackupOldExportCargo()
        {
            // Only IsNew is set here. IsChanged stays false, and the fields keep their initializer
            // defaults until a setter runs.
            IsNew = true;
        }

        public BackupOldExportCargo(int sekvensId, string transType, string navn, string brukerId, DateTime tidspunkt, long antallTranser, double sumTimer, double sumAntall, string orginalFil, string kopiFil, DateTime periodeFraDato, DateTime periodeTilDato)
        {
            _sekvensId = sekvensId;
            _transType = transType;
            _navn = navn;
            _brukerId = brukerId;
            _tidspunkt = tidspunkt;
            _antallTranser = antallTranser;
            _sumTimer = sumTimer;
            _sumAntall = sumAntall;
            _orginalFil = orginalFil;
            _kopiFil = kopiFil;
            _periodeFraDato = periodeFraDato;
            _periodeTilDato = periodeTilDato;
            // Values from this constructor count as the stored state, so both flags are cleared
            // even though the field setters are bypassed.
            _isNew = false;
            _isChanged = false;
        }

        private String _transType;
        private long _antallTranser;
        private double _sumTimer;
        private double _sumAntall;
        private Boolean _isChanged;
        private Boolean _isNew;
        /// <summary>
        /// Starts at int.MinValue until a value is assigned.
        /// </summary>
        private int _sekvensId = -2147483648;
        private string _navn = string.Empty;
        private string _brukerId = string.Empty;
        private DateTime _tidspunkt = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _orginalFil = string.Empty;
        private string _kopiFil = string.Empty;
        private DateTime _periodeFraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _periodeTilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        public Boolean IsNew
        {
            get => _isNew;
            set => _isNew = value;
        }

        /// <summary>
        /// Once a setter raises this flag, it stays true even if a later set restores the old
        /// value; only a caller assigning IsChanged clears it.
        /// </summary>
        public Boolean IsChanged
        {
            get => _isChanged;
            set => _isChanged = value;
        }

        public int SekvensId
        {
            get => _sekvensId;
            // The flag is raised only on a real change; assigning the same value leaves IsChanged
            // as it was.
            set { if (_sekvensId != value) _isChanged = true; _sekvensId = value; }
        }

        public String TransType
        {
            get => _transType;
            // String != compares contents, so assigning an equal string held in another instance
            // does not mark the record changed.
            set { if (_transType != value) _isChanged = true; _transType = value; }
        }

        public String Navn
        {
            get => _navn;
            set { if (_navn != value) _isChanged = true; _navn = value; }
        }

        public String BrukerID
        {
            get => _brukerId;
            set { if (_brukerId != value) _isChanged = true; _brukerId = value; }
        }

        public DateTime Tidspunkt
        {
            get => _tidspunkt;
            set { if (_tidspunkt != value) _isChanged = true; _tidspunkt = value; }
        }

        public long AntallTranser
        {
            get => _antallTranser;
            set { if (_antallTranser != value) _isChanged = true; _antallTranser = value; }
        }

        public double SumTimer
        {
            get => _sumTimer;
            set { if (_sumTimer != value) _isChanged = true; _sumTimer = value; }
        }

        /// <summary>
        /// Rounds to two decimals with Math.Round's default banker's rounding, then formats with
        /// two fixed decimals in the current culture. For example, 3.14159 gives 3.14 and 1.5 gives
        /// 1.50.
        /// </summary>
        public string SumTimerRounded => string.Format("{0:0.00}", Math.Round(_sumTimer, 2));

        public double SumAntall
        {
            get => _sumAntall;
            set { if (_sumAntall != value) _isChanged = true; _sumAntall = value; }
        }

        public String OrginalFil
        {
            get => _orginalFil;
            set { if (_orginalFil != value) _isChanged = true; _orginalFil = value; }
        }

        public String KopiFil
        {
            get => _kopiFil;
            set { if (_kopiFil != value) _isChanged = true; _kopiFil = value; }
        }

        public DateTime PeriodeFraDato
        {
            get => _periodeFraDato;
            set { if (_periodeFraDato != value) _isChanged = true; _periodeFraDato = value; }
        }

        public DateTime PeriodeTilDato
        {
            get => _periodeTilDato;
            set { if (_periodeTilDato != value) _isChanged = true; _periodeTilDato = value; }
        }
    }
}
