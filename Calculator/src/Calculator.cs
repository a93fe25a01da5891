using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SupportLibrary;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using log4net;
using Calmeria.Resources;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Registrering;

using SupportLibrary.Data;

namespace Calculator
{
    /// <summary>
    /// Calculator will contain all logic for calculation registration for a single day, for a single position
    /// </summary>
    [Serializable]
    public partial class Calculator
    {
        public static int Revision
        {
            get
            {
                return 29; //this should be increased with every code-change to the calculation
            }
        }

        #region instance variables
        // These are common variables that will be used across several methods in calculator
        private readonly CalculationGlobals _globalData;
        /// <summary>
        /// Source of the per-date dictionaries used in this class (registrations, daily results,
        /// registration pairs and their results, supplements), all keyed or filtered by BerDato.
        /// </summary>
        private readonly PositionData _positionData;
        private readonly DateTime _calculationStartDate;
        /// <summary>
        /// int.MinValue marks a scheme number not yet set; CalculateDay overwrites both numbers
        /// from GetSchemas on every call once it gets past the online in-registration check.
        /// </summary>
        private int _musteringSchemeNumber = int.MinValue;
        private int _productionSchemeNumber = int.MinValue;

        /// <summary>
        /// Reset to -1 on every call; GenerateOnlineRespons treats values below 1 as fixed time and
        /// reports the mustering sum, while values of 1 or more are subtracted from the flex basis
        /// sum.
        /// </summary>
        private int _flexBasis;
        private CalculationFormWithRelationsCargo _calculationSchemeContentMusteringScheme;
        private CalculationFormWithRelationsCargo _calculationSchemeContentProductionScheme;
        private List<CalculationExtraCargo> _calculationExtraList;
        private List<CalculationExtraCargo> _calculationExtraListProd;
        private List<CalculationStaticCargo> _calculationStaticList;
        private List<CalculationStaticCargo> _calculationStaticListProd;
        private List<CalculationZoneCargo> _calculationZoneList;
        private List<CalculationZoneCargo> _calculationZoneListProd;
        private List<CalculationTimesCargo> _calculationTimesList;
        private List<CalculationTimesCargo> _calculationTimesListProd;
        private List<ReducedExtraCargo> _reducedExtraList;
        private List<BreakExtraResult> _breakExtraResultList;
        /// <summary>
        /// Starts empty and is replaced on every call by PrepareRegistrationsForCalculation with
        /// the date's registrations followed by those of the next and previous dates.
        /// </summary>
        private List<RegistreringCargo> _registrations = new List<RegistreringCargo>();

        private List<CalculationRoundingCargo> _calculationRoundingList;
        private List<CalculationRoundingCargo> _calculationRoundingListProd;

        private List<OtRuleZoneCargo> _otRuleZoneList;
        /// <summary>
        /// The customized schemes are handed to LimitAbsence, which receives the production one in
        /// the production pass and the mustering one otherwise.
        /// </summary>
        private BerBeregningCargoList _musteringSchemeCustomizedByRegistrations;
        private BerBeregningCargoList _productionSchemeCustomizedByRegistrations;
        private List<CalculationZoneCargo> _musteringSchemeExtrasList;
        private List<CalculationZoneCargo> _productionSchemeExtrasList;

        /// <summary>
        /// Built by CreateRegistrationsWithOvertimeAndAbsenceInfo and reassigned from DeepCopy
        /// before the scheme passes; GenerateOnlineRespons reads its latest entry by registration
        /// time.
        /// </summary>
        private List<BerStemplingerRad> _registrationsWithOvertimeAndAbsenceInfo;
        private List<StempParCargo> _registrationPairList;
        /// <summary>
        /// Recreated on every CalculateDay call, so the sums read in GenerateOnlineRespons only
        /// cover the current date.
        /// </summary>
        private IdsStempParTemp _temporaryResultsList;

        private List<AnsattAvvikCargo> _statutoryLeaveList;
        private FravaerskodeCargo _lastUsedAbsenceCode;
        private FravaerskodeCargo _absenteeismAbsenceCode;
        private FravaerskodeCargo _partlySickAbsenceCode;

