/*
 * Holds one calendar series, made up of an id, a description and a from/to number range, with
 * simple change tracking for persistence. Each setter raises IsChanged when the new value differs
 * from the old one. Only the IsChanged setter or the full constructor clears the flag again. An id
 * of -1 marks a series that has not been stored yet, which IsNew reports.
 */
using System;
using System.ComponentModel;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Kalender
{
    /// <summary>
    /// KalenderserieCargo
    /// </summary>
    [Serializable]
    public class CalenderSeriesCargo : IPersistable
    {
        #region Insert/Edit field
        private int _fromNr;
        public int FromNr
        {
            get { return _fromNr; }
            set
            {
                // Equal values leave the flag alone, e.g. FromNr 1 set to 1 stays unchanged, while
                // setting it to 2 marks the cargo changed.
                if (_fromNr != value)
                    _isChanged = true;
                _fromNr = value;
            }
        }
        private int _toNr;
        public int ToNr
        {
            get { return _toNr; }
            set
            {
                if (_toNr != value)
                    _isChanged = true;
                _toNr = value;
            }
        }
        #endregion

        public CalenderSeriesCargo()
        {
            _calenderSeriesID = -1;
        }

        /// <summary>
        /// Konstruktør for CalenderSeriesCargo.
        /// </summary>
        /// <param name="calenderSeriesID">calenderSeriesID</param>
        /// <param name="description">description</param>
        /// <param name="fromNr">fromNr</param>
        /// <param name="toNr">toNr</param>
        public CalenderSeriesCargo(long calenderSeriesID, string description, int fromNr, int toNr)
        {
            // Assigns the fields directly, bypassing the setters, then clears the flag so a loaded
            // series counts as unchanged; e.g. (5, "A", 1, 10) gives IsNew false and IsChanged
            // false.
            _calenderSeriesID = calenderSeriesID;
            _description = description;
            _fromNr = fromNr;
            _toNr = toNr;

            _isChanged = false;
        }


        #region IPersistDatabase
        public bool IsNew
        {
            get { return (_calenderSeriesID == -1); }
        }

        private bool _isChanged;
        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }
        #endregion


        private long _calenderSeriesID = -1;
        public long CalenderSeriesID
        {

            get { return _calenderSeriesID; }
            set
            {
                // Giving a new series an id, e.g. changing -1 to 7, both sets IsChanged and turns
                // IsNew false.
                if (_calenderSeriesID != value)
                    _isChanged = true;
                _calenderSeriesID = value;
            }
        }

        private string _description = string.Empty;
        public string Description
        {
            get { return _description; }
            set
            {
                // String != compares by value and is case-sensitive, so changing only the letter
                // case marks the cargo changed.
                if (_description != value)
                    _isChanged = true;
                _description = value;
            }
        }
    }
}
