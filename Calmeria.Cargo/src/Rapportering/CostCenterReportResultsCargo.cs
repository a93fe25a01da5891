/*
 * Holds one daily-result row for an employee, category and date, built on the shared fields of
 * CostCenterReportResultsBaseCargo. Both constructors set ResultatType to DagligResultat, and no
 * member here computes anything. CostCenterReportDisplayCargo.GetResultForSumCategoryGroupTotal
 * reads KategoriNr, KategoriDager, DagligResultatResultat and DagligResultatDager from lists of
 * these rows. The group and summary flags start false and change only through their setters.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
	/// <summary>
	/// One daily result or corrected result for an employee, category and date, with flags that
	/// drive the report's group breaks and summary rows.
	/// </summary>
	[Serializable]
	public class CostCenterReportResultsCargo : CostCenterReportResultsBaseCargo
	{
		private string _ansattNavn;
		/// <summary>
		/// SumCategoryGroup reads none of the Korrigert fields; corrections reach its total only
		/// through the separate corrections list.
		/// </summary>
		private double _korrigertResultat;
		private double _korrigertResultatMin;
		/// <summary>
		/// Int fields that could be unset start at the shared int minimum constant instead of 0,
		/// because 0 can be a real value.
		/// </summary>
		private int _dagligResultatResultatMin = PublicConstants.INT_MINVALUE_FOR_WINTID;
		/// <summary>
		/// If this holds double.MinValue, GetResultForSumCategoryGroupTotal skips it instead of
		/// adding it. Values within 1e-05 of that sentinel count as unset.
		/// </summary>
		private double _dagligResultatResultat;
		private double _korrigertResultatDager;
		/// <summary>
		/// Summed only when KategoriDager is not 0. For example, a row with KategoriDager 1 and
		/// this field at 0.5 adds 0.5, and DagligResultatResultat is ignored.
		/// </summary>
		private double _dagligResultatDager;
		/// <summary>
		/// The parameterless constructor leaves both of these at the int minimum constant. The full
		/// constructor overwrites them with whatever is passed.
		/// </summary>
		private int _ansattDatoPskjema = PublicConstants.INT_MINVALUE_FOR_WINTID;
		private int _ansattDatoSisteOtKode = PublicConstants.INT_MINVALUE_FOR_WINTID;
		private string _kategoriNavn;
		/// <summary>
		/// KategoriDager decides which value is summed. At 0, DagligResultatResultat is used;
		/// otherwise DagligResultatDager is used, as in CostCenterReportDisplayCargo.
		/// </summary>
		private int _kategoriDager;

		/// <summary>
		/// IsNewGroupN and IsSummaryN line up with grouping levels; they are set by whoever orders
		/// the rows.
		/// </summary>
		private bool _isNewGroup1;
		private bool _isNewGroup2;
		private bool _isNewGroup3;
		private bool _isNewGroup4;
		private bool _isNewGroup5;
		private bool _isNewGroup6;
		/// <summary>
		/// Kept apart from the six numbered levels, so a category break can be flagged without a
		/// group break.
		/// </summary>
		private bool _isNewCategory;

		private bool _isSummary1;
		private bool _isSummary2;
		private bool _isSummary3;
		private bool _isSummary4;
		private bool _isSummary5;
		private bool _isSummary6;

		/// <summary>
		/// Only the setter changes this flag; nothing in this class reads it.
		/// </summary>
		private bool _createDisplayRow;

		/// <summary>
		/// Dervs no parameters constructor
		/// </summary>
		public CostCenterReportResultsCargo()
		{
			// Both constructors set the type to DagligResultat, so SumCategoryGroup's results list
			// always holds this type.
			_resultatType = JobResultCargoEnum.DagligResultat;
		}

		/// <summary>
		/// regular consructor
		/// </summary>
		public CostCenterReportResultsCargo(long ansattNr, long externalEmployeeId, string ansattNavn,
		                                    DateTime dato, int kategoriNr, long jobbNr,
		                                    double korrigertResultat, double korrigertResultatMin, int dagligResultatResultatMin,
		                                    double dagligResultatResultat, double korrigertResultatDager, double dagligResultatDager,
		                                    int ansattDatoPskjema, int ansattDatoSisteOtKode,
		                                    string kategoriNavn, int kategoriDager, string sortingField1, string sortingField2,
		                                    string sortingField3, string sortingField4, string sortingField5)
		{
			// Every argument is copied as given, with no checks. Null strings and sentinel values
			// are stored unchanged.
			_ansattNr = ansattNr;
			_externalEmployeeId = externalEmployeeId;
			_ansattNavn = ansattNavn;
			_dato = dato;
			_kategoriNr = kategoriNr;
			_jobbNr = jobbNr;
			_korrigertResultat = korrigertResultat;
			_korrigertResultatMin = korrigertResultatMin;
			// This is an int, while dagligResultatResultat is a double, so callers must pass a
			// whole number here.
			_dagligResultatResultatMin = dagligResultatResultatMin;
			_dagligResultatResultat = dagligResultatResultat;
			_korrigertResultatDager = korrigertResultatDager;
			_dagligResultatDager = dagligResultatDager;
			_ansattDatoPskjema = ansattDatoPskjema;
			_ansattDatoSisteOtKode = ansattDatoSisteOtKode;
			_kategoriNavn = kategoriNavn;
			_kategoriDager = kategoriDager;
			_sortingField1 = sortingField1;
			_sortingField2 = sortingField2;
			_sortingField3 = sortingField3;
			_sortingField4 = sortingField4;
			_sortingField5 = sortingField5;
			// No parameter controls the type; it is fixed here, as in the parameterless
			// constructor.
			_resultatType = JobResultCargoEnum.DagligResultat;
		}

		public string AnsattNavn
		{
			get { return _ansattNavn; }
			set { _ansattNavn = value; }
		}

		public double KorrigertResultat
		{
			get { return _korrigertResultat; }
			set { _korrigertResultat = value; }
		}

		public double KorrigertResultatMin
		{
			get { return _korrigertResultatMin; }
			set { _korrigertResultatMin = value; }
		}

		/// <summary>
		/// Returns the int minimum constant on a row made by the parameterless constructor and
		/// never set.
		/// </summary>
		public int DagligResultatResultatMin
		{
			get { return _dagligResultatResultatMin; }
			set { _dagligResultatResultatMin = value; }
		}

		public double DagligResultatResultat
		{
			get { return _dagligResultatResultat; }
			set { _dagligResultatResultat = value; }
		}

		public double KorrigertResultatDager
		{
			get { return _korrigertResultatDager; }
			set { _korrigertResultatDager = value; }
		}

		public double DagligResultatDager
		{
			get { return _dagligResultatDager; }
			set { _dagligResultatDager = value; }
		}

		public int AnsattDatoPskjema
		{
			get { return _ansattDatoPskjema; }
			set { _ansattDatoPskjema = value; }
		}

		public int AnsattDatoSisteOtKode
		{
			get { return _ansattDatoSisteOtKode; }
			set { _ansattDatoSisteOtKode = value; }
		}

		public string KategoriNavn
		{
			get { return _kategoriNavn; }
			set { _kategoriNavn = value; }
		}

		/// <summary>
		/// Any non-zero value, negative included, makes the summing code use DagligResultatDager.
		/// </summary>
		public int KategoriDager
		{
			get { return _kategoriDager; }
			set { _kategoriDager = value; }
		}

		public bool IsNewGroup1
		{
			get { return _isNewGroup1; }
			set { _isNewGroup1 = value; }
		}

		public bool IsNewGroup2
		{
			get { return _isNewGroup2; }
			set { _isNewGroup2 = value; }
		}

		public bool IsNewGroup3
		{
			get { return _isNewGroup3; }
			set { _isNewGroup3 = value; }
		}

		public bool IsNewGroup4
		{
			get { return _isNewGroup4; }
			set { _isNewGroup4 = value; }
		}

		public bool IsNewGroup5
		{
			get { return _isNewGroup5; }
			set { _isNewGroup5 = value; }
		}

		public bool IsNewGroup6
		{
			get { return _isNewGroup6; }
			set { _isNewGroup6 = value; }
		}

		public bool IsNewCategory
		{
			get { return _isNewCategory; }
			set { _isNewCategory = value; }
		}


		/// <summary>
		/// Summary flags pair with the IsNewGroupN flags of the same number; all start false.
		/// </summary>
		public bool IsSummary1
		{
			get { return _isSummary1; }
			set { _isSummary1 = value; }
		}

		public bool IsSummary2
		{
			get { return _isSummary2; }
			set { _isSummary2 = value; }
		}

		public bool IsSummary3
		{
			get { return _isSummary3; }
			set { _isSummary3 = value; }
		}

		public bool IsSummary4
		{
			get { return _isSummary4; }
			set { _isSummary4 = value; }
		}

		public bool IsSummary5
		{
			get { return _isSummary5; }
			set { _isSummary5 = value; }
		}

		public bool IsSummary6
		{
			get { return _isSummary6; }
			set { _isSummary6 = value; }
		}

		/// <summary>
		/// Defaults to false; a caller must set it explicitly to mark the row.
		/// </summary>
		public bool CreateDisplayRow
		{
			get { return _createDisplayRow; }
			set { _createDisplayRow = value; }
		}
	}
}
