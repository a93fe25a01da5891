using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
	/// <summary>
	/// Shared fields for job result rows. ResultatType has no setter, so subclasses fix it in their
	/// constructors.
	/// </summary>
	[Serializable]
	public abstract class JobResultsBaseCargo
	{
		public enum JobResultReportTypeEnum
		{
			/// <summary>
			/// Only for korreksjon results. There's no need to specify all the different types
			/// of korreksjon results, because it's seperate "on"-value for each of the korreksjon results.
			/// </summary>
			Korreksjon,

			DagligResultat
		}

		/// <summary>
		/// -1 and the int minimum constant mark an unset employee and category.
		/// </summary>
		protected long _ansattNr = -1;
		protected long _externalEmployeeId;
		protected long _jobbNr;
		protected DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		protected int _kategoriNr = PublicConstants.INT_MINVALUE_FOR_WINTID;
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

		public JobResultCargoEnum ResultatType
		{
			get { return _resultatType; }
		}
	}
}
