/*
 * Gathers everything a calculation needs for one employee position: registrations, planned and
 * calculated absence, daily results, extras, corrections, stamp pairs and employee data, most of
 * it in dictionaries keyed by date. The constructor keeps the references it is given, with one
 * exception: it rebuilds the calendar list from the position's own calendar entries.
 * GetCalenderAtDateTime then reads that rebuilt list to find the calendar in effect at a given
 * moment.
 */
namespace Calmeria.Cargo.Beregning
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ansatt;
    using Felles;
    using Fravaer;
    using Mps;
    using Registrering;

    [Serializable]
    public class PositionData
    {
        /// <summary>
        /// Apart from the calendar list, each argument is stored by reference with no copying, so
        /// this object and the caller share the same dictionaries and lists, and a change made
        /// through either is seen by both. The position argument must not be null, because its
        /// AnsattKalenderList is read while constructing.
        /// </summary>
        public PositionData(EmployeePositionCargoWithRelations position, Dictionary<DateTime, List<RegistreringCargo>> registreringer,
                            Dictionary<long, List<RegistrationJobCargo>> multipleJobRegistrationJobs, FravaersPlanListe planlagtFravaer,
                            Dictionary<DateTime, AnsattDatoCargo> ansattDatoListe, Dictionary<DateTime, List<DagligResultatTabellCargo>> dagligResultatListe,
                            Dictionary<DateTime, List<AnsattDatoJobbCargo>> ansattDatoJobbListe, List<AnsattAvvikCargo> ansattAvvikListe,
                            Dictionary<DateTime, AnsattAvvikKalenderCargo> ansattAvvikKalenderListe,
                            Dictionary<DateTime, List<TilleggCargo>> tilleggListe, Dictionary<DateTime, List<ResultatkorreksjonCargo>> resultatKorreksjonListe,
                            List<AnsattTilleggCargo> ansattTilleggListe, List<BeregnetFravaerCargo> fravaerListe, List<MpsCargo> mpsListeOverSendte,
                            List<StempParCargo> stempParListe, List<StempParResultatCargo> stempParResultatListe, long? fastJobb, EmployeeCargo employee,
                            AnsattDataCargo employeeData, bool isOnline)
        {
            Position = position;
            Registreringer = registreringer;
            MultipleJobRegistrationJobs = multipleJobRegistrationJobs;
            PlanlagtFravaer = planlagtFravaer;
            AnsattDatoListe = ansattDatoListe;
            AnsattDatoListe = ansattDatoListe;
            DagligResultatListe = dagligResultatListe;
            AnsattDatoJobbListe = ansattDatoJobbListe;
            // Creates a new list of new AnsattKalenderCargo objects, sorted ascending by Third,
            // from the First, Second and Third of each position entry, with an empty string as the
            // fourth argument. Edits to this list do not reach position.AnsattKalenderList. An
            // empty source gives an empty list, and GetCalenderAtDateTime then returns null.
            AnsattKalenderList = position.AnsattKalenderList.OrderBy(x => x.Third).Select(x => new AnsattKalenderCargo(x.First, x.Second, x.Third, string.Empty)).ToList();
            AnsattAvvikListe = ansattAvvikListe;
            AnsattAvvikKalenderListe = ansattAvvikKalenderListe;
            TilleggListe = tilleggListe;
            FastJobb = fastJobb;
            ResultatKorreksjonListe = resultatKorreksjonListe;
            Employee = employee;
            AnsattTilleggListe = ansattTilleggListe;
            FravaerListe = fravaerListe;
            MpsListeOverSendte = mpsListeOverSendte;
            EmployeeData = employeeData;
            StempParListe = stempParListe;
            StempParResultatListe = stempParResultatListe;
            IsOnline = isOnline;
        }

        public Dictionary<DateTime, List<RegistreringCargo>> Registreringer { get; set; }
        public Dictionary<long, List<RegistrationJobCargo>> MultipleJobRegistrationJobs { get; set; }
        public Dictionary<DateTime, AnsattDatoCargo> AnsattDatoListe { get; set; }
        public Dictionary<DateTime, List<DagligResultatTabellCargo>> DagligResultatListe { get; set; }
        public FravaersPlanListe PlanlagtFravaer { get; set; }
        public Dictionary<DateTime, List<AnsattDatoJobbCargo>> AnsattDatoJobbListe { get; set; }
        public List<AnsattKalenderCargo> AnsattKalenderList { get; set; }
        public EmployeePositionCargoWithRelations Position { get; set; }
        public List<AnsattAvvikCargo> AnsattAvvikListe { get; set; }
        public Dictionary<DateTime, AnsattAvvikKalenderCargo> AnsattAvvikKalenderListe { get; set; }
        public Dictionary<DateTime, List<TilleggCargo>> TilleggListe { get; set; }
        public Dictionary<DateTime, List<ResultatkorreksjonCargo>> ResultatKorreksjonListe { get; set; }
        public List<AnsattTilleggCargo> AnsattTilleggListe { get; set; }
        public List<BeregnetFravaerCargo> FravaerListe { get; set; }
        public List<MpsCargo> MpsListeOverSendte { get; set; }
        public List<StempParCargo> StempParListe { get; set; }
        public List<StempParResultatCargo> StempParResultatListe { get; set; }
        public long? FastJobb { get; set; }
        public EmployeeCargo Employee { get; set; }
        public AnsattDataCargo EmployeeData { get; set; }
        public bool IsOnline { get; set; }

        /// <summary>
        /// Returns the calender, that is of record at the given time.
        /// If there are multiple calenders at the given time,
        /// the calender with the latest start date will be returned.
        /// </summary>
        /// <param name="when"></param>
        /// <returns></returns>
        public AnsattKalenderCargo GetCalenderAtDateTime(DateTime when)
        {
            // Sorts newest start first on every call, then takes the first calendar whose
            // KalenderFraDato is not after when. With calendars starting 1 Jan and 1 Mar, 15 Feb
            // gives the 1 Jan calendar and exactly 1 Mar gives the 1 Mar one, since the bound is
            // inclusive. A time before every start gives null. OrderByDescending is stable, so for
            // equal start dates the entry earlier in the list wins.
            return AnsattKalenderList.OrderByDescending(x => x.KalenderFraDato).FirstOrDefault(x => x.KalenderFraDato <= when);
        }
    }
}