        /// <summary>
        /// Initialised to true and not reset in CalculateDay, so any later change stays for the
        /// rest of the instance's lifetime.
        /// </summary>
        private bool _eachAttendanceTreatedSeparatly = true;
        private bool _dayIsWithoutRegistrations;
        private bool _noRegistrationsAndNoAbsence;
        private bool _usesCostCenter;
        private bool _usesProduction;
        private bool _statutoryLeave;
        private bool _usesTemporaryFlex;
        private bool _partlySick;
        private bool _isTentativeSick;
        /// <summary>
        /// The -1 value marks a category or code as not configured; only the two overtime transfer
        /// categories below are put back to -1 on each call.
        /// </summary>
        private int _vacationCategory = -1;
        private int _vacationWithoutPayCategory = -1;
        private int _absenteeismCodeForCoreTime = -1;
        private int _tentativeSickCode = -1;
        private int _treatmentDaysCode = -1;
        private int _transferToCategoryForOvertimeBeforeWorkingHours = -1;
        private int _transferToCategroryForOvertimeAfterWorkingHours = -1;
        private bool _doRoundingOffBeforeMultiplying;
        private bool _automaticInAlsoWhenRegistrations;
        private bool _absenceContinuesEvenIfAutomaticInInScheme;
        private bool _usesSickleaveHelpCategories;
        private bool _usesHelpCategoryForInsideEmployerPeriod;
        private bool _usesHelpCategoryForOutsideEmployerPeriod;
        private bool _finnishWeeklyCalculation;
        private int _additionalThisWeek;
        private int _extraTimeThisWeek;
        private bool _finnishRestingTime;
        /// <summary>
        /// long.MinValue marks no job used yet.
        /// </summary>
        private long _lastUsedJob = long.MinValue;
        private long _lastUsedJobOnPreviousDay = long.MinValue;
        private bool _completelyCalculateThisDate;
        private bool _onLine;
        private bool _automaticInInScheme;
        private bool _differentMusteringAndProductionSchemes;
        private bool _schemeUsesOvertimeRuleSetup;
        private bool _overtimeBeforeWorkingHours;
        private bool _overtimeAfterWorkingHours;
        private string _country = "norge";
        private readonly long _mpsOnlineJobb = long.MinValue;
        private bool _mpsSumTid = true;
        private bool _tildeleAntVrak;
        /// <summary>
        /// Created fresh on each CalculateDay call and returned from every exit point of that
        /// method.
        /// </summary>
        private CalculationResults _results;
        private int _extraHoursCategoryUsedBeforeWorkingHours;
        private int _extraHoursCategoryUsedAfterWorkingHours;
        private bool _noMinimumOvertimeRuleAfterWorkingHours;
        private int _breakDrawnFromCoreTime;
        private int _breakAfterCoreTime;
        private int _coreTimeEnd;
        /// <summary>
        /// Defaults to 2 and is set back to 2 on every call, so a change made while calculating one
        /// date does not reach the next.
        /// </summary>
        private int _flexCategory = 2;
        private int _breakFlexMinutes;
        private int _absenceReducedInMinutes;
        private long _lastUsedCostCenter;
        private int _workingTimeLength;
        #region flex time
        /// <summary>
        /// flexTime for this date calculated, if false the calculation must be cancelled
        /// </summary>
        private bool _lorFleksFerdig;

        private int _fravTimerDag;
        private int _fravTimerDagProd;
        private OvertidsKodeCargo _lastUsedOvertimeCode;
        private OvertidsKodeCargo _nestSisteOtKode;

        /// <summary>
        /// normally a single overtimecode will be used. resultattid has been adressed to category: cyclefelt7+2000
        /// </summary>
        private bool _usesFixedOvertimeCode;

        private int _numberOfOvertimeCodesUsed;
        private OvertidsKodeCargo _fixedOvertimeCode;
        /// <summary>
        /// zone where fixedOvertimecode was used, must verify that all hours are used in same zone (if fixed code used)
        /// </summary>
        private int _fixedOvertimeCodeZone;

