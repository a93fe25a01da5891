/*
 * Groups one employee's identity and department with the calendar lists shown in an employee
 * overview: absence, sick absence, loans, approved manager days and a calculation-form calendar.
 * Identity values are fixed at construction. Every list is created empty at the same time and
 * exposed read-only, so callers fill the same instances in place rather than replacing them.
 */
using System;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Godkjenning;
using Calmeria.Cargo.Utlaan;
using System.Collections.Generic;

namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// <c>AnsattOversiktCargo</c> is a cargo used to set the employee's list.
    /// </summary>
    [Serializable]
    public class AnsattOversiktCargo
    {
        private readonly long _ansattNr;
        private readonly int _avdelingNr;
        private readonly AnsattTypeEnum _ansattType;

        /// <summary>
        /// Egen is 0, so it is the value an unset AnsattTypeEnum takes.
        /// </summary>
        public enum AnsattTypeEnum { Egen = 0, Innleid = 1 }

        /// <summary>
        /// Only the five-argument constructor sets this; otherwise it stays 0.
        /// </summary>
        private readonly int _defaultJobSelection;
        private readonly int _employeeId;
        /// <summary>
        /// Created once per object; the property hands out this instance, never a copy.
        /// </summary>
        private readonly DatoCargoListe<int, string> _beregningsskjemaKalender = new DatoCargoListe<int, string>();
        private readonly KalenderTekstCargoListe<string> _fravaerListe = new KalenderTekstCargoListe<string>();
        private readonly KalenderTekstCargoListe<string> _sykeFravaerListe = new KalenderTekstCargoListe<string>();
        private readonly KalenderTekstCargoListe<UtlaanCargo> _utlaanListe = new KalenderTekstCargoListe<UtlaanCargo>();
        private readonly List<ManagerApprovalDaysCargo> _approvedList = new List<ManagerApprovalDaysCargo>();

        /// <summary>
        /// Leaves DefaultJobSelection at 0.
        /// </summary>
        public AnsattOversiktCargo(int employeeId, long ansattNr, int avdelingNr, AnsattTypeEnum ansattType)
        {
            _employeeId = employeeId;
            _ansattNr = ansattNr;
            _avdelingNr = avdelingNr;
            _ansattType = ansattType;
        }

        public AnsattOversiktCargo(int employeeId, long ansattNr, int avdelingNr, AnsattTypeEnum ansattType, int defaultJobSelection)
        {
            _employeeId = employeeId;
            _ansattNr = ansattNr;
            _avdelingNr = avdelingNr;
            _ansattType = ansattType;
            _defaultJobSelection = defaultJobSelection;
        }

        /// <summary>
        /// Getter only: callers can add to or clear the list but cannot swap it for another.
        /// </summary>
        public List<ManagerApprovalDaysCargo> ApprovedList { get { return _approvedList; } }

        public KalenderTekstCargoListe<string> FravaerListe { get { return _fravaerListe; } }

        public KalenderTekstCargoListe<UtlaanCargo> UtlaanListe { get { return _utlaanListe; } }

        public int EmployeeId { get { return _employeeId; } }

        public long AnsattNr { get { return _ansattNr; } }

        public int AvdelingNr { get { return _avdelingNr; } }

        public KalenderTekstCargoListe<string> SykeFravaerListe { get { return _sykeFravaerListe; } }

        public AnsattTypeEnum AnsattType { get { return _ansattType; } }

        public int DefaultJobSelection { get { return _defaultJobSelection; } }

        public DatoCargoListe<int, string> BeregningsskjemaKalender { get { return _beregningsskjemaKalender; } }
    }
}
