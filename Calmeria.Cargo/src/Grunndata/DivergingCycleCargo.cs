/*
 * Holds a LonnsgruppeNr, a date and a description, with change tracking: setters raise IsChanged
 * only when the value differs. IsNew is a stored flag, true after the default constructor and
 * false after the full one, and callers can set both flags.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class DivergingCycleCargo : IPersistable
    {
        private bool _isNew;
        private bool _isChanged;
        private int _lonnsgruppeNr;
        private DateTime _date;
        private string _description;

        public DivergingCycleCargo()
        {
            _isNew = true;
        }

        /// <summary>
        /// Takes the three stored values and marks the instance as neither new nor changed.
        /// </summary>
        public DivergingCycleCargo(int lonnsgruppeNr, DateTime date, string description)
        {
            _lonnsgruppeNr = lonnsgruppeNr;
            _date = date;
            _description = description;
            _isNew = false;
            _isChanged = false;
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        public int LonnsgruppeNr
        {
            get { return _lonnsgruppeNr; }
            set
            {
                if (_lonnsgruppeNr != value)
                {
                    _isChanged = true;
                }
                _lonnsgruppeNr = value;
            }
        }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                if (_date != value)
                {
                    _isChanged = true;
                }
                _date = value;
            }
        }

        /// <summary>
        /// Starts null on a default-built instance, not empty. The != test handles null, so
        /// assigning null to a null description leaves IsChanged alone.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _isChanged = true;
                }
                _description = value;
            }
        }
    }
}
