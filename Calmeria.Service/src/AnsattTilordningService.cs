/*
 * Reads and writes the calendar, deviation-calendar, scheme and wage-group assignments of employee
 * positions, mostly by passing each request to a single AnsattTilordningSqlDB instance created in
 * the constructor. Most operations come in pairs: a public method that passes a null transaction,
 * and an internal overload that takes an ITransactionHelper so that several calls can run in one
 * caller-supplied transaction. The larger pieces decide which calculation schemes apply.
 * HentBeregningsSkjema does this for one day. GetCalculationSchemesInDateInterval does it for many
 * positions and days: it first loads day records, deviations, calendar assignments and calendar
 * data into lookup maps, then picks one source per day in a fixed order. Scheme changes go through
 * ByttSkjema, which updates the deviation and the day record and logs a correction, all on the
 * same transaction.
 */
using MethodBoundaryAspect.Fody.Attributes;using SupportLibrary.SupportLib;
using Calmeria.DataAccess;
using Calmeria.Service.DataMonitor;

namespace Calmeria.Service;

using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AnsattTilordning;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using SupportLibrary.Logging;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

public class AnsattTilordningService : AbstractService
{
		
    /// <summary>
    /// Shared trace logger used for entry, exit and caught-error tracing throughout the class.
    /// </summary>
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AnsattTilordningService));
    
    private const string BeggeSkjema = "1";

    /// <summary>
    /// These helper services are created once per instance. The interval scheme lookup and
    /// MapCalculationSchemesToDates reuse them, while several other methods create their own local
    /// service instances instead.
    /// </summary>
    private readonly RegistreringService _registreringService = new RegistreringService();
    private readonly KalenderService _kalenderService = new KalenderService();
    private readonly BeregningskjemaService _calculationSchemeService = new BeregningskjemaService();

		/// <summary>
		/// Every direct database call in this instance goes through this one data-access object,
		/// assigned in the constructor.
		/// </summary>
		private readonly AnsattTilordningSqlDB _ansattTilordningSqlDb;
    /// <summary>
    /// Above this many position ids, GetDeviationCalendarsInIntervalForPositionsInList fetches
    /// deviations for all positions and filters them in memory instead of sending the id list to
    /// the database. At exactly 5000 ids the list is still passed.
    /// </summary>
    public const int NumberOfItemsInListWhereAllIsFaster = 5000;
    public const int SaveDeviationEntriesBatchSize = 30;
		public AnsattTilordningService()
		{
			Log.TraceEntry();
				_ansattTilordningSqlDb = new AnsattTilordningSqlDB();
			Log.TraceExit();
    }

    /// <summary>
    /// Henter hvilken kalender ansatt har for angitt dato
    /// </summary>
    /// <param name="ansattNr">Ansattnr som det skal sjekkes for</param>
    /// <param name="dato">Datoen det skal sjekkes for</param>
    /// <returns>En AnsattTilordningCargo med informasjon hentet fra databasen</returns>
    public AnsattKalenderCargo HentKalender(long ansattNr, DateTime dato)
    {
        // Returns null when the position has no calendar on the date, because the internal
        // overload takes FirstOrDefault of a list lookup.
        return HentKalender(ansattNr, dato, null);
    }

    public AnsattAvvikKalenderCargo HentAvvikKalender(long ansattNr, DateTime dato)
    {
        // Looks only at the single day dato to dato and returns null when no deviation is stored
        // for it.
        return HentAvvikKalender(ansattNr, dato, null);
    }

    public void SavePositionCalendarDeviation(AnsattAvvikKalenderCargo calendarDeviation)
    {
        SavePositionCalendarDeviation(calendarDeviation, null);
    }

    /// <summary>
    /// Public entry point that takes a caller's transaction. Because the transaction is not null,
    /// the internal overload neither aborts nor finalizes it, so the caller must finish it.
    /// </summary>
    public void SavePositionCalendarDeviationPublicTransaction(AnsattAvvikKalenderCargo calendarDeviation, ITransactionHelper transaction)
    {
        SavePositionCalendarDeviation(calendarDeviation, transaction);
    }

    internal void SavePositionCalendarDeviation(AnsattAvvikKalenderCargo calendarDeviation, ITransactionHelper transaction)
    {
        Log.TraceEntry(calendarDeviation, transaction);
        // When transaction is null, the object obtained here belongs to this method: it is aborted
        // in the catch and finalized in finally. A caller-supplied transaction is left untouched,
        // so the caller decides how it ends. The same ownership pattern repeats in the other
        // internal overloads below.
        var t = DataHelper.GetTransactionObject(transaction);
        try
        {
            // IsNew selects an insert, and otherwise IsChanged selects an update. A cargo that is
            // neither new nor changed is skipped without error and costs no database call.
            if (calendarDeviation.IsNew)
            {
                _ansattTilordningSqlDb.LagreAnsattAvvikKalender(calendarDeviation, t);
            }
            else if (calendarDeviation.IsChanged)
            {
                _ansattTilordningSqlDb.UpdateEmployeeDeviationCalendar(calendarDeviation, t);
            }
        }
        catch (Exception e)
        {
            Log.TraceCatch($"Failed to save position calendar deviation for position: {calendarDeviation.AnsattNr} on {calendarDeviation.Dato}", e);
            if (transaction == null) t.Abort();
            throw;
        }
        finally
        {
            // Runs after both success and failure, but only for a transaction this method obtained
            // itself.
            if (transaction == null) t.FinalizeTransaction();
        }
        Log.TraceExit();
    }

		public void SaveMultipleEmployeeDeviationCargos(List<AnsattAvvikKalenderCargo> deviationList)
		{
			SaveMultipleEmployeeDeviationCargos(deviationList, null);
		}
		
		[Log]
		internal void SaveMultipleEmployeeDeviationCargos(List<AnsattAvvikKalenderCargo> deviationList, ITransactionHelper transaction)
		{
			// The whole list goes to the data layer in one call inside the wrapper. Unlike
			// AddOrUpdatePositionDeviationCalendarsInBatches, this method does not check for a
			// null or empty list first.
			DataHelper.TransactionWrapper(transaction, (t) => {
				_ansattTilordningSqlDb.SaveMultipleEmployeeDeviationCargos(deviationList, t); });
		}

    public void UpdateEmployeeDeviationCalendarsOnDates(AnsattAvvikKalenderCargo cargo, List<long> positionIds, List<DateTime> dates)
    {
        UpdateEmployeeDeviationCalendarsOnDates(cargo, positionIds, dates, null);
    }

    internal void UpdateEmployeeDeviationCalendarsOnDates(AnsattAvvikKalenderCargo cargo, List<long> positionIds, List<DateTime> dates,
        ITransactionHelper transaction)
    {
        // When called from UpdatePositionDeviationCalendars, positionIds and dates come from one
        // group, so dates holds a single date there.
        Log.TraceEntry(cargo, dates, positionIds, transaction);
        var t = DataHelper.GetTransactionObject(transaction);
        try
        {
            // Passes the template cargo together with the position and date lists to a single
            // data-layer update.
            _ansattTilordningSqlDb.UpdateEmployeeDeviationCalendarOnDates(cargo, positionIds, dates, t);
            Log.TraceExit();
        }
        catch (Exception e)
        {
            Log.TraceCatch("Failed updating multiple employee deviation cargos", e);
            if (transaction == null) t.Abort();
            throw;
        }
        finally
        {
            if (transaction == null) t.FinalizeTransaction();
        }
    }

    public void AddOrUpdatePositionDeviationCalendarsInBatches(List<AnsattAvvikKalenderCargo> deviationCalendars)
    {
        AddOrUpdatePositionDeviationCalendarsInBatches(deviationCalendars, null);
    }
    
    [Log]
    internal void AddOrUpdatePositionDeviationCalendarsInBatches(List<AnsattAvvikKalenderCargo> deviationCalendars, ITransactionHelper transaction)
    {
        // A null or empty input returns before any transaction is touched.
        if (deviationCalendars.IsNullOrEmpty()) return;
        
        DataHelper.TransactionWrapper(transaction, (t) => {
            
            // New cargos are inserted in one batch and the rest are updated in groups. The split
            // looks only at IsNew, so an existing cargo goes to the update path even when
            // IsChanged is false.
            var toSave = deviationCalendars.Where(x => x.IsNew).ToList(); 
            
            if (toSave.Count > 0) 
                SaveMultipleEmployeeDeviationCargos(toSave, t);

            var toUpdate = deviationCalendars.Where(x => !x.IsNew).ToList();
            
            if (toUpdate.Count > 0)
                UpdatePositionDeviationCalendars(toUpdate, t);
            
            // Runs for the full input, both inserted and updated cargos, after both writes and on
            // the same t. This way the day records on every affected date are refreshed in the
            // same transaction as the deviation writes.
            UpdateAnsattDatoOnDatesAffectedByDeviationChanges(deviationCalendars, t);
        });
    }

    public void ReplacePositionsAnsattDatoFromCorrectedSchemesInDateRange(long positionId, DateTimeInterval interval)
    {
        ReplacePositionsAnsattDatoFromCorrectedSchemesInDateRange(positionId, interval, null);
    }
    
    [Log]
    internal void ReplacePositionsAnsattDatoFromCorrectedSchemesInDateRange(long positionId, DateTimeInterval interval, ITransactionHelper transaction)
    {
        DataHelper.TransactionWrapper(transaction, (t) => {
            // All work is done by the data layer. This method only supplies the transaction
            // wrapper around it.
            _ansattTilordningSqlDb.ReplacePositionsAnsattDatoFromCorrectedSchemesInDateRange(positionId, interval, t);
        });
    }

    public void UpdateAnsattDatoOnDatesAffectedByDeviationChanges(List<AnsattAvvikKalenderCargo> deviationCalendarsToUpdate)
    {
	    UpdateAnsattDatoOnDatesAffectedByDeviationChanges(deviationCalendarsToUpdate, null);
    }

    [Log]
    internal void UpdateAnsattDatoOnDatesAffectedByDeviationChanges(List<AnsattAvvikKalenderCargo> deviationCalendarsToUpdate, ITransactionHelper transaction)
    {
	    DataHelper.TransactionWrapper(transaction, (t) => {
		    
		    // Groups by scheme pair and date, so each group is a set of positions that get the
		    // same two scheme numbers on one day. Example: positions 1 and 2 with schemes (10, 20)
		    // on day D, and position 3 with (10, 20) on day E, form two groups: {1, 2} on D and
		    // {3} on E.
		    var groups = deviationCalendarsToUpdate.GroupBy(x => (x.MSkjemaNr, x.PSkjemaNr, x.Dato)).ToList();

		    foreach (var group in groups)
		    {
					    		
			    // Every cargo in a group shares MSkjemaNr and PSkjemaNr, so the first cargo is
			    // enough to supply them.
			    AnsattAvvikKalenderCargo anchorCargo = group.First();
					    
			    // Since Dato is part of the group key, this list always holds exactly one date.
			    List<DateTime> dates = group.Select(x => x.Dato).Distinct().ToList();
			    
			    List<long> employees = group.Select(x => x.AnsattNr).Distinct().ToList();
			    
			    // Makes one data-layer call per group, with the group's scheme pair, its distinct
			    // positions and its date, all on the wrapper's t.
			    _ansattTilordningSqlDb.UpdateAnsattDatoSchemesForPositionOnDatesAndSetDaysUncalculated(anchorCargo.MSkjemaNr, 
			    	anchorCargo.PSkjemaNr, employees, dates, t);
		    }
	    });
    }

    /// <summary>
    /// Uses the same grouping as UpdateAnsattDatoOnDatesAffectedByDeviationChanges, but writes the
    /// deviation rows themselves. Only the first cargo of each group is passed on as the template;
    /// apart from AnsattNr and Dato, the values of the other cargos in the group are not sent. t is
    /// passed straight through, so the updates join whatever transaction the caller holds.
    /// </summary>
    private void UpdatePositionDeviationCalendars(List<AnsattAvvikKalenderCargo> deviationCalendarsToUpdate, ITransactionHelper t)
    {
        var groups = deviationCalendarsToUpdate.GroupBy(x => (x.MSkjemaNr, x.PSkjemaNr, x.Dato)).ToList();

        foreach (var group in groups)
        {
            AnsattAvvikKalenderCargo anchorCargo = group.First();
            
            List<DateTime> dates = group.Select(x => x.Dato).Distinct().ToList();
            
            List<long> employees = group.Select(x => x.AnsattNr).Distinct().ToList();
            
            UpdateEmployeeDeviationCalendarsOnDates(anchorCargo, employees, dates, t);
        }
    }

    /// <summary>
    /// Henter hvilket skjema ansatt har for angitt dato
    /// </summary>
    /// <param name="ansattNr">Ansattnr for den som det skal hentes skjema for</param>
    /// <param name="dato">Datoen det skal hentes skjema for</param>
    /// <param name="hentKunMonstring">Om det kun skal hentes info om monstringsskjema</param>
    /// <returns>AnsattBeregningSkjemaCargo</returns>
    public AnsattBeregningSkjemaCargo HentBeregningsSkjema(long ansattNr, DateTime dato, bool hentKunMonstring)
    {
	    // No pre-loaded cargos are passed, so the internal overload looks up the deviation, the
	    // day record and the calendar data itself.
	    return HentBeregningsSkjema(ansattNr, dato, hentKunMonstring, null);
    }

    public int HentLonnsgruppeForAnsatt(long ansattNr)
    {
        // Looks up the wage group valid today; the date is first passed through
        // DataHelper.DateTime2dbDateTimeFormat. There is no fallback to a future wage group here,
        // unlike GetWageGroupIdForPositionsPeriodFetching.
        return this.GetWageGroupIdForPositionOnDate(ansattNr,
            DataHelper.DateTime2dbDateTimeFormat(System.DateTime.Now.Date), null);
    }

    /// <summary>
    /// Maps employee position ids to their current wage group ids
    /// </summary>
    /// <param name="positionIds">list of position ids to retrieve wage group for</param>
    /// <returns>dictionary from position id to wage group id for those positions that have wage groups</returns>
    public Dictionary<long, int> MapEmployeePositionIdToWageGroupId(List<long> positionIds)
    {
        // Resolves every id in positionIds against today's date in one data-layer call, not one
        // call per position.
        return MapEmployeePositionIdToWageGroupId(positionIds, DataHelper.DateTime2dbDateTimeFormat(System.DateTime.Now.Date), null);
    }
    internal int HentLonnsgruppeForAnsatt(long ansattNr, ITransactionHelper transaction)
    {
        return this.GetWageGroupIdForPositionOnDate(ansattNr,
            DataHelper.DateTime2dbDateTimeFormat(System.DateTime.Now.Date), transaction);
    }

    public int HentLonnsgruppeForAnsatt(long ansattNr, DateTime dato)
    {
        // Plain lookup for the given date. Whatever the data layer returns or throws for a date
        // without a wage group reaches the caller unchanged.
        return this.GetWageGroupIdForPositionOnDate(ansattNr, dato, null);
    }

    /// <summary>
    /// Metoden henter gjeldende overtidskode for angitt ansattnr
    /// </summary>
    /// <param name="ansattNr">Ansattnr det skal hentes gjeldende overtidskode for</param>
    /// <param name="dato">Datoen som oppslaget gjelder for</param>
    /// <returns>GeneriskIdOgVerdiListe[int, string]</returns>
    public GeneriskIdOgVerdiListe<int, string> GetCurrentOvertime(long ansattNr, DateTime dato)
    {
	    return GetCurrentOvertime(ansattNr, dato, null);
    }
    
    internal GeneriskIdOgVerdiListe<int, string> GetCurrentOvertime(long ansattNr, DateTime dato, ITransactionHelper transaction)
    {
	    Log.TraceEntry(ansattNr, dato, transaction);
	    var t = DataHelper.GetTransactionObject(transaction);
	    GeneriskIdOgVerdiListe<int, string> nrNavnListe;
	    try
	    {
				    // The list from the data layer is returned unchanged. On failure an owned
				    // transaction is aborted and the exception rethrown after tracing.
				    nrNavnListe = _ansattTilordningSqlDb.GetCurrentOvertime(ansattNr, dato, t);
	    }
	    catch (Exception e)
	    {
		    Log.TraceCatch(
			    "En feil oppsto ved henting av ansatts Kalender. Ansattnr: "
			    + ansattNr, e);
		    if (transaction == null) t.Abort();
		    throw;
	    }
	    finally
	    {
		    if (transaction == null) t.FinalizeTransaction();
	    }

	    Log.TraceExit(nrNavnListe);
	    return nrNavnListe;
    }
    
    /// <summary>
    /// Metoden henter gjeldende kostnadssted for angitt ansattnr
    /// </summary>
    /// <param name="ansattNr">Ansattnr det skal hentes gjeldende kostnadssted for</param>
    /// <param name="dato">Datoen som oppslaget gjelder for</param>
    /// <returns>GeneriskIdOgVerdiListe[int, string]</returns>
    public GeneriskIdOgVerdiListe<int, string> GetCurrentKsted(long ansattNr, DateTime dato)
    {
	    return GetCurrentKsted(ansattNr, dato, null);
    }
    
    internal GeneriskIdOgVerdiListe<int, string> GetCurrentKsted(long ansattNr, DateTime dato, ITransactionHelper transaction)
    {
	    Log.TraceEntry(ansattNr, dato, transaction);
	    var t = DataHelper.GetTransactionObject(transaction);
	    GeneriskIdOgVerdiListe<int, string> nrNavnListe;
	    try
	    {
				    // Same owned-transaction pattern as GetCurrentOvertime. Only the data-layer
				    // call and the trace text differ.
				    nrNavnListe = _ansattTilordningSqlDb.GetCurrentKsted(ansattNr, dato, t);
	    }
	    catch (Exception e)
	    {
		    Log.TraceCatch(
			    "En feil oppsto ved henting av ansatts kostnadssted. Ansattnr: "
			    + ansattNr, e);
		    if (transaction == null) t.Abort();
		    throw;
	    }
	    finally
	    {
		    if (transaction == null) t.FinalizeTransaction();
	    }

	    Log.TraceExit(nrNavnListe);
	    return nrNavnListe;
    }
    
    /// <summary>
    /// Metoden henter gjeldende kalender for angitt ansattnr
    /// </summary>
    /// <param name="ansattNr">Ansattnr det skal hentes gjeldende kalender for</param>
    /// <param name="dato">Datoen som oppslaget gjelder for</param>
    /// <returns>GeneriskIdOgVerdiListe[int, string]</returns>
    public GeneriskIdOgVerdiListe<int, string> GetCurrentCalendar(long ansattNr, DateTime dato)
    {
	    return GetCurrentCalendar(ansattNr, dato, null);
    }
    
    internal GeneriskIdOgVerdiListe<int, string> GetCurrentCalendar(long ansattNr, DateTime dato, ITransactionHelper transaction)
    {
	    Log.TraceEntry(ansattNr, dato, transaction);
	    var t = DataHelper.GetTransactionObject(transaction);
	    GeneriskIdOgVerdiListe<int, string> nrNavnListe;
	    try
	    {
				    // Returns the data layer's list for the date without any filtering.
				    nrNavnListe = _ansattTilordningSqlDb.GetCurrentCalendar(ansattNr, dato, t);
	    }
	    catch (Exception e)
	    {
		    Log.TraceCatch(
			    "En feil oppsto ved henting av ansatts Kalender. Ansattnr: "
			    + ansattNr, e);
		    if (transaction == null) t.Abort();
		    throw;
	    }
	    finally
	    {
		    if (transaction == null) t.FinalizeTransaction();
	    }

	    Log.TraceExit(nrNavnListe);
	    return nrNavnListe;
    }
    
    /// <summary>
    /// Metoden henter navn på angitt pfelt
    /// </summary>
    /// <param name="type">Pfeltet som det skal hentes navn på</param>
    /// <param name="pfeltNr">Pfeltnr det skal hentes navn på</param>
    /// <returns>GeneriskIdOgVerdiListe[string, string]</returns>
    public GeneriskIdOgVerdiListe<string, string> GetPfeltName(PfeltTypeEnum type, string pfeltNr)
    {
	    return GetPfeltName(type, pfeltNr, null);
    }
    
    internal GeneriskIdOgVerdiListe<string, string> GetPfeltName(PfeltTypeEnum type, string pfeltNr, ITransactionHelper transaction)
    {
	    Log.TraceEntry(type, pfeltNr, transaction);
	    var t = DataHelper.GetTransactionObject(transaction);
	    GeneriskIdOgVerdiListe<string, string> nrNavnListe;
	    try
	    {
				    // Looks up by pfelt type and number only, with no position or date involved.
				    nrNavnListe = _ansattTilordningSqlDb.GetPfeltName(type, pfeltNr, t);
	    }
	    catch (Exception e)
	    {
		    Log.TraceCatch(
			    "En feil oppsto ved henting av ansatts Pfelt. PfeltNr: "
			    + pfeltNr, e);
		    if (transaction == null) t.Abort();
		    throw;
	    }
	    finally
	    {
		    if (transaction == null) t.FinalizeTransaction();
	    }

	    Log.TraceExit(nrNavnListe);
	    return nrNavnListe;
    }
    
    /// <summary>
    /// Metoden henter gjeldende lønnsgruppe for angitt ansattnr
    /// </summary>
    /// <param name="ansattNr">Ansattnr det skal hentes gjeldende lønnsgruppe for</param>
    /// <param name="dato">Datoen som oppslaget gjelder for</param>
    /// <returns>GeneriskIdOgVerdiListe[int, string]</returns>
    public GeneriskIdOgVerdiListe<int, string> GetCurrentLonnsgruppe(long ansattNr, DateTime dato)
    {
	    return GetCurrentLonnsgruppe(ansattNr, dato, null);
    }
    
    internal GeneriskIdOgVerdiListe<int, string> GetCurrentLonnsgruppe(long ansattNr, DateTime dato, ITransactionHelper transaction)
    {
	    Log.TraceEntry(ansattNr, dato, transaction);
	    var t = DataHelper.GetTransactionObject(transaction);
	    GeneriskIdOgVerdiListe<int, string> nrNavnListe;
	    try
	    {
				    // Same pattern as the other GetCurrent lookups, delegating to the wage-group
				    // query for the date.
				    nrNavnListe = _ansattTilordningSqlDb.GetCurrentLonnsgruppe(ansattNr, dato, t);
	    }
	    catch (Exception e)
	    {
		    Log.TraceCatch(
			    "En feil oppsto ved henting av ansatts Kalender. Ansattnr: "
			    + ansattNr, e);
		    if (transaction == null) t.Abort();
		    throw;
	    }
	    finally
	    {
		    if (transaction == null) t.FinalizeTransaction();
	    }

	    Log.TraceExit(nrNavnListe);
	    return nrNavnListe;
    }