        private bool _schemeHasFlexitimeZones;

        private bool _flexBeforeWorkingHours;
        private bool _flexAfterWorkingHours;
        private LonnsgruppeCargo _wageGroup;
        private bool _adskilt;

        /// <summary>
        /// is set after ut_after_core_time_work_time has finished to 
        /// indicate if break time initially taken from flextime before core time should also be
        /// included when calculating flex before overtime action.
        /// </summary>
        private bool _beholdPausefleksVedOT;

        private bool _isFullTimeSick;

        /// <summary>
        /// if true use fixed value instead of percentage for vacation, 
        /// only used when percentage is 0% in Personalized or BindingScheme 
        /// </summary>
        private bool _usesFixedValueForVacation;

        private bool _mpsOnline;
        private bool _mps;
        private int _mpsBerAntallDager;
        private bool _useHourlyWageRuleForSickLeave;
        private bool _isHoliday;
        private int _holidayType;
        private bool _hasTakenTimeOff;
        private bool _vacationCalculatedForMustering;
        private bool _vacationCalculatedForCostCenter;
        private bool _vacationCalculatedForProduction;

        private bool _projectAllocationDone;

        /// <summary>
        /// Hold information if a new sickleave incident has been discovered.
        /// </summary>
        private bool _newSickLeaveIncident;

        /// <summary>
        /// Hold information if dates before ii is calculated, if thats the case 
        /// employerperidate (arbeidsgiverperiode) is not reduced
        /// </summary>
        private bool _treatmentDaysChecked;

        private bool _employerPeriodeEnded;
        
        private bool _hasNegativeDayExtension;

        private bool _isAMLOnlineCalculation;

        /// <summary>
        /// if true following day will get all extraminutes
        /// </summary>
        private bool _noRoundingOffCategory4;
        
        // SickLeave
        // BEGIN
        private int _sickDayNumber = -1;

        /// <summary>
        /// tested in all most every method, which then never should run if set to true
        /// </summary>
        private bool _isAllDayPlannedAbsence;
        /// <summary>
        /// DateTime.MinValue and int.MinValue mark the sick leave end date and employer period as
        /// not yet known.
        /// </summary>
        private DateTime _lastDateOfSickLeave = DateTime.MinValue;
        private int _employerPeriod = int.MinValue;
        // END
        
        // Regnestumpene bleper ut at ferie er benyttet hele dagen
        // BEGIN
        private DateTime _vacationStartDate = DateTime.MinValue;
        private DateTime _vacationEndDate = DateTime.MinValue;
        private bool _onlyTreatmentDays = true;
        private int _sickChildCategory = -1;
        private int _sickCaretakerCategory = -1;
        // END
        #endregion
        #endregion
        
        public Calculator(CalculationGlobals globalData, PositionData positionData, DateTime calculationStartDate)
        {
            // The three readonly inputs are assigned before SetParamsFromWtSystem runs, so that
            // call can already read them.
            _globalData = globalData;             // Populasjon for weldata
            _positionData = positionData;
            _calculationStartDate = calculationStartDate;  // startdato for beregning
            SetParamsFromWtSystem();
        }

        private long PositionId
        {
            get
            {
                // Used to tag every log message and to create each day's CalculationResults.
                return _positionData.Position.PositionId;
            }
        }

        /// <summary>
        /// date currently being calculated
        /// </summary>
        public DateTime BerDato { get; set; }

        /// <summary>
        /// Calculate a single day from information put  into this instance via the constructor
        /// </summary>
        /// <param name="date">date to calculate</param>
        /// <returns>calculation result</returns>
        public Calmeria.Cargo.Beregning.CalculationResults CalculateDay(DateTime date)
        {
            Log.Debug($"Calculation started for PositionId: {PositionId} on date: {date}");
            // The stopwatch is always created but only started when PerfLog debug is enabled, and
            // elapsed times are only logged in that case.
            var stopwatch = new Stopwatch();
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($"  Calculator.CalculateDay: Started for position {PositionId} on {date}");
                stopwatch.Start();
            }
            
