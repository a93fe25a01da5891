/*
 * Service operations that read, replace and delete an employee's position data: cost center
 * assignments, free text, position subgroups, jobs, supplements, calendar and wage-group
 * assignments, and time data in a date range. The work is handed to AnsattSqlDB. Each public
 * method forwards to an internal overload with a null transaction. That overload obtains t from
 * DataHelper.GetTransactionObject and, only when the caller passed no transaction, finalizes t in
 * finally and in most cases aborts it on failure first; a caller that passes a transaction keeps
 * control of it. Save methods replace whole sets by deleting the existing rows for a key and then
 * inserting each list element in the same transaction. Calendar and wage-group saves also read the
 * previous rows and the position's employee id before deleting, then write an audit log entry
 * built from the difference; the calendar save also records a data-monitor update.
 */
#region

using System;

using System.Collections.Generic;
using System.Linq;

using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using Calmeria.Service.DataMonitor;

using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

using Triple = SupportLibrary.SupportLib.Triple<long, int, System.DateTime>;

#endregion

namespace Calmeria.Service.Ansatt
{
  public partial class AnsattService : AbstractService
  {
    #region Sletting av alle ...

    /// <summary>
    /// Deletes employee time data in the fromDate–toDate range from the deviation calendar history
    /// through _ansattSqlDb. It has no public wrapper, so callers in the assembly may pass their
    /// own transaction. With a null transaction this method owns t: it aborts t on any exception
    /// and finalizes it in finally. With a caller's transaction it does neither and only rethrows.
    /// </summary>
    internal void DeleteEmployeeTimeDataFromEmployeeDeviationCalendarHistory(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
    {
			Log.TraceEntry(new object[] { fromDate, toDate, transaction });

      // GetTransactionObject receives the caller's transaction, which may be null. The later null
      // checks on transaction, not anything about t, decide whether this method aborts and
      // finalizes t.
      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        _ansattSqlDb.DeleteEmployeeTimeDataFromEmployeeDeviationCalendarHistory(fromDate, toDate, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
        if (transaction == null)
        {
          // The catch block runs before finally, so an owned transaction is aborted first and
          // finalized afterwards. The bare throw rethrows the original exception with its stack
          // trace.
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
    ///   Slette register for ansatt tidsdata i en gitt datoperiode
    /// </summary>
    /// <param name="fromDate"></param>
    /// <param name="toDate"></param>
    /// <exception cref="DbSqlException">Oppstår en databasefeil kastes denne</exception>
    public void SlettAnsattTidsDataAnsattAvvikKalender(DateTime fromDate, DateTime toDate)
    {
      // Passing null makes the overload create and finalize its own transaction, so this delete
      // runs as a unit of its own.
      SlettAnsattTidsDataAnsattAvvikKalender(fromDate, toDate, null);
    }

    /// <summary>
    ///   Slette register for ansatt tidsdata i en gitt datoperiode
    /// </summary>
    /// <param name="fromDate"></param>
    /// <param name="toDate"></param>
    /// <param name="transaction"></param>
    /// <exception cref="DbSqlException">Oppstår en databasefeil kastes denne</exception>
    internal void SlettAnsattTidsDataAnsattAvvikKalender(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
		{
			// Follows the same ownership rule: the range delete joins the caller's transaction if
			// one is given. Otherwise t is created here, aborted on failure and finalized in
			// finally.
			Log.TraceEntry(new object[] { fromDate, toDate, transaction });
			var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        _ansattSqlDb.SlettAnsattTidsDataAnsattAvvikKalender(fromDate, toDate, t);
      }
      catch (Exception ex)
      {
        if (transaction == null)
        {
          t.Abort();
        }
        Log.TraceCatch(ex);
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
    ///   Slette register for ansatt tidsdata i en gitt datoperiode
    /// </summary>
    /// <param name="fromDate"></param>
    /// <param name="toDate"></param>
    /// <exception cref="DbSqlException">Oppstår en databasefeil kastes denne</exception>
    public void SlettAnsattTidsDataAnsattAvvik(DateTime fromDate, DateTime toDate)
    {
      SlettAnsattTidsDataAnsattAvvik(fromDate, toDate, null);
    }

    /// <summary>
    ///   Slette register for ansatt tidsdata i en gitt datoperiode
    /// </summary>
    /// <param name="fromDate"></param>
    /// <param name="toDate"></param>
    /// <param name="transaction"></param>
    /// <exception cref="DbSqlException">Oppstår en databasefeil kastes denne</exception>
    internal void SlettAnsattTidsDataAnsattAvvik(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
    {
			Log.TraceEntry(new object[] { fromDate, toDate, transaction });
			var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        // The service name SlettAnsattTidsDataAnsattAvvik maps to the data-layer method
        // DeletePositionTimeDataDeviationsInDateRange, not to a method of the same name.
        _ansattSqlDb.DeletePositionTimeDataDeviationsInDateRange(fromDate, toDate, t);
      }
      catch (Exception ex)
      {
        if (transaction == null)
        {
          t.Abort();
        }
        Log.TraceCatch(ex);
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
    ///   Slette register for ansatt tidsdata i en gitt datoperiode
    /// </summary>
    /// <param name="fromDate"></param>
    /// <param name="toDate"></param>
    /// <exception cref="DbSqlException">Oppstår en databasefeil kastes denne</exception>
    public void SlettAnsattTidsDataAdgangStemplinger(DateTime fromDate, DateTime toDate)
    {
      SlettAnsattTidsDataAdgangStemplinger(fromDate, toDate, null);
    }

    /// <summary>
    ///   Slette register for ansatt tidsdata i en gitt datoperiode
    /// </summary>
    /// <param name="fromDate"></param>
    /// <param name="toDate"></param>
    /// <param name="transaction"></param>
    /// <exception cref="DbSqlException">Oppstår en databasefeil kastes denne</exception>
    internal void SlettAnsattTidsDataAdgangStemplinger(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
    {
			Log.TraceEntry(new object[] { fromDate, toDate, transaction });
			var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        // Deletes the access stamping time data for the date range within t. Error handling and
        // ownership are the same as in the other range deletes above.
        _ansattSqlDb.SlettAnsattTidsDataAdgangStemplinger(fromDate, toDate, t);
      }
      catch (Exception ex)
      {
        if (transaction == null)
        {
          t.Abort();
        }
        Log.TraceCatch(ex);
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

    #region ListAnsattKSted
    /// <summary>
    /// Hent listen over AnsattKsted for gitt ansatt, og alle endringer etter det
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <returns></returns>
    public RelationCargoList<AnsattKstedCargo> ListAnsattKSted(long ansattNr)
    {
      return ListAnsattKSted(ansattNr, null);
    }

    /// <summary>
    /// Hent listen over standard kostnadssteder for alle stillinger
    /// </summary>
    /// <returns></returns>
    public Dictionary<long, List<AnsattKstedCargo>> ListAllPositionsDefaultCostCenters()
    {
      // Runs with its own transaction, because the overload receives null.
      return ListAllPositionsDefaultCostCenters(null);
    }

    /// <summary>
    /// Hent listen over standard kostnadssteder for alle stillinger
    /// </summary>
    /// <param name="transaction"></param>
    /// <returns></returns>
    internal Dictionary<long, List<AnsattKstedCargo>> ListAllPositionsDefaultCostCenters(ITransactionHelper transaction)
    {
      // Returns the data layer's dictionary unchanged: a long key mapped to a list of
      // AnsattKstedCargo. The exit trace and the return sit inside try, and finally still
      // finalizes an owned transaction after the value has been produced.
      Log.TraceEntry(new object[] {transaction});

      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        var data = _ansattSqlDb.ListAllPositionsDefaultCostCenters(t);
        Log.TraceExit(data);
        return data;
      }
      catch (Exception ex)
      {
        Log.TraceCatch("Failure listing all positions cost center assignments", ex);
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
    /// This method is static, so it builds a new AnsattSqlDB on each call instead of using the
    /// _ansattSqlDb field that the instance methods share. It can therefore be called without an
    /// AnsattService instance.
    /// </summary>
    internal static RelationCargoList<AnsattKstedCargo> ListAnsattKSted(long ansattNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(ansattNr, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      RelationCargoList<AnsattKstedCargo> liste;
      try
      {
        // liste is assigned only here. When the call throws, the catch rethrows, so the TraceExit
        // and return below are reached only with a value from the data layer.
        liste = new AnsattSqlDB().ListAnsattKSted(ansattNr, t);
      }
      catch (Exception e)
      {
        Log.TraceCatch("En feil oppsto ved henting av AnsattKsted", e);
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
      Log.TraceExit(liste);
      return liste;
    }


    /// <summary>
    /// Hent liste over Fritekst for gitt stilling, og alle endringer etter det
    /// </summary>
    /// <param name="employeeId"></param>
    /// <returns></returns>
    public RelationValueList<int, string, string> ListAnsattFritekst(int employeeId)
    {
      return ListAnsattFritekst(employeeId, null);
    }

    /// <summary>
    /// Also static, with a new AnsattSqlDB per call. It returns an int/string/string relation list
    /// for employeeId, and t is owned here only when transaction is null.
    /// </summary>
    internal static RelationValueList<int, string, string> ListAnsattFritekst(int employeeId, ITransactionHelper transaction)
    {
      Log.TraceEntry(employeeId, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      RelationValueList<int, string, string> liste;
      try
      {
        liste = new AnsattSqlDB().ListAnsattFritekst(employeeId, t);
      }
      catch (Exception e)
      {
        Log.TraceCatch("En feil oppsto ved henting av Grunndata", e);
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
      Log.TraceExit(liste);
      return liste;
    }
    #endregion

    #region Stillings grupper - ListPositionSubGroups / SaveEmployeePositionSubGroupsSelection
    public RelationValueList<long, int, int> ListPositionSubGroups(long positionId)
	  {
			// Passes null, so the read runs in a transaction of its own.
			return ListPositionSubGroups(positionId, null);
		}

    /// <summary>
    /// Reads the position's subgroup rows as long/int/int triples. This is the same shape
    /// SaveEmployeePositionSubGroupsSelection accepts, so a list read here can be edited and passed
    /// back.
    /// </summary>
    internal static RelationValueList<long, int, int> ListPositionSubGroups(long positionId, ITransactionHelper transaction)
    {
      Log.TraceEntry(positionId, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      RelationValueList<long, int, int> result;
      try
      {
        result = new AnsattSqlDB().ListPositionSubGroups(positionId, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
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
      Log.TraceExit(result);
      return result;
    }

    public void SaveEmployeePositionSubGroupsSelection(long positionId, 
                                                       RelationValueList<long, int, int> subGroupsList)
    {
      SaveEmployeePositionSubGroupsSelection(positionId, subGroupsList, null);
    }

    /// <summary>
    /// Replaces the position's subgroup selection. All existing rows for positionId are deleted
    /// first, then each triple is inserted, all in t. An owned transaction is aborted if the delete
    /// or any insert throws.
    /// </summary>
    internal void SaveEmployeePositionSubGroupsSelection(long positionId, RelationValueList<long, int, int> subGroupsList, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] { positionId, subGroupsList, transaction });
      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        // The delete always runs, so a null or empty subGroupsList clears the selection and
        // inserts nothing.
        _ansattSqlDb.DeleteEmployeePositionSubGroupsSelection(positionId, t);
        if (subGroupsList != null)
          foreach (Triple<long, int, int> subGroup in subGroupsList)
          {
            // Only Second and Third of each triple are stored; the row's position comes from the
            // positionId argument. A triple whose First differs from positionId is still written
            // under positionId.
            _ansattSqlDb.SaveEmployeePositionSubGroupsSelection(positionId, subGroup.Second, subGroup.Third, t);
          }
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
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
    #region AnsattJobb

    /// <summary>
    ///   Hent liste av Ansatt jobb
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <returns></returns>
    public RelationCargoList<AnsattJobbCargo> ListAnsattJobb(long ansattNr)
    {
      return ListAnsattJobb(ansattNr, null);
    }

    /// <summary>
    ///   Hent liste av Ansatt jobb
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    internal static RelationCargoList<AnsattJobbCargo> ListAnsattJobb(long ansattNr, ITransactionHelper transaction)
    {
      // Static like the other list reads. A fresh AnsattSqlDB reads the job rows for ansattNr
      // within t.
      Log.TraceEntry(ansattNr, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      RelationCargoList<AnsattJobbCargo> liste;
      try
      {
        liste = new AnsattSqlDB().ListAnsattJobb(ansattNr, t);
      }
      catch (Exception e)
      {
        Log.TraceCatch("En feil oppsto ved henting av Ansatt", e);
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
      Log.TraceExit(liste);
      return liste;
    }

    /// <summary>
    ///   Lagre liste av Ansatt jobb
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <param name="liste"></param>
    public void LagreAnsattJobb(long ansattNr, RelationCargoList<AnsattJobbCargo> liste)
    {
      LagreAnsattJobb(ansattNr, liste, null);
    }

    /// <summary>
    ///   Lagre liste av Ansatt jobb
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <param name="liste"></param>
    /// <param name="transaction"></param>
    internal static void LagreAnsattJobb(long ansattNr, RelationCargoList<AnsattJobbCargo> liste, ITransactionHelper transaction)
    {
      // Replaces every job row of ansattNr with the contents of liste. SlettAnsattJobb removes the
      // rows, then SaveNewAnsattJobb inserts each cargo in list order through the same sqlDb and
      // t. ansattNr is used only for the delete.
      Log.TraceEntry(ansattNr, liste, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        AnsattSqlDB sqlDb = new AnsattSqlDB();
        sqlDb.SlettAnsattJobb(ansattNr, t);
        // An empty liste leaves the employee with no job rows. A null liste throws here after the
        // delete has already run in t; with an owned transaction the catch then aborts it.
        foreach (AnsattJobbCargo jobb in liste)
        {
          sqlDb.SaveNewAnsattJobb(jobb, t);
        }
      }
      catch (Exception e)
      {
        Log.TraceCatch("En feil oppsto ved lagring av Ansatt", e);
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

    public void SaveNewAnsattJobb(AnsattJobbCargo jobCargo)
    {
      SaveNewAnsattJobb(jobCargo, null);
    }

    /// <summary>
    /// Inserts a single job without deleting anything, unlike LagreAnsattJobb. TraceExit sits
    /// inside try, so a failed insert leaves only the catch trace.
    /// </summary>
    internal void SaveNewAnsattJobb(AnsattJobbCargo jobCargo, ITransactionHelper transaction)
    {
    Log.TraceEntry(new object[] {jobCargo, transaction});

    var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        _ansattSqlDb.SaveNewAnsattJobb(jobCargo, t);
        Log.TraceExit();
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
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

    public void SaveNewAnsattTillegg(AnsattTilleggCargo extraCargo)
    {
      SaveNewAnsattTillegg(extraCargo, null);
    }

    /// <summary>
    /// Adds one supplement row through the shared _ansattSqlDb and removes nothing, unlike
    /// LagreAnsattTillegg.
    /// </summary>
    internal void SaveNewAnsattTillegg(AnsattTilleggCargo extraCargo, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] { extraCargo, transaction });
      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        _ansattSqlDb.SaveNewAnsattTillegg(extraCargo, t);
        Log.TraceExit();
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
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

    public void UpdatePositionExtraPositionAndDates(long newPositionId, DateTime newFromDate, DateTime newToDate, long sequenceNr)
    {
      UpdatePositionExtraPositionAndDates(newPositionId, newFromDate, newToDate, sequenceNr, null);
    }

    /// <summary>
    /// Passes the new position id, the new date range and sequenceNr straight to the data layer
    /// within t. No ordering of newFromDate and newToDate is checked here.
    /// </summary>
    internal void UpdatePositionExtraPositionAndDates(long newPositionId, DateTime newFromDate, DateTime newToDate, long sequenceNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] { newPositionId, newFromDate, newToDate, sequenceNr, transaction });
      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        _ansattSqlDb.UpdatePositionExtraPositionAndDates(newPositionId, newFromDate, newToDate, sequenceNr, t);
        Log.TraceExit();
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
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

    public void UpdateAnsattJobbWithNewFromToDateAndPositionId(AnsattJobbCargo cargo, DateTime newFromDate, DateTime newToDate, long newPositionId)
    {
      UpdateAnsattJobbWithNewFromToDateAndPositionId(cargo, newFromDate, newToDate, newPositionId, null);
    }

    /// <summary>
    /// Hands cargo, the new from and to dates and the new position id to the data layer under t.
    /// None of the values are validated in this method.
    /// </summary>
    internal void UpdateAnsattJobbWithNewFromToDateAndPositionId(AnsattJobbCargo cargo, DateTime newFromDate, DateTime newToDate, long newPositionId, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[]{ cargo, transaction, newFromDate, newToDate, newPositionId});
      var t = DataHelper.GetTransactionObject(transaction);

      try
      {
        _ansattSqlDb.UpdateAnsattJobbWithNewFromToDateAndPositionId(cargo, newFromDate, newToDate, newPositionId, t);
        Log.TraceExit();
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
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
    #endregion
    #region AnsattTillegg

    /// <summary>
    ///   Hent liste av Ansatt Tillegg
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <returns></returns>
    public RelationCargoList<AnsattTilleggCargo> ListAnsattTillegg(long ansattNr)
    {
      return ListAnsattTillegg(ansattNr, null);
    }

    /// <summary>
    ///   Hent liste av Ansatt Tillegg
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    internal static RelationCargoList<AnsattTilleggCargo> ListAnsattTillegg(long ansattNr, ITransactionHelper transaction)
    {
      // This read has try and finally but no catch. An owned transaction is finalized whether or
      // not the read succeeds, and data-layer exceptions propagate as they are.
      Log.TraceEntry(ansattNr, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      RelationCargoList<AnsattTilleggCargo> liste;
      try
      {
        liste = new AnsattSqlDB().ListAnsattTillegg(ansattNr, t);
      }
      finally
      {
        if (transaction == null)
        {
          t.FinalizeTransaction();
        }
      }
      Log.TraceExit(liste);
      return liste;
    }

    public void SlettAnsattTilleggForAnsatt(long ansattNr)
    {
      SlettAnsattTilleggForAnsatt(ansattNr, null);
    }

    /// <summary>
    /// Deletes every supplement row of ansattNr. The same data-layer call is the first step of
    /// LagreAnsattTillegg.
    /// </summary>
    internal void SlettAnsattTilleggForAnsatt(long ansattNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(ansattNr, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        _ansattSqlDb.SlettAnsattTilleggForAnsatt(ansattNr, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
        if (transaction == null)
        {
          t.Abort();
        }
        Log.TraceCatch(ex);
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
    ///   Lagre liste av Ansatt Tillegg
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <param name="liste"></param>
    public void LagreAnsattTillegg(long ansattNr, RelationCargoList<AnsattTilleggCargo> liste)
    {
      LagreAnsattTillegg(ansattNr, liste, null);
    }

    /// <summary>
    ///   Lagre liste av Ansatt Tillegg
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <param name="liste"></param>
    /// <param name="transaction"></param>
    internal static void LagreAnsattTillegg(long ansattNr, RelationCargoList<AnsattTilleggCargo> liste, ITransactionHelper transaction)
    {
      // Uses the same replace pattern as LagreAnsattJobb. All supplements of ansattNr are deleted,
      // then each cargo in liste is inserted with the same sqlDb and t, so the delete and every
      // insert share one transaction.
      Log.TraceEntry(ansattNr, liste, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        AnsattSqlDB sqlDb = new AnsattSqlDB();
        sqlDb.SlettAnsattTilleggForAnsatt(ansattNr, t);
        // An empty liste leaves the employee with no supplements. A null liste throws after the
        // delete and, when t is owned, leads to an abort.
        foreach (AnsattTilleggCargo extra in liste)
        {
          sqlDb.SaveNewAnsattTillegg(extra, t);
        }
      }
      catch (Exception e)
      {
        Log.TraceCatch("En feil oppsto ved lagring av Ansatt", e);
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

    #region AnsattKalender

    public void LagreAnsattKalender(RelationValueList<long, int, DateTime> liste)
    {
      // Saves with an own transaction, because the overload receives null.
      LagreAnsattKalender(liste, null);
    }
	 
	 	
    /// <summary>
    ///   Lagrer liste av AnsattKalendere
    /// </summary>
    /// <param name="liste">Liste som inneholder alle endringer i AnsattKalendere</param>
    /// <param name="transaction"></param>
    /// <exception cref="ApplicationException">Generell feil som ikke kan håndteres av andre metoder.</exception>
    /// <exception cref="DbSqlException">Databasefeil som har skjedd eller transaksjonsobjektet er ugyldig.</exception>
    internal static void LagreAnsattKalender(RelationValueList<long, int, DateTime> liste, ITransactionHelper transaction)
    {
      Log.TraceEntry(liste, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        // The save is skipped only when the list is both new and empty. IsNew true with Count 0
        // does nothing. IsNew false with Count 0 deletes every calendar row of liste.ID and
        // inserts none, which clears an existing assignment set.
        if(!liste.IsNew || liste.Count > 0)
        {
          // The previous rows are read before SlettAnsattKalender, because the audit comparison
          // below needs the rows as they were and the delete removes them. The employee id is also
          // fetched in the same t.
          var initialAttachmentList = ListAnsattKalender(liste.ID, t);
          var employeeId = GetEmployeeIdForPosition(liste.ID, t);
          AnsattSqlDB sqlDb = new AnsattSqlDB();
          // Rows are deleted by liste.ID, but each new row is written with its own item.First. An
          // item whose First differs from liste.ID is stored under that value, while the audit
          // entry is keyed to liste.ID.
          sqlDb.SlettAnsattKalender(liste.ID, t);
          foreach(Triple item in liste)
          {
            // The triple's First, Second and Third go to the data layer in the order the audit
            // keys below name them: position id, calendar id, from date.
            sqlDb.NyAnsattKalender(item.First, item.Second, item.Third, t);
          }

          // Compares liste with the rows read before the delete. Each row logs its position,
          // calendar and from date.
          var auditLogData =
            liste.GetAuditChanges(AuditLogDataKey.CalendarAssignment, AuditLogDataKey.PositionId, 
                                  AuditLogDataKey.CalendarId, AuditLogDataKey.FromDate, initialAttachmentList);

          // When there are no differences, neither an audit entry nor a data-monitor update is
          // written. Saving an unchanged list therefore leaves both untouched, even though the
          // rows were deleted and reinserted.
          if(auditLogData.Any())
          {
            // The audit identity combines the position (liste.ID) with the employee id looked up
            // before the delete.
            AuditLogCargo cargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromPosition(liste.ID, employeeId),
                                                                      AuditEventType.EmployeeCalendarAssignment, 
                                                                      auditLogData);
            var auditLogService = new AuditLogService();
            auditLogService.SaveNewLogEntry(cargo, t);
            // The Calendar data-monitor update is saved in the same t as the rows and the audit
            // entry, and only when audit changes exist.
            DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.Calendar, t);
          }
        }
      }
      catch(Exception e)
      {
        Log.TraceCatch("En feil oppsto ved lagring av Ansatt", e);
        if(transaction == null)
        {
          t.Abort();
        }
        throw;
      }
      finally
      {
        if(transaction == null)
        {
          t.FinalizeTransaction();
        }
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Sletter kalendertilknytningene for posisjonen i databasen
    /// </summary>
    /// <param name="positionId">Posisjonen det er kalender for</param>
   public void DeletePositionsCalendarAssignments(long positionId)
   {
     DeletePositionsCalendarAssignments(positionId, null);
   }

    /// <summary>
    /// Sletter kalendertilknytningene for posisjonen i databasen,
    /// sender med en transaksjon hvis nødvendig
    /// </summary>
    /// <param name="positionId">Posisjonen det er kalender for</param>
    /// <param name="transaction">Transaksjonsobjektet som eventuelt skal brukes</param>
    internal void DeletePositionsCalendarAssignments(long positionId, ITransactionHelper transaction)
   {
     Log.TraceEntry(new object[] { positionId, transaction });
    
     var t = DataHelper.GetTransactionObject(transaction);
     try
     {
       // This path deletes the calendar rows directly. Unlike an existing empty list passed to
       // LagreAnsattKalender, it writes no audit entry and no data-monitor update.
       _ansattSqlDb.SlettAnsattKalender(positionId, t);
     }
     catch (Exception ex)
     {
       Log.TraceCatch("Failure deleting ansatt kalender entry for positionid", ex);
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

   public void LagreAnsattLonnsgruppe(RelationValueList<long, int, DateTime> liste)
    {
      // Runs the wage-group save in its own transaction.
      LagreAnsattLonnsgruppe(liste, null);
    }

    public void DeletePositionsWageGroup(long positionId)
    {
      DeletePositionsWageGroup(positionId, null);
    }

    internal void DeletePositionsWageGroup(long positionId, ITransactionHelper transaction)
    {
      Log.TraceEntry(new object[] { positionId, transaction });

      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        // When positionId is long.MinValue, every step is skipped: nothing is read, deleted or
        // logged, and the method returns without error.
        if (positionId != long.MinValue)
        {
          // The prior wage-group rows and the employee id are captured before
          // SlettAnsattLonnsgruppe removes the rows the audit must describe.
          var initialAttachmentList = ListAnsattLonnsgruppe(positionId, t);
          var employeeId = GetEmployeeIdForPosition(positionId, t);
          _ansattSqlDb.SlettAnsattLonnsgruppe(positionId, t);

          // A new empty list is compared with the prior rows, so the changes come from the old
          // rows against nothing. The entry below is saved without an Any() check, so it is
          // written even when the position had no wage groups.
          var auditLogData =
            new RelationValueList<long, int, DateTime>().GetAuditChanges(AuditLogDataKey.WagegroupAssignment, AuditLogDataKey.PositionId,
                                                                         AuditLogDataKey.WagegroupId, AuditLogDataKey.FromDate,
                                                                         initialAttachmentList);

          AuditLogCargo cargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromPosition(positionId, employeeId),
                                                                    AuditEventType.EmployeeWagegroupAssignment,
                                                                    auditLogData);
          var auditLogService = new AuditLogService();
          auditLogService.SaveNewLogEntry(cargo, t);          
        }
        // TraceExit is inside try, so it is logged on the skip path and the success path, but not
        // after a failure.
        Log.TraceExit();
      }
      catch (Exception ex)
      {
        Log.TraceCatch(string.Format("Failure deleting wage groups for positionid {0}", positionId), ex);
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
    ///   Lagrer liste av Ansatt lønnsgrupper
    /// </summary>
    /// <param name="liste">Liste som inneholder alle endringer i Ansatt lønnsgrupper</param>
    /// <param name="transaction"></param>
    /// <exception cref="ApplicationException">Generell feil som ikke kan håndteres av andre metoder.</exception>
    /// <exception cref="DbSqlException">Databasefeil som har skjedd eller transaksjonsobjektet er ugyldig.</exception>
    internal static void LagreAnsattLonnsgruppe(RelationValueList<long, int, DateTime> liste, ITransactionHelper transaction)
    {
      Log.TraceEntry(liste, transaction);

      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        // Same rule as the calendar save: only a new empty list is skipped. An existing empty list
        // deletes all wage-group rows of liste.ID and inserts none.
        if(!liste.IsNew || liste.Count > 0)
        {
          var initialAttachmentList = ListAnsattLonnsgruppe(liste.ID, t);
          var employeeId = GetEmployeeIdForPosition(liste.ID, t);
          AnsattSqlDB sqlDb = new AnsattSqlDB();
          sqlDb.SlettAnsattLonnsgruppe(liste.ID, t);
          // As for calendars, rows are deleted by liste.ID and inserted with each item's own
          // First. First, Second and Third match the position, wage-group and from-date audit
          // keys.
          foreach(Triple item in liste)
          {
            sqlDb.NyAnsattLonnsgruppe(item.First, item.Second, item.Third, t);
          }

          var auditLogData =
            liste.GetAuditChanges(AuditLogDataKey.WagegroupAssignment, AuditLogDataKey.PositionId, AuditLogDataKey.WagegroupId,
                                  AuditLogDataKey.FromDate, initialAttachmentList);

          // Unlike the calendar save, no data-monitor update is recorded for wage groups. Only the
          // audit entry is written, and only when there are changes.
          if(auditLogData.Any())
          {
            AuditLogCargo cargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromPosition(liste.ID, employeeId),
                                                                      AuditEventType.EmployeeWagegroupAssignment, auditLogData);
            var auditLogService = new AuditLogService();
            auditLogService.SaveNewLogEntry(cargo, t);
          }
        }
      }
      catch(Exception e)
      {
        Log.TraceCatch("En feil oppsto ved lagring av Ansatt", e);
        if(transaction == null)
        {
          t.Abort();
        }
        throw;
      }
      finally
      {
        if(transaction == null)
        {
          t.FinalizeTransaction();
        }
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Creates an EmployeeService on each call and passes the caller's t through. The lookup
    /// therefore runs in the same transaction as the save or delete that needs the employee id.
    /// </summary>
    private static int GetEmployeeIdForPosition(long positionId, ITransactionHelper t)
    {
      var employeeService = new EmployeeService();
      return employeeService.GetEmployeeIdFromPositionId(positionId, t);
    }


    #endregion

    #region Faste overtidskoder
    /// <summary>
    /// Hent listen over faste overtidskoder for gitt ansatt, og alle endringer etter det
    /// </summary>
    /// <param name="ansattNr"></param>
    /// <returns></returns>
    public RelationCargoList<FastOvertidsKodeCargo> ListFastOvertidskode(long ansattNr)
    {
      // Passes a null transaction to the overload that takes one, as the other public wrappers in
      // this class do.
      return ListFastOvertidskode(ansattNr, null);
    }
    #endregion
  }
}
