/*
 * Holds one display row of a job report: a group name, per-id results, quantity, scrap, overtime,
 * date and in/out times. A set of boolean flags marks what kind of row it is. Report code reads
 * the flags to decide how to render the row; nothing in this class sets them.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
	[Serializable]
	public class JobReportDisplayCargo
	{
		private string _gruppeNavn;
		private GeneriskIdOgVerdiListe<int, double> _resultatListe;
		private double _antall;
		private double _vrak;
		private int _overtid;
		private int _skjema;
		/// <summary>
		/// The three DateTime fields default to the WINTID minimum constant, not DateTime.MinValue.
		/// </summary>
		private DateTime _dato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private string _datoNavn;
		private DateTime _innTid = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _utTid = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		/// <summary>
		/// The flags come in pairs, IsNewGroup/IsNewGroup1 and IsSummary/IsSummary1; no code here
		/// links the members of a pair.
		/// </summary>
		private bool _isNewGroup;
		private bool _isNewGroup1;
		private bool _isSummary;
		private bool _isSummary1;
		private bool _isTillegg;
		private bool _isCorrection;
		private bool _medStempPar;
		private bool _summaryRow;

		/// <summary>
		/// Creates an empty ResultatListe, so a row built this way always has a non-null result
		/// list.
		/// </summary>
		public JobReportDisplayCargo()
		{
			this._resultatListe = new GeneriskIdOgVerdiListe<int, double>();
		}

		/// <summary>
		/// Stores resultatListe by reference, and a null argument leaves the property null. All
		/// flags stay false and must be set after construction.
		/// </summary>
		public JobReportDisplayCargo(string gruppeNavn, GeneriskIdOgVerdiListe<int, double> resultatListe, double antall, double vrak, int overtid, int skjema, DateTime dato, string datoNavn, DateTime innTid, DateTime utTid)
		{
			this._gruppeNavn = gruppeNavn;
			this._resultatListe = resultatListe;
			this._antall = antall;
			this._vrak = vrak;
			this._overtid = overtid;
			this._skjema = skjema;
			this._dato = dato;
			this._datoNavn = datoNavn;
			this._innTid = innTid;
			this._utTid = utTid;
		}

		public string GruppeNavn
		{
			get { return this._gruppeNavn; }
			set { this._gruppeNavn = value; }
		}

		/// <summary>
		/// Holds one double per int key; the meaning of the keys is up to the code that fills the
		/// row.
		/// </summary>
		public GeneriskIdOgVerdiListe<int, double> ResultatListe
		{
			get { return this._resultatListe; }
			set { this._resultatListe = value; }
		}

		public double Antall
		{
			get { return this._antall; }
			set { this._antall = value; }
		}

		public double Vrak
		{
			get { return this._vrak; }
			set { this._vrak = value; }
		}

		public int Overtid
		{
			get { return this._overtid; }
			set { this._overtid = value; }
		}

		public int Skjema
		{
			get { return this._skjema; }
			set { this._skjema = value; }
		}

		public DateTime Dato
		{
			get { return this._dato; }
			set { this._dato = value; }
		}

		public string DatoNavn
		{
			get { return this._datoNavn; }
			set { this._datoNavn = value; }
		}

		public DateTime InnTid
		{
			get { return this._innTid; }
			set { this._innTid = value; }
		}

		public DateTime UtTid
		{
			get { return this._utTid; }
			set { this._utTid = value; }
		}

		public bool IsNewGroup
		{
			get { return this._isNewGroup; }
			set { this._isNewGroup = value; }
		}

		public bool IsSummary
		{
			get { return this._isSummary; }
			set { this._isSummary = value; }
		}

		public bool IsNewGroup1
		{
			get { return this._isNewGroup1; }
			set { this._isNewGroup1 = value; }
		}

		public bool IsSummary1
		{
			get { return this._isSummary1; }
			set { this._isSummary1 = value; }
		}

		public bool IsTillegg
		{
			get { return this._isTillegg; }
			set { this._isTillegg = value; }
		}

		public bool IsCorrection
		{
			get { return _isCorrection; }
			set { _isCorrection = value; }
		}

		public bool MedStempPar
		{
			get { return this._medStempPar; }
			set { this._medStempPar = value; }
		}

		public bool SummaryRow
		{
			get { return this._summaryRow; }
			set { this._summaryRow = value; }
		}
	}
}