            // A new result object per call keeps the output of an earlier date out of this one.
            _results = new CalculationResults(PositionId, date);
            BerDato = date;
            BerDato.AddDays(-1);
            BerDato.AddDays(1);
            // Per-day fields go back to their defaults here so nothing decided for the previous
            // date leaks into this one; fields not listed keep their value between calls.
            _usesCostCenter = false;
            _transferToCategoryForOvertimeBeforeWorkingHours = -1;
            _transferToCategroryForOvertimeAfterWorkingHours = -1;
            _extraHoursCategoryUsedBeforeWorkingHours = 0;
            _extraHoursCategoryUsedAfterWorkingHours = 0;
            _noMinimumOvertimeRuleAfterWorkingHours = false;
            _breakDrawnFromCoreTime = 0;
            _breakAfterCoreTime = 0;
            _flexBeforeWorkingHours = true;
            _flexAfterWorkingHours = true;
            _completelyCalculateThisDate = true;
            _automaticInInScheme = false;
            _schemeUsesOvertimeRuleSetup = false;
            _overtimeBeforeWorkingHours = false;
            _overtimeAfterWorkingHours = false;
            _usesFixedValueForVacation = false;
            _breakFlexMinutes = 0;
            _hasTakenTimeOff = false;
            _vacationCalculatedForMustering = false;
            _vacationCalculatedForCostCenter = false;
            _vacationCalculatedForProduction = false;
            _flexCategory = 2;
            _additionalThisWeek = 0;
            _breakExtraResultList = new List<BreakExtraResult>();
            _reducedExtraList = null;
            _flexBasis = -1;
            // Taken from the position on each call, so the same instance follows whatever online
            // flag the position has at that time.
            _onLine = _positionData.IsOnline;
            _statutoryLeave = false;
            _isAllDayPlannedAbsence = false;
            _temporaryResultsList = new IdsStempParTemp();
            // Sick leave, treatment day and vacation tracking restart only at the first date of
            // the run; on later dates they keep what earlier calls built up.
            if (BerDato == _calculationStartDate)
            {
                _sickDayNumber = int.MinValue;
                _newSickLeaveIncident = false;
                _vacationStartDate = DateTime.MinValue;
                _treatmentDaysChecked = false;
                _onlyTreatmentDays = true;
                _employerPeriodeEnded = false;
            }

            // Rebuilds _registrations for this date before any later step runs.
            PrepareRegistrationsForCalculation();
            _completelyCalculateThisDate = true;
            UpdateAnsattDato(9);
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($"  Calculator.CalculateDay: UpdateAnsattDato completed at {stopwatch.ElapsedMilliseconds}");
            }

