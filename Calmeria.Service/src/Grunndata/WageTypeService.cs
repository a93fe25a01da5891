/*
 * Provides the service operations for wage type tables (the Lonnsart row plus its Lonnart rows):
 * saving, reading, listing, deleting and checking that a table number exists. Each public method
 * forwards to an overload that takes an optional ITransactionHelper. The work is done in
 * WageTypeSqlDB under one transaction, so the steps of an operation commit or abort together. Save
 * and full delete first load the table as it was (GetOriginalWageTypeTable). After the data change
 * they hand the old and new states to SaveWageTypeTableAuditLogChanges, which writes an audit
 * entry on the same transaction when something differs. The file also builds the translated list
 * of ExportResultIn choices.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Integration;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Grunndata
{
    /// <summary>
    /// Holds no per-instance state, so a new instance can be created for each call. Every data
    /// method works through a fresh WageTypeSqlDB.
    /// </summary>
    public class WageTypeService : AbstractService
    {
        /// <summary>
        /// Static tracer shared by all instances, used for entry, exit and catch tracing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(WageTypeService));
        
        public WageTypeService()
        {
            // The constructor only traces; it sets up nothing.
            Log.TraceEntry();
            Log.TraceExit();
        }
        
        /// <summary>
        /// Saves a whole LonnsartTabellCargo (lonnsart with all its lonnart)
        /// </summary>
        /// <param name="wageTypeTableCargo"></param>
        public void SaveWageType(LonnsartTabellCargo wageTypeTableCargo)
        {
            SaveWageType(wageTypeTableCargo, null);
        }

        /// <summary>
        /// Saves a whole LonnsartTabellCargo (lonnsart with all its lonnart)
        /// </summary>
        /// <param name="wageTypeTableCargo"></param>
        internal void SaveWageType(LonnsartTabellCargo wageTypeTableCargo, ITransactionHelper transaction)
        {
            // When transaction is null, this method is responsible for ending t: it aborts t on
            // failure and finalizes it in the finally block. When a transaction is passed in,
            // ending it is left to the caller.
            Log.TraceEntry(wageTypeTableCargo, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                WageTypeSqlDB wageTypeSqlDB = new WageTypeSqlDB();
                LonnsartTabellCargo originalWageTypeTable = null;
                // For a new table there is no stored state to compare with, so
                // originalWageTypeTable stays null and the audit sees a creation.
                if (wageTypeTableCargo.IsNew)
                {
                    wageTypeSqlDB.NewLonnsart(wageTypeTableCargo, t);
                }
                else
                {
                    // The original must be read before UpdateLonnsart and DeleteLonnart run.
                    // Otherwise the audit would compare the new cargo with itself and record no
                    // change.
                    originalWageTypeTable = GetOriginalWageTypeTable(wageTypeTableCargo.LonnsartTabellNr, t);
                    wageTypeSqlDB.UpdateLonnsart(wageTypeTableCargo, t);
                }


                // Taken from the cargo after the table row is written. It is the key under which
                // every Lonnart row below is stored.
                int wageTypeTableNr = wageTypeTableCargo.LonnsartTabellNr;

                // Delete before saving new
                wageTypeSqlDB.DeleteLonnart(wageTypeTableNr, t);

                // Save lonnart
                foreach (LonnartCargo lonnartCargo in wageTypeTableCargo.LonnartCargo)
                {

                    // The stored Lonnart set is replaced by exactly the cargo's list. An empty
                    // list leaves the table with no Lonnart rows, and rows removed from the cargo
                    // are gone after the save.
                    wageTypeSqlDB.NewLonnart(wageTypeTableNr, lonnartCargo, t);
                }

                // Runs inside the try on the same transaction, so a failure while auditing aborts
                // the data changes too.
                SaveWageTypeTableAuditLogChanges(wageTypeTableCargo, originalWageTypeTable, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                
                // Abort only a transaction this method owns. A caller's transaction is left for
                // the caller to abort, and the rethrow below tells it to.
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
            };
            Log.TraceExit();
        }

        /// <summary>
        /// Henter en liste med alle lønnsarter for en lønnsarttabell
        /// </summary>
        /// <param name="WageTypeTableNr"></param>
        /// <returns></returns>
        public List<LonnartCargo> GetLonnart(int WageTypeTableNr)
        {
            return GetLonnart(WageTypeTableNr, null);
        }

        /// <summary>
        /// Henter en liste med alle lønnsarter for en lønnsarttabell
        /// </summary>
        /// <param name="WageTypeTableNr"></param>
        /// <returns></returns>
        internal List<LonnartCargo> GetLonnart(int WageTypeTableNr, ITransactionHelper transaction)
        {
            // Uses the same transaction pattern as SaveWageType: it aborts and finalizes t only
            // when no transaction was passed in.
            Log.TraceEntry(WageTypeTableNr, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            // This empty list is replaced by the data layer's result. On error the exception
            // propagates, so the empty list is never returned.
            List<LonnartCargo> lonnartList = new List<LonnartCargo>();

            try
            {
                WageTypeSqlDB wageTypeSqlDB = new WageTypeSqlDB();
                lonnartList = wageTypeSqlDB.GetLonnart(WageTypeTableNr, t);

            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                
                // The exception is logged and rethrown, so on failure the caller gets an error,
                // not an empty list.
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
            };
            Log.TraceExit(lonnartList);
            return lonnartList;
        }

        /// <summary>
        /// List all LonnsartTabellCargo with all its lonnart
        /// </summary>
        /// <returns></returns>
        public Dictionary<long, List<LonnartCargo>> ListAllWageTypeTableCargos()
        {
            return ListAllWageTypeTableCargos(null);
        }


        /// <summary>
        /// List all LonnsartTabellCargo with all its lonnart
        /// </summary>
        /// <returns></returns>
        internal Dictionary<long, List<LonnartCargo>> ListAllWageTypeTableCargos(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The map comes straight from the data layer, with nothing added or filtered here.
                Dictionary<long, List<LonnartCargo>> map = new WageTypeSqlDB().ListAllWageTypeTableCargos(t);
                // Traced inside the try. The finally block still finalizes an owned transaction
                // after the return value is chosen.
                Log.TraceExit(map);
                return map;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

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
            };
        }
        

        /// <summary>
        /// Deletes the Lonnart of a wageType (Lonnsart), and the Lonnsart itself unless it is used in Ansattfast
        /// </summary>
        /// <param name="WageTypeTableNr"></param>
        /// <returns></returns>
        public bool DeleteLonnsart(int WageTypeTableNr)
        {
            return DeleteLonnsart(WageTypeTableNr, null);
        }

        /// <summary>
        /// Deletes the Lonnart of a wageType (Lonnsart), and the Lonnsart itself unless it is used in Ansattfast
        /// </summary>
        /// <param name="WageTypeTableNr"></param>
        /// <returns></returns>
        internal bool DeleteLonnsart(int WageTypeTableNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(WageTypeTableNr, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            // deleted starts true and becomes false only when the table is in use. It decides
            // whether the table row itself is removed.
            bool deleted = true;
            bool returnValue = false;

            try
            {
                WageTypeSqlDB wageTypeSqlDB = new WageTypeSqlDB();
                AnsattService ansattService = new AnsattService();

                // The usage check runs on the same transaction t, so it sees the same data the
                // deletes act on.
                if (ansattService.CheckIfWageTypeInUse(WageTypeTableNr, t) == true)
                {
                    deleted = false;
                }

                // Read before any delete so the audit entry can list what is being removed.
                LonnsartTabellCargo originalWageTypeTable = GetOriginalWageTypeTable(WageTypeTableNr, t);

                // Lonnart rows are removed whether or not the table is in use. Example: a table in
                // use loses all its Lonnart rows, its table row stays, the method returns false,
                // and no audit entry is written.
                wageTypeSqlDB.DeleteLonnart(WageTypeTableNr, t);
                if (deleted == true)
                {
                    wageTypeSqlDB.DeleteLonnsart(WageTypeTableNr, t);
                    returnValue = true;
                    // newCargo is null, so every original Lonnart is compared against an empty
                    // list and the change is audited as a deletion.
                    SaveWageTypeTableAuditLogChanges(null, originalWageTypeTable, t);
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
            };            
            Log.TraceExit(returnValue);
            return returnValue;
        }



        /// <summary>
        /// Deletes only Lonnart but not Lonnsart, no check if Ansattfast is using
        /// </summary>
        /// <param name="WageTypeTableNr"></param>
        public void DeleteLonnart(int WageTypeTableNr)
        {
            DeleteLonnart(WageTypeTableNr, null);
        }

        /// <summary>
        /// Deletes only Lonnart but not Lonnsart, no check if Ansattfast is using
        /// </summary>
        /// <param name="WageTypeTableNr"></param>
        public void DeleteLonnart(int wageTypeTableNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(wageTypeTableNr, transaction);
            // Only the Lonnart rows are deleted. No usage check and no audit entry happen here,
            // unlike DeleteLonnsart.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                WageTypeSqlDB wageTypeSqlDB = new WageTypeSqlDB();
                wageTypeSqlDB.DeleteLonnart(wageTypeTableNr, t);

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
            };
            Log.TraceExit();
        }

        /// <summary>
        /// Check if the wageTypeTable number exist or not
        /// </summary>
        /// <param name="wageTypeTableNr"></param>
        /// <returns></returns>
        public bool CheckIfWageTypeTableNrExists(int wageTypeTableNr)
        {
            return CheckIfWageTypeTableNrExists(wageTypeTableNr, null);
        }

        /// <summary>
        /// Check if the wageTypeTable number exist or not
        /// </summary>
        /// <param name="wageTypeTableNr"></param>
        /// <returns></returns>
        internal bool CheckIfWageTypeTableNrExists(int wageTypeTableNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(wageTypeTableNr, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            // Holds the data layer's yes/no answer on whether the table number exists.
            bool checkIfWageTypeInUse;
            try
            {
                WageTypeSqlDB wageTypeSqlDB = new WageTypeSqlDB();
                checkIfWageTypeInUse = wageTypeSqlDB.CheckIfWageTypeTableNrExists(wageTypeTableNr, t);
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
            };
            Log.TraceExit(checkIfWageTypeInUse);
            return checkIfWageTypeInUse;
        }

        public IdOgStrengListe GetExportResultsInOptions()
        {
            // count is the zero-based position in Enum.GetNames and becomes the id of each option.
            // A name that matches no branch adds nothing but still advances count, so ids follow
            // name order, not the number of options added. Example: the first two names give ids 0
            // and 1.
            int count = 0;
            IdOgStrengListe result = new IdOgStrengListe(); 
            string[] list = Enum.GetNames(typeof(ExportResultIn));
            foreach(string exportResultIn in list)
            {
                // The translation is looked up for every name, including names the branches below
                // then skip.
                string translatedIn = GetExportResultInTranslation((ExportResultIn)Enum.Parse(typeof(ExportResultIn), exportResultIn));
                if (exportResultIn == ExportResultIn.Hours.ToString())
                {
                    result.Add(count, translatedIn);
                }
                else if (exportResultIn == ExportResultIn.Days.ToString())
                {
                    result.Add(count, translatedIn);
                }
                else if (exportResultIn == ExportResultIn.LeaveResultEmpty.ToString())
                {
                    //Skal alltid eksportere en tom verdi så må legge inn slik at det er alltid mulighet til å sende inn TOM
                    result.Add(count, translatedIn);
                }
                else if (exportResultIn == ExportResultIn.ExportHoursEmptyIf100PercentAbsence.ToString())
                {
                    result.Add(count, translatedIn);
                }
                count++;
            }
            return result;
        }

        /// <summary>
        /// Maps each ExportResultIn value to its resource text. Any value not listed here falls
        /// through to return null.
        /// </summary>
        public static string GetExportResultInTranslation(ExportResultIn exportIn)
        {
            switch (exportIn)
            {
                case ExportResultIn.Hours:
                    return WinTid.WinTid_Generell_Timer;
                case ExportResultIn.Days:
                    return WinTid.WinTid_Generell_Dager;
                case ExportResultIn.LeaveResultEmpty:
                    return WinTid.LeaveResultEmpty;
                case ExportResultIn.ExportHoursEmptyIf100PercentAbsence:
                    return WinTid.WinTid_Wagetype_SwedishPOLExportHoursEmptyIf100PercentAbsence;
            }
            return null;
        }

        // switching ecxluded from audit log because of possible integration affecting switching
        private LonnsartTabellCargo GetOriginalWageTypeTable(int WageTypeTableNr, ITransactionHelper t)
        {
            WageTypeSqlDB wageTypeSqlDB = new WageTypeSqlDB();
            // Loads the table and its Lonnart rows as stored in the database, within the caller's
            // transaction t.
            LonnsartTabellCargo wageTypeTable = wageTypeSqlDB.GetWageTypeTable(WageTypeTableNr, t); // includes all lonnsart info cargo
            List<LonnartCargo> wageTypeList = wageTypeSqlDB.GetLonnart(WageTypeTableNr, t); // includes all lonnart info cargo
            // The Lonnart rows are wrapped in a RelationCargoList because the audit comparison
            // works on that type.
            RelationCargoList<LonnartCargo> relationCargoList = new RelationCargoList<LonnartCargo>();
            foreach (LonnartCargo lonnartCargo in wageTypeList){
                relationCargoList.Add(lonnartCargo);

            };
            wageTypeTable.LonnartCargo = relationCargoList;            
            return wageTypeTable;
        }

        private void SaveWageTypeTableAuditLogChanges(LonnsartTabellCargo newCargo, LonnsartTabellCargo originalCargo, ITransactionHelper t)
        {
            // A missing side becomes an empty list. A creation then shows every Lonnart as added,
            // and a deletion shows every Lonnart as removed.
            RelationCargoList<LonnartCargo> cargoList = originalCargo?.LonnartCargo ?? new RelationCargoList<LonnartCargo>();
            RelationCargoList<LonnartCargo> newCargoList = newCargo?.LonnartCargo ?? new RelationCargoList<LonnartCargo>();
            // Compares Lonnart rows between the two lists using the updated, created and deleted
            // keys. Lonnart, KategoriNr, OtCriteria and ExportResultOption are kept in each entry
            // so the entry names the row even when those fields did not change.
            var listChange = cargoList.GetAuditChangesForList(newCargoList, /* Switching excluded */ new AuditListChangeOptions(AuditLogDataKey.WageTypeUpdated, AuditLogDataKey.WageTypeCreated, AuditLogDataKey.WageTypeDeleted) {AuditKeysToAlwaysInclude = new List<AuditLogDataKey>(){AuditLogDataKey.Lonnart, AuditLogDataKey.KategoriNr, AuditLogDataKey.OtCriteria, AuditLogDataKey.ExportResultOption }});
            // The table-level comparison picks the created, deleted or changed event. It merges in
            // the Lonnart changes through DataMapsToAdd and always keeps the table number and name
            // so the entry identifies the table.
            var dto = originalCargo.GetAuditChanges(newCargo, new AuditObjectChangeOptions(AuditEventType.WageTypeTableCreated, AuditEventType.WageTypeTableDeleted, AuditEventType.WageTypeTableChanged)
            {
                DataMapsToAdd = new List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>>{listChange},
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey>(){
                        AuditLogDataKey.LonnsartTabellNr ,AuditLogDataKey.LonnsartTabellNavn,
                    }
            });
            // When neither the table nor its Lonnart rows differ, nothing is written, so a save
            // without changes leaves no audit entry.
            if (!dto.HasChanges)
            {
                return;
            }
            AuditLogService auditLogService = new AuditLogService();
            // The entry is attributed to an internal system identity rather than a user.
            AuditLogCargo auditLog = AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.WinTidAPI), dto);
            // Saved on the operation's transaction t, so the audit entry commits or rolls back
            // together with the wage type changes.
            auditLogService.SaveNewLogEntry(auditLog, t);
        }
    }
}
