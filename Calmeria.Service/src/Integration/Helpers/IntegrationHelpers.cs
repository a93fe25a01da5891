/*
 * Converts absence, schedule and time-registration cargoes into flat transfer objects. Each
 * employee's corrected daily results are paired with that employee's zero-result rows on the same
 * accounting date to find the earliest and latest registered time, giving HistoricAbsenceCargo
 * rows sorted by employee and date. Those rows can then be turned into RegistrationAbsenceCargo,
 * with the MinValue result and times mapped to 0 and null. The other static methods copy calendar,
 * schema and planned-absence cargoes one for one into arrays of the nested classes, deriving
 * Specified flags from sentinel values. The trace logger is the only shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Fravaer;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Helpers
{
    public class IntegrationHelpers
    {
        /// <summary>
        /// One employee's schema number on one calendar date, as filled by GetSchemaDayInfo.
        /// </summary>
        public class SchemaOnDay
        {
            public long EmployeeId { get; set; }
            public DateTime Date { get; set; }
            public int SchemaId { get; set; }

            public SchemaOnDay()
            {
            }

            public SchemaOnDay(long employeeId, DateTime date, int schemaId)
            {
                EmployeeId = employeeId;
                Date = date;
                SchemaId = schemaId;
            }
        }

        /// <summary>
        /// Each time here pairs with a Specified flag. GetSchemaList clears a flag when its time
        /// equals the DATETIME_MINVALUE_FOR_WINTID() value, so consumers should check the flag
        /// before using the time.
        /// </summary>
        public class SchemaList
        {
            public int SchemaId { get; set; }
            public string SchemaName { get; set; }
            public string SchemaNameShort { get; set; }
            public double Workhours { get; set; }
            public DateTime AbsenceTimeStart { get; set; }
            public bool AbsenceTimeStartSpecified { get; set; }
            public DateTime AbsenceTimeEnd { get; set; }
            public bool AbsenceTimeEndSpecified { get; set; }
            public DateTime CoreTimeStart { get; set; }
            public bool CoreTimeStartSpecified { get; set; }
            public DateTime CoreTimeEnd { get; set; }
            public bool CoreTimeEndSpecified { get; set; }

            public SchemaList()
            {
            }

            public SchemaList(int schemaId, string schemaName, string schemaNameShort, double workhours, DateTime absenceTimeStart,
                bool absenceTimeStartSpecified, DateTime absenceTimeEnd, bool absenceTimeEndSpecified, DateTime coreTimeStart,
                bool coreTimeStartSpecified, DateTime coreTimeEnd, bool coreTimeEndSpecified)
            {
                SchemaId = schemaId;
                SchemaName = schemaName;
                SchemaNameShort = schemaNameShort;
                Workhours = workhours;
                AbsenceTimeStart = absenceTimeStart;
                AbsenceTimeStartSpecified = absenceTimeStartSpecified;
                AbsenceTimeEnd = absenceTimeEnd;
                AbsenceTimeEndSpecified = absenceTimeEndSpecified;
                CoreTimeStart = coreTimeStart;
                CoreTimeStartSpecified = coreTimeStartSpecified;
                CoreTimeEnd = coreTimeEnd;
                CoreTimeEndSpecified = coreTimeEndSpecified;
            }
        }

        /// <summary>
        /// GetPlannedAbsences sets PercentSpecified to false exactly when the percent is zero.
        /// </summary>
        public class AbsenceSchedule
        {
            public long EmployeeId { get; set; }
            public int AbsenceCode { get; set; }
            public double Percent { get; set; }
            public bool PercentSpecified { get; set; }
            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }

            public AbsenceSchedule()
            {
            }

            public AbsenceSchedule(long employeeId, int absenceCode, double percent,  bool percentSpecified, DateTime fromDate, DateTime toDate)
            {
                EmployeeId = employeeId;
                AbsenceCode = absenceCode;
                Percent = percent;
                PercentSpecified = percentSpecified;
                FromDate = fromDate;
                ToDate = toDate;
            }
        }

        /// <summary>
        /// In and out registrations are nullable here, while SortAndMatchHistoricAbsence leaves
        /// DateTime.MinValue in HistoricAbsenceCargo for a missing time; the conversion method maps
        /// one form to the other.
        /// </summary>
        public class RegistrationAbsenceCargo
        {
            public long EmployeeId { get; set; }
            public DateTime Date { get; set; }
            public DateTime? InRegistration { get; set; }
            public DateTime? OutRegistration { get; set; }
            public int AbsenceCode { get; set; }
            public double AbsenceResult { get; set; }

            public RegistrationAbsenceCargo()
            {
            }

            public RegistrationAbsenceCargo(long employeeId, DateTime date, int absenceCode, double absenceResult, DateTime? inregistration, DateTime? outregistration)
            {
                EmployeeId = employeeId;
                Date = date;
                AbsenceCode = absenceCode;
                AbsenceResult = absenceResult;
                InRegistration = inregistration;
                OutRegistration = outregistration;
            }
        }

        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(IntegrationHelpers));

        /// <summary>
        /// employeeIdList decides which employees appear and how often: an id listed twice yields
        /// its rows twice, and rows for unlisted employees are ignored. absenceList is scanned
        /// again for each employee.
        /// </summary>
        public static List<HistoricAbsenceCargo> SortAndMatchHistoricAbsence(List<DagligResultatStemplingsCargo> absenceList, List<long> employeeIdList)
        {
            _log.TraceEntry(new object[] {absenceList, employeeIdList});

            List<HistoricAbsenceCargo> resultList = new List<HistoricAbsenceCargo>();

            // Verified rows are this employee's rows whose Korrigert_resultat is not the
            // Double.MinValue marker. Scheduled rows are this employee's rows with a zero result
            // on a date that has a verified row. The join emits a scheduled row once per verified
            // row on its date, so duplicates only repeat times and leave the min and max
            // unchanged.
            foreach(long empId in employeeIdList)
            {
                // Verified absence
                List<DagligResultatStemplingsCargo> historicalVerifiedAbsenceList =
                    new List<DagligResultatStemplingsCargo>(absenceList.Where(x => x.Korrigert_resultat.IsEqualToWithinTolerance(Double.MinValue) == false && x.Ansatt_nr == empId));

                // Scheduled absence
                List<DagligResultatStemplingsCargo> historicalScheduledAbsenceList =
                    historicalVerifiedAbsenceList
                        .Join(absenceList, a => a.Dato_regnes_som, r => r.Dato_regnes_som,
                            (a, r) => new {a, r}).Where(a => (a.r.Ansatt_nr == a.a.Ansatt_nr) && (a.r.Korrigert_resultat.IsEqualToWithinTolerance(0)))
                        .Select(a => a.r)
                        .ToList();

                // Each verified row yields exactly one HistoricAbsenceCargo, even when no code,
                // result or time is found.
                foreach (DagligResultatStemplingsCargo absenceResultCargo in historicalVerifiedAbsenceList)
                {
                    // In, Out and count hours
                    DateTime inRegistration = DateTime.MinValue;
                    // The MinValue markers in these locals mean "not found" and are carried into
                    // the result; the conversion method later turns the result and times into 0
                    // and null but copies the code unchanged.
                    DateTime outRegistration = DateTime.MinValue;
                    long employeeId = empId;
                    int fravaersKode = Int32.MinValue;
                    double resultat = Double.MinValue;
                    DateTime date = DateTime.MinValue;

                    // Code and result are taken only together, and only when the code is nonzero
                    // and the result exceeds 0.001. A row with code 5 and result 0.0005, or with
                    // code 0 and result 7.5, keeps both markers.
                    if (absenceResultCargo.Stemp_fravaerskode != 0 && absenceResultCargo.Korrigert_resultat > 0.001)
                    {
                        fravaersKode = absenceResultCargo.Stemp_fravaerskode;
                        resultat = absenceResultCargo.Korrigert_resultat;
                    }

                    // Across the scheduled rows on this accounting date, the earliest non-MinValue
                    // Time becomes inRegistration and the latest becomes outRegistration. For
                    // example, rows at 07:55, 12:00 and 16:10 give in 07:55 and out 16:10, and a
                    // single row gives the same time for both.
                    foreach (DagligResultatStemplingsCargo innUtCargo in historicalScheduledAbsenceList.Where(x => x.Dato_regnes_som == absenceResultCargo.Dato_regnes_som).ToList())
                    {
                        if (innUtCargo.Time != DateTime.MinValue)
                        {
                            if (inRegistration == DateTime.MinValue)
                            {
                                inRegistration = innUtCargo.Time;
                            }
                            else if (inRegistration > innUtCargo.Time)
                            {
                                inRegistration = innUtCargo.Time;
                            }

                            if (outRegistration == DateTime.MinValue)
                            {
                                outRegistration = innUtCargo.Time;
                            }
                            else if (outRegistration < innUtCargo.Time)
                            {
                                outRegistration = innUtCargo.Time;
                            }
                        }
                        // date takes the accounting date of the first matching row. A time can
                        // only be found on a matching row, so date is always set whenever it is
                        // used to rebuild a time.
                        if (date == DateTime.MinValue)
                            {
                                date = innUtCargo.Dato_regnes_som;
                            }
                            else if (outRegistration < innUtCargo.Time)
                            {
                                outRegistration = innUtCargo.Time;
                            }
                    }

                    // The times are rebuilt on the accounting date, keeping only hour, minute and
                    // second; a 23:10 time on a row counted as the next day moves to that next
                    // day. A time still at MinValue stays MinValue.
                    HistoricAbsenceCargo newHistoric = new HistoricAbsenceCargo(employeeId, absenceResultCargo.Dato_regnes_som)
                    {
                        AbsenceCode = fravaersKode,
                        AbsenceResult = resultat,
                        InRegistration = (inRegistration == DateTime.MinValue) ? DateTime.MinValue : new DateTime(date.Year, date.Month, date.Day, inRegistration.Hour, inRegistration.Minute, inRegistration.Second),
                        OutRegistration = (outRegistration == DateTime.MinValue) ? DateTime.MinValue : new DateTime(date.Year, date.Month, date.Day, outRegistration.Hour, outRegistration.Minute, outRegistration.Second)
                    };
                    resultList.Add(newHistoric);
                }
            }

            // The trace records the list before sorting.
            _log.TraceExit(resultList);

            // OrderBy is stable, so rows with the same employee and date keep their insertion
            // order.
            return new List<HistoricAbsenceCargo>(resultList.OrderBy(x => x.EmployeeId).ThenBy(y => y.Date));
        }

        /// <summary>
        /// Maps each HistoricAbsenceCargo to a RegistrationAbsenceCargo at the same index; an empty
        /// input gives an empty array.
        /// </summary>
        public static RegistrationAbsenceCargo[] ConvertRegistrationAbsenceListToListOfHistoricalAbsenceCargo(List<HistoricAbsenceCargo> historicalAbsenceList)
        {
            RegistrationAbsenceCargo[] cargoArray = new RegistrationAbsenceCargo[historicalAbsenceList.Count];
            int index = 0;
            foreach (HistoricAbsenceCargo Cargo in historicalAbsenceList)
            {
                double Absenceresult = 0;

                // The Double.MinValue marker, left when no code and result were taken, becomes 0,
                // while a real result such as 7.5 passes through.
                if(Cargo.AbsenceResult.IsEqualToWithinTolerance(Double.MinValue) == false)
                {
                    Absenceresult = Cargo.AbsenceResult;
                }

                // MinValue times become null. AbsenceCode is copied as is, so an Int32.MinValue
                // code from SortAndMatchHistoricAbsence still appears here.
                cargoArray[index] = new RegistrationAbsenceCargo(Cargo.EmployeeId, Cargo.Date, 
                    Cargo.AbsenceCode,Absenceresult, 
                    (Cargo.InRegistration == DateTime.MinValue) ? null : Cargo.InRegistration, 
                    (Cargo.OutRegistration == DateTime.MinValue) ? null : Cargo.OutRegistration);
                index++;

            }

            return cargoArray;
        }

        /// <summary>
        /// Builds one SchemaOnDay per calendar row in input order, copying employee number, date
        /// and MSkjemaNr without filtering.
        /// </summary>
        public static SchemaOnDay[] GetSchemaDayInfo(List<Calmeria.Cargo.AnsattAvvikKalenderCargo> ansattAvvikKalenderCargoes)
        {
            int index = 0;
            SchemaOnDay[] schemaDays = new SchemaOnDay[ansattAvvikKalenderCargoes.Count];
            foreach (Calmeria.Cargo.AnsattAvvikKalenderCargo ansattAvvikKalenderCargo in ansattAvvikKalenderCargoes)
            {
                schemaDays[index] = new SchemaOnDay(ansattAvvikKalenderCargo.AnsattNr, ansattAvvikKalenderCargo.Dato, ansattAvvikKalenderCargo.MSkjemaNr);
                index++;
            }
            return schemaDays;
        }

        public static SchemaList[] GetSchemaList(List<Calmeria.Cargo.Beregning.SkjemaInfoCargo> skjemaInfoCargoes)
        {
            SchemaList[] schemaList = new SchemaList[skjemaInfoCargoes.Count];
            int index = 0;
            foreach (Calmeria.Cargo.Beregning.SkjemaInfoCargo skjemaInfoCargo in skjemaInfoCargoes)
            {
                // A flag is false only when its time equals the DATETIME_MINVALUE_FOR_WINTID()
                // value. The time itself is copied either way, so the flag is what tells consumers
                // to ignore that value.
                bool fraverSoneStartSpecified = (skjemaInfoCargo.FraverSoneStart != SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
                bool fraversoneEndSpecified = (skjemaInfoCargo.FraversoneEnd != SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
                bool kjemeTidStartSpecified = (skjemaInfoCargo.KjerneTidStart != SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
                bool kjemeTidEndSpecified = (skjemaInfoCargo.KjerneTidEnd != SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
                schemaList[index] = new SchemaList(skjemaInfoCargo.SkjemaNr, skjemaInfoCargo.SkjemaNavn, skjemaInfoCargo.KortNavn, skjemaInfoCargo.SkjemaArbeidsLengde, skjemaInfoCargo.FraverSoneStart, fraverSoneStartSpecified, skjemaInfoCargo.FraversoneEnd, fraversoneEndSpecified, skjemaInfoCargo.KjerneTidStart,kjemeTidStartSpecified, skjemaInfoCargo.KjerneTidEnd, kjemeTidEndSpecified );
                index++;
            }
            return schemaList;
        }
        public static AbsenceSchedule[] GetPlannedAbsences(List<Calmeria.Cargo.AnsattPlanlagtFravaerCargo> planlagteFravaerList)
        {
            int index = 0;
            AbsenceSchedule[] absenceList = new AbsenceSchedule[planlagteFravaerList.Count];
         
            foreach (Calmeria.Cargo.AnsattPlanlagtFravaerCargo ansattPlanlagtFravaerCargo in planlagteFravaerList)
            {
               // A zero Prosent counts as unspecified, so a 0 percent absence cannot be told apart
               // from one with no percent; any nonzero value, 50 for example, sets the flag.
               bool percentSpecified = ansattPlanlagtFravaerCargo.Prosent != 0;
               absenceList[index] = new AbsenceSchedule(ansattPlanlagtFravaerCargo.AnsattNr,  ansattPlanlagtFravaerCargo.FravaersKode, ansattPlanlagtFravaerCargo.Prosent, percentSpecified, ansattPlanlagtFravaerCargo.FromDate, ansattPlanlagtFravaerCargo.ToDate ); 
               index++;
            }

            return absenceList;
        }
    }
}
