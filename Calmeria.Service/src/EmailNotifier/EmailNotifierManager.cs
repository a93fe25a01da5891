/*
 * Builds and sends notification emails: sick-leave deadline reminders to managers, per-manager
 * digests of unhandled category warnings, reminders about unapproved days to employees with
 * escalation to their managers, vacation transfer request notices and password reset messages.
 * Each batch method gathers data from several services, finds a recipient and a locale, takes
 * resource texts either from the default WinTid properties or from a culture built from the
 * locale, assembles the body and hands it to the IEmailService held in _emailService.
 * GetLocaleFromManagersSetup returns an empty string when a position has no setup, and callers
 * read that as "use the default culture". The three batch methods catch and log every exception,
 * so a failure ends the rest of that run without an error reaching the caller, while the vacation
 * transfer method logs and rethrows.
 */
using log4net;
using Calmeria.Resources;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Varsling;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Person;
using Calmeria.Cargo.Felles;
using Calmeria.Service.Approval;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Email;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Varsling;
using Calmeria.Service.Person;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using SupportLibrary.Data;

namespace Calmeria.Service.EmailNotifier
{
    public class EmailNotifierManager : IEmailNotifierManager
    {
        /// <summary>
        /// Static and shared by every instance; exceptions that the batch methods swallow are only
        /// visible through this logger.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (EmailNotifierManager));
        /// <summary>
        /// Static and shared by all instances; used for ListAnsatte in the category warning digest
        /// and HentBruker in the vacation transfer flow.
        /// </summary>
        private static readonly BrukerService BrukerService = new BrukerService();
        /// <summary>
        /// Static instance used only by SendEmailOnSavingVacationTransferRequest; the batch methods
        /// create their own EmployeeService locals instead.
        /// </summary>
        private static readonly EmployeeService _employeeService = new EmployeeService();
        /// <summary>
        /// Assigned by every constructor and never replaced; every outgoing email in this class
        /// goes through it.
        /// </summary>
        private readonly IEmailService _emailService;
        /// <summary>
        /// Evaluated on each access, so every comparison against it uses the TimeProvider's current
        /// day rather than a value cached at construction.
        /// </summary>
        private static DateTime CurrentDateTime
        {
            get { return TimeProvider.CurrentTime.Today(); }
        }
        /// <summary>
        /// Per-instance setup lookup, used both for follow-up and application setups and for
        /// resolving locales.
        /// </summary>
        private readonly OppsettService _setupService = new OppsettService();

        /// <summary>
        /// Lets the caller supply the sender, so the email channel can be replaced without touching
        /// the notification logic.
        /// </summary>
        public EmailNotifierManager(IEmailService emailService)
        {
            _emailService = emailService;
        }

        public EmailNotifierManager()
        {
            _emailService = new EmailService();
        }

        /// <summary>
        /// Builds the EmailService on the given transaction so sends take part in the caller's unit
        /// of work.
        /// </summary>
        internal EmailNotifierManager(ITransactionHelper transaction)
        {
            _emailService = new EmailService(transaction);
        }

