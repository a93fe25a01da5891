/*
 * Bundles one registration with its absence-code and overtime-code data, and gives the
 * registration's counted time as minutes from midnight of the registration date. The constructor
 * creates empty instances of all three parts, so none of them starts as null.
 */
using System;
using Calmeria.Cargo;
using Calmeria.Cargo.Grunndata;

namespace Calculator
{
    [Serializable]
    public class BerStemplingerRad
    {
        private const int MinutesPerDay = 24 * 60;

        public BerStemplingerRad()
        {
            StemplingsData = new RegistreringCargo();
            FravKodeInfo = new FravaerskodeCargo();
            OtKodeInfo = new OvertidsKodeCargo();
        }

        public RegistreringCargo StemplingsData { get; set; }
        public FravaerskodeCargo FravKodeInfo { get; set; }
        public OvertidsKodeCargo OtKodeInfo { get; set; }
        /// <summary>
        /// A counted time on an earlier date goes negative, and one on a later date goes past 1440.
        /// Example: Dato is day D and the counted time is 23:30 on day D−1, which gives 1410 − 1440
        /// = −30.
        /// </summary>
        public int AntallMinutterEtter00 
        {
            get
            {
                var min = (int)StemplingsData.RegistrationTimeCountedAs.TimeOfDay.TotalMinutes;
                if (StemplingsData.RegistrationTimeCountedAs.Date < StemplingsData.Dato)
                    return min - MinutesPerDay;
                if (StemplingsData.RegistrationTimeCountedAs.Date > StemplingsData.Dato)
                    return min + MinutesPerDay;
                return min;
            }
        }
    }
}
