/*
 * Authenticates managers, employees and Windows users, enforces password content, reuse, lockout
 * and expiry rules, changes stored passwords, and loads and checks the product licence. LogUserOn
 * checks the licence and then calls Logon. Logon dispatches on the credential type to a handler,
 * validates the password through ValidatePasswordOnLogin, and then applies lockout, the two-factor
 * counter reset and expiry. Failed attempts are counted by the RegisterIncorrectUserLogInAttempt
 * methods, which Logon runs after its own transaction has ended. Most internal methods take an
 * optional transaction: with null they open one from DataHelper, abort it on failure and finalize
 * it themselves, otherwise they leave both steps to the caller. The decoded licence is kept in the
 * static LicenseAtStartup, which the static constructor fills and RefreshLicenseFromDb rebuilds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml;
using Cryptograph;
using MethodBoundaryAspect.Fody.Attributes;
using PasswordHash;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Kryptering;
using Calmeria.Service.Configuration;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Sikkerhet;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using wtLicenseManager;
using Calmeria.Cargo.Ansatt;
using System.Security.Cryptography;
using System.Text.Json;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;

// ReSharper disable once CheckNamespace
namespace Calmeria.Service
{
    public partial class SikkerhetService : AbstractService
    {
        private static readonly ITraceLog Log;
        /// <summary>
        /// Key handed to EncryptorProvider both when SaveLicence decrypts an incoming licence
        /// string and when CreateEncryptedLicenseString encrypts a new one, so strings made by one
        /// can be read by the other.
        /// </summary>
        private const string Key = "LICENSE_ENCRYPTION_KEY_PLACEHOLDER";
        /// <summary>
        /// Password setup id that GetDefaultPasswordOppssett loads as the default rule set;
        /// CheckPassword starts from these rules before switching to an account's own setup.
        /// </summary>
        private const int Defaultpasswordoppsett = 1;
        /// <summary>
        /// Process-wide cache of the default rules. It is assigned only through the null-coalescing
        /// assignment in GetDefaultPasswordOppssett, so after the first load, database changes to
        /// that setup are not picked up while the process runs.
        /// </summary>
        private static PasswordRulesCargo _defaultPassordOppsett;

        static SikkerhetService()
        {
            Log = LogHelper.GetTraceLogger(typeof (SikkerhetService));
            try
            {
                // ReSharper disable once UnusedVariable - wanted to check if service attempts to contact db
                if (DataHelper.GetDataHelperObject().ConnectionString != null)
                {
                    // The licence is loaded once per process, and only when a connection string is
                    // configured; otherwise LicenseAtStartup stays null and HentLisens loads it on
                    // first use.
                    RefreshLicenseAtStartup(null);
                }
            }
            catch (Exception excep)
            {
                Log.Error("Exception thrown during SikkerhetService static CTOR", excep);
                // Rethrowing from a static constructor makes the runtime raise a
                // TypeInitializationException, and the type then stays unusable for the rest of
                // the process, so a licence load failure here disables the whole service.
                throw;
            }
        }

        private static void RefreshLicenseAtStartup(ITransactionHelper transaction)
        {
            // Reads the stored licence string and the customer name from the kunde_navn system
            // value, hands both to wtLicenseManager, and replaces the shared LicenseAtStartup that
            // all instances read.
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var grunndataService = new GrunndataService();

                var licenseString = new TilgangskontrollSqlDB().GetLicenceString(t);
                var kunde = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.kunde_navn, t);
                LicenseAtStartup = CreateLicenseCargo(new wtLicenseManager.wtLicenseManager(kunde, licenseString), kunde);
            });
        }

        // alle instantced har enn referanse til tilgangen sqldb

        // disse ligger her
        private readonly TilgangskontrollSqlDB _tilgangskontrollSqlDb = new TilgangskontrollSqlDB();
        private readonly PaaloggingSqlDB _paaloggingSqlDb = new PaaloggingSqlDB();
        private readonly AuditLogService _auditLogService = new AuditLogService();


        // legger seg i mot tabellen bruker i database
        private readonly BrukerService _brukerService = new BrukerService();


        /// <exception cref="WinTidApplicationException">In general wraps any exceptions. See inner exceptions for the specific problem causing trouble.</exception>
        public BrukerInformasjon LogUserOn(string username, string password, bool isExternalLogin)
        {
            return LogUserOn(username, password, isExternalLogin, null);
        }

        /// <exception cref="WinTidApplicationException">
        /// Any exceptions is wrapped in this exception.  <see cref="InnerException"/> is the original
        /// exception type.
        /// </exception>
        internal BrukerInformasjon LogUserOn(string username, string password, bool isExternalLogin, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // The licence check comes before any credential lookup, so with the MintidMobile
                // flag off, no user of any kind can log in through this method.
                CheckForMinWinTidLicence(t);

                BrukerInformasjon retVal;

                // External logins carry no password. The dashboard single sign-on route is tried
                // first, and if it reports a failed or blocked logon, the plain Windows-user route
                // is tried with the same name.
                if (isExternalLogin)
                {
                    // es en slhr ansatt. hr ikke hashe passordet i passordet, siden	
                    // windowsbrukere ikke har passord i systemet, med unntak		
                    // for disse 		

                    try
                    {
                        retVal = Logon(new WindowsUserDashboardPaaloggingCargo(username), false, t);
                    }
                    catch (LogonFailedException)
                    {
                        retVal = Logon(new WindowsUserPaaloggingCargo(username), false, t);
                    }
                    catch (PasswordBlockedException)
                    {
                        retVal = Logon(new WindowsUserPaaloggingCargo(username), false, t);
                    }

                    // A null result from either Windows route is reported to the caller as an
                    // incorrect username rather than returned.
                    if (retVal == null)
                    {
                        throw new LogonFailedException("Incorrect username");
                    }
                }
                else
                {
                    // Refuses the built-in administrator name with its default password before any
                    // database lookup, so that pair cannot log in even if it is still what is
                    // stored.
                    CheckIfNotUsingDefaultAdminUserAndPassword(username, password);

                    // Set once the manager login has succeeded for an account that is also an
                    // employee; the catch below then rethrows a failure of the follow-up employee
                    // check instead of falling back to an employee-only login.
                    var employeeSuccessfulLogin = false;

                    try
                    {
                        retVal = Logon(new WintidBrukerPaaloggingCargo(username, password), false, t);

                        if (retVal.IsAnsatt)
                        {
                            employeeSuccessfulLogin = true;

                            // An account that is both manager and employee must also pass the
                            // employee check with the same credentials, which applies the
                            // employee-side lockout, two-factor and expiry rules to that person.
                            Logon(new PassordBrukerNavnPaalogging(username, password), false, t);
                        }
                    }
                    catch (Exception exception) when (exception is LogonFailedException or PasswordBlockedException)
                    {
                        if (employeeSuccessfulLogin)
                        {
                            throw;
                        }
                    
                        // When the manager route fails, the same name and password are tried as an
                        // employee login; that path first refuses employees whose positions are
                        // all marked deleted.
                        retVal = LogInAsEmployeeAndReturnUserInfo(username, password, t);

                        try
                        {
                            // Looks for a manager account under the employee's login name. If it
                            // belongs to the same employee and the first failure was a block, the
                            // original PasswordBlockedException is rethrown, so a blocked manager
                            // account cannot be entered through the employee route. A missing
                            // manager account raises InvalidUserIdException, which is ignored and
                            // keeps the employee result.
                            var bruker = _brukerService.HentBruker(retVal.AnsattLogginnNavn, t);

                            if (bruker.EmployeeId == retVal.EmployeeId && exception is PasswordBlockedException)
                            {
                                // This rethrow is inside the outer catch body, so it rethrows the
                                // exception caught there, not one from the lookup, and the inner
                                // catch for InvalidUserIdException lets it pass.
                                throw;
                            }
                        }
                        catch (InvalidUserIdException)
                        {
                        }
                    }
                }

                return retVal;
            });
        }

        private void CheckIfNotUsingDefaultAdminUserAndPassword(string username, string password)
        {
            // Both comparisons ignore case under the invariant culture, so any casing of the
            // default administrator name and password is refused with a resource-keyed application
            // exception.
            var userNameIsAdmin = string.Equals(username, "Administrasjon", StringComparison.InvariantCultureIgnoreCase);
            var passwordIsDefaultAdmin = string.Equals(password, "kaba", StringComparison.InvariantCultureIgnoreCase);

            if (userNameIsAdmin && passwordIsDefaultAdmin)
            {
                throw new WinTidApplicationException("We dont allow using the default admin password and username to log in")
                { ResourceName = nameof(WinTid.WinTid_Generell_DontUseDefaultAdminUserPw) };
            }
        }

        private BrukerInformasjon LogInAsEmployeeAndReturnUserInfo(string username, string password, ITransactionHelper transaction)
        {
            var employeeService = new EmployeeService();

            // An employee whose every position is marked deleted gets a specific "no active
            // positions" error instead of a plain failed logon.
            if(employeeService.DoesEmployeeWithUsernameExistWithAllPositionsMarkedDeleted(username, transaction))
            {
                throw new WinTidApplicationException(WinTid.YouHaveNoActivePositions);   
            }

            // No transaction is passed, so this Logon call opens and finalizes a transaction of
            // its own instead of joining the one LogUserOn is running in.
            return Logon(new PassordBrukerNavnPaalogging(username, password), false);
        }

        public BrukerInformasjon Logon(IPaaloggingCargo paaloggingInformasjon, bool resetPwCounterOnSuccessForTwoFactor = false)
        {
            return Logon(paaloggingInformasjon, resetPwCounterOnSuccessForTwoFactor, null);
        }

        public BrukerInformasjon Logon(IPaaloggingCargo paaloggingInformasjon, bool resetPwCounterOnSuccessForTwoFactor, ITransactionHelper transaction)
        {
            Log.TraceEntry(paaloggingInformasjon, resetPwCounterOnSuccessForTwoFactor);
            // t is either the caller's transaction or a new one; the catch and finally blocks
            // below abort and finalize it only when this method created it.
            var t = DataHelper.GetTransactionObject(transaction);

            // Read once, so every handler in this call works with the same legacy-password
            // setting.
            var legacyPasswords = LegacyPasswords;

            BrukerInformasjon retVal;
            // Handlers set this delegate and the username just before throwing on a wrong
            // password; the finally block then invokes it to count the failure. Unknown users
            // leave it null, so no attempt is counted for names that do not exist.
            Func<string, ITransactionHelper, bool> incrementFailedLoginCountMethod = null;
            string username = null;

            try
            {
                // Dispatch uses the exact runtime type name, so a subclass of any of these cargo
                // types falls through to the default case and is refused.
                switch (paaloggingInformasjon.GetType().Name)
                {
                    case "PassordBrukerNavnPaalogging":
                        retVal = HandleEmployeeLogin(paaloggingInformasjon, legacyPasswords, ref username, ref incrementFailedLoginCountMethod, t);
                        break;
                    case "WintidBrukerPaaloggingCargo":
                        retVal = HandleManagerLogin(paaloggingInformasjon, legacyPasswords, ref username, ref incrementFailedLoginCountMethod, t);
                        break;
                    case "WindowsUserPaaloggingCargo":
                        retVal =  _paaloggingSqlDb.LoggPaaWindowsUser(paaloggingInformasjon, t);
                        break;
                    case "WindowsUserDashboardPaaloggingCargo":
                        retVal = HandleDashboardSingleSignOnLogin(paaloggingInformasjon, t);
                        break;
                    default:
                        throw new LogonFailedException("Angitt implementasjon av IPaaloggingCargo {0} er ukjent, og brukeren kan ikke logges på.");
                }

                // Runs only after a handler has accepted the credentials, so a correct password
                // still fails here when the account is locked, and the counter reset and expiry
                // days are applied only to successful logins.
                CheckLockedOutStatusResetFailedAttemptsAndUpdatePasswordChangeStatus(resetPwCounterOnSuccessForTwoFactor, retVal, t);
            }
            catch (Exception excep)
            {
                Log.TraceCatch(excep);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }

                // Runs after the login transaction has been aborted and finalized and passes a
                // null transaction, so the failed-attempt count is written in a separate
                // transaction and is kept despite the rollback. An exception thrown from here,
                // such as PasswordBlockedException, replaces the LogonFailedException that was
                // propagating, which is what LogUserOn's catch filters see.
                if (incrementFailedLoginCountMethod != null)
                {
                    incrementFailedLoginCountMethod(username, null);
                }
            }

            return retVal;
        }

        private BrukerInformasjon HandleEmployeeLogin(IPaaloggingCargo paaloggingInformasjon, bool legacyPasswords, ref string username, ref Func<string, ITransactionHelper, bool> incrementFailedLoginCountMethod, ITransactionHelper t)
        {
            var paa = (PassordBrukerNavnPaalogging)paaloggingInformasjon;
            // Looks up the employee's login data by the credentials; a missing row throws before
            // any counter is armed.
            var retVal = _paaloggingSqlDb.GetAnsattLoginData(paa, t);

            if (retVal == null)
            {
                throw new LogonFailedException("User not found");
            }

            // On a wrong password the employee counter is armed for Logon's finally block, keyed
            // by the name the user typed rather than the stored login name.
            if (!ValidatePasswordOnLogin(paa.Passord, retVal, t, legacyPasswords))
            {
                username = ((PassordBrukerNavnPaalogging) paaloggingInformasjon).BrukerNavn;
                incrementFailedLoginCountMethod = RegisterIncorrectUserLogInAttemptForEmployee;
                throw new LogonFailedException("Incorrect password for username: " + retVal.AnsattLogginnNavn);
            }

            return retVal;
        }

        private BrukerInformasjon HandleManagerLogin(IPaaloggingCargo paaloggingInformasjon, bool legacyPasswords, ref string username, ref Func<string, ITransactionHelper, bool> incrementFailedLoginCountMethod, ITransactionHelper t)
        {
            var paa = (WintidBrukerPaaloggingCargo)paaloggingInformasjon;
            // Employee credentials built from the same name and password, used below when the
            // manager password does not match.
            var paaPw = new PassordBrukerNavnPaalogging(paa.BrukerNavn, paa.Passord);
            var retVal = _paaloggingSqlDb.GetBrukerLoginData(paa, t);

            if (retVal == null)
            {
                throw new LogonFailedException("User not found");
            }

            // The full manager record is attached before validation because rehashing and the
            // two-factor check later read bi.Bruker.BrukerId.
            retVal.Bruker = _brukerService.HentBruker(retVal.AnsattLogginnNavn, t);

            if (!ValidatePasswordOnLogin(paa.Passord, retVal, t, legacyPasswords))
            {
                // A manager whose password does not match is still accepted when the account is
                // also an employee and the same password matches the employee's stored password;
                // the manager's data, not the employee's, is returned.
                var incorrectPasswordButStaffLoginIsCorrect = false;

                // do we have an employee username/password combo that logs in?
                if (retVal.IsAnsatt)
                {
                    var brukerInformasjon = _paaloggingSqlDb.GetAnsattLoginData(paaPw, t);
                    incorrectPasswordButStaffLoginIsCorrect = ValidatePasswordOnLogin(paaPw.Passord, brukerInformasjon, t, legacyPasswords);
                }

                if (!incorrectPasswordButStaffLoginIsCorrect)
                {
                    username = ((WintidBrukerPaaloggingCargo)paaloggingInformasjon).BrukerNavn;
                    incrementFailedLoginCountMethod = RegisterIncorrectUserLogInAttemptForManager;
                    throw new LogonFailedException("Incorrect password for usename: " + retVal.AnsattLogginnNavn);
                }
            }

            // The access list is loaded only after the password has been accepted, so failed
            // logins never read it.
            retVal.TilgangsListe = _tilgangskontrollSqlDb.ListTilgangForBruker(retVal.AnsattLogginnNavn, t);

            return retVal;
        }

        private BrukerInformasjon HandleDashboardSingleSignOnLogin(IPaaloggingCargo paaloggingInformasjon, ITransactionHelper t)
        {
            // No password is checked on this route; the dashboard lookup result is enriched with
            // the manager record and the access list like a manager login.
            var retVal = _paaloggingSqlDb.LoggPaaWindowsUserDashboard(paaloggingInformasjon, t);
            retVal.Bruker = _brukerService.HentBruker(retVal.AnsattLogginnNavn, t);
            retVal.TilgangsListe = _tilgangskontrollSqlDb.ListTilgangForBruker(retVal.AnsattLogginnNavn, t);

            return retVal;
        }

        private void CheckLockedOutStatusResetFailedAttemptsAndUpdatePasswordChangeStatus(bool resetPwCounterOnSuccessForTwoFactor, BrukerInformasjon bi, ITransactionHelper t)
        {
            // Password info is loaded before the rules because the rule set to use is named by
            // pi.PassordOppsettId.
            var pi = GetPassordInfo(bi, t);
            var poc = GetPassordOppsett(bi, t, pi);

            // A locked account fails even with the right password; only a reset of Sperret
            // elsewhere lets it in again.
            if (pi.Sperret)
            {
                throw new PasswordBlockedException("Locked out");
            }

            // detect two factor for all authentication types:
            var twoFactorAuthService = new TwoFactorAuthService();
            // Two-factor counts as active when either the manager account or the employee position
            // has it switched on.
            var activeTowFactorForSuperUser = bi.IsBruker && twoFactorAuthService.IsTwoFactorActiveForSuperuser(bi.Bruker.BrukerId, t);
            var activeTowFactorForStaff = bi.IsAnsatt && twoFactorAuthService.IsTwoFactorActiveForPosition(bi.AnsattNr, t);
            var twoFactorActive = activeTowFactorForSuperUser || activeTowFactorForStaff;

            // With two-factor active, the failed-attempt count is kept unless the caller passes
            // resetPwCounterOnSuccessForTwoFactor; without two-factor it is cleared after each
            // accepted password. It is only written when it is above zero, which saves a database
            // write on ordinary logins.
            if ((twoFactorActive == false || (twoFactorActive && resetPwCounterOnSuccessForTwoFactor))
                && pi.AntallFeilForsok > 0)
            {
                ResetFailedLoginCount(bi, t, pi);
            }

            CalculatePositionResetDate(bi, pi, poc);
        }

        private PasswordRulesCargo GetPassordOppsett(BrukerInformasjon bi, ITransactionHelper t, PassordInfoCargo pi)
        {
            PasswordRulesCargo poc;
            try
            {
                // Any failure to read the rules becomes CouldNotFetchDataException, logged with
                // the employee number.
                poc = HentPassordOppsett(pi.PassordOppsettId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error trying to retrieve password setup for employee_id: " + bi.AnsattNr, e);
                throw new CouldNotFetchDataException("Error retrieving password setup", e);
            }

            return poc;
        }

        private PassordInfoCargo GetPassordInfo(BrukerInformasjon bi, ITransactionHelper t)
        {
            PassordInfoCargo pi;
            try
            {
                // Managers are read by login name and employees by employee id; any failure,
                // including a missing row, surfaces as DataNotFoundException.
                pi = bi.IsBruker ? HentPassordInfo(bi.AnsattLogginnNavn, t) : HentPassordInfo(bi.EmployeeId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error trying to retrieve password info for employee_id: " + bi.AnsattNr, e);
                throw new DataNotFoundException("Error retrieving password info", e);
            }

            return pi;
        }

        /// <summary>
        /// Sets PassordMaaByttesInnen to the days left before the password expires; int.MinValue in
        /// DaysToChangePassword means no expiry. A forced change or an expiry date already passed
        /// gives 0. Otherwise a value is set only inside the alert window: with
        /// DaysToChangePassword 90, DaysAlertToChangePassword 14 and a change 80 days ago, expiry
        /// is 10 days ahead and the window opened 4 days ago, so the result is 10. Outside the
        /// window the property keeps its previous value.
        /// </summary>
        private static void CalculatePositionResetDate(BrukerInformasjon bi, PassordInfoCargo pi, PasswordRulesCargo poc)
        {
            if (pi.MaaByttes || (poc.DaysToChangePassword > int.MinValue && pi.SistEndret.AddDays(poc.DaysToChangePassword) < DateTime.Today))
            {
                bi.PassordMaaByttesInnen = 0;
                return;
            }

            if ((poc.DaysAlertToChangePassword > 0) && (poc.DaysToChangePassword > int.MinValue))
            {
                if ((pi.SistEndret.AddDays(poc.DaysToChangePassword).AddDays(-poc.DaysAlertToChangePassword)) <= DateTime.Today)
                {
                    bi.PassordMaaByttesInnen = pi.SistEndret.AddDays(poc.DaysToChangePassword).Subtract(DateTime.Today).Days;
                }
            }
        }


        private void ResetFailedLoginCount(BrukerInformasjon bi, ITransactionHelper t, PassordInfoCargo pi)
        {
            // The counter is zeroed on the in-memory cargo and saved under the account type; a
            // save failure fails the whole logon with CouldNotSaveDataException.
            pi.AntallFeilForsok = 0;

            try
            {
                LagrePassordInfo(pi, bi.IsBruker ? BrukerTypeEnum.Bruker : BrukerTypeEnum.Ansatt, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("klarte ikke å sette antall feil passord forsøk på rad til 0 ved vellykket pålogging. ansattnr: " + bi.AnsattNr, e);

                throw new CouldNotSaveDataException("klarte ikke å sette antall feil passord forsøk på rad til 0 ved vellykket pålogging");
            }
        }

        /// <summary>
        /// Read from Settings on each access; it switches validation and storage between
        /// PasswordHash hashes and the older formats.
        /// </summary>
        public bool LegacyPasswords => Settings.LegacyPasswords;

        public IdOgStrengListe GetBrukerTilgangsListe(string brukerId)
        {
            // An empty id returns null without touching the database.
            if (brukerId.Length >= 1) return GetBrukerTilgangsListe(brukerId, null);

            return null;
        }

        internal IdOgStrengListe GetBrukerTilgangsListe(string brukerId, ITransactionHelper transaction)
        {
            try
            {
                // Any failure is logged and wrapped in WinTidApplicationException, with the
                // original kept as the inner exception.
                return new TilgangskontrollSqlDB().ListTilgangForBruker(brukerId, transaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed getting access code list for bruker " + brukerId, e);
                throw new WinTidApplicationException("Failed getting access code list for bruker" , e);
            }
        }

        // check whether password is correct, taking into account legacy passwords as the older encryption of passwords is still supported in DB
        // This method will also rehash the password according to number of iterations in db settings, if the password is hashed with a different iterationcount
        internal bool ValidatePasswordOnLogin(string passwordToTry, BrukerInformasjon bi, ITransactionHelper transaction, bool legacyPasswords = false)
        {
            var isLegacyGoodDataForEmployeeEncrypted = false;
            var goodData = bi.Passord;
            var isPasswordHashed = PasswordHash.PasswordHash.IsHash(goodData);
            var isAdmincheck = bi.IsBruker;

            // With legacy support off, a stored value that PasswordHash does not recognise as its
            // own hash format blocks the login with an upgrade-keyed exception instead of a plain
            // failure.
            if (!legacyPasswords && !isPasswordHashed)
            {
                var passwordNotHashedException = new PasswordNotHashedException("Login disabled, password not hashed!")
                    { ResourceName = nameof(WinTid.UpgradeInvalid) };
                throw passwordNotHashedException;
            }

            // Employee legacy passwords are stored either plain or encrypted depending on the
            // CryptIsOn system value, parsed as an integer in which any nonzero number means
            // encrypted; int.Parse throws on a missing or non-numeric value.
            if (legacyPasswords && !isAdmincheck)
            {
                var grunndataSqlDb = new GrunndataSqlDb();
                var s = grunndataSqlDb.HentWtSystemVerdi(wtSystemNokkelEnum.CryptIsOn, transaction);
                var i = int.Parse(s);
                isLegacyGoodDataForEmployeeEncrypted = Convert.ToBoolean(i);
            }

            var valid = ValidatePasswordIncludingLegacyLogic(passwordToTry,
                goodData,
                legacyPasswords,
                isAdmincheck,
                isLegacyGoodDataForEmployeeEncrypted);

            // Rehashing is attempted only after a successful match, because building the new hash
            // needs the plain password the user just typed.
            if (isPasswordHashed && valid)
            {
                ReHashPasswordIfIterationCountDifferent(passwordToTry, bi, transaction);
            }

            return valid;
        }

        private void ReHashPasswordIfIterationCountDifferent(string password, BrukerInformasjon bi, ITransactionHelper transaction)
        {
            // Configured iteration count from system values, or the library default when unset;
            // the stored hash carries its own count, read back just below.
            var iterationCount = GetPasswordHashIterations(transaction);

            // is this hash iteration-count the same as what we are doing today?
            // If the configured iteration count has changed then it triggers a simple recreation of the hash
            if (PasswordHash.PasswordHash.TryGetIterationCount(bi.Passord, out _, out var iterationCountInPasswordHash) &&
                iterationCountInPasswordHash != iterationCount)
            {
                // Audit data holds one before/after pair: the iteration count in the old hash and
                // the configured count.
                var dataAsJson =
                    new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
                    {
                        {
                            AuditLogDataKey.HashIterations, new List<AuditLogCargoData>()
                            {
                                new(iterationCountInPasswordHash.ToString(), iterationCount.ToString())
                            }
                        },
                    };

                // Accounts that are employees only are rewritten through the employee overload,
                // while a manager account goes through the manager overload. The stored hash is
                // passed as already hashed and the generic change audit is suppressed, so the
                // PasswordRehashed entry below is the one audit record written for this change.
                if (bi.IsAnsatt && !bi.IsBruker)
                {
                    EndrePassord(bi.EmployeeId, bi.Passord, password, false, true, transaction, supressAuditLog: true);

                    var auditLogCargo = AuditLogService.CreateAuditLogEntry(
                        AuditIdentity.FromEmployee(bi.EmployeeId),
                        AuditEventType.PasswordRehashed,
                        dataAsJson);

                    _auditLogService.SaveNewLogEntry(auditLogCargo, transaction);
                }

                if (bi.IsBruker)
                {
                    EndrePassord(bi.Bruker.BrukerId, bi.Passord, password, false, true, transaction, supressAuditLog: true);

                    var auditLogCargo = AuditLogService.CreateAuditLogEntry(
                        AuditIdentity.FromSuperUser(bi.Bruker.BrukerId),
                        AuditEventType.PasswordRehashed,
                        dataAsJson);

                    _auditLogService.SaveNewLogEntry(auditLogCargo, transaction);
                }
            }
        }

        /// <summary>
        /// Validates against one stored value using the current LegacyPasswords setting; in legacy
        /// mode the employee path compares plain text, because the encrypted flag is passed as
        /// false.
        /// </summary>
        public bool ValidatePassword(string passwordToTry, string goodHash, bool isAdministrative = false, bool isPasswordReset = false)
        {
            return ValidatePasswordIncludingLegacyLogic(passwordToTry, goodHash, LegacyPasswords, isAdministrative, false, isPasswordReset);
        }

        private bool ValidatePasswordIncludingLegacyLogic(string passwordToTry, string goodData, bool legacyPasswords = false, bool isAdministrative = false, bool isLegacyGoodDataForEmployeeEncrypted = false, bool isPasswordReset = false)
        {
            // A password reset compares the two strings exactly, with no hashing or encryption on
            // either side.
            if (isPasswordReset)
            {
                return passwordToTry == goodData;
            }

            // With legacy support off, the PasswordHash library verifies the candidate against the
            // stored hash.
            if (!legacyPasswords)
            {
                return PasswordHash.PasswordHash.ValidatePassword(passwordToTry, goodData);
            }

            // In legacy mode, manager passwords use BrukerPassordManager encryption and employee
            // passwords use the Krypterer path.
            if (isAdministrative)
            {
                return ValidatePasswordUserLegacy(passwordToTry, goodData);
            }

            return ValidatePasswordEmployeeLegacy(passwordToTry, goodData, isLegacyGoodDataForEmployeeEncrypted);
        }

        private bool ValidatePasswordUserLegacy(string passwordToTry, string goodData)
        {
            // The candidate is encrypted and compared as a string with the stored value, so this
            // relies on the encryption giving the same output for the same input.
            return Calmeria.Cargo.Sikkerhet.BrukerPassordManager.EncryptUserPassord(passwordToTry) == goodData;
        }

        private bool ValidatePasswordEmployeeLegacy(string passwordToTry, string goodData, bool isGoodDataEncrypted = false)
        {
            var krypterer = new Krypterer();

            // When the stored value is encrypted, the candidate is encrypted with the same key
            // before comparing; otherwise the two strings are compared as they are.
            return (isGoodDataEncrypted ? krypterer.Krypter(passwordToTry, "LEGACY_PASSWORD_KEY_PLACEHOLDER") : passwordToTry) == goodData;
        }

        /// <summary>
        /// True when the text holds one of the Norwegian, Danish or Swedish letters æ, ø, å, ä or ö,
        /// in either case.
        /// </summary>
        private static bool ContainsAtLeastOneScandinavianCharacter(string text)
        {
            // A null text yields false instead of throwing.
            return text != null && text.IndexOfAny("æøåäöÆØÅÄÖ".ToCharArray()) >= 0;
        }

        public string CreatePasswordHash(string password)
        {
            return CreatePasswordHash(password, null);
        }

        internal string CreatePasswordHash(string password, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            string hash;

            try
            {
                // The iteration count is read inside this transaction and embedded in the hash,
                // which ReHashPasswordIfIterationCountDifferent later reads back with
                // TryGetIterationCount.
                int iterations = GetPasswordHashIterations(t);

                hash = PasswordHash.PasswordHash.CreateHash(password, iterations);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(hash);
            return hash;
        }

        private static int GetPasswordHashIterations(ITransactionHelper t)
        {
            var service = new GrunndataService();
            var passwordHashIterations = service
                .HentWTSystemVerdi(wtSystemNokkelEnum.password_hash_iterations, t);

            // A null or empty system value falls back to the library's PBKDF2 default; a
            // non-numeric value makes int.Parse throw FormatException.
            if (!string.IsNullOrEmpty(passwordHashIterations))
            {
                return int.Parse(passwordHashIterations);
            }

            return PasswordHash.PasswordHash.Pbkdf2DefaultIterations;
        }

        public void EndrePassord(int employeeId, string oldPassword, string newPassword, bool mustBeReplaced, bool isOldPasswordHashed = false)
        {
            EndrePassord(employeeId, oldPassword, newPassword, mustBeReplaced, isOldPasswordHashed, null, supressAuditLog: false);
        }

        public void EndrePassord(string brukerId, string oldPassword, string newPassword, bool mustBeReplaced, bool isOldPasswordHashed = false)
        {
            EndrePassord(brukerId, oldPassword, newPassword, mustBeReplaced, isOldPasswordHashed, null, supressAuditLog: false);
        }

        public void SjekkPassord(int employeeId, string gammeltPassord, string nyttPassord, string bekreftetPassord, bool adminCheck, bool isPasswordReset=false)
        {
            SjekkPassord(employeeId, gammeltPassord, nyttPassord, bekreftetPassord, adminCheck, isPasswordReset, null);
        }

        internal void SjekkPassord(int employeeId, string gammeltPassord, string nyttPassord, string bekreftetPassord, bool adminCheck, bool isPasswordReset, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, adminCheck);

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // don't worry if it fails, we just want the cargo if it exists
                PassordInfoCargo pi = null;

                try
                {
                    pi = HentPassordInfo(employeeId, t);
                }
                catch (DataNotFoundException)
                {
                }

                // get the current password
                var employeeService = new EmployeeService();
                // The stored employee password is what the old password typed by the user is
                // checked against in CheckPassword.
                var currentPasswordInSystem = employeeService.GetEmployeePassword(employeeId, t);

                CheckPassword(pi, currentPasswordInSystem, gammeltPassord, nyttPassord, adminCheck, t, isPasswordReset, bekreftetPassord);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(exc);
                throw;	//Exceptions are rethrown.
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

        public void SjekkPassord(string brukerId, string gammeltPassord, string nyttPassord, string bekreftetPassord, bool adminCheck, bool isPasswordReset=false)
        {
            SjekkPassord(brukerId, gammeltPassord, nyttPassord, bekreftetPassord, adminCheck, isPasswordReset, null);
        }

        internal void SjekkPassord(string brukerId, string gammeltPassord, string nyttPassord, string bekreftetPassord, bool adminCheck, bool isPasswordReset, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, adminCheck);

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The default administrator may not set its password to the default value; the
                // name comparison ignores case, but the password comparison is exact.
                if (nyttPassord == "kaba" && string.Compare(brukerId, "Administrasjon", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    var passwordDoesNotFulfillRequirementsException = new PasswordDoesNotFulfillRequirementsException("Cant change default password to kaba on default admin username")
                        { ResourceName = nameof(WinTid.WinTid_Generell_ForbidChangeToDefaultPassword) };
                    throw passwordDoesNotFulfillRequirementsException;
                }

                // don't worry if it fails, we just want the cargo if it exists
                PassordInfoCargo pi = null;

                try
                {
                    pi = HentPassordInfo(brukerId, t);
                }
                catch (DataNotFoundException)
                {
                }

                BrukerCargo bruker = null;
                try
                {
                    bruker = _brukerService.HentBruker(brukerId, t);
                }
                catch (InvalidUserIdException)
                {
                    // ignore, just use null to indicate no valid user
                }

                // The stored manager password is kept in Dummy1, the same field EndrePassord
                // writes; a missing account passes null as the stored password.
                CheckPassword(pi, bruker?.Dummy1, gammeltPassord, nyttPassord, adminCheck, t, isPasswordReset, bekreftetPassord);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(exc);
                throw;	//Exceptions are rethrown.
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

        public PasswordRulesCargo GetDefaultPasswordOppssett()
        {
            return GetDefaultPasswordOppssett(null);
        }

        internal PasswordRulesCargo GetDefaultPasswordOppssett(ITransactionHelper transaction)
        {
            // Setup 1 is loaded on the first call, using the given transaction only that first
            // time; later calls return the cached cargo without a database read.
            return _defaultPassordOppsett ?? (_defaultPassordOppsett = HentPassordOppsett(Defaultpasswordoppsett, transaction));
        }

        public void AdminSjekkPassord(PassordInfoCargo pi, string newPassword)
        {
            // Administrative check: no stored or old password and adminCheck true, so only the
            // content, length and Scandinavian-letter rules apply, and the old-password, reuse and
            // change-frequency checks are skipped.
            CheckPassword(pi, null, null, newPassword, true, null);
        }

        internal void CheckPassword(PassordInfoCargo pi, string oldPasswordInSystem, string oldPasswordFromUser, string newPassword, bool adminCheck, ITransactionHelper transaction, bool isPasswordReset = false, string confirmPassword = null)
        {
            Log.TraceEntry(pi, adminCheck);

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Starts from the default rules and switches to the account's own setup only when
                // pi exists and names a different one.
                var poc = GetDefaultPasswordOppssett(t);

                if ((pi != null) && (pi.PassordOppsettId != poc.OppsettId))
                {
                    poc = HentPassordOppsett(pi.PassordOppsettId, t);
                }

                var innceptions = 0;

                // Non-administrative changes must first prove the old password; a BrukerId on the
                // info marks it as a manager's, which selects manager legacy validation.
                if (!adminCheck && !ValidatePassword(oldPasswordFromUser, oldPasswordInSystem, !String.IsNullOrEmpty(pi.BrukerId), isPasswordReset))
                {
                    var oldPasswordDoesNotMatchException = new OldPasswordDoesNotMatchException()
                        { ResourceName = nameof(WinTid.WinTidFM_MinTid_MinSide_GammeltPassordErFeil) };
                    Log.TraceThrow("Det gamle passordet var feil", oldPasswordDoesNotMatchException);
                    throw oldPasswordDoesNotMatchException;
                }

                // A null confirmPassword skips this comparison, as administrative checks do.
                if (confirmPassword != null && confirmPassword != newPassword)
                {
                    Log.Info("New password is not the same as the confirm password, exception time!");
                    throw new NewAndConfirmedPasswordDoNotMatchException(WinTid.WinTidFM_MinTid_MinSide_NyttOgBekreftPassordErIkkeLike);
                }

                // Each missing character category adds one to the count, and OmitRequirements says
                // how many may be missing. With all four categories required and OmitRequirements
                // 1, a password with no capital and no special character misses 2 and fails, while
                // one missing only the special character misses 1 and passes.
                if (poc.OneCapitalLetter && !ContainsAtLeastOneUppercaseCharacter(newPassword))
                {
                    innceptions++;
                }

                if (poc.OneSmallLetter && !ContainsAtLeastOneLowercaseCharacter(newPassword))
                {
                    innceptions++;
                }

                if (poc.SpecialCharacters.Length > 0 && !ContainsAtLeastOneSpecialCharacter(newPassword, poc.SpecialCharacters))
                {
                    innceptions++;
                }

                if (poc.OneNumber && !ContainsAtLeastOneNumber(newPassword))
                {
                    innceptions++;
                }

                // The message lists every enabled rule, not only the broken ones, followed by how
                // many rules may be omitted.
                if (innceptions > 0 && innceptions > poc.OmitRequirements)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine(WinTid.WinTidFM_MinTid_MinSide_PassordOppfyllerIkkeBetingelser);

                    if (poc.OneCapitalLetter)
                    {
                        sb.AppendLine(WinTid.Wintid_PasswordRules_CapitalAtleast);
                    }
                    if (poc.OneSmallLetter)
                    {
                        sb.AppendLine(WinTid.Wintid_PasswordRules_SmallAtleast);
                    }
                    if (poc.SpecialCharacters.Length > 0)
                    {
                        sb.AppendLine(WinTid.Wintid_PasswordRules_CharsAtleast + ": " + poc.SpecialCharacters);
                    }
                    if (poc.OneNumber)
                    {
                        sb.AppendLine(WinTid.Wintid_PasswordRules_NumberAtleast);
                    }
                    sb.AppendLine(WinTid.Wintid_PasswordRules_NoofRequirements + ": " + poc.OmitRequirements);

                    var passwordDoesNotFulfillRequirementsException = new PasswordDoesNotFulfillRequirementsException(sb.ToString());

                    Log.TraceCatch("flere krav til innhold var utelatt enn det passoroppsettet krever", passwordDoesNotFulfillRequirementsException);

                    throw passwordDoesNotFulfillRequirementsException;
                }

                // int.MinValue in MinimumPasswordLength means no minimum length is enforced.
                if (poc.MinimumPasswordLength != int.MinValue && newPassword.Length < poc.MinimumPasswordLength)
                {
                    var passwordDoesNotFulfillRequirementsException = new PasswordDoesNotFulfillRequirementsException()
                        { 
                            ResourceName = nameof(WinTid.Mobil_Generell_PasswordLength),
                            ParamDictionary = new Dictionary<string, object>
                                    {
                                        { "0", WinTid.MinTid_MinSide_lblNyttPassord }, { "1", 100 }, { "2", poc.MinimumPasswordLength },
                                    }
                        };
                
                    Log.TraceCatch("for få tegn", passwordDoesNotFulfillRequirementsException);

                    throw passwordDoesNotFulfillRequirementsException;
                }

                // Letters are checked in both cases through
                // ContainsAtLeastOneScandinavianCharacter; the exception carries only a resource
                // name.
                if (poc.BlockScandinavianLetters && ContainsAtLeastOneScandinavianCharacter(newPassword))
                {
                    var passwordDoesNotFulfillRequirementsException = new PasswordDoesNotFulfillRequirementsException()
                        { ResourceName = nameof(WinTid.Wintid_PasswordRules_BlockScandinavianLetters) };

                    Log.TraceCatch("skandinaviske tegn ikke tillatt", passwordDoesNotFulfillRequirementsException);

                    throw passwordDoesNotFulfillRequirementsException;
                }

                if (!adminCheck)
                {
                    // The new password may not match the current one or any of the four earlier
                    // ones kept in the password info.
                    if (ValidatePassword(newPassword, oldPasswordInSystem) || IsPreviouslyUsedPassword(newPassword, pi))
                    {
                        var passwordReusedException = new PasswordReusedException("The new password cannot be the same as the existing password or the four previous passwords. No changes made.")
                            { ResourceName = nameof(WinTid.WinTidFM_Passord_ForsokPaaGjenbruk) };
                        Log.TraceCatch("passord likt som nåværende eller ett av de 4 sist brukte passord", passwordReusedException);
                        throw passwordReusedException;
                    }
                }

                if (!adminCheck)
                {
                    // A minimum interval between changes applies unless the account is flagged as
                    // having to change. The comparison is against the current time, not the date:
                    // with DaysNotToChangePasswordSinceLastChange 1 and a change five hours ago,
                    // the next change is denied.
                    if ((poc.DaysNotToChangePasswordSinceLastChange) > 0)
                    {
                        if ((pi.SistEndret.AddDays(poc.DaysNotToChangePasswordSinceLastChange) > DateTime.Now && pi.MaaByttes==false))
                        {
                            var changePasswordDeniedException = new ChangePasswordDeniedException()
                                { ResourceName = nameof(WinTid.WinTidFM_Passord_ForHyppigBytte) };
                        
                            Log.TraceCatch(String.IsNullOrEmpty(pi.BrukerId)
                                    ? String.Format("Too frequent password change for the password setup. position_id: {0}", pi.EmployeeId)
                                    : "Too frequent password change for the password setup. bruker_id: " + pi.BrukerId, changePasswordDeniedException);

                            throw changePasswordDeniedException;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(exc);
                throw;	//Exceptions are rethrown.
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

        public LisensCargo HentLisens()
        {
            return HentLisens(null);
        }

        internal LisensCargo HentLisens(ITransactionHelper t)
        {
            // Loads the licence on first use when the static constructor did not, then returns the
            // shared cargo.
            if (LicenseAtStartup == null)
            {
                RefreshLicenseAtStartup(t);
            }

            return LicenseAtStartup;
        }

        public PasswordRulesCargo HentPassordOppsett(int oppsettId)
        {
            return HentPassordOppsett(oppsettId, null);
        }

        public PassordInfoCargo HentPassordInfo(int employeeId)
        {
            return HentPassordInfo(employeeId, null);
        }

        public PassordInfoCargo HentPassordInfo(string brukerId)
        {
            return HentPassordInfo(brukerId, null);
        }

        public void LagrePassordInfo(PassordInfoCargo cargo, BrukerTypeEnum brukerType)
        {
            LagrePassordInfo(cargo, brukerType, null);
        }

        public void SlettPassordInfo(int employeeId)
        {
            SlettPassordInfo(employeeId, null);
        }

        public void SlettPassordInfo(string brukerId)
        {
            SlettPassordInfo(brukerId, null);
        }

        internal void EndrePassord(int employeeId, string gammeltPassord, string nyttPassord, bool maaByttes, bool isOldPasswordHashed, ITransactionHelper transaction, bool supressAuditLog = false)
        {
            Log.TraceEntry(employeeId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            PassordInfoCargo pi;

            try
            {
                // A failure to read the info aborts and finalizes a self-owned transaction here,
                // because the finally block further down belongs to the second try and is not
                // reached from this one.
                pi = HentPassordInfo(employeeId, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    t.Abort();
                    t.FinalizeTransaction();
                }

                Log.TraceCatch("Error trying to retrieve passsordinfo employee_id: " + employeeId, e);
                throw new CouldNotFetchDataException("Error retrieving passordinfo", e);
            }

            try
            {
                var s = new PassordSqlDB();

                // Legacy mode stores the new password encrypted when CryptIsOn is nonzero,
                // otherwise plain, and leaves the old password as given. Otherwise both are
                // hashed, the old one only when isOldPasswordHashed is false, so the value later
                // handed to ByttPassord is a hash.
                if (LegacyPasswords)
                {

                    var grunndataService = new GrunndataService();

                    var encrypt = Convert.ToBoolean(int.Parse(grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.CryptIsOn, t)));

                    nyttPassord = encrypt ? new Krypterer().Krypter(nyttPassord, "LEGACY_PASSWORD_KEY_PLACEHOLDER") : nyttPassord;
                }
                else
                {
                    nyttPassord = CreatePasswordHash(nyttPassord, t);
                    gammeltPassord = isOldPasswordHashed ? gammeltPassord : CreatePasswordHash(gammeltPassord, t);
                }

                var employeeService = new EmployeeService();
                var employeeCargoOld = employeeService.GetEmployee(employeeId, t);
                // A deep copy is taken before the write so the old and new employee cargo can be
                // compared for the audit entry once the new password is set on the copy.
                var employeeCargoNew = employeeCargoOld.DeepCopy();

                s.EndrePassordByEmployee(employeeId, nyttPassord, t);

                employeeCargoNew.Password = nyttPassord;

                if (!supressAuditLog)
                {
                    var auditDataDictionary = employeeCargoNew.AuditLogDataChanges(employeeCargoOld.GetAuditData());

                    if (auditDataDictionary.Any())
                    {
                        var auditLogCargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromEmployee(employeeId), AuditEventType.EmployeeChanged, auditDataDictionary);
                        _auditLogService.SaveNewLogEntry(auditLogCargo, t);
                    }
                }

                // ByttPassord receives the previous password, then the must-change flag and change
                // time are set and saved under the employee type; SistEndret drives the expiry and
                // minimum-interval rules.
                pi.ByttPassord(gammeltPassord);
                pi.MaaByttes = maaByttes;
                pi.SistEndret = DateTime.Now;
                LagrePassordInfo(pi, BrukerTypeEnum.Ansatt, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch("En feil oppsto ved endring av passord", exc);

                if (transaction == null)
                    t.Abort();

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

        internal void EndrePassord(string brukerId, string gammeltPassord, string nyttPassord, bool maaByttes, bool isOldPasswordHashed, ITransactionHelper transaction, bool supressAuditLog = false)
        {
            Log.TraceEntry(brukerId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            PassordInfoCargo pi;

            try
            {
                pi = HentPassordInfo(brukerId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Klarte ikke å hente passordInfo. ansattNr: " + brukerId, e);

                throw new CouldNotFetchDataException("Klarte ikke å hente passordInfo");
            }

            try
            {
                var s = new PassordSqlDB();

                if (LegacyPasswords)
                {
                    // Legacy manager passwords always go through BrukerPassordManager encryption;
                    // CryptIsOn is not consulted for managers.
                    nyttPassord = BrukerPassordManager.EncryptUserPassord(nyttPassord);
                }
                else
                {
                    nyttPassord = CreatePasswordHash(nyttPassord, transaction);
                    gammeltPassord = isOldPasswordHashed ? gammeltPassord : CreatePasswordHash(gammeltPassord, transaction);
                }

                var brukerOld = _brukerService.HentBruker(brukerId, t);
                // The copy receives the new value in Dummy1 so the audit diff shows the password
                // change for this manager.
                var brukerNew = brukerOld.DeepCopy();

                s.EndrePassordByUserId(brukerId, nyttPassord, t);

                brukerNew.Dummy1 = nyttPassord;

                if (!supressAuditLog)
                {
                    var auditDataDictionary = brukerNew.AuditLogDataChanges(brukerOld.GetAuditData());

                    if (auditDataDictionary.Any())
                    {
                        var auditLogCargo =
                            AuditLogService.CreateAuditLogEntry(
                                AuditIdentity.FromSuperUser(brukerId),
                                AuditEventType.UserChanged,
                                auditDataDictionary);
            
                        _auditLogService.SaveNewLogEntry(auditLogCargo, t);
                    }
                }

                pi.ByttPassord(gammeltPassord);
                pi.MaaByttes = maaByttes;
                pi.SistEndret = DateTime.Now;
                LagrePassordInfo(pi, BrukerTypeEnum.Bruker, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch("Error occurred trying to update the password.", exc);

                if (transaction == null)
                    t.Abort();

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

        public void SaveLicence(string licenceString, string userId)
        {
            SaveLicence(licenceString, userId, null);
        }

        internal void SaveLicence(string licenceString, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(licenceString, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var xmlDocument = new XmlDocument();
                var encryptorProvider = new EncryptorProvider();
                // Decrypts with Key and parses the result as XML; the root element's kunde
                // attribute becomes the stored customer name. A failure in decrypting, parsing or
                // either save aborts a self-owned transaction and is rethrown.
                xmlDocument.LoadXml(encryptorProvider.Decrypt(licenceString, Key));
                var kunde = xmlDocument.DocumentElement.Attributes["kunde"].Value;

                var grunndataService = new GrunndataService();

                var value = new WtSystemCargo
                {
                    Key = wtSystemNokkelEnum.kunde_navn.ToString(),
                    Value = kunde
                };


                grunndataService.SaveWtSystemValue(value, t);

                // The encrypted string is stored unchanged; LicenseAtStartup is not rebuilt here,
                // which RefreshLicenseFromDb does.
                new TilgangskontrollSqlDB().SaveLicence(licenceString, userId, t);
            }
            catch (Exception excp)
            {
                Log.TraceCatch(excp);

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

        private static LisensCargo CreateLicenseCargo(wtLicenseManager.wtLicenseManager licManager, string kunde)
        {
            // Reads each module flag and each employee count from the licence manager and passes
            // them positionally to the LisensCargo constructor, so the argument order below must
            // follow that constructor's parameter order. The staffing count is read inline as the
            // last argument.
            var baseModuleLicence =
                    licManager.IsLicensed(LicenseKeys.engelsk_versjon, null);

            var mainLicence =
                    licManager.IsLicensed(LicenseKeys.grunnmodul, null);

            var subLicence =
                    licManager.IsLicensed(LicenseKeys.mintid, null);

            var employeeLicence =
                    licManager.IsLicensed(LicenseKeys.prosjektfordeling, null);

            var softwareWarranty =
                    licManager.IsLicensed(LicenseKeys.produksjon, null);

            var projectAllocation =
                    licManager.IsLicensed(LicenseKeys.plugin, null);

            var totalLicence =
                    licManager.IsLicensed(LicenseKeys.eksport, null);

            var integration =
                    licManager.IsLicensed(LicenseKeys.phoneSwitchBoard, null);

            var webDashboard =
                    licManager.IsLicensed(LicenseKeys.MpsErp, null);

            var efamilyIntegration =
                    licManager.IsLicensed(LicenseKeys.mobileregistration, null);

            var intelecomWebPush =
                    licManager.IsLicensed(LicenseKeys.import, null);

            var overtimeApplication =
                    licManager.IsLicensed(LicenseKeys.office, null);

            var employeeMobileApp =
                    licManager.IsLicensed(LicenseKeys.mintid_mobile, null);

            var staffing =
                licManager.IsLicensed(LicenseKeys.staffing, null);


            var numberEmployeeBaseModule =
                    licManager.GetNumberOfEmployee(LicenseKeys.antall_ansatte_grunnmodul);

            var numberEmployeeSubLicence =
                    licManager.GetNumberOfEmployee(LicenseKeys.antall_ansatte_mintid);

            var numberEmployeeMainLicence =
                    licManager.GetNumberOfEmployee(LicenseKeys.antall_ansatte_prosjektfordeling);

            var numberEmployeeProjectAllocation =
                    licManager.GetNumberOfEmployee(LicenseKeys.antall_ansatte_produksjon);

            var numberEmployeeEfamilyIntegration =
                    licManager.GetNumberOfEmployee(LicenseKeys.antall_ansatte_office);

            var numberEmployeeOvertimeApplication =
                    licManager.GetNumberOfEmployee(LicenseKeys.antall_ansatte_mintid_mobile);



            var status =
                licManager.Status.ToString();

            var lisensCargo = new LisensCargo(kunde,
                                                    baseModuleLicence,
                                                    mainLicence,
                                                    subLicence,
                                                    employeeLicence,
                                                    softwareWarranty,
                                                    projectAllocation,
                                                    totalLicence,
                                                    integration,
                                                    webDashboard,
                                                    efamilyIntegration,
                                                    intelecomWebPush,
                                                    overtimeApplication,
                                                    employeeMobileApp,
                                                    status,
                                                    numberEmployeeBaseModule,
                                                    numberEmployeeSubLicence,
                                                    numberEmployeeMainLicence,
                                                    numberEmployeeProjectAllocation,
                                                    numberEmployeeEfamilyIntegration,
                                                    numberEmployeeOvertimeApplication,
                                                    staffing,
                                                    licManager.GetNumberOfEmployee(LicenseKeys.number_of_employees_staffing));

            return lisensCargo;
        }

        public int GetNumberOfEmployeeLicenseUsed()
        {
            return GetNumberOfEmployeeLicenseUsed(null);
        }

        [Log] // "AOP" to Log parameters and ReturnValue
        internal int GetNumberOfEmployeeLicenseUsed(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction,
                t => _tilgangskontrollSqlDb.GetNumberOfEmployeeLicenseUsed(t));
        }

        public bool CanAddAnotherEmployee()
        {
            return CanAddAnotherEmployee(null);
        }

        internal bool CanAddAnotherEmployee(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });

            var t = DataHelper.GetTransactionObject(transaction);

            bool retVal;

            try
            {
                RefreshLicenseFromDb(t);

                // The licence is reloaded first so a newly saved licence is counted; an employee
                // can be added only while used seats are strictly below NumberEmployeeBaseModule,
                // so 49 used of 50 gives true and 50 of 50 gives false.
                retVal = GetNumberOfEmployeeLicenseUsed(t) < LicenseAtStartup.NumberEmployeeBaseModule;
            }
            catch (Exception excep)
            {
                Log.TraceCatch(excep);

                if (transaction == null )
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }


        internal PasswordRulesCargo HentPassordOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            PasswordRulesCargo retVal;
            var s = new PassordSqlDB();

            try
            {
                // Errors are logged with the setup id and rethrown unchanged; a self-owned
                // transaction is aborted first.
                retVal = s.HentPassordOppsett(oppsettId, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch("En feil oppsto ved henting av passordoppsett med oppsettid=" + oppsettId, exc);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        internal PassordInfoCargo HentPassordInfo(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            PassordInfoCargo retVal;
            var s = new PassordSqlDB();

            try
            {
                // Reads by employee id; the overload below reads the same kind of record by
                // manager id.
                retVal = s.HentAnsattPassordInfo(employeeId, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch("En feil oppsto ved henting av passordinfo for ansatt med id=" + employeeId, exc);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        internal PassordInfoCargo HentPassordInfo(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            PassordInfoCargo retVal;
            var s = new PassordSqlDB();

            try
            {
                retVal = s.HentBrukerPassordInfo(brukerId, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch("En feil oppsto ved henting av passordinfo for bruker med id=" + brukerId, exc);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        internal void LagrePassordInfo(PassordInfoCargo cargo, BrukerTypeEnum brukerType, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, brukerType, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            var s = new PassordSqlDB();

            try
            {
                s.LagrePassordInfo(cargo, brukerType, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch("En feil oppsto ved lagring av passordinfo", exc);

                if (transaction == null)
                    t.Abort();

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

        public void ResetEmployeeListPasswordInfoAndDisableAccess(List<int> employeeIdList)
        {
            ResetEmployeeListPasswordInfoAndDisableAccess(employeeIdList, null);
        }

        internal void ResetEmployeeListPasswordInfoAndDisableAccess(List<int> employeeIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeIdList, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            var s = new PassordSqlDB();

            try
            {
                // One database call removes the password info for all listed employees and marks
                // their access disabled.
                s.DeleteEmployeePasswordInfoAndSetAccessDisabled(employeeIdList, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch("Failure reseting employee list password info", exc);

                if (transaction == null)
                    t.Abort();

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

        internal void SlettPassordInfo(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            var s = new PassordSqlDB();

            try
            {
                s.SlettAnsattPassordInfo(employeeId, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch("En feil oppsto ved sletting av passordinfo for ansatt " + employeeId, exc);

                if (transaction == null)
                    t.Abort();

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

        internal void SlettPassordInfo(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            var s = new PassordSqlDB();

            try
            {
                s.SlettBrukerPassordInfo(brukerId, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch("En feil oppsto ved sletting av passordinfo for bruker: " + brukerId, exc);

                if (transaction == null)
                    t.Abort();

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

        public int PasswordMustBeChangedWithin(AnsattIdentity ai)
        {
            return PasswordMustBeChangedWithin(ai, null);
        }

        internal int PasswordMustBeChangedWithin(AnsattIdentity ai, ITransactionHelper transaction)
        {
            Log.TraceEntry(ai, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            var mustBeChangedWithin = -1;

            try
            {
                // Managers are looked up by login name, everyone else by employee id, and the
                // rules come from the setup named on the info.
                var pi = ai.Roles.HasRole(IdentityRole.Manager)
                        ? HentPassordInfo(ai.Brukernavn, t)
                        : HentPassordInfo(ai.EmployeeId, t);

                var poc = HentPassordOppsett(pi.PassordOppsettId, t);

                // Same rule as CalculatePositionResetDate, but the value is returned: 0 when a
                // change is forced or overdue, the days left inside the alert window, and the
                // initial -1 when no change is due yet or no expiry is set.
                if (pi.MaaByttes || (poc.DaysToChangePassword > int.MinValue && pi.SistEndret.AddDays(poc.DaysToChangePassword) < DateTime.Today))
                {
                    mustBeChangedWithin = 0;
                }
                else if ((poc.DaysAlertToChangePassword > 0) && (poc.DaysToChangePassword > int.MinValue))
                {
                    if ((pi.SistEndret.AddDays(poc.DaysToChangePassword).AddDays(-poc.DaysAlertToChangePassword)) <= DateTime.Today)
                    {
                        mustBeChangedWithin = pi.SistEndret.AddDays(poc.DaysToChangePassword).Subtract(DateTime.Today).Days;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.TraceCatch("An error occurred while getting password info.", exc);

                if (transaction == null)
                    t.Abort();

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

            return mustBeChangedWithin;
        }

        public List<PassordInfoCargo> ListRestrictedPassordInfoCargoes()
        {
            return ListRestrictedPassordInfoCargoes(null);
        }

        internal List<PassordInfoCargo> ListRestrictedPassordInfoCargoes(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            List<PassordInfoCargo> retVal;

            var s = new PassordSqlDB();

            try
            {
                retVal = s.ListRestrictedPassordInfoCargoes(t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

                if (transaction == null)
                    t.Abort();
                    
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Shared by all instances; written by RefreshLicenseAtStartup and read by HentLisens,
        /// CanAddAnotherEmployee and RefreshLicenseFromDb.
        /// </summary>
        public static LisensCargo LicenseAtStartup { get; private set; }

        public string CreateEncryptedLicenseString(LicenseOptions options)
        {
            // Builds the licence XML that SaveLicence later decrypts and parses: a root element
            // with a fixed kunde attribute, one element per module key holding true or false, and
            // six count elements. Only project allocation, production and staffing come from
            // options, the other module flags are set to true, and every count is
            // options.Employees.
            var xmlDocument = new XmlDocument { InnerXml = "<wintid_license></wintid_license>" };

            var encryptorProvider = new EncryptorProvider();
            var recipient = xmlDocument.CreateAttribute(@"kunde");
            recipient.Value = @"Sample Kunde AS";
            xmlDocument.DocumentElement.Attributes.Append(recipient);

            var node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.engelsk_versjon.ToString(), "");
            // bool.TrueString is "True", so ToLower writes the lowercase text true into each flag
            // element.
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.plugin.ToString(), "");
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.grunnmodul.ToString(), "");
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.mintid.ToString(), "");
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.prosjektfordeling.ToString(), "");
            node.InnerText = options.ProjectAllocation ? bool.TrueString.ToLower() : bool.FalseString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.produksjon.ToString(), "");
            node.InnerText = options.Production ? bool.TrueString.ToLower() : bool.FalseString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.staffing.ToString(), "");
            node.InnerText = options.Staffing ? bool.TrueString.ToLower() : bool.FalseString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.eksport.ToString(), "");
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.phoneSwitchBoard.ToString(), "");
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.MpsErp.ToString(), "");
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.mobileregistration.ToString(), "");
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.import.ToString(), "");
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.mintid_mobile.ToString(), "");
            node.InnerText = bool.TrueString.ToLower();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.antall_ansatte_grunnmodul.ToString(), "");
            node.InnerText = options.Employees.ToString();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.antall_ansatte_mintid.ToString(), "");
            node.InnerText = options.Employees.ToString();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.antall_ansatte_prosjektfordeling.ToString(), "");
            node.InnerText = options.Employees.ToString();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.antall_ansatte_produksjon.ToString(), "");
            node.InnerText = options.Employees.ToString();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.antall_ansatte_mintid_mobile.ToString(), "");
            node.InnerText = options.Employees.ToString();
            xmlDocument.DocumentElement.AppendChild(node);

            node = xmlDocument.CreateNode(XmlNodeType.Element, LicenseKeys.number_of_employees_staffing.ToString(), "");
            node.InnerText = options.Employees.ToString();
            xmlDocument.DocumentElement.AppendChild(node);

            // The whole XML text is encrypted with the same Key that SaveLicence uses for
            // decryption.
            return encryptorProvider.Encrypt(xmlDocument.InnerXml, Key);
        }

        private bool ContainsAtLeastOneSpecialCharacter(string input, string specialCharacters)
        {
            // Membership test of each character against the configured special set; the first hit
            // ends the scan.
            return input.Any(c => specialCharacters.IndexOf(c) >= 0);
        }

        private bool ContainsAtLeastOneUppercaseCharacter(string input)
        {
            // Char.IsUpper and Char.IsLower follow Unicode categories, so accented letters such as
            // É count as capitals.
            return input.Any(Char.IsUpper);
        }

        private bool ContainsAtLeastOneLowercaseCharacter(string input)
        {
            return input.Any(Char.IsLower);
        }

        private bool ContainsAtLeastOneNumber(string input)
        {
            // Char.IsNumber accepts any Unicode numeric character, including superscripts and
            // fractions, not only 0 to 9.
            return input.Any(Char.IsNumber);
        }

        public bool RegisterIncorrectUserLogInAttemptForEmployee(string ansattLogginnNavn)
        {
            return RegisterIncorrectUserLogInAttemptForEmployee(ansattLogginnNavn, null);
        }

        internal bool RegisterIncorrectUserLogInAttemptForEmployee(string ansattLogginnNavn, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattLogginnNavn);

            var t = DataHelper.GetTransactionObject(transaction);
            var employeeService = new EmployeeService();

            PassordInfoCargo passordInfoCargo = null;
            PasswordRulesCargo passwordRulesCargo = null;

            try
            {
                // Maps the login name to the employee id whose password info carries the counter.
                var employeeId = employeeService.GetEmployeeIdsFromUserName(ansattLogginnNavn, t);

                passordInfoCargo = HentPassordInfo(employeeId, t);

                passwordRulesCargo = HentPassordOppsett(passordInfoCargo.PassordOppsettId, t);

                // With UnsuccessfulAttemptsLimit 5, the fifth failure in a row sets Sperret, and
                // the saved count stays at 5 until a successful login resets it.
                passordInfoCargo.AntallFeilForsok++;

                if (passordInfoCargo.AntallFeilForsok >= passwordRulesCargo.UnsuccessfulAttemptsLimit)
                {
                    passordInfoCargo.Sperret = true;
                }

                LagrePassordInfo(passordInfoCargo, BrukerTypeEnum.Ansatt, t);

                Log.TraceExit(true);

                return true;
            }
            catch (Exception excep)
            {
                // Any failure is logged and reported as false rather than thrown, though the
                // finally block below can still throw.
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch("Failed to increment the number of incorrect password attempts. Employed login username: " + ansattLogginnNavn, excep);
                Log.TraceExit(false);

                return false;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }

                // Runs after the transaction is finalized, so the new count is stored before these
                // exceptions are raised, and a throw from finally replaces the return value. With
                // limit 5, reaching 4 failures throws PasswordBlockedOnNextAttemptException and
                // reaching 5 throws PasswordBlockedException.
                if (passordInfoCargo != null)
                {
                    if (passordInfoCargo.Sperret)
                    {
                        Log.TraceCatch("Blocked users access due to too many mistakes. Username: " + ansattLogginnNavn, null);
                        throw new PasswordBlockedException();
                    }
                    if (passwordRulesCargo != null)
                        if ((passordInfoCargo.AntallFeilForsok + 1) == passwordRulesCargo.UnsuccessfulAttemptsLimit)
                        {
                            throw new PasswordBlockedOnNextAttemptException("Maximum number of wrong attempts reached");
                        }
                }
            }
        }

        public bool RegisterIncorrectUserLogInAttemptForManager(string brukerId)
        {
            return RegisterIncorrectUserLogInAttemptForManager(brukerId, null);
        }

        internal bool RegisterIncorrectUserLogInAttemptForManager(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId);

            var t = DataHelper.GetTransactionObject(transaction);

            PassordInfoCargo passordInfoCargo = null;
            PasswordRulesCargo passwordRulesCargo = null;

            try
            {
                // Same counting as the employee version, but keyed by manager id and saved under
                // the manager type.
                passordInfoCargo = HentPassordInfo(brukerId, t);

                passwordRulesCargo = HentPassordOppsett(passordInfoCargo.PassordOppsettId, t);

                passordInfoCargo.AntallFeilForsok++;

                if (passordInfoCargo.AntallFeilForsok >= passwordRulesCargo.UnsuccessfulAttemptsLimit)
                {
                    passordInfoCargo.Sperret = true;
                }

                LagrePassordInfo(passordInfoCargo, BrukerTypeEnum.Bruker, t);

                Log.TraceExit(true);

                return true;
            }
            catch (Exception excep)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch("Failed to increment the number of incorrect password attempts. Employed login username: " + brukerId, excep);
                Log.TraceExit(false);

                return false;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }

                // Same post-commit checks as the employee version, except that the next-attempt
                // warning here also carries a resource name for display.
                if (passordInfoCargo != null)
                {
                    if (passordInfoCargo.Sperret)
                    {
                        Log.TraceCatch("Blocked users access due to too many mistakes. Username: " + brukerId, null);
                        throw new PasswordBlockedException();
                    }
                    if (passwordRulesCargo != null)
                        if ((passordInfoCargo.AntallFeilForsok + 1) == passwordRulesCargo.UnsuccessfulAttemptsLimit)
                        {
                            var passwordBlockedOnNextAttemptException = new PasswordBlockedOnNextAttemptException("Maximum number of wrong attempts reached")
                                { ResourceName = nameof(WinTid.WinTid_Generell_MaximumFailureCountReachedNextWillBlock) };

                            throw passwordBlockedOnNextAttemptException;
                        }
                }
            }

        }

        public bool IsPreviouslyUsedPassword(string password, PassordInfoCargo pi)
        {
            // Checks the four history slots with ValidatePassword, so stored hashes and legacy
            // values are matched the same way as the current password.
            return   ValidatePassword(password, pi.ForrigePassord1) 
                  || ValidatePassword(password, pi.ForrigePassord2) 
                  || ValidatePassword(password, pi.ForrigePassord3) 
                  || ValidatePassword(password, pi.ForrigePassord4);
        }

        public LisensCargo RefreshLicenseFromDb()
        {
            return RefreshLicenseFromDb(null);
        }


        internal LisensCargo RefreshLicenseFromDb(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });
            var t = DataHelper.GetTransactionObject(transaction);

            LisensCargo lisens;

            try
            {
                // Rebuilds the shared licence cargo in the given or a self-owned transaction and
                // returns the new value.
                RefreshLicenseAtStartup(t);
                lisens = LicenseAtStartup;
            }
            catch (Exception excep)
            {
                Log.TraceCatch(excep);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(lisens);
            return lisens;
        }

        private void CheckForMinWinTidLicence(ITransactionHelper t)
        {
            // Logins are refused with a LicenseException unless the licence has the MintidMobile
            // flag set.
            if (!HentLisens(t).MintidMobile)
            {
                Log.TraceEvent("No licence for minWinTid found.");

                throw new Sikkerhet.LicenseException(typeof(Exception), this, WinTid.Mobil_Generell_LicenseException);
            }
        }
    }
}
