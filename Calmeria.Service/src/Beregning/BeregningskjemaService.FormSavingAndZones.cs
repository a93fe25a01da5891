/*
 * Turns a calculation form's time entries into Gantt-chart bars, and saves calculation forms
 * together with their zones, statics, roundings, times and extras. On the Gantt side,
 * GetGanttTimeListFromCalculationTimes normalizes dates and sorts the entries in place. It then
 * collects bars for four row types in order and finally appends flex-zone bars built from the bars
 * already collected. On the saving side, SaveCalculationFormWithRelations validates the form,
 * inserts or updates it, and rewrites the zone data when times or extras changed. It then writes
 * an audit log from before and after snapshots. Every save method takes an optional transaction:
 * with null it owns one it aborts on failure and finalizes itself, otherwise the caller decides.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Resources;

namespace Calmeria.Service.Beregning
{
    public partial class BeregningskjemaService : AbstractService
    {
        #region Gantt calcuate


        /// <summary>
        /// Builds bars for fourth-row entries. Each non-121 entry becomes a bar ending either 10
        /// minutes after its start (icons) or at the start of the first 121 entry at or after it.
        /// The 121 entries themselves never get a bar here. Entries with neither kind of end are
        /// dropped.
        /// </summary>
        private List<CalculationGantTimeCargo> GetCalculationTimesFourthGanttRows(List<CalculationTimesCargo> calculationTimesList, GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes)
        {
            // Filters on RowType and sorts by adjusted start time. At equal times, icons come
            // first because ThenBy orders false before true. For example, an icon and a plain
            // entry both at 08:00 are handled icon first.
            List<CalculationTimesCargo> calculationTimeTypes121 = calculationTimesList.FindAll(SearchByFourthRow).OrderBy(x => x.CalculationTimeFromTimeAdjustedForDate).ThenBy(x => !CalculationGantTimeCargo.IsTypeGantIcon(x.TimeTypeNr)).ToList();
            List<CalculationGantTimeCargo> ganttTimesFourthRow = new List<CalculationGantTimeCargo>();

            //Sjekk om vi har 121 løpende før istedenfor automagi
            for (int i = 0; i < calculationTimeTypes121.Count; i++)
            {
                // Each iteration starts with its own end time, end day and span, so nothing
                // carries over from one entry to the next.
                CalculationTimesCargo timeCargo = calculationTimeTypes121[i];

                // Entries of type 121 only serve as end points for other entries and are skipped
                // as bar sources.
                if (timeCargo.TimeTypeNr != 121)
                {
                    // Stays false unless an end point is found below. That keeps entries without
                    // an icon type or a matching 121 entry out of the result.
                    bool willCalulateKodeTime121 = false;

                    // Vi pakker inn de tilfeller Tid til og fra skal springe ut som ikon
                    // ikoner skal vises som Løpende tid i kategorien. bør muliggjøre
                    // at alle tidstype kan vises som ikon og alle ikoner visse som løpende tid

                    // Kjør først alle ikonene, de er de viktigste og skal overstyre løpende tid. Vi har også listet
                    // ikonene først.

                    DateTime ourLoopingTimeTo = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                    // BeginningDayNotDefined remains the end day when no end point is found. Such
                    // an entry is then rejected by the willCalulateKodeTime121 check below anyway.
                    CalculationFormDaysEnum endDay = CalculationFormDaysEnum.BeginningDayNotDefined;

                    // Starts at the WinTid minimum date, so adding the lost TimeSpan yields a date
                    // that encodes the duration for the log line.
                    DateTime loopingTimeSpan = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

                    // Hvis dette er et ikon, da skal vi "lead" til ikonet slik at ikonene siteres som løpende tid
                    if (CalculationGantTimeCargo.IsTypeGantIcon(timeCargo.TimeTypeNr))
                    {
                        // Icons get a fixed width of 10 minutes on their own day. For example, an
                        // icon at 07:00 on day 1 ends at 07:10 on day 1.
                        ourLoopingTimeTo = timeCargo.CalculationTimeFromTime.AddMinutes(10);
                        // The day number is cast directly to the enum, so the day numbering of the
                        // entry and of CalculationFormDaysEnum must match.
                        endDay = (CalculationFormDaysEnum)timeCargo.CalculationTimeDayNumber;
                        willCalulateKodeTime121 = true;
                    }
                    else
                    {
                        // Bortsett fra i de tilfeller vi har et ikon - skal alltid kodetid 121 - løpende tid være lenger enn tidstyper på andre
                        // rader og vi skal beregne tiden vi har.
                        CalculationTimesCargo loopingTime = calculationTimesList.Find((c) =>
                            c.TimeTypeNr == 121 && c.CalculationTimeFromTime.AddDays(c.CalculationTimeDayNumber) >= timeCargo.CalculationTimeFromTime.AddDays(timeCargo.CalculationTimeDayNumber));

                        // The 121 search runs over the whole list, not only the fourth row, and
                        // Find returns the first match in list order. Start times are compared
                        // with their day numbers added, so an entry on day 2 needs a 121 entry on
                        // day 2 or later.
                        if (loopingTime != null)
                        {
                            // The bar for this entry runs from its own start up to where the
                            // running 121 time begins.
                            ourLoopingTimeTo = loopingTime.CalculationTimeFromTime;
                            endDay = (CalculationFormDaysEnum)loopingTime.CalculationTimeDayNumber;

                            // Nå skal vi sjekke ut om kodetiden vi har blir mindre når ikonet er satt inn, hvis dette er tilfelle
                            // skal vi beregne tiden vi taper og redusere løpende tid med tiden vi har fått i tap
                            // når alle slike reduksjoner er utført vil løpende tid gi oss tiden vi har
                            TimeSpan diffTimeWeLose = loopingTime.CalculationTimeFromTime.AddDays(loopingTime.CalculationTimeDayNumber - 1) - timeCargo.CalculationTimeFromTime.AddDays(timeCargo.CalculationTimeDayNumber - 1);
                            // The lost time is the 121 start minus this entry's start, both
                            // shifted by day number minus one. For example, 121 at 16:00 day 1 and
                            // an entry at 15:00 day 1 give one hour.
                            loopingTimeSpan = loopingTimeSpan.Add(diffTimeWeLose);
                            willCalulateKodeTime121 = true;

                            //this trace is for futher investigating of the bug wintidadm-1084
                            Log.Info("Kodetid 121 diffTimeWeLose: " + loopingTimeSpan.ToString("yyyy.MM.dd HH:mm ss"));
                        }
                    }

                    // Drops zero-length bars. Start and end are compared with their day numbers
                    // added, so 08:00 day 1 against a 121 at 08:00 day 1 gives no bar. Entries
                    // without an end point are also skipped.
                    if ((timeCargo.CalculationTimeFromTime.AddDays(timeCargo.CalculationTimeDayNumber) != ourLoopingTimeTo.AddDays((int)endDay)) && willCalulateKodeTime121)
                    {
                        // The type is looked up in timeTypes by TimeTypeNr, and the start and end
                        // days are passed as enum values alongside the clock times.
                        CalculationGantTimeCargo validCalculationTime = new CalculationGantTimeCargo(
                            timeCargo.CalculationTimesName,
                            timeTypes[timeCargo.TimeTypeNr],
                            timeCargo.CategoryNr,
                            timeCargo.CalculationTimeFromTime,
                            ourLoopingTimeTo,
                            (CalculationFormDaysEnum)timeCargo.CalculationTimeDayNumber,
                            endDay, timeCargo.CalculationRoundingBefore,
                            timeCargo.CalculationRoundingAfter,
                            timeCargo.CalculationRoundingBefore
                            );
                        // Bars are added in the sorted order from above, with icons ahead of other
                        // entries at the same start time.
                        ganttTimesFourthRow.Add(validCalculationTime);
                    }
                }
            }

            // The result is empty when no fourth-row entry found an end point.
            return ganttTimesFourthRow;
        }

        /// <summary>
        /// Adds flex-zone bars to the result. The first limited-flextime or absence bar gives the
        /// outer span, and a core-time bar, if present, splits that span into two halves. Nothing
        /// is added for fixed working time or when no outer span bar exists.
        /// </summary>
        private void AttachFlexZoneTimeCargos(ref CalculationGanttTimeResult resultModel, WorkingTimeTypeEnum workingTimeType)
        {
            // The flex span is the limited flextime zone (150) or the absence zone (100), and the
            // core time (110) is the gap in it.
            CalculationGantTimeCargo flexStartTimeCargo = resultModel.GanttTimeCargos.Find(x => x.TimeType.BerTidsTyperNr == (int)CalculationTimesTypes.LimitedFlextimeStart
                || x.TimeType.BerTidsTyperNr == (int)CalculationTimesTypes.AbsenceStart);

            // Find returns only the first matching bar, so a second flex or absence bar is
            // ignored.
            if (flexStartTimeCargo != null)
            {
                // Fixed working time gets no flex bars at all, even when a flex or absence bar
                // exists.
                if (workingTimeType != WorkingTimeTypeEnum.FixedWorkingtime)
                {
                    // The core-time bar marks the gap, and its start and end cut the flex span
                    // into two parts.
                    CalculationGantTimeCargo flexGapTimeCargo = resultModel.GanttTimeCargos.Find(x => x.TimeType.BerTidsTyperNr == (int)CalculationTimesTypes.CoretimeStart);

                    if (flexGapTimeCargo != null)
                    {
                        // The first half runs from the flex start to the core-time start. For
                        // example, flex 06:00–20:00 with core 09:00–15:00 gives 06:00–09:00.
                        CalculationGantTimeCargo firstHalfFlexCargo = GetGanttTimeCargoWithParams(
                            flexStartTimeCargo.StartTime, flexGapTimeCargo.StartTime, flexStartTimeCargo.StartDay,
                            flexGapTimeCargo.StartDay, flexGapTimeCargo.Name
                        );

                        // The new bars are appended to the list that was just searched, so the
                        // original flex and core bars stay in the result next to the halves.
                        resultModel.GanttTimeCargos.Add(firstHalfFlexCargo);

                        // The second half runs from the core-time end to the flex end, 15:00–20:00
                        // in the example above, and also carries the core-time bar's name.
                        CalculationGantTimeCargo secondHalfFlexCargo = GetGanttTimeCargoWithParams(
                             flexGapTimeCargo.EndTime, flexStartTimeCargo.EndTime, flexGapTimeCargo.EndDay,
                             flexStartTimeCargo.EndDay, flexGapTimeCargo.Name
                        );
                        resultModel.GanttTimeCargos.Add(secondHalfFlexCargo);
                    }
                    else
                    {
                        // Without a core-time bar, the whole flex span is copied into one bar
                        // under the flex bar's own name.
                        CalculationGantTimeCargo flexNoGapTimeCargo = GetGanttTimeCargoWithParams(
                            flexStartTimeCargo.StartTime, flexStartTimeCargo.EndTime, flexStartTimeCargo.StartDay,
                            flexStartTimeCargo.EndDay, flexStartTimeCargo.Name
                        );

                        resultModel.GanttTimeCargos.Add(flexNoGapTimeCargo);
                    }
                }
            }

            // Builds a bar with only times, days and name filled in. It uses a time type numbered
            // -1, int.MinValue as category and the WinTid minimum date for all three rounding
            // values.
            CalculationGantTimeCargo GetGanttTimeCargoWithParams(DateTime startTime, DateTime endTime, CalculationFormDaysEnum startDay, CalculationFormDaysEnum endDay, string name)
            {
                DateTime minVal = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                return new CalculationGantTimeCargo(
                    name, new CalculationTimeTypesCargo(-1, "", false, int.MinValue), int.MinValue, startTime,
                    endTime, startDay,
                     endDay, minVal, minVal, minVal);
            }
        }

        /// <summary>
        /// Keeps the exception-based contract: it runs the calculation without trace logging and
        /// throws the first collected issue instead of returning the issue list.
        /// </summary>
        public RelationCargoList<CalculationGantTimeCargo> GetGanttTimeListFromCalculationTimesAsRelationList(List<CalculationTimesCargo> calculationTimesList, BeregningsskjemaCargo schemeCargo, WorkingTimeTypeEnum workingTimeType, GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes)
        {
            // Passes false for useLogging, so no entry or exit trace is written on this path.
            CalculationGanttTimeResult calcResult = GetGanttTimeListFromCalculationTimes(calculationTimesList, schemeCargo, workingTimeType, timeTypes, false);

            // for å bevare den gamle kontrakten med exception
            if (calcResult.IssueList.Count > 0)
            {
                // Only the first issue becomes the exception message, and any further issues are
                // dropped.
                throw new WinTidApplicationException(calcResult.IssueList[0]);
            }

            // On success the bars are wrapped in a RelationCargoList in the order they were
            // produced.
            return new RelationCargoList<CalculationGantTimeCargo>(calcResult.GanttTimeCargos);
        }

        /// <summary>
        ///     Foreta beregning av en tidsliste basert på forrige versjon av WinTid
        /// </summary>
        /// <param name="calculationTimesList"> Bereningstidene på formen for å vise på gantt skjema.</param>
        /// <param name="schemeCargo">Cargoen for beregningsskjemaet</param>
        /// <param name="workingTimeType">The working time type.</param>
        /// <returns>Returnerer et CalculationGanttTimeResult med gantt-tidene.</returns>
        public CalculationGanttTimeResult GetGanttTimeListFromCalculationTimes(List<CalculationTimesCargo> calculationTimesList, BeregningsskjemaCargo schemeCargo, WorkingTimeTypeEnum workingTimeType, GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes, bool useLogging = true)
        {
            // Entry and exit tracing are optional, while failures below are always traced in the
            // catch block.
            if (useLogging)
            {
                Log.TraceEntry(calculationTimesList, schemeCargo, workingTimeType);
            }

            try
            {
                // A fresh result is created, so the second-row step and the flex step both write
                // into the same object.
                CalculationGanttTimeResult ganttResult = new CalculationGanttTimeResult();

                // hvis det ikke er noe å beregne, returner med en gang
                if (calculationTimesList.IsNullOrEmpty())
                {
                    // An empty input returns an empty result before any date conversion, sorting
                    // or row building.
                    if (useLogging)
                    {
                        Log.TraceExit(ganttResult);
                    }
                    // Returning here means the flex step is skipped, which is harmless because
                    // there are no bars for it to find.
                    return ganttResult;
                }

                // se til at vi har wntid minvalue som verdi på alle datoene, dette må vi gjøre for gammle data som er derfra den eldgamle tabellen for jobber.
                if (calculationTimesList.Exists(SomeDateValueNotMinValueOnList))
                {
                    // Kjøres her for at vi dagen før feriedato ikke skal gå "i hundene"
                    ConvertOldBerTiderDateTimeToMinValueForWinTid(calculationTimesList);
                }

                // The scheme's dates are normalized on every call, while the entries are converted
                // only when at least one of them has a date part off the WinTid minimum.
                schemeCargo.ConvertDatetimeFieldsDateToValidWintidMinValueDate();


                // Sorts the caller's list in place, so the caller sees the new order afterwards.
                // The row builders below rely on this order, for example through the first-match
                // Find in the fourth-row step.
                calculationTimesList.Sort(CompareCalculationTimesByTimeDate);

                // The first row also receives the scheme, unlike the other row builders.
                List<CalculationGantTimeCargo> firstGanttRows = GetCalculationTimesFirstGanttRows(calculationTimesList,
                    schemeCargo, timeTypes);

                // Sjekk hvis vi har en løpende tid og/eller tidstyper som ikke gir seg selv i andre rader.
                List<CalculationGantTimeCargo> secondGanttRows = GetCalculationTimesSecondGanttRows(calculationTimesList, timeTypes,
                    ref ganttResult);

                // Every row builder reads the same normalized and sorted list, and none of the
                // shown filters change it.
                List<CalculationGantTimeCargo> thirdGanttRows = GetCalculationTimesThirdGanttRows(calculationTimesList, timeTypes);

                // The fourth row is built last, after the other rows, from the same sorted list.
                List<CalculationGantTimeCargo> fourthGanttRows = GetCalculationTimesFourthGanttRows(calculationTimesList, timeTypes);
                // Concat keeps the bars grouped by row, first through fourth, in the result list.
                ganttResult.GanttTimeCargos.AddRange(
                    firstGanttRows.Concat(secondGanttRows).Concat(thirdGanttRows).Concat(fourthGanttRows)
                );

                // Must run after the rows have been added, because it searches GanttTimeCargos for
                // the flex, absence and core-time bars.
                AttachFlexZoneTimeCargos(ref ganttResult, workingTimeType);

                if (useLogging)
                {
                    Log.TraceExit(ganttResult);
                }
                return ganttResult;
            }
            catch (Exception exception)
            {
                // Logs with context, then rethrows with a bare throw so the original stack trace
                // is kept.
                Log.TraceCatch("Failure calculating scheme time cargo list to gantt format", exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the date fields of every entry in place, so the caller's objects are changed
        /// too.
        /// </summary>
        private void ConvertOldBerTiderDateTimeToMinValueForWinTid(List<CalculationTimesCargo> berTider)
        {
            foreach (CalculationTimesCargo berTid in berTider)
            {
                // Normalizes each entry's own date fields; the conversion itself lives on the
                // entry type.
                berTid.ConvertDatetimeFieldsDateToValidWintidMinValueDate();
            }
        }

        /// <summary>
        /// Used with Exists to decide whether any entry needs conversion. Only the date part is
        /// compared, so an entry at 08:00 on the WinTid minimum date returns false. One rounding
        /// value on any other date returns true.
        /// </summary>
        private static bool SomeDateValueNotMinValueOnList(CalculationTimesCargo c)
        {
            if (c.CalculationRoundingAfter.Date != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ||
                c.CalculationRoundingBefore.Date != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ||
                c.CalculationTimeFromTime.Date != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Predicate for picking first-row entries by RowType.
        /// </summary>
        private static bool SearchByFirstRow(CalculationTimesCargo c)
        {
            if (c.RowType == GantTimeTypeRow.FirstRow)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Predicate for picking second-row entries by RowType.
        /// </summary>
        private static bool SearchBySecondRow(CalculationTimesCargo c)
        {
            if (c.RowType == GantTimeTypeRow.SecondRow)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Predicate for picking third-row entries by RowType.
        /// </summary>
        private static bool SearchByThirdRow(CalculationTimesCargo c)
        {
            return (c.RowType == GantTimeTypeRow.ThirdRow);
        }

        /// <summary>
        /// Predicate for the fourth-row filter in GetCalculationTimesFourthGanttRows.
        /// </summary>
        private static bool SearchByFourthRow(CalculationTimesCargo c)
        {
            return (c.RowType == GantTimeTypeRow.FourthRow);
        }

        #endregion

        #region CalculationForms Functions

        /// <summary>
        /// Metode for å opprette og redigere beregningsskjema
        /// </summary>
        /// <param name="calculationForm">Objektet som skal oppdateres eller persisteres</param>
        /// <exception cref="ConstraintException"></exception>
        public void SaveCalculationFormWithRelations(CalculationFormWithRelationsCargo calculationForm)
        {
            // A null transaction makes the overload below create, abort and finalize its own
            // transaction.
            SaveCalculationFormWithRelations(calculationForm, null);
        }

        /// <summary>
        /// Metode for å opprette og redigere beregningsskjema
        /// </summary>
        /// <param name="calculationForm">Objektet som skal oppdateres eller persisteres</param>
        /// <exception cref="ConstraintException"></exception>
        internal void SaveCalculationFormWithRelations(CalculationFormWithRelationsCargo calculationForm, ITransactionHelper transaction)
        {
            // Trace entry for the save, logging the form and the given transaction.
            Log.TraceEntry(calculationForm, transaction);
            // When transaction is null this object is owned by the method; otherwise it belongs to
            // the caller, who decides on abort and finalize.
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // An unchanged form writes nothing, not even an audit entry.
                if (calculationForm.IsChanged)
                {
                    // Both names are validated before any database call, so invalid input fails
                    // without touching the database.
                    ValidateCalculationSchemeName(calculationForm.CalculationForm);
                    // The short name is checked right after the full name, before the uniqueness
                    // check in the database.
                    ValidateCalculationSchemeShortName(calculationForm.CalculationForm);
                    // sjekk først om vi har navnet fra før
                    if (_beregningskjemaSqlDb.CheckIfCalculationFormNameExist(calculationForm.Nr, calculationForm.Name, transactionObject))
                    {
                        // The name check receives the form number along with the name, and a clash
                        // stops the save before any insert or update.
                        throw new ConstraintException("Error: CalculationForm name=" + calculationForm.Name + "  already exist. Id=" + calculationForm.Nr + " not saved.");
                    }

                    // Holds the state before saving, which the audit log later compares against
                    // the saved state.
                    CalculationSchemeWithListsAuditLogCargo calculationSchemaCargoOld;
                    // New forms must not reuse an existing ID. Their old snapshot is empty, so
                    // every field appears as a change in the audit log.
                    if (calculationForm.IsNew)
                    {
                        // Checks the ID against the dictionary of existing schemes read through
                        // the same transaction.
                        if (ListCalculationSchemas(transactionObject).ContainsKey(calculationForm.Nr))
                        {
                            // The ID clash is reported as ConstraintException, the same type as a
                            // name clash.
                            throw new ConstraintException("Error: CalculationForm ID=" + calculationForm.Nr + "  already exist. Id=" + calculationForm.Nr + " not saved.");
                        }

                        // Inserts only the form itself; its zones and statics are handled in the
                        // step below.
                        _beregningskjemaSqlDb.NewCalculationForm(calculationForm.CalculationForm, transactionObject);
                        // An empty old snapshot stands for the state before a new form existed.
                        calculationSchemaCargoOld = new CalculationSchemeWithListsAuditLogCargo();
                    }
                    else
                    {
                        // The snapshot is taken before the update. Reading it afterwards would
                        // make the old and new states equal and hide the changes.
                        calculationSchemaCargoOld = GetCalculationSchemeWithListsForAuditLog(calculationForm.Nr, transactionObject);
                        // Updates only the form row; times, extras and zones follow below only
                        // when they changed.
                        _beregningskjemaSqlDb.UpdateCalculationForm(calculationForm.CalculationForm, transactionObject);
                    }

                    // Dette er ikke nødvendig hvis intet endres i CalculationTimes eller CalculationExtras.
                    if (calculationForm.CalculationTimes.IsChanged || calculationForm.CalculationExtras.IsChanged)
                    {
                        // Rewriting zones and statics is skipped when neither times nor extras
                        // changed. This saves the delete-and-insert cycle for header-only edits.
                        SaveZonesAndStaticsForCalculationForm(calculationForm, transactionObject);
                    }

                    // The new snapshot is read through the same transaction object as the writes
                    // above, after all of them.
                    var calculationSchemaCargoNew = GetCalculationSchemeWithListsForAuditLog(calculationForm.Nr, transactionObject);
                    // Stores the differences between the old and new snapshots in the same
                    // transaction as the save.
                    CalculationSchemeAuditLogHelper.SaveCalculationSchemeAuditLogChanges(calculationSchemaCargoOld, calculationSchemaCargoNew, transactionObject);
                }
            }
            catch (Exception ex)
            {
                // The exception is traced before any abort and rethrow.
                Log.TraceCatch(ex);
                // Only a transaction owned by this method is aborted, and a caller's transaction
                // is left for the caller to handle.
                if (transaction == null) 
                {
                    // Aborting here undoes the form write before the exception is rethrown.
                    transactionObject.Abort();
                }
                // Rethrown with a bare throw so callers still see the original exception and its
                // stack trace.
                throw;
            }
            finally
            {
                // Runs on success and after an abort alike, and again only for an owned
                // transaction.
                if (transaction == null)
                {
                    // Finalizing runs even after Abort, because the finally block always executes.
                    transactionObject.FinalizeTransaction();
                }
            }
            // Reached only when no exception escaped, so failed saves have no exit trace.
            Log.TraceExit();
        }

        /// <summary>
        /// Reads the audit snapshot without a caller transaction.
        /// </summary>
        public CalculationSchemeWithListsAuditLogCargo GetSchemeWithRelationsForAuditLogging(int schemeId)
        {
            return GetCalculationSchemeWithListsForAuditLog(schemeId, null);
        }

        /// <summary>
        /// The full name is required: null, empty, whitespace-only or too long all fail with the
        /// same message.
        /// </summary>
        private void ValidateCalculationSchemeName(BeregningsskjemaCargo scheme)
        {
            // Whitespace-only names fail the same way as empty ones.
            if (string.IsNullOrWhiteSpace(scheme.SkjemaNavn) || scheme.SkjemaNavn.Length > MaxLengthForSchemeFullName)
            {
                // The message combines the localized field name with the allowed maximum length.
                throw new ValidationException(WinTid.SetupName + " - " + string.Format(WinTid.MustNotExceed, MaxLengthForSchemeFullName));
            }
        }

        /// <summary>
        /// The short name is optional. For null, ?.Length yields null and null &gt; int is false,
        /// so only a name that is too long fails.
        /// </summary>
        private void ValidateCalculationSchemeShortName(BeregningsskjemaCargo scheme)
        {
            // Empty and whitespace short names pass, because only length is checked.
            if (scheme.KortSkjemaNavn?.Length > MaxLengthForSchemeShortName)
            {
                // The message uses the short-name label together with the short-name length limit.
                throw new ValidationException(WinTid.CalculationFormShortName + " - " + string.Format(WinTid.MustNotExceed, MaxLengthForSchemeShortName));
            }
        }

        /// <summary>
        /// Valgt beregningsskjema kan inneholde default ikoner og endrede tider. Metoden kan opprette nye soner og statiske data for valgt beregningsskjema
        /// </summary>
        /// <param name="calculationForm">Endret eller ikke endret beregningsskjema som inneholder opplysninger som nye sonedata og nye statiske data</param>
        public void SaveZonesAndStaticsForCalculationForm(CalculationFormWithRelationsCargo calculationForm)
        {
            // Runs in its own transaction, which is created, aborted and finalized inside the
            // overload below.
            SaveZonesAndStaticsForCalculationForm(calculationForm, null);
        }

        /// <summary>
        /// Valgt beregningsskjema kan inneholde default ikoner og endrede tider. Metoden kan opprette nye soner og statiske data for valgt beregningsskjema
        /// </summary>
        /// <param name="calculationForm">Endret eller ikke endret beregningsskjema som inneholder opplysninger som nye sonedata og nye statiske data</param>
        internal void SaveZonesAndStaticsForCalculationForm(CalculationFormWithRelationsCargo calculationForm, ITransactionHelper transaction)
        {
            // Trace entry for rewriting zones and statics.
            Log.TraceEntry(calculationForm, transaction);
            // Same ownership rule as in SaveCalculationFormWithRelations: abort and finalize only
            // when transaction is null.
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                //Opprett lister med objekter som skal persisteres
                List<CalculationRoundingCargo> calculationRoundingList;
                // The extras list produced below is not saved; extras are written from
                // calculationForm.CalculationExtras further down.
                List<CalculationExtraCargo> calculationExtraList;
                // Statics produced from the form are saved after all deletes are done.
                List<CalculationStaticCargo> calculationStaticList;
                // Zones are saved last, after the statics.
                List<CalculationZoneCargo> calculationZoneList;
                // These time entries replace all stored times for the form number.
                List<CalculationTimesCargo> calculationTimesList;
                // Derives all five lists from the form before anything is deleted, so a failure
                // here leaves the stored data as it was.
                calculationForm.CreateZonesAndStaticsForCalculationForm(out calculationRoundingList, out calculationExtraList, out calculationStaticList, out calculationZoneList, out calculationTimesList);

                //Persister endringer vedkommende beregningsskjema
                DeleteCalculationTimesWithGivenSchemaNumber(calculationForm.Nr, transactionObject);
                // Statics for this form number are deleted before the new ones are inserted.
                _beregningskjemaSqlDb.DeleteCalculationStatic(calculationForm.Nr, transactionObject);
                // Roundings are deleted and then inserted again right away, before the remaining
                // deletes.
                _beregningskjemaSqlDb.DeleteCalculationRounding(calculationForm.Nr, transactionObject);
                // New roundings are written in the same transaction as the deletes.
                SaveCalculationRounding(calculationRoundingList, transactionObject);
                // Extras are deleted by form number and inserted again below from the form's own
                // collection.
                DeleteCalculationExtrasWithSchemaNumberGiven(calculationForm.Nr, transactionObject);
                // Zones are deleted by CalculationForm.SkjemaNr, while the other deletes use
                // calculationForm.Nr.
                _beregningskjemaSqlDb.DeleteCalculationZone(calculationForm.CalculationForm.SkjemaNr, transactionObject);

                //Legg til objekter i databasen
                foreach (var calculationTimesCargo in calculationTimesList)
                {
                    // Each time entry is inserted one by one in the same transaction.
                    _beregningskjemaSqlDb.AddCalculationTime(calculationTimesCargo, transactionObject);
                }
                foreach (var calculationExtraCargo in calculationForm.CalculationExtras)
                {
                    // Extras come from the form itself, so extras the form no longer contains stay
                    // deleted.
                    AddCalculationExtras(calculationExtraCargo, transactionObject);
                }
                // Statics are inserted before zones, in the shared transaction.
                SaveCalculationStatics(calculationStaticList, transactionObject);
                // Zones are written last, after times, extras and statics.
                SaveCalculationZones(calculationZoneList, transactionObject);
            }
            catch (Exception ex)
            {
                // Any failure during delete or insert is traced here before the abort.
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    // Aborting an owned transaction undoes the deletes as well, so the old zones
                    // and statics come back.
                    transactionObject.Abort();
                }
                // Bare throw keeps the original exception for the caller.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    // Finalizing happens in finally, whether the save succeeded or failed.
                    transactionObject.FinalizeTransaction();
                }
            }
            // Only successful runs reach the exit trace.
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts every zone. With a caller transaction it only writes, and without one it owns
        /// the abort and finalize.
        /// </summary>
        private void SaveCalculationZones(List<CalculationZoneCargo> calculationZoneList, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationZoneList, transaction);
            // Gets an owned transaction only when none was passed.
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                foreach (CalculationZoneCargo calculationZoneCargo in calculationZoneList)
                {
                    // Zones are inserted one by one; a failure stops the loop and goes to the
                    // catch block.
                    _beregningskjemaSqlDb.AddCalculationZone(calculationZoneCargo, transactionObject);
                }
            }
            catch (Exception exception)
            {
                // Traces the failure with its context before aborting and rethrowing.
                Log.TraceCatch("En feil oppsto ved lagring  av calculationZone", exception);
                if (transaction == null)
                {
                    // Only an owned transaction is aborted, and a caller's is left alone.
                    transactionObject.Abort();
                }
                // Rethrows so that SaveZonesAndStaticsForCalculationForm aborts as well.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    // An owned transaction is finalized whether the inserts succeeded or not.
                    transactionObject.FinalizeTransaction();
                }
            }

            // The exit trace is reached only on success.
            Log.TraceExit();
        }

        /// <summary>
        /// Builds one zone row per extra and per static zone whose end falls inside any of that
        /// extra's five time windows. Zone numbers are collected per extra without duplicates, and
        /// each row copies category, type, day, day type and weekday flags from the extra.
        /// </summary>
        protected List<CalculationZoneCargo> CreateZonesFromCalculationExtrasAndStatics(List<CalculationStaticCargo> calculationStaticList, RelationCargoList<CalculationExtraCargo> relationCargoList)
        {
            // Stays empty when there are no extras or no static ends inside their windows.
            List<CalculationZoneCargo> newCalculationZoneCargoList = new List<CalculationZoneCargo>();

            foreach (var calculationExtraCargo in relationCargoList)
            {
                // A fresh list for each extra, so the same zone number can occur for different
                // extras but only once per extra.
                List<int> zonesNrList = new List<int>();
                //Legger til soner som strekker seg over kl 00:00
                ZonesCalculationExtrasStrechsOver(calculationExtraCargo.BerTillFraKlokke1, calculationExtraCargo.BerTillTilKlokke1, calculationExtraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FirstTime), calculationStaticList, zonesNrList);
                // All five windows share zonesNrList, so a zone hit by two windows of one extra is
                // added only once.
                ZonesCalculationExtrasStrechsOver(calculationExtraCargo.BerTillFraKlokke2, calculationExtraCargo.BerTillTilKlokke2, calculationExtraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.SecondTime), calculationStaticList, zonesNrList);
                ZonesCalculationExtrasStrechsOver(calculationExtraCargo.BerTillFraKlokke3, calculationExtraCargo.BerTillTilKlokke3, calculationExtraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.ThirdTime), calculationStaticList, zonesNrList);
                ZonesCalculationExtrasStrechsOver(calculationExtraCargo.BerTillFraKlokke4, calculationExtraCargo.BerTillTilKlokke4, calculationExtraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FourthTime), calculationStaticList, zonesNrList);
                // The fifth window is checked the same way as the first four.
                ZonesCalculationExtrasStrechsOver(calculationExtraCargo.BerTillFraKlokke5, calculationExtraCargo.BerTillTilKlokke5, calculationExtraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FifthTime), calculationStaticList, zonesNrList);
                foreach (var zoneNr in zonesNrList)
                {
                    // Builds one zone row for each collected zone number of this extra.
                    CalculationZoneCargo tmpCalculationZoneCargo = new CalculationZoneCargo
                    {
                        SkjemaNr = calculationExtraCargo.SkjemaNr,
                        SkKategori = calculationExtraCargo.KategoriNr,
                        SkTillTypeNr = calculationExtraCargo.BerTillTyperNr,
                        //Dagnr fra BEREGNINGSTID er basert på verdiene 1 og 2 for hhv 1. dag og 2. dag, mens SoneDager er 0 og 1 for 1. og 2. dag.
                        SkDagNr = calculationExtraCargo.BerTillDagnr1 - 1
                    };
                    // Day type 0 is stored as -1 in the zone, and every other value is copied as
                    // it is.
                    if (calculationExtraCargo.BerTillDagtype == 0)
                        tmpCalculationZoneCargo.SkDagtype = -1;
                    else
                        tmpCalculationZoneCargo.SkDagtype = calculationExtraCargo.BerTillDagtype;
                    // The weekday flags are copied one to one from the extra.
                    tmpCalculationZoneCargo.SkMandag = calculationExtraCargo.BerTillMandag;
                    tmpCalculationZoneCargo.SkTirsdag = calculationExtraCargo.BerTillTirsdag;
                    tmpCalculationZoneCargo.SkOnsdag = calculationExtraCargo.BerTillOnsdag;
                    tmpCalculationZoneCargo.SkTorsdag = calculationExtraCargo.BerTillTorsdag;
                    tmpCalculationZoneCargo.SkFredag = calculationExtraCargo.BerTillFredag;
                    tmpCalculationZoneCargo.SkLordag = calculationExtraCargo.BerTillLordag;
                    tmpCalculationZoneCargo.SkSondag = calculationExtraCargo.BerTillSondag;
                    // The replacement category is taken unchanged from the extra.
                    tmpCalculationZoneCargo.ErstattKategoriNr = calculationExtraCargo.ErstattKategoriNr;
                    // The zone number is the only field that differs between rows from the same
                    // extra.
                    tmpCalculationZoneCargo.SkTidssoneNr = zoneNr;
                    // Rows are added in extra order, and within an extra in the order the zone
                    // numbers were found.
                    newCalculationZoneCargoList.Add(tmpCalculationZoneCargo);
                }
            }
            // The list only holds rows for extras with at least one matching zone.
            return newCalculationZoneCargoList;
        }

        /// <summary>
        /// Adds the zone number of each static whose end lies after the window start and no later
        /// than the window end. The clock times are shifted by whole days so that windows crossing
        /// midnight can be compared.
        /// </summary>
        private void ZonesCalculationExtrasStrechsOver(DateTime startTime, DateTime endTime, int day, List<CalculationStaticCargo> originalCalculationStaticList, List<int> strechsOverList)
        {
            foreach (var cargo in originalCalculationStaticList)
            {
                // The static's end day sets how many days are added to its end clock time.
                int endDay = cargo.SluttDag;

                // End day 99 gets no fixed day of its own. It follows the extra: day 1 maps to 1
                // and any other day maps to 2.
                if (endDay == 99)
                {
                    if (day == 1)
                    {
                        endDay = 1;
                    }
                    else
                    {
                        endDay = 2;
                    }
                }

                // Upper bound: the static end must not pass the window end shifted by day - 1. For
                // example, an extra on day 2 ending at 02:00 gives a limit of 02:00 one day later.
                if (cargo.TilKlokke.AddDays(endDay) <= endTime.AddDays(day - 1))
                {
                    // Lower bound: when start > end the window crosses midnight and its start
                    // moves back one more day. For example, 22:00–02:00 on day 2 gives 22:00 on
                    // day 0 to 02:00 on day 1, so a static ending at 00:00 with end day 1 matches.
                    if (cargo.TilKlokke.AddDays(endDay) > startTime.AddDays(startTime > endTime ? day - 2 : day - 1))
                    {
                        // Prevents duplicates across all five windows of the same extra.
                        if (!strechsOverList.Contains(cargo.SoneNr))
                        {
                            strechsOverList.Add(cargo.SoneNr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts every static with the same transaction ownership rule as SaveCalculationZones.
        /// </summary>
        private void SaveCalculationStatics(List<CalculationStaticCargo> calculationStaticList, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationStaticList, transaction);
            // The transaction is owned here only when none was passed in.
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                foreach (var calculationStaticCargo in calculationStaticList)
                {
                    // The inserts stop at the first failure, which then goes to the catch block.
                    _beregningskjemaSqlDb.AddCalculationStatic(calculationStaticCargo, transactionObject);
                }
            }
            catch (Exception exception)
            {
                // Traces the failure with its context before aborting and rethrowing.
                Log.TraceCatch("En feil oppsto ved lagring  av calculationStatic", exception);
                if (transaction == null)
                {
                    // Aborting only an owned transaction leaves a caller's work to the caller.
                    transactionObject.Abort();
                }
                // Rethrows so that the caller's own catch block runs as well.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    // An owned transaction is finalized whether the inserts succeeded or failed.
                    transactionObject.FinalizeTransaction();
                }
            }
            // Only a successful run reaches the exit trace.
            Log.TraceExit();
        }

        #endregion CalculationStatics Functions
    }
}
