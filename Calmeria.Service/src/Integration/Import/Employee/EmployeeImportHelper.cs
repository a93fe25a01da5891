using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Person;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration;
using ImportCargo = Calmeria.Cargo.Integration.Import.ImportCargo;

namespace Calmeria.Service.Integration.Import.Employee {
    [Log]
    public abstract partial class EmployeeImportHelper {

        
        public const string EmployeeImportTypeNew = "NEW";
        public const string EmployeeImportTypeChange = "CHANGE";
        public const string EmployeeImportTypeDelete = "DELETE";

        /// <summary>
        /// Venter med forsøk på å sette opp oppdatering av ansattposisjon til etterfølgende trinn av
        /// importprosessen. Metoden returnerer liste over fields som kun skal setter opp ansattposisjon for.
        /// </summary>
        public static string[] FieldsThatUpdatePosition => new string[] {
            EmployeeImportCargo.EmployeeImportHeaderFields.BrisLender,
            EmployeeImportCargo.EmployeeImportHeaderFields.BusinessType,
            EmployeeImportCargo.EmployeeImportHeaderFields.ComSendOutSalaryStatement,
            EmployeeImportCargo.EmployeeImportHeaderFields.ComSendProvisionStatement,
            EmployeeImportCargo.EmployeeImportHeaderFields.ComSendReport,
            EmployeeImportCargo.EmployeeImportHeaderFields.ConcurrentBusinessType,
            EmployeeImportCargo.EmployeeImportHeaderFields.Department,
            EmployeeImportCargo.EmployeeImportHeaderFields.EmployeeCode,
            EmployeeImportCargo.EmployeeImportHeaderFields.EmployeeStatus,
            EmployeeImportCargo.EmployeeImportHeaderFields.FWL,
            EmployeeImportCargo.EmployeeImportHeaderFields.Manager,
            EmployeeImportCargo.EmployeeImportHeaderFields.MarketArea,
            EmployeeImportCargo.EmployeeImportHeaderFields.WorkLocation,
            EmployeeImportCargo.EmployeeImportHeaderFields.PositionInstruction,
            EmployeeImportCargo.EmployeeImportHeaderFields.PositionStatus,
            EmployeeImportCargo.EmployeeImportHeaderFields.PrimaryPosition,
            EmployeeImportCargo.EmployeeImportHeaderFields.ProductionSettlementOption,
            EmployeeImportCargo.EmployeeImportHeaderFields.Profession,
            EmployeeImportCargo.EmployeeImportHeaderFields.ProvisionRelation,
            EmployeeImportCargo.EmployeeImportHeaderFields.RisState,
            EmployeeImportCargo.EmployeeImportHeaderFields.RoleType,
            EmployeeImportCargo.EmployeeImportHeaderFields.StartDate,
            EmployeeImportCargo.EmployeeImportHeaderFields.StartDateString,
            EmployeeImportCargo.EmployeeImportHeaderFields.StatisticalSupplyArea,
            EmployeeImportCargo.EmployeeImportHeaderFields.RenleniaCode,
            EmployeeImportCargo.EmployeeImportHeaderFields.RenleniaConsultantId,
            EmployeeImportCargo.EmployeeImportHeaderFields.StopDate,
            EmployeeImportCargo.EmployeeImportHeaderFields.StopDateString,
            EmployeeImportCargo.EmployeeImportHeaderFields.SuppliedArea,
            EmployeeImportCargo.EmployeeImportHeaderFields.SupplyArea,
            EmployeeImportCargo.EmployeeImportHeaderFields.VideregiveringDato
        };

        /// <summary>
        /// Evaluerer alle feltverdier og setter opp filtre for faktisk redigering
        /// </summary>
        /// <param name="output"></param>
        /// <param name="pfield"></param>
        /// <param name="pfieldValue"></param>
        private static void SetupPfieldFilter(object output, int pfield, string pfieldValue)
        {
            // Binding through dynamic is resolved at run time: output must expose a PfieldValues
            // member whose indexer takes an int key and a string value, otherwise the assignment
            // throws a RuntimeBinderException instead of failing at compile time.
            dynamic ent = (dynamic)output;
            // A null pfieldValue is still written, so the pfield entry is recorded even when no
            // value came from the input; the three Com* converters in GetConverters always pass
            // null this way.
            ent.PfieldValues[pfield] = pfieldValue;
        }

