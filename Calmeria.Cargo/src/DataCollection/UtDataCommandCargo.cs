/*
 * UT data command with change tracking, meant to be persisted. IsNew follows a SequenceNumber of
 * -1, and IsChanged becomes true when an object is newly built or when a setter is given a
 * different value.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.DataCollection
{
    /// <summary>
    /// Cargo for UTDataCommands
    /// </summary>
    [Serializable]
    public class UtDataCommandCargo : IPersistable
    {
        private string _terminalAddress;
        private string _data;
        private bool _ischanged;
        public long SequenceNumber { get; private set; }
        public DateTime Created { get; private set; }

        /// <summary>
        /// A fresh command starts new (sequence -1) and changed, so it counts as needing a save.
        /// </summary>
        public UtDataCommandCargo()
        {
            SequenceNumber = -1;
            _ischanged = true;
        }

        /// <summary>
        /// A command built from existing values keeps IsChanged false until a setter gives it a
        /// different value.
        /// </summary>
        public UtDataCommandCargo(long sequenceNumber, string terminalAddress, DateTime created, string data)
        {
            SequenceNumber = sequenceNumber;
            Created = created;
            _terminalAddress = terminalAddress;
            _data = data;
        }

        public bool IsChanged
        {
            get { return _ischanged; }
        }

        public bool IsNew
        {
            get { return SequenceNumber == -1; }
        }

        public string TerminalAddress
        {
            get { return _terminalAddress; }
            set
            {
                // Strings are compared by value, so assigning equal text leaves IsChanged as it
                // was, and no member here resets it to false.
                if (value != _terminalAddress) { _ischanged = true; }
                _terminalAddress = value;
            }
        }

        public string Data
        {
            get { return _data; }
            set
            {
                if (value != _data) { _ischanged = true; }
                _data = value;
            }
        }
    }
}
