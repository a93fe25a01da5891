/*
 * Builds preview rows for result corrections, and copies, deletes and lists result data tied to
 * positions, as part of the partial ResultatKorreksjonsService class. A correction cargo is
 * matched against the preview list by category and job: a matching row has its out values
 * recomputed for the display mode, and otherwise a new row is appended. GetDisplayMode supplies
 * that mode by checking vacation, leave and sick-child codes before falling back to the category's
 * day setting. The position methods share one pattern: a public overload passes a null
 * transaction, and the internal overload then owns the transaction object, aborting it on error
 * and finalizing it afterwards. A transaction supplied by the caller is left for the caller to
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Resultat.ResultsCorrection;
using Calmeria.DataAccess.Resultat;

namespace Calmeria.Service;

public partial class ResultatKorreksjonsService : AbstractService
{
    /// <summary>
    /// Recomputes the out values of a row already in the list, in place, from its in values, its
    /// result and the new correction. The display mode decides whether the correction lands in the
    /// Hours column (DagligResultatUt) or the Days column (DagligResultatUtDager). The other column
    /// is rebuilt without the correction.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private void
        HandleChangingExistingPreviewCargo(Calmeria.Cargo.DagligResultatTabellCargo
                existingPreviewCargo,
            Calmeria.Cargo.ResultatkorreksjonCargo cargo,
            Calmeria.Cargo.VisningsModusEnum displayMode)
    {
                // The stored correction is overwritten with the new value rather than added to,
                // and the sums below read it back from this field.
                existingPreviewCargo.DagligResultatKorreksjon = cargo.Korreksjonsverdi;


                // 3=Opptjent, som blir utregnet fra Forventet ved endring av dagsverk.
                if (cargo.KorreksjonsTypeNr == (int)CorrectionTypeNrEnum.SetTotalToValue)
                {
                    // For a set-total correction, the correction value itself becomes the out
                    // value in the active column instead of being added to the in value and
                    // result.
                    if (displayMode == VisningsModusEnum.Hours)
                    {
                        existingPreviewCargo.DagligResultatUt = existingPreviewCargo.DagligResultatKorreksjon;
                        existingPreviewCargo.DagligResultatUtDager = Convert.ToDouble(
                                                                         DataHelper.DoubleMin2Zero(
                                                                             existingPreviewCargo.DagligResultatInnDager)) +
                                                                     existingPreviewCargo.DagligResultatResultat;
                    }
                    else
                    {
                        // In Days mode the hours column gets the in value, passed through
                        // DataHelper.DoubleMin2Zero, plus the result, while the days column takes
                        // the target total directly.
                        existingPreviewCargo.DagligResultatUt = Convert.ToDouble(
                                                                    DataHelper.DoubleMin2Zero(
                                                                        existingPreviewCargo.DagligResultatInn)) +
                                                                existingPreviewCargo.DagligResultatResultat;
                        existingPreviewCargo.DagligResultatUtDager =
                            existingPreviewCargo.DagligResultatKorreksjon;
                    }
                }
                else
                {
                    // For any other correction type, the correction is added on top of the in
                    // value plus result in the active column. Example in Hours mode: with Resultat
                    // 2 and a correction of 1.5, DagligResultatUt becomes the converted
                    // DagligResultatInn plus 3.5, while DagligResultatUtDager gets only the
                    // converted DagligResultatInnDager plus 2.
                    if (displayMode == VisningsModusEnum.Hours)
                    {
                        existingPreviewCargo.DagligResultatUt = Convert.ToDouble(
                                                                    DataHelper.DoubleMin2Zero(
                                                                        existingPreviewCargo.DagligResultatInn)) +
                                                                existingPreviewCargo.DagligResultatResultat +
                                                                existingPreviewCargo.DagligResultatKorreksjon;
                        existingPreviewCargo.DagligResultatUtDager = Convert.ToDouble(
                                                                         DataHelper.DoubleMin2Zero(
                                                                             existingPreviewCargo.DagligResultatInnDager)) +
                                                                     existingPreviewCargo.DagligResultatResultat;
                    }
                    else
                    {
                        existingPreviewCargo.DagligResultatUt = Convert.ToDouble(
                                                                    DataHelper.DoubleMin2Zero(
                                                                        existingPreviewCargo.DagligResultatInn)) +
                                                                existingPreviewCargo.DagligResultatResultat;
                        existingPreviewCargo.DagligResultatUtDager = Convert.ToDouble(
                                                                         DataHelper.DoubleMin2Zero(
                                                                             existingPreviewCargo.DagligResultatInnDager)) +
                                                                     existingPreviewCargo.DagligResultatResultat +
                                                                     existingPreviewCargo.DagligResultatKorreksjon;
                    }
                }
    }
    
    /// <summary>
    /// Appends a new row for a category and job not yet in the list, copying the keys from the
    /// correction cargo. No in values or result are set here, so the correction alone fills the
    /// correction field and both out columns. The display mode plays no part, so both columns carry
    /// the same number.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private void
        HandleAddingNewPreviewCargo(Calmeria.Cargo.ResultatkorreksjonCargo
                cargo,
            double previousCorrectionValue,
            System.Collections.Generic.List<Calmeria.Cargo.DagligResultatTabellCargo>
                previewData)
    {
                var result = new DagligResultatTabellCargo
                {
                    AnsattNr = cargo.AnsattNr,
                    JobbNr = cargo.JobbNr,
                    Dato = cargo.Dato,
                    KategoriNr = cargo.KategoriNr,
                    KorrTypeNr = cargo.KorreksjonsTypeNr,
                    DagligResultatKorreksjon = cargo.Korreksjonsverdi,
                    DagligResultatUt = cargo.Korreksjonsverdi,
                    DagligResultatUtDager = cargo.Korreksjonsverdi
                };

                // 3=Opptjent, som blir utregnet fra Forventet ved endring av dagsverk.
                if (cargo.KorreksjonsTypeNr == (int)CorrectionTypeNrEnum.SetTotalToValue)
                {
                    // A set-total correction is stored as the difference from the earlier
                    // correction, so the row holds only the change needed to reach the target.
                    // Example: a target of 8 with a previous correction of 3 gives 5 in all three
                    // fields.
                    result.DagligResultatKorreksjon = cargo.Korreksjonsverdi - previousCorrectionValue;
                    result.DagligResultatUt = cargo.Korreksjonsverdi - previousCorrectionValue;
                    result.DagligResultatUtDager = cargo.Korreksjonsverdi - previousCorrectionValue;
                }

                // The caller's list is changed directly, and HandleCorrectionCargoInPreviewList
                // returns this same instance.
                previewData.Add(result);
    }

    /// <summary>
    /// Routes one correction cargo into the preview list: an existing row is updated in place,
    /// otherwise a new one is added. previousCorrectionValue is used only on the add path, and
    /// displayMode only on the update path.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private List<DagligResultatTabellCargo>
        HandleCorrectionCargoInPreviewList(ResultatkorreksjonCargo cargo,
            List<DagligResultatTabellCargo> previewData,
            double previousCorrectionValue,
            VisningsModusEnum displayMode)
    {
        // Rows are matched on category and job only, not on employee or date. If several rows
        // share these keys, only the first is touched.
        var existingPreviewCargo = previewData.FirstOrDefault(result =>
            result.KategoriNr == cargo.KategoriNr && cargo.JobbNr == result.JobbNr);

        if (existingPreviewCargo != null)
        {
            HandleChangingExistingPreviewCargo(existingPreviewCargo, cargo, displayMode);
        }
        else
        {
            HandleAddingNewPreviewCargo(cargo, previousCorrectionValue, previewData);
        }

        // Returns the list that was passed in, now modified, not a copy.
        return previewData;
    }

    /// <summary>
    /// Public entry that passes no transaction and no employee cargo, so the internal overload owns
    /// the transaction object itself.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Calmeria.Cargo.VisningsModusEnum
        GetDisplayMode(
            System.Int32 category,
                Calmeria.Cargo.Grunndata.KategoriListe
                    categoryList,
            System.Boolean vacationCountedInDays,
            System.Int32 employeeId,
            System.Int32 firmNr,
            System.String vacationAbsenceCode,
            System.String vacationWithoutPayCode,
            System.String sickChildCode,
            System.String sickChildCaretakerCode)
    {
                return GetDisplayMode(category, categoryList, vacationCountedInDays, employeeId, firmNr,
                    vacationAbsenceCode, vacationWithoutPayCode, sickChildCode, sickChildCaretakerCode, null, null);
    }

    /// <summary>
    /// Chooses whether a category is shown in hours or days. Each absence code string is turned
    /// into a category number by adding 1000 and then compared with the category in a fixed order.
    /// Vacation and leave codes follow vacationCountedInDays, sick-child codes are decided by
    /// FravaerService for the employee and firm, and any other category is in Days mode when its
    /// KategoriDager is non-zero.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    internal VisningsModusEnum
        GetDisplayMode(System.Int32 category,
            Calmeria.Cargo.Grunndata.KategoriListe
                categoryList,
            System.Boolean vacationCountedInDays,
            System.Int32 employeeId,
            System.Int32 firmNr,
            System.String ferieKode,
            System.String vacationWithoutPayCode,
            System.String barkSykKode,
            System.String bpassSykKode,
            SupportLibrary.Data.ITransactionHelper transaction,
            Calmeria.Cargo.Ansatt.EmployeeCargo employeeCargo = null)
    {
        // When transaction is null, this method owns the object returned here, and the catch and
        // finally blocks abort or finalize it. The object is passed on only in the sick-child
        // branch.
        var transactionObject = DataHelper.GetTransactionObject(transaction);
        try
        {
            // The additions are lifted over nullable ints: if a code string converts to null,
            // adding 1000 keeps it null and the comparisons below are false, so that code never
            // matches. Example: a vacation code that converts to 12 matches category 1012.
            var vacationCode = DataHelper.ConvertStringToNullableInt(ferieKode) + 1000;
            var leaveCode = DataHelper.ConvertStringToNullableInt(vacationWithoutPayCode) + 1000;
            var sickChildCode = DataHelper.ConvertStringToNullableInt(barkSykKode) + 1000;
            var sickChildCaretakerCode = DataHelper.ConvertStringToNullableInt(bpassSykKode) + 1000;

            // Vacation and leave are checked before the sick-child codes, so a category equal to
            // both kinds of code follows the vacation rule. Only the last branch reads
            // categoryList, indexing it by the category number.
            return (
                // Feriekode eller omsorgspengekode
                category == vacationCode || category == leaveCode
                    ? vacationCountedInDays
                        ? VisningsModusEnum.Days
                        : VisningsModusEnum.Hours
                    // Barn sykedager eller barnepass sykedager
                    : category == sickChildCode || category == sickChildCaretakerCode
                        ? new FravaerService().GetSickChildCountedInHoursOrDays(employeeId, firmNr,
                            transactionObject, employeeCargo)
                        : categoryList[category].KategoriDager == 0
                            ? VisningsModusEnum.Hours
                            : VisningsModusEnum.Days);
        }
        catch (Exception)
        {
            // Only an owned transaction is aborted, and the exception is rethrown unchanged.
            if (transaction is null) transactionObject.Abort();
            throw;
        }
        finally
        {
            // Runs after both a return and a rethrow, so an owned transaction is finished before
            // the caller receives the mode.
            if (transaction is null) transactionObject.FinalizeTransaction();
        }
    }

    /// <summary>
    /// Public entry without a transaction, so the internal overload owns the transaction object
    /// used by both copy steps.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void CopyOutResultsToNewPosition(long oldpositionId, long newPositionId, DateTime transitionDate, KategoriListe categoryList)
    {
        CopyOutResultsToNewPosition(oldpositionId, newPositionId, transitionDate, categoryList, null);
    }

    /// <summary>
    /// Copies out-results from the old position to the new one, using the transition date, split by
    /// category kind: categories whose KategoriDager is zero form one group and those above zero
    /// form the other. Both database calls share one transaction object, so an owned transaction is
    /// aborted if either call throws.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining
    )]
    internal
        void
        CopyOutResultsToNewPosition(long oldpositionId,
            long newPositionId,
            DateTime transitionDate,
            KategoriListe categoryList,
            SupportLibrary.Data.ITransactionHelper transaction)
    {
        var transactionObject = SupportLibrary.Data.DataHelper.GetTransactionObject(transaction);
        try
        {
            // Categories with a negative KategoriDager fall into neither list and are not copied.
            var menedKategoryList = new List<int>(
                from x in categoryList.Values where x.KategoriDager == 0 select x.KategoriNr);

            var dagerKategoryList = new List<int>(
                from x in categoryList.Values where x.KategoriDager > 0 select x.KategoriNr);

            // The flag passed to the database layer is the only difference between the two calls:
            // false for the zero-day categories and true for the day categories.
            const bool countInDays = false;
            // An empty list skips its database call, so a category list of only one kind leads to
            // a single call.
            if (menedKategoryList.Any())
                _resultatKorreksjonSqlDb.CopyOutResultsToNewPosition(oldpositionId, newPositionId, transitionDate,
                    menedKategoryList, countInDays, transactionObject);

            const bool moveInDays = true;
            if (dagerKategoryList.Any())
                _resultatKorreksjonSqlDb.CopyOutResultsToNewPosition(oldpositionId, newPositionId, transitionDate,
                    dagerKategoryList, moveInDays, transactionObject);
        }
        catch (Exception)
        {
            // Abort is called only on a transaction object owned here; a caller's transaction is
            // left for the caller to handle.
            if (transaction is null) transactionObject.Abort();
            throw;
        }
        finally
        {
            if (transaction is null) transactionObject.FinalizeTransaction();
        }
    }
    
    /// <summary>
    /// Public entry for a list of positions, passing no transaction so that the internal overload
    /// owns its own.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void DeleteInResultsFromPositions(System.Collections.Generic.IEnumerable<long> positionIdList)
    {
                DeleteInResultsFromPositions(positionIdList, null);
    }

    /// <summary>
    /// Wraps the single position in a one-item list and uses a transaction object of its own.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void DeleteInResultsFromPositions(long positionId)
    {
                DeleteInResultsFromPositions(new List<long>() { positionId }, null);
    }

    /// <summary>
    /// Single-position form that joins the caller's transaction when one is given.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining
    )]
    internal
        void DeleteInResultsFromPositions(long positionId, SupportLibrary.Data.ITransactionHelper transaction)
    {
                DeleteInResultsFromPositions(new List<long>() { positionId }, transaction);
    }

    /// <summary>
    /// Deletes in-results for all the given positions in one database call, inside either the
    /// caller's transaction or one owned here.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void DeleteInResultsFromPositions(IEnumerable<long> positionIdList,
        ITransactionHelper transaction)
    {
        // The sequence is enumerated once, before the transaction object is obtained, so a null
        // sequence throws from ToList at this point.
        var positionIds = positionIdList.ToList();
        var transactionObject = DataHelper.GetTransactionObject(transaction);
        try
        {
            _resultatKorreksjonSqlDb.DeleteInResultsFromPositions(positionIds, transactionObject);
        }
        catch (Exception e)
        {
            // This is the only method here that traces the exception before aborting and
            // rethrowing.
            Log.TraceCatch(e);
            if (transaction is null) transactionObject.Abort();
            throw;
        }
        finally
        {
            if (transaction is null) transactionObject.FinalizeTransaction();
        }
    }

    /// <summary>
    /// Private list-based entry that reads without a caller transaction.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining
    )]
    private
        System.Collections.Generic
            .List<Calmeria.Cargo.ResultatkorreksjonCargo>
        ListInResultOnPositions(List<long> positionIdList)
    {
        return ListInResultOnPositions(positionIdList, null);
    }

    /// <summary>
    /// Single-position public entry, wrapped in a one-item list, with no caller transaction.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public List<ResultatkorreksjonCargo> ListInResultOnPositions(long positionId)
    {
        return ListInResultOnPositions(new List<long>() { positionId }, null);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal List<ResultatkorreksjonCargo> ListInResultOnPositions(long positionId, ITransactionHelper transaction)
    {
        return ListInResultOnPositions(new List<long>() { positionId }, transaction);
    }

    /// <summary>
    /// Reads the correction cargos for the given positions. The return inside try still runs the
    /// finally block, so an owned transaction is finalized after the read and before the list
    /// reaches the caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal List<ResultatkorreksjonCargo> ListInResultOnPositions(List<long> positionIdList, ITransactionHelper transaction)
    {
        var transactionObject = DataHelper.GetTransactionObject(transaction);
        try
        {
            return _resultatKorreksjonSqlDb.ListInResultOnPositions(positionIdList, transactionObject);
        }
        catch (Exception)
        {
            if (transaction is null) transactionObject.Abort();
            throw;
        }
        finally
        {
            if (transaction is null) transactionObject.FinalizeTransaction();
        }
    }
}
