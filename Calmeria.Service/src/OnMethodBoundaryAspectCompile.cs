/*
 * Builds a fixed table of MethodInfo values once, the first time the table is used. Each static
 * readonly field in MethodInfos is set by calling Find, which resolves a type in this assembly by
 * its full name. Find then picks a method declared on that type whose parameter type short names
 * match the given list in order. After that, callers only read the shared fields and no further
 * reflection runs. A field is null when its type is not in the assembly or no declared method
 * matches its name and parameter list.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Calmeria.Service
{
    /// <summary>
    /// The methods that the [Log] wrappers hand to LogAttribute as MethodExecutionArgs.Method. Each
    /// field is the method whose wrapper reads it: found by declaring type, name and parameter type
    /// names, so that each overload has its own field. The types are looked up by name at first use,
    /// so a field whose class is not in this build stays null.
    /// </summary>
    internal static class OnMethodBoundaryAspectCompile
    {
        /// <summary>
        /// All field initializers of this nested class have run before any of its fields is first
        /// read, so the whole table is resolved at that moment, not field by field. Each resolved
        /// value is then kept for the life of the process.
        /// </summary>
        internal static class MethodInfos
        {
            /// <summary>
            /// Several of these methods come in overloads that differ only by a trailing
            /// ITransactionHelper parameter, so the full parameter list is what keeps their fields
            /// apart. For example, 520 matches only the four-parameter
            /// DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNr, and 521 matches only the
            /// five-parameter one.
            /// </summary>
            internal static readonly MethodInfo _methodInfo_C2A0DD6CD23094331C54B86A7EF2ED2757139D0BF14FC038032E42F6EE3BFD8F = Find("Calmeria.Service.ResultatKorreksjonsService", "HentDagligResultat", "Int64", "DateTime", "Int64", "Int32", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_EA37929DD08109085230EBE6AEB7436CBFBA62DC8F69EEBCD8CF627FE3A002E9 = Find("Calmeria.Service.ResultatKorreksjonsService", "DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNr", "Int64", "DateTime", "Int64", "Int32");
            internal static readonly MethodInfo _methodInfo_D710CE0B0C1769A9BBD18D5D311B82C9CEB986B5B2B2CE0819670471EAF28B10 = Find("Calmeria.Service.ResultatKorreksjonsService", "DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNr", "Int64", "DateTime", "Int64", "Int32", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_EF9DEDA86C591D3FDDF8319FE4A258A932563B3ECBE6536BADD79BC5F89213A3 = Find("Calmeria.Service.ResultatKorreksjonsService", "CopyCalculatedResultsToNewPosition", "Int64", "Int64", "DateTime", "Boolean", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_3CD2258169F9C15B3E1C0142B3197F2C400D6F1F0CB376BEC24199638DB320A0 = Find("Calmeria.Service.ResultatKorreksjonsService", "MoveResultCorrectionsToNewPosition", "Int64", "Int64", "DateTime", "Boolean");
            internal static readonly MethodInfo _methodInfo_F1C4ECB3399A3EEACE535C850D9566EBDFB7754B63A7BDD75479D1A48FC582A3 = Find("Calmeria.Service.ResultatKorreksjonsService", "MoveResultCorrectionsToNewPosition", "Int64", "Int64", "DateTime", "Boolean", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_4D6BCD3F4606DA16F22455E09B54C11C79C3987F6FB8D10C0E98A7CFD97C78FF = Find("Calmeria.Service.ResultatKorreksjonsService", "ListDagligResultaterByDay", "Int64", "DateTime", "DateTime");
            internal static readonly MethodInfo _methodInfo_4500EC3D4253C8B00D7ADFD6911EAB353719C3EA847D682B8C42CAA5FA5A9920 = Find("Calmeria.Service.ResultatKorreksjonsService", "ListDagligResultaterByDay", "Int64", "DateTime", "DateTime", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_C83279497E2985AB5EEB7BA0B393AF6199FFC6F7068C3D8E0C1A5F8764F27CAF = Find("Calmeria.Service.ResultatKorreksjonsService", "ListResultatKorreksjonForPosition", "Int64", "DateTime", "DateTime");
            internal static readonly MethodInfo _methodInfo_D3E08D51DC90EAFCB9433369365768AC2427D15C970FEDFB7330B968E4267AAC = Find("Calmeria.Service.ResultatKorreksjonsService", "ListResultatKorreksjonForPosition", "Int64", "DateTime", "DateTime", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_E3CFF5D865AFA5C7D9DE1C94E434ACB03BD1055766D1963156AAC699C8243A36 = Find("Calmeria.Service.ResultatKorreksjonsService", "ListResultCorrectionCategories", "ResultCorrectionsDataMap", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_31693B6E74454CC711FCC48300D33F798AE5A29D6FA302FCDE206AF5AC8AD4C3 = Find("Calmeria.Service.ResultatKorreksjonsService", "SetPreviewDataType", "DagligResultatTabellCargo", "ResultCorrectionsPreviewData", "ResultCorrectionsDataMap");
            /// <summary>
            /// Type.Name of a ref or out parameter ends in '&amp;', so
            /// "ResultCorrectionsDataMap&amp;" matches a by-reference parameter, and a plain
            /// "ResultCorrectionsDataMap" would not.
            /// </summary>
            internal static readonly MethodInfo _methodInfo_FB6815752D16AB616CEB82CC10EAD2F73BFCEAEEE461D264B6D3076A4F895B49 = Find("Calmeria.Service.ResultatKorreksjonsService", "SetPreviewDataDisplayModeWithCorrectionAndTodaysTotal", "DagligResultatTabellCargo", "ResultCorrectionsPreviewData", "ResultCorrectionsDataMap&", "ITransactionHelper");
            /// <summary>
            /// Assembly.GetType needs the namespace-qualified name, so types in nested namespaces
            /// such as Staffing.WorkSchedule must be spelled out in full here.
            /// </summary>
            internal static readonly MethodInfo _methodInfo_9954E5981E181B654D69D26D60D53FB399AA763D03B2003D2A498646FD3E29B0 = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "SaveOrUpdateWorkScheduleOverviewNote", "WorkScheduleOverviewNote", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_4024A51E267929A4D22DA2DF2B7E4BEE6A9C9FAA32154EA273995486F2324291 = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "ValidateUserAllowedToChangeSchemes", "ITransactionHelper");
            /// <summary>
            /// A generic parameter's Type.Name is only its generic name and arity, such as
            /// "List`1", without its type argument. So List&lt;int&gt; and List&lt;string&gt;
            /// compare equal, and between overloads that differ only in a type argument,
            /// FirstOrDefault takes whichever GetMethods lists first.
            /// </summary>
            internal static readonly MethodInfo _methodInfo_09F3BA91E81E47E553C8CE543294C2B7CAF85FC1E5F75D804FE6C5E47F0A58DC = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "GetAffectedRowsFromInputOutputDifferences", "List`1", "List`1", "WorkScheduleOverviewRowsChangeResult");
            internal static readonly MethodInfo _methodInfo_8FF240005A0E206329AE78E65F21282F7B5367606E8AECE8C0D4DD0EDE92B41F = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "DeleteOrphanedOverviewData", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_E8274C48812313DF2262364A987AB5D27BDA96E616B468D204588C911F411AE3 = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "UpdateExistingRowsAndDeleteRemoved", "List`1", "WorkScheduleFilters", "Boolean", "OverviewDeviationSchemeInfo", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_41896B8F7435D79BCE91FCF747326F20630AF59454DD0ECA67C53E53D75E032A = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "ValidateShiftIdsToDelete", "List`1", "IEnumerable`1");
            internal static readonly MethodInfo _methodInfo_9BA9F4D77C4FEEE80DF316D734652AFFC88AFB8F4D03D7BCC2F6F68B9687CE1A = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "UpdateExistingRowsWithDaysAndShifts", "IEnumerable`1", "IEnumerable`1", "OverviewDeviationSchemeInfo", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_F3E10794863659525AC9C90CEE790AF105C09938E4CF32E339A03317FF1935AD = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "GetUpdatedTasks", "IEnumerable`1", "IEnumerable`1");
            internal static readonly MethodInfo _methodInfo_BBA14BFE76CC9F48965C77EFB1799DDF6242DB521799B63BD24FF41748615272 = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "ListTasksFromRows", "IEnumerable`1");
            internal static readonly MethodInfo _methodInfo_912A407912463B4717C0878B79B13889975864B92BD514393C725177FD4111C0 = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "SanitizeIdsOfRows", "List`1");
            internal static readonly MethodInfo _methodInfo_691E4C128722BB5C137E53E0E56F0FEA197724A54496E8387EADCB24967657F0 = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "SaveSchemeChanges", "OverviewDeviationSchemeInfo", "ComingFromTypeEnum", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_FC5C12EE07BBE4B91920272BD4EB99D2E4DD91759E4AED2EF04829F1C8DF3607 = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "GetShiftTypesMap", "OverviewDeviationSchemeInfo", "ITransactionHelper");
            internal static readonly MethodInfo _methodInfo_010D50311194553A827DD993E2AB09462EBF5EACF6A8177EC9F8C0733A3F6453 = Find("Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewService", "SaveSchemeChangesForPosition", "Int64", "PositionOverviewDayChangeMap", "Dictionary`2", "DateTime", "DateTime", "ComingFromTypeEnum", "ITransactionHelper");

            /// <summary>
            /// typeName is the full name looked up in this assembly. parameterTypeNames are short
            /// Type.Name values without namespaces, one per parameter in declaration order.
            /// </summary>
            private static MethodInfo Find(string typeName, string methodName, params string[] parameterTypeNames)
            {
                // The single-argument Assembly.GetType returns null for an unknown name instead of
                // throwing, which is why a field can end up null rather than failing the whole
                // table.
                var type = typeof(OnMethodBoundaryAspectCompile).Assembly.GetType(typeName);
                // DeclaredOnly leaves out inherited methods, and the four other flags include
                // private, internal and static members. SequenceEqual also compares counts, so a
                // method with one more or one fewer parameter does not match. FirstOrDefault
                // yields null when nothing fits.
                return type?.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName
                        && m.GetParameters().Select(p => p.ParameterType.Name).SequenceEqual(parameterTypeNames));
            }
        }
    }
}
