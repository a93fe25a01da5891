/*
 * Turns each imported record into a job cargo and defers all saving to one transaction at the end
 * of the run. A record either starts a new job or reloads the single matching job from the
 * database, then the property setter registered for each of its field names fills in the cargo.
 * The support data is shared across records: the setters collect the current record's pfields into
 * it, and they are processed, used for the job name and the Nortavel work centre, and then reset.
 * Persisting a record only adds its job to a list, and the finishing step writes pfields, jobs and
 * work centres together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Cargo = Calmeria.Cargo;
using Calmeria.Cargo;
using Calmeria.DataAccess;
using SupportLibrary.Logging;
using SupportLibrary.Extensions;
using SupportLibrary.Exceptions;
using Calmeria.Service.Jobb;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Integration.Import.ImportCargo.Job;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Felles;

namespace Calmeria.Service.Integration.Import.Job
{
    public partial class JobImport : ImportBase<JobImportEntry>
    {
        /// <summary>
        /// Maps the input's external employee id to an internal id through the support data.
        /// Int32.MinValue in the input means no responsible employee, so the property is cleared.
        /// For example, input 42 with a dictionary entry 42 → 7 stores 7. An id that is not in the
        /// dictionary throws InvalidOperationException, which fails the record.
        /// </summary>
        private void SetResponsibleEmployeeIdProperty(dynamic input, JobbCargo jobCargo, JobImportSupportData supportData)
        {
            if (input.ResponsibleEmployeeId == Int32.MinValue)
            {
                jobCargo.ResponsibleEmployeeId = null;
                return;
            }

            jobCargo.ResponsibleEmployeeId = input.ResponsibleEmployeeId;

            // A null input value stays null and skips the lookup.
            if (jobCargo.ResponsibleEmployeeId != null)
            {
                if (supportData.ExternalEmployeeEmployeeIdDictionary.TryGetValue((int)jobCargo.ResponsibleEmployeeId, out var newResponsibleEmployeeId))
                {
                    jobCargo.ResponsibleEmployeeId = newResponsibleEmployeeId;
                }
                else
                {
                    throw new InvalidOperationException($"Tried to add an external employee id as responsible who does not exist in the database");
                }
            }
        }

        public override string GetDatarootNodeName()
        {
            return "Jobs";
        }

        /// <summary>
        /// Saves everything gathered during the import in one transaction: new pfields first, then
        /// changed pfields, then new jobs, then changed jobs, then the Nortavel work centres. Any
        /// exception aborts the whole transaction and is rethrown, so nothing from the run is
        /// partly saved.
        /// </summary>
        protected override bool InternalFinishImport()
        {
            var trans = SupportLibrary.Data.DataHelper.GetTransactionObject(null);

            try
            {
                Log.Debug($"Adding new pfields to DB");

                // New pfields are grouped by Type because AddPfieldList takes one type key and the
                // list of pfields of that type.
                foreach (var group in _supportData.ListAllNewPfields().GroupBy(x => x.Type).ToList())
                {
                    _jobbService.AddPfieldList(group.Key, group.ToList(), trans);
                }

                Log.Debug("Updating all changed pfields in DB");

                foreach (var pf in _supportData.ListAllChangedPfields())
                {
                    _jobbService.SavePField(pf, false, trans);
                }

                Log.Debug("Add alling all new jobs to DB");

                // New jobs are saved together in one call. Changed existing jobs are saved one at
                // a time below. A new job is excluded from the second loop even when it is also
                // marked changed, so it is not saved twice.
                var newJobs = _newOrUpdatedJobs.Where(x => x.IsNew).ToList();

                _jobbService.SaveJobList(newJobs, trans);

                Log.Debug("Updating all changed jobs in DB");

                foreach (var job in _newOrUpdatedJobs.Where(x => x.IsChanged && x.IsNew == false))
                {
                    _jobbService.SaveJob(job, trans);
                }

                // The null-conditional makes a null list count as empty, so no Nortavel update is
                // run.
                if (_supportData.NortavelWorkCenterList?.Count > 0)
                {
                    Log.Debug("Doing Nortavel Workcenter import");

                    var service = new IntegrationServiceNortavel();

                    service.DoNortavelWorkCenterUpdate(_supportData.NortavelWorkCenterList, trans);
                }
            }
            catch (Exception)
            {
                // The transaction is aborted before the rethrow, and the finally block finalizes
                // it on both the success and the failure path.
                trans.Abort();
                throw;
            }
            finally
            {
                trans.FinalizeTransaction();
            }

            // Reached only when every save succeeded.
            return true;
        }

        public override void ValidateHeader()
        {
            // Header is checked as a dictionary, so a missing Date is reported as a
            // ValidationException before the value is read.
            if (!((IDictionary<string, object>)Header).ContainsKey("Date"))
                throw new ValidationException("Employee import header does not contain required field 'Date'");

            if (!DateTime.TryParse(Header.Date, out DateTime dateToTest))
                throw new ValidationException($"Header.Date is in the wrong format - unable to parse it to a valid DateTime. Value='{Header.Date}'");
            else
                Header.Date = dateToTest;
        }

        public override Dictionary<string, string> FieldMap
        {
            get { return _internalFieldMap; }
        }

        /// <summary>
        /// Lar concrete (Job)import klasser sette alle properties fra <paramref name="importEntry"/> på en JobbCargo
        /// </summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Import that only reads data.")]
        protected override JobImportEntry InternalConvertToCargo(ImportEntry importEntry)
        {
            #region Get relevant job reference from db or create a new ref
            // At most one existing job may match the record. With no match a new cargo is created,
            // with one match the job is reloaded by its number, and with two or more matches the
            // record fails.
            var jobs = this.GetExistingJobs(importEntry).ToList();

            dynamic entry = importEntry.Data;//importEntry.Data som dynamic gjør det enklere å få ut data ;-)

            JobbCargo js;
            switch (jobs.Count)
            {
                case 0:
                    Log.Debug("Found no matching job, creating a new one.");
                    js = new JobbCargo();
                    break;
                case 1:
                    // Fetching the job by number gives the current database version to update, not
                    // just the search result.
                    js = _jobbService.HentJobb(jobs.First().Nr);
                    Log.Debug($"Found one matching Job. Retrieving updated version from DB before updating. Job Number={js.Nr}");
                    break;
                default:
                    var ex = new ValidationException($"The specified criteria returned {jobs.Count}" + " matching Jobs. Import of this record fails.");
                    Log.TraceThrow(ex);
                    throw ex;
            }
            #endregion

            Log.Debug("Setting properties on cargo");
            // Each field is sent to the setter registered under its key. A field with no setter is
            // skipped, so an unknown column does not fail the record.
            foreach (KeyValuePair<string, object> keyValuePair in (IDictionary<string, object>)entry)
            {
                if (PropertySetters.ContainsKey(keyValuePair.Key))
                {
                    try
                    {
                        PropertySetters[keyValuePair.Key](entry, js, _supportData);
                    }
                    catch (ValidationException ex)
                    {
                        // The failing field name is added to the existing validation errors, and
                        // the bare throw keeps the original stack trace.
                        ex.ValidationErrors.Add("Propertysetter that failed = " + keyValuePair.Key);
                        throw;
                    }
                }
                else
                {
                    Log.Debug("Field " + keyValuePair.Key + " in the input does not have a property setter and will be ignored.");
                }
            }
            Log.Debug("Property setting complete.");

            if (js.IsNew)
            {
                // A number is generated only for a new job whose setters left Nr at 0, so a
                // nonzero number from the input is kept.
                if (js.Nr == 0)
                {
                    js.Nr = _jobbService.GenererJobbNr();
                }
            }

            // The pfields collected by the setters for this record are processed before the name
            // is built and before the Nortavel data is updated. They are then reset so they don't
            // carry over into the next record.
            _supportData.ProcessCurrentPfields();

            // A name is built from the template and this record's pfields only for a new job that
            // got no name from the input. Existing jobs keep their name.
            if (js.IsNew && string.IsNullOrEmpty(js.Navn))
            {
                js.Navn = Cargo.JobbCargo.CreateJobNameBasedOnPfields(_jobNameTemplate, _supportData.GetCurrentPfieldArray());
            }

            _supportData.UpdateNortavelWorkCenter();
            // Reset runs after both the name and the Nortavel update have read the current
            // pfields.
            _supportData.ResetCurrentPfields();

            return new JobImportEntry(js);
        }

        /// <summary>
        /// Legger <paramref name="jobImportEntry"/> i listen over jobber som lagres når importen avsluttes
        /// </summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Transaction managed by PersonService.SavePerson. - persisting a single employee is a single transaction.")]
        protected override bool InternalPersist(JobImportEntry jobImportEntry)
        {
            var job = jobImportEntry.Job;

            // The job is only queued here. It is written by InternalFinishImport together with
            // every other job from the run.
            _newOrUpdatedJobs.Add(job);

            Log.Debug($"Job with Job.Nr = {job.Nr} added to list. Will not be persisted until FinishImport is called after processing all import rows.");

            // Returns false because nothing was written to the database at this point.
            return false;
        }
    }
}
