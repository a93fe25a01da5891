/*
 * Builds calculation schema cargoes that carry their relations: working-time type, absence
 * handling and day-stretch direction are derived from schema fields, an in-use flag is optionally
 * computed, and later calls attach gantt times, extras and the lists of things that use a schema.
 * Each public overload passes a null transaction. In that case the internal method gets its own
 * transaction object, aborts it on failure and finalizes it in finally, while a caller-supplied
 * transaction is left for the caller to end. The list builder loads the usage ID lists and lookup
 * tables once and hands them to the per-schema builder, which would otherwise query them again for
 * every schema.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
namespace Calmeria.Service.Beregning {
    /// <summary>
    /// Denne klassen holder alle metodene for CalculationSchema delen av WinTid.
    /// </summary>
    ///         
	public partial class BeregningskjemaService : AbstractService {

        /// <summary>
        /// Chooses which schemas the user sees, then turns each one into a relation cargo. No
        /// exception is logged here; the catch only aborts an owned transaction and rethrows.
        /// </summary>
        internal GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> ListCalculationFormWithRelations(string brukerId, bool checkInUse,
            ITransactionHelper transaction) {
            Log.TraceEntry(brukerId, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> cargo;
            try {
                // If a schema series is defined for this user, only that user's series is listed;
                // otherwise every calculation schema is used.
                var schemaList = _beregningskjemaSqlDb.CheckIfSchemaSeriesIsDefined(brukerId, transactionObject)
                    ? _beregningskjemaSqlDb.ListSchemaSeriesByBruker(brukerId, transactionObject)
                    : ListCalculationSchemas(transactionObject);

                cargo = PopulateRelationsOnCalculationFormList(schemaList, checkInUse, transactionObject);

            } catch {

                // Only a transaction created by this method is aborted, so a caller's transaction
                // stays under the caller's control.
                if (transaction == null) transactionObject.Abort();
                throw;
            } finally {

                // Runs after an abort as well, so an owned transaction is always finalized exactly
                // once here.
                if (transaction == null) transactionObject.FinalizeTransaction();
            }

            Log.TraceExit(cargo);
            return cargo;
        }


		/// <summary>
		/// A null transaction makes the internal overload own, abort and finalize its own
		/// transaction.
		/// </summary>
		public GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> PopulateRelationsOnCalculationFormList(BeregningsskjemaListe schemaList, bool checkInUse) {
			return PopulateRelationsOnCalculationFormList(schemaList, checkInUse, null);
		}

		/// <summary>
		/// Prefetches every lookup list once and then builds one cargo per schema entry, keyed by
		/// cargo Nr. With checkInUse false, the usage lists stay null and no usage queries are run.
		/// </summary>
		internal GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> PopulateRelationsOnCalculationFormList(BeregningsskjemaListe schemaList, bool checkInUse, ITransactionHelper transaction) {
			Log.TraceEntry(new { schemaList, transaction });

			var transactionObject = DataHelper.GetTransactionObject(transaction);
			try {
				// Setup lists that are used for checking if the schemas are in use as well as
				// which scheme types are included in available vakttyper 
				List<long> pSchemesInCalendarData = null;
				List<long> pSchemesInAnsattDato = null;
				List<long> pSchemesInKalHell = null;
				List<long> pSchemesInShift = null;

				// The license is read once for the whole batch. Its Produksjon flag decides
				// whether the production-schema usage lists are loaded and checked.
				var serviceContainer = new SikkerhetService();
				var license = serviceContainer.HentLisens(transactionObject);

                // These remain null unless checkInUse is true. Passing null down is harmless
                // because the per-schema method reads them only under the same checkInUse
                // condition, and there it reloads any that are null.
                List<long> usedInCalendarCycleList = null;
				List<long> mSchemesInAnsattDato = null;
				List<long> mSchemesInKalHell = null;
				List<long> mSchemesInShift = null;
				List<long> kalHellSkiftListFra = null;
				List<long> kalHellSkiftListTil = null;

                List<long> mSchemesInAnsattAvvikKalenderAndHistory = null;
                List<long> pSchemesInAnsattAvvikKalenderAndHistory = null;

                // Each query returns the IDs of all schemas referenced by one table, so a list of
                // N schemas costs a fixed number of queries instead of N times that number.
                if (checkInUse == true) {
					usedInCalendarCycleList = _beregningskjemaSqlDb.ListSchemasThatExistInCalendarCycle(transactionObject);
					mSchemesInKalHell = _beregningskjemaSqlDb.ListMSkjemaSomFinnesIKalHell(transactionObject);
					mSchemesInShift = _beregningskjemaSqlDb.ListMSkjemaSomFinnesIShiftPlan(transactionObject);
					kalHellSkiftListFra = _beregningskjemaSqlDb.ListFraSkjemaSomFinnesIKalHellSkift(transactionObject);
					kalHellSkiftListTil = _beregningskjemaSqlDb.ListTilSkjemaSomFinnesIKalHellSkift(transactionObject);
                    mSchemesInAnsattDato = _beregningskjemaSqlDb.ListMSkjemaSomFinnesIAnsattDato(transactionObject);
                    mSchemesInAnsattAvvikKalenderAndHistory = _beregningskjemaSqlDb.ListMusteringSchemesFromAnsattAvvikKalenderAndHistory(transactionObject);

                    // Production lists are loaded only for a production license. Otherwise they
                    // stay null, and the per-schema method also skips production checks under the
                    // same flag.
                    if (license.Produksjon == true) {
						pSchemesInCalendarData = _beregningskjemaSqlDb.ListPSkjemaSomFinnesIKalenderData(transactionObject);
						pSchemesInAnsattDato = _beregningskjemaSqlDb.ListPSkjemaSomFinnesIAnsattDato(transactionObject);
						pSchemesInKalHell = _beregningskjemaSqlDb.ListPSkjemaSomFinnesIKalHell(transactionObject);
						pSchemesInShift = _beregningskjemaSqlDb.ListPSkjemaSomFinnesIShiftPlan(transactionObject);
                        pSchemesInAnsattAvvikKalenderAndHistory = _beregningskjemaSqlDb.ListProductionSchemesFromAnsattAvvikKalenderAndHistory(transactionObject);
                    }
				}

				// Loaded whatever checkInUse is, because every schema needs them to derive its
				// working-time type and absence handling.
				var flexTimeTypeList = _beregningskjemaSqlDb.ListFlexTimeCalculationCargoes(transactionObject);
				var absenceCalculationsCargoes = _beregningskjemaSqlDb.ListAbsenceCalculationCargoes(transactionObject);

				var calculations = new Dictionary<int, CalculationFormWithRelationsCargo>();
				foreach (var schemaEntry in schemaList) {

					// The schema entry itself is passed as calculationSchema, so the per-schema
					// method does not read it from the database again.
					CalculationFormWithRelationsCargo cargo = GetCalculationFormWithRelationsById(
						schemaEntry.Value.SkjemaNr, transactionObject, checkInUse, flexTimeTypeList, absenceCalculationsCargoes,
						schemaEntry.Value, license, pSchemesInCalendarData, pSchemesInAnsattDato, pSchemesInKalHell,
						pSchemesInShift, usedInCalendarCycleList, mSchemesInAnsattDato, mSchemesInKalHell, mSchemesInShift,
                        kalHellSkiftListFra, kalHellSkiftListTil, mSchemesInAnsattAvvikKalenderAndHistory, pSchemesInAnsattAvvikKalenderAndHistory);

					// Clears the change flag on the source schema entry, not only on the new
					// cargo.
					schemaEntry.Value.IsChanged = false;
					// Dictionary.Add throws on a duplicate cargo Nr. That exception reaches the
					// catch below and aborts the whole batch.
					calculations.Add(cargo.Nr, cargo);
				}

				var genericCalculationList = new GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo>(calculations, false);
				Log.TraceExit(genericCalculationList);
				return genericCalculationList;

			} catch (System.Exception exception) {
				Log.TraceCatch(exception);

				if (transaction == null) transactionObject.Abort();
				throw;
			} finally {
				if (transaction == null) transactionObject.FinalizeTransaction();
			}
		}

		public CalculationFormWithRelationsCargo GetCalculationFormWithRelationsById(int schemaId, bool checkInUse) {
			return GetCalculationFormWithRelationsById(schemaId, null, checkInUse);
		}
        /// <summary>
        /// Every optional argument that is null is loaded from the database on the current
        /// transaction. This lets a single call work on its own, while the batch caller supplies
        /// prefetched lists to avoid repeated queries.
        /// </summary>
        internal CalculationFormWithRelationsCargo GetCalculationFormWithRelationsById(int schemaId, ITransactionHelper transaction,
			bool checkInUse, GeneriskIdOgCargoListe<int, FlextimeCalculationCargo> workingTimeType = null, 
			List<AbsenceCalculationCargo> absenceCalculationCargoes = null, BeregningsskjemaCargo calculationSchema = null, 
			LisensCargo license = null,	List<long> kalenderDataListPskjema = null,
			List<long> ansattDatoListPskjema = null, List<long> kalHellListPskjema = null,  List<long> shiftPlanPskjema = null,
			List<long> usedInCalendarCycleList = null, List<long> ansattDatoListMskjema = null, List<long> kalHellListMskjema = null, 
			List<long> shiftPlanMskjema = null, List<long> kalHellSkiftListFra = null, List<long> kalHellSkiftListTil = null, List<long> mSchemesInAnsattAvvikKalenderAndHistory = null,
            List<long> pSchemesInAnsattAvvikKalenderAndHistory = null) {

			var transactionObject = DataHelper.GetTransactionObject(transaction);
			try {
				// Without a license, production usage could not be decided, so one is fetched when
				// the caller did not supply it.
				if (license == null) {
					license = new SikkerhetService().HentLisens(transactionObject);
				}

				workingTimeType = workingTimeType ?? _beregningskjemaSqlDb.ListFlexTimeCalculationCargoes(transactionObject);
				absenceCalculationCargoes = absenceCalculationCargoes ?? _beregningskjemaSqlDb.ListAbsenceCalculationCargoes(transactionObject);
				calculationSchema = calculationSchema?? HentBeregningsskjema(schemaId, transactionObject);
				// Stays null when checkInUse is false, so the cargo receives "not checked" rather
				// than "not in use".
				bool? inUse = null;

				if (checkInUse) {

					// Each usage list is loaded only if the caller did not supply it.
					usedInCalendarCycleList = usedInCalendarCycleList ?? _beregningskjemaSqlDb.ListSchemasThatExistInCalendarCycle(transactionObject);
					ansattDatoListMskjema = ansattDatoListMskjema ?? _beregningskjemaSqlDb.ListMSkjemaSomFinnesIAnsattDato(transactionObject);
					kalHellListMskjema = kalHellListMskjema ?? _beregningskjemaSqlDb.ListMSkjemaSomFinnesIKalHell(transactionObject);
					shiftPlanMskjema = shiftPlanMskjema ?? _beregningskjemaSqlDb.ListMSkjemaSomFinnesIShiftPlan(transactionObject);
					kalHellSkiftListFra = kalHellSkiftListFra ?? _beregningskjemaSqlDb.ListFraSkjemaSomFinnesIKalHellSkift(transactionObject);
					kalHellSkiftListTil = kalHellSkiftListTil ?? _beregningskjemaSqlDb.ListTilSkjemaSomFinnesIKalHellSkift(transactionObject);
					mSchemesInAnsattAvvikKalenderAndHistory = mSchemesInAnsattAvvikKalenderAndHistory ??
					                                          _beregningskjemaSqlDb.ListMusteringSchemesFromAnsattAvvikKalenderAndHistory(transactionObject);

					if (license.Produksjon == true) {
						kalenderDataListPskjema = kalenderDataListPskjema ?? _beregningskjemaSqlDb.ListPSkjemaSomFinnesIKalenderData(transactionObject);
						ansattDatoListPskjema = ansattDatoListPskjema ?? _beregningskjemaSqlDb.ListPSkjemaSomFinnesIAnsattDato(transactionObject);
						kalHellListPskjema = kalHellListPskjema ?? _beregningskjemaSqlDb.ListPSkjemaSomFinnesIKalHell(transactionObject);
						shiftPlanPskjema = shiftPlanPskjema ?? _beregningskjemaSqlDb.ListPSkjemaSomFinnesIShiftPlan(transactionObject);
                        pSchemesInAnsattAvvikKalenderAndHistory = pSchemesInAnsattAvvikKalenderAndHistory ??
                                                                  _beregningskjemaSqlDb.ListProductionSchemesFromAnsattAvvikKalenderAndHistory(transactionObject);
					}

					// The checks form a short-circuit chain: each runs only while inUse is not yet
					// true, so the first list that contains the schema wins. Example: schema 12 is
					// absent from the calendar cycle list but present in the employee-date list,
					// so inUse becomes true at the second check and the remaining lists are not
					// scanned.
					if ((inUse == null || inUse == false )) {
						// inUse is always null at this point, so this first check always runs.
						inUse = usedInCalendarCycleList.Exists(id => id == calculationSchema.SkjemaNr);
					}

					if ((inUse == null || inUse == false )) {
						inUse = ansattDatoListMskjema.Exists(id => id == calculationSchema.SkjemaNr);
					}

					if ((inUse == null || inUse == false )) {
						inUse = kalHellListMskjema.Exists(id => id == calculationSchema.SkjemaNr);
					}

					if ((inUse == null || inUse == false )) {
						// A schema counts as used if it appears on either the Fra side or the Til
						// side of the KalHellSkift lists.
						inUse = kalHellSkiftListFra.Exists(id => id == calculationSchema.SkjemaNr);
					}

					if ((inUse == null || inUse == false )) {
						inUse = kalHellSkiftListTil.Exists(id => id == calculationSchema.SkjemaNr);
					}

					if ((inUse == null || inUse == false )) {
						inUse = shiftPlanMskjema.Exists(id => id == calculationSchema.SkjemaNr);
					}

					if ((inUse == null || inUse == false )) {
						// Contains gives the same result as the Exists comparisons above for these
						// long ID lists.
						inUse = mSchemesInAnsattAvvikKalenderAndHistory.Contains(calculationSchema.SkjemaNr);
					}

					// Checked under the same license flag that controls loading. For a
					// non-production license, any production lists a caller supplied are ignored.
					if (license.Produksjon == true) {

						if ((inUse == null || inUse == false )) {
							inUse = kalenderDataListPskjema.Exists(id => id == calculationSchema.SkjemaNr);
						}

						if ((inUse == null || inUse == false)) {
							inUse = ansattDatoListPskjema.Exists(id => id == calculationSchema.SkjemaNr);
						}

						if ((inUse == null || inUse == false)) {
							inUse = kalHellListPskjema.Exists(id => id == calculationSchema.SkjemaNr);
						}

						if ((inUse == null || inUse == false)) {
							inUse = shiftPlanPskjema.Exists(id => id == calculationSchema.SkjemaNr);
						}

					    if ((inUse == null || inUse == false)) {
					        inUse = pSchemesInAnsattAvvikKalenderAndHistory.Contains(calculationSchema.SkjemaNr);
					    }
					}
				}

				// inUse ends as null (not checked), true, or false (checked against every
				// applicable list and not found).
				var cargo = new CalculationFormWithRelationsCargo(calculationSchema, inUse);
				switch (calculationSchema.BerFleksNr) {
					// int.MinValue is treated as an unset number and falls back to
					// FlexiTimeWorkingtimeLength, the same as an explicit FlexiTimeWorkingtimeLength value.
					case int.MinValue:
					case (int) WorkingTimeTypeEnum.FlexiTimeWorkingtimeLength:
						cargo.WorkingTimeType = WorkingTimeTypeEnum.FlexiTimeWorkingtimeLength;
						break;
					case (int) WorkingTimeTypeEnum.FlexiTimeWithZones:
						cargo.WorkingTimeType = WorkingTimeTypeEnum.FlexiTimeWithZones;
						break;
					case (int) WorkingTimeTypeEnum.FixedWorkingtime:
						cargo.WorkingTimeType = WorkingTimeTypeEnum.FixedWorkingtime;
						break;
					// Any other BerFleksNr is a key into the flextime calculation list; a key that
					// is not present there makes the indexer fail and the whole load abort.
					// FlextimeUpdate 0 gives FixedWorkingtime, FlextimeUpdate 1 with FlexType 1 gives
					// FlexiTimeWithZones, and every other combination stays FlexiTimeWorkingtimeLength.
					default:
						// Read from DB
						var key = calculationSchema.BerFleksNr;

						// Set as the default first, so any flextime entry that matches neither
						// branch below keeps FlexiTimeWorkingtimeLength. Example: FlextimeUpdate 1
						// with FlexType 0 stays FlexiTimeWorkingtimeLength.
						cargo.WorkingTimeType = WorkingTimeTypeEnum.FlexiTimeWorkingtimeLength;

						if (workingTimeType[key].FlextimeUpdate == 0) {
							cargo.WorkingTimeType = WorkingTimeTypeEnum.FixedWorkingtime;
						} else if (workingTimeType[key].FlextimeUpdate == 1 && workingTimeType[key].FlexType == 1) {
							cargo.WorkingTimeType = WorkingTimeTypeEnum.FlexiTimeWithZones;
						}

						break;
				}

				// Only DognUtvidelseMinus equal to 1 means OverLastDay; every other value, including
				// an unset one, means OverNextDay.
				cargo.StrechsOver = calculationSchema.DognUtvidelseMinus == 1 ? CalculationFormStrechsEnum.OverLastDay : CalculationFormStrechsEnum.OverNextDay;

				switch (calculationSchema.BerFrvNr) {
					// int.MinValue is treated as unset and gives AbsenceLimitsByNormaltime.
					case int.MinValue:
					case (int) AbsenceHandlingEnum.AbsenceLimitsByNormaltime:
						cargo.AbsenceHandling = AbsenceHandlingEnum.AbsenceLimitsByNormaltime;
						break;
					case (int) AbsenceHandlingEnum.SumOfAbsenceAndNormaltimeLimit:
						cargo.AbsenceHandling = AbsenceHandlingEnum.SumOfAbsenceAndNormaltimeLimit;
						break;
					// Unknown absence numbers are looked up in the absence calculation list. A
					// missing entry leaves AbsenceLimitsByNormaltime because the null-conditional
					// comparison is false; only AbsenceRestrictions equal to 1 gives
					// SumOfAbsenceAndNormaltimeLimit.
					default:
						// Used as the search key in the absence list, where an entry matches when
						// its AbsenceNr equals this value.
						var oldValue = calculationSchema.BerFrvNr;

						cargo.AbsenceHandling = AbsenceHandlingEnum.AbsenceLimitsByNormaltime;

						// Find returns the first matching entry, or null when there is none.
						var absenceCalculation = absenceCalculationCargoes.Find(calculation => calculation.AbsenceNr == oldValue);
						if (absenceCalculation?.AbsenceRestrictions == 1) {
							cargo.AbsenceHandling = AbsenceHandlingEnum.SumOfAbsenceAndNormaltimeLimit;
						}
						break;
				}

				// Cleared after every property assignment above, so the returned cargo starts out
				// unchanged.
				cargo.IsChanged = false;
				return  cargo;
			} catch (System.Exception exception) {
				Log.TraceCatch("Failure getting calculation schema with relations (not setting InUse)", exception);

				// Only a self-created transaction is aborted. A batch caller's transaction is left
				// to the batch caller, whose own catch then handles the rethrown exception.
				if (transaction == null) transactionObject.Abort();
				throw;
			} finally {
				if (transaction == null) transactionObject.FinalizeTransaction();
			}
		}


		/// <summary>
		/// Throws on the first conversion issue instead of returning the issues.
		/// </summary>
		public CalculationFormWithRelationsCargo FillUpRelationsForCalculationForm(CalculationFormWithRelationsCargo cargo,
            GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes) {
            return FillUpRelationsForCalculationForm(cargo, timeTypes, null);
        } 
        
        /// <summary>
        /// Returns the conversion result with its issue list instead of throwing. The passed cargo
        /// is filled in place.
        /// </summary>
        public CalculationGanttTimeResult FillUpRelationsForCalculationFormWithIssueResults(CalculationFormWithRelationsCargo cargo,
            GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes) {
            return FillUpRelationsForCalculationFormWithIssueResults(ref cargo, timeTypes, null);
        }

        /// <summary>
        /// Loads the schema's calculation times by cargo Nr and converts them to gantt times. This
        /// conversion depends on CalculationForm and WorkingTimeType, which the cargo must already
        /// carry. The method then stores the times and the extras and returns the result, including
        /// any issues.
        /// </summary>
        internal CalculationGanttTimeResult FillUpRelationsForCalculationFormWithIssueResults(ref CalculationFormWithRelationsCargo cargo, 
            GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes, ITransactionHelper transaction) {

            Log.TraceEntry(cargo, timeTypes, transaction);
            // default ITransactionHelper object
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try {
                // list calculationTimesCargos from database and convert those to gantCargoes
                var calculationTimesCargoList = ListCalculationTimesCargo(cargo.Nr, transactionObject);
                // Conversion problems are collected in the result's IssueList, not thrown. It is
                // up to callers to decide whether an issue is fatal.
                var cargoGantTimeResult = GetGanttTimeListFromCalculationTimes(calculationTimesCargoList, cargo.CalculationForm, cargo.WorkingTimeType, timeTypes);

                // set calculationTimes
                cargo.CalculationTimes = new RelationCargoList<CalculationGantTimeCargo>(cargoGantTimeResult.GanttTimeCargos);

                // set calculationExtras
                cargo.CalculationExtras = ListCalculationExtraCargoes(cargo.Nr, transactionObject);
                // Cleared after times and extras are set, so filling relations does not leave the
                // cargo marked as edited.
                cargo.IsChanged = false;

                Log.TraceExit(cargoGantTimeResult);
                return cargoGantTimeResult;

            } catch (System.Exception exception) {
                Log.TraceCatch("Failure filling relations of calculation form with issue results", exception);

                if (transaction == null) transactionObject.Abort();
                throw;
            } finally {
                if (transaction == null) transactionObject.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Wraps the issue-returning version and turns the first issue into an exception.
        /// </summary>
        internal CalculationFormWithRelationsCargo FillUpRelationsForCalculationForm(CalculationFormWithRelationsCargo cargo, 
            GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes, ITransactionHelper transaction) {

            Log.TraceEntry(cargo, timeTypes, transaction);

            // default ITransactionHelper object
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try {
                // The non-null transactionObject is passed down, so the inner call never finalizes
                // it. This method alone ends a transaction it created.
                CalculationGanttTimeResult cargoGantTimeResult = FillUpRelationsForCalculationFormWithIssueResults(ref cargo, timeTypes, transactionObject);

                // Only the first issue becomes the exception message. By this point, the cargo has
                // already been filled with the converted times and extras.
                if (cargoGantTimeResult.IssueList.Count > 0) {
                    throw new WinTidApplicationException(cargoGantTimeResult.IssueList[0]);
                }

                Log.TraceExit();
                return cargo;

            } catch (System.Exception exception) {
                Log.TraceCatch("Failure filling relations of calculation form", exception);

                if (transaction == null) transactionObject.Abort();
                throw;
            } finally {
                if (transaction == null) transactionObject.FinalizeTransaction();
            }
        }

		public Dictionary<int, CalculationFormWithRelationsCargo> FillUpRelationsForCalculationFormList(
			IEnumerable<CalculationFormWithRelationsCargo> calculationFormList) {
			return FillUpRelationsForCalculationFormList(calculationFormList, null);
		}

		/// <summary>
		/// Fills times and extras for many schemas with four bulk queries keyed by schema Nr. The
		/// schemas are then processed one by one, and a failure on one schema does not stop the
		/// others.
		/// </summary>
		internal Dictionary<int, CalculationFormWithRelationsCargo> FillUpRelationsForCalculationFormList(
			IEnumerable<CalculationFormWithRelationsCargo> calculationFormList, ITransactionHelper transaction) {
			// The input is materialized once because it is enumerated by three queries, the loop
			// and the trace call.
			var localCalculationFormList = calculationFormList.ToList();
			Log.TraceEntry(new { localCalculationFormList, transaction });

			// default ITransactionHelper object
			var transactionObject = DataHelper.GetTransactionObject(transaction);
			var calculationSchemas = new Dictionary<int, CalculationFormWithRelationsCargo>();

			try {
				// Grouped by schema Nr, so each cargo only needs a lookup and not its own query.
				var calculationTimesCargoesForSchemas = ListCalculationTimesCargoesForSchemas(localCalculationFormList.Select(x => x.Nr), transactionObject);
				var calculationTimeTypesCargo = ListCalculationTimeTypesCargo(transactionObject);
				var calculationExtraCargos = _beregningskjemaSqlDb.ListCalculationExtraCargoesFromSchemaList(localCalculationFormList.Select(x => x.Nr), transactionObject);
				// Nested by schema Nr and then by extra name, so reduced-extra lists are matched
				// per extra within each schema.
				var reducedCalculationExtraDict = _beregningskjemaSqlDb.ListReducedExtraReductionCategoryListForSchemas(localCalculationFormList.Select(x => x.Nr), transactionObject);

				foreach (var cargo in localCalculationFormList) {

					// A schema that fails here is logged and left out of the result, so the
					// dictionary can hold fewer entries than the input. A duplicate Nr also ends
					// up here through Add and is skipped.
					try {
						// A schema with no stored times keeps whatever CalculationTimes it already
						// had.
						if (calculationTimesCargoesForSchemas.ContainsKey(cargo.Nr)) {
							cargo.CalculationTimes = GetGanttTimeListFromCalculationTimesAsRelationList(calculationTimesCargoesForSchemas[cargo.Nr], cargo.CalculationForm, cargo.WorkingTimeType, calculationTimeTypesCargo);
						}

						if (calculationExtraCargos.ContainsKey(cargo.Nr)) {
							cargo.CalculationExtras = calculationExtraCargos[cargo.Nr];

							foreach (var calculationExtraCargo in cargo.CalculationExtras) {
								// Both levels are checked so that an extra with no reduced list
								// keeps its current ReducedExtraListe.
								if (reducedCalculationExtraDict.ContainsKey(cargo.Nr) && reducedCalculationExtraDict[cargo.Nr].ContainsKey(calculationExtraCargo.BerTillNavn)) {
									calculationExtraCargo.ReducedExtraListe = reducedCalculationExtraDict[cargo.Nr][calculationExtraCargo.BerTillNavn];
								}
							}
						}

						// Marks each successfully filled cargo as persisted and unchanged before
						// it is added.
						cargo.IsNew = false;
						cargo.IsChanged = false;
						calculationSchemas.Add(cargo.Nr, cargo);
					} catch (System.Exception exception) {
						Log.Warn("Schema " + cargo.Nr + " cannot be correctly parsed. It might be malformed and need to be fixed, or removed if it is not in use.", exception);
						Log.TraceCatch("Error parsing schema - ignoring this schema and continuing.", exception);
					}
				}

			} catch (System.Exception exception) {
				Log.TraceCatch(exception);

				// Only failures in the bulk queries reach this handler, since per-schema failures
				// are caught inside the loop.
				if (transaction == null) transactionObject.Abort();
				throw;
			} finally {
				if (transaction == null) transactionObject.FinalizeTransaction();
			}

			Log.TraceExit(calculationSchemas);
			return calculationSchemas;
		}
		public CalculationFormWithRelationsCargo PopulateUsedInLists(CalculationFormWithRelationsCargo relationsCargo) {
			return PopulateUsedInLists(relationsCargo, null);
		}

		/// <summary>
		/// Fills the five lists of calendar cycles, employees, holiday profiles, holiday shift
		/// profiles and shift plans that reference the schema, all on one transaction. The same
		/// instance is returned, because cargo and relationsCargo refer to one object.
		/// </summary>
		internal CalculationFormWithRelationsCargo PopulateUsedInLists(CalculationFormWithRelationsCargo relationsCargo, ITransactionHelper transaction) {
			Log.TraceEntry(relationsCargo, transaction);
			var transactionObject = DataHelper.GetTransactionObject(transaction);
			var cargo = relationsCargo;
			try {
				// Each lookup uses only the schema Nr, so these calls have no order dependency on
				// each other.
				relationsCargo.UsedByCalendarsList = ListCalendarCyclesUsedByCalculationForm(relationsCargo.Nr, transactionObject);
				relationsCargo.UsedByEmployeesCargoList = ListEmployeesUsedBySchemeId(relationsCargo.Nr, transactionObject);
				relationsCargo.UsedByHolidaysprofileList = ListHolidayProfilesUsedByCalculationForm(relationsCargo.Nr, transactionObject);
                relationsCargo.UsedByHolidaysShiftProfileList = ListHolidayShiftProfilesUsedByCalculationForm(relationsCargo.Nr, transactionObject);
				relationsCargo.UsedByShiftPlansList = ListShiftPlansUsedByCalculationForm(relationsCargo.Nr, transactionObject);


			} catch (System.Exception exception) {
				Log.TraceCatch("", exception);
				if (transaction == null) transactionObject.Abort();
				throw;
			} finally {
				if (transaction == null) transactionObject.FinalizeTransaction();
			}
			Log.TraceExit(cargo);
			return cargo;
		}

		/// <summary>
		/// A null transaction makes the internal overload own its transaction.
		/// </summary>
		public GeneriskIdOgVerdiListe<int, string> ListShiftPlansUsedByCalculationForm(int schemaNr) {
			return ListShiftPlansUsedByCalculationForm(schemaNr, null);
		}

		internal GeneriskIdOgVerdiListe<int, string> ListShiftPlansUsedByCalculationForm(int calculationFormId, ITransactionHelper transaction) {
			Log.TraceEntry(calculationFormId, transaction);
			GeneriskIdOgVerdiListe<int, string> cargo;
			var transactionObject = DataHelper.GetTransactionObject(transaction);
			try {
				// Queries through a new BeregningskjemaSqlDB instance rather than the
				// _beregningskjemaSqlDb field, on the same transaction object.
				cargo = new BeregningskjemaSqlDB().ListShiftPlansUsedByCalculationForm(calculationFormId, transactionObject);

			} catch (System.Exception exception) {
                Log.TraceCatch("En feil oppsto ved henting  av ShiftPlans used by CalculationForm, calculationFormId =" + calculationFormId, exception);
				if (transaction == null) transactionObject.Abort();
				throw;
			} finally {
				if (transaction == null) transactionObject.FinalizeTransaction();
			}
			Log.TraceExit(cargo);
			return cargo;
		}

		/// <summary>
		/// A null transaction lets the called overload handle the transaction itself.
		/// </summary>
		public List<CalculationTimesCargo> ListCalculationTimesCargos(List<int> calculationFromNrs) {
			return ListCalculationTimesCargos(calculationFromNrs, null);
		}
	}
}
