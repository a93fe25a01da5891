/*
 * Carries one absence type's number, name, work-hour-length value, day length and restriction
 * value, all fixed at construction and read through get-only properties. The parameterless
 * constructor marks the object as new and leaves every field at its default; the full constructor
 * fills all five fields and leaves IsNew false. IsChanged is the only value that can change
 * afterwards.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class AbsenceCalculationCargo : IPersistable
    {
        readonly string _absenceName;
        /// <summary>
        /// int.MinValue and DateTime.MinValue are the values these fields keep when the
        /// parameterless constructor is used, and ToString prints them as they are.
        /// </summary>
        readonly int _absenceNr = int.MinValue;
        readonly int _useWorkHourLength = int.MinValue;
        readonly DateTime _absenceLengthDay = DateTime.MinValue;
        readonly int _absenceRestrictions = int.MinValue;

        public AbsenceCalculationCargo()
        {
            IsNew = true;
        }

        public AbsenceCalculationCargo(int absenceNr, string absenceName, int useWorkHourLength, DateTime absenceLengthDay, int absenceRestrictions)
        {
            _absenceNr = absenceNr;
            _absenceName = absenceName;
            _useWorkHourLength = useWorkHourLength;
            _absenceLengthDay = absenceLengthDay;
            _absenceRestrictions = absenceRestrictions;
        }

        public bool IsChanged { get; set; }
        /// <summary>
        /// Get-only and assigned only in the parameterless constructor, so it is false for every
        /// instance built with the five values.
        /// </summary>
        public bool IsNew { get; }

        public int AbsenceNr { get { return _absenceNr; } }
        public string AbsenceName { get { return _absenceName; } }
        public int AbsenceRestrictions { get { return _absenceRestrictions; } }
        public DateTime AbsenceLenghtDay { get { return _absenceLengthDay; } }
        public int UseWorkHourLenght { get { return _useWorkHourLength; } }

        public override string ToString()
        {
            return $"{AbsenceNr} - {AbsenceName} - {UseWorkHourLenght} - {AbsenceLenghtDay} - {AbsenceRestrictions}";
        }
    }
}
