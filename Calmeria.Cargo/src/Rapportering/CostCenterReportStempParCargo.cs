/*
 * Carries one clock-in/clock-out pair for a cost-center report, along with the employee, job, date
 * and sort keys from the base class. Both constructors fix ResultatType to StemplingsPar. IsNew
 * starts true and IsChanged starts false.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
	[Serializable]
	public class CostCenterReportStempParCargo : CostCenterReportResultsBaseCargo, IPersistable
	{
		private bool _isChanged;
		private DateTime _stempParUttid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _stempParInntid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private bool _isNew = true;

		/// <summary>
		/// Dervs no parameters constructor
		/// </summary>
		public CostCenterReportStempParCargo()
		{
			_resultatType = JobResultCargoEnum.StemplingsPar;
		}

		/// <summary>
		/// This constructor does not set KategoriNr, so it keeps the default from the base class.
		/// </summary>
		public CostCenterReportStempParCargo(long ansattNr, DateTime dato, long jobbNr, DateTime stempParInntid, DateTime stempParUttid, string sortingField1, string sortingField2, string sortingField3, string sortingField4, string sortingField5)
		{
			_ansattNr = ansattNr;
			_dato = dato;
			_jobbNr = jobbNr;
			_stempParInntid = stempParInntid;
			_stempParUttid = stempParUttid;
			_sortingField1 = sortingField1;
			_sortingField2 = sortingField2;
			_sortingField3 = sortingField3;
			_sortingField4 = sortingField4;
			_sortingField5 = sortingField5;
			_resultatType = JobResultCargoEnum.StemplingsPar;
		}

		public DateTime StempParInntid
		{
			get { return _stempParInntid; }
			// Setting either time does not set IsChanged; that flag changes only through its own
			// setter.
			set { _stempParInntid = value; }
		}

		public DateTime StempParUttid
		{
			get { return _stempParUttid; }
			set { _stempParUttid = value; }
		}

		public bool IsChanged
		{
			get { return _isChanged ? true : false; }
			set { _isChanged = value; }
		}

		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value; }
		}
	}
}
