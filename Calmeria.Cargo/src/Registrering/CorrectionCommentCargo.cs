/*
 * Holds one correction comment, with its texts and two timestamps, as a serializable object with
 * plain get/set properties. Unlike the calendar cargo classes, it keeps no IsChanged or IsNew
 * state, so nothing here records whether a value was altered.
 */
using System;
using System.Xml.Serialization;
using Itenso.TimePeriod;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Registrering
{
    [Serializable]
    public class CorrectionCommentCargo
    {
        private string _comment;
        private DateTime _dateAdded;
        private DateTime _dateUpdated;
        private string _name;
        private string _correctionType;

        /// <summary>
        /// Leaves the strings null and both dates at DateTime.MinValue until they are assigned.
        /// </summary>
        public CorrectionCommentCargo()
        {
        }

        /// <summary>
        /// Stores the arguments as given, with no check that dateUpdated is not earlier than
        /// dateAdded.
        /// </summary>
        public CorrectionCommentCargo(string comment, DateTime dateAdded, DateTime dateUpdated, string name, string correctionType)
        {
            _comment = comment;
            _dateAdded = dateAdded;
            _dateUpdated = dateUpdated;
            _name = name;
            _correctionType = correctionType;
        }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public DateTime DateAdded
        {
            get { return _dateAdded; }
            set { _dateAdded = value; }
        }

        public DateTime DateUpdated
        {
            get { return _dateUpdated; }
            set { _dateUpdated = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string CorrectionType
        {
            get { return _correctionType; }
            set { _correctionType = value; }
        }

    }
}
