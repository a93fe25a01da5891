/*
 * Serializable carrier of an employee number and two date-time values, built either empty and
 * filled through its setters, or filled at once by the three-argument constructor.
 */
using System;

namespace Calmeria.Cargo.Integration
{
    [Serializable]
    public class AbsenceCalculationCargo
    {
        public AbsenceCalculationCargo()
        {
        }

        public AbsenceCalculationCargo(long ansattNr, DateTime dato, DateTime workDateAndHours)
        {
            _ansattNr = ansattNr;
            _dato = dato;
            _workDateAndHours = workDateAndHours;
        }

        /// <summary>
        /// -1 is the default employee number, and the parameterless constructor keeps it.
        /// </summary>
        private long _ansattNr = -1;
        /// <summary>
        /// Both dates start at the shared minimum from PublicConstants, not at DateTime.MinValue.
        /// </summary>
        private DateTime _dato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _workDateAndHours = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        public long EmployeeID
        {
            get { return _ansattNr; }
            set { _ansattNr = value; }
        }
        public DateTime Dato
        {
            get { return _dato; }
            set { _dato = value; }
        }
        public DateTime WorkDateAndHours
        {
            get { return _workDateAndHours; }
            set { _workDateAndHours = value; }
        }
    }
}
