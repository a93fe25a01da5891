/*
 * Immutable record holding a long id, an int code, a percentage and a from/to date pair. All of
 * them are set once in the constructor and can only be read afterwards.
 */
using System;

namespace Calmeria.Cargo {
	[Serializable]
	public class AnsattPlanlagtFravaerCargo {
		private readonly long _ansattNr = -1;
		private readonly int _fravaersKode = -1;
		private readonly double _prosent = -1;
		private readonly DateTime _fromDate = DateTime.MinValue;
		private readonly DateTime _toDate = DateTime.MinValue;

		/// <summary>
		/// Keeps the -1 and DateTime.MinValue defaults, which mark every field as unset.
		/// </summary>
		public AnsattPlanlagtFravaerCargo() { }

		public AnsattPlanlagtFravaerCargo(long ansattNr, int fravaerskode, double prosent, DateTime fromDate, DateTime toDate) {
			_ansattNr = ansattNr;
			_fravaersKode = fravaerskode;
			_prosent = prosent;
			_fromDate = fromDate;
			_toDate = toDate;
		}

		public long AnsattNr {
			get { return _ansattNr; }
		}

		public int FravaersKode {
			get { return _fravaersKode; }
		}

		public double Prosent {
			get { return _prosent; }
		}

		public DateTime FromDate {
			get { return _fromDate; }
		}
        public DateTime ToDate {
			get { return _toDate; }
		}
    }
}
