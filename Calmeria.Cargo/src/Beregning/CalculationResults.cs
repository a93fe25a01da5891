using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Calmeria.Cargo.Mps;
using Calmeria.Cargo.Registrering;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// Contains the finished calculation process data, which can consist
    /// of the following types of data:
    /// <para>
    /// -Calculation results:<para>
    /// =HourlistRecords<para>
    /// =JobbTyperesultater<para>
    /// -Calculated punches:<para>
    /// =StempParResultater<para>
    /// -Actions cargos<para>
    /// -And a number of other results<para>
    /// =Timeschema<para>
    /// =Location<para>
    /// =Speed<para>
    /// =ElementBreakRelationer
    /// </para>
    /// </summary>
    [Serializable]
    public class CalculationResults
    {
        /// <summary>
        /// The position id is the same as employee id on the current date.
        /// </summary>
        public long PositionId { get; }

        /// <summary>
        /// The date the calculation was preformed to produce these results.
        /// </summary>
        public DateTime Date { get; }

        /// <summary>
        /// Must be deemed important as it discloses whether or not the calculation
        /// results are trustworthy. For example missing required information will result
        /// in the calculation not being concluded.
        /// </summary>
        public bool AbortedDueToMissingScheme { get; set; }

        /// <summary>
        /// Calculation results typically contain the hourlistRecords, as well as regular hourlists,
        /// and jobtype results.
        /// </summary>
        public List<DagligResultatTabellCargo> DagligResultat { get; set; } = new List<DagligResultatTabellCargo>();

        /// <summary>
        /// Contains the stemppars (either versions for gui, online or true database
        /// equivalent pars, and shortpars, summarizing all pars.
        /// </summary>
        public List<StempParCargo> StemplingsPar { get; set; } = new List<StempParCargo>();

        /// <summary>
        /// Results calculated for the punch pairs.
        /// </summary>
        public List<StempParResultatCargo> StemplingsParResultater { get; set; } = new List<StempParResultatCargo>();

        /// <summary>
        /// Calculated data per jobname; can be used to inspect the detailed
        /// result for each job.
        /// </summary>
        public List<AnsattDatoCargo> AnsattDatoListe { get; set; } = new List<AnsattDatoCargo>();

        /// <summary>
        /// Calculated data per jobnumber; can be used to inspect the detailed
        /// result for each job.
        /// </summary>
        public List<AnsattDatoJobbCargo> AnsattDatoJobbListe { get; set; } = new List<AnsattDatoJobbCargo>();

        /// <summary>
        /// A list of the remarks calculated from calculation element that uses this
        /// feature. As an example, the calculation form may be setup to add a remark
        /// (either fixed or locked) if a person is, say, registered with an absence code
        /// that corresponds to some exam the person has taken.
        /// </summary>
        public List<TilleggCargo> Tillegg { get; set; } = new List<TilleggCargo>();

        /// <summary>
        /// Contains the user entered punches for this calculation. Users can enter
        /// up to 8 punches per pr worked day.
        /// </summary>
        public List<IRegistrering> Stemplinger { get; set; } = new List<IRegistrering>();

        /// <summary>
        /// Contains all actions that occured during the calculation proces. The actions
        /// describes how to handle the given punch.
        /// </summary>
        public List<ICalculationAction> Actions { get; set; } = new List<ICalculationAction>();

        /// <summary>
        /// Current position entries for us. Using the coordinates that were entered
        /// punches can be associated with a given location.
        /// </summary>
        public List<MpsCargo> MpsEntries { get; set; } = new List<MpsCargo>();

        /// <summary>
        /// Yet to be implemented - would be use by the Mobile application to inform
        /// the user what online services are available for this calculation.
        /// </summary>
        public string OnlineResponse { get; set; } = "not implemented yet.";

        /// <summary>
        /// Contains delerUttaks which are based on davairDeler, extra time inserted based
        /// upon non-absence leaves, such as regular leaves, sickness benefits etc.
        /// </summary>
        public List<TilleggCargo> DelerUttak { get; set; } = new List<TilleggCargo>();

        /// <summary>
        /// This contains information from the 51 calculation type, if this was rescheduled
        /// for the pr. identified person/employee.
        /// </summary>
        public List<AnsattPlanlagtFravaerCargo> PlannedAbsences { get; set; } = new List<AnsattPlanlagtFravaerCargo>();

        /// <summary>
        /// PositionId and Date are get-only, so they are fixed for the lifetime of the result.
        /// Every list starts empty, not null.
        /// </summary>
        public CalculationResults(long positionId, DateTime date)
        {
            PositionId = positionId;
            Date = date;
        }
    }
}
