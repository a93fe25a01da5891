/*
 * Serializable object that pairs an int KodeWintid with a string KodeAvsender under a string
 * TabellNr, using plain properties and no change tracking.
 */
using System;
using System.Xml.Serialization;

namespace Calmeria.Cargo.Registrering
{
	[Serializable]
	public class KonversionKoderCargo
	{
		private int _kodeWintid;
		private string _kodeAvsender;
		private string _tabellNr;

		/// <summary>
		/// Leaves KodeWintid at 0 and both strings null.
		/// </summary>
		public KonversionKoderCargo()
		{
		}

		public KonversionKoderCargo(int kodeWintid, string kodeAvsender, string tabellNr)
		{
			_kodeWintid = kodeWintid;
			_kodeAvsender = kodeAvsender;
			_tabellNr = tabellNr;
		}

		public int KodeWintid
		{
			get { return _kodeWintid; }
			set { _kodeWintid = value; }
		}

		public string KodeAvsender
		{
			get { return _kodeAvsender; }
			set { _kodeAvsender = value; }
		}

		public string TabellNr
		{
			get { return _tabellNr; }
			set { _tabellNr = value; }
		}
	}
}