            CreateRegistrationsWithOvertimeAndAbsenceInfo();
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($"  Calculator.CalculateDay: _registrationsWithOvertimeAndAbsenceInfo completed at {stopwatch.ElapsedMilliseconds}");
            }

            // Stays DateTime.MinValue when the date is not fully calculated, or when no in
            // registration is found and the calculation is allowed to continue; GetSchemas then
            // receives that value.
            var firstRegistration = DateTime.MinValue;
            if (_completelyCalculateThisDate)
            {
                if (!GetFirstInOrInFromAbsenceRegistration(BerDato, out firstRegistration))
                {
                    // No In found in an online calculation (MPS are allowed to continue with production hours when this happens)
                    if (_onLine && !_mpsOnline)
                    {
                        // Returns with only the online response set, before schemes, wage group or
                        // holiday information are looked up.
                        _results.OnlineResponse = "Innstempling ikke funnet";
                        return _results;
                    }
                }
            }
            // Both scheme numbers come from one lookup keyed on the date and the first in
            // registration.
            var schemeCodes = GetSchemas(BerDato, firstRegistration);
            _musteringSchemeNumber = schemeCodes.MSkjemaNr;
            _productionSchemeNumber = schemeCodes.PSkjemaNr;
            // A missing wage group throws instead of returning a flagged result, so the whole
            // calculation call fails.
            ValidateAndSetWageGroup();
            uof_HentSkoftHelligdag();
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($"  Calculator.CalculateDay: uof_HentSkoftHelligdag completed at {stopwatch.ElapsedMilliseconds}");
            }

            // Without scheme information the result is returned flagged as aborted and with no
            // daily results added here.
            if (!GetSchemeInformation())
            {
                _results.AbortedDueToMissingScheme = true;
                return _results;
            }
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($"  Calculator.CalculateDay: GetSchemeInformation completed at {stopwatch.ElapsedMilliseconds}");
            }

            if (_completelyCalculateThisDate)
            {
                Log.Debug($"Complete full day calculation started for PositionId: {PositionId} on date: {BerDato}");
                //Check if the person is using cost centers
                var costCenterType = _positionData.Position.CostCenterType;

                // Only a positive cost center type turns cost center handling on; zero or negative
                // leaves the flag false from the reset above.
                if (costCenterType > 0) // use cost center
                {
                    _usesCostCenter = true;
                    Log.Debug(
                        $"PositionId: {PositionId} on date: {BerDato}. CostCenter with costcenter type: {costCenterType}");
                }

                // A return value below 1 cancels the rest of the day; -3 is the only value given
                // special handling here.
                var returnedFrom1684U9 = ue_juster_stemp();
                if (PerfLog.IsDebugEnabled)
                {
                    PerfLog.Debug($"  Calculator.CalculateDay: ue_juster_stemp completed at {stopwatch.ElapsedMilliseconds}");
                }
                if (returnedFrom1684U9 < 1)
                {
                    if (returnedFrom1684U9 == -3) // Cancelled due to Feriedag
                    {
                        AnsattDatoCargo ansattDato;
                        // When the date is a planned day off (BerKode 1), the daily results,
                        // registration pairs and pair results already held in the position data
                        // for this date are copied into the result, so the returned result carries
                        // the stored rows for the date.
                        if (_positionData.AnsattDatoListe.TryGetValue(BerDato, out ansattDato) && ansattDato.BerKode == 1) // Planlagt fri (fri_dag)
                        {
                            var res = new List<DagligResultatTabellCargo>();
                            if (_positionData.DagligResultatListe.TryGetValue(BerDato, out res))
                            {
                                _results.DagligResultat.AddRange(res);
                            }
                            var stemPar = _positionData.StempParListe.Where(x => x.Dato == BerDato).ToList();
                            if (stemPar.Count > 0)
                            {
                                _results.StemplingsPar.AddRange(stemPar);
                            }
                            var stemParResultat =
                                _positionData.StempParResultatListe.Where(x => x.Dato == BerDato).ToList();
                            if (stemParResultat.Count > 0)
                            {
                                _results.StemplingsParResultater.AddRange(stemParResultat);
                            }
                        }
                    }
                    // Every cancelling value reaches this return; for values other than -3 the
                    // result holds only what earlier steps added.
                    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Calculation cancelled after ue_juster_stemp. Number of daily results: {_results.DagligResultat.Count}");
                    return _results;
                }
                // ue_ot_kode is skipped for online calculations.
                if (!_onLine)
                {
                    ue_ot_kode();
                    if (PerfLog.IsDebugEnabled)
                    {
                        PerfLog.Debug($"  Calculator.CalculateDay: ue_ot_kode completed at {stopwatch.ElapsedMilliseconds}");
                    }
                }

                // Rounding of registrations is skipped when the date has no registrations.
                if (!_dayIsWithoutRegistrations)
                {
                    ue_avrund_stemp(false);
                    if (PerfLog.IsDebugEnabled)
                    {
                        PerfLog.Debug($"  Calculator.CalculateDay: ue_avrund_stemp completed at {stopwatch.ElapsedMilliseconds}");
                    }
                }

                _registrationsWithOvertimeAndAbsenceInfo = _registrationsWithOvertimeAndAbsenceInfo.DeepCopy();

                // One pass covers mustering alone; a second pass runs when mustering and
                // production use different schemes.
                var numberOfSchemeRuns = 1;
                if (_differentMusteringAndProductionSchemes)
                {
                    numberOfSchemeRuns = 2;
                }

                // isProduction starts false and is switched to true at the end of the first pass
                // only when production is used and the schemes differ.
                var isProduction = false;
                for (var i = 0; i < numberOfSchemeRuns; i++)
                {
                    ue_behandle_stemp(isProduction);
                    // The pause zone step is skipped for AML online calculations; the remaining
                    // per-pass steps always run.
                    if (!_isAMLOnlineCalculation)
                    {
                        ue_pausesone(isProduction);
                    }
                    // Each pass limits absence with its own customized scheme.
                    LimitAbsence(isProduction, isProduction ? _productionSchemeCustomizedByRegistrations : _musteringSchemeCustomizedByRegistrations);
                    ue_tillegg_pause(isProduction);
                    HandleOvertimeAfterWorkHoursEndCodes(isProduction);

                    if (!isProduction) //mustering
                    {
                        // The pair list is recreated at the start of the mustering pass before the
                        // pair steps fill it.
                        _registrationPairList = new List<StempParCargo>();
                        ue_stemp_par_monst();
                        if (_usesCostCenter)
                        {
                            ue_stemp_par_ksted();
                        }
                        ue_stemp_par_res_monst();
                        if (_usesCostCenter)
                        {
                            ue_stemp_par_res_ksted();
                        }
                        HandleStatutoryLeave();
                        // Online calculations return here from inside the mustering pass, so the
                        // production pass, rounding balance, daily results and percentage
                        // supplements never run for them.
                        if (_onLine)
                        {
                            if (_mpsOnline && _usesProduction)
                            {
                                _ue_mps();
                            }
                            GenerateOnlineRespons();

                            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Online calculation end. Number of daily results: {_results.DagligResultat.Count}");
                            return _results;
                        }
                        // The job type argument is 0 for mustering, -1 for cost center and 1 for
                        // production, the same convention used by ProcessSupplementForJobType
                        // below.
                        ue_ot_minmaks(0);
                        if (_usesCostCenter)
                        {
                            ue_ot_minmaks(-1);
                        }
                      
                    }
                    // Prepares the production registrations and rounds them with the production
                    // flag, so the next loop pass works on production data.
                    if (_usesProduction && _differentMusteringAndProductionSchemes && !isProduction)
                    {
                        isProduction = true;
                        LagIdsBerStemplingerProd();
                        ue_avrund_stemp(true);
                    }
                }
                if (PerfLog.IsDebugEnabled)
                {
                    PerfLog.Debug($"  Calculator.CalculateDay: 'antberegning' completed at {stopwatch.ElapsedMilliseconds}");
                }
                // Production pairs, results and min/max handling run after both scheme passes,
                // whether or not the schemes differ.
                if (_usesProduction) // calculate production
                {
                    ue_stemp_par_prod();
                    ue_stemp_par_res_prod();
                    ue_ot_minmaks(1);
                    multipleJobRegistrations();
                    generateMPSResults();
                    if (PerfLog.IsDebugEnabled)
                    {
                        PerfLog.Debug($"  Calculator.CalculateDay: production completed at {stopwatch.ElapsedMilliseconds}");
                    }
                }
            }

            // These steps run even when the date is not completely calculated.
            BalanceRoundingOff();
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($"  Calculator.CalculateDay: BalanceRoundingOff completed at {stopwatch.ElapsedMilliseconds}");
            }
            ue_tps_regler();
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($"  Calculator.CalculateDay: ue_tps_regler completed at {stopwatch.ElapsedMilliseconds}");
            }
            ue_daglig_res(_results);
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($"  Calculator.CalculateDay: ue_daglig_res completed at {stopwatch.ElapsedMilliseconds}");
            }
            // The second UpdateAnsattDato call and the percentage supplements only follow a
            // complete calculation of the date.
            if (_completelyCalculateThisDate)
            {
                UpdateAnsattDato(1);
                uof_prosentviseTillegg();
                if (PerfLog.IsDebugEnabled)
                {
                    PerfLog.Debug($"  Calculator.CalculateDay: _completelyCalculateThisDate completed at {stopwatch.ElapsedMilliseconds}");
                }
            }

            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Calculation for the date completed. Number of daily results: {_results.DagligResultat.Count}");
            if (PerfLog.IsDebugEnabled)
            {
                PerfLog.Debug($"  Calculator.CalculateDay: Completed at {stopwatch.ElapsedMilliseconds}");
            }
            
            return _results;
        }

        private void PrepareRegistrationsForCalculation()
        {

            _dayIsWithoutRegistrations = false;
            _noRegistrationsAndNoAbsence = false;
            // A fresh list per call, so registrations from the previous date do not accumulate.
            _registrations = new List<RegistreringCargo>();
            var datePlus1 = BerDato.AddDays(1);
            var dateMinus1 = BerDato.AddDays(-1);

            List<RegistreringCargo> currentRegistration;
            if (_positionData.Registreringer.TryGetValue(BerDato, out currentRegistration))
            {
                // ToList builds a new list, so the AddRange calls below append to that list and
                // not to the list stored in the position data dictionary.
                _registrations = currentRegistration.ToList();
            }

            // The order is current date, then next date, then previous date; for day 10 the list
            // holds day 10 entries, then day 11, then day 9, and nothing here sorts them.
            if (_positionData.Registreringer.ContainsKey(datePlus1))
            {
                var nextDayRegistrations = _positionData.Registreringer[datePlus1];
                _registrations.AddRange(nextDayRegistrations);	//.ramt as lorITrNeste
            }
            if (_positionData.Registreringer.ContainsKey(dateMinus1))
            {
                var prevoiusDayRegistrations = _positionData.Registreringer[dateMinus1];
                _registrations.AddRange(prevoiusDayRegistrations);   //.ramt as lorITrForrige
            }
        }

        private void ValidateAndSetWageGroup()
        {
            // No wage group at all throws an exception carrying a resource name that callers can
            // use for the message.
            if (!_positionData.Position.AnsattLonnsgruppeList.Any())
            {
                var ex = new WageGroupNotFoundException($"Selected position ({PositionId}) has no wage group registered.");
                ex.ResourceName = "WinTid_Wagegroup_WageGroupMissingForEmployee";
                throw ex;
            }

            // Wage groups exist but none has Third on or before the date, so none applies yet.
            if (!_positionData.Position.AnsattLonnsgruppeList.Where(x => x.Third <= BerDato).Any())
            {
                var ex = new WageGroupNotFoundException($"Selected position ({PositionId}) has no wage group registered for calculation date ({BerDato})");
                ex.ResourceName = "WinTid_Wagegroup_WageGroupMissingForEmployee";
                throw ex;
            }
	
            // Picks the entry with the latest Third not after the date; with entries whose Third
            // falls on day 1 and day 60 and a date of day 40, the day 1 entry is used, and Second
            // supplies the group number.
            var wageGroup = _positionData.Position.AnsattLonnsgruppeList.Where(x => x.Third <= BerDato).OrderByDescending(x => x.Third).FirstOrDefault();
            var wageGroupId = wageGroup.Second;
            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. WageGroup: {wageGroupId}");
            // Looks the group number up among the global wage groups by LonnsgruppeNr; a number
            // with no match ends the calculation with an exception.
            var wageGroupCargo = _globalData.LonnsgruppeListe.Values.FirstOrDefault(x => x.LonnsgruppeNr == wageGroupId);
            if (wageGroupCargo == null)
            {
                throw new InvalidOperationException($"Wage group {wageGroupId} not found in global data for position {PositionId}");
            }
            _wageGroup = wageGroupCargo.Copy();
        }
        
        private void GenerateOnlineRespons()
        {
            int totalMinutes;
            double totalTime;
            var replysting = string.Empty;
            // Needs at least one registration, since Last throws on an empty sequence; the latest
            // registration by time decides the reply type.
            var lastReg = _registrationsWithOvertimeAndAbsenceInfo.OrderBy(x => x.StemplingsData.RegistrationDateAndTime).Last();
            if (lastReg.StemplingsData.RegistrationType == "B4") //BreakEnd
            {
                // For a break end carrying the break code, the reply is the pause label plus the
                // day's pause minutes, summed from mustering rows (job 0) in category break code +
                // 1000; with code 5 and 45 minutes that is category 1005 and 0.75 hours before
                // conversion.
                var pauseCode = GetBreakCode(false);
                if (lastReg.StemplingsData.RegistrationAbsenceCode == pauseCode)
                {
                    totalMinutes = _temporaryResultsList.Where(x => x.JobbNr == 0 && x.KategoriNr == (pauseCode + 1000)).Sum(x => x.ResultatMin);
                    totalTime = totalMinutes / 60.0;
                    replysting = Calmeria.Resources.WinTid.Pause + " " + DataHelper.Konverter100Til60deler(totalTime);
                }
            }
            else
            {
                // Stays 0 for fixed time, so yesterday's balance only enters a flex reply.
                double fleksRest = 0;
                // Below 1 means no flex basis; the reply is then the sum of mustering result
                // minutes.
                if (_flexBasis < 1)
                {
                    totalMinutes = _temporaryResultsList.SumResultatMinMonst;
                }
                else
                {
                    // Minutes above the flex basis for today; with a flex basis sum of 480 and
                    // basis 450 this gives 30 minutes.
                    totalMinutes = _temporaryResultsList.SumFleksGrunnlag - _flexBasis;

                    var results = GetYesterdaysResults();
                    if (results != null)
                    {
                        // Yesterday's balance comes from the job 0, category 2 row, and stays 0
                        // when there are no results or no such row.
                        var dag = results.Find(x => x.JobbNr == 0 && x.KategoriNr == 2);
                        if (dag != null)
                        {
                            fleksRest = dag.DagligResultatUt;
                        }
                    }
                }

                // Minutes become decimal hours before adding yesterday's balance; 30 minutes and a
                // balance of 1.25 give 1.75.
                totalTime = totalMinutes / 60.0 + fleksRest;
                replysting = DataHelper.Konverter100Til60deler(totalTime);
                // -1 and 0 get the fixed time label; every other value gets the flex label.
                switch (_flexBasis)
                {
                    case -1:
                    case 0:
                        replysting = Calmeria.Resources.WinTid.WinTid_OnlineReply_ReplyFixed + " = " + replysting;
                        break;
                    default:
                        replysting = Calmeria.Resources.WinTid.WinTid_OnlineReply_ReplyFlex + " = " + replysting;
                        break;
                }
            }

            // Also stores an empty string when the last registration is a break end with another
            // code.
            _results.OnlineResponse = replysting;
        }

        private void uof_prosentviseTillegg()
        {
            // funksjon som tildeler arbeidstillegg med beregning på ordinær timefortjeneste.
            // funksjonen benytter global verdi for kolonne grunnlag i tabellen argrunnlag, pr ansatt
            // legge de til grunn for arbeidstillegget.

            foreach (var ansattTillegg in _positionData.AnsattTilleggListe.Where(x => x.FraDato <= BerDato && (x.TilDato >= BerDato || x.TilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())))
            {
                // Only supplements whose date range covers the calculation date reach this loop; a
                // TilDato equal to the DATETIME_MINVALUE_FOR_WINTID value is accepted for any date
                // after FraDato, so such a supplement has no end.
                var calculationBase = ansattTillegg.BeregningsKategori;
                // Converts the stored percentage to a fraction, so 12.5 becomes 0.125.
                var percentageValue = ansattTillegg.Prosentverdi/100.0;
                //monstring
                if (ansattTillegg.Monstring)
                {
                    // A supplement flagged for several job types is processed once per flag;
                    // mustering and cost center pass int.MinValue as the last argument, production
                    // passes 0.
                    ProcessSupplementForJobType(0, calculationBase, percentageValue, ansattTillegg.KategoriNr, int.MinValue);
                }
                //ksted
                if (ansattTillegg.Ksted)
                {
                    ProcessSupplementForJobType(-1, calculationBase, percentageValue, ansattTillegg.KategoriNr, int.MinValue);
                }
                //prod
                if (ansattTillegg.Produksjon)
                {
                    ProcessSupplementForJobType(1, calculationBase, percentageValue, ansattTillegg.KategoriNr, 0);
                }
            }
        }
    }
}
