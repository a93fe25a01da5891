/*
 * Wraps each result-correction service operation in calls to LogAttribute so that its entry, exit
 * and failures pass through the logging aspect, then hands the actual work to a matching inner
 * method such as HentDagligResultatInternal or MoveResultCorrectionsToNewPositionInternal. Every
 * wrapper follows the same order. It packs a cached MethodInfo, the service instance and the
 * argument values into a MethodExecutionArgs, creates a fresh LogAttribute and calls OnEntry. It
 * then runs the inner method and finishes with OnExit on success or OnException on failure. The
 * aspect steers control through FlowBehavior: Return on entry skips the inner method, and Continue
 * or Return after an exception swallows it, in both cases handing back whatever is in ReturnValue.
 * Several operations come in pairs: a public overload without a transaction and an internal
 * overload that passes an ITransactionHelper through.
 */
namespace Calmeria.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Calmeria.Cargo;
using Calmeria.Cargo.Maintenance;
using Calmeria.Cargo.Resultat.ResultsCorrection;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Logging;

/// <summary>
/// Muliggjør korreksjon av resultat og minende endringer på daglig resultat.
/// </summary>
[LogAttribute]
public partial class ResultatKorreksjonsService : AbstractService
{
    /// <summary>
    /// With Just My Code, the debugger steps through this wrapper instead of stopping in it, so
    /// stepping in from a caller lands in HentDagligResultatInternal.
    /// </summary>
    [DebuggerStepThrough]
    internal DagligResultatTabellCargo HentDagligResultat(long ansattNr, DateTime dato, long jobbNr, int kategoriNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
        // The service instance is handed to the aspect so that it can tell which object the call
        // ran on.
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        // Each wrapper reads its own MethodInfo field, so overloads that share a name, such as the
        // two ListDagligResultaterByDay methods, reach the aspect as different methods.
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_C2A0DD6CD23094331C54B86A7EF2ED2757139D0BF14FC038032E42F6EE3BFD8F;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        // The array keeps the parameter order, and the value types are boxed into it. For example,
        // ansattNr and kategoriNr become boxed long and int at positions 0 and 3, with transaction
        // last.
        eventArgs.Arguments = [ansattNr, dato, jobbNr, kategoriNr, transaction];

        // A new aspect object is made for every call, so no aspect state is carried from one call
        // to the next; anything shared has to live elsewhere.
        var aspect = new LogAttribute();
        // OnEntry runs before any database work, so it sees the arguments exactly as the caller
        // passed them.
        aspect.OnEntry(eventArgs);

        // If OnEntry asks for an early return, HentDagligResultatInternal is never called, and
        // neither OnExit nor OnException runs for this call.
        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            // The cast with the null-forgiving operator hands back ReturnValue as it stands, so an
            // early return that left ReturnValue unset gives the caller null despite the
            // non-nullable return type.
            return (DagligResultatTabellCargo)eventArgs.ReturnValue!;
        }

        DagligResultatTabellCargo result;
        try
        {
            // The transaction is passed through unchanged, so the lookup runs inside the caller's
            // transaction.
            result = this.HentDagligResultatInternal(ansattNr, dato, jobbNr, kategoriNr, transaction);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            // The caught exception is stored on eventArgs before OnException runs, so the aspect
            // can inspect it and decide how the call should end.
            aspect.OnException(eventArgs);
            // Only Continue or Return turn the failure into a normal return. Any other
            // FlowBehavior left by OnException leads to the rethrow below.
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return (DagligResultatTabellCargo)eventArgs.ReturnValue!;
            }

