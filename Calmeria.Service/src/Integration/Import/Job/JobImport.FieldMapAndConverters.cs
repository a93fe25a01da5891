/*
 * Configures how one job import row is mapped, parsed and applied to a JobbCargo. The constructor
 * stores the existing jobs, support data, service and name template, then copies the field map
 * into the inherited InternalFieldMap. It registers one Converters entry per field, which turns
 * the raw value into a typed value on the output entry, and one PropertySetters entry per field,
 * which writes the typed value onto the job and, for some fields, onto the JobImportSupportData.
 * All three tables use the same 25 keys, so a new field needs an entry in each of them.
 */
using Castle.Windsor;
using Dapper;
using log4net;
using Newtonsoft.Json;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Import;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Integration.Import.ImportCargo.Job;
using Calmeria.Cargo.Jobb;
using Calmeria.Service.Jobb;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Calmeria.Service.Integration.Import.Job
{
    public partial class JobImport : ImportBase<JobImportEntry>
    {
        /// <summary>
        /// Jobs queued by InternalPersist, written to the database in InternalFinishImport.
        /// </summary>
        private readonly List<JobbCargo> _newOrUpdatedJobs = new List<JobbCargo>();

        /// <summary>
        /// Keys are the import field names and values are the matching job-side names. Every key
        /// here has a Converters entry and a PropertySetters entry registered in the constructor.
        /// </summary>
        private readonly Dictionary<string, string> _internalFieldMap = new Dictionary<string, string>
        {
            { "JobId", "Nr" },
            { "JobStatus", "Status" },
            { "JobName", "FullName" },
            { "Pfield1No", "Pfield1Nr" },
            { "Pfield1Name", "Pfelt1Navn" },
            { "Pfield2No", "Pfield2Nr" },
            { "Pfield2Name", "Pfelt2Navn" },
            { "Pfield3No", "Pfield3Nr" },
            { "Pfield3Name", "Pfelt3Navn" },
            { "Pfield4No", "Pfield4Nr" },
            { "Pfield4Name", "Pfelt4Navn" },
            { "Pfield5No", "Pfield5Nr" },
            { "Pfield5Name", "Pfelt5Navn" },
            { "JobPlannedStartDate", "PlanStart" },
            { "JobPlannedEndDate", "PlanSlutt" },
            { "JobCardPrintedOut", "KortUtskrevet" },
            { "JobCompleted", "Avsluttet" },
            { "Finished", "Ferdig" },
            { "Approved", "Godkjent" },
            { "Transferred", "Overfort" },
            { "JobBudget", "Budsjett" },
            { "JobProducedNumber", "ProdAntall" },
            { "JobNumber", "JobNumber" },
            { "ResponsibleEmployeeId", "ResponsibleEmployeeId" },
            { "div1","div1"}
        };

        public JobImport(JobbService jobbService, IEnumerable<JobbCargo> existingData = null, JobImportSupportData supportdata = null, string jobNameTemplate = "")
        {
            
            // Existing jobs are wrapped in a JobMap even when the argument is left at its null
            // default.
            _existingData = new JobMap(existingData);
            _supportData = supportdata;
            _jobbService = jobbService;
            _jobNameTemplate = jobNameTemplate;
           
            // Copies the local map into the inherited InternalFieldMap one pair at a time.
            foreach (var pair in _internalFieldMap)
            {
                InternalFieldMap.Add(pair.Key, pair.Value);
            }

            Converters.Add("JobId", (input, output) => { output.JobId = Convert.ToInt64(input.JobId); });
            // An empty string skips the conversion, so the output keeps its default status and the
            // status setter then validates that value instead.
            Converters.Add("JobStatus", (input, output) => {
                if (input.JobStatus.Length > 0) output.JobStatus = Convert.ToInt32(input.JobStatus);
            });
            Converters.Add("JobName", (input,output)=> { output.JobName = input.JobName; });
            Converters.Add("Pfield1No", (input, output) => { output.Pfield1No = input.Pfield1No; });
            Converters.Add("Pfield2No", (input, output) => { output.Pfield2No = input.Pfield2No; });
            Converters.Add("Pfield3No", (input, output) => { output.Pfield3No = input.Pfield3No; });
            Converters.Add("Pfield4No", (input, output) => { output.Pfield4No = input.Pfield4No; });
            Converters.Add("Pfield5No", (input, output) => { output.Pfield5No = input.Pfield5No; });
            // Parsing with InvariantProvider keeps date reading independent of the server's thread
            // culture; text that cannot be parsed throws FormatException.
            Converters.Add("JobPlannedStartDate", (input, output) => { output.JobPlannedStartDate = DateTime.Parse(input.JobPlannedStartDate, InvariantProvider); });
            Converters.Add("JobPlannedEndDate", (input, output) => { output.JobPlannedEndDate = DateTime.Parse(input.JobPlannedEndDate, InvariantProvider); });
            // Uses invariant number rules, so "1234.5" becomes 1234.5 whatever the machine's
            // culture is.
            Converters.Add("JobBudget", (input, output) => { output.JobBudget = Convert.ToDouble(input.JobBudget, InvariantProvider); });
            Converters.Add("Finished", (input, output) => { output.Finished = Convert.ToDouble(input.Finished, InvariantProvider); });
            Converters.Add("JobProducedNumber", (input, output) => { output.JobProducedNumber = Convert.ToInt32(input.JobProducedNumber, InvariantProvider); });
            // The flag fields are read as Int16 and any nonzero value counts as true. For example,
            // "0" gives false, while "1" and "-1" both give true. Text such as "true" throws
            // FormatException, and a value outside the Int16 range throws OverflowException.
            Converters.Add("JobCardPrintedOut", (input, output) => { output.JobCardPrintedOut = Convert.ToInt16(input.JobCardPrintedOut, InvariantProvider) != 0; });
            Converters.Add("JobCompleted", (input, output) => { output.JobCompleted = Convert.ToInt16(input.JobCompleted, InvariantProvider) != 0; });
            Converters.Add("Approved", (input, output) => { output.Approved = Convert.ToInt16(input.Approved, InvariantProvider) != 0; });
            Converters.Add("Transferred", (input, output) => { output.Transferred = Convert.ToInt16(input.Transferred, InvariantProvider) != 0; });
            Converters.Add("Pfield1Name", (input, output) => { output.Pfield1Name = input.Pfield1Name; });
            Converters.Add("Pfield2Name", (input, output) => { output.Pfield2Name = input.Pfield2Name; });
            Converters.Add("Pfield3Name", (input, output) => { output.Pfield3Name = input.Pfield3Name; });
            Converters.Add("Pfield4Name", (input, output) => { output.Pfield4Name = input.Pfield4Name; });
            Converters.Add("Pfield5Name", (input, output) => { output.Pfield5Name = input.Pfield5Name; });
            Converters.Add("ResponsibleEmployeeId", (input, output) =>
            {
                // The null-conditional calls mean a missing value yields null here rather than
                // throwing before the sentinel check.
                string responsibleEmployeeId = input.ResponsibleEmployeeId?.ToString()?.Trim();
                // A value that ImportSentinelHelper treats as a sentinel becomes int.MinValue.
                // This keeps it distinct from whatever Object2NullableInt returns for the other
                // inputs.
                if (ImportSentinelHelper.IsNullSentinel(responsibleEmployeeId))
                    output.ResponsibleEmployeeId = int.MinValue;
                else
                    output.ResponsibleEmployeeId = DataHelper.Object2NullableInt(input.ResponsibleEmployeeId);
            });
            Converters.Add("div1", (input, output) => { output.div1 = input.div1; });
            // Converted with StringParser; the setter registered further down stores the result in
            // job.Antall, not in a field named after JobNumber.
            Converters.Add("JobNumber", (input, output) => { output.JobNumber = StringParser.KonverterTilTall(input.JobNumber); });

            // Each setter receives the converted entry, the target job and the support data. Some
            // setters also record values on the support data so later steps can read the current
            // row's values.
            PropertySetters.Add("JobId", (input, job, supportData) =>
            {
                job.Nr = input.JobId;
            });

            #region Status
            PropertySetters.Add("JobStatus", (input, job, supportData) =>
            {
                // Enum.IsDefined only accepts values declared in JobbStatusEnum. For example, 99
                // fails the check and throws "Invalid Job status specified (99)".
                if (Enum.IsDefined(typeof(JobbStatusEnum), input.JobStatus))
                {
                    job.Status = input.JobStatus;
                }
                else
                {
                    throw new SupportLibrary.Exceptions.ValidationException(string.Format("Invalid Job status specified ({0})", input.JobStatus));
                }
                    
            });
            PropertySetters.Add("JobName", (input, job, supportData) =>
            {
                job.Navn = input.JobName;
            });
            // Each Pfield number is written both to the job and to the support data's Current
            // fields, so it is available after this setter returns.
            PropertySetters.Add("Pfield1No", (input, job, supportData) =>
            {
                job.Pfelt1Nr = input.Pfield1No;
                supportData.CurrentPfield1Nr = input.Pfield1No;
            });
            PropertySetters.Add("Pfield2No", (input, job, supportData) =>
            {
                job.Pfelt2Nr = input.Pfield2No;
                supportData.CurrentPfield2Nr = input.Pfield2No;
            });
            PropertySetters.Add("Pfield3No", (input, job, supportData) =>
            {
                job.Pfelt3Nr = input.Pfield3No;
                supportData.CurrentPfield3Nr = input.Pfield3No;
            });
            PropertySetters.Add("Pfield4No", (input, job, supportData) =>
            {
                job.Pfelt4Nr = input.Pfield4No;
                supportData.CurrentPfield4Nr = input.Pfield4No;
            });
            PropertySetters.Add("Pfield5No", (input, job, supportData) =>
            {
                job.Pfelt5Nr = input.Pfield5No;
                supportData.CurrentPfield5Nr = input.Pfield5No;
            });
            PropertySetters.Add("JobPlannedStartDate", (input, job, supportData) =>
            {
                job.PlanStart = input.JobPlannedStartDate;
            });
            PropertySetters.Add("JobPlannedEndDate", (input, job, supportData) =>
            {
                job.PlanSlutt = input.JobPlannedEndDate;
            });
            PropertySetters.Add("JobBudget", (input, job, supportData) =>
            {
                job.Budsjett = input.JobBudget;
            });
            PropertySetters.Add("Finished", (input, job, supportData) =>
            {
                job.Ferdig = input.Finished;
            });
            PropertySetters.Add("JobProducedNumber", (input, job, supportData) =>
            {
                job.ProdAntall = input.JobProducedNumber;
            });
            PropertySetters.Add("JobCardPrintedOut", (input, job, supportData) =>
            {
                job.KortUtskrevet = input.JobCardPrintedOut;
            });
            PropertySetters.Add("JobCompleted", (input, job, supportData) =>
            {
                job.Avsluttet = input.JobCompleted;
            });
            PropertySetters.Add("Approved", (input, job, supportData) =>
            {
                job.Godkjent = input.Approved;
            });
            PropertySetters.Add("Transferred", (input, job, supportData) =>
            {
                job.Overfort = input.Transferred;
            });

            PropertySetters.Add("JobNumber", (input, job, supportData) =>
            {
                job.Antall = input.JobNumber;
            });

            #endregion
            // Unlike the other setters, this one is a named method rather than a lambda.
            PropertySetters.Add("ResponsibleEmployeeId", SetResponsibleEmployeeIdProperty);

            PropertySetters.Add("div1", (input, job, supportData) =>
            {
                // A null or empty div1 leaves CurrentJobWorkCenter unchanged, so any earlier value
                // on the same support data object stays in place.
                if (!string.IsNullOrEmpty(input.div1))
                {
                    supportData.CurrentJobWorkCenter = input.div1;
                }
            });

            // The Pfield name setters only update the support data; nothing in this setter writes
            // a name onto the job itself.
            PropertySetters.Add("Pfield1Name", (input, job, supportData) =>
            {
                supportData.CurrentPfield1Name = input.Pfield1Name;
            });

            PropertySetters.Add("Pfield2Name", (input, job, supportData) =>
            {
                supportData.CurrentPfield2Name = input.Pfield2Name;
            });

            PropertySetters.Add("Pfield3Name", (input, job, supportData) =>
            {
                supportData.CurrentPfield3Name = input.Pfield3Name;
            });

            PropertySetters.Add("Pfield4Name", (input, job, supportData) =>
            {
                supportData.CurrentPfield4Name = input.Pfield4Name;
            });

            PropertySetters.Add("Pfield5Name", (input, job, supportData) =>
            {
                supportData.CurrentPfield5Name = input.Pfield5Name;
            });
        }



        /// <summary>
        /// The field initializer runs before the constructor body, so this dictionary already
        /// exists when the setters are added. Adding the same key twice would throw
        /// ArgumentException.
        /// </summary>
        protected Dictionary<string, Action<dynamic, JobbCargo, JobImportSupportData>> PropertySetters = new Dictionary<string, Action<dynamic, JobbCargo, JobImportSupportData>>();


    }
}
