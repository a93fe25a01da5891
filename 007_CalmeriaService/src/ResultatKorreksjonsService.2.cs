using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    public partial class ResultatKorreksjonsService : AbstractService
    {
        #region Daily Result Management

        /// <summary>
        /// Builds a map from employee number to date to position calculation schema; as written it
        /// returns an empty map and ignores both arguments.
        /// </summary>
        private Dictionary<long, Dictionary<DateTime, PositionCalculationSchemaCargo>> GetPositionDateSchemeMap(
            Cargo.Resultat.DagligResultatTabellListe resultsList,
            ITransactionHelper t)
        {
            Dictionary<long, Dictionary<DateTime, PositionCalculationSchemaCargo>> positionSchemaCargos =
                new Dictionary<long, Dictionary<DateTime, PositionCalculationSchemaCargo>>();

            return positionSchemaCargos;
        }

        #endregion

        #region DataLayer

        /// <summary>
        /// Applies the sick-leave rate rule to each row of the list, then saves every row, adjusted
        /// or not. Rows are visited in the sorted order of the list.
        /// </summary>
        internal void LagreDagligResultater(Cargo.Resultat.DagligResultatTabellListe liste, ITransactionHelper transaction)
            {
            // The map comes back empty every time, so nothing below reads from it.
            Dictionary<long, Dictionary<DateTime, PositionCalculationSchemaCargo>> positionSchemaCargos =
                GetPositionDateSchemeMap(liste, transaction);
            SortedList resultatListe = liste.Liste;
            // Index-based access on a non-generic SortedList; GetByIndex returns object, so each
            // entry must be a DagligResultatTabellCargo or the cast throws.
            for (int i = 0; i < resultatListe.Count; i++)
            {
                DagligResultatTabellCargo cargo = (DagligResultatTabellCargo)resultatListe.GetByIndex(i);
                DateTime currentDate = cargo.Dato.Date;
                // Absence-type jobs keep their stored account-1 rate; only non-absence rows with
                // an absence number are changed.
                if (cargo.JobbType != JobType.Fravar)
                {
                    // A null or non-positive absence number leaves the rate untouched.
                    if (cargo.FravarNr.HasValue && cargo.FravarNr > 0)
                    {
                        // For the two sick-leave categories F7SykP and F7SykU, account 1 takes the
                        // amount from the hourly wage table instead of the row's own rate.
                        if (cargo.LonnsType_FravarKategori == FravarKategori.F7SykP ||
                            cargo.LonnsType_FravarKategori == FravarKategori.F7SykU)
                        {
                            cargo.Beregningskonto1Sats = cargo.BelopFraTimelonnstabell;
                        }
                        else
                        {
                            cargo.Beregningskonto1Sats = cargo.Sats;
                        }
                    }

                }
                // Every row is saved through the same transaction, whether or not its rate was
                // changed above.
                SaveDailyResult(cargo, transaction);
            }
        }

        internal void SaveDailyResult(DagligResultatTabellCargo dailyResult, ITransactionHelper transaction)
        {
            DagligResultatTabellDAL dailyResultDal = new DagligResultatTabellDAL(transaction);
            dailyResultDal.SaveDailyResult(dailyResult);
        }
        #endregion

        #region ResultCorrection Management

        internal Cargo.Resultat.ResultatKorreksjonListe ListResultCorrections(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            ResultatKorreksjonDAL dal = new ResultatKorreksjonDAL(transaction);
            // The employee number and date are passed twice, as a range start and end, so the
            // query covers that one employee on that one day. The second date has its time part
            // removed and the first does not. The current culture name selects the language of the
            // returned texts.
            Cargo.Resultat.ResultatKorreksjonListe liste = dal.Hent(ansattNr, dato, ansattNr, dato.Date, CultureInfo.CurrentCulture.TextInfo.CultureName);
            return liste;
        }

        internal void LagreResultatKorreksjon(Cargo.Resultat.ResultatKorreksjonListe liste, long ansattNr,DateTime date, ITransactionHelper transaction)
        {
            ResultatKorreksjonDAL dal = new ResultatKorreksjonDAL(transaction);
            dal.Lagre(liste, ansattNr, date);
        }

        /// <summary>
        /// Overload without a transaction; the data access object is created without one, unlike
        /// the internal overload below.
        /// </summary>
        public void UpdatePositionInResultCorrection(Calmeria.Cargo.Resultat.ResultatKorreksjonListe resultCorrectionList)
        {
            DataLayer.DataAccess dal = new DataLayer.DataAccess();
            dal.UpdatePositionInResultCorrection(resultCorrectionList);
        }

        internal void UpdatePositionInResultCorrection(Cargo.Resultat.ResultatKorreksjonListe resultatKorreksjonListe, ITransactionHelper transaction)
        {
            DataLayer.DataAccess dal = new DataLayer.DataAccess(transaction);
            dal.UpdatePositionInResultCorrection(resultatKorreksjonListe);
        }
        #endregion        
            #region Validation & Queries
            private void ValidateResultCorrections(Cargo.Resultat.ResultatKorreksjonListe liste)
            {
            }
            #endregion
    
    

            #region Activity Allocation Locking
            /// <summary>
            /// Opens its own data access without a transaction; use the internal overload when the
            /// check must see uncommitted work.
            /// </summary>
            public bool CheckIfActivityAllocationIsLocked(long ansattNr, DateTime dato, long jobbNr, int kategoriNr)
            {
                ResultatKorreksjonDAL dal = new ResultatKorreksjonDAL();
                return dal.CheckIfActivityAllocationIsLocked(ansattNr, dato, jobbNr, kategoriNr);
            }
    
            internal bool CheckIfActivityAllocationIsLocked(long ansattNr, DateTime dato, long jobbNr, int kategoriNr, ITransactionHelper transaction)
            {
                ResultatKorreksjonDAL dal = new ResultatKorreksjonDAL(transaction);
                return dal.CheckIfActivityAllocationIsLocked(ansattNr, dato, jobbNr, kategoriNr);
            }
            #endregion    
            #region Database Operations
            public void NyDagligResultat(DagligResultatTabellCargo cargo)
            {
                DagligResultatTabellDAL dal = new DagligResultatTabellDAL();
                dal.InsertNyResultat(cargo);
            }
    
            internal void NyDagligResultat(DagligResultatTabellCargo cargo, ITransactionHelper transaction)
            {
                DagligResultatTabellDAL dal = new DagligResultatTabellDAL(transaction);
                dal.InsertNyResultat(cargo);
            }

            
            /// <summary>
            /// Inserts the whole list in one batch call.
            /// </summary>
            public void CalculationInsertDagligResultatBatch(List<DagligResultatTabellCargo> results)
            {
                DagligResultatTabellDAL dal = new DagligResultatTabellDAL();
                dal.InsertBatch(results);
            }
    
            internal void CalculationInsertDagligResultatBatch(List<DagligResultatTabellCargo> results, ITransactionHelper transaction)
            {
                DagligResultatTabellDAL dal = new DagligResultatTabellDAL(transaction);
                dal.InsertBatch(results);
            }
            #endregion    
            #region Daily Result Retrieval
        public DagligResultatTabellCargo HentDagligResultat(long ansattNr, DateTime dato, long jobbNr, int kategoriNr)
        {
            DagligResultatTabellDAL dal = new DagligResultatTabellDAL();
            return dal.HentDagligResultat(ansattNr, dato, jobbNr, kategoriNr);
        }
        
        #endregion

    }
}
