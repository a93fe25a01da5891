/*
 * Holds the status of a scheduler service on one server and tracks edits. Each setter raises the
 * changed flag only when the value differs, and IsChanged has no setter, so once true it stays
 * true for the object's lifetime. IsNew comes from the constructor used, and callers can change
 * it.
 */
using System;

using Calmeria.Cargo.DataCollection;

namespace Calmeria.Cargo.WintidScheduler
{

	[Serializable]
    public class WintidSchedulerStatusCargo : Calmeria.Cargo.Felles.IPersistable
    {

		/// <summary>
		/// Marks the status new; the field initializers give an empty server name and the status
		/// Stopped.
		/// </summary>
		public WintidSchedulerStatusCargo()
        {
            _isNew = true;
        }

		/// <summary>
		/// Builds with both flags false, so only later setter calls mark the object changed.
		/// </summary>
		public WintidSchedulerStatusCargo(string servername, ServiceStatusEnum status, DateTime lastStatusChange, DateTime calculationLastCompleted, string lastAction)
        {
            _servername = servername;
            _status = status;
            _lastStatusChange = lastStatusChange;
            _calculationLastCompleted = calculationLastCompleted;
            _lastAction = lastAction;
            _isChanged = false;
            _isNew = false;
        }


        #region Public Properties

        public bool IsChanged
        {
            get { return _isChanged; }
        }

        /// <summary>
        /// Unlike IsChanged, this can be set, for example back to false.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }


        public string ServerName
        {
            get { return _servername; }
            set
            {
                // String != compares text, so an equal name held in a different instance does not
                // mark a change.
                if (_servername != value)
                    _isChanged = true;

                _servername = value;
            }
        }

        public ServiceStatusEnum Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                    _isChanged = true;

                _status = value;
            }
        }

        public DateTime LastStatusChange
        {
            get { return _lastStatusChange; }
            set
            {
                // DateTime equality compares ticks only, so a value that differs only in Kind does
                // not mark a change.
                if (_lastStatusChange != value)
                    _isChanged = true;

                _lastStatusChange = value;
            }
        }

        public DateTime CalculationLastCompleted
        {
            get { return _calculationLastCompleted; }
            set
            {
                if (_calculationLastCompleted != value)
                    _isChanged = true;

                _calculationLastCompleted = value;
            }
        }

        public string LastAction
        {
            get { return _lastAction; }
            set
            {
                if (_lastAction != value)
                    _isChanged = true;

                _lastAction = value;
            }
        }

        #endregion

        #region Private Fields

        private bool _isNew;
        private bool _isChanged;

        private DateTime _lastStatusChange;
        private DateTime _calculationLastCompleted;
        private string _lastAction;
        private string _servername = string.Empty;
        private ServiceStatusEnum _status = ServiceStatusEnum.Stopped;

        #endregion
    }
}
