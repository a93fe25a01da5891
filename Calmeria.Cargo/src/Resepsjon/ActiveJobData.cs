/*
 * Records whether an employee has an active job, that job's name and number, the previous day's
 * job name and number, and a from-start-of-day flag. Each member is a plain field behind a
 * property, except PreviousDayJobNr, whose getter filters what it returns.
 */
using System;

namespace Calmeria.Cargo.Resepsjon
{
    [Serializable]
	public class ActiveJobData
	{
		private bool _hasActiveJob;
		private string _jobName;
		private string _jobNr;
        private string _previousDayJobName;
        private string _previousDayJobNr;
        private bool _fromStartOfDay;

		public ActiveJobData(bool hasActiveJob, string jobName, string jobNr, string previousDayJobName, string previousDayJobNr, bool fromStartOfDay)
        {
            _hasActiveJob= hasActiveJob;
			_jobName = jobName;
			_jobNr = jobNr;
			_previousDayJobName = previousDayJobName;
            _previousDayJobNr = previousDayJobNr;
			_fromStartOfDay = fromStartOfDay;
        }

		public ActiveJobData()
		{

		}

		public bool HasActiveJob
		{
			get { return _hasActiveJob; }
            set { _hasActiveJob = value; }
		}

		public string JobName
		{
			get { return _jobName; }
            set { _jobName = value; }
		}

		public string JobNr
		{
			get { return _jobNr; }
            set { _jobNr = value; }
		}

		public string PreviousDayJobName
		{
            get { return _previousDayJobName; }
            set { _previousDayJobName = value; }
		}

        public string PreviousDayJobNr
		{
            get {
                // Returns the stored text only when it is non-empty and converts to something
                // other than long.MinValue, so null, "" and "-9223372036854775808" all read back
                // as null. Text that is not a whole number makes Convert.ToInt64 throw a
                // FormatException.
                if (!string.IsNullOrEmpty(_previousDayJobNr) &&
                    Convert.ToInt64(_previousDayJobNr) != long.MinValue)
                {
                    return _previousDayJobNr;
                }
                return null; 
            }
            set { _previousDayJobNr = value; }
		}

        public bool FromStartOfDay
        {
            get { return _fromStartOfDay; }
            set { _fromStartOfDay = value; }
        }

        


	}
}
