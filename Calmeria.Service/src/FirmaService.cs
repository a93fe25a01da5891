/*
 * Firm operations for the service layer: look up, list, number, save and delete firms, and check
 * firm numbers, each delegating to a new FirmaSqlDB. Every public method calls its internal twin
 * with a null transaction, and the internal one either joins the caller's transaction or runs its
 * own. In its own transaction it aborts on any exception, finalizes in finally, and rethrows; a
 * supplied transaction is never aborted or finalized here. Saving and deleting enforce uniqueness
 * and in-use rules before writing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using Calmeria.Service.Contingency;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
  /// <summary>
  ///   Business logic for handling firms
  /// </summary>
  public class FirmaService : AbstractService
  {
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (FirmaService));

    public FirmaService()
    {
      Log.TraceEntry();
      Log.TraceExit();
    }

    /// <summary>
    /// Finds firm with given id
    /// </summary>
    /// <param name="firmaNr">Firm nr to locate</param>
    /// <returns></returns>
    public FirmaCargo HentFirma(int firmaNr)
    {
      return HentFirma(firmaNr, null);
    }

    /// <summary>
    /// Passing a transaction lets the read share a caller's unit of work; with null the method owns
    /// the whole transaction life.
    /// </summary>
    internal FirmaCargo HentFirma(int firmaNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] {firmaNr, transaction});

      FirmaCargo firmaCargo = null;
      // trans is the caller's transaction or, when transaction is null, one this method starts;
      // the null test below is what marks ownership.
      var trans = DataHelper.GetTransactionObject(transaction);
      try
      {
        firmaCargo = new FirmaSqlDB().HentFirma(firmaNr, trans);
      }
      catch (Exception ex)
      {
        Log.TraceCatch("En feil oppsto ved henting av firma. firmanr: " + firmaNr, ex);
        // Only an owned transaction is aborted; a caller's transaction is left for the caller to
        // roll back after the rethrow.
        if (transaction == null)
          trans.Abort();
        // A bare throw keeps the original stack trace for the caller.
        throw;
      }
      finally
      {
        // Runs on success and after an abort, so an owned transaction is finalized once on every
        // path.
        if (transaction == null)
          trans.FinalizeTransaction();
      }

      Log.TraceExit(firmaCargo);
      return firmaCargo;
    }

    /// <summary>
    /// Returns a list containing all firms
    /// </summary>
    /// <returns></returns>
    public GeneriskIdOgCargoListe<int, FirmaCargo> ListFirm()
    {
      return ListFirm(null);
    }

    internal GeneriskIdOgCargoListe<int, FirmaCargo> ListFirm(ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] {transaction});

      // ListFirm reads all firms; SaveFirm reuses it with FinnesId to test whether a new number is
      // taken.
      var trans = DataHelper.GetTransactionObject(transaction);
      GeneriskIdOgCargoListe<int, FirmaCargo> firmaCargo;
      try
      {
        firmaCargo = new FirmaSqlDB().ListFirm(trans);
      }
      catch
      {
        if (transaction == null)
          trans.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          trans.FinalizeTransaction();
      }

      Log.TraceExit(firmaCargo);
      return firmaCargo;
    }

    /// <summary>
    /// Returns a list containing firms based on position list
    /// </summary>
    /// <param name="positionIdList"></param>
    /// <returns></returns>
    public GeneriskIdOgCargoListe<int, FirmaCargo> ListFirmsByPositionList(IEnumerable<long> positionIdList)
    {
      return ListFirmsByPositionList(positionIdList, null);
    }

    internal GeneriskIdOgCargoListe<int, FirmaCargo> ListFirmsByPositionList(IEnumerable<long> positionIdList,
      ITransactionHelper transaction)
    {
      // The arguments are wrapped in one anonymous object, so the trace records them as a single
      // entry.
      Log.TraceEntry(new object[] {new {positionIdList, transaction}});

      var trans = DataHelper.GetTransactionObject(transaction);
      GeneriskIdOgCargoListe<int, FirmaCargo> firmaCargo;
      try
      {
        firmaCargo = new FirmaSqlDB().ListFirmsByPositionList(positionIdList, trans);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
        if (transaction == null)
          trans.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          trans.FinalizeTransaction();
      }

      Log.TraceExit(firmaCargo);
      return firmaCargo;
    }

    /// <summary>
    /// Returns a list of employee ids in the passed list of firm ids
    /// </summary>
    /// <param name="firmList"></param>
    /// <returns></returns>
    public List<long> ListAllEmployeesInFirms(List<int> firmList)
    {
      return ListAllEmployeesInFirms(firmList, null);
    }

    internal List<long> ListAllEmployeesInFirms(List<int> firmList, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] {firmList, transaction});

      var trans = DataHelper.GetTransactionObject(transaction);
      List<long> firmaCargo;
      try
      {
        firmaCargo = new FirmaSqlDB().ListAllEmployeesInFirms(firmList, trans);
      }
      catch
      {
        if (transaction == null)
          trans.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          trans.FinalizeTransaction();
      }

      Log.TraceExit(firmaCargo);
      return firmaCargo;
    }

    /// <summary>
    /// Gets next available id based on highest existing id
    /// </summary>
    /// <returns>Next available id</returns>
    public int GetNextAvailableFirmId()
    {
      return GetNextAvailableFirmId(null);
    }

    /// <summary>
    /// The next id is computed by the data layer from the highest stored id; this method only wraps
    /// it in the transaction pattern.
    /// </summary>
    internal int GetNextAvailableFirmId(ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] {transaction});

      var trans = DataHelper.GetTransactionObject(transaction);
      int firmId;
      try
      {
        firmId = new FirmaSqlDB().GetNextAvailableFirmId(trans);
      }
      catch
      {
        if (transaction == null)
          trans.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          trans.FinalizeTransaction();
      }

      Log.TraceExit(firmId);
      return firmId;
    }

    /// <summary>
    /// Saves firm cargo i DB.
    /// </summary>
    /// <param name="cargo">The cargo representing the firm to be saved.</param>
    public void SaveFirm(FirmaCargo cargo)
    {
      SaveFirm(cargo, null);
    }

    internal void SaveFirm(FirmaCargo cargo, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] {cargo, transaction});

      var trans = DataHelper.GetTransactionObject(transaction);
      try
      {
        var firmDB = new FirmaSqlDB();

        // New firms need both a free number and a free name; existing firms are checked only for
        // name clashes before update.
        if (cargo.IsNew)
        {
          // Listing with the non-null trans makes ListFirm join this transaction, so it neither
          // aborts nor finalizes it; passing null here would open a separate one.
          if (ListFirm(trans).FinnesId(cargo.FirmaNr))
          {
            // Constraint failures are thrown inside the try, so the catch below aborts an owned
            // transaction before they reach the caller.
            throw new ConstraintException("Error: Firm Id=" + cargo.FirmaNr + "  already exist.Firm=" +
                                          cargo.FirmaNr + " not saved.");
          }
          if (firmDB.CheckIfFirmNameExist(cargo.FirmaNr, cargo.Navn, trans))
          {
            throw new ConstraintException("Error: Firm name=" + cargo.Navn + "  already exist. Firm=" +
                                          cargo.FirmaNr + " not saved.");
          }
          firmDB.NewFirm(cargo, trans);
        }
        else
        {
          if (firmDB.CheckIfFirmNameExist(cargo.FirmaNr, cargo.Navn, trans))
          {
            throw new ConstraintException("Error: Firm name=" + cargo.Navn + "  already exist. Firm=" +
                                          cargo.FirmaNr + " not saved.");
          }
          // UpdateFirm runs only after the name check passes; otherwise nothing is written.
          firmDB.UpdateFirm(cargo, trans);
        }
      }
      catch
      {
        if (transaction == null)
          trans.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          trans.FinalizeTransaction();
      }

      Log.TraceExit();
    }

    /// <summary>
    /// Deletes firm from database
    /// </summary>
    /// <param name="firmNr"></param>
    /// <returns></returns>
    public int DeleteFirm(int firmNr)
    {
      return DeleteFirm(firmNr, null);
    }

    /// <summary>
    /// Returns the count reported by FirmaSqlDB.DeleteFirm. A firm that is in use is refused with a
    /// ConstraintException, and nothing is deleted.
    /// </summary>
    internal int DeleteFirm(int firmNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] {firmNr, transaction});

      var trans = DataHelper.GetTransactionObject(transaction);
      var contingencyService = new ContingencyService();
      int slettCount;
      try
      {
        var firmDB = new FirmaSqlDB();

        // The in-use check comes first, so a referenced firm is rejected before any contingency
        // data is touched.
        if (firmDB.CheckIfFirmIdIsInUse(firmNr, trans))
        {
          throw new ConstraintException("Error: Firm nr=" + firmNr +
                                        "  is in use and can not be removed.");
        }
        // Contingency data tied to the firm is removed before the firm row, in the same
        // transaction. If the firm delete then fails, that removal is aborted too when the
        // transaction is owned.
        contingencyService.DeleteContingencyDataRelatedToFirm(firmNr, trans);
        slettCount = firmDB.DeleteFirm(firmNr, trans);
      }
      catch
      {
        if (transaction == null)
          trans.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          trans.FinalizeTransaction();
      }

      Log.TraceExit(slettCount);
      return slettCount;
    }

    public bool CheckIfFirmaNrExists(int firmaNr)
    {
      return CheckIfFirmaNrExists(firmaNr, null);
    }

    /// <summary>
    /// Existence test for a firm number, using the same owned-or-joined transaction handling as the
    /// other internal methods.
    /// </summary>
    internal bool CheckIfFirmaNrExists(int firmaNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] {firmaNr, transaction});

      var trans = DataHelper.GetTransactionObject(transaction);
      bool exists;
      try
      {
        exists = new FirmaSqlDB().CheckIfFirmaNrExists(firmaNr, trans);
      }
      catch
      {
        if (transaction == null)
          trans.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          trans.FinalizeTransaction();
      }

      Log.TraceExit(exists);
      return exists;
    }
  }
}
