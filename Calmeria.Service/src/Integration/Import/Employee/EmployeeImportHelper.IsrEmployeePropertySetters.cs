/*
 * Builds the string-keyed setters that apply an imported value to a person, an employee position
 * and the import support data. It passes the IsrEmployee import type to the shared
 * GetPositionPropertySetters.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Person;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Config;
using Calmeria.Service.Person;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.CompilerServices;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Import.Employee
{
    public abstract partial class EmployeeImportHelper
    {
        /// <summary>
        /// Hints the JIT to inline this one-line wrapper, which returns the shared setter table as
        /// is.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>> GetIsrEmployeePositionPropertySetters(
          EmployeeImportSupportData _supportData,
          Func<object> getHeader,
          ITraceLog Log)
        {
            // getHeader is passed on as a delegate, so the header is fetched only when the shared
            // code invokes it.
            return EmployeeImportHelper.GetPositionPropertySetters(_supportData, getHeader, EmployeePositionImportTypeEnum.IsrEmployee, Log);
        }
    }
}
