using Newtonsoft.Json;
using Calmeria.Cargo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Cargo.Person;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using ImportCargo = Calmeria.Cargo.Integration.Import.ImportCargo;

namespace Calmeria.Service.Integration.Import.Manager
{
    /// <summary>
    /// Holds the column mapping, converters and setters for the manager part of an employee import.
    /// </summary>
    public class ManagerImportHelper
    {
        /// <summary>
        /// Nyansatt
        /// </summary>
        public const string EmployeeImportTypeNew = "NEW";

        /// <summary>
        /// Endring av nóvaerende ansatt
        /// </summary>
        public const string EmployeeImportTypeChange = "CHANGE";

        /// <summary>
        /// Sletter ein ansatt
        /// </summary>
        public const string EmployeeImportTypeDelete = "DELETE";


        /// <summary>
        /// Mapping der nykelen er namnet på feltnamnet til Employee objektet som blir rekunstruert
        /// og verdien er den colonnen i importen som skal brukast for å fylla feltnamnet
        /// </summary>
        public static readonly Dictionary<string, string> FieldMap = new Dictionary<string, string>
        {
            { "ApplicationSetupId", "ApplicationSetupId" },
            { "Usergroup", "Usergroup" },
            { "ApproveCostCenter", "ApproveCostCenter" },
            { "ApproveProject", "ApproveProject" },
            { "UnaproveTransferred", "UnaproveTransferred" },
            { "FullSelfAccess", "FullSelfAccess" },
            { "OverrideActivityAllocation", "OverrideActivityAllocation" }
        };


        private static readonly CultureInfo InvariantProvider = CultureInfo.InvariantCulture;


        /// <summary>
        /// Genererer konverterarar for ulike hovudtypar felt
        /// </summary>
        /// <param name="supportData">Støtttedata som finnes i samband med importen</param>
        public static Dictionary<string, Action<object, object>> GetConverters(ImportCargo.EmployeeImportSupportData supportData)
        {
            // Returns the same converters for every import.
            return GetManagerConverters();
        }

        /// <summary>
        /// Convert's the data from the input object to the correct output type to be set on the person object later.
        /// </summary>
        public static Dictionary<string, Action<object, object>> GetManagerConverters()
        {
            // bool.Parse accepts only "True" or "False", ignoring case and surrounding white
            // space; text such as "yes" or "1" throws FormatException. int.Parse uses the current
            // culture and throws OverflowException beyond the Int32 range. Members are bound at
            // run time through dynamic, so a missing property on input or output throws
            // RuntimeBinderException when the converter runs.
            return new Dictionary<string, Action<object, object>>
            {
                { "ApplicationSetupId", (dynamic input, dynamic output) => output.ApplicationSetupId = int.Parse(input.ApplicationSetupId) },
                { "Usergroup", (dynamic input, dynamic output) => output.Usergroup = int.Parse(input.Usergroup) },
                { "ApproveCostCenter", (dynamic input, dynamic output) => output.ApproveCostCenter = bool.Parse(input.ApproveCostCenter) },
                { "ApproveProject", (dynamic input, dynamic output) => output.ApproveProject = bool.Parse(input.ApproveProject) },
                { "UnaproveTransferred", (dynamic input, dynamic output) => output.UnaproveTransferred = bool.Parse(input.UnaproveTransferred) },
                { "FullSelfAccess", (dynamic input, dynamic output) => output.FullSelfAccess = bool.Parse(input.FullSelfAccess) },
                { "OverrideActivityAllocation", (dynamic input, dynamic output) => output.OverrideActivityAllocation = bool.Parse(input.OverrideActivityAllocation) },
            };
        }


        /// <summary>
        /// Genererer setterar som vert brukt for å setja data i personobjektet
        /// </summary>
        /// <param name="supportData">Støtttedata som finnes i samband med importen</param>
        /// <param name="getHeader">Frametye å gå igjenom string array[] for å finne andre støttedata som finnes i toppteksten</param>
        public static Dictionary<string, Action<object, PersonCargoNew>> GetPropertySetters(ImportCargo.EmployeeImportSupportData supportData, Func<object> getHeader, ITraceLog log)
        {
            // The setters depend only on getHeader and log.
            return GetManagerPropertySetters(getHeader, log);
        }

        /// <summary>
        /// Sett verdien på rett plass i <see cref="PersonCargoNew"/>.
        /// </summary>
        /// <param name="getHeader">Frametye å gå igjenom string array[] for å finne andre støttedata som finnes i toppteksten</param>
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMethodReturnValue.Global
        public static Dictionary<string, Action<object, PersonCargoNew>> GetManagerPropertySetters(Func<object> getHeader, ITraceLog log)
        {
            // Keys match those of FieldMap and of the converters, so each imported column has one
            // converter and one setter under the same name. A new dictionary is built on every
            // call.
            return new Dictionary<string, Action<object, PersonCargoNew>>
            {
                { "ApplicationSetupId", (dynamic input, PersonCargoNew person) => person.Bruker.ApplikasjonsOppsettId = input.ApplicationSetupId },
                { "Usergroup", (dynamic input, PersonCargoNew person) =>
                {
                    // The converter has already parsed the value to an int; a value that cannot
                    // be converted to int throws RuntimeBinderException, which stops this setter
                    // before the list is touched.
                    int groupId = input.Usergroup;
                    // Adds the group only when no existing entry has it as its Second value, so
                    // importing the same group twice leaves one entry. On an empty list All
                    // returns true, so the first group is always added.
                    if (person.BrukerBrukergruppeList.All(x => x.Second != groupId))
                        person.BrukerBrukergruppeList.Add(person.BrukerId, groupId);
                } },
                { "ApproveCostCenter", (dynamic input, PersonCargoNew person) => person.Bruker.GodkjennKsted = input.ApproveCostCenter },
                { "ApproveProject", (dynamic input, PersonCargoNew person) => person.Bruker.GodkjennProskjet = input.ApproveProject },
                { "UnaproveTransferred", (dynamic input, PersonCargoNew person) => person.Bruker.AvgodkjennOverfoerte = input.UnaproveTransferred },
                { "FullSelfAccess", (dynamic input, PersonCargoNew person) => person.Bruker.FullAccessToSelf = input.FullSelfAccess },
                { "OverrideActivityAllocation", (dynamic input, PersonCargoNew person) => person.Bruker.OverrideActivityAllocationRequirementForApproval = input.OverrideActivityAllocation },
            };
        }
    }
}
