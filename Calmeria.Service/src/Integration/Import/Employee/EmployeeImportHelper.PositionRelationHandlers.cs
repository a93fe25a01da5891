/*
 * Fills in and corrects the relations of an imported employee position before it is saved: its
 * cost-centre unit, wage group, employee calendar, position category, register method, company and
 * department fields. Each handler reads the import payload, the cached lookup lists in
 * Cache.Instance and the support data, then writes its result onto the position in place, and some
 * also write back into the input (Department, WageGroupId, manager numbers). Several handlers
 * create missing records (departments, calendars, position categories) through services. Some
 * throw when a record that should exist by then still cannot be found.
 * FixDatesOnEmployeeCalendarWageGroupAndFixedOverTime runs its date updates in a fixed order.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json.Linq;

using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Person;
using Calmeria.Service.Enhet;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Person;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Calmeria.Service.Integration.Import.Employee
{
    public abstract partial class EmployeeImportHelper
    {
        /// <summary>
        /// Resolves the department for input.Department, then points the position's BELD and its
        /// ANSATTBELAV row at it. When the payload has no Department, position.ORGID is used
        /// instead, so every lookup below works on the same org id. The department is looked up in
        /// three steps, each tried only when the one before returned null: an exact org lookup from
        /// cache or database, a department-number lookup within the support data's company, and
        /// creating a new department.
        /// </summary>
        private static void HandleCostCenter(EmployeePositionImport input, PersonCargoNew person, EmployeePositionCargoWithRelations position, EmployeeImportSupportData supportData)
        {
            // If Cost center is not set on import job, default to same id as position orgid
            if (!input.Department.Value.HasValues)
                input.Department = position.ORGID;

            // First attempt: the exact org id, read from the cache or the database.
            var dept = EnhetBaseService.GetByExactOrgFromCacheOrDatabase(input.Department);

            // The ORGID of the unit currently in BELD is used only when input.Department itself is
            // null. The lookup is scoped to supportData.Company.ID, so Company must be set on the
            // support data here.
            if (dept == null)
                dept = EnhetBaseService.GetByDeptnr(input.Department ?? EnhetBaseService.GetById(position.BELD).ORGID, supportData.Company.ID);

            if (dept == null)
            {
                // Still nothing found, so a department is created from the org id. It is placed
                // under the NY value of the unit the position currently has in BELD.
                var depService = new EnhetService();
                dept = depService.CreateDepartmentFromOrgEnhet(input.Department, depService.GetById(position.BELD).NY);
            }

            // When even creation gives null, the position and its ANSATTBELAV rows are left
            // unchanged.
            if (dept != null)
            {
                // SingleOrDefault throws when more than one ANSATTBELAV row has AV equal to BELD,
                // and returns null when none does.
                var belAv = position.ANSATTBELAV.SingleOrDefault(x => x.AV == position.BELD);
                if (belAv == null)
                {
                    // With no row matching BELD, the position must have exactly one row. More than
                    // one makes SingleOrDefault throw, and none raises the exception below. BELD
                    // and that row's AV are then both moved to the department, so the two agree
                    // again.
                    belAv = position.ANSATTBELAV.SingleOrDefault();
                    if (belAv == null)
                        throw new Exception("Error - Cost center - position is missing a cost center location");

                    position.BELD = dept.ID;
                    belAv.AV = dept.ID;
                }

                //only update cost center when position is active, no need when position is in dismissal process so.
                if (dept.ID != position.BELD && !input.Expired.Value.HasValues)
                    position.BELD = dept.ID;

                // for Import kan arbeidsleder settes som aktivitetsplassen til lederen for stillingsideens enhet
                if (input.ProductionUnitManager.Value.HasValues && input.ProductionUnitManager.Value.Element == AnsattLederEnum.AktPaRessursAnsatt && belAv.AV != null)
                {
                    // The manager is looked up from the row's AV, not from BELD. When the row
                    // matched the old BELD and BELD was then changed above, AV still holds the old
                    // unit.
                    var manager = new EnhetService().GetPositionForManagerOriginal(belAv.AV);
                    if (manager != null)
                    {
                        // The manager's EMPLOYEENR and REGTYPE are written into the import input
                        // rather than onto the position. When no manager is found, those input
                        // fields keep their payload values.
                        input.ProductionUnitManagerEmployeeNumber.Element = manager.EMPLOYEENR;
                        input.ProductionUnitManagerWorkrelation.Element = manager.REGTYPE;
                    }
                }
            }
        }

        /// <summary>
        /// Sets position.WAGEGROUP.Id and the CHANGEWAGEGROUP flag. A missing payload WageGroupId
        /// is first filled from the position's old tilskudd type. ChangeWageGroupDirectly, Expired
        /// and CHANGEWAGEGROUP then pick one of three outcomes: leave the position as it is, take
        /// the payload value directly as the group id, or use the payload value as a WAGELEVEL and
        /// search the wage groups of the position's AGREEMENTENTITYGUID by trade and that level.
        /// </summary>
        private static void HandleWagegroupId(EmployeeImportSupportData supportData, EmployeePositionImport input, EmployeePositionCargoWithRelations position, PersonCargoNew person)
        {
            // See if WagegroupId is in payload, otherwise take from bel.tilskuddtype or default
            if (!input.WageGroupId.Value.HasValues)
            {
                // Only done when the position has a nonzero TILSKUDDTYPEIDOLD and the cache holds
                // the tilskudd type list.
                if (position.TILSKUDDTYPEIDOLD != 0 && Cache.Instance.Contains(CustomerCacheFields.Instance.TilskuddType))
                {
                    // The tilskudd type's GRUNNLONNSGRUPPEGUID is mapped to the cached wage group
                    // with that GUID. The group's ID is stored into WageGroupId, not its wage
                    // level.
                    var grunnlonnsGruppeGUID = ((TilskuddTypeCargo)new Cache().Get(CustomerCacheFields.Instance.TilskuddType, position.TILSKUDDTYPEIDOLD))?.GRUNNLONNSGRUPPEGUID;
                    if (grunnlonnsGruppeGUID != null)
                        input.WageGroupId.Value.Value = Cache.Instance.GetList<GrunnlønnsgruppeCargo>().Find(a => a.GUID == grunnlonnsGruppeGUID).ID;
                }
            }

            // Example: ChangeWageGroupDirectly present and true, no Expired value and
            // CHANGEWAGEGROUP false, so nothing changes. Every other combination goes to the else
            // branch.
            if (input.ChangeWageGroupDirectly.Value.HasValues && input.ChangeWageGroupDirectly.Value.Value && 
                !input.Expired.Value.HasValues && 
                position.CHANGEWAGEGROUP == false)
                {
                    // wagegroup should (already) be correct on position
                }
            else
                    {
                // Requires ChangeWageGroupDirectly to be present and explicitly false, the
                // position not expired and a WageGroupId in the payload. Here the payload value is
                // treated as a group id.
                if (input.ChangeWageGroupDirectly.Value.HasValues &&
                    input.ChangeWageGroupDirectly.Value.Value == false &&
                    !input.Expired.Value.HasValues &&
                    input.WageGroupId.Value.HasValues)
                {
                    // The same id as the position already has changes neither the group nor the
                    // flag.
                    if (position.WAGEGROUP.Id == input.WageGroupId.Value.Value)
                    {
                        // wagegroup included in new import is the same as already on position
                    }
                    else
                    {
                        // new wage group in import, change to that
                        position.WAGEGROUP.Id = input.WageGroupId.Value.Value;
                        // The flag is cleared when the id is taken straight from the payload. The
                        // search branch below sets it to true instead.
                        position.CHANGEWAGEGROUP = false;
                    }
                }
                else
                {
                    // Reached when ChangeWageGroupDirectly is absent, when it is true but the
                    // position is expired or already flagged, or when it is false but the position
                    // is expired or has no WageGroupId. The payload value is compared as an id
                    // here, then used as a WAGELEVEL in the search.
                    if (position.WAGEGROUP.Id == input.WageGroupId.Value.Value)
                    {
                        // Position already has correct wagegroup
                    }
                    else
                    {
                        // Try to find correct wagegroup


                        if (position.AGREEMENTENTITYGUID != null)
                        {
                            // Candidates come from the cached wage groups when the WageGroups
                            // cache field exists. Otherwise they come from WageGroupService for
                            // the agreement entity.
                            if (Cache.Instance.Contains(CustomerCacheFields.Instance.WageGroups))
                            {
                                // Only groups belonging to the position's agreement entity are
                                // kept.
                                var groups = ((List<GrunnlønnsgruppeCargo>)Cache.Instance.GetList<GrunnlønnsgruppeCargo>().ToList()).FindAll(a => a.AGREEMENTENTITYGUID == position.AGREEMENTENTITYGUID);

                                if (groups != null)
                                {
                                    GrunnlønnsgruppeCargo group;
                                    // A trade id in the support data takes precedence. Without
                                    // one, the position's own YRKEID is matched.
                                    if (supportData.Trade?.Id != null)
                                    {
                                        group = groups.Find(a =>
                                             a.YRKEID == supportData.Trade.Id &&
                                             a.WAGELEVEL == input.WageGroupId.Value.Value
                                             );
                                    }
                                    else
                                    {
                                        // for fiskaler
                                        group = groups.Find(a =>
                                             a.YRKEID == position.YRKEID &&
                                             a.WAGELEVEL == input.WageGroupId.Value.Value
                                             );
                                    }

                                    if (group != null)
                                    {
                                        // Example: ChangeWageGroupDirectly false, position
                                        // expired, payload value 3, matching group with ID 17.
                                        // WAGEGROUP.Id becomes 17 and CHANGEWAGEGROUP true. With
                                        // ChangeWageGroupDirectly absent or true, the flag is left
                                        // as it was.
                                        position.WAGEGROUP.Id = group.ID;
                                        if (input.ChangeWageGroupDirectly.Value.HasValues && input.ChangeWageGroupDirectly.Value.Value == false)
                                            position.CHANGEWAGEGROUP = true;
                                    }
                                }
                            }
                            else
                            {
                                // Uncached path: groups are fetched from the service for the
                                // agreement entity.
                                var groups = new WageGroupService().GetGroups(position.AGREEMENTENTITYGUID.Value);
                                if (groups != null)
                                {
                                    WageGroupCargo group = null;
                                    // With support data, the match is by trade or YRKEID as in the
                                    // cached path. Without it, each candidate's trade and level
                                    // are read from the cached wage group with the same ID.
                                    if (supportData != null)
                                    {
                                        if (supportData.Trade?.Id != null)
                                        {
                                            group = groups.Find(a =>
                                            a.YRKEID == supportData.Trade.Id &&
                                             a.WAGELEVEL == input.WageGroupId.Value.Value
                                            );
                                        }
                                        else
                                        {
                                            // for fiskaler
                                            group = groups.Find(a =>
                                            a.YRKEID == position.YRKEID &&
                                             a.WAGELEVEL == input.WageGroupId.Value.Value
                                            );
                                        }
                                    }
                                    else
                                    {
                                        group = groups.Find(a =>
                                        {
                                            // YRKEID and WAGELEVEL come from the cached
                                            // GrunnlønnsgruppeCargo, not from the WageGroupCargo
                                            // being searched.
                                            GrunnlønnsgruppeCargo x = (GrunnlønnsgruppeCargo)Cache.Instance.Get(CustomerCacheFields.Instance.WageGroups, a.ID);

                                            return x.YRKEID == position.YRKEID
                                                && x.WAGELEVEL == input.WageGroupId.Value.Value;
                                        });
                                    }

                                    if (group != null)
                                    {
                                        // The same flag rule as in the cached path applies. Only
                                        // an explicit false for ChangeWageGroupDirectly sets
                                        // CHANGEWAGEGROUP.
                                        position.WAGEGROUP.Id = group.Id;
                                        if (input.ChangeWageGroupDirectly.Value.HasValues && input.ChangeWageGroupDirectly.Value.Value == false)
                                            position.CHANGEWAGEGROUP = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses position.EMPLOYEECALENDARID from the payload CalendarId, and does nothing when
        /// the payload has none. A calendar matches when it belongs to the position's company and
        /// the position STARTDATE falls from its FROMDATE through its TODATE. A null or MinValue
        /// TODATE counts as open-ended. When no company calendar matches, Carhager bases may take
        /// the calendar found by code, and default bases build a new calendar (or reuse one with
        /// the same generated code) whose north/south values come from TakeSouthFilterValue.
        /// </summary>
        private static void HandleCalendarId(EmployeeImportSupportData supportData, EmployeePositionImport input, EmployeePositionCargoWithRelations position, PersonCargoNew person)
        {
            // Checks a code-matched calendar's own dates: both must be set, neither may be before
            // the position STARTDATE, and the start may not be after the end. A calendar starting
            // a day before the position fails; one starting on the position start with a later end
            // passes.
            bool areValidPayloadDates(DateTime? start, DateTime? end)
            {
                if (start == null || end == null)
                    return false;

                if (start < position.STARTDATE || end < position.STARTDATE)
                    return false;

                if (start > end)
                    return false;

                return true;
            }

            if (input.CalendarId.Value.HasValues)
            {
                bool foundMatch = false;
                // The code lookup spans all companies and compares CODE with the import value
                // itself.
                var calendarByCode = Cache.Instance.GetList<EmployeeCalendarCargo>().Find(a => a.CODE == input.CalendarId);
                // calendarIdNumber stays 0 when the element is null or not a number, so the id
                // searches below then look for ID 0.
                int.TryParse(input.CalendarId?.Element, out int calendarIdNumber);

                // First attempt: the numeric id within the position's company, covering the
                // position start. It is skipped when the company id is null or 0.
                if (input.CalendarId?.Element != null && position.COMPANYID != null && position.COMPANYID != 0)
                {
                    if (int.TryParse(input.CalendarId?.Element, out int parsedId))
                    {
                        foundMatch = Cache.Instance.GetList<EmployeeCalendarCargo>()
                            .FindAll(a => a.COMPANYID == position.COMPANYID && a.ID == parsedId)
                            .Find(a => position.STARTDATE >= a.FROMDATE &&
                                 (a.TODATE == null || a.TODATE == DateTime.MinValue || position.STARTDATE <= a.TODATE))?.ID > 0;
                    }
                }

                // if input.CalendarId match attempts fails and input.CalendarId is set to asterisk, try to find calendar which matches
                // this position by filters
                if (!foundMatch && input.CalendarId?.Element != null && input.CalendarId?.Element == "*")
                {
                    // The wildcard "*" accepts any calendar of the company that covers the
                    // position start.
                    foundMatch = Cache.Instance.GetList<EmployeeCalendarCargo>()
                        .FindAll(a => a.COMPANYID == position.COMPANYID)
                        .Find(a => position.STARTDATE >= a.FROMDATE &&
                             (a.TODATE == null || a.TODATE == DateTime.MinValue || position.STARTDATE <= a.TODATE))?.ID > 0;
                }

                // A new SupportData is used here, separate from the supportData parameter.
                var supData = new SupportData();

                // Should likely be done from supportData, but it is not populated at this stage
                bool sFilterVal = supData.TakeSouthFilterValue(position.ASSIGNMENTCODE, position.COMPANYID.GetValueOrDefault());

                // NORTH and SOUTH on any calendar built below are therefore always opposite, with
                // SOUTH equal to sFilterVal.
                bool nFilterVal = !sFilterVal;
                // foundMatch from the two attempts above is replaced in this branch, so the
                // outcome here depends only on the searches that follow.
                if (supportData.CompanyId != null)
                {
                    // For fixed hours calendars verify that the found calendar match specification (and not just found by code)
                    var calendarByIds = Cache.Instance.GetList<EmployeeCalendarCargo>().FindAll(a =>
                        a.COMPANYID == position.COMPANYID.GetValueOrDefault() &&
                        a.ID == calendarIdNumber);

                    // The numeric id within the company, covering the position start.
                    foundMatch = calendarByIds?
                        .Find(a => position.STARTDATE >= a.FROMDATE &&
                             (position.STARTDATE <= a.TODATE || a.TODATE == null || a.TODATE == DateTime.MinValue))?.ID > 0;

                    // Falls back to any calendar of the company that covers the position start.
                    if (!foundMatch)
                    {
                        foundMatch = Cache.Instance.GetList<EmployeeCalendarCargo>().FindAll(a =>
                          a.COMPANYID == position.COMPANYID)
                        .Find(a => position.STARTDATE >= a.FROMDATE &&
                             (position.STARTDATE <= a.TODATE || a.TODATE == null || a.TODATE == DateTime.MinValue))?.ID > 0;
                        // No company calendar covers the start. A Carhager base takes the
                        // code-matched calendar when its dates are valid and its SOUTH value
                        // agrees. Otherwise a default base builds one.
                        if (!foundMatch)
                        {
                            if (supportData.CompanyBaseIsCarhager
                                && calendarByCode != null
                                && areValidPayloadDates(calendarByCode.FROMDATE, calendarByCode.TODATE)
                                && calendarByCode.SOUTH == sFilterVal)
                            {
                                position.EMPLOYEECALENDARID = calendarByCode.ID;
                            }
                            else if (supportData.CompanyBaseIsDefault)
                            {
                                // The new calendar starts at the payload StartDate. It ends at the
                                // far-future end date unless the position starts even later, in
                                // which case it ends at the position start.
                                var s = new EmployeeCalendarCargo()
                                {
                                    COMPANYID = supportData.Company.ID,
                                    FROMDATE = input.StartDate.Value.Value,
                                    TODATE = position.STARTDATE > new DateTime(9999, 12, 30) ? position.STARTDATE : new DateTime(9999, 12, 31),
                                    NORTH = nFilterVal,
                                    SOUTH = !nFilterVal,
                                    CATEGORY = EmployeeCalendarCategoryEnum.IkkeFastTimetall,
                                };

                                EmployeeCalendarBaseService service = new EmployeeCalendarBaseService();

                                // Name and code are derived by EmployeeCalendarBaseService from
                                // the fields filled above, so those fields must be set first.
                                s.NAME = service.GetName(s);
                                s.CODE = service.GetCode(s);

                                // A new calendar is saved only when no cached calendar with the
                                // same generated code covers its FROMDATE. Otherwise the existing
                                // one is reused.
                                if (!(Cache.Instance.GetList<EmployeeCalendarCargo>().FindAll(a => a.CODE == s.CODE).Find(a => s.FROMDATE >= a.FROMDATE &&
                                     (a.TODATE == null || a.TODATE == DateTime.MinValue || s.FROMDATE <= a.TODATE))?.ID > 0))
                                {
                                    var cs = new EmployeeCalendarService();
                                    // The position gets the new ID only when Save returns true.
                                    // The sync call below runs whatever the save result.
                                    if (cs.Save(s, "EmployeeCalendar", true))
                                        position.EMPLOYEECALENDARID = s.ID;

                                    // Sync with mobile app
                                    ModificationEvnoDextoService.AddCrudForCompanyToOneOrAll("Deployment", s.COMPANYID);
                                }
                                else
                                {
                                    // An existing calendar with the same code covering the start
                                    // date is reused. When the search comes back empty, an
                                    // exception is thrown.
                                    var calendar = Cache.Instance.GetList<EmployeeCalendarCargo>().FindAll(a => a.CODE == s.CODE).Find(a => s.FROMDATE >= a.FROMDATE &&
                                         (a.TODATE == null || a.TODATE == DateTime.MinValue || s.FROMDATE <= a.TODATE));

                                    if (calendar?.ID > 0)
                                        position.EMPLOYEECALENDARID = calendar.ID;
                                    else
                                    {
                                        throw new Exception("Unexpected Exception: Could not find calendar to map to");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A company calendar covers the start, so the one found by this search
                            // is assigned.
                            position.EMPLOYEECALENDARID = Cache.Instance.GetList<EmployeeCalendarCargo>().FindAll(a =>
                              a.COMPANYID == position.COMPANYID).Find(a => position.STARTDATE >= a.FROMDATE &&
                             (position.STARTDATE <= a.TODATE || a.TODATE == null || a.TODATE == DateTime.MinValue))?.ID;
                        }
                    }
                }
                else
                {
                    // Without a CompanyId in the support data, only Carhager bases are resolved
                    // here. All other bases are passed to
                    // ConvertImportCalendarIdToCalendarBasedOnCompanyBase.
                    if (supportData.CompanyBaseIsCarhager)
                    {
                        // The numeric id within the position's company, covering the position
                        // start.
                        foundMatch = Cache.Instance.GetList<EmployeeCalendarCargo>().FindAll(a =>
                         a.ID == calendarIdNumber &&
                         a.COMPANYID == position.COMPANYID.GetValueOrDefault())?.Find(a => position.STARTDATE >= a.FROMDATE &&
                             (position.STARTDATE <= a.TODATE || a.TODATE == null ||
                             a.TODATE == DateTime.MinValue))?.ID > 0 ? true : false;
                        if (!foundMatch)
                        {
                            // The code-matched calendar is used when its dates are valid, its
                            // SOUTH value agrees and it has a TODATE.
                            if (calendarByCode != null && areValidPayloadDates(calendarByCode.FROMDATE, calendarByCode.TODATE) &&
                                    calendarByCode.SOUTH == sFilterVal &&
                                    calendarByCode.TODATE != null)
                            {
                                position.EMPLOYEECALENDARID = calendarByCode.ID;
                            }
                            else if (supportData.CompanyBaseIsDefault)
                            {

                                // The company comes from position.COMPANYID, which is 0 when null,
                                // rather than from supportData.Company.
                                var s = new EmployeeCalendarCargo()
                                {
                                    COMPANYID = position.COMPANYID.GetValueOrDefault(),
                                    FROMDATE = input.StartDate.Value.Value,
                                    TODATE = position.STARTDATE > new DateTime(9999, 12, 30) ? position.STARTDATE : new DateTime(9999, 12, 31),
                                    NORTH = nFilterVal,
                                    SOUTH = !nFilterVal,
                                    CATEGORY = EmployeeCalendarCategoryEnum.IkkeFastTimetall,
                                };

                                EmployeeCalendarBaseService service = new EmployeeCalendarBaseService();

                                s.NAME = service.GetName(s);
                                s.CODE = service.GetCode(s);

                                // As above, a calendar is saved only when no cached one with the
                                // same code covers the new FROMDATE.
                                if (!(Cache.Instance.GetList<EmployeeCalendarCargo>().FindAll(a => a.CODE == s.CODE).Find(a => s.FROMDATE >= a.FROMDATE &&
                                     (a.TODATE == null || a.TODATE == DateTime.MinValue || s.FROMDATE <= a.TODATE))?.ID > 0))
                                {
                                    var cs = new EmployeeCalendarService();
                                    if (cs.Save(s, "EmployeeCalendar", true))
                                        position.EMPLOYEECALENDARID = s.ID;

                                    // Sync with mobile app
                                    ModificationEvnoDextoService.AddCrudForCompanyToOneOrAll("Deployment", s.COMPANYID);
                                }
                                else
                                {
                                    // Reuses the existing calendar with the same code, or throws
                                    // when none covers the date.
                                    var calendar = Cache.Instance.GetList<EmployeeCalendarCargo>().FindAll(a => a.CODE == s.CODE).Find(a => s.FROMDATE >= a.FROMDATE &&
                                         (a.TODATE == null || a.TODATE == DateTime.MinValue || s.FROMDATE <= a.TODATE));

                                    if (calendar?.ID > 0)
                                        position.EMPLOYEECALENDARID = calendar.ID;
                                    else
                                    {
                                        throw new Exception("Unexpected Exception: Could not find calendar to map to");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other company bases map the payload value with their own conversion.
                        ConvertImportCalendarIdToCalendarBasedOnCompanyBase(supportData, input, position);
                    }
                }
            }
        }

        /// <summary>
        /// Public step before the position is persisted. It passes the position, the services and
        /// the transaction unchanged to HandleUnassignedTransSupport.
        /// </summary>
        public static void PositionUpdatesBeforePersist(EmployeePositionCargoWithRelations position, EnhetService enhetService, FirmaService firmaService, WageTypeService wageTypeService, StillingsKategoriService stillingKategoryService, ITransactionHelper transaction)
        {
            HandleUnassignedTransSupport(position, enhetService, firmaService, wageTypeService, stillingKategoryService, transaction);
        }

        /// <summary>
        /// Moves dated relations when the imported position's start date differs from the stored
        /// employee's start date. It first shifts dates by the old start, then sets flagged wage
        /// group, calendar and fixed-overtime entries to the position start, in that order.
        /// </summary>
        public static void FixDatesOnEmployeeCalendarWageGroupAndFixedOverTime(EmployeeCargo originalEmployee, EmployeePositionCargoWithRelations position, EmployeeImportSupportData supportData)
        {
            // No stored employee or no stored start date means there is nothing to move.
            if (originalEmployee?.STARTDATE == null)
                                                    return;

            DateTime originalStartdate = originalEmployee.STARTDATE.Value;
            DateTime newStartdate = position.STARTDATE;

            if (originalStartdate == newStartdate)
                return;

            UpdateDatesOnCalendarWageGroupAndFixedOverTimeBasedOnPositionStartdateMoving(position, originalStartdate);

            UpdateWageIdFromDatesThatShouldBeSetToPositionStartDate(position, supportData); // NOTE: Must be done before Calendar and FixedOvertime update
            UpdateEmployeeCalendarFromDatesThatShouldBeSetToPositionStartDate(position, supportData);
            UpdateFixedOvertimeFromDatesThatShouldBeSetToPositionStartDate(position);
        }

        /// <summary>
        /// Sets the fixed-overtime record and group start dates of each flagged fixed-overtime
        /// group to the position start. A null list is skipped.
        /// </summary>
        static void UpdateFixedOvertimeFromDatesThatShouldBeSetToPositionStartDate(EmployeePositionCargoWithRelations position)
        {
            if (position.FixedOvertimeGroups != null)
            {
                foreach (var fixedOvertimeGroup in position.FixedOvertimeGroups)
                {
                    if (fixedOvertimeGroup.ShouldStartDateBeUpdatedInAccordanceWithPosition == true)
                    {
                        // The flag is cleared before the dates are set, so a later call leaves
                        // this group alone.
                        fixedOvertimeGroup.ShouldStartDateBeUpdatedInAccordanceWithPosition = false;

                        fixedOvertimeGroup.FIXEDOVERTIME.STARTDATE = position.STARTDATE;
                        fixedOvertimeGroup.GRUPPE.STARTDATE = position.STARTDATE;
                    }
                }
            }

        }

        /// <summary>
        /// Ensures the position's imported category exists for the BELD unit and sets STILLKATID to
        /// it. It returns early when neither a category name nor an id was imported. BELD is cast
        /// to long below, so it must be set here, since casting a null nullable throws.
        /// </summary>
        static void AddMissingPositionCategory(EmployeePositionCargoWithRelations position, StillingsKategoriService stillingKategoryService, ITransactionHelper transaction)
        {
            if (position.IMPORTCATEGORYNAME == null && position.IMPORCATEGORYID == null)
                return;

            // The name belonging to IMPORCATEGORYID replaces the import name only when the import
            // name already exists as a category of the BELD unit. Example: import name "A" with no
            // "A" in that unit keeps "A". When "A" does exist there, the id's name is used.
            if (position.IMPORCATEGORYID != null)
            {
                bool importCategorywascorrected = false;
                var newName = new CachedStillingsKategoriService().GetFromId(position.IMPORCATEGORYID, transaction)?.NAME;
                if (newName != null)
                {
                    var setCategory = Cache.Instance.GetList<EnhetStillingsKategoriCargo>().Find(a => a.NAME == position.IMPORTCATEGORYNAME && a.DPTID == position.BELD);
                    if (setCategory == null)
                    {
                        newName = position.IMPORTCATEGORYNAME;
                        importCategorywascorrected = true;
                    }
                    if (!importCategorywascorrected)
                        position.IMPORTCATEGORYNAME = newName;
                }
            }

            // A numeric name is a category number. When the unit lacks it, a category with that
            // number and a DPTID found without a unit filter is moved to BELD. Otherwise the
            // category is created.
            if (position.ImportCategoryIsDigit)
            {
                int categoryNumber = Convert.ToInt32(position.IMPORTCATEGORYNAME);
                var x = stillingKategoryService.Get(categoryNumber, (long)position.BELD);
                if (x == null)
                {
                    var xm = stillingKategoryService.Get(categoryNumber, null);
                    if (xm != null && xm.DPTID != null)
                    {
                        stillingKategoryService.ReplaceDeptId(categoryNumber, (int)xm.DPTID, (int)position.BELD, transaction);
                    }
                    else
                    {
                        stillingKategoryService.Create(categoryNumber, (long)position.BELD);
                    }
                }
            }
            else
            {
                // A text name is created for the unit only when it does not exist there yet.
                if (!stillingKategoryService.Exists(position.IMPORTCATEGORYNAME, (long)position.BELD))
                {
                    stillingKategoryService.Create(position.IMPORTCATEGORYNAME, (long)position.BELD);
                }
            }

            // The category is looked up again by name and unit, so one created or moved above is
            // found. A null result is an error.
            var category = stillingKategoryService.Get(position.IMPORTCATEGORYNAME, (long)position.BELD);

            if (category != null)
            {
                position.STILLKATID = category.ID;
            }
            else
            {
                throw new Exception("EmployeeImportHelper: AddMissingPositionCategory: Got unexpected NULL. Should have been category");
            }
        }

        /// <summary>
        /// Sets REGISTERMETHOD, only for positions with a SalaryTableID that are not cancelled. The
        /// table counts as invalid when YRKEID is set and differs from SalaryTableID. LMS is chosen
        /// only for a valid table whose category has LMSREGFORVALG. Otherwise the category type
        /// decides between manual and app self registration.
        /// </summary>
        static void AddMissingSalaryTable(EmployeePositionCargoWithRelations position, WageTypeService wageTypeService, ITransactionHelper transaction)
        {
            if (position.SalaryTableID.HasValue == true && position.CANCEL == false)
            {
                bool invalidSalaryTable = false;

                if(position.YRKEID != null)
                {
                    invalidSalaryTable = position.SalaryTableID != position.YRKEID;
                }

                if (invalidSalaryTable == false && new CachedStillingsKategoriService().GetFromId(position.IMPORCATEGORYID, transaction)?.LMSREGFORVALG == true)
                {
                    position.REGISTERMETHOD = RegistrationMethodEnum.LMS;
                }
                else
                {
                    var category = new CachedStillingsKategoriService().GetFromId(position.IMPORCATEGORYID, transaction);
                    // Example: YRKEID 5 and SalaryTableID 7 make the table invalid. A category of
                    // type EmploymentPosition then gives SelfRegistrationOnApp even when
                    // LMSREGFORVALG is true, and a missing category gives ManualRegistration.
                    position.REGISTERMETHOD = category == null || category.Type != OrderPositionTypeEnum.EmploymentPosition
                        ? RegistrationMethodEnum.ManualRegistration
                        : RegistrationMethodEnum.SelfRegistrationOnApp;
                }
            }
        }

        /// <summary>
        /// Fills the company fields and the cost-centre list. A known COMPANYID supplies name and
        /// org number. Otherwise the org number, when it exists as a firm, supplies id and name.
        /// The list then defaults to the single ORGID unit of that company.
        /// </summary>
        static void AddMissingCompany(EmployeePositionCargoWithRelations position, FirmaService firmaService, ITransactionHelper transaction)
        {
            if (position.COMPANYID != null)
            {
                var company = new CompanyService().GetFromId((int)position.COMPANYID, transaction);
                if (company != null)
                {
                    position.COMPANYNAME = company.NAME;
                    position.COMPANYORGNO = company.ORGNO;
                }
            }
            else if (!string.IsNullOrWhiteSpace(position.COMPANYORGNO))
            {
                // An unknown org number leaves COMPANYID null, so the method returns at the check
                // below.
                if (firmaService.CheckFirmaExists(position.COMPANYORGNO))
                {
                    var company = firmaService.GetFirmaByOrgnrSlim(position.COMPANYORGNO, transaction);
                    // The firm exists by org number, but the slim lookup returned nothing.
                    if (company == null)
                        throw new Exception($"COMPANY ERROR: {position.COMPANYORGNO}");
                    position.COMPANYID = company.ID;
                    position.COMPANYNAME = company.NAME;
                }
            }

            // A position still without a company (its organisation number is unknown) has no
            // company to check or find the cost-centre unit in, so its list is left as it is.
            if (position.COMPANYID == null)
                return;

            if (position.CostCenterList.Element != null)
            {
                // A cost-centre list is cleared when the ORGID unit is not joined to the
                // position's company.
                if (!Cache.Instance.GetList<CompanyEnhetJoinWithEnhet>().Exists(a => a.COMPANYID == position.COMPANYID && a.ID == EnhetBaseService.GetByDeptnr(position.ORGID, (int)position.COMPANYID).ID))
                {
                    position.CostCenterList.Element?.Clear();
                }
            }

            // A null or empty list, including one cleared above, becomes a single entry. Example:
            // cleared list → the ID of the ORGID unit in that company.
            if (position.CostCenterList.Element?.Any() != true)
            {
                position.CostCenterList.Element = new List<int>
                {
                     Convert.ToInt32(EnhetBaseService.GetByDeptnr(position.ORGID, position.COMPANYID.Value).ID)
                };
            }
        }

        /// <summary>
        /// Fills the department fields from BELD, or resolves BELD from DEPARTMENTNO when BELD is
        /// null. BELD takes precedence when both are set.
        /// </summary>
        static void AddMissingDepartment(EmployeePositionCargoWithRelations position, EnhetService enhetService, ITransactionHelper transaction)
        {
            if (position.BELD != null)
            {
                var department = new CachedEnhetBaseService().GetFromId((int)position.BELD, true, transaction);
                if (department != null)
                {
                    position.DEPARTMENTNO = department.ORGID;
                    position.DEPARTMENTNAME = department.NAME;
                    position.DEPARTMENTNO2 = department.OPT1;
                }
                else
                {
                    // BELD pointing to no unit clears all four fields, so the position is left
                    // with no department.
                    position.BELD = null;
                    position.DEPARTMENTNO = null;
                    position.DEPARTMENTNAME = null;
                    position.DEPARTMENTNO2 = null;
                }
            }
            else if (!string.IsNullOrWhiteSpace(position.DEPARTMENTNO))
            {
                // The org id lookup bypasses the cache. When nothing is found, the given
                // DEPARTMENTNO and other fields stay as they were.
                var department = new CachedEnhetBaseService().GetFromOrgId(position.DEPARTMENTNO, transaction: transaction, useCache: false);
                if (department != null)
                {
                    position.BELD = department.ID;
                    position.DEPARTMENTNAME = department.NAME;
                    position.DEPARTMENTNO2 = department.OPT1;
                }
            }
        }
    }
}
