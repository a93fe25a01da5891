/*
 * Carries one added parts record for a job report. It holds an employee number, a date, a part
 * number and name, the quantity taken out, and five field numbers. The class holds values only;
 * all ten fields can be set through the constructor or the properties.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class JobReportTilleggCargo
	{
		private long _ansattNr;
		/// <summary>
		/// Unlike the other cargo types, this date has no initializer, so an unset value is
		/// default(DateTime), which is DateTime.MinValue, not the WINTID minimum.
		/// </summary>
		private DateTime _dato;
		private string _delNr;
		private double _delerUttakAntall;
		private string _delNavn;
		private string _pfelt1Nr;
		private string _pfelt2Nr;
		private string _pfelt3Nr;
		private string _pfelt4Nr;
		private string _pfelt5Nr;

		/// <summary>
		/// Leaves every string field null and the numbers at zero.
		/// </summary>
		public JobReportTilleggCargo()
		{
		}

		/// <summary>
		/// Copies each of the ten arguments into its field without checks; null strings are kept as
		/// null.
		/// </summary>
		public JobReportTilleggCargo(long ansattNr, DateTime dato, string delNr, double delerUttakAntall, string delNavn, string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, string pfelt4Nr, string pfelt5Nr)
		{
			this._ansattNr = ansattNr;
			this._dato = dato;
			this._delNr = delNr;
			this._delerUttakAntall = delerUttakAntall;
			this._delNavn = delNavn;
			this._pfelt1Nr = pfelt1Nr;
			this._pfelt2Nr = pfelt2Nr;
			this._pfelt3Nr = pfelt3Nr;
			this._pfelt4Nr = pfelt4Nr;
			this._pfelt5Nr = pfelt5Nr;
		}

		public long AnsattNr
		{
			get { return this._ansattNr; }
			set { this._ansattNr = value; }
		}

		public DateTime Dato
		{
			get { return this._dato; }
			set { this._dato = value; }
		}

		public string DelNr
		{
			get { return this._delNr; }
			set { this._delNr = value; }
		}

		public double DelerUttakAntall
		{
			get { return this._delerUttakAntall; }
			set { this._delerUttakAntall = value; }
		}

		public string DelNavn
		{
			get { return this._delNavn; }
			set { this._delNavn = value; }
		}

		public string Pfelt1Nr
		{
			get { return this._pfelt1Nr; }
			set { this._pfelt1Nr = value; }
		}

		public string Pfelt2Nr
		{
			get { return this._pfelt2Nr; }
			set { this._pfelt2Nr = value; }
		}

		public string Pfelt3Nr
		{
			get { return this._pfelt3Nr; }
			set { this._pfelt3Nr = value; }
		}

		public string Pfelt4Nr
		{
			get { return this._pfelt4Nr; }
			set { this._pfelt4Nr = value; }
		}

		public string Pfelt5Nr
		{
			get { return this._pfelt5Nr; }
			set { this._pfelt5Nr = value; }
		}
	}
}
