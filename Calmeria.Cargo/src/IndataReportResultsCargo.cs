/*
 * Carries one row of an input-data report: one punch with its time, employee, card, terminal and
 * status. It also carries the fields that let the same type stand for a per-date header or summary
 * row. The class holds values only; which fields a row fills depends on whether it is a punch row,
 * a header or a summary.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class IndataReportResultsCargo
	{
		private int _status;
		private long _kortNummer;
		private string _terminalAdresse;
		private int _antallStemp;
		private bool _isDateSummary;
		private bool _isDateHeader;
		private int _countPerDay;
		/// <summary>
		/// Both DateTime fields default to the library's WINTID minimum constant rather than
		/// DateTime.MinValue, so an unset date compares equal to that constant.
		/// </summary>
		private DateTime _stempDatotid = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		/// <summary>
		/// -1 marks that no employee number has been set; a row built by the default constructor
		/// keeps it until the setter is called.
		/// </summary>
		private long _employeeNo = -1L;
		/// <summary>
		/// The text fields start as empty strings, so a row built with the default constructor
		/// never returns null from these getters; _terminalAdresse has no initializer and starts as
		/// null.
		/// </summary>
		private string _employeeName = string.Empty;
		private string _stempType = string.Empty;
		private string _statusText = string.Empty;
		private string _kortNummerText = string.Empty;
		private DateTime _dato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		private string _linje = string.Empty;

		public IndataReportResultsCargo()
		{
		}

		/// <summary>
		/// Sets nine fields from the arguments. StatusText, KortNummerText, AntallStemp,
		/// CountPerDay and both flags keep their defaults of empty, zero and false until set.
		/// </summary>
		public IndataReportResultsCargo(DateTime stempDatotid, long employeeNo, string employeeName, string stempType, int status, long kortNummer, string terminalAdresse, DateTime dato, string linje)
		{
			this._stempDatotid = stempDatotid;
			this._employeeNo = employeeNo;
			this._employeeName = employeeName;
			this._stempType = stempType;
			this._status = status;
			this._kortNummer = kortNummer;
			this._terminalAdresse = terminalAdresse;
			this._dato = dato;
			this._linje = linje;
		}

		public DateTime StempDatotid
		{
			get { return this._stempDatotid; }
			set { this._stempDatotid = value; }
		}

		public long EmployeeNo
		{
			get { return this._employeeNo; }
			set { this._employeeNo = value; }
		}

		public string EmployeeName
		{
			get { return this._employeeName; }
			set { this._employeeName = value; }
		}

		public string StempType
		{
			get { return this._stempType; }
			set { this._stempType = value; }
		}

		public string StatusText
		{
			get { return this._statusText; }
			set { this._statusText = value; }
		}

		public string KortNummerText
		{
			get { return this._kortNummerText; }
			set { this._kortNummerText = value; }
		}

		public int Status
		{
			get { return this._status; }
			set { this._status = value; }
		}

		public long KortNummer
		{
			get { return this._kortNummer; }
			set { this._kortNummer = value; }
		}

		public string TerminalAdresse
		{
			get { return this._terminalAdresse; }
			set { this._terminalAdresse = value; }
		}

		public DateTime Dato
		{
			get { return this._dato; }
			set { this._dato = value; }
		}

		public string Linje
		{
			get { return this._linje; }
			set { this._linje = value; }
		}


		public int AntallStemp
		{
			get { return this._antallStemp; }
			set { this._antallStemp = value; }
		}

		/// <summary>
		/// No code here ties IsDateSummary and IsDateHeader together, so a row can have both, one
		/// or neither set.
		/// </summary>
		public bool IsDateSummary
		{
			get { return this._isDateSummary; }
			set { this._isDateSummary = value; }
		}

		public bool IsDateHeader
		{
			get { return this._isDateHeader; }
			set { this._isDateHeader = value; }
		}

		public int CountPerDay
		{
			get { return this._countPerDay; }
			set { this._countPerDay = value; }
		}
	}
}
