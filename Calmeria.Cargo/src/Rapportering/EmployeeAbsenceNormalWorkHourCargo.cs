/*
 * Holds one employee's absence result for a date, job and category, together with the update and
 * deduction numbers passed to the constructor. The object stores these values and does no
 * calculation of its own.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
	/// <summary>
	/// Summary description for EmployeeAbsenceNormalWorkHourCargo.
	/// </summary>
	[Serializable]
	public class EmployeeAbsenceNormalWorkHourCargo
	{
		/// <summary>
		/// The parameterless constructor leaves AnsattNr and JobbNr at -1.
		/// </summary>
		private long _ansattNr = -1;
		private long _jobbNr = -1;
		private int _kategoriNr;
		private int _oppdater_normaltid;
		private double _dagligresultatResultat;
		private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private int _trekk;
		/// <summary>
		/// No constructor sets this field, so it stays 0 until SumkategoriNr is set.
		/// </summary>
		private int _sumkategoriNr;

		public EmployeeAbsenceNormalWorkHourCargo()
		{
		}

        public EmployeeAbsenceNormalWorkHourCargo(long ansattNr, long JobbNr, int kategori_nr, int oppdater_normaltid, double dagligresultatResultat, DateTime dato, int trekk)
		{
			_ansattNr = ansattNr;
			_jobbNr = JobbNr;
			_kategoriNr = kategori_nr;
			_oppdater_normaltid = oppdater_normaltid;
			_dagligresultatResultat = dagligresultatResultat;
			_dato = dato;
			_trekk = trekk;
		}

		public long AnsattNr
		{
			get { return _ansattNr; }
			set { _ansattNr = value; }
		}

	
		public long JobbNr
		{
			get { return _jobbNr; }
			set { _jobbNr = value; }
		}
		
		public int Oppdater_normaltid
		{
			get { return _oppdater_normaltid; }
			set { _oppdater_normaltid = value; }
		}

		public int KategoriNr
		{
			get { return _kategoriNr; }
			set { _kategoriNr = value; }
		}

		public double dagligresultatResultat
		{
			get { return _dagligresultatResultat; }
			set { _dagligresultatResultat = value; }
		}

		public int SumkategoriNr
		{
			get { return _sumkategoriNr; }
			set { _sumkategoriNr = value; }
		}

		public DateTime Dato
		{
			get { return _dato; }
			set { _dato = value; }
		}

		public int Trekk
		{
			get { return _trekk; }
			set { _trekk = value; }
		}
	} 
}
