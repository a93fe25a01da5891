/*
 * Holds one period row with number, type, name, date range and two status flags, and records
 * whether any of them has been edited since construction or since IsChanged was last reset.
 * Setters raise the change flag only when the new value differs, and both dates are kept at
 * midnight.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable()]
    public class PeriodeCargo
    {
        /// <summary>
        /// Enables or disables validation
        /// </summary>
        public bool IsValid { get; set; } = true;

        private string _periodenavn;
        private bool _overfort;
        private bool _godkjent;
        private bool _isChanged;
        /// <summary>
        /// Number and type start at int.MinValue and both dates at the PublicConstants min-value
        /// date until a constructor or setter assigns them.
        /// </summary>
        private int _periodenr = int.MinValue;
        private int _periodetype = int.MinValue;
        private DateTime _fradato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _tildato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        public PeriodeCargo() { }

        public PeriodeCargo(int periodenr, int periodetype, string navn, DateTime periodefradato, DateTime periodetildato,
            bool overfort = false, bool godkjent = false)
        {
            _periodenr = periodenr;
            _periodetype = periodetype;
            _periodenavn = navn;
            // Dates are cut to midnight so the period holds whole days; the constructor then
            // clears the change flag so a freshly loaded period counts as unchanged.
            _fradato = periodefradato.Date;
            _tildato = periodetildato.Date;
            _overfort = overfort;
            _godkjent = godkjent;
            _isChanged = false;
        }

        public DateTime FraDato
        {
            get { return _fradato; }
            set
            {
                // The incoming value is compared with its time of day, so 14:30 on the stored date
                // differs from the stored midnight and marks the period changed, though the stored
                // date stays the same.
                if (value != _fradato.Date)
                {
                    _fradato = value.Date;
                    _isChanged = true;
                }
            }
        }

        public DateTime TilDato
        {
            get { return _tildato; }
            set
            {
                if (value != _tildato.Date)
                {
                    _tildato = value.Date;
                    _isChanged = true;
                }
            }
        }

        public string Navn
        {
            get { return _periodenavn; }
            set
            {
                if (value != _periodenavn)
                {
                    _periodenavn = value;
                    _isChanged = true;
                }
            }
        }

        public bool Overfort
        {
            get { return _overfort; }

            set
            {
                if (value != _overfort)
                {
                    _overfort = value;
                    _isChanged = true;
                }
            }
        }

        public bool Godkjent
        {
            get { return _godkjent; }

            set
            {
                if (value != _godkjent)
                {
                    _godkjent = value;
                    _isChanged = true;
                }
            }
        }
        public int PeriodeNr
        {
            get { return _periodenr; }
            set
            {
                if (value != _periodenr)
                {
                    _periodenr = value;
                    _isChanged = true;
                }
            }
        }
        public int PeriodeType
        {
            get { return _periodetype; }
            set
            {
                if (value != _periodetype)
                {
                    _periodetype = value;
                    _isChanged = true;
                }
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

            // Callers can clear the flag so that later edits are tracked from that point.
            set { _isChanged = value; }
        }

    }
}
