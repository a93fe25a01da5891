/*
 * Bundles what one attendance report display needs: balance, registration, daily result and
 * correction lists, four registration times, four accumulated category and result slots, per-week
 * and per-employee values keyed by long, totals and a summary text. It only stores references
 * handed to it or created in its constructor. No member is computed from another, so the producer
 * must keep related values, such as AccumulatedHoursWeek and AccumulatedResultsWeek, consistent
 * itself. The numbered members 1 to 4 are separate fields, and nothing links them to each other.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;

namespace Calmeria.Cargo.Rapportering
{
    [Serializable]
    public class AttendanceReportDisplayCargo
    {
        /// <summary>
        /// These four list fields are the only ones the constructor fills with empty lists, so they
        /// are not null on a fresh instance unless a setter later assigns null.
        /// </summary>
        private LonnsgruppeSaldoListe _salarygroupbalanceList;
        private RegistreringsListe _registrationList;
        private DagligResultatTabellListe _dailyresultList;
        /// <summary>
        /// The registration times stay at default(DateTime) until they are set.
        /// </summary>
        private DateTime _registration1;
        private DateTime _registration2;
        private DateTime _registration3;
        private DateTime _registration4;
        
        /// <summary>
        /// Every reference field from here on starts null, so readers must check for null or rely
        /// on the producer to set it.
        /// </summary>
        private AttendanceReportResultsCargo _resultsCargo;
        private ResultatKorreksjonListe _resultcorrectionsList;
        private KategoriListe _categoryHeaderList;
        private KategoriCargo _accumulatedCategoryCargo1;
        private KategoriCargo _accumulatedCategoryCargo2;
        private KategoriCargo _accumulatedCategoryCargo3;
        private KategoriCargo _accumulatedCategoryCargo4;
        private DagligResultatTabellCargo _accumulatedResultCargo1;
        private DagligResultatTabellCargo _accumulatedResultCargo2;
        private DagligResultatTabellCargo _accumulatedResultCargo3;
        private DagligResultatTabellCargo _accumulatedResultCargo4;
        /// <summary>
        /// These dictionaries map a long key to a double. They start null and are never created
        /// here, only replaced whole through the setters.
        /// </summary>
        private Dictionary<long, double> _accumulatedResultsWeek;
        private Dictionary<long, double> _accumulatedResultsEmployee;
        private List<LonnartCargo> _lonnartListe;
        /// <summary>
        /// These plain double totals sit beside the dictionaries and are not summed from them.
        /// </summary>
        private double _ansattFerieRettTil;
        private double _accumulatedHoursWeek;
        private double _accumulatedHoursEmployee;
        private string _weekSummaryText;

        /// <summary>
        /// Creates only the four list objects, so callers can add to them directly. The
        /// dictionaries, LonnartListe, ResultsCargo, CategoryHeaderList and the numbered cargo
        /// slots are left null.
        /// </summary>
        public AttendanceReportDisplayCargo()
        {
            _salarygroupbalanceList = new LonnsgruppeSaldoListe();
            _registrationList = new RegistreringsListe();
            _dailyresultList = new DagligResultatTabellListe();
            _resultcorrectionsList = new ResultatKorreksjonListe();
        }

        public DateTime Registration1
        {
            get { return _registration1; }
            set { _registration1 = value; }
        }

        public DateTime Registration2
        {
            get { return _registration2; }
            set { _registration2 = value; }
        }

        public DateTime Registration3
        {
            get { return _registration3; }
            set { _registration3 = value; }
        }

        public DateTime Registration4
        {
            get { return _registration4; }
            set { _registration4 = value; }
        }

        public string WeekSummaryText
        {
            get { return _weekSummaryText; }
            set { _weekSummaryText = value; }
        }

        public KategoriCargo AccumulatedCategoryCargo1
        {
            get { return _accumulatedCategoryCargo1; }
            set { _accumulatedCategoryCargo1 = value; }
        }

        public KategoriCargo AccumulatedCategoryCargo2
        {
            get { return _accumulatedCategoryCargo2; }
            set { _accumulatedCategoryCargo2 = value; }
        }

        public KategoriCargo AccumulatedCategoryCargo3
        {
            get { return _accumulatedCategoryCargo3; }
            set { _accumulatedCategoryCargo3 = value; }
        }

        public KategoriCargo AccumulatedCategoryCargo4
        {
            get { return _accumulatedCategoryCargo4; }
            set { _accumulatedCategoryCargo4 = value; }
        }

        public DagligResultatTabellCargo AccumulatedResultCargo1
        {
            get { return _accumulatedResultCargo1; }
            set { _accumulatedResultCargo1 = value; }
        }

        public DagligResultatTabellCargo AccumulatedResultCargo2
        {
            get { return _accumulatedResultCargo2; }
            set { _accumulatedResultCargo2 = value; }
        }

        public DagligResultatTabellCargo AccumulatedResultCargo3
        {
            get { return _accumulatedResultCargo3; }
            set { _accumulatedResultCargo3 = value; }
        }

        public DagligResultatTabellCargo AccumulatedResultCargo4
        {
            get { return _accumulatedResultCargo4; }
            set { _accumulatedResultCargo4 = value; }
        }

        /// <summary>
        /// The getter returns the stored dictionary itself, so entries changed through it also
        /// change inside this object.
        /// </summary>
        public Dictionary<long, double> AccumulatedResultsWeek
        {
            get { return _accumulatedResultsWeek; }
            set { _accumulatedResultsWeek = value; }
        }

        public Dictionary<long, double> AccumulatedResultsEmployee
        {
            get { return _accumulatedResultsEmployee; }
            set { _accumulatedResultsEmployee = value; }
        }

        public List<LonnartCargo> LonnartListe
        {
            get { return _lonnartListe; }
            set { _lonnartListe = value; }
        }

        public double AccumulatedHoursWeek
        {
            get { return _accumulatedHoursWeek; }
            set { _accumulatedHoursWeek = value; }
        }

        public double AccumulatedHoursEmployee
        {
            get { return _accumulatedHoursEmployee; }
            set { _accumulatedHoursEmployee = value; }
        }

        public double AnsattFerieRettTil
        {
            get { return _ansattFerieRettTil; }
            set { _ansattFerieRettTil = value; }
        }

        /// <summary>
        /// The setters replace the whole list reference, so a caller still holding the old list no
        /// longer sees the list this object returns.
        /// </summary>
        public LonnsgruppeSaldoListe SalaryGroupBalanceList
        {
            get { return _salarygroupbalanceList; }
            set { _salarygroupbalanceList = value; }
        }

        public RegistreringsListe RegistrationList
        {
            get { return _registrationList; }
            set { _registrationList = value; }
        }

        public DagligResultatTabellListe DailyResultList
        {
            get { return _dailyresultList; }
            set { _dailyresultList = value; }
        }

        public ResultatKorreksjonListe ResultCorrectionsList
        {
            get { return _resultcorrectionsList; }
            set { _resultcorrectionsList = value; }
        }

        public AttendanceReportResultsCargo ResultsCargo
        {
            get { return _resultsCargo; }
            set { _resultsCargo = value; }
        }

        public KategoriListe CategoryHeaderList
        {
            get { return _categoryHeaderList; }
            set { _categoryHeaderList = value; }
        }
    }
}
