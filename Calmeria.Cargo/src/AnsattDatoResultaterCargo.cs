/*
 * Serializable result for one employee and date holding a number of work hours as a double. Only
 * the employee-number and date setters raise IsChanged.
 */
using System;
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{

	#region Help class
	[Serializable]
	public class AnsattDatoResultaterCargo 
	{
		public AnsattDatoResultaterCargo() {}

        public AnsattDatoResultaterCargo(long ansattNr, DateTime dato, double calculatedResult)
		{
			_ansattNr = ansattNr;
			_dato = dato;
		    NumberOfWorkhours = calculatedResult;
		}

        public AnsattDatoResultaterCargo(long ansattNr, DateTime dato, DateTime dateWithHours)
		{
			_ansattNr = ansattNr;
			_dato = dato;
            // The hours come from the time-of-day part of dateWithHours. It is written as a short
            // time string, converted by DataHelper to a number with ":" as separator, and that
            // number is multiplied by 60.
            NumberOfWorkhours = GetNumberOfHoursBasedOnDate(dateWithHours);
		}

		public long AnsattNr
		{
			get { return _ansattNr; }
			set
			{
				if (_ansattNr != value)
					IsChanged = true;

				_ansattNr = value;
			}
		}
		public DateTime Dato
		{
			get { return _dato; }
			set
			{
				if (_dato != value)
					IsChanged = true;

				_dato = value;
			}
		}

        /// <summary>
        /// Plain auto-property, so changing the hours does not set IsChanged.
        /// </summary>
        public double NumberOfWorkhours { get; set; }

		// to determine if modified
		public bool IsChanged { get; set; }

		long _ansattNr = -1;
		DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        static double GetNumberOfHoursBasedOnDate(DateTime dateWithHours)
	    {
	        return DataHelper.KonverterTidString2Double100Deler(DataHelper.ConvertToShortTimeString(dateWithHours), @":")*60;
	    }

		/// <summary>
		/// Builds a result with zero hours through the double constructor. positionId is stored as
		/// the employee number.
		/// </summary>
		public static AnsattDatoResultaterCargo CreateEmpty(long positionId, DateTime date)
		{
			return new AnsattDatoResultaterCargo(positionId, date, 0);
		}
    }

    #endregion 
}
