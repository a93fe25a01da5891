/*
 * Holds one clock registration: the employee, the date it counts as, its clock time and date, a
 * type code, a corrected result and an absence code. The type code is classified as an in or out
 * registration. The registration's date and clock time can be combined into one timestamp.
 */
using System;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class DagligResultatStemplingsCargo
    {
        public DagligResultatStemplingsCargo(long ansattNr, DateTime datoRegnesSom,
            DateTime time, DateTime stempDato, string stemplingType, double korrigertResultat, int stempFravaerskode)
        {
            Ansatt_nr = ansattNr;
            Dato_regnes_som = datoRegnesSom;
            Time = time;
            StempDato = stempDato;
            Stempling_type = stemplingType;
            Korrigert_resultat = korrigertResultat;
            Stemp_fravaerskode = stempFravaerskode;
        }

        /// <summary>
        /// Only type codes B1 and B4 count as in. A code that is neither in nor out, including an
        /// empty one, makes both this and IsOutRegistrering false.
        /// </summary>
        public bool IsInRegistrering
        {
            get { return Stempling_type == "B1" || Stempling_type == "B4"; }
        }

        public bool IsOutRegistrering
        {
            get { return Stempling_type == "B2" || Stempling_type == "B5"; }
        }

        /// <summary>
        /// Employee number followed directly by the counted date as yyyy-MM-dd, with no separator;
        /// employee 42 gives "42" followed by that date text.
        /// </summary>
        public string Key => Ansatt_nr + Dato_regnes_som.ToString("yyyy-MM-dd");

        public bool NoInOutRegistation => String.IsNullOrEmpty(Stempling_type);

        public long Ansatt_nr { get; set; }

        public DateTime Dato_regnes_som { get; set; }

        public DateTime Time { get; set; }

        public DateTime StempDato { get; set; }
        /// <summary>
        /// Never null despite the nullable type, since GetStempDatoTime always returns a value.
        /// </summary>
        public DateTime? StempDateTime => GetStempDatoTime();

        /// <summary>
        /// Dato for registrering + tid for registrering = Tidspunkt for registrering
        /// </summary>
        /// <returns>Tidspunkt for stempling</returns>
        private DateTime GetStempDatoTime()
        {
            // Adds only the hour, minute and second of Time, so milliseconds are dropped.
            // StempDato is not truncated, so any time it already carries is added to. For example,
            // StempDato at midnight with Time 14:30:15.500 gives 14:30:15 on that day.
            return StempDato.AddHours(Time.Hour)
                .AddMinutes(Time.Minute)
                .AddSeconds(Time.Second);
        } 
        
        public string Stempling_type { get; set; }

        public double Korrigert_resultat { get; set; }

        public int Stemp_fravaerskode { get; set; }
    }
}
