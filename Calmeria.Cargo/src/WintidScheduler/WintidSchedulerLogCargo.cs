/*
 * Holds one scheduler log entry: server name, status, program number, time and last action. IsNew
 * is fixed by the constructor used, and the setters change fields without any change tracking.
 */
using System;

namespace Calmeria.Cargo.WintidScheduler
{
    
	[Serializable]
    public class WintidSchedulerLogCargo : Calmeria.Cargo.Felles.IPersistable
    {
        
		/// <summary>
		/// Marks the entry new; every other field keeps its default, with the string fields null.
		/// </summary>
		public WintidSchedulerLogCargo()
        {
            _isNew = true;
        }

		/// <summary>
		/// Builds an entry with IsNew and IsChanged both false.
		/// </summary>
		public WintidSchedulerLogCargo(string serverName, LogStatusEnum status, Int32 programNumber, DateTime timeOfAction, string lastAction)
        {
            _serverName = serverName;
            _status = status;
            _programNumber = programNumber;
            _timeOfAction = timeOfAction;
            _lastAction = lastAction;
            _isNew = false;
            _isChanged = false;
        }


        #region Public Properties

        /// <summary>
        /// The backing field is readonly and only ever false, so every instance reports false.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
        }

        public bool IsNew
        {
            get { return _isNew; }
        }


        public string ServerName
        {
            get { return _serverName; }
            set
            {
                _serverName = value;
            }
        }

        public LogStatusEnum Status
        {
            get { return _status; }
            set
            {
                _status = value;
            }
        }

        public Int32 ProgramNumber
        {
            get { return _programNumber; }
            set
            {
                _programNumber = value;
            }
        }

        public DateTime TimeOfAction
        {
            get { return _timeOfAction; }
            set
            {
                _timeOfAction = value;
            }
        }

        public string LastAction
        {
            get { return _lastAction; }
            set
            {
                _lastAction = value;
            }
        }

        #endregion

        #region Private Fields

        private string _serverName;
        private LogStatusEnum _status;
        private Int32 _programNumber;
        private DateTime _timeOfAction;
        private string _lastAction;
        private readonly bool _isChanged;
        /// <summary>
        /// The parameterless constructor overwrites this initializer's false with true; a readonly
        /// field can be set only during construction.
        /// </summary>
        private readonly bool _isNew = false;

        #endregion
    }
}
