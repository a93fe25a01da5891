/*
 * Reads, lists, saves, deletes and checks position categories, each public method passing a null
 * transaction to an internal overload that does the work. Each internal overload gets a
 * transaction object from DataHelper, calls StillingsKategoriSqlDB and, only when the caller
 * passed no transaction, aborts it on failure and finalizes it afterwards. A caller-supplied
 * transaction is left for that caller to finish, so several calls can share one unit of work.
 * Saving first lists the stored categories through the same transaction and rejects duplicates
 * with a ConstraintException before writing.
 */
using System;
using SupportLibrary.Logging;
using SupportLibrary.Data;
using System.Data;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Enhet;
using Calmeria.Cargo.Enhet;

namespace Calmeria.Service.Enhet
{
    public class StillingsKategoriService : AbstractService
    {
        /// <summary>
        /// One trace logger for the class, shared by all instances; every overload logs entry and
        /// exit through it.
        /// </summary>
        private static readonly ITraceLog Log =
            LogHelper.GetTraceLogger(typeof(StillingsKategoriService));
        public StillingsKategoriService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }


        public StillingskategoriCargo HentStillingsKategori(int positionCategoryNr)
        {
            return HentStillingsKategori(positionCategoryNr, null);
        }
        /// <summary>
        /// When transaction is given, the caller owns it and must abort or finalize it; this
        /// overload only uses it for the read.
        /// </summary>
        internal StillingskategoriCargo HentStillingsKategori(int positionCategoryNr, ITransactionHelper transaction)
        {
            // trace
            Log.TraceEntry(new Object[] { positionCategoryNr, transaction });

            StillingskategoriCargo cargo;
            // The rest of the method uses tmpTransaction for the data calls, while transaction is
            // kept only to tell whether this method owns the cleanup.
            ITransactionHelper tmpTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                cargo = new StillingsKategoriSqlDB().HentStillingsKategori(positionCategoryNr, tmpTransaction);

            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av stillingskategori", e);
                // The exception is logged and rethrown with its stack intact; the abort happens
                // only for a transaction this method owns.
                if (transaction == null)
                    tmpTransaction.Abort();
                throw;
            }
            finally
            {
                // Runs on success and after the rethrow alike, so an owned transaction is
                // finalized on both paths, after any Abort.
                if (transaction == null)
                    tmpTransaction.FinalizeTransaction();
            }
            Log.TraceExit(cargo);
            return cargo;
        }


        public GeneriskIdOgCargoListe<int, StillingskategoriCargo> HentStillingsKategorier()
        {
            return HentStillingsKategorier(null);
        }
        /// <summary>
        /// Same ownership pattern as the single-category read, but returns the whole list keyed by
        /// category number.
        /// </summary>
        internal GeneriskIdOgCargoListe<int, StillingskategoriCargo> HentStillingsKategorier(ITransactionHelper transaction)
        {
            // trace
            Log.TraceEntry(new Object[] { transaction });

            GeneriskIdOgCargoListe<int, StillingskategoriCargo> liste;
            ITransactionHelper tmpTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                liste = new StillingsKategoriSqlDB().ListStillingsKategorier(tmpTransaction);

            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av stillingskategorier", e);
                if (transaction == null)
                    tmpTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransaction.FinalizeTransaction();
            }
            Log.TraceExit(liste);
            return liste;

        }


        public void SaveStillingsKategori(StillingskategoriCargo cargo)
        {
            SaveStillingsKategori(cargo, null);
        }
        /// <summary>
        /// A new cargo must be unique in both number and name, while an existing one need only keep
        /// its name unique among the other categories. Any ConstraintException leaves nothing
        /// written.
        /// </summary>
        internal void SaveStillingsKategori(StillingskategoriCargo cargo, ITransactionHelper transaction)
        {
            // trace
            Log.TraceEntry(new object[] { cargo, transaction });

            ITransactionHelper tmpTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                StillingsKategoriSqlDB stillingsKategoriSqlDB = new StillingsKategoriSqlDB();
                // The list is read through tmpTransaction, so the inner call sees this transaction
                // as supplied and leaves finalizing to this method.
                GeneriskIdOgCargoListe<int, StillingskategoriCargo> listofSthatareadded = HentStillingsKategorier(tmpTransaction);
                if (cargo.IsNew)
                {
                    // FinnesId looks up the list by category number, so a new cargo whose number
                    // is already stored is rejected before the name is checked.
                    if (listofSthatareadded.FinnesId(cargo.StillingskategoriNr))
                    {
                        throw new ConstraintException("Error: Stillingskategori Id=" + cargo.StillingskategoriNr + "  already exist." + "Stillingskategori=" + cargo.StillingskategoriNr + " not saved.");
                    }
                    // Names are compared after ToUpper, so "lærer" clashes with a stored "Lærer".
                    if (CheckIfPositionCategoryNameExist(cargo.Navn,listofSthatareadded))
                    {
                        throw new ConstraintException("Error: stillingskategori name=" + cargo.Navn + "  already exist." + " Stillingskategori=" + cargo.StillingskategoriNr + " not saved.");
                    }
                    stillingsKategoriSqlDB.NewStillingskategori(cargo, tmpTransaction);
                    
                }
                else
                {
                    // For an existing category only the name is checked against the other stored
                    // categories; the number is taken as given.
                    foreach (var annen in listofSthatareadded)
                    {
                        // Skipping the cargo's own number lets a rename such as nr 3 from "Lærer"
                        // to "LÆRER" pass, while nr 5 named "lærer" throws when nr 3 is "Lærer".
                        if (annen.StillingskategoriNr != cargo.StillingskategoriNr && annen.Navn.ToUpper() == cargo.Navn.ToUpper())
                        {
                            throw new ConstraintException("Error: stillingskategori =" + cargo.Navn + "  already exist." + " stillingskategori =" + cargo.StillingskategoriNr + " not saved.");
                        }
                    }
                    // Reached only after every other category has been checked without a name
                    // clash.
                    stillingsKategoriSqlDB.UpdateStillingsKategori(cargo, tmpTransaction);
                   
                }
                 
            }
            catch
            {
                if (transaction == null)
                    tmpTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransaction.FinalizeTransaction();
            }
            Log.TraceExit();
             
        }

    


        /// <summary>
        /// Returns true on the first stored category whose upper-cased name equals the upper-cased
        /// argument, and false for an empty list.
        /// </summary>
        private bool CheckIfPositionCategoryNameExist(string stillingsKategoriNavn, GeneriskIdOgCargoListe<int, StillingskategoriCargo> listeofStillingskategories)
        {
            foreach (var list in listeofStillingskategories)
            {
                if (list.Navn.ToUpper() == stillingsKategoriNavn.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }
        public int DeleteStillingsKategori(int nr)
        {
            return DeleteStillingsKategori(nr, null);
        }
        /// <summary>
        /// Refuses to delete a category that is still in use and otherwise returns the count that
        /// the data layer's delete reports.
        /// </summary>
        internal int DeleteStillingsKategori(int nr, ITransactionHelper transaction)
        {
            // trace
            Log.TraceEntry(new Object[] { nr, transaction });

            int noOfStillingsKategorier;
            ITransactionHelper tmpTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                StillingsKategoriSqlDB stillingsKategoriSqlDB = new StillingsKategoriSqlDB();
                // The in-use check runs inside the same transaction as the delete, and a hit
                // throws before anything is removed.
                if (stillingsKategoriSqlDB.CheckIfStillingsKategoriIdIsInUse(nr, tmpTransaction))
                {
                    throw new ConstraintException("Error: Stillingskategori nr=" + nr + "  is in use and can not be removed.");
                }
                // The count comes from the data layer and is traced and returned unchanged.
                noOfStillingsKategorier = stillingsKategoriSqlDB.DeleteStillingsKategori(nr, tmpTransaction);


            }
            catch
            {
                if (transaction == null)
                    tmpTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransaction.FinalizeTransaction();
            }
            Log.TraceExit(noOfStillingsKategorier);
            return noOfStillingsKategorier;
        }


        public bool CheckIfPositionCategoryNrExists(int  positionCategoryNr)
        {
            return CheckIfPositionCategoryNrExists(positionCategoryNr, null);
        }
        /// <summary>
        /// Returns the data layer's answer for whether the number is stored, with the same
        /// transaction ownership rules as the other overloads.
        /// </summary>
        internal bool CheckIfPositionCategoryNrExists( int  positionCategoryNr, ITransactionHelper transaction)
        {
            // trace
            Log.TraceEntry(new Object[] { positionCategoryNr, transaction });


            bool positionCategoryNrExists;

            ITransactionHelper tmpTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                StillingsKategoriSqlDB stillingsKategoriSqlDB = new StillingsKategoriSqlDB();
                positionCategoryNrExists = stillingsKategoriSqlDB.CheckIfPositionCategoryNrExists(positionCategoryNr, tmpTransaction);


            }
            catch
            {
                if (transaction == null)
                    tmpTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tmpTransaction.FinalizeTransaction();
            }
            Log.TraceExit(positionCategoryNrExists);
            return positionCategoryNrExists;
        }


    }

}