        /// <summary>
        /// Sends one email per open deadline whose checkpoint alert day is exactly today, addressed
        /// to the manager of the employee's position in the incident's department. Nothing is
        /// stored about what was sent, so a day on which the job does not run is never caught up,
        /// and a second run on the same day sends again.
        /// </summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "This class was bypassing the guidelines by explicitly passing in nulls. Now changed it and added this comment. This method will likely fail if used inside an existing transaction")]
        public void SendOutEmailNotificationsForSickLeaveIncidentCheckpoints()
        {
            try
            {
                var sickLeaveService = new SickLeaveService();
                var employeeService = new EmployeeService();

                // Only incidents active on today's date are considered; each one then has its
                // deadlines and checkpoints loaded separately.
                foreach (var sickleaveIncidentInfo in sickLeaveService.ListAllActiveSickLeaveIncidents(CurrentDateTime))
                {
                    SyketilfelleIncidentCargo syketilfelleinfo = sickLeaveService.HentSyketilfelleFrister(sickleaveIncidentInfo.AnsattNr, sickleaveIncidentInfo.SyketilfelleId);
                    // Picks the employee's position in the incident's department that lies nearest
                    // to the incident start date; without such a position there is no manager to
                    // notify and the incident is skipped.
                    var ansattPositionCargo = employeeService.GetEmployee(sickleaveIncidentInfo.AnsattNr, false).AllPositions.Where(x => x.DepartmentId == sickleaveIncidentInfo.AvdelingNr).GetPositionNearestToDate(sickleaveIncidentInfo.StartDato);
                    if (ansattPositionCargo == null)
                        continue;

                    // A deadline counts as open while HandtertAv is null or empty; deadlines with
                    // any value there are never reminded about.
                    foreach (SyketilfelleFristCargo deadline in syketilfelleinfo.SyketilfelleFrister.Where(x => string.IsNullOrEmpty(x.HandtertAv)))
                    {
                        // Find deadline checkpoint for this incident
                        SickLeaveCheckPointsCargo checkpoint = syketilfelleinfo.SykefravaerSjekkpunkter.Find(x => x.CheckPointId == deadline.Sjekkpunktid);


                        // Check if notification alert date 
                        if (checkpoint != null)
                        {
                            // An AlertDayNumber of zero or less switches the reminder off for that
                            // checkpoint.
                            if (checkpoint.AlertDayNumber > 0)
                            {

                                // Day 1 is the start date itself: an incident starting on the 10th
                                // with AlertDayNumber 5 fires only on the 14th (10 + 5 - 1).
                                if (CurrentDateTime == sickleaveIncidentInfo.StartDato.AddDays(checkpoint.AlertDayNumber - 1))
                                {
                                    // The manager is found from the position chosen above, not
                                    // from the employee; a missing manager or an invalid email
                                    // address silently drops the reminder.
                                    var manager = employeeService.GetEmployeeManager(ansattPositionCargo.PositionId);
                                    if (manager != null && EmailService.IsValidEmail(manager.Email))
                                    {
                                        // Language follows the manager's setup for the position
                                        // nearest to today, so the text is in the recipient's
                                        // language rather than the employee's.
                                        string locale = GetLocaleFromManagersSetup(manager.AllPositions.GetPositionNearestToDate(CurrentDateTime));

                                        string subject;
                                        string message;
                                        // An empty locale means no setup was found, and the plain
                                        // resource properties use the thread's current UI culture.
                                        if (string.IsNullOrEmpty(locale))
                                        {
                                            subject = WinTid.SickLeaveFollowUpDeadlineApproaching;
                                            message = string.Format(WinTid.SickLeaveFollowUpNextDeadline, sickleaveIncidentInfo.AnsattNavn, deadline.FristDato.ToShortDateString());
                                        }
                                        else
                                        {
                                            // The same two resource keys as the default branch,
                                            // looked up for the manager's culture.
                                            CultureInfo cultureInfo = EmailNotifierHelper.GetCultureInfoFromLocaleString(locale.ToLower());
                                            subject = WinTid.ResourceManager.GetString("SickLeaveFollowUpDeadlineApproaching", cultureInfo);
                                            message = string.Format(WinTid.ResourceManager.GetString("SickLeaveFollowUpNextDeadline", cultureInfo), sickleaveIncidentInfo.AnsattNavn, deadline.FristDato.ToShortDateString());
                                        }

                                        // Each open deadline sends its own email, so several
                                        // deadlines on the same day give the manager several
                                        // messages.
                                        _emailService.Send(subject, message, manager.Email);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so an error on one incident stops all remaining incidents
                // for this run.
                Log.TraceCatch(ex);
            }
        }

        /// <summary>
        /// Works in three passes: collect unhandled category warnings from every manager's
        /// follow-up setup into one map without duplicates, group them by the employee's manager,
        /// then send each manager one digest listing only the categories their own setup defines.
        /// </summary>
        public void SendOutEmailNotificationsForCategoryWarnings()
        {
            try
            {
                var categoryWarningService = new VarslingService();
                var personService = new PersonService();
                var grunnDataService = new GrunndataService();
                var unHandledCategoryWarnings = new VarslingSummaryListe();
                var employeeService = new EmployeeService();

                // Get all managers on oppfolging
                var mgrs = employeeService.ListAllManagersWithEmployees();
                foreach (var mgr in mgrs)
                {
                    PersonCargoNew pers = personService.GetPersonNew(mgr.Key);
                    // Managers without a person record or a user are skipped, because the
                    // follow-up setup id comes from the user.
                    if (pers != null && pers.Bruker != null)
                    {
                        EmployeeAssignmentCargoDictionaryList employees = BrukerService.ListAnsatte(mgr.Value);
                        // Warnings are evaluated against this manager's follow-up setup for these
                        // employees, so the same employee can produce different summaries under
                        // different setups.
                        var varslinger = categoryWarningService.HentUnhandletAdvarsler(
                            pers.Bruker.OppfolgingsOppsettId, VarslingTypeEnum.Kategori, employees);

                        // The first summary collected for a key wins; a summary with the same key
                        // from a later manager is dropped, so which setup produced the kept entry
                        // depends on the order of the manager list.
                        foreach (var unHandledCategoryWarning in varslinger.Where(x => !unHandledCategoryWarnings.ContainsKey(x.Key)))
                            unHandledCategoryWarnings.Add(unHandledCategoryWarning);
                    }
                }

                var unhandledCatWarningsByManager =
                    new Dictionary<EmployeeCargo, List<VarslingSummaryCargo>>();

                // Summaries with no individual warnings are skipped before any manager lookup is
                // done.
                foreach (var unHandledCategoryWarning in unHandledCategoryWarnings.Values.Where(x => x.VarslingListe.Count > 0))
                {
                    var managerDetails = employeeService.GetEmployeeManager(unHandledCategoryWarning.AnsattNr);
                    if (managerDetails != null)
                    {
                        // Grouping matches on EmployeeId instead of on the dictionary key, so two
                        // separate EmployeeCargo objects for the same manager share one list and
                        // the first object stays the key.
                        int existingEmployeeCategoryWarnings =
                            unhandledCatWarningsByManager.Keys.Count(x => x.EmployeeId == managerDetails.EmployeeId);
                        if (existingEmployeeCategoryWarnings == 0)
                            unhandledCatWarningsByManager.Add(managerDetails,
                                                              new List<VarslingSummaryCargo>
                                                                  {unHandledCategoryWarning});
                        else
                        {
                            EmployeeCargo existingEmployee =
                                unhandledCatWarningsByManager.Keys.First(x => x.EmployeeId == managerDetails.EmployeeId);
                            unhandledCatWarningsByManager[existingEmployee].Add(unHandledCategoryWarning);
                        }
                    }
                }

                foreach (var warningsByManager in unhandledCatWarningsByManager)
                {
                    // A null address is checked before validation; a manager without a usable
                    // address gets no digest at all.
                    if (warningsByManager.Key.Email != null && EmailService.IsValidEmail(warningsByManager.Key.Email))
                    {
                        var manager = personService.GetPersonNew(warningsByManager.Key.EmployeeId);

                        if (manager != null && manager.Bruker != null)
                        {
                            // The manager's own follow-up setup decides both whether a digest is
                            // sent and which categories appear in it.
                            var oppsett =
                                (OppfolgingOppsettCargo)
                                _setupService.HentOppsett(oppsettCargoTypeEnum.Oppfolging,
                                                          manager.Bruker.OppfolgingsOppsettId);
                            // Manager needs to have (at least) one category warning type that must be notified (else no need in sending the email)
                            if (oppsett.KategoriVarslingDefinisjonListe.Values.Any(x => x.SendEmailNotification))
                            {
                                var sb = new StringBuilder();


                                string subject;
                                string message;
                                string employeeNumber;
                                string name;
                                string varslingsnavn;
                                string warningCategory;
                                string warningResult;
                                // Locale comes from the manager's position nearest today; an empty
                                // value keeps the default resource properties.
                                var locale = GetLocaleFromManagersSetup(warningsByManager.Key.AllPositions.GetPositionNearestToDate(CurrentDateTime));
                                if (string.IsNullOrEmpty(locale))
                                {
                                    subject = WinTid.WinTidWarnings;
                                    message = WinTid.WinTidWarningsRaised + Environment.NewLine;
                                    sb.Append(message);
                                    employeeNumber = WinTid.AnsattNr;
                                    name = WinTid.Name;
                                    varslingsnavn = WinTid.WarningName;
                                    warningCategory = WinTid.WinTid_Generell_Kategori;
                                    warningResult = WinTid.Resultat;
                                }
                                else
                                {
                                    CultureInfo cultureInfo = EmailNotifierHelper.GetCultureInfoFromLocaleString(locale.ToLower());
                                    subject = WinTid.ResourceManager.GetString("WinTidWarnings", cultureInfo);
                                    message = WinTid.ResourceManager.GetString("WinTidWarningsRaised", cultureInfo) + Environment.NewLine;
                                    sb.Append(message);
                                    employeeNumber = WinTid.ResourceManager.GetString("AnsattNr", cultureInfo);
                                    name = WinTid.ResourceManager.GetString("Name", cultureInfo);
                                    varslingsnavn = WinTid.ResourceManager.GetString("WarningName", cultureInfo);
                                    warningCategory = WinTid.ResourceManager.GetString("WinTid_Generell_Kategori", cultureInfo);
                                    warningResult = WinTid.ResourceManager.GetString("Resultat", cultureInfo);
                                }

                                // Used only to fetch each employee's display name for the digest
                                // lines.
                                var employeeProvider = new EmployeeProvider(null);
                                var numOnWarnings = 0;
                                foreach (var eachUnhandledCatWarningByManager in warningsByManager.Value)
                                {
                                    var employeeCargo = employeeProvider.GetEmployeeByPositionId(eachUnhandledCatWarningByManager.AnsattNr);
                                    foreach (var eachCategoryWarning in eachUnhandledCatWarningByManager.VarslingListe.Values)
                                    {
                                        // A warning is listed when its KategoriNr appears anywhere
                                        // in the manager's category definitions, not only in those
                                        // flagged with SendEmailNotification.
                                        if (oppsett.KategoriVarslingDefinisjonListe.Values.Any(y => y.KategoriNr == eachCategoryWarning.KategoriNr))
                                        {
                                            var kategoriCargo = grunnDataService.HentKategoriInfo(eachCategoryWarning.KategoriNr);

                                            // Produces one line per warning, in the form "Name:
                                            // <employee name> (AnsattNr: <number>); WarningName:
                                            // <name>; Category: <category>; Resultat: <result>",
                                            // with the labels taken from the chosen culture.
                                            sb.AppendLine(string.Format("{0}: {1} ({2}: {3}); ",
                                                                      name,
                                                                      employeeCargo.Name,
                                                                      employeeNumber,
                                                                      eachUnhandledCatWarningByManager.AnsattNr) + varslingsnavn + ": "
                                                + eachCategoryWarning.Navn + "; "
                                                + warningCategory + ": "
                                                + kategoriCargo.KategoriNavn + "; "
                                                + warningResult + ": "
                                                + eachCategoryWarning.Resultat);

                                            // Counts only the lines actually written, so a manager
                                            // whose warnings all fall outside their categories
                                            // gets no email.
                                            numOnWarnings++;
                                        }
                                    }

                                    // Ends each employee block with a blank line, even when no
                                    // line was written for that employee.
                                    sb.Append(Environment.NewLine);
                                }
                                // Only send email if there are warnings that should be seen by the manager
                                if (numOnWarnings > 0)
                                    _emailService.Send(subject, sb.ToString(), warningsByManager.Key.Email);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Logged and swallowed; managers not yet processed receive no digest in this run.
                Log.TraceCatch(exception);
            }
        }

        /// <summary>
        /// These three methods are thin pass-throughs; note that the first two take the address
        /// first, while Send takes subject, content, address.
        /// </summary>
        public void SendEmailForEmployeeDeadlineReminder(string email, string subject, string content)
        {
            _emailService.Send(subject, content, email);
        }
        public void SendEmailForManagerDeadlineReminder(string email, string subject, string content)
        {
            _emailService.Send(subject, content, email);
        }
        public void SendEmail(string subject, string content, string to)
        {
            _emailService.Send(subject, content, to);
        }

        /// <summary>
        /// Days with ApprovedBy 0 are first sent to the employee; days with ApprovedBy 1, plus the
        /// employee-level days of anyone without a valid email, go into one bundle per manager. The
        /// search passes today minus numOfSafeDays and today minus numOfDaysUntil, so with 30 and 2
        /// it covers the days from thirty to two days back.
        /// </summary>
        public void SendOutEmailNotificationsForUnapprovedDays(int numOfDaysUntil, int numOfSafeDays)
        {
            try
            {
                string subject;
                string message;
                string employeeNumber;

                var employeeProvider = new EmployeeProvider(null);
                var managerProvider = new EmployeeService();

                var currentDate = CurrentDateTime;

                ApprovalService approvalService = new ApprovalService();
                var listOfAllUnapprovedDays = approvalService.GetListOfEmployeesWithUnapprovedDays(currentDate.AddDays(-numOfSafeDays), currentDate.AddDays(-numOfDaysUntil));

                // One group per AnsattNr holding every unapproved date that still needs the
                // employee's own action.
                var missingEmployeeManagerApprovals = listOfAllUnapprovedDays
                    .Where(x => x.ApprovedBy == 0)
                    .GroupBy(p => p.AnsattNr, p => p.Date,
                             (key, g) => new {PositionId = key, Dates = g.ToList()}).ToList();

                // Materialised as a List so that employee-level groups can be merged in or
                // appended during the loop below.
                var missingManagerApprovals = listOfAllUnapprovedDays
                    .Where(x => x.ApprovedBy == 1)
                    .GroupBy(p => p.AnsattNr, p => p.Date,
                             (key, g) => new {PositionId = key, Dates = g.ToList()}).ToList();

                Log.Debug("employee-level missing approvals: " + missingEmployeeManagerApprovals);
                foreach (var missingEmployeeManagerApproval in missingEmployeeManagerApprovals)
                {
                    // Locale follows the employee's own position here, since the employee is the
                    // recipient.
                    string locale = GetLocaleFromManagersSetup(missingEmployeeManagerApproval.PositionId);
                    if (string.IsNullOrEmpty(locale))
                    {
                        subject = WinTid.MissingApprovalsInWinTid;
                        message = WinTid.MissingApprovalOnFollowingDays;
                    }
                    else
                    {
                        CultureInfo cultureInfo = EmailNotifierHelper.GetCultureInfoFromLocaleString(locale.ToLower());
                        subject = WinTid.ResourceManager.GetString("MissingApprovalsInWinTid", cultureInfo);
                        message = WinTid.ResourceManager.GetString("MissingApprovalOnFollowingDays", cultureInfo);
                    }

                    var emails = new List<string>();
                    var employee = employeeProvider.GetEmployeeByPositionId(missingEmployeeManagerApproval.PositionId);
                    // An employee without a valid address does not get their dates dropped: they
                    // are added to an existing manager-level group for the same position, or the
                    // whole group is appended. This keeps one group per position in
                    // missingManagerApprovals.
                    if (EmailService.IsValidEmail(employee.Email))
                    {
                        emails.Add(employee.Email);
                    }
                    else
                    {
                        var existingApproval = missingManagerApprovals.FirstOrDefault(p => p.PositionId == missingEmployeeManagerApproval.PositionId);
                        if (existingApproval != null)
                            existingApproval.Dates.AddRange(missingEmployeeManagerApproval.Dates);
                        else
                            missingManagerApprovals.Add(missingEmployeeManagerApproval);
                    }

                    // The list holds at most one address, so each employee gets at most one email
                    // listing all of their dates, one short date per line.
                    foreach (var email in emails)
                    {
                        StringBuilder sb = new StringBuilder(message + Environment.NewLine);
                        sb.Append(String.Join(Environment.NewLine,
                                              missingEmployeeManagerApproval.Dates.Select(
                                                  x => x.ToShortDateString())));

                        _emailService.Send(subject, sb.ToString(), email);
                    }
                }

                Log.Debug("manager-level missing approvals: " + missingManagerApprovals);
                // Manager level - bundle multiple unapproved dates of an employee by the manager of the employee
                var managerEmployeesDict =
                    new Dictionary<SupportLibrary.SupportLib.Pair<long, string>, List<long>>();

                foreach (var missingManagerApproval in missingManagerApprovals)
                {
                    // Employees whose manager is missing or has no valid address are left out of
                    // every bundle.
                    var manager = managerProvider.GetEmployeeManager(missingManagerApproval.PositionId);
                    if (manager != null &&
                        EmailService.IsValidEmail(manager.Email))
                    {
                        var managerEmailObj = new SupportLibrary.SupportLib.Pair<long, string>(
                            manager.CurrentPositionInAnyChain.PositionId, manager.Email);
                        if (!managerEmployeesDict.Keys.Contains(managerEmailObj))
                            managerEmployeesDict.Add(managerEmailObj, new List<long> {missingManagerApproval.PositionId});
                        else
                            managerEmployeesDict[managerEmailObj].Add(missingManagerApproval.PositionId);
                    }
                }

                foreach (var managerEmployeeDict in managerEmployeesDict)
                {
                    // Locale follows the manager position stored in the key, the same id used to
                    // build the key.
                    string localeIdx = GetLocaleFromManagersSetup(managerEmployeeDict.Key.First);
                    if (string.IsNullOrEmpty(localeIdx))
                    {
                        subject = WinTid.MissingManagerApprovalsInWinTid;
                        message = WinTid.MissingApprovalOnFollowingDays;
                        employeeNumber = WinTid.AnsattNr;
                    }
                    else
                    {
                        CultureInfo cultureInfo = EmailNotifierHelper.GetCultureInfoFromLocaleString(localeIdx.ToLower());
                        subject = WinTid.ResourceManager.GetString("MissingManagerApprovalsInWinTid", cultureInfo);
                        message = WinTid.ResourceManager.GetString("MissingApprovalOnFollowingDays", cultureInfo);
                        employeeNumber = WinTid.ResourceManager.GetString("AnsattNr", cultureInfo); ;
                    }

                    // One email per manager: the heading line, then a block per employee with
                    // name, label and position id followed by that employee's dates.
                    StringBuilder sb = new StringBuilder(message + Environment.NewLine);
                    foreach (var positionId in managerEmployeeDict.Value)
                    {
                        var employeeDetails = employeeProvider.GetEmployeeByPositionId(positionId);
                        // Only the first group per position is used. Dates of an employee escalated
                        // from the employee level are merged into any existing group for that
                        // position, so one group holds all of them.
                        var missingApproval =
                            (from p in missingManagerApprovals where p.PositionId == positionId select p).
                                FirstOrDefault
                                ();
                        if (missingApproval != null)
                        {
                            List<DateTime> dates = missingApproval.Dates;
                            // For example, position 1234 gives a header such as "<name> (AnsattNr
                            // 1234):" followed by each date on its own line.
                            sb.Append(String.Format("{0} ({1} {2}):", employeeDetails.Name, employeeNumber, positionId) +
                                      Environment.NewLine);
                            sb.Append(String.Join(Environment.NewLine,
                                                  dates.Select(
                                                      x => x.ToShortDateString())));
                            sb.Append(Environment.NewLine);
                        }

                        // Extra newline separates employee blocks in the body.
                        sb.Append(Environment.NewLine);
                    }

                    _emailService.Send(subject, sb.ToString(), managerEmployeeDict.Key.Second);
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; managers not yet handled are not emailed in this run.
                Log.TraceCatch(ex);
            }
        }

        /// <summary>
        /// Notifies the manager of the logged-on user's position about a new vacation transfer
        /// request. Each guard below ends the method quietly: no manager or no manager address, the
        /// requester being that manager, no user record, the notification switched off in the
        /// application setup, or an empty EpostAdresse on the user.
        /// </summary>
        public void SendEmailOnSavingVacationTransferRequest(EmployeeCargo loggedOnEmployee, long loggedOnUserPositionId, VacationTransferRequestCargo transferRequest, string linkToVacationTransferRequest)
        {
            Log.TraceEntry(loggedOnEmployee, loggedOnUserPositionId, transferRequest, linkToVacationTransferRequest);

            try
            {
                // The approver is resolved from the logged-on user's position id, not from the
                // request.
                var approver = _employeeService.GetEmployeeManager(loggedOnUserPositionId);
                if (approver == null || string.IsNullOrWhiteSpace(approver.Email))
                {
                    return;
                }

                //If the request was made by manager, then we don't need to notify him (assuming he will be responsible for approval/rejection)
                if (approver.EmployeeId == loggedOnEmployee.EmployeeId)
                {
                    return;
                }

                // The user record of the approver supplies both the application setup id and the
                // address checked below.
                var userCargo = BrukerService.HentBruker(approver.EmployeeId);
                if (userCargo == null)
                {
                    return;
                }

                var userSetupCargo = (ApplikasjonOppsettMedRelasjonerCargo) _setupService.HentOppsett(
                    oppsettCargoTypeEnum.Application, userCargo.ApplikasjonsOppsettId);

                // Sending is opt-in through the application setup of the approver's user.
                if (!userSetupCargo.NotificationEnabled(NotificationTypeEnum.VacationTransferRequestEmail))
                {
                    return;
                }

                // The check is on the user record's EpostAdresse, while the email itself goes to
                // approver.Email.
                if (string.IsNullOrEmpty(userCargo.EpostAdresse))
                {
                    return;
                }

                var userSettings = _employeeService.GetUserSettings(null, userCargo.BrukerId);
                // A language code in the user's personal settings takes precedence over the
                // Spraakkode of the application setup.
                string locale = userSettings?.LanguageCode
                                ?? userSetupCargo.ApplikasjonOppsettCargoUtenRelasjoner.Spraakkode;
                string emailMessage, emailSubject, linkDescription;
                GetEmailToMgrContentsForVacationTransferRequest(locale, loggedOnEmployee, transferRequest, out emailMessage, out emailSubject, out linkDescription);

                //If we have a web-site link to where the logged on manager can go approve/reject transfer requests, then we'll add it.
                if (!string.IsNullOrEmpty(linkToVacationTransferRequest))
                {
                    // The link is appended as an HTML anchor, so the body is sent as HTML markup
                    // with the link description as anchor text.
                    emailMessage = emailMessage + "<br><br>" + "<a href='" + linkToVacationTransferRequest + "'>" + linkDescription + "</a>";
                }
                _emailService.Send(emailSubject, emailMessage, approver.Email);
            }
            catch (Exception ex)
            {
                // Unlike the batch methods, the error is logged and then rethrown, so the caller
                // sees the failure.
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Fills all three out values from one culture derived from the lower-cased language code.
        /// The content format takes "{0}" as "&lt;ExternalEmployeeId&gt;: &lt;Name&gt;" (for
        /// example "42: &lt;name&gt;"), "{1}" as the requested amount and "{2}" as the lower-cased
        /// Days or Hours text chosen by VacationCountedInDays; the subject format takes the same
        /// "{0}".
        /// </summary>
        public void GetEmailToMgrContentsForVacationTransferRequest(string languageCode, EmployeeCargo employee,
            VacationTransferRequestCargo request, out string message, out string subject, out string linkDescription)
        {
            string externalEmployeeIdAndName = string.Format("{0}: {1}", employee.ExternalEmployeeId, employee.Name);

            var culture = EmailNotifierHelper.GetCultureInfoFromLocaleString(languageCode?.ToLower());
            var content = WinTid.ResourceManager.GetString("EmployeeRequestsVacationTransferDaysEmailContent", culture);
            var emailSubject = WinTid.ResourceManager.GetString("EmployeeRequestsVacationTransferDaysEmailSubject",
                culture);
            linkDescription = WinTid.ResourceManager.GetString("ClickToGoToVacationTransferRequests", culture);

            message = string.Format(content, externalEmployeeIdAndName, request.RequestedVacationAmount,
                (employee.VacationCountedInDays
                    ? WinTid.ResourceManager.GetString("Days", culture)
                    : WinTid.ResourceManager.GetString("Hours", culture)).ToLower());

            subject = string.Format(emailSubject, externalEmployeeIdAndName);
        }

        public void SendForgotPasswordEmail(PasswordResetEmailCargo cargo, string resetUrl)
        {
            // The UI culture is switched for this thread so the WinTid property getters below
            // return text in the recipient's language.
            var currentUICulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(cargo.LanguageCode);

            var subject = WinTid.WinTid_Generell_ResetPassword;
            // The format receives the reset URL as "{0}" and the token as "{1}".
            var message = string.Format(WinTid.WinTid_Generell_PleaseResetYourPasswordByClicking, resetUrl, cargo.Token);

            _emailService.Send(subject, message, cargo.Email);

            // Records the recipient address only, not the token or URL.
            Log.TraceEvent("SECURITY NOTICE - password reset token email sent to: " + cargo.Email + "!");

            // Restores the thread's previous UI culture so later work on this thread is not
            // affected by the recipient's language.
            Thread.CurrentThread.CurrentUICulture = currentUICulture;
        }

        /// <summary>
        /// Overload that lets callers pass a position object; it only forwards the position id.
        /// </summary>
        private string GetLocaleFromManagersSetup(EmployeePositionCargo managerPosition)
        {
            return GetLocaleFromManagersSetup(managerPosition.PositionId);
        }

        /// <summary>
        /// Returns the lower-cased Spraakkode of the position's application setup, or an empty
        /// string when CouldNotFindSetupException is thrown. Any other exception propagates to the
        /// caller, which in the batch methods ends the run through their catch blocks.
        /// </summary>
        private string GetLocaleFromManagersSetup(long positionId)
        {
            var locale = string.Empty;
            try
            {
                locale = _setupService.HentApplikasjonOppsett(positionId).Spraakkode.ToLower();
            }
            catch (CouldNotFindSetupException)
            {
            }
            return locale;
        }
    }
}