        /// <summary>
        /// Evaluering for alleverdier og setter opp filtre for faktisk redigering
        /// </summary>
        /// <param name="supportData"></param>
        public static Dictionary<string, Action<object, object>> GetConverters(ImportCargo.EmployeeImportSupportData supportData) {

            // A new dictionary is built on each call, keyed by header field name, and every lambda
            // closes over supportData, so lookups read that instance's lists when the converter
            // runs, not when it is built. Dictionary.Add throws ArgumentException if two header
            // constants share the same string value. Every key added here also appears in
            // FieldsThatUpdatePosition, which additionally lists StartDateString and
            // StopDateString that have no converter in this method.
            var converters = new Dictionary<string, Action<object, object>>();
            // Coded fields pass the raw cell value and the matching supportData list to
            // IdOrTextOrNo and store its result under the stored-procedure pfield id; the same
            // pattern repeats for every list-backed field below.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.BrisLender, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.BrisLenderID, IdOrTextOrNo(supportData, inputVal, supportData.BrisLenders));
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.BusinessType, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.BusinessTypeID, IdOrTextOrNo(supportData, inputVal, supportData.BusinessTypes));
            });

            // The three Com* converters ignore inputVal entirely and store null for their pfield,
            // so only the presence of the column is recorded, never the cell's value.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ComSendOutSalaryStatement, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.ComSendOutSalStatement, null);
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ComSendProvisionStatement, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.ComSendProvisionStatement, null);
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ComSendReport, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.ComSendReport, null);
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ConcurrentBusinessType, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.ConcurrentBusinessTypeId, IdOrTextOrNo(supportData, inputVal, supportData.ConcurrentBusinessTypes));
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Department, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.DepartmentID, IdOrTextOrNo(supportData, inputVal, supportData.Departments));
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.EmployeeStatus, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.EmployeeStatusID, IdOrTextOrNo(supportData, inputVal, supportData.EmployeeStatuses));
            });

            // Text fields use 'as string': a cell that arrived as another type, such as a boxed
            // int, becomes null rather than being converted to text.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.EmployeeCode, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.EmployeeCode, inputVal as string);
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.FWL, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.FWL, inputVal as string);
            });

            // MarketArea is resolved against supportData.MarketAreas but stored under the
            // AgreementId pfield, so the header name and the pfield name differ here.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.MarketArea, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.AgreementId, IdOrTextOrNo(supportData, inputVal, supportData.MarketAreas));
            });

            // The manager cell is stored as-is under EmployeeManagerID, with no lookup in
            // supportData.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Manager, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.EmployeeManagerID, inputVal as string);
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PositionStatus, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.EmployeePositionStatusID, IdOrTextOrNo(supportData, inputVal, supportData.PositionStatuses));
            });

            // PrimaryPosition is stored as text here, so a boxed bool cell becomes null, while
            // GetEmployeePropertySetters reads the same header as bool?.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PrimaryPosition, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.PrimaryPosition, inputVal as string);
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ProductionSettlementOption, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.ProductionSettlementOption, IdOrTextOrNo(supportData, inputVal, supportData.ProductionSettlementOptions));
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Profession, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.ProfessionId, IdOrTextOrNo(supportData, inputVal, supportData.Professions));
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ProvisionRelation, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.ProvisionRelationId, IdOrTextOrNo(supportData, inputVal, supportData.ProvisionRelations));
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.RisState, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.RisStateID, IdOrTextOrNo(supportData, inputVal, supportData.RisStates));
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.RoleType, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.RoleTypeID, IdOrTextOrNo(supportData, inputVal, supportData.RoleTypes));
            });

            // Only a boxed DateTime survives the 'as DateTime?' cast; a date still in text form
            // yields null. DateTime.ToString() without a format uses the current culture, so the
            // stored text depends on the thread culture.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.StartDate, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.StartDate, (inputVal as DateTime?)?.ToString());
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.StatisticalSupplyArea, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.StatisticalSupplyAreaID, IdOrTextOrNo(supportData, inputVal, supportData.StatisticalSupplyAreas));
            });

            // Only a boxed int is accepted: the text "12" or a long 12 both give null, while int
            // 12 gives "12". RenleniaConsultantId below follows the same rule.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.RenleniaCode, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.RenleniaCode, (inputVal as int?)?.ToString());
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.RenleniaConsultantId, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.RenleniaConsultantId, (inputVal as int?)?.ToString());
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.StopDate, (output, inputVal) => {
                // StopDate uses the same DateTime-to-text conversion as StartDate; a blank cell or
                // a date in text form yields a null pfield value.
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.StopDate, (inputVal as DateTime?)?.ToString());
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.SuppliedArea, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.SuppliedAreaID, IdOrTextOrNo(supportData, inputVal, supportData.SuppliedAreas));
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.SupplyArea, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.SupplyAreaID, IdOrTextOrNo(supportData, inputVal, supportData.SupplyAreas));
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.VideregiveringDato, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.VideregiveringDato, (inputVal as DateTime?)?.ToString());
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.WorkLocation, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.WorkLocationID, IdOrTextOrNo(supportData, inputVal, supportData.WorkLocations));
            });

            // PositionInstruction maps to the Instruction pfield, a different name from the
            // header.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PositionInstruction, (output, inputVal) => {
                SetupPfieldFilter(output, Database.Stored_Procedures.EmployeePosition.Pfield.Instruction, inputVal as string);
            });

            return converters;
        }

        /// <summary>
        /// Evaluerer alle feltverdier og setter opp filtre for faktisk redigering.
        /// NB: Impementasjonen bør tilpasses kundespesifikke krav ang. mapping av felter.
        /// </summary>
        public static Dictionary<string, Action<object, object>> GetEmployeeConverters(ImportCargo.EmployeeImportSupportData _supportData) {

            // Unlike GetConverters, these lambdas write directly to named properties of output
            // through dynamic, so output must have SexID, NationalityID and the PF properties set
            // below, or the call throws at run time. The _supportData argument is captured for the
            // nationality and payment-scheme lookups.
            var converters = new Dictionary<string, Action<object, object>>();

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.KjonnTypeKortNavn, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // Non-string, null or empty input skips this block and clears SexID to null at the
                // end.
                if (inputVal is string inpStr && !string.IsNullOrEmpty(inpStr)) {

                    // Matching uses CurrentCultureIgnoreCase, so "MANN", "m" or "1" give '1',
                    // "Kvinne", "k" or "2" give '2', and "ukjent" or "U" clear it. The values
                    // assigned are char literals, not ints.
                    if (inpStr.Equals("ukjent", StringComparison.CurrentCultureIgnoreCase) || inpStr.Equals("u", StringComparison.CurrentCultureIgnoreCase)) {
                        ent.SexID = null;
                    } else if (inpStr.Equals("mann", StringComparison.CurrentCultureIgnoreCase) || inpStr.Equals("m", StringComparison.CurrentCultureIgnoreCase)) {
                        ent.SexID = '1';
                    } else if (inpStr.Equals("kvinne", StringComparison.CurrentCultureIgnoreCase) || inpStr.Equals("k", StringComparison.CurrentCultureIgnoreCase)) {
                        ent.SexID = '2';
                    } else if (inpStr.Equals("1", StringComparison.CurrentCultureIgnoreCase)) {
                        ent.SexID = '1';
                    } else if (inpStr.Equals("2", StringComparison.CurrentCultureIgnoreCase)) {
                        ent.SexID = '2';
                    }
                    // A non-empty string that matches none of the branches, such as "x", returns
                    // here without assigning, so SexID keeps whatever the entity held before.
                    return;
                }
                ent.SexID = null;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Nationality, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // NationalityID takes whatever IdOrTextOrNo returns for the raw cell value and the
                // Nationalities list; inputVal is not type-checked first.
                ent.NationalityID = IdOrTextOrNo(_supportData, inputVal, _supportData.Nationalities);
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PFAcceptedDate, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // Anything other than a boxed DateTime, including a date in text form, sets
                // PFAcceptedDate to null.
                ent.PFAcceptedDate = (inputVal is DateTime d) ? d : (DateTime?)null;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PFCode, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.PFCode = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PFName, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.PFName = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PFPaymentSchemeId, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // The payment scheme is resolved against the EmployeePaymentSchemes list, not a
                // list named after the header.
                ent.PFPaymentSchemeId = IdOrTextOrNo(_supportData, inputVal, _supportData.EmployeePaymentSchemes);
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PFShowOwnPrice, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // Boolean flags only accept a boxed bool: the text "true" or the number 1 both set
                // false, so a missing or differently typed cell resets the flag. The same rule
                // holds for PFTextMessageAct and PrivateAllowAutoReply.
                ent.PFShowOwnPrice = (inputVal is bool b) ? b : false;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PFTextMessageAct, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.PFTextMessageAct = (inputVal is bool b) ? b : false;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PFTextMessageNum, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.PFTextMessageNum = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PrivateAllowAutoReply, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.PrivateAllowAutoReply = (inputVal is bool b) ? b : false;
            });

            return converters;
        }

        /// <summary>
        /// Evaluerer alle feltverdier og setter opp filtre for faktisk redigering.
        /// NB: Impementasjonen bør tilpasses kundespesifikke krav ang. mapping av felter.
        /// </summary>
        public static Dictionary<string, Action<object, object>> GetPositionConverters(ImportCargo.EmployeeImportSupportData _supportData) {

            // Eight position fields are written straight onto output through dynamic. The text
            // fields use 'as string', and the only flag, IsPrioritizedInManScheduling, falls back
            // to false for non-bool input.
            var converters = new Dictionary<string, Action<object, object>>();

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AltinnFirmaListe, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.AltinnFirmaListe = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AltinnRolleId, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.AltinnRolleId = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AltinnRolleIdPlan, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.AltinnRolleIdPlan = inputVal as string;
            });

            // Here ArbeidsforholdIdPlan is written to a property of the same name, while
            // GetEmployeePropertySetters sends the same header to ForeignEmploymentKey.
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ArbeidsforholdIdPlan, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.ArbeidsforholdIdPlan = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Kvalifikasjonskode, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.Kvalifikasjonskode = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.IsPrioritizedInManScheduling, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.IsPrioritizedInManScheduling = (inputVal is bool b) ? b : false;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Location, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.Location = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.NationalEmployeeNo, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.NationalEmployeeNo = inputVal as string;
            });

            return converters;
        }

        /// <summary>
        /// Evaluerer alle feltverdier og setter opp filtre for faktisk redigering.
        /// NB: Impementasjonen bør tilpasses kundespesifikke krav ang. mapping av felter.
        /// </summary>
        public static Dictionary<string, Action<object, object>> GetManagerConverters() {

            // Maps manager columns onto a manager entity through dynamic. The header names carry a
            // Manager prefix while the target properties do not; for example, ManagerEmail writes
            // Emailadresse. Type lookups read _supportData from the enclosing class rather than
            // from an argument.
            var converters = new Dictionary<string, Action<object, object>>();

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerCompanyCodeNo, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.CompanyCodeNo = inputVal as string;

            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerCompanyCodeNoType, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // A string goes to IdOrTextOrNo, a boxed int also goes to IdOrTextOrNo as the
                // original object, and anything else, including null, gives 0. For example, 3 and
                // "3" both reach the lookup, while 3L gives 0.
                ent.CompanyCodeNoType = inputVal is string inpStr ? IdOrTextOrNo(_supportData, inpStr, _supportData.CompanyCodeNoTypes) : inputVal is int i ? IdOrTextOrNo(_supportData, inputVal, _supportData.CompanyCodeNoTypes) : 0;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerEmail, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // The target property is Emailadresse, not a name matching the header.
                ent.Emailadresse = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerFirstName, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.FirstName = inputVal as string;
            });
            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerLastName, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.LastName = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerPrimaryPhone, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.PrimaryPhone = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerPrimaryPhoneType, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // PrimaryPhoneType follows the same three-way rule against
                // ContactInformationTypes: a string or an int is looked up, and any other value
                // gives 0.
                ent.PrimaryPhoneType = inputVal is string inpStr ? IdOrTextOrNo(_supportData, inpStr, _supportData.ContactInformationTypes) : inputVal is int i ? IdOrTextOrNo(_supportData, inputVal, _supportData.ContactInformationTypes) : 0;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerSecondaryPhone, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                ent.SecondaryPhone = inputVal as string;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerTerminationDate, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // The explicit cast accepts null or a boxed DateTime; any other boxed type, such
                // as a date string, throws InvalidCastException from inside the converter.
                ent.TerminationDate = (DateTime?)inputVal;
            });

            converters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ManagerAddressCategory, (output, inputVal) => {
                dynamic ent = (dynamic)output;
                // Null, empty or whitespace input leaves AddressCategoryID unchanged, unlike the
                // sex converter, which clears its value.
                if (inputVal is string str && !string.IsNullOrWhiteSpace(str)) {

                    // Comparison is on ToLower(), which uses the current culture. "POST" maps to
                    // Post; "Besøk", "besok" or "bes" map to Besok; "hje" maps to HomeVisit; "ann"
                    // maps to Other. Any other text, such as "work", is stored as the raw string
                    // rather than one of the Person.AddressCategoryID values.
                    if (str.ToLower() == "post")
                        ent.AddressCategoryID = Person.AddressCategoryID.Post;
                    else if (str.ToLower() == "besok" || str.ToLower() == "besøk" || str.ToLower() == "bes")
                        ent.AddressCategoryID = Person.AddressCategoryID.Besok;
                    else if (str.ToLower() == "hjem" || str.ToLower() == "hje")
                        ent.AddressCategoryID = Person.AddressCategoryID.HomeVisit;
                    else if (str.ToLower() == "annet" || str.ToLower() == "ann")
                        ent.AddressCategoryID = Person.AddressCategoryID.Other;
                    else
                        ent.AddressCategoryID = str;
                }
            });

            return converters;
        }

        /// <summary>
        /// Evaluerer alle feltverdier og setter opp filtre for faktisk redigering.
        /// NB: Impementasjonen bør tilpasses kundespesifikke krav ang. mapping av felter.
        /// </summary>
        public static Dictionary<string, Action<object, PersonCargoNew>> GetManagerPropertySetters(Func<object> getHeader, ITraceLog log) {

            // Unlike the converters, these setters take the cell value first and write typed
            // properties on a PersonCargoNew, so no dynamic binding is involved. Each call builds
            // a fresh dictionary. The identification type lookup reads _supportData from the
            // enclosing class.
            var propertySetters = new Dictionary<string, Action<object, PersonCargoNew>>();

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.FirstName, (inputVal, newPersonCard) => {
                var val = inputVal as string;
                newPersonCard.FirstName = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.LastName, (inputVal, newPersonCard) => {
                var val = inputVal as string;
                newPersonCard.LastName = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Emailadresse, (inputVal, newPersonCard) => {
                var val = inputVal as string;

                // The e-mail contact is created on first use with ContactInformationID -1. Later
                // calls reuse the existing object and only overwrite ContactValue, so a second
                // e-mail value replaces the first.
                if (newPersonCard.EmailAddressContactInformation == null)
                    newPersonCard.EmailAddressContactInformation = new ContactInformationCargoNew() { ContactInformationID = -1 };

                newPersonCard.EmailAddressContactInformation.ContactValue = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PersonnumberOrg, (inputVal, newPersonCard) => {
                var val = inputVal as string;
                newPersonCard.IdentificationNumber = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PersonnumberOrgType, (inputVal, newPersonCard) => {
                var val = inputVal as string;

                // The cell is looked up against IdentificationNumberTypes; a non-string cell
                // reaches the lookup as null because of the 'as string' cast above.
                var idNumTypeVal = IdOrTextOrNo(_supportData, val, _supportData.IdentificationNumberTypes);
                newPersonCard.IdentificationNumberTypeID = idNumTypeVal;

            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Titletext, (inputVal, newPersonCard) => {
                var val = inputVal as string;

                // Only this setter checks for a null card; the other setters in this method assume
                // newPersonCard is non-null.
                if (newPersonCard == null)
                    return;

                // Private is created on first use, so the title can be stored even on a card built
                // without private details.
                if (newPersonCard.Private == null)
                    newPersonCard.Private = new PersonCargoNewPrivate();

                newPersonCard.Private.Titletext = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AdresseKategori, (inputVal, newPersonCard) => {
                // The cell value is ignored. Each call appends one new address with AddressID and
                // AddressCategoryID -1, post-address usage and resident status, so running this
                // setter twice for one card gives two entries.
                var onAddress = new AddressCargoNew() {
                    AddressID = -1,
                    AddressCategoryID = -1,
                    IsActive = true,
                    AddressUsageType = AddressUsageTypeEnum.AvenuePersonPostAddress,
                    AddressStatus = AddressStatus.Bosatt
                };

                // Only AddressID, AddressCategoryID and AddressUsageType are carried from
                // onAddress into the PersonCargoNewAddress; MerchantQualifierIdentifier is set to
                // null explicitly.
                var newAdd = new PersonCargoNewAddress();
                newAdd.AddressID = onAddress.AddressID;
                newAdd.AddressCategoryID = onAddress.AddressCategoryID;
                newAdd.AddressUsageType = onAddress.AddressUsageType;
                newAdd.MerchantQualifierIdentifier = null;

                // newPersonCard.Address must already be a list; this setter does not create it.
                newPersonCard.Address.Add(newAdd);
            });


            return propertySetters;
        }

        /// <summary>
        /// Evaluerer alle feltverdier og setter opp filtre for faktisk redigering.
        /// NB: Impementasjonen bør tilpasses kundespesifikke krav ang. mapping av felter.
        /// </summary>
        public static Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, ImportCargo.EmployeeImportSupportData>> GetPropertySetters(
            ImportCargo.EmployeeImportSupportData supportData, Func<object> getHeader, ITraceLog log) {

            // Union on KeyValuePair compares key and delegate together, and each delegate is a
            // distinct closure. A header present in both sets would therefore survive Union twice
            // and make ToDictionary throw ArgumentException, so the two sets' keys must stay
            // disjoint. They currently are: the seven position keys appear nowhere in the employee
            // set. The overload called here is the one without importType.
            return GetEmployeePropertySetters(supportData, getHeader, log).Union(
                GetPositionPropertySetters(supportData, getHeader, log)).ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Evaluerer alle feltverdier og setter opp filtre for faktisk redigering.
        /// NB: Impementasjonen bør tilpasses kundespesifikke krav ang. mapping av felter.
        /// </summary>
        public static Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, ImportCargo.EmployeeImportSupportData>> GetEmployeePropertySetters(
            ImportCargo.EmployeeImportSupportData _supportData, Func<object> getHeader, ITraceLog Log)
        {

            // Each setter receives the cell value, the person card, the position and a support
            // data object at call time. Lookups pass that call-time overallSupport as
            // IdOrTextOrNo's first argument but take the list from the _supportData captured here,
            // so the two can come from different instances.
            var propertySetters = new Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, ImportCargo.EmployeeImportSupportData>>(); ;

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ArbeidsforholdIdPlan, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                // The ArbeidsforholdIdPlan header fills ForeignEmploymentKey on the position, not
                // a property of the same name.
                newPos.ForeignEmploymentKey = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.BasicWage, (inputVal, newPersonCard, newPos, overallSupport) => {
                // Only a boxed decimal is kept; a double 1500.0 or the text "1500" both give
                // WageBase 0.
                newPos.WageBase = (inputVal is decimal d) ? d : 0;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.BrisLender, (inputVal, newPersonCard, newPos, overallSupport) => {
                // Coded columns are cast with 'as string' before lookup, so an int id cell reaches
                // IdOrTextOrNo as null; this holds for every lookup setter in this method.
                var val = inputVal as string;
                newPos.BrisLender = IdOrTextOrNo(overallSupport, val, _supportData.BrisLenders);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.BusinessType, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.BusinessType = IdOrTextOrNo(overallSupport, val, _supportData.BusinessTypes);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ComSendOutSalaryStatement, (inputVal, newPersonCard, newPos, overallSupport) => {
                // 'as bool?' turns anything but a boxed bool into null, which '?? false' maps to
                // false; the other Com* setters and PrimaryPosition do the same.
                var val = inputVal as bool?;
                newPos.ComSendOutSalaryStatement = val ?? false;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ComSendProvisionStatement, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as bool?;
                newPos.ComSendProvisionStatement = val ?? false;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ComSendReport, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as bool?;
                newPos.ComSendReport = val ?? false;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ConcurrentBusinessType, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.ConcurrentBusinessType = IdOrTextOrNo(overallSupport, val, _supportData.ConcurrentBusinessTypes);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Department, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.DepartmentID = IdOrTextOrNo(overallSupport, val, _supportData.Departments);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.EmployeeCode, (inputVal, newPersonCard, newPos, overallSupport) => {
                // EmployeeCode is only logged; neither the position nor the card is changed by
                // this column.
                var employeeCode = inputVal as string;

                Log.Debug($"Employee (Ansatt) - EmployeeCode: {employeeCode}");
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.EmployeeStatus, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.EmployeeStatusID = IdOrTextOrNo(overallSupport, val, _supportData.EmployeeStatuses);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.FirstName, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;

                // Names are written only to a new card, meaning one whose Id is null or below 1.
                // For an existing card, for example Id 42, the value is logged and the stored name
                // is kept. A null card also takes the else branch and logs an empty id.
                if (newPersonCard != null && (newPersonCard.Id == null || newPersonCard.Id < 1))
                {
                    Log.Debug($"Setting first name from column \"{EmployeeImportCargo.EmployeeImportHeaderFields.FirstName}\": {val} ");
                    newPersonCard.FirstName = val;
                }
                else
                {
                    Log.Debug($"First name from column \"{EmployeeImportCargo.EmployeeImportHeaderFields.FirstName}\": {val} set on card with id: {newPersonCard?.Id} ");
                }
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.FWL, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.FWL = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.LastName, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;

                if (newPersonCard != null && (newPersonCard.Id == null || newPersonCard.Id < 1))
                {
                    Log.Debug($"Setting last name from column \"{EmployeeImportCargo.EmployeeImportHeaderFields.LastName}\": {val} ");
                    newPersonCard.LastName = val;
                }
                else
                {
                    Log.Debug($"Last name from column \"{EmployeeImportCargo.EmployeeImportHeaderFields.LastName}\": {val} set on card with id: {newPersonCard?.Id} ");
                }
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.MarketArea, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.MarketArea = IdOrTextOrNo(overallSupport, val, _supportData.MarketAreas);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Personnumber, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;

                // Personnumber follows the same new-card rule, so this column cannot change the
                // identification number of an existing person.
                if (newPersonCard != null && (newPersonCard.Id == null || newPersonCard.Id < 1))
                {
                    Log.Debug($"Setting IdentificationNumber from column \"{EmployeeImportCargo.EmployeeImportHeaderFields.Personnumber}\": {val}");
                    newPersonCard.IdentificationNumber = val;
                }
                else
                {
                    Log.Debug($"IdentificationNumber from column \"{EmployeeImportCargo.EmployeeImportHeaderFields.Personnumber}\": {val} set on card with id: {newPersonCard?.Id} ");
                }
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PersonnumberOrg, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;

                 // Unlike Personnumber, this setter writes regardless of the card's Id, so it also
                 // replaces the identification number on an existing card.
                 newPersonCard.IdentificationNumber = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PersonnumberOrgType, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;

                // The lookup runs before the Id check, so the resolved value is logged in both
                // branches even when it is not written.
                var node = IdOrTextOrNo(overallSupport, val, _supportData.IdentificationNumberTypes);

                if (newPersonCard != null && (newPersonCard.Id == null || newPersonCard.Id < 1))
                {

                    Log.Debug($"Setting IdentificationNumberType from column \"{EmployeeImportCargo.EmployeeImportHeaderFields.PersonnumberOrgType}\": {val}: {node}");
                    newPersonCard.IdentificationNumberTypeID = node;
                }
                else
                {
                    Log.Debug($"IdentificationNumberType from column \"{EmployeeImportCargo.EmployeeImportHeaderFields.PersonnumberOrgType}\": {val}:{node} set on card with id: {newPersonCard?.Id} ");
                }
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PositionInstruction, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                // PositionInstruction fills Instruction on the position, matching the Instruction
                // pfield used in GetConverters.
                newPos.Instruction = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PositionStatus, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.PositionStatus = IdOrTextOrNo(overallSupport, val, _supportData.PositionStatuses);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.PrimaryPosition, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as bool?;
                // Here PrimaryPosition is a bool, defaulting to false for any non-bool cell.
                newPos.PrimaryPosition = val ?? false;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ProductionSettlementOption, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.ProductionSettlementOption = IdOrTextOrNo(overallSupport, val, _supportData.ProductionSettlementOptions);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Profession, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.Profession = IdOrTextOrNo(overallSupport, val, _supportData.Professions);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.ProvisionRelation, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.ProvisionRelation = IdOrTextOrNo(overallSupport, val, _supportData.ProvisionRelations);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.RisState, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.RISState = IdOrTextOrNo(overallSupport, val, _supportData.RisStates);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.RoleType, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.RoleType = IdOrTextOrNo(overallSupport, val, _supportData.RoleTypes);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.StartDate, (inputVal, newPersonCard, newPos, overallSupport) => {
                // A null or non-DateTime cell leaves StartDate as it was, unlike the StopDate
                // setter below, which clears its value.
                var val = inputVal as DateTime?;
                if (val != null)
                    newPos.StartDate = val.Value;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.StartDateString, (inputVal, newPersonCard, newPos, overallSupport) => {
                // The text column is used only while StartDate is still null. A date already set,
                // either by the StartDate setter if it ran first or from an existing position, is
                // kept and only logged.
                if (newPos.StartDate == null)
                {
                    var val = inputVal as string;

                    DateTime result;
                    // The full text is tried first with DateTime.TryParse under the current
                    // culture. If that fails and the text has at least four characters, only its
                    // first four characters are tried, and a success there is stored.
                    if (!DateTime.TryParse(val, out result))
                    {
                        if (val != null && val.Length >= 4)
                        {
                            if (DateTime.TryParse(val.Substring(0, 4), out result))
                            {
                                newPos.StartDate = result;
                                return;
                            }
                            Log.Error($"Kunne ikke konvertere startdato {val}, kontrakter har ikke en startdato!");
                        }

                        Log.Error($"Kunne ikke konvertere startdato {val}, kontrakter har ikke en startdato!");
                        // On failure StartDate stays null; the error is logged and no exception is
                        // raised.
                        return;
                    }

                    // A successful parse of the full text is stored directly.
                    newPos.StartDate = result;
                }
                else
                {
                    Log.Debug($"Startdato bevarer eksisterende verdi: {newPos.StartDate}.");
                }

            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.StatisticalSupplyArea, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.StatisticalSupplyArea = IdOrTextOrNo(overallSupport, val, _supportData.StatisticalSupplyAreas);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.StopDate, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as DateTime?;
                // This setter assigns StopDate on every call: a non-DateTime cell clears it to
                // null.
                newPos.StopDate = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.StopDateString, (inputVal, newPersonCard, newPos, overallSupport) => {
                // As with StartDateString, the text is parsed only when no stop date is set yet,
                // and the fallback to the first four characters works the same way.
                if (newPos.StopDate == null)
                {
                    var val = inputVal as string;

                    if (string.IsNullOrEmpty(val))
                    {
                        // Sikrer at man ikke bruker det er string.Empty finnes som verdi.
                        newPos.StopDate = null;
                    }
                    else
                    {
                        DateTime result;
                        if (!DateTime.TryParse(val, out result))
                        {
                            if (val.Length >= 4)
                            {
                                if (DateTime.TryParse(val.Substring(0, 4), out result))
                                {
                                    newPos.StopDate = result;
                                    return;
                                }
                            }

                            // When neither parse succeeds, StopDate stays null and only an error
                            // is logged.
                            Log.Error($"Kunne ikke konvertere stoppdato {val} til DateTime - sjekk påkrevet format!");
                            return;
                        }

                        newPos.StopDate = result;
                    }
                }
                else
                {
                    // An existing stop date is kept and only logged at debug level.
                    Log.Debug($"Stoppdato bevarer existerende verdi: {newPos.StopDate}.");
                }
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.SuppliedArea, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.SuppliedArea = IdOrTextOrNo(overallSupport, val, _supportData.SuppliedAreas);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.SupplyArea, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.SupplyArea = IdOrTextOrNo(overallSupport, val, _supportData.SupplyAreas);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.VideregiveringDato, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as DateTime?;
                // A non-DateTime cell clears VideregiveringDato to null.
                newPos.VideregiveringDato = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.WorkLocation, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.WorkLocation = IdOrTextOrNo(overallSupport, val, _supportData.WorkLocations);
            });

            return propertySetters;
        }

        /// <summary>
        /// Builds the seven position setters that GetPropertySetters merges with the employee set.
        /// They only touch newPos, never the person card or the support data.
        /// </summary>
        public static Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, ImportCargo.EmployeeImportSupportData>> GetPositionPropertySetters(
            ImportCargo.EmployeeImportSupportData _supportData, Func<object> getHeader, ITraceLog Log) {

            var propertySetters = new Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, ImportCargo.EmployeeImportSupportData>>(); ;

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AltinnFirmaListe, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.AltinnFirmaListe = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AltinnRolleId, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.AltinnRolleId = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AltinnRolleIdPlan, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.AltinnRolleIdPlan = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Kvalifikasjonskode, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                // A missing or non-string cell gives an empty string rather than null, so
                // Kvalifikasjonskode is non-null after this setter runs.
                newPos.Kvalifikasjonskode = val ?? "";
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.IsPrioritizedInManScheduling, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as bool?;
                // The flag is set through SetPrioritizedInManScheduling instead of a property
                // assignment; non-bool input passes false.
                newPos.SetPrioritizedInManScheduling(val ?? false);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Location, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.Location = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.NationalEmployeeNo, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.NationalEmployeeNo = val;
            });

            return propertySetters;
        }

        /// <summary>
        /// Builds the same seven setters, with the same behaviour, as the overload above.
        /// GetPropertySetters calls the other overload, so a change made to one overload does not
        /// carry over to the other.
        /// </summary>
        public static Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, ImportCargo.EmployeeImportSupportData>> GetPositionPropertySetters(
            ImportCargo.EmployeeImportSupportData _supportData, Func<object> getHeader, EmployeePositionImportTypeEnum importType, ITraceLog Log) {

            var propertySetters = new Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, ImportCargo.EmployeeImportSupportData>>(); ;

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AltinnFirmaListe, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.AltinnFirmaListe = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AltinnRolleId, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.AltinnRolleId = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.AltinnRolleIdPlan, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.AltinnRolleIdPlan = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Kvalifikasjonskode, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.Kvalifikasjonskode = val ?? "";
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.IsPrioritizedInManScheduling, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as bool?;
                newPos.SetPrioritizedInManScheduling(val ?? false);
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.Location, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.Location = val;
            });

            propertySetters.Add(EmployeeImportCargo.EmployeeImportHeaderFields.NationalEmployeeNo, (inputVal, newPersonCard, newPos, overallSupport) => {
                var val = inputVal as string;
                newPos.NationalEmployeeNo = val;
            });

            return propertySetters;
        }
    }
}
