/*
 * Gathers what one employee's daily overview needs for a single date: ids, Navn, Avdeling, Status,
 * the StemplingBarListe bars plus a Skjema bar, the daily result, AnsattType, FastJobb, five
 * Pfield strings, published and substituted shifts, and active job data. Values arrive through the
 * long constructor or the setters. The only logic is two shift flags and ToString. Several fields
 * start with non-default values, and the empty and long constructors leave different starting
 * states.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.ShiftPlan;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Resepsjon
{
    [Serializable]
    public class DagligAnsattOversiktCargo
    {
        public DagligAnsattOversiktCargo()
        {
        }

        /// <summary>
        /// Copies each argument straight into its field or property, and assignedToUser is true
        /// when omitted. It leaves EmployeeId, TillatVedlikehold, ActiveJobData, FirstName,
        /// LastName, ExternalEmployeeId, PositionsDepartmentId, IsUnassignedShift, HasStaffing and
        /// DeptInfoTooltip alone, so those keep their initial values.
        /// </summary>
        public DagligAnsattOversiktCargo(long ansattNr, string status, List<DagligStemplingBarCargo> liste, string navn,
                                         int avdeling, DateTime dato, DagligStemplingBarCargo skjema,
                                         DagligResultatCargo dagligResultat, AnsattTypeEnum ansattType, int fastJobb,
                                         PublishedShiftCargo publishedShift,PublishedShiftCargo substitutedShift, string pfield1, string pfield2, string pfield3, string pfield4, string pfield5,
                                         bool assignedToUser = true)
        {
            _ansattNr = ansattNr;
            _status = status;
            _stemplingBarListe = liste;
            _navn = navn;
            _avdeling = avdeling;
            _dato = dato;
            _skjema = skjema;
            _dagligresultat = dagligResultat;
            _ansattType = ansattType;
            _fastJobb = fastJobb;
            PublishedShift = publishedShift;
            SubstitutedShift = substitutedShift;
            _pfield1 = pfield1;
            _pfield2 = pfield2;
            _pfield3 = pfield3;
            _pfield4 = pfield4;
            _pfield5 = pfield5;
            _assignedToUser = assignedToUser;
        }

        #region private members
        private long _ansattNr;
        private string _status;
        /// <summary>
        /// Until Dato is set, it holds whatever PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
        /// returned when the object was created; the long constructor overwrites it.
        /// </summary>
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private List<DagligStemplingBarCargo> _stemplingBarListe;
        private DagligStemplingBarCargo _skjema;
        private string _navn;
        private int _avdeling;
        private int _fastJobb;
        private DagligResultatCargo _dagligresultat;
        private AnsattTypeEnum _ansattType;
        private string _pfield1;
        private string _pfield2;
        private string _pfield3;
        private string _pfield4;
        private string _pfield5;
        /// <summary>
        /// Starts true, and nothing in this class changes it; only the TillatVedlikehold setter
        /// can.
        /// </summary>
        private bool _tillatVedlikehold = true;
        /// <summary>
        /// The empty constructor leaves this false, while the long constructor defaults it to true,
        /// so the two ways of building an instance disagree on AssignedToUser.
        /// </summary>
        private bool _assignedToUser;
        private ActiveJobData _activeJobData;
        /// <summary>
        /// EmployeeId reads Int32.MinValue until its setter runs, since neither constructor assigns
        /// it. It is separate from AnsattNr and ExternalEmployeeId.
        /// </summary>
        private int _employeeId = Int32.MinValue;
        #endregion

        public long AnsattNr
        {
            get { return _ansattNr; }
            set { _ansattNr = value; }
        }

        public int EmployeeId
        {
            get { return _employeeId; }
            set { _employeeId = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public DateTime Dato
        {
            get { return _dato; }
            set { _dato = value; }
        }

        public string Navn
        {
            get { return _navn; }
            set { _navn = value; }
        }

        public int Avdeling
        {
            get { return _avdeling; }
            set { _avdeling = value; }
        }

        public int FastJobb
        {
            get { return _fastJobb; }
            set { _fastJobb = value; }
        }

        /// <summary>
        /// The getter and setter hand over the same List instance, so changes made through any
        /// other reference to it show up here.
        /// </summary>
        public List<DagligStemplingBarCargo> StemplingBarListe
        {
            get { return _stemplingBarListe; }
            set { _stemplingBarListe = value; }
        }

        public DagligStemplingBarCargo Skjema
        {
            get { return _skjema; }
            set { _skjema = value; }
        }

        public DagligResultatCargo DagligResultat
        {
            get { return _dagligresultat; }
            set { _dagligresultat = value; }
        }

        public AnsattTypeEnum AnsattType
        {
            get { return _ansattType; }
            set { _ansattType = value; }
        }

        public bool TillatVedlikehold
        {
            get { return _tillatVedlikehold; }
            set { _tillatVedlikehold = value; }
        }

        public string Pfield1
        {
            get { return _pfield1; }
            set { _pfield1 = value; }
        }

        public string Pfield2
        {
            get { return _pfield2; }
            set { _pfield2 = value; }
        }

        public string Pfield3
        {
            get { return _pfield3; }
            set { _pfield3 = value; }
        }

        public string Pfield4
        {
            get { return _pfield4; }
            set { _pfield4 = value; }
        }

        public string Pfield5
        {
            get { return _pfield5; }
            set { _pfield5 = value; }
        }

        public PublishedShiftCargo PublishedShift { get; set; }

        /// <summary>
        /// True only when a published shift is attached and its IsApproved is false. A null
        /// PublishedShift gives false instead of throwing.
        /// </summary>
        public bool HasPendingPublishedShift
        {
            get { return PublishedShift != null && !PublishedShift.IsApproved; }
        }

        public PublishedShiftCargo SubstitutedShift { get; set; }

        /// <summary>
        /// True for any attached substituted shift, whatever its approval state; unlike
        /// HasPendingPublishedShift it never reads IsApproved.
        /// </summary>
        public bool HasSubstitutedShift
        {
            get { return SubstitutedShift != null; }
        }

        public bool AssignedToUser
        {
            get { return _assignedToUser; }
            set { _assignedToUser = value; }
        }

        public ActiveJobData ActiveJobData
        {
            get { return _activeJobData; }
            set { _activeJobData = value; }
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public long ExternalEmployeeId { get; set; }

        public int PositionsDepartmentId { get; set; }

        public bool IsUnassignedShift { get; set; }

        public bool HasStaffing { get; set; }

        public string DeptInfoTooltip { get; set; }

        /// <summary>
        /// Returns Navn as is, so it yields null when no name was supplied.
        /// </summary>
        public override string ToString()
        {
            return Navn;
        }

        /// <summary>
        /// Declaration order makes Egen 0, Innleid 1, Ukjent 2 and Utleid 3, so Egen is the
        /// AnsattType of an instance built with the empty constructor.
        /// </summary>
        public enum AnsattTypeEnum
        {
            Egen,
            Innleid,
            Ukjent,
            Utleid
        }
    }
}
