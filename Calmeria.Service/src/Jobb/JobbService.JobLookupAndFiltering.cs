/*
 * Looks up and creates jobs by their pfield values, and wraps the job data layer for employee,
 * pfield and filtered job queries. Most public methods pass a null transaction to an internal
 * overload. With a null transaction the overload opens its own through
 * DataHelper.GetTransactionObject, aborts it on an exception and finalizes it in the finally
 * block; a supplied transaction is never aborted or finalized here, so the caller owns it. The
 * find-or-create path runs its pfield searches and any job creation inside one
 * DataHelper.TransactionWrapper call, so the lookups and the insert share a transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess;
using Calmeria.Service.Grunndata;
using SupportLibrary.Configuration;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Jobb
{
  public partial class JobbService : AbstractService
  {
    /// <summary>
    /// Searches by single pfield levels only, with no project setup; creation depends on
    /// allowNewJobCreateIfNotExisting.
    /// </summary>
    [Log]
    internal long GetJobNrOrCreateJobByPFields(IPfeltFromCargo cargo, bool allowNewJobCreateIfNotExisting,
      ITransactionHelper transaction)
    {
      return GetJobNrOrCreateJobByPFields(cargo, allowNewJobCreateIfNotExisting, false, null, transaction);
    }

    /// <summary>
    /// Public entry for the project-setup search; it passes a null transaction, so the work does
    /// not join any caller's transaction.
    /// </summary>
    public long GetJobNrOrCreateJobByPFieldsUsingProjectSetup(IPfeltFromCargo cargo, bool allowNewJobCreateIfNotExisting,
      ProsjektOppsettCargo projectSetup)
    {
      return GetJobNrOrCreateJobByPFieldsUsingProjectSetup(cargo, allowNewJobCreateIfNotExisting, projectSetup, null);
    }

    [Log]
    internal long GetJobNrOrCreateJobByPFieldsUsingProjectSetup(IPfeltFromCargo cargo, bool allowNewJobCreateIfNotExisting,
      ProsjektOppsettCargo projectSetup, ITransactionHelper transaction)
    {
      return GetJobNrOrCreateJobByPFields(cargo, allowNewJobCreateIfNotExisting, true, projectSetup, transaction);
    }

    /// <summary>
    /// Returns the number of the first job found, trying pfield levels 1 to 5 in order. If none
    /// matches and creation is allowed, it returns the number of a newly saved job; otherwise it
    /// returns 0.
    /// </summary>
    private long GetJobNrOrCreateJobByPFields(IPfeltFromCargo cargo, bool allowNewJobCreateIfNotExisting,
      bool useProjectSetup, ProsjektOppsettCargo projectSetup, ITransactionHelper transaction)
    {
      // Every lookup and the creation below use the t that TransactionWrapper passes in, never the
      // raw transaction argument.
      Func<ITransactionHelper, long> function = t =>
      {
        // Stays 0 when every pfield is empty or nothing matches, and 0 is what the caller gets
        // when creation is not allowed.
        long foundJobId = 0;

        // An empty or null level is skipped. For example, with Pfelt1 empty and Pfelt2 "200", the
        // first search is on level 2.
        if (!string.IsNullOrEmpty(cargo.Pfelt1))
        {
          Log.Info("Søker etter jobb med p-felt 1");
          foundJobId = FindJobFromPField(cargo.Pfelt1, PfeltTypeEnum.pfelt1);
        }

        // Each later level is tried only while Exists() reports no job yet, so the first level
        // that yields a job wins.
        if (!foundJobId.Exists() && !string.IsNullOrEmpty(cargo.Pfelt2))
        {
          Log.Info("Søker etter jobb med p-felt 2");
          foundJobId = FindJobFromPField(cargo.Pfelt2, PfeltTypeEnum.pfelt2);
        }

        if (!foundJobId.Exists() && !string.IsNullOrEmpty(cargo.Pfelt3))
        {
          Log.Info("Søker etter jobb med p-felt 3");
          foundJobId = FindJobFromPField(cargo.Pfelt3, PfeltTypeEnum.pfelt3);
        }

        if (!foundJobId.Exists() && !string.IsNullOrEmpty(cargo.Pfelt4))
        {
          Log.Info("Søker etter jobb med p-felt 4");
          foundJobId = FindJobFromPField(cargo.Pfelt4, PfeltTypeEnum.pfelt4);
        }

        if (!foundJobId.Exists() && !string.IsNullOrEmpty(cargo.Pfelt5))
        {
          Log.Info("Søker etter jobb med p-felt 5");
          foundJobId = FindJobFromPField(cargo.Pfelt5, PfeltTypeEnum.pfelt5);
        }

        //No job found with pField, create new.
        if (!foundJobId.Exists() && allowNewJobCreateIfNotExisting)
        {
          // Also reached when all five pfields are empty, which creates a job whose pfield numbers
          // are all empty.
          Log.Info("Oppretter ny jobb");
          long newJobNr = GetNyJobb(cargo, t, useProjectSetup, projectSetup).Nr;
          Log.Debug($"Opprettet ny jobb med nr: {newJobNr}");
          return newJobNr;
        }

        Log.Info($"== foundJobId : {foundJobId}");
        return foundJobId;

        // Resolves one level to a job number, returning 0 when no job is found.
        long FindJobFromPField(string pfNavn, PfeltTypeEnum pfeltKategori)
        {
          // With a project setup, the job carrying exactly the cargo's pfield combination is tried
          // first. Only when that gives null does the search by this one level run.
          var jobCargo = (useProjectSetup ? ListJobsFromPfieldSetupOrDefaultToPfieldSearchWithinPfelt(projectSetup, cargo) : null) ??
                         GetJobFromPFieldName(pfNavn, pfeltKategori);
          Log.Info($"== jobCargo: {jobCargo}");
          return jobCargo != null ? jobCargo.Nr : 0;
        }

        // The first job whose pfield on the given level has this number; the other levels are
        // not compared.
        JobbCargo GetJobFromPFieldName(string pfNr, PfeltTypeEnum pfeltType)
        {
          // Builds a one-entry list for this level. It differs from the combination lookup only in
          // that list and the boolean flag passed.
          var jobs = ListJobberMedPfeltListe(new PfeltNrOgVerdiListe { { pfeltType, pfNr } }, false, t);
          return jobs.Count > 0 ? HentJobb(jobs.First().Key, t) : null;
        }

        // With a project setup a job is the one carrying exactly the cargo's pfields, the
        // combination GetNyJobb saves when it creates one (levels left empty must be empty on the
        // job too). Null when there is none, so the caller falls back to the search by one level.
        JobbCargo ListJobsFromPfieldSetupOrDefaultToPfieldSearchWithinPfelt(ProsjektOppsettCargo setup, IPfeltFromCargo pfields)
        {
          // Levels left empty are not added to the list, so the combination holds only the levels
          // that have values.
          var pfieldList = new PfeltNrOgVerdiListe();
          if (!string.IsNullOrEmpty(pfields.Pfelt1)) pfieldList.Add(PfeltTypeEnum.pfelt1, pfields.Pfelt1);
          if (!string.IsNullOrEmpty(pfields.Pfelt2)) pfieldList.Add(PfeltTypeEnum.pfelt2, pfields.Pfelt2);
          if (!string.IsNullOrEmpty(pfields.Pfelt3)) pfieldList.Add(PfeltTypeEnum.pfelt3, pfields.Pfelt3);
          if (!string.IsNullOrEmpty(pfields.Pfelt4)) pfieldList.Add(PfeltTypeEnum.pfelt4, pfields.Pfelt4);
          if (!string.IsNullOrEmpty(pfields.Pfelt5)) pfieldList.Add(PfeltTypeEnum.pfelt5, pfields.Pfelt5);
          var jobs = ListJobberMedPfeltListe(pfieldList, true, t);
          // When several jobs match, only the first key in the returned collection is loaded.
          return jobs.Count > 0 ? HentJobb(jobs.First().Key, t) : null;
        }
      };
      // The lambda's return value, the job number or 0, is what the method returns.
      return DataHelper.TransactionWrapper(transaction, function);
    }

    public long GetLastJobbNrForAnsatt(long ansattNr)
    {
      return GetLastJobbNrForAnsatt(ansattNr, null);
    }

    /// <summary>
    /// Returns whatever the SQL layer reports as this employee's last job number. It keeps the
    /// transaction pattern used across this class.
    /// </summary>
    internal long GetLastJobbNrForAnsatt(long ansattNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(ansattNr, transaction);
      var trans = DataHelper.GetTransactionObject(transaction);
      long result;
      try
      {
        result = new JobbSqlDB().GetLastJobbNrForAnsatt(ansattNr, trans);
      }
      catch (Exception ex)
      {
        Log.TraceCatch("An error occurred while returning last job for employee", ex);
        // Only a transaction created here is aborted. A caller's transaction is left for the
        // caller to handle, and the exception is rethrown either way.
        if (transaction == null)
          trans.Abort();
        throw;
      }
      finally
      {
        // Runs on success and on failure alike, and again touches only a transaction this method
        // opened.
        if (transaction == null)
          trans.FinalizeTransaction();
      }
      Log.TraceExit(result);
      return result;
    }

    public bool IsJobEndedForAllEmployees(long jobNr)
    {
      return IsJobEndedForAllEmployees(jobNr, null);
    }

    internal bool IsJobEndedForAllEmployees(long jobNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(jobNr, transaction);
      var t = DataHelper.GetTransactionObject(transaction);
      bool result;
      try
      {
        // The job counts as ended when the count of employees not finished on it is zero. Any
        // count above zero gives false.
        result = new JobbSqlDB().GetNrOfEmployeesNotFinishedOnJob(jobNr, t) == 0;
      }
      catch (Exception ex)
      {
        Log.TraceCatch("An error occurred while controling if job is ended in ansatt_dat_jobb", ex);
        if (transaction == null)
          t.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          t.FinalizeTransaction();
      }
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Builds a new job with a generated number, an empty name and the cargo's five pfield numbers,
    /// then saves it in the given transaction.
    /// </summary>
    private JobbCargo GetNyJobb(IPfeltFromCargo cargo, ITransactionHelper t, bool useProjectSetup = false,
      ProsjektOppsettCargo projectSetup = null)
    {
      // The two modes differ only in these flags: with a project setup, Status is 0 and
      // KortUtskrevet is true; without one, Status is -1 and KortUtskrevet is false.
      var cargoJ = new JobbCargo { Nr = GenererJobbNr(), Navn = "", Pfelt1Nr = cargo.Pfelt1, Pfelt2Nr = cargo.Pfelt2, Pfelt3Nr = cargo.Pfelt3, Pfelt4Nr = cargo.Pfelt4, Pfelt5Nr = cargo.Pfelt5, Status = useProjectSetup ? 0 : -1, KortUtskrevet = useProjectSetup};
      // The setup flag and the setup itself go on to SaveJob unchanged.
      SaveJob(cargoJ, t, useProjectSetup, projectSetup);
      return cargoJ;
    }

    public List<JobbCargo> ListJobsByJobNrs(List<long> jobbNrListe)
    {
      return ListJobsByJobNrs(jobbNrListe, null);
    }

    /// <summary>
    /// Returns the SQL layer's list of jobs for the given numbers, using the owned-transaction
    /// pattern.
    /// </summary>
    internal List<JobbCargo> ListJobsByJobNrs(IEnumerable<long> jobbNrListe, ITransactionHelper transaction)
    {
      Log.TraceEntry(jobbNrListe, transaction);
      var t = DataHelper.GetTransactionObject(transaction);
      List<JobbCargo> result;
      try
      {
        result = new JobbSqlDB().ListJobsByJobNrs(jobbNrListe, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
        if (transaction == null)
          t.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          t.FinalizeTransaction();
      }
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Passes the pfield list to the SQL layer and returns its result, using the same transaction
    /// handling.
    /// </summary>
    internal IEnumerable<PfeltCargo> HentPfeltListe(IEnumerable<PfeltCargo> pfeltListe, ITransactionHelper transaction)
    {
      Log.TraceEntry(pfeltListe, transaction);
      var t = DataHelper.GetTransactionObject(transaction);
      IEnumerable<PfeltCargo> result;
      try
      {
        result = new JobbSqlDB().HentPfeltListe(pfeltListe, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
        if (transaction == null)
          t.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          t.FinalizeTransaction();
      }
      Log.TraceExit(result);
      return result;
    }

    public PfeltCargo HentPfelt(PfeltTypeEnum type, string pfeltNr)
    {
      return HentPfelt(type, pfeltNr, null);
    }

    /// <summary>
    /// Loads one pfield by its level and number.
    /// </summary>
    internal PfeltCargo HentPfelt(PfeltTypeEnum type, string pfeltNr, ITransactionHelper transaction)
    {
      Log.TraceEntry(type, pfeltNr, transaction);
      var t = DataHelper.GetTransactionObject(transaction);
      PfeltCargo result;
      try
      {
        result = new JobbSqlDB().HentPfelt(type, pfeltNr, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
        if (transaction == null)
          t.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          t.FinalizeTransaction();
      }
      Log.TraceExit(result);
      return result;
    }

    public void SavePfieldList(IEnumerable<PfeltCargo> pfieldList)
    {
      SavePfieldList(pfieldList, null);
    }

    /// <summary>
    /// Inserts new pfields and updates changed ones, either in one caller transaction or in one
    /// opened here.
    /// </summary>
    internal void SavePfieldList(IEnumerable<PfeltCargo> pfieldList, ITransactionHelper transaction)
    {
      Log.TraceEntry(new {pfieldList, transaction});
      var t = DataHelper.GetTransactionObject(transaction);
      try
      {
        // The sequence is enumerated only once, here, before it is sorted.
        var pfList = pfieldList.ToList();


        var newPfields = new Dictionary<PfeltTypeEnum, List<PfeltCargo>>();
        var updatedPfields = new List<PfeltCargo>();
        
        // A pfield marked new goes to the insert groups even if it is also marked changed. A
        // pfield that is neither new nor changed is ignored.
        pfList.ForEach(x =>
        {
          if (x.IsNew)
          {
            // Groups new pfields by level so that each level needs one insert call.
            if (!newPfields.ContainsKey(x.Type))
              newPfields[x.Type] = new List<PfeltCargo>();
            newPfields[x.Type].Add(x);
            return;
          }

          if (x.IsChanged)
            updatedPfields.Add(x);
        });

        // Inserts all groups before any update runs. For example, three new level-1 pfields, one
        // new level-2 pfield and one changed pfield make two insert calls and then one update.
        foreach (var newPfGroup in newPfields)
          _jobbSqlDb.AddPfieldList(newPfGroup.Key, newPfGroup.Value, t);

        foreach (var updatedPf in updatedPfields)
          _jobbSqlDb.UpdatePField(updatedPf, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
        if (transaction == null)
          t.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          t.FinalizeTransaction();
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Wraps the single position id in a list and delegates with a null transaction.
    /// </summary>
    public List<JobbCargo> GetFilteredJobsForPosition(long positionId, string[] searchStrings, bool jobNavnSearch,
      bool jobNrSearch, bool pfelt1NavnSearch, bool pfelt1NrSearch, bool pfelt2NavnSearch, bool pfelt2NrSearch,
      bool pfelt3NavnSearch, bool pfelt3NrSearch, bool pfelt4NavnSearch, bool pfelt4NrSearch, bool pfelt5NavnSearch,
      bool pfelt5NrSearch, bool hideInactivePfields)
    {
      return GetFilteredJobsForPositionsInList(new List<long> { positionId }, searchStrings,
        jobNavnSearch, jobNrSearch, pfelt1NavnSearch, pfelt1NrSearch, pfelt2NavnSearch, pfelt2NrSearch,
        pfelt3NavnSearch, pfelt3NrSearch, pfelt4NavnSearch, pfelt4NrSearch, pfelt5NavnSearch,
        pfelt5NrSearch, hideInactivePfields, null);
    }

    public List<JobbCargo> GetFilteredJobsForPositionsInList(List<long> positionIds,
      string[] searchStrings, bool jobNavnSearch, bool jobNrSearch, bool pfelt1NavnSearch, bool pfelt1NrSearch,
      bool pfelt2NavnSearch, bool pfelt2NrSearch, bool pfelt3NavnSearch, bool pfelt3NrSearch, bool pfelt4NavnSearch,
      bool pfelt4NrSearch, bool pfelt5NavnSearch, bool pfelt5NrSearch, bool hideInactivePfields)
    {
      return GetFilteredJobsForPositionsInList(positionIds, searchStrings, jobNavnSearch, jobNrSearch, pfelt1NavnSearch,
        pfelt1NrSearch, pfelt2NavnSearch, pfelt2NrSearch, pfelt3NavnSearch, pfelt3NrSearch, pfelt4NavnSearch,
        pfelt4NrSearch, pfelt5NavnSearch, pfelt5NrSearch, hideInactivePfields, null);
    }

    [Log]
    internal List<JobbCargo> GetFilteredJobsForPositionsInList(List<long> positionIds,
      string[] searchStrings, bool jobNavnSearch, bool jobNrSearch, bool pfelt1NavnSearch, bool pfelt1NrSearch,
      bool pfelt2NavnSearch, bool pfelt2NrSearch, bool pfelt3NavnSearch, bool pfelt3NrSearch, bool pfelt4NavnSearch,
      bool pfelt4NrSearch, bool pfelt5NavnSearch, bool pfelt5NrSearch, bool hideInactivePfields,
      ITransactionHelper transaction)
    {
      // Reads the skjul_ferdig_jobb system value with the caller's transaction, which may be null.
      var positionPfeltOppsett = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.skjul_ferdig_jobb, transaction);
      // True only when the value equals the integer of wtSystemSvar.Ja, formatted with the
      // invariant culture. A null or any other value gives false.
      var stillingpaverkerPfeltOppsett = positionPfeltOppsett != null && positionPfeltOppsett == ((int)wtSystemSvar.Ja).ToString(CultureInfo.InvariantCulture);

      // No pfield filter is passed here (null). The global full-text setting is passed separately
      // from the flag computed above.
      return _jobbSqlDb.GetFilteredJobsList(searchStrings, jobNavnSearch, jobNrSearch, pfelt1NavnSearch, pfelt1NrSearch,
        pfelt2NavnSearch, pfelt2NrSearch, pfelt3NavnSearch, pfelt3NrSearch, pfelt4NavnSearch, pfelt4NrSearch, pfelt5NavnSearch,
        pfelt5NrSearch, stillingpaverkerPfeltOppsett, null, hideInactivePfields, transaction, Settings.FullTextSearchEnabled);
    }

    public List<JobbCargo> GetFilteredJobsForManagingUser(string username, string[] searchStrings, bool jobNavnSearch,
      bool jobNrSearch, bool pfelt1NavnSearch, bool pfelt1NrSearch, bool pfelt2NavnSearch, bool pfelt2NrSearch,
      bool pfelt3NavnSearch, bool pfelt3NrSearch, bool pfelt4NavnSearch, bool pfelt4NrSearch, bool pfelt5NavnSearch,
      bool pfelt5NrSearch)
    {
      return GetFilteredJobsForManagingUser(username, searchStrings, jobNavnSearch, jobNrSearch, pfelt1NavnSearch,
        pfelt1NrSearch, pfelt2NavnSearch, pfelt2NrSearch, pfelt3NavnSearch, pfelt3NrSearch, pfelt4NavnSearch,
        pfelt4NrSearch, pfelt5NavnSearch, pfelt5NrSearch, null);
    }

    /// <summary>
    /// Limits the search to the pfield setup that the user service lists for this user, and always
    /// passes false for hiding inactive pfields.
    /// </summary>
    internal List<JobbCargo> GetFilteredJobsForManagingUser(string username, string[] searchStrings, bool jobNavnSearch,
      bool jobNrSearch, bool pfelt1NavnSearch, bool pfelt1NrSearch, bool pfelt2NavnSearch, bool pfelt2NrSearch,
      bool pfelt3NavnSearch, bool pfelt3NrSearch, bool pfelt4NavnSearch, bool pfelt4NrSearch, bool pfelt5NavnSearch,
      bool pfelt5NrSearch, ITransactionHelper transaction)
    {
      Log.TraceEntry(username, searchStrings, jobNavnSearch, jobNrSearch, pfelt1NavnSearch,
        pfelt1NrSearch, pfelt2NavnSearch, pfelt2NrSearch, pfelt3NavnSearch, pfelt3NrSearch, pfelt4NavnSearch,
        pfelt4NrSearch, pfelt5NavnSearch, pfelt5NrSearch, transaction);
      var t = DataHelper.GetTransactionObject(transaction);
      List<JobbCargo> result;
      try
      {
        // Reads the user's pfield setup in the same transaction the search then uses.
        var pfieldFilters =
          _brukerService.ListPfeltOppsettForBruker(username, t);

        result = GetFilteredJobsFromPfieldFilters(pfieldFilters, searchStrings, jobNavnSearch, jobNrSearch,
          pfelt1NavnSearch, pfelt1NrSearch, pfelt2NavnSearch, pfelt2NrSearch, pfelt3NavnSearch, pfelt3NrSearch,
          pfelt4NavnSearch, pfelt4NrSearch, pfelt5NavnSearch, pfelt5NrSearch, false, t);
      }
      catch
      {
        // No exception is logged in this catch. It only aborts a transaction it owns and rethrows.
        if (transaction == null)
          t.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          t.FinalizeTransaction();
      }
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Like the position search, but it passes the given pfield filters to the SQL query.
    /// </summary>
    private List<JobbCargo> GetFilteredJobsFromPfieldFilters(StringIdOgStringListe pfieldFilters, string[] searchStrings,
      bool jobNavnSearch, bool jobNrSearch, bool pfelt1NavnSearch, bool pfelt1NrSearch, bool pfelt2NavnSearch,
      bool pfelt2NrSearch, bool pfelt3NavnSearch, bool pfelt3NrSearch, bool pfelt4NavnSearch, bool pfelt4NrSearch,
      bool pfelt5NavnSearch, bool pfelt5NrSearch, bool hideInactivePfields, ITransactionHelper transaction)
    {
      
      var stillingsPaverker = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.skjul_ferdig_jobb, transaction);
      var fullText = false;
      // Set only when the skjul_ferdig_jobb value equals the integer of wtSystemSvar.Ja in
      // invariant form. It fills the same argument position as the flag in the position search.
      if (stillingsPaverker != null && stillingsPaverker == ((int)wtSystemSvar.Ja).ToString(CultureInfo.InvariantCulture)) 
        fullText = true;

      return _jobbSqlDb.GetFilteredJobsList(searchStrings, jobNavnSearch, jobNrSearch, pfelt1NavnSearch, pfelt1NrSearch,
        pfelt2NavnSearch, pfelt2NrSearch, pfelt3NavnSearch, pfelt3NrSearch, pfelt4NavnSearch, pfelt4NrSearch, pfelt5NavnSearch,
        pfelt5NrSearch, fullText, pfieldFilters, hideInactivePfields, transaction, Settings.FullTextSearchEnabled);
    }

    public void CheckPfieldActive(IPfeltFromCargo pFields)
    {
      CheckPfieldActive(pFields, null);
    }

    /// <summary>
    /// Checks the given pfields in level order and throws OperationNotAllowedException when a
    /// checked one is inactive.
    /// </summary>
    private void CheckPfieldActive(IPfeltFromCargo pFields,
      ITransactionHelper transaction)
    {
      Log.TraceEntry(pFields, transaction);
      DataHelper.TransactionWrapper(transaction, t =>
      {
        // pf keeps the last pfield loaded. An empty level leaves it unchanged, and a level with no
        // stored pfield sets it to null.
        PfeltCargo pf = null;
        if (!string.IsNullOrEmpty(pFields.Pfelt1))
        {
            pf = HentPfelt(PfeltTypeEnum.pfelt1, pFields.Pfelt1, t);
        }
        // Later levels are loaded only while the pfield last loaded is missing or active. For
        // example, if level 1 is active and level 2 is inactive, levels 3 to 5 are not read and
        // the exception names level 2.
        if (pf == null || pf.Aktivt)
        {
          if (!string.IsNullOrEmpty(pFields.Pfelt2))
            pf = HentPfelt(PfeltTypeEnum.pfelt2, pFields.Pfelt2, t);
        }
        if (pf == null || pf.Aktivt)
        {
          if (!string.IsNullOrEmpty(pFields.Pfelt3))
            pf = HentPfelt(PfeltTypeEnum.pfelt3, pFields.Pfelt3, t);
        }
        if (pf == null || pf.Aktivt)
        {
          if (!string.IsNullOrEmpty(pFields.Pfelt4))
            pf = HentPfelt(PfeltTypeEnum.pfelt4, pFields.Pfelt4, t);
        }
        if (pf == null || pf.Aktivt)
        {
          if (!string.IsNullOrEmpty(pFields.Pfelt5))
            pf = HentPfelt(PfeltTypeEnum.pfelt5, pFields.Pfelt5, t);
        }

        // A pfield number with no stored pfield does not cause an error here. Only a loaded,
        // inactive pfield does.
        if (pf != null && !pf.Aktivt)
          throw new OperationNotAllowedException(string.Format("Inactive pField found: {0}", pf));
      });
    }

    public List<PfeltCargo> ListPfields(PfeltTypeEnum type)
    {
      return ListPfields(type, null);
    }

    /// <summary>
    /// Lists the pfields of one level through the SQL layer, using the owned-transaction pattern.
    /// </summary>
    internal List<PfeltCargo> ListPfields(PfeltTypeEnum type, ITransactionHelper transaction)
    {
      Log.TraceEntry(new { type, transaction });
      var t = DataHelper.GetTransactionObject(transaction);
      List<PfeltCargo> res;
      try
      {
        res = _jobbSqlDb.ListPfields(type, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);

        if (transaction == null)
          t.Abort();

        throw;
      }
      finally
      {
        if (transaction == null)
          t.FinalizeTransaction();
      }

      Log.TraceExit(res);
      return res;
    }

    public List<JobNrAndName> ListJobsUserIsResponsibleFor(int employeeIdResponsible)
    {
      return ListJobsUserIsResponsibleFor(employeeIdResponsible, null);
    }

    /// <summary>
    /// Returns the SQL layer's job numbers and names for the jobs this employee is responsible for.
    /// </summary>
    internal List<JobNrAndName> ListJobsUserIsResponsibleFor(int employeeIdResponsible,
      ITransactionHelper transaction)
    {
      Log.TraceEntry(employeeIdResponsible, transaction);
      var t = DataHelper.GetTransactionObject(transaction);
      List<JobNrAndName> result;
      try
      {
        result = _jobbSqlDb.ListJobsUserIsResponsibleFor(employeeIdResponsible, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
        if (transaction == null)
          t.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          t.FinalizeTransaction();
      }
      Log.TraceExit(result);
      return result;
    }

    public List<JobNrAndName> ListJobsUserIsResponsibleForThatHaveResultsInPeriod(int employeeIdResponsible, DateTime start, DateTime end)
    {
      return ListJobsUserIsResponsibleForThatHaveResultsInPeriod(employeeIdResponsible, start, end, null);
    }

    internal List<JobNrAndName> ListJobsUserIsResponsibleForThatHaveResultsInPeriod(int employeeIdResponsible, DateTime start, DateTime end,
      ITransactionHelper transaction)
    {
      // Only the employee id and the transaction are traced; the period bounds are not logged.
      Log.TraceEntry(employeeIdResponsible, transaction);
      var t = DataHelper.GetTransactionObject(transaction);
      List<JobNrAndName> result;
      try
      {
        // The start and end dates go to the SQL layer unchanged, so how the period bounds are
        // compared is decided there.
        result = _jobbSqlDb.ListJobsUserIsResponsibleForThatHaveResultsInPeriod(employeeIdResponsible, start, end, t);
      }
      catch (Exception ex)
      {
        Log.TraceCatch(ex);
        if (transaction == null)
          t.Abort();
        throw;
      }
      finally
      {
        if (transaction == null)
          t.FinalizeTransaction();
      }
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// Delegates with a null transaction, so the overload manages its own transaction.
    /// </summary>
    public List<JobbTerminalCargo> ListJobbTerminal()
    {
      return ListJobbTerminal(null);
    }
  }
}