            // A bare throw keeps the original stack trace of the exception raised inside
            // HentDagligResultatInternal.
            throw;
        }

        // The result is stored before OnExit so that the aspect can log it.
        eventArgs.ReturnValue = result;
        aspect.OnExit(eventArgs);
        // The value is read back from eventArgs rather than from result, so an OnExit that
        // replaces ReturnValue changes what the caller receives.
        return (DagligResultatTabellCargo)eventArgs.ReturnValue!;
    }

    /// <summary>
    /// Sletter daglig resultat for ansatte på dato
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <param name="date">dato for nåtilstand</param>
    /// <param name="jobbNr"></param>
    /// <param name="kategoriNr"></param>
    [DebuggerStepThrough]
    public void DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNr(long ansattNr, DateTime date, long jobbNr, int kategoriNr)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_EA37929DD08109085230EBE6AEB7436CBFBA62DC8F69EEBCD8CF627FE3A002E9;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [ansattNr, date, jobbNr, kategoriNr];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            // For a void method an early return from OnEntry means the deletion is skipped
            // entirely, and the caller still sees a normal return.
            return;
        }

        try
        {
            // This public overload calls the inner delete without a transaction; the internal
            // overload below passes one through.
            this.DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNrInternal(ansattNr, date, jobbNr, kategoriNr);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                // When the aspect chooses Continue or Return after a failure, the exception goes
                // no further and the caller gets a normal return with no sign of it.
                return;
            }

            throw;
        }

        // ReturnValue is never set on this void path, so OnExit only sees the arguments and the
        // method.
        aspect.OnExit(eventArgs);
    }

    [DebuggerStepThrough]
    internal void DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNr(long ansattNr, DateTime date, long jobbNr, int kategoriNr, SupportLibrary.Data.ITransactionHelper transaction)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_D710CE0B0C1769A9BBD18D5D311B82C9CEB986B5B2B2CE0819670471EAF28B10;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [ansattNr, date, jobbNr, kategoriNr, transaction];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return;
        }

        try
        {
            // The caller's transaction flows into the delete, so it commits or rolls back together
            // with the caller's other work.
            this.DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNrInternal(ansattNr, date, jobbNr, kategoriNr, transaction);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return;
            }

            throw;
        }

        aspect.OnExit(eventArgs);
    }

    [DebuggerStepThrough]
    internal void CopyCalculatedResultsToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool copyFromStart, SupportLibrary.Data.ITransactionHelper transaction)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_EF9DEDA86C591D3FDDF8319FE4A258A932563B3ECBE6536BADD79BC5F89213A3;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [oldPositionId, newPositionId, point, copyFromStart, transaction];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return;
        }

        try
        {
            // This wrapper logs under CopyCalculatedResultsToNewPosition but delegates to
            // CopyResultCorrectionsToNewPositionInternal, passing copyFromStart and the
            // transaction through unchanged.
            this.CopyResultCorrectionsToNewPositionInternal(oldPositionId, newPositionId, point, copyFromStart, transaction);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return;
            }

            throw;
        }

        aspect.OnExit(eventArgs);
    }

    [DebuggerStepThrough]
    public void MoveResultCorrectionsToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_3CD2258169F9C15B3E1C0142B3197F2C400D6F1F0CB376BEC24199638DB320A0;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [oldPositionId, newPositionId, point, moveFromStart];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return;
        }

        try
        {
            // The public move runs without a caller-supplied transaction; the internal overload
            // below takes one.
            this.MoveResultCorrectionsToNewPositionInternal(oldPositionId, newPositionId, point, moveFromStart);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return;
            }

            throw;
        }

        aspect.OnExit(eventArgs);
    }

    [DebuggerStepThrough]
    internal void MoveResultCorrectionsToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart, SupportLibrary.Data.ITransactionHelper transaction)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_F1C4ECB3399A3EEACE535C850D9566EBDFB7754B63A7BDD75479D1A48FC582A3;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [oldPositionId, newPositionId, point, moveFromStart, transaction];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return;
        }

        try
        {
            // oldPositionId, newPositionId, point and moveFromStart reach the inner method in the
            // same order they were recorded in Arguments.
            this.MoveResultCorrectionsToNewPositionInternal(oldPositionId, newPositionId, point, moveFromStart, transaction);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return;
            }

            throw;
        }

        aspect.OnExit(eventArgs);
    }

    [DebuggerStepThrough]
    public Dictionary<DateTime, List<DagligResultatTabellCargo>> ListDagligResultaterByDay(long positionId, DateTime startDate, DateTime endDate)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_4D6BCD3F4606DA16F22455E09B54C11C79C3987F6FB8D10C0E98A7CFD97C78FF;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [positionId, startDate, endDate];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            // An early return yields whatever dictionary OnEntry placed in ReturnValue, or null if
            // none was set.
            return (Dictionary<DateTime, List<DagligResultatTabellCargo>>)eventArgs.ReturnValue!;
        }

        Dictionary<DateTime, List<DagligResultatTabellCargo>> result;
        try
        {
            // The inner method builds the per-day dictionary of daily results for the position
            // between startDate and endDate; this wrapper only passes the result on.
            result = this.ListDagligResultaterByDayInternal(positionId, startDate, endDate);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return (Dictionary<DateTime, List<DagligResultatTabellCargo>>)eventArgs.ReturnValue!;
            }

            throw;
        }

        eventArgs.ReturnValue = result;
        aspect.OnExit(eventArgs);
        return (Dictionary<DateTime, List<DagligResultatTabellCargo>>)eventArgs.ReturnValue!;
    }

    [DebuggerStepThrough]
    internal Dictionary<DateTime, List<DagligResultatTabellCargo>> ListDagligResultaterByDay(long positionId, DateTime startDate, DateTime endDate, SupportLibrary.Data.ITransactionHelper transaction)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_4500EC3D4253C8B00D7ADFD6911EAB353719C3EA847D682B8C42CAA5FA5A9920;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [positionId, startDate, endDate, transaction];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return (Dictionary<DateTime, List<DagligResultatTabellCargo>>)eventArgs.ReturnValue!;
        }

        Dictionary<DateTime, List<DagligResultatTabellCargo>> result;
        try
        {
            // Same lookup as the public overload, but inside the supplied transaction.
            result = this.ListDagligResultaterByDayInternal(positionId, startDate, endDate, transaction);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return (Dictionary<DateTime, List<DagligResultatTabellCargo>>)eventArgs.ReturnValue!;
            }

            throw;
        }

        eventArgs.ReturnValue = result;
        aspect.OnExit(eventArgs);
        return (Dictionary<DateTime, List<DagligResultatTabellCargo>>)eventArgs.ReturnValue!;
    }

    [DebuggerStepThrough]
    public IEnumerable<ResultatkorreksjonCargo> ListResultatKorreksjonForPosition(long positionId, DateTime fromDate, DateTime toDate)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_C83279497E2985AB5EEB7BA0B393AF6199FFC6F7068C3D8E0C1A5F8764F27CAF;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [positionId, fromDate, toDate];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return (IEnumerable<ResultatkorreksjonCargo>)eventArgs.ReturnValue!;
        }

        IEnumerable<ResultatkorreksjonCargo> result;
        try
        {
            // OnExit sees the sequence object, not its items. If the inner method returns a
            // deferred sequence, its work and any exceptions happen when the caller enumerates it,
            // after OnExit and outside OnException.
            result = this.ListResultatKorreksjonForPositionInternal(positionId, fromDate, toDate);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return (IEnumerable<ResultatkorreksjonCargo>)eventArgs.ReturnValue!;
            }

            throw;
        }

        eventArgs.ReturnValue = result;
        aspect.OnExit(eventArgs);
        return (IEnumerable<ResultatkorreksjonCargo>)eventArgs.ReturnValue!;
    }

    [DebuggerStepThrough]
    internal IEnumerable<ResultatkorreksjonCargo> ListResultatKorreksjonForPosition(long positionId, DateTime fromDate, DateTime toDate, SupportLibrary.Data.ITransactionHelper transaction)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_D3E08D51DC90EAFCB9433369365768AC2427D15C970FEDFB7330B968E4267AAC;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [positionId, fromDate, toDate, transaction];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return (IEnumerable<ResultatkorreksjonCargo>)eventArgs.ReturnValue!;
        }

        IEnumerable<ResultatkorreksjonCargo> result;
        try
        {
            // The transaction is forwarded, so the corrections are read within the caller's unit
            // of work.
            result = this.ListResultatKorreksjonForPositionInternal(positionId, fromDate, toDate, transaction);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return (IEnumerable<ResultatkorreksjonCargo>)eventArgs.ReturnValue!;
            }

            throw;
        }

        eventArgs.ReturnValue = result;
        aspect.OnExit(eventArgs);
        return (IEnumerable<ResultatkorreksjonCargo>)eventArgs.ReturnValue!;
    }

    [DebuggerStepThrough]
    private List<ResultCorrectionsCategoryModel> ListResultCorrectionCategories(ResultCorrectionsDataMap dataMap, SupportLibrary.Data.ITransactionHelper t)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_E3CFF5D865AFA5C7D9DE1C94E434ACB03BD1055766D1963156AAC699C8243A36;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [dataMap, t];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return (List<ResultCorrectionsCategoryModel>)eventArgs.ReturnValue!;
        }

        List<ResultCorrectionsCategoryModel> result;
        try
        {
            // The categories are produced by GetInitialResultCorrectionsCategoryModels, which
            // receives the data map and the transaction t unchanged.
            result = this.GetInitialResultCorrectionsCategoryModels(dataMap, t);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return (List<ResultCorrectionsCategoryModel>)eventArgs.ReturnValue!;
            }

            throw;
        }

        eventArgs.ReturnValue = result;
        aspect.OnExit(eventArgs);
        return (List<ResultCorrectionsCategoryModel>)eventArgs.ReturnValue!;
    }

    [DebuggerStepThrough]
    private void SetPreviewDataType(DagligResultatTabellCargo cargo, ResultCorrectionsPreviewData previewData, ResultCorrectionsDataMap dataMap)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_31693B6E74454CC711FCC48300D33F798AE5A29D6FA302FCDE206AF5AC8AD4C3;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        eventArgs.Arguments = [cargo, previewData, dataMap];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return;
        }

        try
        {
            // The work is done by SetPreviewDataType_original; this call takes no transaction.
            this.SetPreviewDataType_original(cargo, previewData, dataMap);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return;
            }

            throw;
        }

        aspect.OnExit(eventArgs);
    }

    [DebuggerStepThrough]
    private void SetPreviewDataDisplayModeWithCorrectionAndTodaysTotal(DagligResultatTabellCargo cargo, ResultCorrectionsPreviewData previewData, ref ResultCorrectionsDataMap dataMap, SupportLibrary.Data.ITransactionHelper t)
    {
        object? instance = this;
        var eventArgs = new MethodExecutionArgs();
        var method = OnMethodBoundaryAspectCompile.MethodInfos._methodInfo_FB6815752D16AB616CEB82CC10EAD2F73BFCEAEEE461D264B6D3076A4F895B49;
        eventArgs.Method = method;
        eventArgs.Instance = instance;
        // Arguments holds dataMap as it was on entry. If the inner method assigns a new value
        // through the ref parameter, the caller's variable changes but Arguments, and so the
        // logged value, does not.
        eventArgs.Arguments = [cargo, previewData, dataMap, t];

        var aspect = new LogAttribute();
        aspect.OnEntry(eventArgs);

        if (eventArgs.FlowBehavior == FlowBehavior.Return)
        {
            return;
        }

        try
        {
            // dataMap is passed by ref, so the caller's variable receives any value the inner
            // method assigns to it, even when the aspect later swallows an exception.
            this.SetPreviewDataDisplayModeWithCorrectionAndTodaysTotal_original(cargo, previewData, ref dataMap, t);
        }
        catch (Exception ex)
        {
            eventArgs.Exception = ex;
            aspect.OnException(eventArgs);
            if (eventArgs.FlowBehavior is FlowBehavior.Continue or FlowBehavior.Return)
            {
                return;
            }

            throw;
        }

        // OnExit runs only when the inner method finished without throwing; ReturnValue stays
        // unset because the method returns nothing.
        aspect.OnExit(eventArgs);
    }
}