/// <summary>
        /// Metoden henter kalender for den gitte posisjonen i Kalendertabellen.
        /// </summary>
        /// <param name="positionId">Posisjons-id'en man søker på.</param>
        /// <param name="date">Dato ytelsen er gjeldende for.</param>
        /// <param name="transaction">Transaksjonen metoden skal bruke.</param>
        /// <returns>En CargoKalender med dataene for oppslaget.</returns>
        internal AnsattKalenderCargo HentKalender(long positionId, DateTime date, ITransactionHelper transaction)
        {
	        // Wraps the id in a one-element list so that single and bulk calendar lookups share
	        // one data-layer query. FirstOrDefault gives null when nothing matches, and if several
	        // cargos came back only the first would be used.
	        return GetPositionCalendarsForPositionList(new List<long> {positionId}, date, transaction).FirstOrDefault();
        }
        
        public List<AnsattKalenderCargo> GetPositionCalendarsForPositionList(List<long> positionList, DateTime date)
        {
            return GetPositionCalendarsForPositionList(positionList, date, null);
        }
        
        internal List<AnsattKalenderCargo> GetPositionCalendarsForPositionList(List<long> positionList, DateTime date, ITransactionHelper transaction)
        {
	        Log.TraceEntry(positionList, date, transaction);
	        List<AnsattKalenderCargo> calendarCargoes;
	        var t = DataHelper.GetTransactionObject(transaction);
	        
	        try
	        {
			        // No filtering or ordering happens here; the list comes straight from the data
			        // layer.
			        calendarCargoes = _ansattTilordningSqlDb.GetPositionCalendarsForPositionList(positionList, date, t);
	        }
	        catch (Exception e)
	        {
		        Log.TraceCatch("Failure fetching position calendars on date for position list", e);
		        if (transaction == null) t.Abort();
		        throw;
	        }
	        finally
	        {
		        if (transaction == null) t.FinalizeTransaction();
	        }

	        Log.TraceExit(calendarCargoes);
	        return calendarCargoes;
        }
        
        public Dictionary<int, List<AnsattKalenderCargo>> ListAllEmployeeCalendars()
        {
            return ListAllEmployeeCalendars(null);
        }
        
        internal Dictionary<int, List<AnsattKalenderCargo>> ListAllEmployeeCalendars(ITransactionHelper transaction)
        {
	        Log.TraceEntry(transaction);
	        Dictionary<int, List<AnsattKalenderCargo>> positionCalendars;
	        var t = DataHelper.GetTransactionObject(transaction);
	        
	        try
	        {
			        // The dictionary is returned exactly as the data layer builds it, with no date
			        // argument involved.
			        positionCalendars = _ansattTilordningSqlDb.ListAllEmployeeCalendars(t);
	        }
	        catch (Exception e)
	        {
		        Log.TraceCatch("Failure fetching employee calendars on date for employee list", e);
		        if (transaction == null) t.Abort();
		        throw;
	        }
	        finally
	        {
		        if (transaction == null) t.FinalizeTransaction();
	        }

	        Log.TraceExit(positionCalendars);
	        return positionCalendars;
        }
        
        public Dictionary<int, List<EmployeeShiftPlanCargo>> ListAllEmployeeShiftplans()
        {
            return ListAllEmployeeShiftplans(null);
        }
        
        internal Dictionary<int, List<EmployeeShiftPlanCargo>> ListAllEmployeeShiftplans(ITransactionHelper transaction)
        {
	        Log.TraceEntry(transaction);
	        Dictionary<int, List<EmployeeShiftPlanCargo>> positionShiftplans;
	        var t = DataHelper.GetTransactionObject(transaction);
	        
	        try
	        {
			        // Same as ListAllEmployeeCalendars, but for shift plans.
			        positionShiftplans = _ansattTilordningSqlDb.ListAllEmployeeShiftplans(t);
	        }
	        catch (Exception e)
	        {
		        Log.TraceCatch("Failure fetching employee shiftplans on date for employee list", e);
		        if (transaction == null) t.Abort();
		        throw;
	        }
	        finally
	        {
		        if (transaction == null) t.FinalizeTransaction();
	        }

	        Log.TraceExit(positionShiftplans);
	        return positionShiftplans;
        }
        
        public AnsattKalenderCargo GetCalendarAndAcceptEmptyResult(long ansattNr, DateTime dato)
        {
            return GetCalendarAndAcceptEmptyResult(ansattNr, dato, null);
        }

        /// <summary>
        /// Differs from HentKalender only in error handling. A DataNotFoundException is swallowed
        /// and null is returned, so a missing calendar is a normal result. Any other exception
        /// aborts an owned transaction and is rethrown. Since HentKalender already yields null
        /// through FirstOrDefault, both empty cases end the same way.
        /// </summary>
        internal AnsattKalenderCargo GetCalendarAndAcceptEmptyResult(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
	        var t = DataHelper.GetTransactionObject(transaction);
	        AnsattKalenderCargo ansattKalenderCargo = null;
	        try
	        {
			        ansattKalenderCargo = HentKalender(ansattNr, dato, t);
	        }
	        catch (DataNotFoundException)
	        {
		        // Do nothing, return null
	        }
	        catch (Exception)
	        {
		        if (transaction == null) t.Abort();
		        throw;
	        }
	        finally
	        {
		        if (transaction == null) t.FinalizeTransaction();
	        }

	        return ansattKalenderCargo;
        }
        
		/// <summary>
        /// Gets the current shift plan assignment for a given position. 
        /// </summary>
        /// <param name="positionId">The position ID to get shift plan for.</param>
        /// <param name="date">Date the assignment is valid for.</param>
        /// <returns>The ShiftPlanCargo assigned to the position.</returns>
        public ShiftPlanCargo GetCurrentShiftplanForPosition(long positionId, DateTime date)
        {
            return GetCurrentShiftplanForPosition(positionId, date, null);
        }

        internal ShiftPlanCargo GetCurrentShiftplanForPosition(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date);
            ShiftPlanCargo cargo;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The cargo from the data layer is returned as is. Whether a position without a
                // shift plan yields null or an exception is decided there.
                cargo = _ansattTilordningSqlDb.GetCurrentShiftplanForPosition(positionId, date, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("An error occured while getting current shift plan for position: " + positionId, e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Public even though it takes a transaction. It uses a one-day interval (date to date) and
        /// returns the first deviation, or null if there is none.
        /// </summary>
        public AnsattAvvikKalenderCargo HentAvvikKalender(long positionId, DateTime date, ITransactionHelper transaction)
        {
            return GetDeviationCalendarsInIntervalForPositionsInList(new List<long> {positionId}, date, date, transaction)
                .FirstOrDefault();
        }

        /// <summary>
        /// Single-position wrapper that still goes through the threshold logic of the list version.
        /// </summary>
        public List<AnsattAvvikKalenderCargo> GetDeviationCalendarsInIntervalForPosition(long positionId, DateTime fromDate, DateTime toDate)
        {
            return GetDeviationCalendarsInIntervalForPositionsInList(new List<long> { positionId }, fromDate, toDate);
        }

        public List<AnsattAvvikKalenderCargo> GetDeviationCalendarsInIntervalForPositionsInList(List<long> positionList, DateTime fromDate, DateTime toDate)
        {
            return GetDeviationCalendarsInIntervalForPositionsInList(positionList, fromDate, toDate, null);
        }

        internal List<AnsattAvvikKalenderCargo> GetDeviationCalendarsInIntervalForPositionsInList(List<long> positionList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionList, fromDate, toDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                List<AnsattAvvikKalenderCargo> result;
                // The null-conditional comparison makes a null list evaluate to false, so it takes
                // the else branch and null is passed to the data layer. Example: 6000 ids take the
                // fetch-all path and are filtered; 5000 or fewer are sent to the database as the
                // list.
                if (positionList?.Count > NumberOfItemsInListWhereAllIsFaster)
                {
                    // Passing null asks the data layer for the deviations of every position in the
                    // interval. The HashSet keeps each membership test in the filter
                    // constant-time.
                    var allCalendars = _ansattTilordningSqlDb.GetDeviationCalendarsForPositions(null, fromDate, toDate, t);
                    var idMap = new HashSet<long>(positionList);
                    result = allCalendars.Where(x => idMap.Contains(x.AnsattNr)).ToList();
                }
                else
                {
                    result = _ansattTilordningSqlDb.GetDeviationCalendarsForPositions(positionList, fromDate, toDate, t);
                }
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure fetching deviation calendars for positions in list", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

				/// <summary>
				/// Changes one scheme of a position for one day and records the change. The
				/// deviation row gets the new number; the day record gets the new number and keeps
				/// the old one in its Korr field; and a correction entry stores old and new as
				/// StempSkiftNr. All three writes use t, so with an owned transaction they are
				/// aborted or finalized together.
				/// </summary>
				private void ByttSkjema(long ansattNr, int skjemaNr, DateTime dato, SkjemaTypeEnum type,
					int gammeltSkjemaNr, string brukerId, ITransactionHelper transaction)
				{
					Log.TraceEntry(ansattNr, skjemaNr, dato, type, transaction);
					var t = DataHelper.GetTransactionObject(transaction);
					try
					{
							var rs = new RegistreringService();
							var kor = new KorreksjonService();
							var nye = new RegistreringCargo();
							var gamle = new RegistreringCargo();
							KorrigeringsTypeEnum koid;

							bool create = false;
							// Reuses an existing deviation for the day. When none exists, a new
							// cargo is built, and create makes sure it is inserted later rather
							// than updated.
							AnsattAvvikKalenderCargo aavikc = HentAvvikKalender(ansattNr, dato, t);
							if (aavikc == null)
							{
								create = true;
								aavikc = new AnsattAvvikKalenderCargo { AnsattNr = ansattNr, Dato = dato };
							}
							// Marked as Corrections whether the cargo is new or existing.
							// HentBeregningsSkjema reads ComingFrom, and only a Terminal source
							// stops it from setting the correction flags.
							aavikc.ComingFrom = ComingFromTypeEnum.Corrections;

							// Falls back to a fresh day record for the position and date when none
							// is stored.
							var adc = rs.HentAnsattDato(ansattNr, dato, t) ?? new AnsattDatoCargo
																								{
																										AnsattNr = ansattNr,
																										Dato = dato
																								};
							// On every scheme change, BerKode and AmlIsCalculated are reset and
							// BerFra is set, before the type-specific fields are written.
							adc.BerKode = 0;
                            adc.AmlIsCalculated = false;
							adc.BerFra = true;

							// Only the Monstring type touches the M fields. Any other
							// SkjemaTypeEnum value, not just Produksjon, takes the else branch and
							// changes the P fields.
							if (type == SkjemaTypeEnum.Monstring)
							{
									adc.KorrMskjema = gammeltSkjemaNr;
									adc.MSkjema = skjemaNr;
									aavikc.MSkjemaNr = skjemaNr;
									koid = KorrigeringsTypeEnum.EndretMonstringSkjema;
							}
							else
							{
									adc.KorrPskjema = gammeltSkjemaNr;
									adc.PSkjema = skjemaNr;
									aavikc.PSkjemaNr = skjemaNr;
									koid = KorrigeringsTypeEnum.EndretProdSkjema;
							}

							// The deviation is saved first, then the day record, and the
							// correction entry comes last.
							if (create)
									_ansattTilordningSqlDb.LagreAnsattAvvikKalender(aavikc, t);
							else
									_ansattTilordningSqlDb.UpdateEmployeeDeviationCalendar(aavikc, t);
							rs.LagreAnsattDato(adc, t);

							// Both registration cargos carry zero overtime and absence codes and
							// differ only in StempSkiftNr: the new scheme number versus the old
							// one.
							nye.UserId = brukerId;
							nye.PositionId = ansattNr;
							nye.Dato = dato;
							nye.RegistrationOvertimeCode = 0;
							nye.RegistrationAbsenceCode = 0;
							nye.StempSkiftNr = skjemaNr;

							gamle.UserId = brukerId;
							gamle.PositionId = ansattNr;
							gamle.Dato = dato;
							gamle.RegistrationOvertimeCode = 0;
							gamle.RegistrationAbsenceCode = 0;
							gamle.StempSkiftNr = gammeltSkjemaNr;
							kor.LagreKorreksjon(nye, gamle, koid, "", false, t);
					}
					catch (Exception e)
					{
							Log.TraceCatch("En feil oppsto ved bytting av ansatts skjema. Ansattnr: "
									+ ansattNr, e);
							if (transaction == null) t.Abort();
							throw;
					}
					finally
					{
							if (transaction == null) t.FinalizeTransaction();
					}
					Log.TraceExit();
				}

				public void BytterSkjemaProdOgMonstring(long positionId, int schemeNr, DateTime date, SkjemaTypeEnum schemeType,
						int oldSchemeNr, string userId, bool changeBothSchemes)
				{
					BytterSkjemaProdOgMonstring(positionId, schemeNr, date, schemeType, oldSchemeNr, userId,
							changeBothSchemes, null);
				}

				[Log]
				internal void BytterSkjemaProdOgMonstring(long positionId, int schemeNr, DateTime date, SkjemaTypeEnum schemeType,
					int oldSchemeNr, string userId, bool changeBothSchemes, ITransactionHelper transaction)
				{
					DataHelper.TransactionWrapper(transaction, (t) =>
					{
						// A request to change both schemes is honoured only when the given type is
						// Monstring. For any other type, changeBothSchemes is ignored.
						bool changeBoth = changeBothSchemes && schemeType == SkjemaTypeEnum.Monstring;
						if (changeBoth)
						{
								var g = new Calmeria.Service.Grunndata.GrunndataService();
								// A missing system value counts as disabled through the
								// null-conditional and ?? false. So both schemes change only when
								// the value exists and is Enabled.
								changeBoth = g.GetWtSystemValue(wtSystemNokkelEnum.KalenderProbesoneSkalIkkeSynkroniseresMedSkiftplan, t)?.Enabled ?? false;
						}

						// Both calls use the same new and old scheme numbers, Monstring first and
						// then Produksjon. Each call writes its own deviation, day record and
						// correction entry on t.
						if (changeBoth)
						{
							// Change both monstring and production schemes
							ByttSkjema(positionId, schemeNr, date, SkjemaTypeEnum.Monstring, oldSchemeNr, userId, t);
							ByttSkjema(positionId, schemeNr, date, SkjemaTypeEnum.Produksjon, oldSchemeNr, userId, t);
						} else
						{
							ByttSkjema(positionId, schemeNr, date, schemeType, oldSchemeNr, userId, t);
						}

						// Recorded once per call, after the scheme writes and inside the same
						// transaction, whichever branch ran.
						DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.DayScheme, t);
					});
				}

				public Dictionary<DateTime, BeregningsskjemaCargo> MapCalculationSchemesToDates(long positionId, DateTimeInterval dates)
        {
	        return MapCalculationSchemesToDates(positionId, dates, null);
        }
				
				[Log]
        internal Dictionary<DateTime, BeregningsskjemaCargo> MapCalculationSchemesToDates(long positionId, DateTimeInterval dates, ITransactionHelper transaction)
        {
	        return DataHelper.TransactionWrapper(transaction, (t) =>
	        {
		        
		        // Only dates whose MSkjemaNr resolves to a loaded scheme get an entry. The
		        // production number plays no part here.
		        var map = new Dictionary<DateTime, BeregningsskjemaCargo>();
		        
		        // Reuses the interval resolution, so each date gets the scheme chosen by the same
		        // source order as GetCalculationSchemesInDateInterval. For one position, that list
		        // holds at most one cargo per date, so map[assignment.Dato] never overwrites an
		        // earlier entry.
		        var schemes = GetCalculationSchemesInDateInterval(new List<long>(){ positionId }, dates, t);
		        
		        if (schemes.Any())
		        {
			        // Loads all referenced schemes in one call. ToDictionary throws if the service
			        // returns two cargos with the same SkjemaNr.
			        var schemeMap = _calculationSchemeService.GetBeregningsskjemaCargoesBySkjemaNr(
				        schemes.Select(x => x.MSkjemaNr), t).ToDictionary(x => x.SkjemaNr);
			        
			        foreach (var assignment in schemes)
			        {
				        // A scheme number the service did not return leaves that date out of the
				        // map instead of failing the call.
				        if (schemeMap.TryGetValue(assignment.MSkjemaNr, out var scheme))
				        {
					        map[assignment.Dato] = scheme;
				        }
			        }
		        }
		        
		        return map;
	        });
        }

			/// <summary>
			/// Resolves the two calculation schemes of one position on one day. The optional cargos
			/// let bulk callers supply pre-loaded data: adcargo, aakCargo and kdCargo replace the
			/// matching database lookups, and workSchemaMap replaces the per-number scheme fetch.
			/// Sources are tried in this order: day record (only for today or earlier), deviation
			/// calendar, then calendar data.
			/// </summary>
			internal AnsattBeregningSkjemaCargo HentBeregningsSkjema(long ansattNr, DateTime dato, bool hentKunMonstring,
					ITransactionHelper transaction, AnsattDatoCargo adcargo = null, AnsattAvvikKalenderCargo aakCargo = null, 
					KalenderDataCargo kdCargo = null, List<BeregningsskjemaCargo> workSchemaMap = null)
			{
				Log.TraceEntry(ansattNr, dato, hentKunMonstring, transaction, adcargo, 
					aakCargo, kdCargo, workSchemaMap);
				// int.MinValue marks a scheme that has not been found yet. It matches the empty
				// value that the day and deviation cargos use in their own scheme fields.
				int monstringSkjema = int.MinValue;
				int prodSkjema = int.MinValue;
				bool korrProd = false;
				bool korrMon = false;

				AnsattBeregningSkjemaCargo ansattBeregningSkjemaCargo;
				var t = DataHelper.GetTransactionObject(transaction);
					try
					{
						// A supplied aakCargo is used as is. A cargo with IsNew true contributes
						// no scheme numbers, but its ComingFrom is still read for the correction
						// flags.
						AnsattAvvikKalenderCargo aavikc = aakCargo ?? HentAvvikKalender(ansattNr, dato, t);

						// Day records are consulted only for today and earlier. For a future date
						// the korr flags stay false, and the day record is neither loaded nor
						// read, even when adcargo is supplied.
						if (dato.CompareTo(DateTime.Today) <= 0)
						{
							// Fetch data on limited part of range
							if (adcargo == null)
							{
								var rs = new RegistreringService();
								adcargo = rs.HentAnsattDato(ansattNr, dato, t);
							}
							// Only a stored record (IsNew false) counts. A null or new record
							// leaves both schemes unset at this point.
							if (adcargo is { IsNew: false })
							{
								// A correction is flagged only if the day record holds a corrected
								// scheme and that scheme did not come from a terminal stamp. A
								// missing deviation also counts as a correction.
								if (adcargo.KorrMskjema != int.MinValue)
									korrMon = aavikc == null || aavikc.ComingFrom != ComingFromTypeEnum.Terminal;

								if (adcargo.KorrPskjema != int.MinValue)
									korrProd = aavikc == null || aavikc.ComingFrom != ComingFromTypeEnum.Terminal;

								monstringSkjema = adcargo.MSkjema;
								prodSkjema = adcargo.PSkjema;
							}
						}
						// An existing deviation overrides whatever the day record gave, both
						// numbers at once, even if one of its fields is int.MinValue. Example: day
						// record 4/6 and deviation 8/int.MinValue give Monstring 8, and production
						// stays unset until the calendar step for production below.
						if (aavikc is { IsNew: false })
						{
							monstringSkjema = aavikc.MSkjemaNr;
							prodSkjema = aavikc.PSkjemaNr;
						}

						// Calendar data is consulted here only while the Monstring scheme is
						// unknown, and it fills production only if production is still unset. A
						// supplied kdCargo replaces the HentKalender and HentKalenderData lookup.
						// A supplied kdCargo with IsNew true prevents the lookup without providing
						// any numbers.
						if (monstringSkjema == int.MinValue)
						{
							if (kdCargo == null)
							{
								AnsattKalenderCargo akcargo = HentKalender(ansattNr, dato, t);
								if (akcargo != null)
								{
									KalenderService ks = new KalenderService();
									KalenderDataCargo kdc = ks.HentKalenderData(akcargo.KalenderNr, dato, t);
									if (kdc != null)
									{
										monstringSkjema = kdc.MSkjemaNr;
										if (prodSkjema == int.MinValue)
											prodSkjema = kdc.PSkjemaNr;
									}
								}
							}
							else if (!kdCargo.IsNew)
							{
								monstringSkjema = kdCargo.MSkjemaNr;
								if (prodSkjema == int.MinValue)
										prodSkjema = kdCargo.PSkjemaNr;
							}
						}

						var bs = new BeregningskjemaService();
						BeregningsskjemaCargo bskjemaProd = null, bskjemaMon = null;

						//Hente produksjonsskjema
						if (!hentKunMonstring)
						{
							// If production not found on position assignment, check calendar assignments
							if (prodSkjema == int.MinValue && aavikc is { IsNew: false })
							{
								prodSkjema = aavikc.PSkjemaNr;
							}

							// Second calendar attempt, for production alone. It is reached when
							// Monstring was already known, so the first calendar block was
							// skipped, or when the calendar had no production number.
							if (prodSkjema == int.MinValue)
							{
								if (kdCargo == null)
								{
									// Errors in this lookup are logged and swallowed. A failing
									// production lookup therefore leaves bskjemaProd null instead
									// of failing the whole call, and the Monstring scheme is still
									// resolved.
									try
									{
										AnsattKalenderCargo akcargo = HentKalender(ansattNr, dato, t);
										if (akcargo != null)
										{
											KalenderService ks = new KalenderService();
											KalenderDataCargo kdc = ks.HentKalenderData(akcargo.KalenderNr, dato, t);
											if (kdc != null)
											{
												prodSkjema = kdc.PSkjemaNr;
											}
										}
									}
									catch (Exception e)
									{
										Log.TraceCatch("Failed getting production schema data for " + ansattNr, e);
									}
								}
								else if (!kdCargo.IsNew)
								{
									prodSkjema = kdCargo.PSkjemaNr;
								}
							}
							if (prodSkjema != int.MinValue)
							{
								// With workSchemaMap, a number missing from the list gives null
								// instead of a database lookup. Without it, each scheme is fetched
								// through BeregningskjemaService.
								bskjemaProd = workSchemaMap != null 
									? workSchemaMap.FirstOrDefault(x => x.SkjemaNr == prodSkjema) 
									: bs.HentBeregningsskjema(prodSkjema, t);

								// When both numbers match, the production cargo is reused, so that
								// scheme is loaded only once.
								if (prodSkjema == monstringSkjema)
								{
									bskjemaMon = bskjemaProd;
								}
							}
						}

						//Hente monstringsskjema
						if (bskjemaMon == null && monstringSkjema != int.MinValue)
						{
							bskjemaMon = workSchemaMap != null
								? workSchemaMap.FirstOrDefault(x => x.SkjemaNr == monstringSkjema)
								: bs.HentBeregningsskjema(monstringSkjema, t);
						}

						// Example: a past date with a stored day record 4/6 whose KorrMskjema is
						// set, and no deviation, gives Monstring 4 with korrMon true and
						// production 6 with korrProd false, unless KorrPskjema is also set.
						ansattBeregningSkjemaCargo = new AnsattBeregningSkjemaCargo(ansattNr, dato, bskjemaMon, korrMon,
								bskjemaProd, korrProd);
					}
					catch (Exception e)
					{
						Log.TraceCatch("En feil oppsto ved henting av ansatts skjema. Ansattnr: " + ansattNr, e);
						if (transaction == null) t.Abort();
						throw;
					}
					finally
					{
						if (transaction == null) t.FinalizeTransaction();
					}
					Log.TraceExit(ansattBeregningSkjemaCargo);
					return ansattBeregningSkjemaCargo;
			}

		    public PeriodeCargoListe ListPeriodsForPosition(long positionId)
		    {
					return ListPeriodsForPosition(positionId, null);
		    }
		    
		    internal PeriodeCargoListe ListPeriodsForPosition(long positionId, ITransactionHelper transaction)
		    {
			    Log.TraceEntry(positionId, transaction);
			    var t = DataHelper.GetTransactionObject(transaction);
			    try
			    {
				    // Periods depend on the position's wage group, resolved with the
				    // today-or-future fallback. A position with no wage group fails with
				    // WageGroupNotFoundException before the period query runs.
				    int wageGroupId = GetWageGroupIdForPositionsPeriodFetching(positionId, t);

				    PeriodeCargoListe cl = _ansattTilordningSqlDb.ListPeriodsForWageGroup(wageGroupId, t);
				    Log.TraceExit(cl);
				    return cl;
			    } catch (Exception)
			    {
						if (transaction == null) t.Abort();
						throw;
			    } finally
			    {
				    if (transaction == null) t.FinalizeTransaction();
			    }
		    }

        public int GetWageGroupIdForPositionsPeriodFetching(long positionId)
        {
            return GetWageGroupIdForPositionsPeriodFetching(positionId, null);
        }

        internal int GetWageGroupIdForPositionsPeriodFetching(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Both the owned-transaction handling and the error case come from
                // GetWageGroupIdForPosition; nothing is traced on failure here.
                int cargo = GetWageGroupIdForPosition(positionId, t);
                Log.TraceExit(cargo);
                return cargo;
            }
            catch (Exception)
            {
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        private int GetWageGroupIdForPosition(long positionId, ITransactionHelper t)
        {
            var eservice = new AnsattService();
            // Sorted newest first by the date in Third, and paired with the wage group in Second.
            var cargos = AnsattService.ListAnsattLonnsgruppe(positionId, t).OrderByDescending(x => x.Third).Select(x => new KeyValuePair<DateTime, int?>(x.Third, x.Second)).ToList();
            // In the descending list, the first entry dated today or earlier is the most recent
            // wage group already in force. An empty list gives a default pair whose null Value
            // fails HasValue, and so does an entry whose wage group is null.
            int? retval = cargos.FirstOrDefault(x => x.Key <= DateTime.Today).Value;
            if (retval.HasValue)
            {
                return retval.Value;
            }

            // With nothing in force yet, the first future entry in descending order is taken,
            // which is the latest-starting one. Example: entries starting in 3 and in 10 days give
            // the 10-day entry.
            retval = cargos.FirstOrDefault(x => x.Key > DateTime.Today).Value;
            if (retval.HasValue)
            {
                return retval.Value;
            }

            // Reached only when no entry has a wage group value. The exception carries a message
            // with the position id plus a ResourceName.
            var ex = new WageGroupNotFoundException(
                        $"Selected position ({positionId}) has no wage group registered.");
            ex.ResourceName = "WinTid_Wagegroup_WageGroupMissingForEmployee";
            throw ex;
        }

        internal int GetWageGroupIdForPositionOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Plain data-layer lookup for the given date, without the future-date fallback of
                // GetWageGroupIdForPosition.
                int cargo = _ansattTilordningSqlDb.GetWageGroupIdForPositionOnDate(positionId, date, t);
                Log.TraceExit(cargo);
                return cargo;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public int GetCostCenterSetupIdFromPositionId(long positionId)
        {
	        return GetCostCenterSetupIdFromPositionId(positionId, null);
        }

        internal int GetCostCenterSetupIdFromPositionId(long positionId, ITransactionHelper transaction)
        {
	        Log.TraceEntry(positionId, transaction);
	        int retval;
		        var t = DataHelper.GetTransactionObject(transaction);
		        try
		        {
						    // The setup id comes straight from the data layer. A failure is traced
						    // with the position id, and an owned transaction is aborted.
						    retval = _ansattTilordningSqlDb.GetCostCenterSetupIdFromPositionId(positionId, t);
		        }
		        catch (Exception e)
		        {
			        Log.TraceCatch("En feil oppsto ved henting av kostnadsstedoppsett for ansatt. Ansattnr: " + positionId, e);
			        if (transaction == null) t.Abort();
			        throw;
		        }
		        finally
		        {
			        if (transaction == null) t.FinalizeTransaction();			
		        }
		   Log.TraceExit(retval);
		   return retval;
        }
	
		    /// <summary>
		    /// Metoden finner gjeldende lønnsgruppe for et sett med ansattnr på angitt dato.
		    /// </summary>
		    /// <param name="positionIds">Liste med ansattnr som søkes på</param>
				/// <param name="date">Dato som det søkes på</param>
		    /// <param name="transaction">Transaksjon som metoden skal benytte.</param>
		    /// <returns>Oppslag fra ansattnr til lønnsgruppe</returns>
		    [Log]
		    internal Dictionary<long, int> MapEmployeePositionIdToWageGroupId(List<long> positionIds, DateTime date, ITransactionHelper transaction)
		    {
			    return DataHelper.TransactionWrapper(transaction, (t) =>
			    {							
																	   // Returns the wrapper's result, so the data layer's
																	   // dictionary reaches the caller unchanged.
																	   return _ansattTilordningSqlDb.MapEmployeePositionIdToWageGroupId(positionIds, date, t);							
			    });
		    }
		    
		    /// <summary>
                /// Metoden sletter tidsdata, ansattdato og merknader for angitt ansatt i perioden.
                /// </summary>
                /// <param name="ansattNr">Ansattnr det skal slettes data for</param>
                /// <param name="fraDato">Fra dato</param>
                /// <param name="tilDato">Til dato</param>
                /// <param name="transaction">Transaksjon som metoden skal benytte.</param>
                internal void SlettAnsattTidsDataAnsattDatoMerknad(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
                {
                    Log.TraceEntry(ansattNr, fraDato, tilDato, transaction);
                    var t = DataHelper.GetTransactionObject(transaction);
                    try
                    {
                        // Deletes for one position between fraDato and tilDato. The overload
                        // without ansattNr deletes the same kinds of data for all positions in the
                        // range.
                        _ansattTilordningSqlDb.SlettAnsattTidsDataAnsattDatoMerknadByPosition(ansattNr, fraDato, tilDato, t);
                    }
                    catch (Exception e)
                    {
                        Log.TraceCatch(e);
                        if (transaction == null) t.Abort();
                        Log.TraceCatch(e);
                        throw;
                    }
                    finally
                    {
                        if (transaction == null) t.FinalizeTransaction();
                    }
                    Log.TraceExit();
                }

								internal void DeleteAllShiftplanAssignmentsForPosition(long positionId, ITransactionHelper transaction)
								{
									Log.TraceEntry(positionId, transaction);
									var t = DataHelper.GetTransactionObject(transaction);
									try
									{
										// Removes the position's shift plan assignments with no
										// date limit, since only the position id is passed.
										_ansattTilordningSqlDb.DeleteAllShiftplanAssignmentsForPosition(positionId, t);
									}
									catch (Exception e)
									{
										Log.TraceCatch(e);
										if (transaction == null) t.Abort();
										Log.TraceCatch(e);
										throw;
									}
									finally
									{
										if (transaction == null) t.FinalizeTransaction();
									}
									Log.TraceExit();
								}
		    /// <summary>
            /// Metoden sletter tidsdata, ansattdato og merknader i perioden.
            /// </summary>
            /// <param name="fraDato">Fra dato</param>
            /// <param name="tilDato">Til dato</param>
            /// <param name="transaction">Transaksjon som metoden skal benytte.</param>
            internal void SlettAnsattTidsDataAnsattDatoMerknad(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
            {
                Log.TraceEntry(fraDato, tilDato, transaction);
                var t = DataHelper.GetTransactionObject(transaction);
                try
                {
                    // Applies to every position; only the two dates limit what is deleted.
                    _ansattTilordningSqlDb.SlettAnsattTidsDataAnsattDatoMerknad(fraDato, tilDato, t);
                }
                catch (Exception e)
                {
                    Log.TraceCatch(e);
                    if (transaction == null) t.Abort();
                    Log.TraceCatch(e);
                    throw;
                }
                finally
                {
                    if (transaction == null) t.FinalizeTransaction();
                }
                Log.TraceExit();
            }


        public Calmeria.Cargo.Grunndata.LonnsgruppeCargo GetAttendanceReportCurrentLonnsgruppeEmployee(long positionId, DateTime theDate)
        {
            return GetAttendanceReportCurrentLonnsgruppeEmployee(positionId, theDate, null);
        }
        
        internal Calmeria.Cargo.Grunndata.LonnsgruppeCargo GetAttendanceReportCurrentLonnsgruppeEmployee(long positionId, DateTime theDate, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionId, theDate, transaction);
			var t = DataHelper.GetTransactionObject(transaction);
			Calmeria.Cargo.Grunndata.LonnsgruppeCargo lc;
			try
			{
				// The attendance-report wage group for the date is returned as the data layer
				// builds it.
				lc = _ansattTilordningSqlDb.GetAttendanceReportCurrentLonnsgruppeEmployee(positionId, theDate, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch(
					"Error occurred while fetching Lonnsgruppe for the given date  : " + positionId, e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}

			Log.TraceExit(lc);
			return lc;
		}
		
        public EmployeeAssignmentCargoDictionaryList ListEmployeesInFirm(int firmNo, string userId, DateTime date,
            bool inkluderSluttede)
        {
			return ListEmployeesInFirm(firmNo, userId, date, inkluderSluttede, null);
		}

        internal EmployeeAssignmentCargoDictionaryList ListEmployeesInFirm(int firmNo, string userId, DateTime date, bool inkluderSluttede, ITransactionHelper transaction)
        {

			Log.TraceEntry(firmNo, userId, date, inkluderSluttede, transaction);
			EmployeeAssignmentCargoDictionaryList returnObject;
			var t = DataHelper.GetTransactionObject(transaction);
			try
			{
				// userId and inkluderSluttede are passed through unchanged; any filtering by them
				// happens in the data layer.
				returnObject = _ansattTilordningSqlDb.ListEmployeesInFirm(firmNo, userId, date, inkluderSluttede, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch("Could not list assigned employees for wagegroup " + firmNo, e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit(returnObject);
            return returnObject;
        }

        public EmployeeAssignmentCargoDictionaryList ListEmployeesInWageGroup(int wageGroupNo, string userId,
			DateTime date, bool inkluderSluttede)
        {
			return ListEmployeesInWageGroup(wageGroupNo, userId, date, inkluderSluttede, null);
		}
        internal EmployeeAssignmentCargoDictionaryList ListEmployeesInWageGroup(int wageGroupNo, string userId, 
			DateTime date, bool inkluderSluttede, ITransactionHelper transaction)
        {
			Log.TraceEntry(wageGroupNo, userId, date, inkluderSluttede, transaction);
			EmployeeAssignmentCargoDictionaryList returnObject;
			var t = DataHelper.GetTransactionObject(transaction);
			try
			{
				// Same as ListEmployeesInFirm, but keyed by wage group number instead of firm
				// number.
				returnObject = _ansattTilordningSqlDb.ListEmployeesInWageGroup(wageGroupNo, userId, date, inkluderSluttede, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch("Could not list assigned employees for wagegroup " + wageGroupNo, e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit(returnObject);
            return returnObject;
        }
        
        public void MoveAnsattAvvikKalenderToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart)
        {
            MoveAnsattAvvikKalenderToNewPosition(oldPositionId, newPositionId, point, moveFromStart, null);
        }

        internal void MoveAnsattAvvikKalenderToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldPositionId, newPositionId, point, moveFromStart, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The range starts as the whole supported date span. With moveFromStart, the part
                // up to point is moved; otherwise the part from point onward is moved. Example:
                // true moves deviations from the system minimum date up to point, and false moves
                // them from point to the system maximum.
                var minvalue = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                var maxvalue = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

                if (moveFromStart)
                    maxvalue = point;
                else
                    minvalue = point;
                
                // Current deviations and their history move with the same bounds on the same
                // transaction, so an owned transaction aborts both moves together on failure.
                _ansattTilordningSqlDb.MoveAnsattAvvikKalenderToNewPosition(oldPositionId, newPositionId, minvalue, maxvalue, t);
                _ansattTilordningSqlDb.MoveEmployeeDeviationCalendarHistoryToNewPosition(oldPositionId, newPositionId, minvalue, maxvalue, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public List<AnsattAvvikKalenderCargo> GetCalculationSchemasInDateInterval(List<long> positionsList,
	        DateTimeInterval dates)
        {
	        // The public names say Schemas while the internal one says Schemes. Both public
	        // overloads reach GetCalculationSchemesInDateInterval with no transaction.
	        return GetCalculationSchemesInDateInterval(positionsList, dates, null);
        }
        
	        public List<AnsattAvvikKalenderCargo> GetCalculationSchemasInDateInterval(long positionId, 
		        DateTimeInterval dates)
	        {
		        // Target-typed new() builds a one-element List<long> for the single position.
		        return GetCalculationSchemesInDateInterval(new(){ positionId }, dates, null);
	        }
				
				internal List<AnsattAvvikKalenderCargo> GetCalculationSchemesInDateInterval(List<long> positionsList, 
					DateTimeInterval dates, ITransactionHelper transaction)
				{
					Log.TraceEntry(positionsList, dates, transaction);
					var t = DataHelper.GetTransactionObject(transaction);
					try
					{
						// A null or empty list returns an empty result. The return happens inside
						// try, so an owned transaction is still finalized.
						if (positionsList.IsNullOrEmpty()) return new List<AnsattAvvikKalenderCargo>();
						
						// A reversed interval is rejected through the catch, which traces it and
						// aborts an owned transaction. An interval whose End equals its Start
						// covers exactly one day.
						if (dates.End < dates.Start) 
						    throw new InvalidOperationException("Date interval end is before start");
						
						// All database reads happen here, up front. The selection step below works
						// only on the in-memory maps, so the number of queries does not grow with
						// the number of days.
						GenerateDataMappingsForFetchingSchemasInInterval(positionsList, dates, t, out var datoMap,
							out var deviationsMap, out var calendarAssignmentsDictionary, out var calendarData, out var positionMap);

						// Produces at most one cargo per active position per day.
						var toReturn = ListDeviationCargosFromMaps(dates, positionsList, datoMap, deviationsMap, 
							calendarAssignmentsDictionary, calendarData, positionMap);

					  Log.TraceExit(toReturn);
					  return toReturn;
					}
					catch (Exception e)
					{
					    Log.TraceCatch("Could not list assigned calculation schemas", e);
					  if (transaction == null) t.Abort();
						throw;
					}
					finally
					{
					  if (transaction == null) t.FinalizeTransaction();
					}
				}
				
				/// <summary>
				/// Output is ordered by date, then by the order of positionIds. A day with no
				/// usable source for a position is left out. Each id must have an entry in
				/// positionsMap, because the indexer throws KeyNotFoundException for a missing id.
				/// </summary>
				private List<AnsattAvvikKalenderCargo> ListDeviationCargosFromMaps(DateTimeInterval interval, List<long> positionIds,
								Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> ansattDatoDictionary, 
								Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>> deviationsDictionary,
								Dictionary<long, List<CalendarAssignmentCargo>> calendarAssignmentsDictionary, 
								Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> calendarData,
								Dictionary<long, EmployeePositionCargo> positionsMap)
				{
					var retval = new List<AnsattAvvikKalenderCargo>();

					for (DateTime date = interval.Start; date <= interval.End; date = date.AddDays(1))
					{
						foreach (long ansattNr in positionIds)
						{
							// Days outside the position's active span are skipped entirely, even
							// when data exists for them.
							if (positionsMap[ansattNr].IsActiveOn(date))
							{
								// Precedence: a calculated day record wins, then a stored
								// deviation, then an uncalculated day record, then the calendar.
								// Example: a day record with MSkjema 7 and a deviation with
								// MSkjemaNr 9 give 7 if the day is calculated and 9 if it is not.
								var fromDateInfoValidDayData = GetDayDeviationCargoFromDateInfo(
									ansattDatoDictionary, ansattNr, date, true);
					
								if (fromDateInfoValidDayData != null)
								{
									retval.Add(fromDateInfoValidDayData);
									continue;
								};
					
								var postilionInfoValidDayData = GetDayDeviationCargoFromDeviations(
									deviationsDictionary, ansattNr, date);

								if (postilionInfoValidDayData != null)
								{
									retval.Add(postilionInfoValidDayData);
									continue;
								}
				
								var deviationsDayData = GetDayDeviationCargoFromDateInfo(
									ansattDatoDictionary, ansattNr, date, false);

								if (deviationsDayData != null)
								{
									retval.Add(deviationsDayData);
									continue;
								}
								
								// Last resort. It also covers days that have neither a day record
								// nor a deviation.
								var calendarDayData = GetDayDeviationCargoFromCalendar(calendarAssignmentsDictionary, calendarData, ansattNr,
									date);

								if (calendarDayData != null)
								{
									retval.Add(calendarDayData);
								}
							}
						}
					}
					
					return retval;
				}

				/// <summary>
				/// Uses the assignment with the latest FromDate on or before date. Example:
				/// calendar 3 from day 1 and calendar 5 from day 15 give calendar 5 on day 20 and
				/// calendar 3 on day 10; before day 1 there is no result.
				/// </summary>
				private AnsattAvvikKalenderCargo GetDayDeviationCargoFromCalendar(Dictionary<long, List<CalendarAssignmentCargo>>
								calendarAssignmentsDictionary, 
								Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> calendarData, long positionId, DateTime date)
				{
					if (!calendarAssignmentsDictionary.TryGetValue(positionId, out var anchor))
					{
						return null;
					}

					var calendarList = anchor.Where(x => x.FromDate <= date).OrderByDescending(x => x.FromDate).ToList();
					if (calendarList.Count == 0)
					{
						return null;
					}
					
					var calendarAssignment = calendarList.First();
					// Calendar data covers only the calendars and the interval loaded up front. A
					// calendar without generated data is logged at debug level and yields null
					// instead of an error.
					if (!calendarData.TryGetValue(calendarAssignment.CalendarNr, out var dailyCalendarInfo))
					{
						Log.Debug($"Warning: PositionId {positionId} has calendarId {calendarAssignment.CalendarNr} assigned on {date.ToShortDateString()} but calendar data is not generated");
						return null;
					}

					if (!dailyCalendarInfo.TryGetValue(date, out var daySchemes))
					{
						return null;
					}

					if (daySchemes.IsNullOrEmpty())
					{
						return null;
					}
					
					// If the day has several entries, only the first is used.
					var scheme = daySchemes.First();
					
					// Labelled Corrections, the same source value used for results built from day
					// records.
					return new AnsattAvvikKalenderCargo(positionId, date, scheme.MSkjemaNr, scheme.PSkjemaNr, ComingFromTypeEnum.Corrections);
				}

				/// <summary>
				/// Builds a cargo from a day record, labelled with the default source (Corrections). It
				/// returns null when the record is missing or has no work scheme (MSkjema is
				/// int.MinValue). When dateMustBeCalculated is true, an uncalculated day also
				/// yields null.
				/// </summary>
				private AnsattAvvikKalenderCargo GetDayDeviationCargoFromDateInfo(Dictionary<long, 
									Dictionary<DateTime, AnsattDatoCargo>> datoMap, long positionId, DateTime date, bool dateMustBeCalculated)
				{
					if (!datoMap.TryGetValue(positionId, out var validDayMap))
					{
						return null;
					}

					if (!validDayMap.TryGetValue(date, out var validDayData))
					{
						return null;
					}

					if (validDayData.MSkjema == int.MinValue)
					{
						return null;
					}
					
					var deviationCargo = new AnsattAvvikKalenderCargo(positionId, date,
						validDayData.MSkjema, validDayData.PSkjema, ComingFromTypeEnum.Corrections);

					if (dateMustBeCalculated)
					{
						if (!validDayData.DayIsCalculated)
						{
							return null;
						}

						return deviationCargo;
					}

					return deviationCargo;
				}
				/// <summary>
				/// Returns the stored deviation cargo itself, with its own ComingFrom, not a new
				/// cargo. A deviation without an MSkjemaNr is treated as absent.
				/// </summary>
				private AnsattAvvikKalenderCargo GetDayDeviationCargoFromDeviations(Dictionary<long, 
					Dictionary<DateTime, AnsattAvvikKalenderCargo>> deviationsMap,
					long positionId, DateTime date)
				{
					if (!deviationsMap.TryGetValue(positionId, out var ansattMap))
					{
						return null;
					}

					if (!ansattMap.TryGetValue(date, out var deviationData))
					{
						return null;
					}

					if (deviationData.MSkjemaNr == int.MinValue)
					{
						return null;
					}
					
					return deviationData;
				}

				/// <summary>
				/// Fills the five lookup maps for ListDeviationCargosFromMaps using five reads on
				/// t: day records, deviations, calendar assignments, calendar data and positions.
				/// </summary>
				private void GenerateDataMappingsForFetchingSchemasInInterval(List<long> positionsList, 
					DateTimeInterval dates, ITransactionHelper t,
					out Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> ansattDatoDictionary,
					out Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>> deviationsDictionary,
					out Dictionary<long, List<CalendarAssignmentCargo>> calendarAssignmentsDictionary,
					out Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> calendarData,
					out Dictionary<long, EmployeePositionCargo> positionsMap)
				{
					// First fetch info employee suspect already has a schedule on
					var ansattDatoData = _registreringService.ListAnsattDato(positionsList, dates.Start, dates.End, t)
						.Values.ToList();
					
					// Create dictionary for faster lookups
					ansattDatoDictionary = new Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>>();
					
					// Nested by position, then by date. Add throws ArgumentException if
					// ListAnsattDato returned two records for one position and date.
					foreach (var cargo in ansattDatoData)
					{
						if (!ansattDatoDictionary.ContainsKey(cargo.AnsattNr))
						{
							ansattDatoDictionary.Add(cargo.AnsattNr, new Dictionary<DateTime, AnsattDatoCargo>());	
						}
						
						ansattDatoDictionary[cargo.AnsattNr].Add(cargo.Dato, cargo);
					}

					// Reuses the threshold logic, so more than 5000 positions trigger a fetch of
					// all deviations followed by in-memory filtering.
					var deviations = GetDeviationCalendarsInIntervalForPositionsInList(positionsList, dates.Start, dates.End, t);
					
					deviationsDictionary = new Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>>();
					
					foreach (var cargo in deviations)
					{
						if (!deviationsDictionary.ContainsKey(cargo.AnsattNr))
						{
							deviationsDictionary.Add(cargo.AnsattNr, new Dictionary<DateTime, AnsattAvvikKalenderCargo>());	
						}
						
						// Same duplicate rule as for day records: a second deviation for one
						// position and date throws.
						deviationsDictionary[cargo.AnsattNr].Add(cargo.Dato, cargo);
					}
					
					// No date limit is passed here, so assignments that start before dates.Start
					// can still be found. GetDayDeviationCargoFromCalendar then picks the latest
					// one in force.
					var calendarAssignmentCargoes = _kalenderService.ListCalendarAssignmentsForPositionsOrEveryone(
						positionsList, t);

					// Calendar data is loaded only for calendars that appear in some assignment.
					// With no assignments, the empty map makes every calendar fallback return
					// null.
					if (calendarAssignmentCargoes.Count > 0)
					{
						var distinctCalendarids =
							calendarAssignmentCargoes.Select(x => x.CalendarNr).Distinct().ToList();
						
						calendarData = _kalenderService.ListAllKalenderData(dates.Start, dates.End, t, distinctCalendarids);
					}
					else
					{
						calendarData = new Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>>();
					}
					
					calendarAssignmentsDictionary = new Dictionary<long, List<CalendarAssignmentCargo>>();

					foreach (var cargo in calendarAssignmentCargoes)
					{
						if (!calendarAssignmentsDictionary.ContainsKey(cargo.PositionId))
						{
							calendarAssignmentsDictionary.Add(cargo.PositionId, new List<CalendarAssignmentCargo>());
						}
						
						calendarAssignmentsDictionary[cargo.PositionId].Add(cargo);
					}
					
					var empService = new EmployeeService();

					// ToDictionary throws on a duplicate PositionId. ListDeviationCargosFromMaps
					// indexes this map with every requested id.
					positionsMap = empService.ListPositionsByPositionIdsOrAll(positionsList, t, false)
						.ToDictionary(x => x.PositionId, x => x);
				}

	        public Dictionary<DateTime, AnsattAvvikKalenderCargo> ListAnsattAvvikKalenderForPositionInDateRange(long positionId, DateTime startDate, DateTime endDate)
	        {
		        return ListAnsattAvvikKalenderForPositionInDateRange(positionId, startDate, endDate, null);
	        }
					
					internal Dictionary<DateTime, AnsattAvvikKalenderCargo> ListAnsattAvvikKalenderForPositionInDateRange(long positionId, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
					{
						// The trace entry receives an anonymous object that carries the four
						// arguments.
						Log.TraceEntry(new {positionId, startDate, endDate, transaction});
						var t = DataHelper.GetTransactionObject(transaction);

						Dictionary<DateTime, AnsattAvvikKalenderCargo> retval;
					  try
					  {
							    // The result is keyed by date, as built by the data layer for the
							    // single position and range.
							    retval = _ansattTilordningSqlDb.ListAnsattAvvikKalenderForPositionInDateRange(positionId, startDate, endDate, t);
					  }
					  catch (Exception e)
					  {
					    Log.TraceCatch(e);
					    if (transaction == null) t.Abort();
					    throw;
					  }
					  finally
					  {
					    if (transaction == null) t.FinalizeTransaction();
					    }

					  Log.TraceExit(retval);
					  return retval;
					}
}
