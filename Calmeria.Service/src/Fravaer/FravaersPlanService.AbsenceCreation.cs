/*
 * Creates absence plans for one or more positions and checks them against position chains and
 * existing absences. The grouped path starts at CreateAbsencesForPositionsInList, which fills the
 * AbsenceSaveHelper mappings and then loops over the selected positions. For each one it points
 * the shared helper at that position and employee and passes a deep copy of the absence to
 * CreateAbsencesForDatesInList. That method validates the copy, turns its DateType into date
 * intervals, then splits and saves them and reports which intervals were saved and which failed.
 * Progress goes out through AbsencePlanSaveEventHandler, and the public overloads pass a null
 * transaction so the internal overloads own the one they get.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Rapportering;
using Calmeria.Service.Sikkerhet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Calmeria.Resources;
using Calmeria.Service.DataMonitor;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Ansatt;
using static Calmeria.Resources.WinTid;
using static Calmeria.Cargo.ProgressEventType;

namespace Calmeria.Service.Fravaer
{

	public partial class FravaersPlanService :  AbstractService
	{

		/// <summary>
		/// Cuts one absence into one clone per position in the chain that the absence's dates
		/// touch, and yields them lazily. Example: positions start on day 1, day 20 and day 50, and
		/// the absence runs from day 10 to day 60. The clones cover days 10–19, 20–49 and 50–60,
		/// each tagged with its own position id.
		/// </summary>
		private static   IEnumerable<FravaersPlanCargo> SplitAbsenceBasedOnPositionsBoundaries( 	FravaersPlanCargo fc ,
																						EmployeeCargo employee
																					)
		{

			var positions   =    GetPositionsInChainThatMatchAbsencePlanDates( fc, employee );

			for( var n  = 0 ; n < positions.Length ; n++ )
			{

				var cloned = fc.Copy();

				// AnsattNr holds a position id here, so each clone is tied to the position
				// covering its part of the span.
				cloned.AnsattNr = positions[n].PositionId;

				var isFirstPeriod = n == 0;

				var isLastPeriod = n == positions.Length - 1;

				// Every clone after the first is a new absence starting at its position's start
				// date. It gets a fresh UnikId and an empty ExternalId so it is not mistaken for
				// the original record; only the first clone keeps the original identity and start
				// time.
				if( !isFirstPeriod )
				{

					cloned.FraDato =                          positions[n].StartDate;
					cloned.FraKl =                       PublicConstants.DATETIME_MINVALUE_FOR_WINTID( );
					cloned.UnikId =                           Guid.NewGuid( );
					cloned.ExternalId =                       string.Empty;

				}

				// Every clone except the last ends the day before the next position starts. The
				// last clone keeps the original end date and time.
				if(!isLastPeriod)
				{

					cloned.TilDato =                                                             positions[n + 1].StartDate.AddDays( -1 );
					// Middle clones have their start time reset to the minimum time, so their end
					// time is reset as well. Only the first clone, when it is not the last, keeps
					// its own start time and gets an end time of one minute before midnight of the
					// minimum-value day.
					cloned.TilKl =                                                              ( cloned.FraKl == PublicConstants.DATETIME_MINVALUE_FOR_WINTID( ) ) 
																							? 	PublicConstants.DATETIME_MINVALUE_FOR_WINTID( )
																							: 	PublicConstants.DATETIME_MINVALUE_FOR_WINTID( ).AddDays( 1 ).AddMinutes( -1 );

				}

				yield return cloned;

			}

		}

		/// <summary>
		/// Throws OverlappingAbsenceException when the two absences overlap on date plus time of
		/// day. The one exception is the same-day part-day case accepted by
		/// HandledPartDayAbsenceValidation.
		/// </summary>
		private void CheckAbsenceOverlapTimes( 	FravaersPlanCargo 						newAbsence,
											FravaersPlanCargo 						existingAbsence	
										 ) 
		{

			var newAbsence_fraDatoKlokkeslett 	= 	new DateTime( 	newAbsence.FraDato.Date.Year,
																	newAbsence.FraDato.Date.Month,
																	newAbsence.FraDato.Date.Day,
																	newAbsence.FraKl.Hour,
																	newAbsence.FraKl.Minute,
																	newAbsence.FraKl.Second			);

			var newAbsence_tilDatoKlokkeslett 	= 	new DateTime( 	newAbsence.TilDato.Date.Year,
																	newAbsence.TilDato.Date.Month,
																	newAbsence.TilDato.Date.Day,
																	newAbsence.TilKl.Hour,
																	newAbsence.TilKl.Minute,
																	newAbsence.TilKl.Second 		);

			var existingAbsence_fraDatoKlokkeslett 	= 	new DateTime( 	existingAbsence.FraDato.Date.Year,
																		existingAbsence.FraDato.Date.Month,
																		existingAbsence.FraDato.Date.Day,
																		existingAbsence.FraKl.Hour,
																		existingAbsence.FraKl.Minute,
																		existingAbsence.FraKl.Second 		);

			var existingAbsence_tilDatoKlokkeslett	= 	new DateTime( 	existingAbsence.TilDato.Date.Year,
																		existingAbsence.TilDato.Date.Month,
																		existingAbsence.TilDato.Date.Day,
																		existingAbsence.TilKl.Hour,
																		existingAbsence.TilKl.Minute,
																		existingAbsence.TilKl.Second 		);

			// An end time of 00:00 is read as the whole end day, so it is moved to 23:59. Example:
			// an absence from day 5 at 09:00 to day 7 at 00:00 is compared as ending on day 7 at
			// 23:59. Seconds are not reset, so an end time of 00:00:30 becomes 23:59:30.
			if(  newAbsence_tilDatoKlokkeslett.ToString( "HH:mm" ) == "00:00" )
			{

				newAbsence_tilDatoKlokkeslett =   newAbsence_tilDatoKlokkeslett.AddHours( 23 );
				newAbsence_tilDatoKlokkeslett =   newAbsence_tilDatoKlokkeslett.AddMinutes( 59 );

			}

			if(  existingAbsence_tilDatoKlokkeslett.ToString( "HH:mm" ) == "00:00" )
			{

				existingAbsence_tilDatoKlokkeslett =   existingAbsence_tilDatoKlokkeslett.AddHours( 23 );
				existingAbsence_tilDatoKlokkeslett =   existingAbsence_tilDatoKlokkeslett.AddMinutes( 59 );

			}

			var existingAbsence_DateTimeInterval	=	new DateTimeInterval(	existingAbsence_fraDatoKlokkeslett,
																				existingAbsence_tilDatoKlokkeslett,
																				false		);

			var newAbsence_DateTimeInterval 		= 	new DateTimeInterval(   newAbsence_fraDatoKlokkeslett,
																				newAbsence_tilDatoKlokkeslett,
																				false       	);

			// The overlap test counts touching endpoints as overlap. Exact end points are
			// therefore settled afterwards by the part-day check.
			if( DateTimeHelper.DateIntervalsHaveOverlapInclusive( existingAbsence_DateTimeInterval, newAbsence_DateTimeInterval ) )
			{

				if( HandledPartDayAbsenceValidation( newAbsence, existingAbsence ) )
				{

					return;

				}

				// ResourceName is set so that callers can show the localized overlap message.
				var ex =  new OverlappingAbsenceException( "Absence overlap detected" ){ ResourceName = "WinTidFM_MinTid_Fravaer_OverlappendeFravaer" };

				Log.TraceCatch( ex );

				throw ex;

			}

		}

		/// <summary>
		/// Returns true only when neither absence is all-day and both fall on the same single day,
		/// and the exclusive check on their actual times finds no overlap. Any other case returns
		/// false, and the caller then throws. The times used here are the raw FraKl and TilKl,
		/// without the 00:00-to-23:59 change.
		/// </summary>
		private bool HandledPartDayAbsenceValidation( 	FravaersPlanCargo 						newAbsence,
													FravaersPlanCargo 						existingAbsence	) 
		{

			if( newAbsence.IsAllDayAbsence || existingAbsence.IsAllDayAbsence )
				return false;

			// Both the start dates and the end dates must match, and the new absence must start
			// and end on one day. Part-day absences that span several days are never excused.
			if(  newAbsence.FraDato.Date == existingAbsence.FraDato.Date && newAbsence.TilDato.Date == existingAbsence.TilDato.Date && newAbsence.FraDato.Date == newAbsence.TilDato.Date )
			{

				var newAbsence_DateTimeInterval = new DateTimeInterval(	newAbsence.FraDato.ReplaceTime( newAbsence.FraKl ),
																		newAbsence.TilDato.ReplaceTime( newAbsence.TilKl ),
																		false );

				var existingAbsence_DateTimeInterval = new DateTimeInterval(existingAbsence.FraDato.ReplaceTime( existingAbsence.FraKl ),
																			existingAbsence.TilDato.ReplaceTime(existingAbsence.TilKl),
																			false );

				if( DateTimeHelper.DateIntervalsHaveOverlapExclusive( newAbsence_DateTimeInterval, existingAbsence_DateTimeInterval ) ) //sjekke om dags fravaer overlapper med part dag fravaret som allerede eksisterer
					return false;

				return true;

			}

			return false;

		}

		/// <summary>
		/// Validates each cargo in turn and stops at the first one that throws.
		/// </summary>
		private static void ValidateAbsenceDatesForPositionsMultiple( 	EmployeeCargo employee, 
																		List<FravaersPlanCargo> absenceCargos )
		{

			foreach( var cargo in absenceCargos )
			{

				ValidateAbsenceDatesForPositionChain( employee, cargo );

			}

		}

		/// <summary>
		/// Throws ValidationException when the chain linked to fc.AnsattNr has no position at the
		/// start date or at the end date. It also throws when the chain returns no position between
		/// the end date and DateTime.MaxValue.
		/// </summary>
		private static void ValidateAbsenceDatesForPositionChain( 	EmployeeCargo employee,
																	FravaersPlanCargo fc )
		{


			var chainedPositions = employee.ListChainedPositionsByPositionId( fc.AnsattNr );

			var startPosition = chainedPositions.GetPositionAtDate( fc.FraDato );

			var endPosition = chainedPositions.GetPositionAtDate( fc.TilDato );

			var isBetween = chainedPositions.GetPositionsBetweenDates( fc.TilDato, DateTime.MaxValue ).Any();

			if( startPosition == null ||
				endPosition == null ||
				!isBetween )
			{

				throw new ValidationException( WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame );

			}

		}

		/// <summary>
		/// True only for dates strictly before today. The time part is ignored, so any time today
		/// returns false.
		/// </summary>
		public static bool DayCalculationShouldBeRemovedFor( DateTime date )
		{

			return date.Date < DateTime.Today;

		}

		/// <summary>
		///     Tries to create absences for a person with a given service number for the selected dates
		///     supplied by the user.
		/// 
		///     If for example absences has been created for all the dates from the start date and up until
		///     the selected dates is empty, the absences created for the start date and until the end date
		///     will be created.
		/// 
		///     Extremely useful when one wants to create future vacations for an employee.
		/// </summary>
		/// <param name="absence">
		///     The absence which the dates should be based on
		///     and the POCO to be copied on.
		/// </param>
		/// <param name="selectedDates">
		///     The dates to try create the absence on.
		/// </param>
		/// <param name="absenceSaveHelper">
		///     Helps with absence creation.
		/// </param>
		/// <returns>
		///     A list of absence save results describing the outcome of the absence creation.
		/// </returns>
		public List<AbsenceGroupedSaveResult> CreateAbsencesForPositionsInList(    FravaersPlanCargo       absence,
																				List<DateTime>          selectedDates,
																				AbsenceSaveHelper       absenceSaveHelper )
		{
			// A null transaction makes the internal overload own the transaction and finalize it
			// itself.
			return CreateAbsencesForPositionsInList( absence, selectedDates, absenceSaveHelper, null );

		}

		/// <summary>
		/// Fills the helper's mappings before any saving starts, using one placeholder cargo per
		/// selected position that covers the whole requested span.
		/// </summary>
		private void PopulateGroupedAbsenceMapping( FravaersPlanCargo absence, List<DateTime> selectedDates, AbsenceSaveHelper absenceSaveHelper , ITransactionHelper t ) 
		{

			//Dbl check the relationship between FraDato/TilDato and SelectedDates.
			var minDateOfAbsences = absence.FraDato.Date;
			var maxDateOfAbsences = absence.TilDato.Date;

			//If dates are selected, get the actual dates.
			if( !selectedDates.IsNullOrEmpty() )
			{

				// Selected dates override the absence's own range. Example: selected days 5, 12
				// and 9 give a span from day 5 to day 12.
				minDateOfAbsences 	= 	selectedDates.Min();
				maxDateOfAbsences 	= 	selectedDates.Max();
			}

			var positionIds = absenceSaveHelper.SelectedPositionIds
				.Select( x => new FravaersPlanCargo() { AnsattNr = x, FraDato = minDateOfAbsences, TilDato = maxDateOfAbsences }  ).ToList();

			PopulateAbsenceHelperMappings( positionIds, absenceSaveHelper , t );

		}

		/// <summary>
		/// Maps each selected position id to the employee that holds it. The employees are loaded
		/// once, through the ids of the positions assigned to the user.
		/// </summary>
		private Dictionary<long, EmployeeCargo> ListEmployeeMappingForGroupedAbsences( AbsenceSaveHelper absenceSaveHelper, List<long> selectedPositionIds, ITransactionHelper t ) 
		{

			var employeeIds = 	absenceSaveHelper
				.PositionsAssignedToUser.Values.Where( x => absenceSaveHelper.SelectedPositionIds.Contains( x.PositionId ) )
				.Select( x => x.EmployeeId ).Distinct().ToList();

			var employeeMapping = EmployeeService.ListEmployeeCargosWithPositionsFromListOfEmployeeIds( employeeIds, t ).Values
				.ToList();

			// ToDictionary throws on a duplicate position id. First throws when no loaded employee
			// has the position, and that failure reaches the caller's catch, which fails the whole
			// batch.
			return selectedPositionIds
				.ToDictionary( x => x,
					 x => employeeMapping.First( y => y.HasPositionWithId( x ) )
				);

		}

		internal List<AbsenceGroupedSaveResult> CreateAbsencesForPositionsInList( FravaersPlanCargo absence,
																			List<DateTime> selectedDates,
																			AbsenceSaveHelper absenceSaveHelper,
																			ITransactionHelper transaction )
		{

			// Unlike ProcessAbsencesForPositions, failures here are not caught per position. Any
			// exception aborts the whole call.
			Log.TraceEntry( new object[] { absence, transaction, absenceSaveHelper, selectedDates} );

			// When transaction is null, this method owns t: it aborts t on failure and finalizes
			// it in finally. A transaction passed in by the caller is left for the caller to
			// manage.
			var t = SupportLibrary.Data.DataHelper.GetTransactionObject( transaction );

			try
			{

				// This stopwatch times the whole batch and is stopped only after the finished
				// event has been sent.
				var sw = new Stopwatch();

				sw.Start();

				var evtArgs = new AbsencePlanSaveEventArgs( InitializingData, Info );

				EmitAbsencePlanInfoEvent( evtArgs );

				// The mappings must be filled before the StartedSavingData event and before the
				// per-position loop, which reads them through the helper.
				PopulateGroupedAbsenceMapping( absence , selectedDates , absenceSaveHelper , t );

				var evtArgs2 = new AbsencePlanSaveEventArgs( StartedSavingData, Info );

				EmitAbsencePlanInfoEvent( evtArgs2 );

				var results = ProcessAbsencesForPositions(absenceSaveHelper, absence, selectedDates, sw, t);

				Log.TraceExit( results );

				return results;
			}
			catch( Exception e )
			{

				// Listeners get a FailedCompletely event before the exception is rethrown.
				EmitAbsencePlanInfoEvent( new AbsencePlanSaveEventArgs( FailedSavingAbsences, FailedCompletely) );

				Log.TraceCatch( "Failure saving absences for positions on dates", e );

				if( transaction == null ) t.Abort();

				throw;

			}
			finally
			{

				if( transaction == null ) t.FinalizeTransaction();

			}

		}

		/// <summary>
		/// Saves the absence for each selected position in turn, all within the same transaction t.
		/// A failure for one position is recorded in that position's result and does not stop the
		/// loop.
		/// </summary>
		private List<AbsenceGroupedSaveResult> ProcessAbsencesForPositions(AbsenceSaveHelper absenceSaveHelper, FravaersPlanCargo absence, List<DateTime> selectedDates, Stopwatch mainStopwatch, ITransactionHelper t)
		{

			var positionIdsToEmployees = ListEmployeeMappingForGroupedAbsences(absenceSaveHelper, absenceSaveHelper.SelectedPositionIds, t);


			// Positions that are skipped add to neither count, so okCount + errorCount can end
			// below totalCount.
			long okCount = 0;
			long errorCount = 0;
			long totalCount = absenceSaveHelper.SelectedPositionIds.Count;

			var executionTimeSpentList = new List<double>();
			var partBasedSw = new Stopwatch();
			var results = new List<AbsenceGroupedSaveResult>();

			foreach ( long positionId in absenceSaveHelper.SelectedPositionIds )
			{

				partBasedSw.Restart();

				//Skips the ones already added when splitting between positions
				if ( absenceSaveHelper.TryingToAddAnAbsenceThatHasAlreadyBeenAddedWhenSplittingBetweenPositions( absence, positionId ) ) continue;

				var result = new AbsenceGroupedSaveResult
				{
					ExternalEmployeeId = absenceSaveHelper.PositionsAssignedToUser[ positionId ].ExternalEmployeeId,
					PositionId = positionId
				};

				try
				{

					// The helper is shared state: ActivePositionId and EmployeeCargo must point at
					// this position before CreateAbsencesForDatesInList reads them. The next loop
					// pass overwrites both.
					absenceSaveHelper.ActivePositionId = positionId; // Set next element and its absence codes.
					absenceSaveHelper.EmployeeCargo = positionIdsToEmployees[ positionId ];

					// Each position gets its own deep copy with a new UnikId. Recurrence
					// groupings, which are keyed on UnikId, therefore stay separate for each
					// position.
					var cloned = absence.DeepCopy(); // Create a "copy" of the object
					cloned.AnsattNr = positionId; // We wont populate the helper before all is valid.
					cloned.UnikId = Guid.NewGuid();

					AbsenceSaveResult absenceSaveResult = this.CreateAbsencesForDatesInList( cloned, selectedDates, absenceSaveHelper, t );

					result.ErrorMsg = absenceSaveResult.ErrorMsg;
					result.OverrideMsg = absenceSaveResult.OverrideMsg;
					result.IntervalGuidKvp = absenceSaveResult.IntervalGuidKvp;
					result.IntervalsSavingFailedOn = absenceSaveResult.IntervalsSavingFailedOn;

					// A position counts as an error when nothing was saved or when any interval
					// failed. Partly saved positions are therefore errors.
					if ( absenceSaveResult.IntervalGuidKvp.IsNullOrEmpty() || !absenceSaveResult.IntervalsSavingFailedOn.IsNullOrEmpty() )
						errorCount++;
					else
						okCount++;

				}
				catch ( Exception e )
				{

					// The exception becomes a user message in the result and is not rethrown, so
					// the remaining positions still get processed.
					result.ErrorMsg = ErrorUtility.GetUserMessage( e );

					errorCount++;

				}

				EmitAbsencePlanItemProcessedEvent( partBasedSw, ref executionTimeSpentList, okCount, totalCount, errorCount );

				results.Add( result );

			}
			EmitAbsencePlanFinishedInfoEvent( okCount, errorCount, totalCount, mainStopwatch );

			mainStopwatch.Stop();

			return results;

		}

		/// <summary>
		/// Records this position's time and reports progress. Example of the remaining-time
		/// estimate: with an average of 0.4 s, 100 positions in total, 10 saved and 2 failed, the
		/// estimate is 88 × 0.4 = 35.2, which rounds to 35 seconds.
		/// </summary>
		private void EmitAbsencePlanItemProcessedEvent(Stopwatch partBasedSw, ref List<double> executionTimeSpentList, long okCount, long totalCount, long errorCount)
		{
			executionTimeSpentList.Add( Math.Round( partBasedSw.Elapsed.TotalSeconds, 6 ) );
			var msg = String.Format( SavedXOutOfYAbsencePlans, okCount, totalCount, errorCount );
			if ( CanUseExecutionTimeMeasurements( executionTimeSpentList, totalCount ) )
			{
				var average = Math.Round( executionTimeSpentList.Average(), 3 );
				var timeRemaining = Math.Round( (totalCount - okCount - errorCount) * average, 0 );
				msg += DateTimeHelper.GetTimeRemainingString(timeRemaining);
			}
			var evtArgs = new AbsencePlanSaveEventArgs( msg, (int)okCount, (int)errorCount, (int)totalCount, FinishedOnePart );
			EmitAbsencePlanInfoEvent( evtArgs );
		}

		private bool CanUseExecutionTimeMeasurements(List<double> executionTimeSpentList, long totalCount)
		{
			// An estimate is added only after more than five measurements and only for batches
			// larger than 25, so it rests on enough samples.
			return executionTimeSpentList.Count > 5 && totalCount > 25;
		}
		

		private void EmitAbsencePlanFinishedInfoEvent(long okCount, long errorCount, long totalCount, Stopwatch stopwatch)
		{
			// The finish message reuses the per-item format and adds the total elapsed time of the
			// batch.
			var msgFinished = String.Format( SavedXOutOfYAbsencePlans, okCount, totalCount, errorCount )
				+ DateTimeHelper.GetTimeSpentString(stopwatch.Elapsed.TotalSeconds);
			var evtArgsFinished = new AbsencePlanSaveEventArgs( msgFinished, (int)okCount, (int)errorCount, (int)totalCount, FinishedCompletely );
			EmitAbsencePlanInfoEvent( evtArgsFinished );
		}

		public event AbsencePlanSaveEventHandler AbsencePlanSaveEventHandler;

		private void EmitAbsencePlanInfoEvent( AbsencePlanSaveEventArgs e )
		{

			Log.TraceEvent( "Emitted absence plan generation event", e );

			// With no subscribers the event is only logged. Subscribers run synchronously on the
			// saving thread, between positions.
			AbsencePlanSaveEventHandler?.Invoke( this, e );

		}

		private void ValidateIdentityCanAccessAbsencePosition( FravaersPlanCargo absence, AbsenceSaveHelper helper, ITransactionHelper t )
		{

			AuditIdentity Identity = AuditLogService.GetIdentity();

			ValidateIdentityManagingAbsencesHasAccessToPositionsListed( Identity, new List<long> { absence.AnsattNr }, helper, t );

		}

		/// <summary>
		/// Every check runs before any interval is built, and any of them can throw.
		/// </summary>
		private void ValidateAbsenceToBeCreated( FravaersPlanCargo absence, AbsenceSaveHelper helper, ITransactionHelper t )
		{
			ValidateAbsenceIsContinuousIfSettingRequiresIt( absence );

			ValidateCreatingAbsenceAgainstExternallyManagedAbsenceCodes( absence, helper );

			CheckIfAbsenceCodeAllDayRequirementSatisfied( helper.AbsenceCodeCargo, absence );

			ValidateEmployeeIsNotCreatingAnApprovedAbsence( absence );

			ValidateIdentityCanAccessAbsencePosition( absence, helper, t );

			ValidateAbsencesContainAbsenceCodesIdentityHasAccessTo( new List<FravaersPlanCargo>() { absence }, helper, t );

		}

		/// <summary>
		/// Only identities of type Employee are checked; every other identity type passes.
		/// </summary>
		private void ValidateEmployeeIsNotCreatingHistoricalAbsence( FravaersPlanCargo absence )
		{
			AuditIdentity Identity = AuditLogService.GetIdentity();

			if ( Identity.Type != IdentityType.Employee ) return;

			if ( absence.IsHistorical )
			{

				throw new ValidationException( WinTidFM_MinTid_Fravaer_HistoriskFravaer );

			}
		}

		private void ValidateEmployeeIsNotApprovingAnExistingAbsence( FravaersPlanCargo updatedAbsence, FravaersPlanCargo originalAbsence )
		{
			AuditIdentity Identity = AuditLogService.GetIdentity();

			if ( Identity.Type != IdentityType.Employee ) return;

			// Throws only when an employee moves an absence from not approved to approved. Other
			// changes pass.
			if ( originalAbsence.IsNotApproved && updatedAbsence.IsApproved )
			{

				throw new ValidationException( ValidationFailure );

			}
		}

		/// <summary>
		/// An employee may not create an absence that is already approved, while other identity
		/// types may.
		/// </summary>
		private void ValidateEmployeeIsNotCreatingAnApprovedAbsence( FravaersPlanCargo absence )
		{
			AuditIdentity Identity = AuditLogService.GetIdentity();

			if ( Identity.Type != IdentityType.Employee ) return;

			if ( absence.IsApproved )
			{

				throw new ValidationException( ValidationFailure );

			}
		}

		/// <summary>
		///     Tries to save a list of FravaersPlanCargo which is equal
		///     to every year interval present in the plan.
		/// </summary>
		/// <param name="absence">
		///     The POCO to copy on.
		/// </param>
		/// <param name="selectedDates">
		///     The dates which one wants to save an absence on
		/// </param>
		/// <param name="absenceSaveHelper">
		///     Helps with absence creation.
		/// </param>
		/// <returns>
		///     A absence date save result.
		/// </returns>
		public AbsenceSaveResult CreateAbsencesForDatesInList(	FravaersPlanCargo 				absence,
																List< DateTime >                selectedDates,
																AbsenceSaveHelper               absenceSaveHelper )
		{
			// A null transaction makes the internal overload own the transaction and finalize it
			// itself.
			return CreateAbsencesForDatesInList( absence, selectedDates, absenceSaveHelper, null );
			
		}

		/// <summary>
		/// Validates, splits and saves one absence for the position in absence.AnsattNr. It returns
		/// saved intervals in IntervalGuidKvp and failed intervals in IntervalsSavingFailedOn.
		/// </summary>
		internal AbsenceSaveResult CreateAbsencesForDatesInList(	FravaersPlanCargo 				absence,
																	List< DateTime >                selectedDates,
																	AbsenceSaveHelper               absenceSaveHelper,
																	ITransactionHelper              transaction )
		{

			Log.TraceEntry( new object[] { absence, transaction, absenceSaveHelper, selectedDates } );

			var t = SupportLibrary.Data.DataHelper.GetTransactionObject( transaction );

			try
			{

				// Both lists start empty rather than null, so callers can check their counts
				// directly.
				var response =  new AbsenceSaveResult(){ IntervalGuidKvp = new List<AbsenceDateIntervalResult>(), IntervalsSavingFailedOn = new List<AbsenceDateIntervalResult>() };

				ValidateAbsenceToBeCreated(absence, absenceSaveHelper, t);

				var dateIntervals					=		new List<DateTimeInterval>();
				bool captureGrouping				=		false;

				// Normalize date type
				if( absence.DateType ==  AbsenceDateType.Recurrence && selectedDates.Count == 1 )
				{

					// A recurrence with a single selected date becomes a one-day interval. That
					// date then also turns off grouping, because captureGrouping is set only in
					// the Recurrence case.
					var selectedDate                    = selectedDates.First();
					absence.DateType 	                = AbsenceDateType.Interval;
					absence.FraDato                     = selectedDate;
					absence.TilDato	                    = selectedDate;

				}

				// Do date validation
				switch( absence.DateType )
				{

					// Each selected date becomes a one-day interval. A DateType that matches no
					// case leaves dateIntervals empty.
					case AbsenceDateType.Recurrence:

						dateIntervals										    =		   selectedDates.Select( x => new DateTimeInterval( x, x, false ) ).ToList();
						// Only Recurrence requests tie the created absences together through
						// GroupingGuid. IndividualDays does not.
						captureGrouping										    =		   true;

						break;

					case AbsenceDateType.Interval:

						// A start after the end is rejected. The same day for both ends is
						// allowed.
						if( absence.FraDato > absence.TilDato)
						{

							var ex = new ValidationException( WinTidFM_Generell_UgyldigDatoRekkeFolge ){ ResourceName = WinTidFM_Generell_UgyldigDatoRekkeFolge };
							throw ex;

						}
						// From here on the request covers the whole range from FraDato to TilDato
						// as one interval.
						selectedDates 										    = 		   new List<DateTime>(){ absence.FraDato , absence.TilDato };
						dateIntervals 										    =		   new List<DateTimeInterval>{ new DateTimeInterval( absence.FraDato, absence.TilDato, false ) };
						break;

					case AbsenceDateType.IndividualDays:

						dateIntervals 										    =           selectedDates.Select( x => new DateTimeInterval( x, x, false ) ).ToList();
						break;

				}

				// All intervals created from this request share one request time.
				absence.RequestTime = DateTime.Now;

				// Validated copied elements
				var modelInterval 									    	=           ValidateAndSplitPotentialAbsencesByPositionState( dateIntervals,
																																			  absence,
																																			  absenceSaveHelper,
																																			  absence.AnsattNr ,
																																			  t, out var dateResponses );

				// We now have a list of those which to be created

				if ( modelInterval.Count > 0 )
				{

					// Mappings are filled only for intervals that passed validation, and only when
					// there are any.
					PopulateAbsenceHelperMappings(modelInterval, absenceSaveHelper, t);

				}

				if( captureGrouping )
				{

					// Every interval created from one recurrence gets the same GroupingGuid, and
					// every failed date points back to the same parent, both equal to the
					// request's UnikId.
					modelInterval.ForEach( x =>  x.GroupingGuid = absence.UnikId );
					dateResponses.ForEach( x =>  x.ParentGuid = absence.UnikId );

				}

				CreateAbsencesForModelsInList( modelInterval , absenceSaveHelper , response , t );
				
				// The data-update marker is written only when at least one interval was saved.
				if( response.IntervalGuidKvp.Count > 0 ) 
				{
					
					DataMonitorService.SaveDataUpdateForIdentity( WinTidDataType.Absence, t );
					
				}

				// Intervals rejected during validation are added after the saving failures. All
				// failures are therefore reported in one list.
				response.IntervalsSavingFailedOn.AddRange( dateResponses );

				Log.TraceExit( response );

				return response;

			}
			catch ( Exception e )
			{

				Log.TraceCatch( "Failure saving absences on dates", e );

				// When the transaction is owned here, it is aborted before the exception is
				// rethrown. A transaction passed in by the caller is left for the caller to abort.
				if( transaction == null ) t.Abort();

				throw;

			}

			finally
			{

				if( transaction == null ) t.FinalizeTransaction();

			}

		}

		/// <summary>
		///     A method which has a purpose to update a list of different
		///     absences. This method is primarily used by the method
		///     <see cref="UpdateAbsencePlanForPosition" /> to support
		///     recursive and submitted batch updates.
		/// </summary>
		/// <param name="absencesToUpdate">
		///     A list of the new absences.
		/// </param>
		/// <param name="absenceSaveHelper">
		///     Facilitates the saving process.
		/// </param>
		/// <returns>
		///     A result which details the absence update.
		/// </returns>
		public AbsenceSaveResult UpdateAbsencePlansInListForPosition (	List< AbsencePlanCargoUpdateModel > absencesToUpdate, AbsenceSaveHelper absenceSaveHelper)
		{
			// A null transaction makes the internal overload own the transaction for the whole
			// update.
			return UpdateAbsencePlansInListForPosition( absencesToUpdate, absenceSaveHelper, null );

		}
	}
}
