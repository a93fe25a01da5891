/*
 * Maps each manager field name to a converter that reads the same-named string property from a
 * dynamic input record, parses it, and assigns the typed value to the same-named property of a
 * dynamic output record.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Import.Employee
{
    public abstract partial class EmployeeImportHelper 
    {
        /// <summary>
        /// Each call builds and returns a new dictionary, so a caller can change its copy without
        /// affecting other callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Dictionary<string, Action<dynamic, dynamic>> GetManagerConverters()
        {
            // The parse calls throw on null or malformed text. For example, "7" works for an int
            // field and "True" or "false" works for a bool field, but "1" for a bool field fails.
            // Property names are resolved only at run time.
            return new Dictionary<string, Action<dynamic, dynamic>>()
            {
                { "ApplicationSetupId", (input, output) => { output.ApplicationSetupId = int.Parse(input.ApplicationSetupId); } },
                { "Usergroup", (input, output) => { output.Usergroup = int.Parse(input.Usergroup); } },
                { "ApproveCostCenter", (input, output) => { output.ApproveCostCenter = bool.Parse(input.ApproveCostCenter); } },
                { "ApproveProject", (input, output) => { output.ApproveProject = bool.Parse(input.ApproveProject); } },
                { "UnaproveTransferred", (input, output) => { output.UnaproveTransferred = bool.Parse(input.UnaproveTransferred); } },
                { "FullSelfAccess", (input, output) => { output.FullSelfAccess = bool.Parse(input.FullSelfAccess); } },
                { "OverrideActivityAllocation", (input, output) => { output.OverrideActivityAllocation = bool.Parse(input.OverrideActivityAllocation); } },
            };
        }
    }
}
