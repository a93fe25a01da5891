using System;

namespace Calmeria.Cargo.Registrering
{
    /// <summary>
    /// Containerklasse som brukes til å holde informasjon om  et inklokkingslag
    /// </summary>
    [Serializable]
    public class InDataCargo
    {
        #region private attributter

        /// <summary>
        /// Each field starts at its type's minimum value so an unset field can be told apart from a
        /// real zero or current date; the parameterless constructor keeps these.
        /// </summary>
        private int _status = int.MinValue;
        private DateTime _date = DateTime.MinValue;
        private long _sequenceNumber = long.MinValue;
        private string _registrationString = string.Empty;
        private int _readOk = int.MinValue;
        private DateTime _dateAndTime = DateTime.MinValue;

        #endregion

        #region Konstruktører

        public InDataCargo()
        {
        }

        /// <summary>
        /// Konstruktør som tar imot alle data. Inneholder alle attributtene.
        /// </summary>
        /// <param name="status">Status på inklokkingslaget</param>
        /// <param name="date">Datoen på inklokkingslaget</param>
        /// <param name="sequenceNumber">Sekvensnummeret på inklokkingslaget</param>
        /// <param name="registrationString">Selve stringen som kommer fra inklokkingsklokken</param>
        /// <param name="readOk">Parameter som forteller om stemplingen er lest ok eller ikke fra klokka</param>
        /// <param name="dateAndTime">Klokkeslettet som klokka har registrert</param>
        public InDataCargo(int status, DateTime date, long sequenceNumber, string registrationString, int readOk, DateTime dateAndTime)
        {
            _status = status;
            _date = date;
            _sequenceNumber = sequenceNumber;
            // The string from the clock is stored as given; passing null here replaces the
            // empty-string default with null.
            _registrationString = registrationString;
            _readOk = readOk;
            _dateAndTime = dateAndTime;
        }

        /// <summary>
        /// Konstruktør som tar imot alle data unntatt sekvensnummeret. Dette initialiseres til -1.
        /// </summary>
        /// <param name="status">Status på inklokkingslaget</param>
        /// <param name="date">Datoen på inklokkingslaget</param>
        /// <param name="registrationString">Selve stringen som kommer fra inklokkingsklokken</param>
        /// <param name="readOk">Parameter som forteller om stemplingen er lest ok eller ikke fra klokka</param>
        /// <param name="dateAndTime">Klokkeslettet som klokka har registrert</param>
        public InDataCargo(int status, DateTime date, string registrationString, int readOk, DateTime dateAndTime)
        {
            _status = status;
            _date = date;
            // This constructor always sets the sequence number to -1 instead of long.MinValue, so
            // the two unset markers differ depending on which constructor built the object.
            _sequenceNumber = -1;
            _registrationString = registrationString;
            _readOk = readOk;
            _dateAndTime = dateAndTime;
        }
        #endregion

        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public long SequenceNumber
        {
            get { return _sequenceNumber; }
            set { _sequenceNumber = value; }
        }

        public string RegistrationString
        {
            get { return _registrationString; }
            set { _registrationString = value; }
        }

        public int ReadOk
        {
            get { return _readOk; }
            set { _readOk = value; }
        }

        public DateTime DateAndTime
        {
            get { return _dateAndTime; }
            set { _dateAndTime = value; }
        }
    }
}
