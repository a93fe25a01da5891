/*
 * Finds the existing job that an import entry refers to and returns it in a list holding zero or
 * one job. The job is looked up in _existingData by the entry's JobId when that field is present.
 * Otherwise the key is a tuple of the entry's five Pfield numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Caching;
using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Integration.Import.ImportCargo.Job;
using Calmeria.Service.Integration.Import;
using JobbCargo = Calmeria.Cargo.JobbCargo;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Import.Job
{
  public partial class JobImport : ImportBase<JobImportEntry>
  {
    private static readonly ITraceLog Log = TraceLogManager.GetLogger(typeof(JobImport));
    private static readonly CultureInfo InvariantProvider = CultureInfo.InvariantCulture;

    public IEnumerable<JobbCargo> GetExistingJobs(ImportEntry importEntry) {
 var ret = new List<JobbCargo>();

 dynamic data = importEntry.Data;

 // Bruk JobId om den finnes
 var dict = (IDictionary<string, object>)importEntry.Data;

 JobbCargo job = null;

 if (dict.ContainsKey("JobId")) {
  var jobIdVal = _existingData[data.JobId];
  job = (JobbCargo)jobIdVal;
 } else {
  // fallback: bruk pfield-nøkkel
  var key = new Tuple<string, string, string, string, string>(
  dict.ContainsKey("Pfield1No") ? data.Pfield1No : string.Empty,
  dict.ContainsKey("Pfield2No") ? data.Pfield2No : string.Empty,
  dict.ContainsKey("Pfield3No") ? data.Pfield3No : string.Empty,
  dict.ContainsKey("Pfield4No") ? data.Pfield4No : string.Empty,
  dict.ContainsKey("Pfield5No") ? data.Pfield5No : string.Empty);

  job = _existingData[key];
 }

 // A null lookup result gives an empty list, not null.
 if (job != null) ret.Add(job);

 return ret;
}
  }
}
