using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
	/// <summary>
	/// Shared fields for cost-centre result rows. ResultatType is read-only, so each subclass fixes
	/// it in its constructors.
	/// </summary>
	[Serializable]
	public abstract class CostCenterReportResultsBaseCargo
	{
		public enum CostCenterReportResultReportTypeEnum
		{
			/// <summary>
			/// Only for korreksjon results. There's no need to specify all the different types
			/// of korreksjon results, because it's seperate "on"-value for each of the korreksjon results.
			/// </summary>
			Korreksjon,

			DagligResultat
		}
		/// <summary>
		/// AnsattNr starts at -1 and KategoriNr at the shared int minimum constant, so an unset
		/// value can be distinguished from a real zero.
		/// </summary>
		protected long _ansattNr = -1;
		protected long _externalEmployeeId;
		protected long _jobbNr;
		protected DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		protected int _kategoriNr = PublicConstants.INT_MINVALUE_FOR_WINTID;
		/// <summary>
		/// SortingField1 to SortingField5 carry the keys the report groups and orders by.
		/// </summary>
		protected string _sortingField1;
		protected string _sortingField2;
		protected string _sortingField3;
		protected string _sortingField4;
		protected string _sortingField5;
		protected JobResultCargoEnum _resultatType;

		/// <summary>
		/// KategoriNr
		/// </summary>
		public int KategoriNr
		{
			get { return _kategoriNr; }
			set { _kategoriNr = value; }
		}

		/// <summary>
		/// JobbNr
		/// </summary>
		public long JobbNr
		{
			get { return _jobbNr; }
			set { _jobbNr = value; }
		}

		/// <summary>
		/// AnsattNr
		/// </summary>
		public long AnsattNr
		{
			get { return _ansattNr; }
			set { _ansattNr = value; }
		}

		/// <summary>
		/// ExternalEmployeeId
		/// </summary>
		public long ExternalEmployeeId
		{
			get { return _externalEmployeeId; }
			set { _externalEmployeeId = value; }
		}

		/// <summary>
		/// Dato
		/// </summary>
		public DateTime Dato
		{
			get { return _dato; }
			set { _dato = value; }
		}

		/// <summary>
		/// SortingField1
		/// </summary>
		public string SortingField1
		{
			get { return _sortingField1; }
			set { _sortingField1 = value; }
		}

		/// <summary>
		/// SortingField2
		/// </summary>
		public string SortingField2
		{
			get { return _sortingField2; }
			set { _sortingField2 = value; }
		}

		/// <summary>
		/// SortingField3
		/// </summary>
		public string SortingField3
		{
			get { return _sortingField3; }
			set { _sortingField3 = value; }
		}

		/// <summary>
		/// SortingField4
		/// </summary>
		public string SortingField4
		{
			get { return _sortingField4; }
			set { _sortingField4 = value; }
		}

		/// <summary>
		/// SortingField5
		/// </summary>
		public string SortingField5
		{
			get { return _sortingField5; }
			set { _sortingField5 = value; }
		}

		/// <summary>
		/// There is no setter; the value is only assigned by subclass constructors.
		/// </summary>
		public JobResultCargoEnum ResultatType
		{
			get { return _resultatType; }
		}
	}
}
