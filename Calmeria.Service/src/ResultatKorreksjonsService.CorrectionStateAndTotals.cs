/*
 * Builds the data a result-corrections screen needs for one position, applies one edited or
 * deleted correction and saves it, and passes through database reads of daily results and absence
 * and attendance totals. Most operations come as a public overload that passes a null transaction
 * and an internal overload that gets one through DataHelper.GetTransactionObject. When no
 * transaction was passed in, the method aborts it on an exception and finalizes it in finally;
 * otherwise the caller finishes it. A ResultCorrectionsDataMap starts as null and is passed by
 * ref, so the helpers that receive it share whatever any of them fills in.
 */
using MethodBoundaryAspect.Fody.Attributes;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Resultat;
using Calmeria.Cargo.Resultat;
using Calmeria.Service.Utlaan;
using Calmeria.Cargo.Ansatt;
using Calmeria.DataAccess.Utlaan;
using Calmeria.DataAccess.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Resultat.ResultsCorrection;
using Calmeria.Service.Ansatt;
using Calmeria.Cargo.Maintenance;
#pragma warning disable 675

namespace Calmeria.Service
{
    public partial class ResultatKorreksjonsService : AbstractService
    {

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ResultCorrectionsInitialDataModel GetInitialDataForResultsCorrections(long positionId)
        {
            // Passing null makes the internal overload own its transaction from start to finish.
            return GetInitialDataForResultsCorrections(positionId, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal ResultCorrectionsInitialDataModel GetInitialDataForResultsCorrections(long positionId, ITransactionHelper transaction)
        {
            // With a null transaction argument, the catch and finally blocks below treat t as
            // owned here; a caller-supplied transaction is left for the caller to abort or
            // finalize.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                ResultCorrectionsDataMap dataMap = null;
                
                    // dataMap is null before this call, and the lines after it read PositionCargo
                    // and Employee from it, so they rely on this call having filled it.
                    PopulateResultCorrectionsDataMapIfNeeded(ref dataMap, positionId, t);
                    bool hasProductionLicence = new SikkerhetService().HentLisens(t).Produksjon;

                    // Job selection needs both the production licence and a DefaultJobSelection
                    // other than 3; for example, a licence with DefaultJobSelection 3 still gives
                    // false.
                    bool canSelectJob = hasProductionLicence && dataMap.PositionCargo.DefaultJobSelection != 3;
                    // A CostCenterType of zero or less hides cost centre selection and skips
                    // loading the list below.
                    bool canSelectCostCentre = dataMap.PositionCargo.CostCenterType > 0;
                    ResultCorrectionsInitialDataModel returnList = new ResultCorrectionsInitialDataModel
                    {
                        Categories = ListResultCorrectionCategories(dataMap, t),
                        CanSelectJob = canSelectJob,
                        CanSelectCostCentre = canSelectCostCentre,
                        EmployeeName = dataMap.Employee.Name,
                        HasProductionLicence = hasProductionLicence
                    };

                    if (returnList.CanSelectCostCentre)
                    {
                        var costcenterService = new KostnadsstedService();
                        // Keys are turned into strings, the same form in which the save model
                        // carries CostCentreId.
                        returnList.CostCentres = costcenterService.ListKostnadssted(dataMap.PositionCargo.CompanyId, t).
                            Select(costcenter => new KeyValuePair<string, string>(costcenter.Key.ToString(), costcenter.Value)).
                            ToList();
                    }

                    return returnList;
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                // A bare throw rethrows the original exception with its stack trace after any
                // abort.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    // Runs on success and after an abort alike, so an owned transaction is always
                    // finalized.
                    t.FinalizeTransaction();
                }
            }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ResultCorrectionsDataModel GetResultsCorrectionsStateForPositionOnDate(long positionId, DateTime date, ResultCorrectionsSaveModel data, string userId)
        {
            return GetResultsCorrectionsStateForPositionOnDate(positionId, date, data, userId, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal ResultCorrectionsDataModel GetResultsCorrectionsStateForPositionOnDate(long positionId, DateTime date, ResultCorrectionsSaveModel data, string userId, ITransactionHelper transaction)
        {
            // Created outside the callback and filled inside it, so the result is available after
            // the wrapper returns.
            ResultCorrectionsDataModel returnList = new ResultCorrectionsDataModel();

            ResultCorrectionsDataMap dataMap = null;

            DataHelper.TransactionWrapper(transaction, (t) =>
            {
                // Corrections and daily results for the date are copied into lists so they can be
                // edited in memory before saving.
                List<ResultatkorreksjonCargo> correctionDataCargoes = ListResultCorrections(positionId, date, t).Values.ToList();
                List<DagligResultatTabellCargo> previewDataCargoes = ListDagligResultater(positionId, date, t).Values.ToList();
                
                // Null data makes this a plain read: nothing is removed, added or saved.
                if (data != null)
                {
                    // A category change is handled as deleting the entry stored under
                    // InitialCategoryId and then adding one under the new category.
                    if (data.IsDeleted || data.CategoryId != data.InitialCategoryId)
                    {
                        int indexOfCorrectionToDelete = GetExistingCorrectionIndex(correctionDataCargoes, data);

                        // The edited correction must exist here; if no entry matches, the index is
                        // -1 and RemoveAt throws.
                        correctionDataCargoes.RemoveAt(indexOfCorrectionToDelete);
                        previewDataCargoes = RemoveResultFromPreview(data, previewDataCargoes);
                    }

                    if (!data.IsDeleted)
                    {
                        // The lookup runs again after any removal, so after a category change the
                        // removed entry can no longer match.
                        int indexOfExistingCorrection = GetExistingCorrectionIndex(correctionDataCargoes, data);

                        // With no existing entry the previous value is 0.
                        double prevExistingCorrectionValue = indexOfExistingCorrection > -1 ? correctionDataCargoes[indexOfExistingCorrection].Korreksjonsverdi : 0;

                        var correctionData = new ResultsCorrectionsData
                        {
                            CorrectionData = correctionDataCargoes,
                            PreviewData = previewDataCargoes
                        };
                        // The wrapper holds references to the same two lists, so only in-place
                        // changes to them reach SaveCorrections and the returned state.
                        AddResultToCorrections(positionId, date, data, userId, correctionData, prevExistingCorrectionValue, ref dataMap, t);
                    }
                    // Runs for both a pure deletion and an add, always after the in-memory edits.
                    SaveCorrections(positionId, date, correctionDataCargoes, t);
                }

                // Built from the edited in-memory lists rather than read back from the database.
                returnList.CorrectionData = GetCorrectionsDataFromCargos(correctionDataCargoes, positionId, ref dataMap, t);
                // After a deletion this is the list returned by RemoveResultFromPreview, not the
                // one first loaded.
                returnList.PreviewData = CreatePreviewDataFromCargos(previewDataCargoes, ref dataMap, t);
            });


            return returnList;
        }

        /// <summary>
        /// Matching uses InitialCategoryId, not CategoryId. Example: a cargo with KategoriNr 5 and
        /// JobbNr -12 matches InitialCategoryId 5 with CostCentreId "12", because -12 * -1 gives
        /// 12. With JobbNr 12 it matches JobNr "12" instead. FindIndex returns the first match or
        /// -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetExistingCorrectionIndex(List<ResultatkorreksjonCargo> existingResultCorrections, ResultCorrectionsSaveModel data)
        {
            // A null list is treated as having no match.
            if (existingResultCorrections == null)
            {
                return -1;
            }
            //to find a correction with matching categoryId we check both the JobNr and CostCentreId because CostCentre has negative JobNr
            return existingResultCorrections.FindIndex(cargo => cargo.KategoriNr == data.InitialCategoryId && ((cargo.JobbNr.ToString().Equals(data.JobNr)) || ((cargo.JobbNr * -1).ToString().Equals(data.CostCentreId))));
        }


        /// <summary>
        /// A single static trace logger is shared by all instances and tied to this service type.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ResultatKorreksjonsService));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SaveResultCorrection(ResultatKorreksjonListe liste, long ansattNr, DateTime dato)
        {
            // Forwards with a null transaction, so LagreResultatKorreksjon handles its own
            // transaction.
            LagreResultatKorreksjon(liste, ansattNr, dato, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ResultatKorreksjonListe ListResultCorrections(long ansattNr, DateTime dato)
        {
            return ListResultCorrections(ansattNr, dato, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DagligResultatTabellListe ListDagligResultater(long ansattNr, DateTime dato)
        {
            return ListDagligResultater(ansattNr, dato, null);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void LagreDagligResultater(DagligResultatTabellListe liste)
        {
            LagreDagligResultater(liste, null);
        }

        /// <summary>
        /// Unlike most public methods here, this one takes the transaction directly; passing null
        /// gives the self-owned abort and finalize handling.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float GetAbsenceTotalDateToDate(List<long> ansattNrList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            ResultatKorreksjonSqlDb dbService = new ResultatKorreksjonSqlDb();

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                return dbService.GetAbsenceTotalDateToDate(ansattNrList, fromDate, toDate, t);
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Same transaction handling as GetAbsenceTotalDateToDate; the total comes straight from
        /// the database layer for the given positions and range.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float GetAttendanceTotalHistoric(List<long> ansattNrList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            ResultatKorreksjonSqlDb dbService = new ResultatKorreksjonSqlDb();

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                return dbService.GetAttendanceTotalHistoric(ansattNrList, fromDate, toDate, t);
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// The state method above uses this overload inside its wrapped transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal DagligResultatTabellListe ListDagligResultater(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            ResultatKorreksjonSqlDb dbService = new ResultatKorreksjonSqlDb();

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                return dbService.ListDagligResultater(ansattNr, dato, t);
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DagligResultatTabellListe ListCalculatedDailyResults(long ansattNr, DateTime fromDate, DateTime toDate)
        {
            return ListCalculatedDailyResults(ansattNr, fromDate, toDate, null);
        }

        /// <summary>
        /// Reads the stored calculated daily results for the position between fromDate and toDate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal DagligResultatTabellListe ListCalculatedDailyResults(long ansattNr, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            ResultatKorreksjonSqlDb dbService = new ResultatKorreksjonSqlDb();

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                return dbService.ListCalculatedDailyResultsFromDateToDate(ansattNr, fromDate, toDate, t);
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Maps each position to its calculation schema cargo per date, covering only dates from
        /// today onward.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<long, Dictionary<DateTime, PositionCalculationSchemaCargo>> GetPositionDateSchemeMap(DagligResultatTabellListe resultsList,
            ITransactionHelper t)
        {
            var returnDictionary = new Dictionary<long, Dictionary<DateTime, PositionCalculationSchemaCargo>>();

            // Each position is listed once, however many result rows it has.
            List<long> positionList = resultsList.Select(x => x.Value.AnsattNr).Distinct().ToList();
            // Past dates are dropped; if every result is in the past, the empty map is returned
            // below.
            List<DateTime> dateList = resultsList.Select(x => x.Value.Dato).Where(x => x >= DateTime.Today).ToList();

            //No dates or positions found
            if (dateList.Count == 0 || positionList.Count == 0)
            {
                return returnDictionary;
            }
            // Last takes the final date in list order, which is the latest date only if the
            // results come sorted. It is the end of a range that starts today.
            var fromDate = dateList.Distinct().Last();
            var service = new UtlaanService();
            var schemaList = service.ListPositionCalculationSchemaDates(positionList, DateTime.Today, fromDate, t);

            foreach (var cargo in schemaList)
            {
                long positionId = cargo.PositionId;
                // The inner map for a position is created on its first cargo.
                if (!returnDictionary.ContainsKey(positionId))
                {
                    returnDictionary.Add(positionId, new Dictionary<DateTime, PositionCalculationSchemaCargo>());
                }

                DateTime date = cargo.Dato;
                // For a duplicate position and date only the first cargo is kept; for example, a
                // second cargo for position 7 on the same day is ignored.
                if (!returnDictionary[positionId].ContainsKey(date))
                {
                    returnDictionary[positionId].Add(date, cargo);
                }
            }

            // Positions with no schema rows in the range have no entry in the map.
            return returnDictionary;
        }
    }
}
