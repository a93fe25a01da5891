/*
 * Wraps CostCenterSetupSqlDb calls for cost center setups, their levels and their level data, and
 * adds checks around them. A save checks the setup name, a new level data entry checks its id, and
 * a level or level data delete first checks whether the item is in use. Each public method
 * forwards to an internal overload with a null transaction, and the internal overloads accept a
 * caller's transaction so work can be combined. Each internal method gets a transaction object
 * through DataHelper; if it was given none, it owns that object, aborting it on failure and
 * finalizing it in finally. The service keeps no state, and each method creates its own
 * CostCenterSetupSqlDb.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Kostnadssted;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Kostnadssted
{
    public class CostCenterSetupService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (CostCenterSetupService));

        #region Constructor
        /// <summary>
        /// The class has no instance fields, only the static logger, so construction does nothing
        /// but write trace entries.
        /// </summary>
        public CostCenterSetupService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }
        #endregion Constructor

        #region ListCostCenterSetup
        public List<CostCenterSetupCargo> ListCostCenterSetup()
        {
            return ListCostCenterSetup(null);
        }

        public RelationCargoList<CostCenterLevelCargo> ListCostCenterLevelForSetup(int setupId)
        {
            return ListCostCenterLevelForSetup(setupId, null);
        }

        /// <summary>
        /// Returns the levels of one setup as a RelationCargoList straight from the data layer. The
        /// catch is bare, so a failure is not logged here; it only aborts an owned transaction and
        /// rethrows.
        /// </summary>
        internal RelationCargoList<CostCenterLevelCargo> ListCostCenterLevelForSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupId, transaction);

            // When transaction is null, this method owns t and must end it. When the caller
            // supplied a transaction, aborting or finalizing it here would end work the caller has
            // not finished.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            RelationCargoList<CostCenterLevelCargo> retur;
            try
            {
                retur = new CostCenterSetupSqlDb().GetCostCenterLevel(setupId, t);
            }
            catch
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

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Loads each setup row and then, in the same transaction, its levels. Each returned cargo
        /// carries LevelCargo and a LevelCount equal to that list's Count. Example: a setup with
        /// three levels comes back with LevelCount 3. This runs one level query per setup.
        /// </summary>
        internal List<CostCenterSetupCargo> ListCostCenterSetup(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            // retur starts empty, so when the data layer yields no setups the method returns an
            // empty list rather than null.
            List<CostCenterSetupCargo> retur = new List<CostCenterSetupCargo>();
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // One data access object serves the setup query and every level query in the loop.
                CostCenterSetupSqlDb sqlDb = new CostCenterSetupSqlDb();

                foreach (CostCenterSetupCargo cargo in sqlDb.ListCostCenterSetup(t))
                {
                    cargo.LevelCargo = sqlDb.GetCostCenterLevel(cargo.CostCenterSetupID, t);
                    cargo.LevelCount = cargo.LevelCargo.Count;
                    retur.Add(cargo);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retur);
            return retur;
        }
        #endregion ListCostCenterSetup

        #region ListKostnadstedOppsettForBruker
        public GeneriskIdOgVerdiListe<int, string> ListKostnadstedOppsettForBruker(string brukerId)
        {
            return ListKostnadstedOppsettForBruker(brukerId, null);
        }

        /// <summary>
        /// Returns the int/string pairs the data layer gives for brukerId, with no filtering or
        /// mapping here.
        /// </summary>
        internal GeneriskIdOgVerdiListe<int, string> ListKostnadstedOppsettForBruker(string brukerId
                                                                                      , ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<int, string> retur;
            try
            {
                retur = new CostCenterSetupSqlDb().ListKostnadstedOppsettForBruker(brukerId, t);
            }
            catch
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

            Log.TraceExit(retur);
            return retur;
        }
        #endregion ListKostnadstedOppsettForBruker

        #region GetCostCenterLevelData
        public RelationCargoList<CostCenterLevelDataCargo> GetCostCenterLevelData(int costCenterSetupId
                                                                                   , int costCenterLevelId)
        {
            return GetCostCenterLevelData(costCenterSetupId, costCenterLevelId, null);
        }

        /// <summary>
        /// Fetches the level data for one setup and level pair. On failure the exception is logged
        /// and an owned transaction is aborted before the rethrow.
        /// </summary>
        internal RelationCargoList<CostCenterLevelDataCargo> GetCostCenterLevelData(int costCenterSetupId
                                                                                     , int costCenterLevelId
                                                                                     , ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterSetupId, costCenterLevelId, transaction);

            RelationCargoList<CostCenterLevelDataCargo> cargos;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                cargos = new CostCenterSetupSqlDb().GetCostCenterLevelData(costCenterSetupId, costCenterLevelId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(cargos);
            return cargos;
        }

        public int GetCostCenterSetupFromCostCenterId(long costCenterId)
        {
            return GetCostCenterSetupFromCostCenterId(costCenterId, null);
        }

        /// <summary>
        /// Maps a long cost center id to the int id of its setup by asking the data layer, and
        /// returns that value unchanged.
        /// </summary>
        internal int GetCostCenterSetupFromCostCenterId(long costCenterId, ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterId, transaction);

            int retur;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retur = new CostCenterSetupSqlDb().GetCostCenterSetupFromCostCenterId(costCenterId, t);
            }
            catch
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

            Log.TraceExit(retur);
            return retur;
        }
        #endregion GetCostCenterLevelData

        #region SaveCostCenterSetup
        public int SaveCostCenterSetup(CostCenterSetupCargo cargo)
        {
            return SaveCostCenterSetup(cargo, null);
        }

        /// <summary>
        /// Saves a setup and its levels in one transaction and returns the setup id. The name check
        /// runs first, so a duplicate name throws before any row is written. The throw is inside
        /// try, so an owned transaction is aborted as well. Example message for name "North" and id
        /// 5: "Error: Cost Center setup with name North already exists. Setup 5 was not saved."
        /// </summary>
        internal int SaveCostCenterSetup(CostCenterSetupCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            Int32 retur;
            try
            {
                CostCenterSetupSqlDb sqlDB = new CostCenterSetupSqlDb();

                if (sqlDB.CheckIfCostCenterSetuptNameIsInUse(cargo.CostCenterSetupID, cargo.CostCenterSetupName, t))
                {
                    throw new ConstraintException("Error: Cost Center setup with name " + cargo.CostCenterSetupName +
                                                   " already exists. " + String.Format("Setup {0} was not saved.", cargo.CostCenterSetupID));
                }

                // A new setup is inserted and an existing one is updated. Either call returns the
                // id that is then written back to the cargo.
                retur = cargo.IsNew
                            ? sqlDB.NewCostCenterSetup(cargo, t)
                            : sqlDB.UpdateCostCenterSetup(cargo, t);
                // The id is stored before the level loop so the levels are saved under the id just
                // returned. Example: if NewCostCenterSetup returns 12, every level in LevelCargo
                // is written with setup id 12.
                cargo.CostCenterSetupID = retur;

                // Each level is inserted or updated according to its own IsNew flag. Levels that
                // are not in LevelCargo are not touched here. LevelCargo must not be null, because
                // foreach reads it.
                foreach (CostCenterLevelCargo costCenterLevelCargo in cargo.LevelCargo)
                {
                    if (costCenterLevelCargo.IsNew)
                    {
                        sqlDB.NewCostCenterLevel(cargo.CostCenterSetupID, costCenterLevelCargo, t);
                    }
                    else
                    {
                        sqlDB.UpdateCostCenterLevel(cargo.CostCenterSetupID, costCenterLevelCargo, t);
                    }
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    t.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retur);
            return retur;
        }

        public void SaveCostCenterLevelData(int costCenterSetupId
                                             , int costCenterLevelId
                                             , CostCenterLevelDataCargo cargo)
        {
            SaveCostCenterLevelData(costCenterSetupId, costCenterLevelId, cargo, null);
        }

        /// <summary>
        /// Saves one level data entry under the given setup and level. A new entry is first checked
        /// for an id already in use in that setup and level, and is rejected with a
        /// ConstraintException if the id is taken. An existing entry is updated without that check.
        /// </summary>
        internal void SaveCostCenterLevelData(int costCenterSetupId
                                               , int costCenterLevelId
                                               , CostCenterLevelDataCargo cargo
                                               , ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterSetupId, costCenterLevelId, cargo, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                CostCenterSetupSqlDb sqlDb = new CostCenterSetupSqlDb();

                if (cargo.IsNew)
                {
                    // The check and the insert use the same transaction t, so they belong to one
                    // unit of work. The exception thrown here aborts an owned transaction before
                    // it propagates.
                    if (sqlDb.CheckIfCostCenterLevelDataIDIsInUse(costCenterSetupId, costCenterLevelId,
                                                                    cargo.CostCenterLevelDataId, t))
                    {
                        throw new ConstraintException("Cost center level data with id " +
                                                       cargo.CostCenterLevelDataId +
                                                       " already exists. Data was not saved.");
                    }
                    else
                    {
                        sqlDb.NewCostCenterLevelData(costCenterSetupId, costCenterLevelId, cargo, t);
                    }
                }
                else
                {
                    sqlDb.UpdateCostCenterLevelData(costCenterSetupId, costCenterLevelId, cargo, t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
        #endregion SaveCostCenterSetup

        #region CheckCostCenterSetupIdInFirm
        public bool CheckCostCenterSetupIdInFirm(int costCenterSetupId)
        {
            return CheckCostCenterSetupIdInFirm(costCenterSetupId, null);
        }

        /// <summary>
        /// Returns the data layer's boolean for this setup id unchanged. The bare catch only aborts
        /// an owned transaction and rethrows.
        /// </summary>
        internal bool CheckCostCenterSetupIdInFirm(int costCenterSetupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterSetupId, transaction);

            bool retur;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retur = new CostCenterSetupSqlDb().CheckCostCenterSetupIdInFirm(costCenterSetupId, t);
            }
            catch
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

            Log.TraceExit(retur);
            return retur;
        }
        #endregion CheckCostCenterSetupIdInFirm

        #region CheckCostCenterLevelDataInVerdier
        /// <summary>
        /// type: 1=level, 2=level data
        /// </summary>
        public bool CheckCostCenterLevelDataInVerdier(int type
                                                       , int setupId
                                                       , int levelId
                                                       , string dataNr)
        {
            return CheckCostCenterLevelDataInVerdier(type, setupId, levelId, dataNr, null);
        }

        /// <summary>
        /// Passes type through unchanged; the summary lists 1 for level and 2 for level data.
        /// DeleteCostCenterLevelData calls this overload with type 2 before it deletes.
        /// </summary>
        internal bool CheckCostCenterLevelDataInVerdier(int type
                                                         , int setupId
                                                         , int levelId
                                                         , string dataNr
                                                         , ITransactionHelper transaction)
        {
            Log.TraceEntry(type, setupId, levelId, dataNr, transaction);

            bool retur;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retur = new CostCenterSetupSqlDb().CheckCostCenterLevelDataInVerdier(type, setupId, levelId, dataNr, t);
            }
            catch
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

            Log.TraceExit(retur);
            return retur;
        }
        #endregion

        #region DeleteCostCenterSetup
        /// <summary>
        /// type: 3=total
        /// </summary>
        public void DeleteCostCenterSetup(int type, int setupId)
        {
            DeleteCostCenterSetup(type, setupId, null);
        }

        /// <summary>
        /// Removes level data, then levels, then the setup row, all under one transaction t. With
        /// an owned transaction, a failure at any step leads to Abort for the whole sequence. Level
        /// id 0 and a null data number are passed along with the given type, and the data layer
        /// interprets them.
        /// </summary>
        internal void DeleteCostCenterSetup(int type, int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(type, setupId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                CostCenterSetupSqlDb sqlDb = new CostCenterSetupSqlDb();

                sqlDb.DeleteCostCenterLevelData(type, setupId, 0, null, t);
                sqlDb.DeleteCostCenterLevel(type, setupId, 0, t);
                sqlDb.DeleteCostCenterSetup(setupId, t);
            }
            catch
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

            Log.TraceExit();
        }

        /// <summary>
        /// type: 1=level
        /// </summary>
        public bool DeleteCostCenterLevel(int type, int setupId, int levelId)
        {
            return DeleteCostCenterLevel(type, setupId, levelId, null);
        }

        /// <summary>
        /// Deletes a level only when the data layer reports it is not in use. Returns true when the
        /// delete call ran and false otherwise. Example: for a level still referenced,
        /// CheckCostCenterLevelIDInUse returns true, deleted becomes false, nothing is removed, and
        /// the method returns false without an exception.
        /// </summary>
        internal bool DeleteCostCenterLevel(int type, int setupId, int levelId, ITransactionHelper transaction)
        {
            Log.TraceEntry(type, setupId, levelId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            // deleted starts true and is cleared only by the in-use check. retur becomes true only
            // after the delete call returns, so an exception never reports success.
            var deleted = true;
            var retur = false;
            try
            {
                CostCenterSetupSqlDb sqlDb = new CostCenterSetupSqlDb();

                if (sqlDb.CheckCostCenterLevelIDInUse(setupId, levelId, t))
                {
                  deleted = false;
                }

                if (deleted)
                {
                  sqlDb.DeleteCostCenterLevel(type, setupId, levelId, t);
                  retur = true;
                }

            }
            catch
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

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// type: 1=level, 2=level data
        /// </summary>
        public void DeleteCostCenterLevelData(int type
                                               , int costCenterSetupId
                                               , int costCenterLevelId
                                               , string dataNr)
        {
            DeleteCostCenterLevelData(type, costCenterSetupId, costCenterLevelId, dataNr, null);
        }

        /// <summary>
        /// Refuses to delete level data that is still in use by throwing a
        /// WinTidApplicationException with a resource name. The throw happens inside try, so an
        /// owned transaction is aborted before the exception propagates.
        /// </summary>
        internal void DeleteCostCenterLevelData(int type
                                                 , int costCenterSetupId
                                                 , int costCenterLevelId
                                                 , string dataNr
                                                 , ITransactionHelper transaction)
        {
            Log.TraceEntry(type, costCenterSetupId, costCenterLevelId, dataNr, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The check always uses type 2, whatever type was passed in. It receives t, so the
                // nested call treats it as a supplied transaction and neither aborts nor finalizes
                // it, leaving this method in charge of t.
                if (CheckCostCenterLevelDataInVerdier(2, costCenterSetupId, costCenterLevelId, dataNr, t))
                {
                    throw new WinTidApplicationException
                    {
                        ResourceName ="Wintid_CostCenterDefinition_CantbeDeleteCostCenter"
                    };
                }

                // The delete itself passes the caller's type through unchanged.
                new CostCenterSetupSqlDb().DeleteCostCenterLevelData(type, costCenterSetupId, costCenterLevelId, dataNr,
                                                                      t);
            }
            catch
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

            Log.TraceExit();
        }
        #endregion
    }
} // End of namespace
