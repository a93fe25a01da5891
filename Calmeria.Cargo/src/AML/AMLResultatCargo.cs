/*
 * A serializable result record holding an employee's identifiers and names, a date and week
 * number, and many numeric totals and exceeded amounts. It also holds references to a
 * KalenderCargo and an AMLSetupCargo, several bool flags and a counter. The three constructors
 * fill different subsets of these values, and only the full one derives SkjemaArbLengde, by
 * converting a DateTime through two DataHelper calls. Everything not set by a constructor keeps
 * its initializer default until a caller assigns it.
 */
using System;
using Calmeria.Cargo.Kalender;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.AML
{
    [Serializable]
    public class AmlResultatCargo
    {
        /// <summary>
        /// Fields start at -1, long.MinValue, int.MinValue or double.MinValue rather than 0. A
        /// value that no constructor or caller assigned can be told apart from a computed 0 by
        /// comparing with that default.
        /// </summary>
        public long AnsattNr { get; set; } = -1;
        public string AnsattNavn { get; set; }
        public DateTime Dato { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public string DatoNavn { get; set; }
        public long AvdelingNr { get; set; } = long.MinValue;
        public string AvdelingNavn { get; set; }
        public int UkeNr { get; set; } = int.MinValue;
        public double KorrigertResultat { get; set; } = double.MinValue;
        public double OtTimer { get; set; } = double.MinValue;
        public double ResultatUke { get; set; } = double.MinValue;
        public double RestingTimeBetweenRegistrations { get; set; } = double.MinValue;

        /// <summary>
        /// Double with represents 100 parts of an hour. Example: 5 hours = 5.00, 5 hours 30 minutes = 5.50.
        /// </summary>
        public double SkjemaArbLengde { get; }

        public double ResultatSkiftSyklus { get; set; } = double.MinValue;
        public double ResultatTotalt { get; set; } = double.MinValue;
        public double ResultatSiste4Uker { get; set; } = double.MinValue;
        public double ResultatSisteXUker { get; set; } = double.MinValue;
        public double OtUke { get; set; } = double.MinValue;
        public double OtSkiftSyklus { get; set; } = double.MinValue;
        public double OtTotalt { get; set; } = double.MinValue;
        public double OtSiste4Uker { get; set; } = double.MinValue;
        public double SnittPrUke { get; set; } = double.MinValue;
        public double OverskredetDag { get; set; } = double.MinValue;
        public double OverskredetUke { get; set; } = double.MinValue;
        public double OverskredetSkiftSyklus { get; set; } = double.MinValue;
        public double OverskredetTotalt { get; set; } = double.MinValue;
        public double OverskredetSiste4Uker { get; set; } = double.MinValue;
        public string Overskredet { get; set; }
        public int UkeDagNr { get; set; } = int.MinValue;

        /// <summary>
        /// Set by callers after construction; no constructor assigns these references, the flags or
        /// TellerDagerForOppsett.
        /// </summary>
        public KalenderCargo KalenderCargo { get; set; }
        public AMLSetupCargo AmlOppsettCargo { get; set; }
        public bool TellOppUke { get; set; }
        public bool TellOppAnsatt { get; set; }
        public bool TellOppSkiftSyklus { get; set; }
        public bool VisAnsattNavn { get; set; }
        public bool VisAvdelingNavn { get; set; }
        public int TellerDagerForOppsett { get; set; }
        public int EmployeeId { get; set; }

        public AmlResultatCargo()
        { }

        /// <summary>
        /// Takes the schedule length as a DateTime and converts it once into SkjemaArbLengde. This
        /// is the only place that get-only property is set, so the other two constructors leave it
        /// at 0. RestingTimeBetweenRegistrations, Overskredet, UkeDagNr and the reference and flag
        /// properties are not parameters and keep their defaults.
        /// </summary>
        public AmlResultatCargo(long ansattNr, string ansattNavn, DateTime dato, string datoNavn, long avdelingNr, string avdelingNavn,
            int ukeNr, double korrigertResultat, DateTime skjemaArbLengde, double otTimer, double resultatUke,
            double resultatSkiftSyklus, double resultatTotalt, double resultatSiste4Uker, double resultatSisteXUker, double otUke,
            double otSkiftSyklus, double otTotalt, double otSiste4Uker, double snittPrUke, double overskredetDag, double overskredetUke,
            double overskredetSkiftSyklus, double overskredetTotalt, double overskredetSiste4Uker, int employeeId)
        {
            AnsattNr = ansattNr;
            AnsattNavn = ansattNavn;
            Dato = dato;
            DatoNavn = datoNavn;
            AvdelingNr = avdelingNr;
            AvdelingNavn = avdelingNavn;
            UkeNr = ukeNr;
            KorrigertResultat = korrigertResultat;
            // If the short time string of the argument is 07:30, the result is 7.50, in the
            // hundredths-of-an-hour form documented on SkjemaArbLengde.
            SkjemaArbLengde = GetWorkHoursFromSkjemaArbLengde(skjemaArbLengde);
            OtTimer = otTimer;
            ResultatUke = resultatUke;
            ResultatSkiftSyklus = resultatSkiftSyklus;
            ResultatTotalt = resultatTotalt;
            ResultatSiste4Uker = resultatSiste4Uker;
            ResultatSisteXUker = resultatSisteXUker;
            OtUke = otUke;
            OtSkiftSyklus = otSkiftSyklus;
            OtTotalt = otTotalt;
            OtSiste4Uker = otSiste4Uker;
            SnittPrUke = snittPrUke;
            OverskredetDag = overskredetDag;
            OverskredetUke = overskredetUke;
            OverskredetSkiftSyklus = overskredetSkiftSyklus;
            OverskredetTotalt = overskredetTotalt;
            OverskredetSiste4Uker = overskredetSiste4Uker;
            EmployeeId = employeeId;
        }

        /// <summary>
        /// Constructor that sets all double values to 0 and sets employee name
        /// </summary>
        public AmlResultatCargo(DateTime dato, string datoNavn, int ukeNr, int employeeId, string ansattNavn)
        {
            // Only the date, week number, employee id and name are set here. AnsattNr stays -1,
            // AvdelingNr and UkeDagNr stay at their MinValue defaults and
            // RestingTimeBetweenRegistrations keeps double.MinValue, while the listed totals are
            // reset to 0.
            Dato = dato;
            DatoNavn = datoNavn;
            UkeNr = ukeNr;
            KorrigertResultat = 0;
            OtTimer = 0;
            ResultatUke = 0;
            ResultatSkiftSyklus = 0;
            ResultatTotalt = 0;
            ResultatSiste4Uker = 0;
            ResultatSisteXUker = 0;
            OtUke = 0;
            OtSkiftSyklus = 0;
            OtTotalt = 0;
            OtSiste4Uker = 0;
            SnittPrUke = 0;
            OverskredetDag = 0;
            OverskredetUke = 0;
            OverskredetSkiftSyklus = 0;
            OverskredetTotalt = 0;
            OverskredetSiste4Uker = 0;
            EmployeeId = employeeId;
            AnsattNavn = ansattNavn;
        }

        /// <summary>
        /// Formats the DateTime with ConvertToShortTimeString, then passes that text with ':' as
        /// separator to KonverterTidString2Double100Deler.
        /// </summary>
        private static double GetWorkHoursFromSkjemaArbLengde(DateTime theDate)
        {
            return DataHelper.KonverterTidString2Double100Deler(DataHelper.ConvertToShortTimeString(theDate), ":");
        }
    }
}
