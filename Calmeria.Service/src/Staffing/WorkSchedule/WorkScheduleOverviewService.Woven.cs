/*
 * Runs each work-schedule overview operation inside the LogAttribute aspect's OnEntry, OnException
 * and OnExit hooks, then hands the real work to the matching Execute method. For each call, every
 * wrapper builds one fresh MethodExecutionArgs holding the arguments and the method's MethodInfo,
 * plus this for instance methods, and all three hooks share it. The hooks steer control through
 * FlowBehavior. Return from OnEntry skips the body, Continue or Return from OnException swallows
 * the error, and any other value rethrows it. For methods with a result, ReturnValue carries the
 * value through OnExit, so the caller receives whatever the args hold at the end.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SupportLibrary.Data;
using SupportLibrary.Logging;
namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewService : WorkScheduleOverviewListService
    {
        /// <summary>
        /// Public entry point that runs ExecuteSaveOrUpdateWorkScheduleOverviewNote under the
        /// aspect. DebuggerStepThrough makes the debugger pass through this wrapper instead of
        /// stopping in it. The method is void, so the caller cannot tell from the return whether
        /// the save ran, was skipped by OnEntry, or failed with the error swallowed by OnException.
        /// </summary>
        [DebuggerStepThrough]
        public void SaveOrUpdateWorkScheduleOverviewNote(WorkScheduleOverviewNote note, ITransactionHelper transaction)
        {
            // Arguments holds the same note and transaction references the body receives, so the
            // hooks inspect the live objects. Method identifies this member to the aspect, and
            // Instance gives it the service.
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { note, transaction },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_9954E5981E181B654D69D26D60D53FB399AA763D03B2003D2A498646FD3E29B0,
                Instance = this
            };
            // The aspect instance is created per call, so its own instance state is never shared
            // with another call.
            var __aspect = new LogAttribute();
            // OnEntry runs before any work. If it sets FlowBehavior.Return, neither the body,
            // OnException nor OnExit runs.
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return;
            }
            // Only the delegated call sits inside try. An exception thrown by OnEntry itself
            // therefore reaches the caller without passing through OnException.
            try
            {
                ExecuteSaveOrUpdateWorkScheduleOverviewNote(note, transaction);
            }
            catch (Exception ex)
            {
                // The exception is stored on the shared args before OnException runs, so the hook
                // can read it when choosing the flow.
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                // Continue and Return are both treated as handled. The exception is dropped,
                // OnExit is skipped, and the method ends normally.
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return;
                }
                // A bare throw rethrows the same exception object with its original stack trace,
                // which throw ex would reset.
                throw;
            }
            // OnExit is reached only when the body finished without throwing.
            __aspect.OnExit(__executionArgs);
        }


        /// <summary>
        /// Runs ExecuteValidateUserAllowedToChangeSchemes with t as its only argument. A void check
        /// like this can only signal failure by throwing. If OnException answers Continue or
        /// Return, that failure is discarded and the caller carries on as if the check had passed.
        /// </summary>
        [DebuggerStepThrough]
        private void ValidateUserAllowedToChangeSchemes(ITransactionHelper t)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { t },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_4024A51E267929A4D22DA2DF2B7E4BEE6A9C9FAA32154EA273995486F2324291,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            // An early Return from OnEntry skips the check in the same way, and the caller sees no
            // difference.
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return;
            }
            try
            {
                ExecuteValidateUserAllowedToChangeSchemes(t);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return;
                }
                throw;
            }
            __aspect.OnExit(__executionArgs);
        }


        /// <summary>
        /// Static wrapper around ExecuteGetAffectedRowsFromInputOutputDifferences, which receives
        /// the rows before saving, the saved rows and a prior deletion result. Because the method
        /// is static, the args never set Instance, so the aspect sees null there.
        /// </summary>
        [DebuggerStepThrough]
        private static WorkScheduleOverviewRowsChangeResult GetAffectedRowsFromInputOutputDifferences(List<WorkScheduleRow> originalRows, List<WorkScheduleRow> savedRows, WorkScheduleOverviewRowsChangeResult deletionResult)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { originalRows, savedRows, deletionResult },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_09F3BA91E81E47E553C8CE543294C2B7CAF85FC1E5F75D804FE6C5E47F0A58DC
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            // If OnEntry short-circuits, the caller gets whatever the aspect put in ReturnValue.
            // If the aspect set nothing, the cast yields null, because the result is a reference
            // type.
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return (WorkScheduleOverviewRowsChangeResult)__executionArgs.ReturnValue;
            }
            // Declared outside try so the value computed inside can be published to the args after
            // the try block.
            WorkScheduleOverviewRowsChangeResult ____result;
            try
            {
                ____result = ExecuteGetAffectedRowsFromInputOutputDifferences(originalRows, savedRows, deletionResult);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    // The body produced no value here, so ReturnValue holds only what OnException
                    // assigned, or null if it assigned nothing.
                    return (WorkScheduleOverviewRowsChangeResult)__executionArgs.ReturnValue;
                }
                throw;
            }
            // The result is stored before OnExit so the hook can read it. The method then returns
            // ReturnValue, so a hook that replaces it changes what the caller receives.
            __executionArgs.ReturnValue = ____result;
            __aspect.OnExit(__executionArgs);
            return (WorkScheduleOverviewRowsChangeResult)__executionArgs.ReturnValue;
        }


        /// <summary>
        /// Runs ExecuteDeleteOrphanedOverviewData with the transaction t. If OnException swallows
        /// an error, this wrapper does nothing further with t, and the caller gets the transaction
        /// back in whatever state the body left it.
        /// </summary>
        [DebuggerStepThrough]
        private void DeleteOrphanedOverviewData(ITransactionHelper t)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { t },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_8FF240005A0E206329AE78E65F21282F7B5367606E8AECE8C0D4DD0EDE92B41F,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return;
            }
            try
            {
                ExecuteDeleteOrphanedOverviewData(t);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return;
                }
                throw;
            }
            __aspect.OnExit(__executionArgs);
        }


        /// <summary>
        /// Wraps ExecuteUpdateExistingRowsAndDeleteRemoved, passing rowsToSave, filters, the
        /// absenceOfUpdatedCounterpartMeansDeletion flag, schemeInfo and t. The bool is boxed into
        /// Arguments as a copy. A hook that rewrites that array slot does not change the flag the
        /// body sees, because the body is called with the parameter itself.
        /// </summary>
        [DebuggerStepThrough]
        private WorkScheduleOverviewRowsChangeResult UpdateExistingRowsAndDeleteRemoved(List<WorkScheduleRow> rowsToSave, WorkScheduleFilters filters, bool absenceOfUpdatedCounterpartMeansDeletion, OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { rowsToSave, filters, absenceOfUpdatedCounterpartMeansDeletion, schemeInfo, t },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_E8274C48812313DF2262364A987AB5D27BDA96E616B468D204588C911F411AE3,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            // Returning early here means no rows are updated or deleted, and the result comes only
            // from the aspect.
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return (WorkScheduleOverviewRowsChangeResult)__executionArgs.ReturnValue;
            }
            WorkScheduleOverviewRowsChangeResult ____result;
            try
            {
                ____result = ExecuteUpdateExistingRowsAndDeleteRemoved(rowsToSave, filters, absenceOfUpdatedCounterpartMeansDeletion, schemeInfo, t);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    // After a swallowed exception, some rows may already have been changed through
                    // t, yet the returned result is only what OnException supplied.
                    return (WorkScheduleOverviewRowsChangeResult)__executionArgs.ReturnValue;
                }
                throw;
            }
            // Same publish-then-exit order as the other wrappers that return a value, so OnExit
            // can see or substitute the change result.
            __executionArgs.ReturnValue = ____result;
            __aspect.OnExit(__executionArgs);
            return (WorkScheduleOverviewRowsChangeResult)__executionArgs.ReturnValue;
        }


        /// <summary>
        /// Wraps ExecuteValidateShiftIdsToDelete with shiftIdsToDelete and originalRows.
        /// originalRows is an IEnumerable stored by reference in Arguments. If a hook enumerates it
        /// and it is a lazy sequence, that sequence is evaluated once more than the body alone
        /// would cause.
        /// </summary>
        [DebuggerStepThrough]
        private void ValidateShiftIdsToDelete(List<long> shiftIdsToDelete, IEnumerable<WorkScheduleRow> originalRows)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { shiftIdsToDelete, originalRows },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_41896B8F7435D79BCE91FCF747326F20630AF59454DD0ECA67C53E53D75E032A,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                // A void validation ends silently on an early Return, so the caller carries on as
                // if the ids had been accepted.
                return;
            }
            try
            {
                ExecuteValidateShiftIdsToDelete(shiftIdsToDelete, originalRows);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return;
                }
                // Unhandled validation errors propagate unchanged to the caller.
                throw;
            }
            __aspect.OnExit(__executionArgs);
        }


        /// <summary>
        /// Wraps ExecuteUpdateExistingRowsWithDaysAndShifts, pairing the updated and original rows
        /// with schemeInfo inside t. The caller receives the change result, which OnExit may
        /// replace through ReturnValue.
        /// </summary>
        [DebuggerStepThrough]
        private WorkScheduleOverviewRowsChangeResult UpdateExistingRowsWithDaysAndShifts(IEnumerable<WorkScheduleRow> updated, IEnumerable<WorkScheduleRow> original, OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { updated, original, schemeInfo, t },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_9BA9F4D77C4FEEE80DF316D734652AFFC88AFB8F4D03D7BCC2F6F68B9687CE1A,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return (WorkScheduleOverviewRowsChangeResult)__executionArgs.ReturnValue;
            }
            WorkScheduleOverviewRowsChangeResult ____result;
            try
            {
                ____result = ExecuteUpdateExistingRowsWithDaysAndShifts(updated, original, schemeInfo, t);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    // As elsewhere, a swallowed failure yields the aspect-supplied value, which is
                    // null if none was set.
                    return (WorkScheduleOverviewRowsChangeResult)__executionArgs.ReturnValue;
                }
                throw;
            }
            __executionArgs.ReturnValue = ____result;
            __aspect.OnExit(__executionArgs);
            return (WorkScheduleOverviewRowsChangeResult)__executionArgs.ReturnValue;
        }


        /// <summary>
        /// Protected wrapper around ExecuteGetUpdatedTasks, comparing updatedRows with
        /// originalRows. The result is an IEnumerable stored as produced. If it is lazily
        /// evaluated, its work runs when the caller enumerates it, after OnExit, so errors raised
        /// then never reach OnException.
        /// </summary>
        [DebuggerStepThrough]
        protected IEnumerable<WorkScheduleTask> GetUpdatedTasks(IEnumerable<WorkScheduleRow> updatedRows, IEnumerable<WorkScheduleRow> originalRows)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { updatedRows, originalRows },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_F3E10794863659525AC9C90CEE790AF105C09938E4CF32E339A03317FF1935AD,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return (IEnumerable<WorkScheduleTask>)__executionArgs.ReturnValue;
            }
            IEnumerable<WorkScheduleTask> ____result;
            try
            {
                // Only the call that creates the sequence is guarded by try, not any later
                // enumeration of it.
                ____result = ExecuteGetUpdatedTasks(updatedRows, originalRows);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return (IEnumerable<WorkScheduleTask>)__executionArgs.ReturnValue;
                }
                throw;
            }
            __executionArgs.ReturnValue = ____result;
            __aspect.OnExit(__executionArgs);
            return (IEnumerable<WorkScheduleTask>)__executionArgs.ReturnValue;
        }


        /// <summary>
        /// Wraps ExecuteListTasksFromRows. The same deferred-evaluation caveat applies: the aspect
        /// sees the sequence object, not its contents, unless a hook enumerates it.
        /// </summary>
        [DebuggerStepThrough]
        private IEnumerable<WorkScheduleTask> ListTasksFromRows(IEnumerable<WorkScheduleRow> rows)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { rows },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_BBA14BFE76CC9F48965C77EFB1799DDF6242DB521799B63BD24FF41748615272,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return (IEnumerable<WorkScheduleTask>)__executionArgs.ReturnValue;
            }
            IEnumerable<WorkScheduleTask> ____result;
            try
            {
                ____result = ExecuteListTasksFromRows(rows);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return (IEnumerable<WorkScheduleTask>)__executionArgs.ReturnValue;
                }
                throw;
            }
            // ReturnValue is a reference to the sequence itself, so nothing is copied or
            // materialised before OnExit.
            __executionArgs.ReturnValue = ____result;
            __aspect.OnExit(__executionArgs);
            return (IEnumerable<WorkScheduleTask>)__executionArgs.ReturnValue;
        }


        /// <summary>
        /// Static and void, so the args carry no Instance and there is no result to substitute.
        /// rowsToSave is passed by reference, so any edits the body makes to the list or its rows
        /// stay visible to the caller, even if an error partway through is swallowed.
        /// </summary>
        [DebuggerStepThrough]
        private static void SanitizeIdsOfRows(List<WorkScheduleRow> rowsToSave)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { rowsToSave },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_912A407912463B4717C0878B79B13889975864B92BD514393C725177FD4111C0
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return;
            }
            try
            {
                // The body works directly on the caller's list; the wrapper makes no copy.
                ExecuteSanitizeIdsOfRows(rowsToSave);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return;
                }
                throw;
            }
            __aspect.OnExit(__executionArgs);
        }


        /// <summary>
        /// Wraps ExecuteSaveSchemeChanges and returns a dictionary keyed by long, each key holding
        /// a list of OverviewSchemeChange. changesOriginateFrom is an enum, so Arguments holds a
        /// boxed copy and rewriting that slot does not reach the body.
        /// </summary>
        [DebuggerStepThrough]
        private Dictionary<long, List<OverviewSchemeChange>> SaveSchemeChanges(OverviewDeviationSchemeInfo schemeInfo, ComingFromTypeEnum changesOriginateFrom, ITransactionHelper t)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { schemeInfo, changesOriginateFrom, t },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_691E4C128722BB5C137E53E0E56F0FEA197724A54496E8387EADCB24967657F0,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return (Dictionary<long, List<OverviewSchemeChange>>)__executionArgs.ReturnValue;
            }
            Dictionary<long, List<OverviewSchemeChange>> ____result;
            try
            {
                // The saving itself happens through t. This wrapper neither commits nor rolls
                // back.
                ____result = ExecuteSaveSchemeChanges(schemeInfo, changesOriginateFrom, t);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return (Dictionary<long, List<OverviewSchemeChange>>)__executionArgs.ReturnValue;
                }
                throw;
            }
            __executionArgs.ReturnValue = ____result;
            __aspect.OnExit(__executionArgs);
            return (Dictionary<long, List<OverviewSchemeChange>>)__executionArgs.ReturnValue;
        }


        /// <summary>
        /// Wraps ExecuteGetShiftTypesMap, returning shift types keyed by int for the given
        /// schemeInfo, read through t. An aspect that short-circuits without setting ReturnValue
        /// hands the caller a null map instead of an empty one.
        /// </summary>
        [DebuggerStepThrough]
        private Dictionary<int, ShiftTypeCargo> GetShiftTypesMap(OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { schemeInfo, t },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_FC5C12EE07BBE4B91920272BD4EB99D2E4DD91759E4AED2EF04829F1C8DF3607,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return (Dictionary<int, ShiftTypeCargo>)__executionArgs.ReturnValue;
            }
            Dictionary<int, ShiftTypeCargo> ____result;
            try
            {
                ____result = ExecuteGetShiftTypesMap(schemeInfo, t);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return (Dictionary<int, ShiftTypeCargo>)__executionArgs.ReturnValue;
                }
                throw;
            }
            __executionArgs.ReturnValue = ____result;
            __aspect.OnExit(__executionArgs);
            return (Dictionary<int, ShiftTypeCargo>)__executionArgs.ReturnValue;
        }


        /// <summary>
        /// Wraps ExecuteSaveSchemeChangesForPosition with seven arguments. positionId, minDate,
        /// maxDate and changesOriginateFrom are value types boxed as copies into Arguments, while
        /// positionInfo, shiftTypesMap and t are shared references the hooks can inspect.
        /// </summary>
        [DebuggerStepThrough]
        private List<OverviewSchemeChange> SaveSchemeChangesForPosition(long positionId, PositionOverviewDayChangeMap positionInfo, Dictionary<int, ShiftTypeCargo> shiftTypesMap, DateTime minDate, DateTime maxDate, ComingFromTypeEnum changesOriginateFrom, ITransactionHelper t)
        {
            var __executionArgs = new MethodExecutionArgs
            {
                Arguments = new object[] { positionId, positionInfo, shiftTypesMap, minDate, maxDate, changesOriginateFrom, t },
                Method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_010D50311194553A827DD993E2AB09462EBF5EACF6A8177EC9F8C0733A3F6453,
                Instance = this
            };
            var __aspect = new LogAttribute();
            __aspect.OnEntry(__executionArgs);
            if (__executionArgs.FlowBehavior == FlowBehavior.Return)
            {
                return (List<OverviewSchemeChange>)__executionArgs.ReturnValue;
            }
            List<OverviewSchemeChange> ____result;
            try
            {
                // The body receives the original parameters, never the Arguments array, so hook
                // edits to that array have no effect here.
                ____result = ExecuteSaveSchemeChangesForPosition(positionId, positionInfo, shiftTypesMap, minDate, maxDate, changesOriginateFrom, t);
            }
            catch (Exception ex)
            {
                __executionArgs.Exception = ex;
                __aspect.OnException(__executionArgs);
                if (__executionArgs.FlowBehavior == FlowBehavior.Continue || __executionArgs.FlowBehavior == FlowBehavior.Return)
                {
                    return (List<OverviewSchemeChange>)__executionArgs.ReturnValue;
                }
                throw;
            }
            // The position's saved change list passes through ReturnValue and OnExit before the
            // caller receives it.
            __executionArgs.ReturnValue = ____result;
            __aspect.OnExit(__executionArgs);
            return (List<OverviewSchemeChange>)__executionArgs.ReturnValue;
        }
    }
}
