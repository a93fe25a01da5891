/*
 * Holds one employee's daily result for one category and date. The empty constructor leaves
 * AnsattNr at -1, KategoriNr at int.MinValue and Date at
 * PublicConstants.DATETIME_MINVALUE_FOR_WINTID().
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class ResultInHoursCargo
	{
		private long _ansattNr = -1;
		private DateTime _date = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private int _kategoriNr = int.MinValue;
		private double _dagligResultatResultat;

		public ResultInHoursCargo(){}

		/// <summary>
		/// Takes kategoriNr before ansattNr, unlike the property order, and an int value fits
		/// either slot, so swapped arguments compile silently.
		/// </summary>
		public ResultInHoursCargo(int kategoriNr, long ansattNr, DateTime date, double dagligResultatResultat)
		{
			_kategoriNr = kategoriNr;
			_date = date;
			_ansattNr = ansattNr;
			_dagligResultatResultat = dagligResultatResultat;
		}

		public long AnsattNr
		{
			get { return _ansattNr; }
			set { _ansattNr = value; }
		}


		public DateTime Date
		{
			get { return _date; }
			set { _date = value; }
		}

		public int KategoriNr
		{
			get { return _kategoriNr; }
			set { _kategoriNr = value; }
		}

		public double DagligResultatResultat
		{
			get { return _dagligResultatResultat; }
			set { _dagligResultatResultat = value; }
		}
	}
}
