using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Person;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Service;
using Calmeria.Service.AML;
using Calmeria.Service.Configuration;
using Calmeria.Resources;
using Calmeria.Service.Staffing;
using Calmeria.Service.Assignments;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Sikkerhet;
using SupportLibrary.Extensions;

namespace Calmeria.Service.Person
{
    public class PersonService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(PersonService));

        private readonly EmployeeService _employeeService;
        private readonly AnsattService _ansattService;
        private readonly BrukerService _brukerService;
        private readonly SikkerhetService _sikkerhetService;
        private readonly GrunndataService _grunndataService;
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        private readonly EmployeeChildrenService _ecService = new EmployeeChildrenService();
        private readonly AMLService _amlService = new AMLService();

        public PersonService()
        {
            Log.TraceEntry();
            _employeeService = new EmployeeService();
            _ansattService = new AnsattService();
            _brukerService = new BrukerService();
            _sikkerhetService = new SikkerhetService();
            _grunndataService = new GrunndataService();
            Log.TraceExit();
        }

        #region GetPersonNew

        public PersonCargoNew GetPersonNew(int employeeId)
        {
            return GetPersonNew(employeeId, null);
        }

        internal PersonCargoNew GetPersonNew(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            PersonCargoNew person;

            try
            {
                var employee = _employeeService.GetEmployee(employeeId, t);
                var childs = new RelationCargoList<EmployeeChildrenCargo>(new EmployeeChildrenService().ListEmployeeChildrens(employeeId, t));
                var passordInfoAnsatt = _sikkerhetService.HentPassordInfo(employee.EmployeeId, t);
                var ansattFritekst = AnsattService.ListAnsattFritekst(employee.EmployeeId, t);
                var employeeAmlSetup = AnsattService.ListEmployeeAMLSetups(employeeId, t);

                // Henter brukeren som har kobling til ansatt
                var bruker = _brukerService.HentBruker(employee.EmployeeId, t);

                RelationList<string, int> brukerBrukergruppeList = null;
                RelationList<string, long> brukerKstedList = null;
                RelationList<string, int> brukerKostnadsStedOppsett = null;
                List<PositionAssignment> positionAssignments = new List<PositionAssignment>();
                List<long> positionsNotWanted = new List<long>();
                List<int> departmentAssignments = new List<int>();
                RelationList<string, long> brukerCalenderSeries = null;
                RelationList<string, long> brukerSchemaSeries = null;
                RelationList<string, int> brukerEksportFirma = null;
                GeneriskIdOgVerdiListe<string, string> brukerPfeltOppsettList = null;
                PassordInfoCargo passordInfoBruker = null;

                if (bruker != null)
                {
                    brukerBrukergruppeList = BrukerService.ListBrukerBrukerGruppe(t, bruker.BrukerId);
                    brukerKstedList = BrukerService.ListBrukerKsted(bruker.BrukerId, t);
                    brukerKostnadsStedOppsett = BrukerService.ListUserCostCenterSetup(bruker.BrukerId, t);
                    departmentAssignments = _assignmentsService.ListUsersDepartmentAssignments(bruker.BrukerId, t).Select(x => x.Second).ToList();
                    positionAssignments = _assignmentsService.ListAllUserAssignedPositionsAsMiniCargos(bruker.BrukerId, t, AssignmentQueryType.ExplicitAssignments).Values.Select(x => new PositionAssignment(x.PositionId,x.ReadOnly)).ToList();
                    positionsNotWanted = _assignmentsService.ListUnwantedPositionsForUser(bruker.BrukerId, t).ToList();
                    brukerPfeltOppsettList = _brukerService.ListBrukerPfeltOppsett(bruker.BrukerId, t);
                    passordInfoBruker = _sikkerhetService.HentPassordInfo(bruker.BrukerId, t);
                    brukerCalenderSeries = BrukerService.ListCalenderSeriesBruker(bruker.BrukerId, t);
                    brukerSchemaSeries = BrukerService.ListSchemaSeriesBruker(bruker.BrukerId, t);
                    brukerEksportFirma = BrukerService.ListEksportFirmaBruker(bruker.BrukerId, t);
                }

                var skillAssignments = new SkillSetService().ListSkillAssignmentsForEmployee(employee.EmployeeId, t);

                // Lager et objekt som inneholder alt
                person = new PersonCargoNew(employee, passordInfoAnsatt, ansattFritekst, employeeAmlSetup, bruker,
                    passordInfoBruker, brukerBrukergruppeList, brukerKstedList, brukerKostnadsStedOppsett, departmentAssignments, positionAssignments, positionsNotWanted,
                    brukerPfeltOppsettList, brukerCalenderSeries, brukerSchemaSeries, brukerEksportFirma,
                    childs, skillAssignments);

                // BrukerId will be set in the person's relational lists only if person is User.
                // This has to be dynamically updated after the person object has been instantiated 
                // since we may have reloaded the users's data(when, for example, if the employee's enddate has changed and has triggered employeebrukerlogin to synchronize)
                // and therefore the brukerid may have changed since person was initiated with its constructor.
                if (person.IsBruker)
                {
                    // UpdateBrukerRelationId reads person.Bruker, so it runs only for Bruker
                    // persons.
                    UpdateBrukerRelationId(person);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // Only a transaction created here is aborted. A caller's transaction is left for
                // the caller to handle.
                if (transaction == null)
                {
                    t.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            person.PasswordHash = person.Password;
            // The loaded stored hash is kept in PasswordHash, and Password is replaced by a fixed
            // marker string. FixPassword compares against the same literal to detect an unchanged
            // password, so the two literals must stay identical.
            person.SetDefaultPassword("xyZab4Efzh#.yo");

            Log.TraceExit(person);
            return person;
        }

        public PersonCargoNew GetPersonNew(string brukerId)
        {
            return GetPersonNew(brukerId, null);
        }

        internal PersonCargoNew GetPersonNew(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            PersonCargoNew person;

            try
            {
                // Henter brukeren som har kobling til ansatt
                var bruker = _brukerService.HentBruker(brukerId, t);
                var brukerBrukergruppeList = BrukerService.ListBrukerBrukerGruppe(t, bruker.BrukerId);
                var brukerKstedList = BrukerService.ListBrukerKsted(bruker.BrukerId, t);
                var brukerKostnadsStedOppsett = BrukerService.ListUserCostCenterSetup(bruker.BrukerId, t);
                var departmentAssignments = _assignmentsService.ListUsersDepartmentAssignments(bruker.BrukerId, t).Select(x => x.Second).ToList();
                var positionsNotWanted = _assignmentsService.ListUnwantedPositionsForUser(bruker.BrukerId, t).ToList();
                var positionAssignments = _assignmentsService.ListAllUserAssignedPositionsAsMiniCargos(bruker.BrukerId, t, AssignmentQueryType.ExplicitAssignments).Values.Select(x => new PositionAssignment(x.PositionId, x.ReadOnly)).ToList();
                var brukerPfeltOppsettList = _brukerService.ListBrukerPfeltOppsett(bruker.BrukerId, t);
                var brukerCalenderSeries = BrukerService.ListCalenderSeriesBruker(bruker.BrukerId, t);
                var brukerSchemaSeries = BrukerService.ListSchemaSeriesBruker(bruker.BrukerId, t);
                var brukerEksportFirma = BrukerService.ListEksportFirmaBruker(bruker.BrukerId, t);
                var passordInfoBruker = _sikkerhetService.HentPassordInfo(bruker.BrukerId, t);

                PassordInfoCargo passordInfoAnsatt = null;
                RelationValueList<int, string, string> ansattFritekst = null;
                RelationCargoList<EmployeeAMLSetupCargo> employeeAmlSetup = null;
                EmployeeCargo employee = null;
                RelationCargoList<EmployeeChildrenCargo> childs = new RelationCargoList<EmployeeChildrenCargo>();

                // Sjekker hvorvidt brukeren har definert sine opplysninger som ansatt
                List<int> skillAssignments = null;
                // A negative Bruker EmployeeId means no linked employee, so no employee data is
                // loaded.
                if (bruker.EmployeeId >= 0)
                {
                    try
                    {
                        employee = _employeeService.GetEmployee(bruker.EmployeeId, t);
                        // An employee with no positions is treated as absent.
                        if (employee.AllPositions.Count == 0)
                        {
                            // If all the user's employee positions are deleted its data will not show up when editing the user anyway
                            employee = null;
                        }
                    }
                    catch (DataNotFoundException e)
                    {
                        Log.TraceCatch("Tried finding manager employee state for person but didnt", e);
                    }

                    if (employee != null)
                    {
                        // Henter skillInfo for ansatten 
                        skillAssignments = new SkillSetService().ListSkillAssignmentsForEmployee(employee.EmployeeId, t);

                        // Henter brukerens opplysninger som ansatt
                        passordInfoAnsatt = _sikkerhetService.HentPassordInfo(employee.EmployeeId, t);
                        ansattFritekst = AnsattService.ListAnsattFritekst(employee.EmployeeId, t);
                        employeeAmlSetup = AnsattService.ListEmployeeAMLSetups(employee.EmployeeId, t);
                        childs = new RelationCargoList<EmployeeChildrenCargo>(new EmployeeChildrenService().ListEmployeeChildrens(bruker.EmployeeId, t));
                    }
                }

                // Lager et objekt som inneholder alt
                person = new PersonCargoNew(employee, passordInfoAnsatt, ansattFritekst, employeeAmlSetup, bruker, passordInfoBruker, brukerBrukergruppeList,
                    brukerKstedList, brukerKostnadsStedOppsett, departmentAssignments, positionAssignments, positionsNotWanted,
                    brukerPfeltOppsettList, brukerCalenderSeries, brukerSchemaSeries, brukerEksportFirma,
                    childs, skillAssignments);

                // BrukerId will be set in the person's relational lists only if person is User.
                // This has to be dynamically updated after the person object has been instantiated 
                // since we may have reloaded the users's data(when, for example, if the employee's enddate has changed and has triggered employeebrukerlogin to synchronize)
                // and therefore the brukerid may have changed since person was initiated with its constructor.
                if (person.IsBruker)
                {
                    UpdateBrukerRelationId(person);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            person.PasswordHash = person.Password;
            // Same marker as in the employee-id overload, and it must match the literal checked in
            // FixPassword.
            person.SetDefaultPassword("xyZab4Efzh#.yo");

            Log.TraceExit(person);
            return person;
        }

        public PersonCargoNew GetPersonByExternalEmployeeId(long externalEmployeeId)
        {
            return GetPersonByExternalEmployeeId(externalEmployeeId, null);
        }

        internal PersonCargoNew GetPersonByExternalEmployeeId(long externalEmployeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalEmployeeId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            PersonCargoNew person;

            try
            {
                int employeeId = _employeeService.GetEmployeeIdFromExternalEmployeeId(externalEmployeeId, t);
                person = GetPersonNew(employeeId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(person);
            return person;
        }

        #endregion

        #region GetPersonNewMin
        

        public PersonCargoNew GetPersonNewMin(int employeeId)
        {
            return GetPersonNewMin(employeeId, null, null);
        }

        public PersonCargoNew GetPersonNewMin(string managerId, bool includeDeletedPositions = false)
        {
            return GetPersonNewMin(null, managerId, null, includeDeletedPositions);
        }

        internal PersonCargoNew GetPersonNewMin(int? employeeId, string managerId, ITransactionHelper transaction, bool includeDeletedPositions = false)
        {
            Log.TraceEntry(employeeId, managerId, transaction, includeDeletedPositions);
            var t = DataHelper.GetTransactionObject(transaction);

            PersonCargoNew person;

            try
            {
                EmployeeCargo employee = null;
                RelationList<string, int> brukerBrukergruppeList = null;
                int? accessLevel = null;

                BrukerCargo bruker;

                if (employeeId != null)
                {
                    employee = _employeeService.GetEmployee(employeeId.Value, t);
                    bruker = _brukerService.HentBruker(employeeId.Value, t);
                }
                else
                {
                    bruker = _brukerService.HentBruker(managerId, t);

                    var empId = bruker.EmployeeId;
                    // int.MinValue marks a Bruker with no linked employee.
                    if (empId != int.MinValue)
                    {
                        try
                        {
                            employee = _employeeService.GetEmployee(empId, t, includeDeletedPositions);

                            if (employee.AllPositions.IsNullOrEmpty())
                            {
                                // If all the user's employee positions are deleted its data will not show up when editing the user anyway
                                employee = null;
                            }
                        }
                        catch (DataNotFoundException e)
                        {
                            // This is ok if we expect to delete all
                            if (includeDeletedPositions) throw;

                            Log.TraceCatch("Tried finding manager employee state for person but didnt", e);
                        }
                    }
                }

                if (bruker != null)
                {
                    brukerBrukergruppeList = BrukerService.ListBrukerBrukerGruppe(t, bruker.BrukerId);
                    // The access level is derived from the ids of the Bruker's user groups.
                    accessLevel = BrukerService.GetBrukerAccessLevel(t, brukerBrukergruppeList.Select(a => a.Second).ToArray());
                }

                // Lager et objekt som inneholder alt
                person = new PersonCargoNew(employee, bruker, brukerBrukergruppeList, accessLevel);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(person);
            return person;
        }

        #endregion

        /** Note that there is an alternate version of this method which imports all new and old positions instead. It is used for XTID groups instead.
         * XML groups are only concenered about new positions, gategorized as positions where startdate >= cutoffDate (or all great than or equal to the end of the period in CTT).
         * XTID on the other hand, need information about old positions in order to calculate overlap data and perform auto-splitting. Therefore, we have need to load the old positions from database.
         * When user issues a group, such as END/* (remove everyone) and provides no importdata, then we wont actually receive the positions in our import call.
         * In those cases, a group on a department level will only concern deleting positions in that department. When an XML group like that group is issued, the group functions simply as
         * a trigger to load the true effective group for the user from the xcel import file. The problem then becomes a problem, is that in XTID, we need to anticipate the group in
         * order to also import the correct group is SX is listening (finish, preview etc). When we can anticipate the effective group and it happens to be END, then we need to load the old positions for the user.
         * But it is accepted to no load new positions, since department_group import cannot change more (import another group like INT or INT/5035).
         * Therefore, we use a different method as to not break XML import rounds, which happen everyday for a large share of our customers.
         */
        public List<EmployeePositionCargoWithRelations> LoadMissingPositionsInListFromDb(PersonCargoNew person, List<EmployeePositionCargoWithRelations> newAndUpdatedPositions, DateTime? cutoffDate)
        {
            return LoadMissingPositionsInListFromDb(person,newAndUpdatedPositions, cutoffDate, null);
        }

        internal List<EmployeePositionCargoWithRelations> LoadMissingPositionsInListFromDb(PersonCargoNew person, List<EmployeePositionCargoWithRelations> newAndUpdatedPositions, DateTime? cutoffDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(person, newAndUpdatedPositions, cutoffDate, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            List<EmployeePositionCargoWithRelations> allPositions;

            var missingPositions = new List<EmployeePositionCargoWithRelations>();

            try
            {
                // Keeps stored positions that are not new, not -1, and not in the incoming list.
                // The query is lazy and is only evaluated in the loop below.
                var positionIdsToAdd = person.Employee.AllPositions.Where(x => !x.IsNew && x.PositionId != -1 && newAndUpdatedPositions.TrueForAll(y => y.PositionId != x.PositionId));
                //gets the positions with the same employeeid from db

                if (cutoffDate != null)
                {
                    // We only want positions in the same time span as the other imported, updated ones.
                    // Since the cutoff is sanitized for some reason, positions will only be returned with end dates AFTER the cutoff and thus they cannot be identical.
                    positionIdsToAdd = positionIdsToAdd.Where(x => x.SanitizedEndDate < cutoffDate);
                }

                foreach (var positionId in positionIdsToAdd.Select(x => x.PositionId))
                {
                    missingPositions.Add(_employeeService.GetEmployeePositionCargoWithRelations(positionId, t));
                }

                // Stored positions come first, then the incoming ones.
                missingPositions.AddRange(newAndUpdatedPositions);
                allPositions = missingPositions;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(allPositions);
            return allPositions;
        }
        
        /** Note that there is an alternate version of this method which imports all new and old positions instead. It is used for XTID groups instead.
         * XML groups are only concenered about new positions, gategorized as positions where startdate >= cutoffDate (or all great than or equal to the end of the period in CTT).
         * XTID on the other hand, need information about old positions in order to calculate overlap data and perform auto-splitting. Therefore, we have need to load the old positions from database.
         * When user issues a group, such as END/* (remove everyone) and provides no importdata, then we wont actually receive the positions in our import call.
         * In those cases, a group on a department level will only concern deleting positions in that department. When an XML group like that group is issued, the group functions simply as
         * a trigger to load the true effective group for the user from the xcel import file. The problem then becomes a problem, is that in XTID, we need to anticipate the group in
         * order to also import the correct group is SX is listening (finish, preview etc). When we can anticipate the effective group and it happens to be END, then we need to load the old positions for the user.
         * But it is accepted to no load new positions, since department_group import cannot change more (import another group like INT or INT/5035).
         * Therefore, we use a different method as to not break XML import rounds, which happen everyday for a large share of our customers.
         */
        public List<EmployeePositionCargoWithRelations> LoadMissingPositionsFromFirmsNotIncludedInImport(PersonCargoNew person, List<EmployeePositionCargoWithRelations> newAndUpdatedPositions)
        {
            return LoadMissingPositionsFromFirmsNotIncludedInImport(person, newAndUpdatedPositions, null);
        }

        public List<EmployeePositionCargoWithRelations> LoadMissingPositionsFromFirmsNotIncludedInImport(PersonCargoNew person, List<EmployeePositionCargoWithRelations> newAndUpdatedPositions, ITransactionHelper transaction)
        {
            //gets a list of the companies used in imports
            var firms = newAndUpdatedPositions.Select(x => x.CompanyId).Distinct();

            //picks out positions not using company id of the import - all positions that are old from db
            var positionsToAdd = person.Employee.AllPositions.Where(x => firms.All(y => y != x.CompanyId)).Select(x => x.PositionId);

            var allPositions = new List<EmployeePositionCargoWithRelations>();

            return DataHelper.TransactionWrapper(transaction, t =>
            {
                foreach (var positionId in positionsToAdd)
                {
                    allPositions.Add(_employeeService.GetEmployeePositionCargoWithRelations(positionId, t));
                }

                allPositions.AddRange(newAndUpdatedPositions);
                return allPositions; // These are added in the end
            });
        }


        public void CheckDuplicateEmailForPersonCargoNew(PersonCargoNew person)
        {
            CheckDuplicateEmailForPersonCargoNew(person, null);
        }

        internal void CheckDuplicateEmailForPersonCargoNew(PersonCargoNew person, ITransactionHelper transaction)
        {
            CheckDuplicateEmail(person.IsAnsatt, person.IsBruker, person.EmployeeId, person.BrukerId,
                person.Employee?.Email, person.Bruker?.EpostAdresse, person.DontCheckLinkingInEmail, transaction);
        }

        private static List<EmployeePositionCargoWithRelations> GetCopyOfPositionRelationListWithEmployeeIdsSanitized(List<EmployeePositionCargoWithRelations> originalList, int newEmployeeId)
        {
            var copy = originalList.DeepCopy();
            foreach (var position in copy)
            {
                // Only new positions get the new employee id. The copy leaves the caller's list
                // untouched.
                if (position.IsNew) position.EmployeeId = newEmployeeId;
            }

            return copy;
        }

        /**Overload also used by ws-resources EmployeeSoap.cs*/
        public int SavePersonNew(PersonCargoNew person, EmployeePositionCargoWithRelations position, string brukerId, PositionShrinkOptions shrinkOptions = PositionShrinkOptions.ShrinkAccordingToDepartment | PositionShrinkOptions.ShrinkAccordingToFirm)
        {
            // A null position becomes an empty list rather than null, so no stored positions are
            // reloaded.
            var positions = position == null ? new List<EmployeePositionCargoWithRelations>() : new List<EmployeePositionCargoWithRelations> { position };
            return SavePersonSnapshot(person, positions, EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, true, null);
        }

        /**Should probably only be used for testing*/
        public int SavePersonNew(PersonCargoNew person, string brukerId, bool shouldUpdatePositionsEndDateWhenEqualsEmployeeEndDate)
        {
            return SavePersonSnapshot(person, null, EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, shouldUpdatePositionsEndDateWhenEqualsEmployeeEndDate, null);
        }

        // For XML import, we do not want to remove all old positions that has a shorter endDate than the entirety of the indata history
        [Log]
        public int SavePersonSnapshot(PersonCargoNew person, List<EmployeePositionCargoWithRelations> newAndUpdatedPositions, EmployeePositionImportTypeEnum importType, bool shouldUpdatePositionsEndDateWhenEqualsEmployeeEndDate)
        {
            return SavePersonSnapshot(person, newAndUpdatedPositions, importType, shouldUpdatePositionsEndDateWhenEqualsEmployeeEndDate, null);
        }

        /**
         * The result of this method is really just the latest input EmployeeId, or MinValue if current employee was not modified. It is used in other services to increment a counter.
         */
        [Log]
        internal int SavePersonSnapshot(PersonCargoNew person, List<EmployeePositionCargoWithRelations> newAndUpdatedPositions, EmployeePositionImportTypeEnum importType, bool shouldUpdatePositionsEndDateWhenEqualsEmployeeEndDate, ITransactionHelper transaction)
        {
            CheckAndGenerateRandomUserNameIfRequired(person);

            // this already happens in controller probably but also previously happened in AnsattService(SaveEmployee) 
            UpdateBrukersEmailAndNameFromEmployee(person);

            person.UpdatePersonType();

            ValidatePersonAndThrowOnErrors(person);

            var t = DataHelper.GetTransactionObject(transaction);

            int result;

            try
            {
                // The lock is taken first, so the database state read below cannot change under a
                // concurrent save of the same external employee.
                _employeeService.AcquireEmployeeLockByExternalId(person.ExternalEmployeeId, t);
                var logList = new List<string>();

                // With no position history for multiple positions -> can only be new imports
                if (!_grunndataService.IsPositionHistoryEnabled(t))
                {
                    logList.Add("Since Position History is not enabled in wt_system, import type is force set to WithoutImplicitDeletionAndSetsPreviousPositionEndDate.");
                    // Without position history only this import type is allowed. The end-date flag
                    // is forced to true along with it, whatever the caller passed.
                    importType = EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate;
                    shouldUpdatePositionsEndDateWhenEqualsEmployeeEndDate = true;
                }

                // This stays null for new persons. Later steps that read it are reached only when
                // the person is not new, or they null-check it.
                var personFromDb = person.IsNew ? null : LoadPersonFromDb(person, t);

                // This must run before any employee or Bruker save, because it decides whether
                // Password is hashed or replaced by the stored hash.
                FixPassword(person, personFromDb, logList, t);

                var changeBrukerId = false;
                var originalBrukerId = string.Empty;

                if (person.IsBruker)
                {
                    // The comparison ignores case, so a change that only alters letter case does
                    // not trigger a rename.
                    if (!string.IsNullOrEmpty(person.Bruker.OriginalBrukerID) &&
                        !string.Equals(person.Bruker.OriginalBrukerID, person.Bruker.BrukerId,
                            StringComparison.CurrentCultureIgnoreCase))
                    {
                        changeBrukerId = true;
                        logList.Add("BrukerId updated from " + person.Bruker.OriginalBrukerID + " to " +
                                    person.Bruker.BrukerId);
                        // The values are swapped on purpose. originalBrukerId now holds the
                        // requested new id, and person.BrukerId goes back to the existing id, so
                        // every save below targets the existing Bruker row.
                        // UpdateBrukerIdIfNecessary renames it last.
                        originalBrukerId = person.Bruker.BrukerId;
                        person.BrukerId = person.Bruker.OriginalBrukerID;
                    }
                }

                // Runs after the BrukerId swap, so the check uses the existing id, not the
                // requested one.
                ValidatePersonUserNameAndThrow(person, personFromDb, t);

                if (!string.IsNullOrEmpty(person.RemovedBrukerId))
                {
                    logList.Add(
                        string.Format(
                            "Removing email from User since the User ({0}) has been disconnected from its Employee ({1})",
                            person.RemovedBrukerId, person.EmployeeId));
                    _brukerService.DeleteBrukerEmail(person.RemovedBrukerId, t);
                }

                // Runs after RemovedBrukerId has had its e-mail cleared, so a disconnected
                // Bruker's old address does not count as a duplicate.
                CheckDuplicateEmailForPersonCargoNew(person, t);

                // Since the method can return void (e.g. XML import) we need an external variable to collect whether some PositionIds were deleted
                HashSet<long> deletedPositionIds = null;


                // Handles Ansatt state the employee and changes, including saving relational data to the employee
                if (person.IsAnsatt)
                {
                    // Must be done in case ansatt was created/updated though bruker/user interface
                    ValidateEmployeeIdAndBrukerIdInSyncForPerson(person);
                    var employeeId = HandleEmployeeUpdates(person, changeBrukerId, originalBrukerId, logList, t);

                    // Extended version of method shared by calls, just to simplify call making
                    var newAndUpdatedPositionsCopy = newAndUpdatedPositions != null
                        ? GetCopyOfPositionRelationListWithEmployeeIdsSanitized(newAndUpdatedPositions, employeeId)
                        : LoadMissingPositionsInListFromDb(person, new List<EmployeePositionCargoWithRelations>(), null, t);

                    // The actual call that either automatically deletes unmentioned positions (import on group level), or only executes imported positions (regular import)
                    if (newAndUpdatedPositionsCopy != null)
                    {
                        _employeeService.SaveEmployeePositionSnapshot(person.Employee, newAndUpdatedPositionsCopy,
                            AuditLogService.GetIdentity().BrukerId ?? "Administrasjon", importType, t,
                            logList, out deletedPositionIds, shouldUpdatePositionsEndDateWhenEqualsEmployeeEndDate,
                            personFromDb?.Employee);
                    }
                }

                // Delete or update user in accordance with CheckboxAssignedEmployee
                if (person.IsBruker)
                {
                    // Assignments to positions deleted by the snapshot are dropped before
                    // SaveBrukerChanges. Otherwise ReplaceUsersPositionAssignments would write
                    // them back.
                    if (deletedPositionIds?.Any() == true)
                    {
                        var removedCount = person.PositionAssignments.RemoveAll(pa => deletedPositionIds.Contains(pa.PositionId));
                        if (removedCount > 0)
                        {                            
                            logList.Add($"Removed {removedCount} assignments to deleted positions for user {person.Bruker.BrukerId}");
                        }
                    }
                    SaveBrukerChanges(person, logList, t);
                }
                else
                {
                    // Reads personFromDb.IsAnsatt whenever RemovedBrukerId is set, so that case
                    // needs a non-new person.
                    RemoveBrukerAssignmentsWhenBrukerRemovedFromPerson(person, personFromDb, t);
                }

                // Runs only when the removed Bruker is not the one still attached. Re-attaching
                // the same BrukerId keeps its login.
                if (!string.IsNullOrEmpty(person.RemovedBrukerId) &&
                    (person.Bruker == null || person.Bruker.BrukerId != person.RemovedBrukerId))
                {
                    RemoveBrukerFromPersonAndDisableBrukerLogin(person, t);
                }

                // This must run after SaveBrukerChanges, because the Bruker child data is saved
                // under the old id before the id itself is changed.
                UpdateBrukerIdIfNecessary(person, changeBrukerId, originalBrukerId, t);
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            // int.MinValue tells callers that no employee was involved. Otherwise the saved
            // EmployeeId is returned.
            result = int.MinValue;
            if (person.Employee != null)
            {
                result = person.Employee.EmployeeId;
            }

            Log.TraceExit(result);
            return result;
        }

        private int HandleEmployeeUpdates(PersonCargoNew person, bool changeBrukerId, string newBrukerId, List<string> log, ITransactionHelper t)
        {
            // New employees start at int.MinValue until SaveEmployee assigns a real id.
            var employeeId = person.IsAnsatt && !person.Employee.IsNew ? person.Employee.EmployeeId : int.MinValue;

            if (person.Employee.IsChanged)
            {
                // Pre-check: Upsert has no EmployeeId, so archivist IsNew=true&IsChanged=true
                // would always route to the INSERT branch in BasicPersonReplicatorService.Upsert
                if (person.Employee.IsNew && person.Employee.ExternalEmployeeId > 0)
                {
                    var existingId = _employeeService.GetEmployeeIdFromExternalEmployeeId(
                        person.Employee.ExternalEmployeeId, t);
                    if (existingId > 0)
                    {
                        Log.Info("SavePersonSnapshot: Upsert pre-check converted New→Existing " +
                                 $"for ExternalEmployeeId={person.Employee.ExternalEmployeeId}, EmployeeId={existingId}");
                        log.Add($"Employee with ExternalEmployeeId {person.Employee.ExternalEmployeeId} " +
                                $"already exists (ID: {existingId}), updating instead of inserting");
                        person.Employee.IsNew = false;
                        person.Employee.EmployeeId = existingId;
                        employeeId = existingId;
                    }
                }

                // Security check to ensure the legal amount of employees
                if (person.IsAnsatt && person.Employee.IsNew && !_sikkerhetService.CanAddAnotherEmployee(t))
                {
                    var ex = new ValidationException(WinTid.AntallLisenserNaadd) {ResourceName = "UserNameInUseByEmployeeNumber"};
                    throw ex;
                }

                if (changeBrukerId)
                {
                    log.Add("Synchronizing the Employee username with the changed BrukerId (" + newBrukerId + ")");
                    person.Employee.Username = newBrukerId;
                }

                person.Employee.LastChangedBy = AuditLogService.GetIdentity().BrukerId;
                // SickChildDays is recomputed from the children and custody flag on every changed
                // save, so any value set by the caller is overwritten.
                person.Employee.SickChildDays = _ecService.CalculateSickChildCount(person.EmployeeChildren, person.Employee.SoleCustody, t);
                log.Add("Recalculated SickChildCount.");

                employeeId = _employeeService.SaveEmployee(person.Employee, t);

                if (person.IsBruker)
                {
                    log.Add($"Ensuring the User {person.BrukerId} is connected with internal employee_id {employeeId}.");
                    // Keeps the Bruker linked to the id just returned. This matters most for new
                    // employees, whose id was int.MinValue before.
                    person.Bruker.EmployeeId = employeeId;
                }
            }


            // Ensures that the latest updated EmployeeId is also assigned to the Employee. This is a force-method used in the GUI
            if (person.Employee.EmployeeId == int.MinValue)
            {
                // Only fills in a missing id. An id already on the employee is left as it is.
                person.Employee.EmployeeId = employeeId;
            }

            UpdateAnsattRelationId(person);

            // long.MinValue marks password info that has not been linked yet. Example: for a new
            // employee saved as 512, the info gets EmployeeId 512.
            if (person.AnsattPassordInfo.EmployeeId == long.MinValue)
            {
                person.AnsattPassordInfo.EmployeeId = employeeId;
            }

            SaveAnsattLists(person, t);

            _sikkerhetService.LagrePassordInfo(person.AnsattPassordInfo, BrukerTypeEnum.Ansatt, t);

            // Only a concrete end date before today counts. An open-ended date never triggers this
            // cleanup.
            if (person.Employee.EndDate.Date < DateTime.Today.Date && !person.Employee.EndDate.IsWintidOpenEnded())
            {
                log.Add($"Employee enddate is historical ({person.Employee.EndDate:yyyy-MM-dd}). deleting password info and any WEA calculation results after end date.");

                // AnsattLokal slettes dersom ansatt er for gammel. Det samme må da skje her...
                _employeeService.DeleteResignedEmployeePasswords(person.Employee.EmployeeId, t);

                _amlService.DeleteAmlCalculatedSums(person.Employee.EmployeeId, person.Employee.EndDate, t);

                if (person.IsBruker && person.Bruker.FullmaktAktiv)
                {
                    log.Add("Employee end date is historical. Disabling Authorization (Fullmakt) configured on this User.");
                    // The changed flag is written later in SaveBrukerChanges, which runs after
                    // this method.
                    person.Bruker.FullmaktAktiv = false;
                }
            }

            return employeeId;
        }

        private void RemoveBrukerAssignmentsWhenBrukerRemovedFromPerson(PersonCargoNew person, PersonCargoNew personFromDb, ITransactionHelper t)
        {
            if (!string.IsNullOrEmpty(person.RemovedBrukerId))
            {
                // Manager links in departments and employee manager lists exist only when the old
                // person was an employee, so they are cleared only then.
                if (personFromDb.IsAnsatt)
                {
                    _ansattService.ChangeManagerIdInDepartments(personFromDb.EmployeeId, int.MinValue, t);
                    _employeeService.SetEmployeeIdToNullForUserFromEmployeeManagerIdList(personFromDb.EmployeeId, t);
                }

                _assignmentsService.DeleteDepartmentAssignmentsInListOrAllForUser(person.RemovedBrukerId, t, null);
                _assignmentsService.DeletePositionAssignmentsForUser(person.RemovedBrukerId, t);
                _brukerService.DeleteEksportFirmaBruker(person.RemovedBrukerId, t);
            }
        }

        /// <summary>
        /// User should always be connected to Bruker, but there are cases where it is not possible.
        /// For example, if an employee has been deleted, and we still want to keep the Bruker. An example is Employee.CHE and Dashboard.CHE, who shouldn't be deleted.
        /// In previous cases we just set the employeeId to -1 in table Bruker, but in that case we don't know the state anymore.
        /// The new solution is create a RemovedBrukerId, that is treated as use those are now disconnected. In that case we set the EmployeeId to int.MinValue in Bruker, and if the Employee is deleted we also need to end the Login for the Bruker
        /// </summary>
        private void RemoveBrukerFromPersonAndDisableBrukerLogin(
            PersonCargoNew person,
            ITransactionHelper t)
        {
            var bruker = _brukerService.HentBruker(person.RemovedBrukerId, t);
            // int.MinValue marks the Bruker as disconnected while keeping the row.
            bruker.EmployeeId = int.MinValue;
            _brukerService.SaveBruker(bruker, t);

            var passinfoBruker = _sikkerhetService.HentPassordInfo(person.RemovedBrukerId, t);
            // Login is blocked only if password info exists and is not already blocked, which
            // avoids a redundant write.
            if (passinfoBruker != null && !passinfoBruker.Sperret)
            {
                passinfoBruker.Sperret = true;
                _sikkerhetService.LagrePassordInfo(passinfoBruker, BrukerTypeEnum.Bruker, t);
            }
        }

        /** For XTID administration tool, an employee (and thus its person) might be assigned a different, new BrukerId while the unique person identifier for the person stays the same and so returning a EXTID and an updated BRUKERID might occur.*/
        private void UpdateBrukerIdIfNecessary(PersonCargoNew person, bool changeBrukerId, string newBrukerId, ITransactionHelper t)
        {
            if (changeBrukerId)
            {
                _brukerService.ChangeBrukerID(person.Bruker.BrukerId, newBrukerId, t);
                person.BrukerId = newBrukerId;
            }
        }

        private static void ValidateEmployeeIdAndBrukerIdInSyncForPerson(PersonCargoNew person)
        {
            if (person.IsAnsatt && person.IsBruker)
            {
                if (person.Employee.EmployeeId != person.Bruker.EmployeeId)
                {
                    throw new ArgumentException("Trying to save a Person who is both an employee and a user, but where the employee ID is different. " +
                                                $"(employee.employee_id = {person.Employee.EmployeeId}, Bruker.bruker_ansatt_nr={person.Bruker.EmployeeId}");
                }
                // The check ignores case. Example: "ola" and "OLA" are treated as the same
                // username.
                if (person.Employee.Username.ToUpper() != person.Bruker.BrukerId.ToUpper())
                {
                    throw new ArgumentException("Trying to save a Person who is both an employee and a user, but where bruker.bruker_id and employee.username are different. (Employee.Username = " + person.Employee.Username + ", Bruker.BrukerId= " + person.Bruker.BrukerId);
                }
            }
        }

        private void FixPassword(PersonCargoNew person, PersonCargoNew personFromDb, List<string> log, ITransactionHelper t)
        {
            // A new person without a password gets a random GUID, so the hashing below never
            // receives an empty value.
            if (person.IsNew && string.IsNullOrEmpty(person.Password))
            {
                log.Add("Creating random GUID password for new person");
                person.Password = Guid.NewGuid().ToString();
            }

            var isNewPassword = true;


            /**
            * Checks to see if changes to password information has been made
            * If only non-passoword info has been changed, the password
            * would be stored as plaintext in the database, hence
            * the replacement with the previous encrypted password
            */
            if (!person.IsNew)
            {
                // A password equal to the marker set by GetPersonNew means the caller did not
                // change it. The stored hash is then restored instead of being hashed again as if
                // it were plain text.
                if (person.Password == "xyZab4Efzh#.yo")
                {
                    isNewPassword = false;
                    // personFromDb is non-null here because LoadPersonFromDb only returns null for
                    // new persons. It is used when the caller did not carry PasswordHash back.
                    person.PasswordHash = person.PasswordHash ?? personFromDb.PasswordHash;
                    person.Password = person.PasswordHash;
                }
            }

            //Fix passwords for new users

            if (isNewPassword)
            {
                // In legacy mode the plain password is encrypted into Dummy1 and Password stays
                // plain text. Otherwise Password is replaced by a hash from SikkerhetService.
                if (Settings.LegacyPasswords)
                {
                    if (person.IsBruker)
                    {
                        log.Add("Updating legacy password on this User");
                        person.Bruker.Dummy1 = BrukerPassordManager.EncryptUserPassord(person.Password);
                        person.BrukerPassordInfo.ByttPassord(person.Password);
                    }

                    if (person.IsAnsatt)
                    {
                        log.Add("Updating legacy password on this Employee");
                        person.Employee.Password = person.Password;
                        person.AnsattPassordInfo.ByttPassord(person.Password);
                    }
                }
                else
                {

                    log.Add("Updating password on this person.");
                    person.Password = _sikkerhetService.CreatePasswordHash(person.Password, t);
                    person.AddPasswordToPasswordHistory();
                }
            }

            // After this, PasswordHash always equals whatever Password holds, either the stored
            // hash or the new value.
            person.PasswordHash = person.Password;
        }

        private PersonCargoNew LoadPersonFromDb(PersonCargoNew person, ITransactionHelper t)
        {
            PersonCargoNew personFromDb = null;

            if (!person.IsNew)
            {
                // int.MinValue EmployeeId means the person is a Bruker only, so it is loaded by
                // BrukerId.
                if (person.EmployeeId == int.MinValue)
                {
                    personFromDb = GetPersonNew(person.BrukerId, t);
                }
                else
                {
                    // The phone is validated only for persons loaded by EmployeeId.
                    ValidateEmployeePhoneNumber(person, t);
                    personFromDb = GetPersonNew(person.EmployeeId, t);
                }
            }

            return personFromDb;
        }

        private void ValidateEmployeePhoneNumber(PersonCargoNew person, ITransactionHelper t)
        {
            if (_employeeService.GetPushNotificationTypeForEmployee(person.EmployeeId, t) == PushNotificationType.Sms)
                {
                    // The phone must be non-empty, with an optional leading plus followed by
                    // digits only. Example: "+4712345678" passes, while "12 34" and "" fail.
                    if (!(!string.IsNullOrEmpty(person.Employee.Phone) && Regex.IsMatch(person.Employee.Phone, @"^[\+]?[0-9]*$")))
                    {
                        throw new ValidationException(WinTid.WinTid_Generell_EnterValidPhoneNumber);
                    }
                }            
        }

        // Currently, we only create employees from import, which we want to make sure will be valid admis logins for the Bruker service
        // When Person manage is in place, we do not want to change the inputdata from the user
        private static void UpdateBrukersEmailAndNameFromEmployee(PersonCargoNew person)
        {
            // The Bruker's e-mail and name are overwritten from the employee only when the person
            // is both an employee and a Bruker.
            if (!person.IsAnsatt || !person.IsBruker)
            {
                return;
            }

            person.Bruker.EpostAdresse = person.Employee.Email;
            person.Bruker.Navn = person.Employee.Name;
        }

        /**After some important validations performed earlier, saves Bruker child data*/
        private void SaveBrukerChanges(PersonCargoNew person, List<string> log, ITransactionHelper t)
        {
            if (person.PassordSperret && person.Bruker.FullmaktAktiv)
            {
                log.Add("Disabling active authorization since this employee is disabled (sperret).");
                person.Bruker.FullmaktAktiv = false;
            }

            if (person.Bruker.IsChanged)
            {
                // AutoAvdTildelt is true only when Vedlikehold is not 1 and there is at least one
                // department assignment. Example: Vedlikehold 0 with 3 assignments gives true.
                person.Bruker.AutoAvdTildelt = !(person.Bruker.Vedlikehold == 1 || person.DepartmentAssignments.Count == 0);
                _brukerService.SaveBruker(person.Bruker, t);
            }

            // Relation lists get the Bruker's current id before they are saved.
            UpdateBrukerRelationId(person);


            // Only password info with an empty BrukerId is linked. Existing ids are left
            // unchanged.
            if (person.BrukerPassordInfo.BrukerId == string.Empty)
            {
                person.BrukerPassordInfo.BrukerId = person.Bruker.BrukerId;
            }

            SaveBrukerLists(person, t);

            _sikkerhetService.LagrePassordInfo(person.BrukerPassordInfo, BrukerTypeEnum.Bruker, t);
        }

        private void ValidatePersonUserNameAndThrow(PersonCargoNew person, PersonCargoNew personFromDb, ITransactionHelper t)
        {
            if (person.IsNew)
            {
                if (!string.IsNullOrEmpty(person.UserName) &&
                    _employeeService.CheckIfUsernameIsInUse(person.UserName, t))
                {
                    ThrowUsernameInUseExceptionForUsername(person.UserName, t);
                }

                return;
            }


            // Only a username that differs from the stored one is checked, excluding this
            // employee's own record.
            if (!string.IsNullOrEmpty(person.UserName) && person.UserName != personFromDb.UserName &&
                _employeeService.CheckIfUsernameIsInUse(person.UserName, person.EmployeeId, t))
            {
                ThrowUsernameInUseExceptionForUsername(person.UserName, t);
            }
        }

        private static void ValidatePersonAndThrowOnErrors(PersonCargoNew person)
        {
            var results = Microsoft.Practices.EnterpriseLibrary.Validation.Validation.Validate(person);
            var messages = new StringBuilder();
            var errors = 0;

            if (!results.IsValid)
            {
                var ex = new List<ValidationException>();

                foreach (var result in results)
                {
                    errors += 1;
                    messages.AppendLine("Key: " + result.Key + ", Message: " + result.Message);
                    ex.Add(new ValidationException("Key: " + result.Key + ", Message: " + result.Message) { LocalizedMessage = result.Message});
                }

                var uniqueId = string.Empty;
                if (person.IsBruker && !string.IsNullOrEmpty(person.BrukerId))
                {
                    uniqueId += "brukerid: " + person.BrukerId + " ";
                }

                // -1 and int.MinValue are both unsaved markers and are left out of the message.
                if (person.IsAnsatt && person.EmployeeId != -1 && person.EmployeeId != int.MinValue)
                {
                    uniqueId += "employee_id: " + person.EmployeeId;
                }

                // All validation failures are thrown together in one AggregateException, with one
                // ValidationException per result.
                throw new AggregateException(
                    $"person ({uniqueId}) contains {errors} validation errors and was not saved. Details:\n{messages}", ex);
            }
        }

        /** Example/Original message: "The Username AA9DAE858604A8360F7AD1AB97A6CCB66CB10831 is already in use by another employee active for the same period. Try a different Username."*/
        private void ThrowUsernameInUseExceptionForUsername(string username, ITransactionHelper t)
        {
            var extId = _employeeService.GetEmployeeExternalIdByUsername(username, t);

            var exception = new WinTidApplicationException(string.Format(WinTid.UserNameInUseByEmployeeNumber, extId.Value)){ResourceName = "UserNameInUseByEmployeeNumber"};
            exception.ParamDictionary.Add("0", extId.Value);

            throw exception;
        }

        public void CheckDuplicateEmail(bool isAnsatt, bool isBruker, int employeeId, string brukerId, string employeeEmail, string brukerEmail, bool dontCheckEmployeeBrukerConflict)
        {
            CheckDuplicateEmail(isAnsatt, isBruker, employeeId, brukerId, employeeEmail, brukerEmail, dontCheckEmployeeBrukerConflict, null);
        }

        internal void CheckDuplicateEmail(bool isEmployee, bool isManager, int employeeId, string managerId, string employeeEmail, string managerEmail, bool dontCheckEmployeeManagerConflict, ITransactionHelper transaction)
        {
            Log.TraceEntry(isEmployee, isManager, employeeId, managerId, employeeEmail, managerEmail, dontCheckEmployeeManagerConflict, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                (string ExtId, string BrukerId)? duplicate = null;

                if (isEmployee && !String.IsNullOrEmpty(employeeEmail))
                {
                    duplicate = GetDuplicateEmailForEmployee(employeeEmail, employeeId, t);
                }

                // The Bruker e-mail is checked only if the employee e-mail found no duplicate. The
                // first duplicate found is reported.
                if (duplicate == null && isManager && !String.IsNullOrEmpty(managerEmail))
                {
                    duplicate = GetDuplicateEmailForManager(managerEmail, managerId, employeeId, isEmployee, t, dontCheckEmployeeManagerConflict);
                }

                if (duplicate != null)
                {
                    var duplicateIdentifier = duplicate.Value.ExtId + " - " + duplicate.Value.BrukerId;
                    throw new WinTidApplicationException(string.Format(WinTid.WinTid_Generell_DuplicateEmailError, duplicateIdentifier));
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }



        private (string ExtId, string BrukerId)? GetDuplicateEmailForManager(
            string managerEmail,
            string managerId,
            int employeeId,
            bool isEmployee,
            ITransactionHelper t,
            bool dontCheckEmployeeBrukerConflict)
        {
            (string ExtId, string BrukerId)? duplicateManager = null;


            // Spaces in emails are not supported and won't be checked
            foreach (var emailSingle in managerEmail.Split(',').Where(x => !String.IsNullOrWhiteSpace(x)))
            {
                duplicateManager = _brukerService.GetDuplicateEmailForDifferentSuperusers(managerId, emailSingle, t);
                if (duplicateManager != null)
                {
                    break;
                }

                if (!dontCheckEmployeeBrukerConflict)
                {
                    duplicateManager = _employeeService.GetDuplicateEmailOfEmployeesNotLinkedToManager(
                        emailSingle,
                        managerId,
                        employeeId, t);
                    if (duplicateManager != null)
                    {
                        // Known issue "Edit anyway" overrully - we currently don't have a way to detect that particular situation without affecting all the other tests
                        if (isEmployee && String.Equals(duplicateManager.Value.ExtId, managerId, StringComparison.OrdinalIgnoreCase))
                        {
                            duplicateManager = null;
                            continue;
                        }
                        break;
                    }
                }
            }

            return duplicateManager;
        }

        private (string ExtId, string BrukerId)? GetDuplicateEmailForEmployee(string employeeEmail, int employeeId, ITransactionHelper t)
        {
            (string ExtId, string BrukerId)? duplicate = null;

            // Spaces in emails are not supported and won't be checked
            foreach (var emailSingle in employeeEmail.Split(',').Where(x => !String.IsNullOrWhiteSpace(x)))
            {
                duplicate = _employeeService.GetDuplicateEmailOfDifferentEmployee(employeeId, emailSingle, t);
                if (duplicate != null)
                {
                    break;
                } 
                duplicate = _brukerService.GetDuplicateEmailOfSuperuserWithSameEmailNotConnectedToEmployee(employeeId,
                    emailSingle, t);
                if (duplicate != null)
                {
                    break;
                }
            }

            return duplicate;
        }

        private void CheckAndGenerateRandomUserNameIfRequired(PersonCargoNew person)
        {
            // Generate a hash if ansatt is crated with no links to setups and username is not supplied
            if (!person.IsAnsatt || person.IsBruker)
            {
                return;
            }
            // All() is true for an empty position list, so an employee with no positions also
            // qualifies when the username is empty.
            if (person.Employee.AllPositions.All(x => x.SetupId == int.MinValue) && String.IsNullOrEmpty(person.UserName))
            {
                string tekstTilKryptering = person.Employee.FirstName + person.Employee.LastName +
                                            DateTime.Now.ToShortDateString() + DateTime.Now.ToShortTimeString() +
                                            DateTime.Now.Second + DateTime.Now.Millisecond + DateTime.Now.Ticks;
                person.UserName = ConvertStringToSha256HashAndReturnAs64ByteHexString(tekstTilKryptering);
            }
        }

        private static string ConvertStringToSha256HashAndReturnAs64ByteHexString(string tekstTilKryptering)
        {
            var underlyingToEncrypt = Encoding.UTF8.GetBytes(tekstTilKryptering);
            var hashMethod = new System.Security.Cryptography.SHA256Managed();
            var hashByteArray = hashMethod.ComputeHash(underlyingToEncrypt);
            // SHA-256 gives 32 bytes, which is 64 hex characters. Only the first 40 are returned.
            return BitConverter.ToString(hashByteArray).Replace("-", "").Substring(0, 40);
        }

        private static void UpdateBrukerRelationId(PersonCargoNew person)
        {
            // Every Bruker relation list must carry the current BrukerId before saving, because it
            // can change after the person object was built.
            person.BrukerBrukergruppeList.ID = person.Bruker.BrukerId;
            person.BrukerKstedList.ID = person.Bruker.BrukerId;
            person.UserCostCenterSetupList.ID = person.Bruker.BrukerId;
            person.BrukerCalenderSeriesList.ID = person.Bruker.BrukerId;
            person.BrukerSchemaSeriesList.ID = person.Bruker.BrukerId;
            person.BrukerEksportFirmaList.ID = person.Bruker.BrukerId;
        }

        /** Some cargos reserialized to ansatt use ID = null to compensate for not saving state to the database*/
        private static void UpdateAnsattRelationId(PersonCargoNew person)
        {
            // Both the AnsattFritekst list and the AML setups get the current EmployeeId, which is
            // set only after the employee has been saved.
            person.AnsattFritekstList.ID = person.EmployeeId;

            foreach (var amlSetup in person.EmployeeAMLSetupsList)
            {
                amlSetup.EmployeeId = person.EmployeeId;
            }
        }

        private void SaveAnsattLists(PersonCargoNew person, ITransactionHelper t)
        {
            if (person.AnsattFritekstList.IsChanged)
            {
                _ansattService.LagreAnsattFritekst(person.AnsattFritekstList, t);
            }

            if (person.EmployeeAMLSetupsList.IsChanged)
            {
                AnsattService.SaveEmployeeAMLSetups(person.Employee.EmployeeId, person.EmployeeAMLSetupsList, t);
            }

            if (person.EmployeeChildren.IsChanged)
            {
                var employeeChildrenService = new EmployeeChildrenService();
                employeeChildrenService.SaveEmployeeChildrens(person.EmployeeId, person.EmployeeChildren, t);
            }

            // store competence number ranges
            var skillService = new SkillSetService();
            // Skill assignments are saved on every call, with no IsChanged check.
            skillService.SaveSkillAssignmentsForEmployee(person.EmployeeId, person.SkillAssignments, t);

        }

        private void SaveBrukerLists(PersonCargoNew person, ITransactionHelper t)
        {
            if (person.BrukerBrukergruppeList.IsChanged)
            {
                BrukerService.LagreBrukerBrukerGruppe(person.BrukerBrukergruppeList, t);
            }

            if (person.BrukerKstedList.IsChanged)
            {
                BrukerService.LagreBrukerKsted(person.BrukerKstedList, t);
                // The cost center setup is saved only when the Ksted list changed.
                BrukerService.SaveUserCostCenterSetupRelation(person.UserCostCenterSetupList, t);
            }

            // Department, position and unwanted-position assignments are always fully replaced
            // from the person object.
            _assignmentsService.ReplaceUsersDepartmentAssignments(person.Bruker.BrukerId, person.DepartmentAssignments, t);

            _assignmentsService.ReplaceUsersPositionAssignments(person.Bruker.BrukerId, person.PositionAssignments, t);
            _assignmentsService.ReplaceUsersUnwantedPositionAssignments(person.Bruker.BrukerId, person.PositionsNotWanted, t);

            if (person.BrukerPfeltOppsettList.IsChanged)
            {
                _brukerService.LagreBrukerPfeltOppsett(person.Bruker.BrukerId, person.BrukerPfeltOppsettList, t);
            }

            if (person.BrukerCalenderSeriesList.IsChanged)
            {
                _brukerService.SaveCalenderSeriesBruker(person.BrukerCalenderSeriesList, person.Bruker.BrukerId, t);
            }

            if (person.BrukerSchemaSeriesList.IsChanged)
            {
                _brukerService.SaveSchemaSeriesBruker(person.BrukerSchemaSeriesList, person.Bruker.BrukerId, t);
            }

            if (person.BrukerEksportFirmaList.IsChanged)
            {
                _brukerService.SaveEksportFirmaBruker(person.BrukerEksportFirmaList, t);
            }
        }
    }
}
