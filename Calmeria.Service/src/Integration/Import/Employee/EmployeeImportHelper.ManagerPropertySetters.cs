/*
 * Builds name-keyed maps of setter delegates that copy values from a loosely typed import row onto
 * a person being imported. Each key is an input field name, and its delegate reads the member of
 * the same name from the row through dynamic binding and writes it to the person. The manager map
 * fills user settings and group membership, and the combined map merges the employee and position
 * setter maps into one lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Person;
using Calmeria.DataAccess;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Import.Employee
{
    public abstract partial class EmployeeImportHelper
    {
        #region privatehelpers
        /// <summary>
        /// A new dictionary is built on every call. Reading a member the row lacks throws at call
        /// time, and so does casting a null value to int or bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Dictionary<string, Action<object, Calmeria.Cargo.Person.PersonCargoNew>> GetManagerPropertySetters(Func<object> getHeader, ITraceLog log) => new Dictionary<string, Action<object, Calmeria.Cargo.Person.PersonCargoNew>>
        {
            ["ApplicationSetupId"] = (input, person) => person.Bruker.ApplikasjonsOppsettId = (int)((dynamic)input).ApplicationSetupId,
            ["Usergroup"] = (input, person) =>
            {
                // If the list already pairs group 5 with this user, an input of 5 adds nothing and
                // an input of 7 adds (BrukerId, 7).
                var groupId = (int) ((dynamic) input).Usergroup;
                //Avoid duplicate groups
                if (person.BrukerBrukergruppeList.All(x => x.Second != groupId))
                    person.BrukerBrukergruppeList.Add(person.BrukerId, groupId);
            },
            ["ApproveCostCenter"] = (input, person) => person.Bruker.GodkjennKsted = (bool)((dynamic)input).ApproveCostCenter,
            ["ApproveProject"] = (input, person) => person.Bruker.GodkjennProskjet = (bool)((dynamic)input).ApproveProject,
            ["UnaproveTransferred"] = (input, person) => person.Bruker.AvgodkjennOverfoerte = (bool)((dynamic)input).UnaproveTransferred,
            ["FullSelfAccess"] = (input, person) => person.Bruker.FullAccessToSelf = (bool)((dynamic)input).FullSelfAccess,
            ["OverrideActivityAllocation"] = (input, person) => person.Bruker.OverrideActivityAllocationRequirementForApproval = (bool)((dynamic)input).OverrideActivityAllocation
        };

        /// <summary>
        /// Union drops only pairs whose key and delegate are both equal, so a key found in both
        /// maps with different delegates makes ToDictionary throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>> GetPropertySetters(EmployeeImportSupportData supportData, Func<object> getHeader, ITraceLog log) => GetEmployeePropertySetters(supportData, getHeader, log).Union(GetPositionPropertySetters(supportData, getHeader, log)).ToDictionary(x => x.Key, x => x.Value);
        #endregion
    }
}
