/*
 * Serializable record linking an employee to a numbered, named calendar from a start date. The
 * four-argument constructor fills the fields directly and leaves IsChanged false. Each property
 * setter sets the flag to true only when the new value differs from the stored one, and none
 * clears it.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    #region Help class
    [Serializable]
    public class AnsattKalenderCargo
    {
        private string _kalenderNavn;

        public AnsattKalenderCargo()
        {
        }

        public AnsattKalenderCargo(long ansattNr, int kalenderNr, DateTime fraDato, string kalenderNavn)
        {
            _ansattNr = ansattNr;
            _kalenderNr = kalenderNr;
            _fradato = fraDato;
            _kalenderNavn = kalenderNavn;
            IsChanged = false;
        }

        public long AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                if (_ansattNr != value)
                    IsChanged = true;

                _ansattNr = value;
            }
        }

        public int KalenderNr
        {
            get { return _kalenderNr; }
            set
            {
                if (_kalenderNr != value)
                    IsChanged = true;

                _kalenderNr = value;
            }
        }

        public string KalenderNavn
        {
            get { return _kalenderNavn; }
            set
            {
                // Strings compare by value here, so assigning an equal name leaves IsChanged
                // untouched. A change between null and an empty string does count as a change.
                if (_kalenderNavn != value)
                    IsChanged = true;

                _kalenderNavn = value;
            }
        }

        public DateTime KalenderFraDato
        {
            get { return _fradato; }
            set
            {
                if (_fradato != value)
                    IsChanged = true;

                _fradato = value;
            }
        }

        // to determine if modified
        public bool IsChanged { get; set; }

        /// <summary>
        /// Unset markers: -1 for the employee number, int.MinValue for the calendar number and the
        /// shared minimum-date constant for the start date. The name starts null.
        /// </summary>
        private long _ansattNr = -1;
        private int _kalenderNr = int.MinValue;
        private DateTime _fradato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
    }
    #endregion 
}
