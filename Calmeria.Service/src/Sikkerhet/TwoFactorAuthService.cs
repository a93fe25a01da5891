/*
 * Manages two-factor authentication secrets and one-time codes for one identity at a time, either
 * a position or a superuser given by user name, using the Google.Authenticator TOTP routines and a
 * SQL data layer. Each public method forwards to an internal overload that takes an optional
 * transaction, so public calls stand alone while internal callers can share one transaction.
 * Pairing first fetches or reuses a secret and returns it with a QR image and a manual entry key.
 * Confirming the pairing checks a code and the password, then stores the key. Each accepted code
 * is recorded, so the same code is rejected if entered again within the look-back window.
 */
using Google.Authenticator;
using SupportLibrary.Configuration;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Sikkerhet;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Calmeria.Service.Sikkerhet
{
    public class TwoFactorAuthService:AbstractService
    {
        private readonly SikkerhetService _sikkerhetService;
        private readonly BrukerService _brukerService;
        private readonly EmployeeService _employeeService;
        private readonly TwoFactorAuthSqlDb _twoFactorAuthSqlDb;
        /// <summary>
        /// Number of random bytes in a newly generated secret. Base64 turns 20 bytes into 28
        /// characters, one of them '=' padding, so the stripped key is at most 27 letters and
        /// digits long.
        /// </summary>
        private const int KeyLength = 20;

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(TwoFactorAuthService));

        /// <summary>
        /// Each instance builds its own collaborating services and data layer directly instead of
        /// receiving them.
        /// </summary>
        public TwoFactorAuthService()
        {
            _sikkerhetService = new SikkerhetService();
            _brukerService = new BrukerService();
            _employeeService = new EmployeeService();
            _twoFactorAuthSqlDb = new TwoFactorAuthSqlDb();
        }

        /// <summary>
        /// Managers are identified by user name with no position, and everyone else by position id
        /// with no user name. This fits the either/or shape that
        /// ValidateEitherPositionOrUserIsSupplied enforces.
        /// </summary>
        public static (long? positionId, string username) GetPositionOrUserFromIdentity(AnsattIdentity identity)
        {
            if (identity.IsInManagerRole)
            {
                return (null, identity.Brukernavn);
            }

            return (identity.PositionId, null);
        }

        public TwoFactorAuthViewModel GetTwoFactorPairingDataForPositionOrUser(long? positionId, string userId, string currentPassword)
        {
            return GetTwoFactorPairingDataForPositionOrUser(positionId, userId, currentPassword, null);
        }

        internal TwoFactorAuthViewModel GetTwoFactorPairingDataForPositionOrUser(long? positionId, string userId, string currentPassword, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, userId);
            // With a null argument, GetTransactionObject yields a transaction owned by this call,
            // which the catch aborts and the finally finalizes. A transaction passed in is used as
            // is and left to its caller, as the null checks below show. Every method of this shape
            // follows the same pattern.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The password is checked before any secret is looked up or generated, so a wrong
                // password produces no key material.
                ValidateCurrentPassword(positionId, userId, currentPassword, t);
                var tfa = new TwoFactorAuthenticator();
                // A key already stored on another position of the same employee, or on the
                // employee's user id, is returned before a new one is generated. This lets linked
                // identities share one authenticator secret.
                var secretKey = GetSecretKeyForPositionOrUser(positionId, userId, t);
                var accountTitle = GetTwoFactorAccountTitleForPositionOrUser(positionId, userId, t);
                var setupResult = tfa.GenerateSetupCode("MinWinTid", accountTitle, secretKey, false, 3);
                var urlData = setupResult.QrCodeSetupImageUrl;
                var manualText = setupResult.ManualEntryKey;
                // QrCodeSetupImageUrl is a data URL. Removing the prefix leaves only the Base64
                // PNG bytes that QrCodeBase64 carries.
                var qr64 = urlData.Replace("data:image/png;base64,", "");
                // Nothing is stored here. The caller must send this SecretKey back with a code to
                // ValidateTwoFactorAuthCodeAndSaveToUserOrPosition, which persists it.
                var savedData = new TwoFactorAuthViewModel {ManualText = manualText, SecretKey = secretKey, QrCodeBase64 = qr64};
                Log.TraceExit(savedData);
                return savedData;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure validating password and getting two factor pairing data for username", ex);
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
        }

        public void DeleteTwoFactorUsedCodesInIntervalForPositionOrEverybody(DateTime fromDate, DateTime toDate, long? positionId)
        {
            DeleteTwoFactorUsedCodesInIntervalForPositionOrEverybody(fromDate, toDate, positionId, null);
        }

        internal void DeleteTwoFactorUsedCodesInIntervalForPositionOrEverybody(DateTime fromDate, DateTime toDate, long? positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, toDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // No validation is done here; the date range and the optional position go
                // unchanged to the data layer.
                _twoFactorAuthSqlDb.DeleteTwoFactorUsedCodesInIntervalForPositionOrEverybody(fromDate, toDate, positionId, t);
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting two factor used codes in interval", ex);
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
        }

        public bool ValidateTwoFactorAuthCodeAndSaveToUserOrPosition(long? positionId, string userId, string currentPassword, string keyCode, string secretKey)
        {
            return ValidateTwoFactorAuthCodeAndSaveToUserOrPosition(positionId, userId, currentPassword, keyCode, secretKey, null);
        }

        internal bool ValidateTwoFactorAuthCodeAndSaveToUserOrPosition(long? positionId, string userId, string currentPassword, string keyCode, string secretKey, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, userId, keyCode, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The code is checked against the secret supplied by the caller, not a stored one,
                // because nothing is stored before pairing completes. This step also records the
                // code as used within t.
                ValidateUserEnteredCodeAndUpdateLatestUsedCodes(positionId, userId, secretKey, keyCode, t);
                ValidateCurrentPassword(positionId, userId, currentPassword, t);
                // This rejects an identity that already has an entry, so pairing again fails until
                // the existing data is deleted.
                SaveUserWithTwoFactorKey(positionId, userId, secretKey, t);
                Log.TraceExit(true);
                return true;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure validating paired device keycode for username and saving device as paired", ex);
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
        }

        /// <summary>
        /// Validerer brukt kode eller posisjon, sletter alle data knyttet til det.
        /// unngår å slette data der det er feil brukt kode.
        /// </summary>
        public void DeleteAllTwoFactorAuthDataForPositionOrUser(long? positionId, string userId, string currentPassword, string keyCode)
        {
            DeleteAllTwoFactorAuthDataForPositionOrUser(positionId, userId, currentPassword, keyCode, null);
        }

        internal void DeleteAllTwoFactorAuthDataForPositionOrUser(long? positionId, string userId, string currentPassword, string keyCode, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, userId, keyCode, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // After this check only one of the two branches below can run.
                ValidateEitherPositionOrUserIsSupplied(positionId, userId);
                if (positionId.HasValue)
                {
                    // Removal is refused when the application setup of the position demands
                    // two-factor authentication.
                    ValidateTwoFactorCanBeRemovedForPosition(positionId.Value, t);
                }

                if (!string.IsNullOrEmpty(userId))
                {
                    ValidateTwoFactorCanBeRemovedForSuperuser(userId, t);
                }
                // The order is setup rule, then password, then the code against the stored key,
                // and deletion happens only after all three pass.
                ValidateCurrentPassword(positionId, userId, currentPassword, t);
                var savedData = GetTwoFactorDataForUsernameOrPositionId(positionId, userId, t);
                if (savedData == null)
                {
                    // With nothing stored there is no key to check the code against, so this fails
                    // instead of continuing to a null dereference.
                    throw new ValidationException("User has no data saved to check against in two factor validation");
                }

                // The used code is recorded here, then removed again by the next call, which also
                // deletes the identity's recorded codes.
                ValidateUserEnteredCodeAndUpdateLatestUsedCodes(positionId, userId, savedData.SecretKey, keyCode, t);
                DeleteTwoFactorAuthDataForPositionOrUser(positionId, userId, t);
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting two factor auth data for user", ex);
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
        }

        public void DeleteTwoFactorAuthDataAndWipeUsersTwoFactorFlags(long? positionId, string userId)
        {
            DeleteTwoFactorAuthDataAndWipeUsersTwoFactorFlags(positionId, userId, null);
        }

        internal void DeleteTwoFactorAuthDataAndWipeUsersTwoFactorFlags(long? positionId, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, userId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Unlike DeleteAllTwoFactorAuthDataForPositionOrUser, this path runs no setup,
                // password or code check before deleting.
                DeleteTwoFactorAuthDataForPositionOrUser(positionId, userId, t);
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting two factor auth data for user", ex);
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
        }

        public void SaveUserWithTwoFactorKey(long? positionId, string username, string secretKey)
        {
            SaveUserWithTwoFactorKey(positionId, username, secretKey, null);
        }

        internal void SaveUserWithTwoFactorKey(long? positionId, string userId, string secretKey, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, userId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                ValidateEitherPositionOrUserIsSupplied(positionId, userId);
                // Both null and empty keys are rejected.
                if (string.IsNullOrEmpty(secretKey))
                {
                    throw new ValidationException("Secret key must have a value");
                }

                // At most one entry per identity: an existing entry stops the insert with a
                // resource-based message.
                var userHasExistingValues = GetTwoFactorDataForUsernameOrPositionId(positionId, userId, t);
                if (userHasExistingValues != null)
                {
                    throw new ValidationException(WinTid.WinTid_Generell_ThisUserAlreadyHas2FAEntry);
                }

                _twoFactorAuthSqlDb.SaveUserWithTwoFactorKey(positionId, userId, secretKey, t);
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure inserting a new entry into two_factor_auth for user", ex);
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
        }

        public bool IsTwoFactorActiveForSuperuser(string userId)
        {
            return IsTwoFactorActiveForSuperuser(userId, null);
        }

        internal bool IsTwoFactorActiveForSuperuser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var isActive = false;
                // A null or empty user id returns false without querying.
                if (!string.IsNullOrEmpty(userId))
                {
                    isActive = _twoFactorAuthSqlDb.SuperuserHasTwoFactorActive(userId, t);
                }

                Log.TraceExit(isActive);
                return isActive;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking if 2FA is active for superuser", ex);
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
        }

        public bool IsTwoFactorActiveForPosition(long positionId)
        {
            return IsTwoFactorActiveForPosition(positionId, null);
        }

        internal bool IsTwoFactorActiveForPosition(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var isActive = _twoFactorAuthSqlDb.PositionHasTwoFactorActive(positionId, t);
                Log.TraceExit(isActive);
                return isActive;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking if 2FA is active for position", ex);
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
        }

        public TwoFactorAuthModel GetTwoFactorDataForPositionId(long positionId)
        {
            return GetTwoFactorDataForUsernameOrPositionId(positionId, null, null);
        }

        public TwoFactorAuthModel GetTwoFactorDataForUsername(string userId)
        {
            return GetTwoFactorDataForUsernameOrPositionId(null, userId, null);
        }

        public TwoFactorAuthModel GetTwoFactorDataForUsernameOrPositionId(long? positionId, string userId)
        {
            return GetTwoFactorDataForUsernameOrPositionId(positionId, userId, null);
        }

        internal TwoFactorAuthModel GetTwoFactorDataForUsernameOrPositionId(long? positionId, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, userId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // This throws a ValidationException when neither identity or both are given, so
                // the query always runs for exactly one.
                ValidateEitherPositionOrUserIsSupplied(positionId, userId);
                var savedData = _twoFactorAuthSqlDb.GetTwoFactorDataForUsernameOrPositionId(positionId, userId, t);
                Log.TraceExit(savedData);
                return savedData;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching two factor data model", ex);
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
        }

        public void DeleteTwoFactorAuthDataForPositionOrUser(long? positionId, string username)
        {
            DeleteTwoFactorAuthDataForPositionOrUser(positionId, username, null);
        }

        internal void DeleteTwoFactorAuthDataForPositionOrUser(long? positionId, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, userId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                ValidateEitherPositionOrUserIsSupplied(positionId, userId);
                // Both the stored key and the recorded used codes are removed, so a later pairing
                // starts with no code history.
                _twoFactorAuthSqlDb.DeleteTwoFactorAuthDataForPositionOrUser(positionId, userId, t);
                _twoFactorAuthSqlDb.DeleteTwoFactorAuthCodesForPositionOrUser(positionId, userId, t);
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure inserting a new entry into two_factor_auth for username " + userId, ex);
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
        }

        public void ValidateEnteredCodeForPositionOrUser(long? positionId, string userId, string keyCode)
        {
            ValidateEnteredCodeForPositionOrUser(positionId, userId, keyCode, null);
        }

        internal void ValidateEnteredCodeForPositionOrUser(long? positionId, string userId, string keyCode, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, userId, keyCode, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                ValidateEitherPositionOrUserIsSupplied(positionId, userId);
                // Only the stored key is trusted here, unlike the pairing path, which takes the
                // secret from the caller.
                var savedData = GetTwoFactorDataForUsernameOrPositionId(positionId, userId, transaction);
                if (savedData == null)
                {
                    throw new ValidationException("Username " + userId + " has no data saved to check against in two factor validation");
                }

                // A wrong code, or a code already used within the window, ends in a
                // ValidationException. A success records the code.
                ValidateUserEnteredCodeAndUpdateLatestUsedCodes(positionId, userId, savedData.SecretKey, keyCode, t);
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure validating the entered code of " + keyCode + " for username " + userId, ex);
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
        }

        public bool IsTwoFactorRequiredForPosition(long positionId)
        {
            return IsTwoFactorRequiredForPosition(positionId, null);
        }

        internal bool IsTwoFactorRequiredForPosition(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Whether 2FA is required is not stored per position. It comes from the
                // application setup that the position's cargo points to.
                var positionCargo = _employeeService.GetEmployeePositionCargo(positionId, t);
                var required = TwoFactorAuthRequiredForApplicationSetup(positionCargo.SetupId, t);
                Log.TraceExit(required);
                return required;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking 2fa required state for position", ex);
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
        }

        public bool TwoFactorAuthRequiredForApplicationSetup(int setupId)
        {
            return TwoFactorAuthRequiredForApplicationSetup(setupId, null);
        }

        internal bool TwoFactorAuthRequiredForApplicationSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The answer depends only on the setup id, so superusers and positions with the
                // same setup get the same result.
                var required = _twoFactorAuthSqlDb.ApplicationSetupRequiresTwoFactor(setupId, t);
                Log.TraceExit(required);
                return required;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking 2fa required state", ex);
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
        }

        /// <summary>
        /// Denne returnerer eventuell nøkkel som er lagret på en av brukerens posisjoner, eller på brukerens brukerid
        /// </summary>
        private string GetSecretKeyForPositionOrUser(long? positionId, string userId, ITransactionHelper t)
        {
            var allOtherPositionIds = new List<long>();
            string userIdUsername = null;
            // For a position, the search covers the employee's other positions (excluding this
            // one) and the employee's user id, if the employee has a user record.
            if (positionId.HasValue)
            {
                var emp = _employeeService.GetEmployeeByPositionId(positionId.Value, t, false);
                // Example: position 5 belonging to an employee with positions 5 and 8 gives the
                // list [8].
                allOtherPositionIds = emp.AllPositions.Select(x => x.PositionId).Where(x => x != positionId.Value).ToList();
                var brukerValues = _brukerService.HentBruker(emp.EmployeeId, t);
                if (brukerValues != null)
                {
                    userIdUsername = brukerValues.BrukerId;
                }
            }
            else
            {
                var brukerValues = _brukerService.HentBruker(userId, t);
                // An EmployeeId of int.MinValue marks a user with no employee, and then the list
                // stays empty. In this branch userIdUsername stays null, so only positions are
                // searched, including all of the employee's positions.
                if (brukerValues.EmployeeId != int.MinValue)
                {
                    allOtherPositionIds = _employeeService.GetEmployee(brukerValues.EmployeeId, t, false).AllPositions.Select(x => x.PositionId).ToList();
                }
            }

            // When there is nothing to search, the query is skipped and a fresh key is generated.
            if (allOtherPositionIds.Count > 0 || userIdUsername != null)
            {
                // A null result means no linked identity has a key yet.
                var otherValues = _twoFactorAuthSqlDb.GetSecretKeyForPositionsInListOrUserId(allOtherPositionIds, userIdUsername, t);
                if (otherValues != null)
                {
                    return otherValues;
                }
            }
            return GetSecretGeneratedKey();
        }

        private void ValidateUserEnteredCodeAgainstAuthenticator(string secretKey, string keyCode)
        {
            var tfa = new TwoFactorAuthenticator();
            // Codes computed for any time up to 300 seconds before or after now are accepted. A
            // mismatch is reported through a resource message instead of returning false.
            var match = tfa.ValidateTwoFactorPIN(secretKey, keyCode, TimeSpan.FromSeconds(300), false);
            if (!match)
            {
                throw new ValidationException(WinTid.WinTid_Generell_WrongTwoFactorKeycode);
            }
        }

        private void ValidateUserEnteredCodeAgainstLatestUsedCodes(long? positionId, string userId, string keyCode, ITransactionHelper t)
        {
            // The reuse look-back covers the whole acceptance span of the 300-second drift
            // tolerance above, applied either way, plus one 30-second code step. A code still
            // valid there can never be accepted twice.
            var now = DateTime.Now;
            // With the numbers above the window starts 630 seconds, i.e. 10.5 minutes, before now.
            var startDate = now.AddSeconds(-(2 * 300 + 30));
            List<long> positionList;
            string username;
            if (positionId.HasValue)
            {
                // For a position, the data layer supplies the attached user name and the related
                // positions. A code used under any of these identities counts as a reuse.
                var otherPositionsAndUser = _twoFactorAuthSqlDb.ListOtherPositionsAndAttachedUserByPosition(positionId.Value, t);
                username = otherPositionsAndUser.Item1;
                positionList = otherPositionsAndUser.Item2;
            }
            else
            {
                // For a superuser, the search covers the user name itself plus the positions
                // attached to that user id.
                username = userId;
                positionList = _twoFactorAuthSqlDb.ListPositionIdsAttachedToUserId(userId, t);
            }

            if (_twoFactorAuthSqlDb.HasAnyPositionOrUserEnteredSameCodeWithinDriftTolerance(positionList, username, keyCode, startDate, now, t))
            {
                throw new ValidationException(WinTid.TwoFactorCodeAlreadyEntered);
            }
        }

        /// <summary>
        /// Extra funksjon for å validere 2FA i tillegg til pin-kode på pålogging.
        /// </summary>
        private void ValidateUserEnteredCodeAndUpdateLatestUsedCodes(long? positionId, string userId, string secretKey, string keyCode, ITransactionHelper t)
        {
            // The authenticator check comes first, and the code is saved only after both checks
            // pass, so rejected codes are never recorded as used.
            ValidateUserEnteredCodeAgainstAuthenticator(secretKey, keyCode);
            ValidateUserEnteredCodeAgainstLatestUsedCodes(positionId, userId, keyCode, t);
            // Local time is stored, matching the local DateTime.Now window used by the reuse
            // check.
            _twoFactorAuthSqlDb.SaveLatestUsedCodeToUser(positionId, userId, keyCode, DateTime.Now, t);
        }

        private string GetSecretGeneratedKey()
        {
            // The bytes come from the cryptographic random generator. The generator is disposed as
            // soon as the key is filled.
            var key = new byte[KeyLength];
            using (var generator = new RNGCryptoServiceProvider())
            {
                generator.GetBytes(key);
            }
            // Removing the Base64 symbols '+', '/' and '=' leaves only ASCII letters and digits,
            // so key length varies slightly with the random bytes.
            return Regex.Replace(Convert.ToBase64String(key), "[^A-Za-z0-9]", "");
        }

        private string GetTwoFactorAccountTitleForPositionOrUser(long? positionId, string userId, ITransactionHelper t)
        {
            string userIdUsername;
            if (positionId.HasValue)
            {
                // A position is labelled with the user name of the employee who holds it.
                userIdUsername = _employeeService.GetEmployeeByPositionId(positionId.Value, t, false).Username;
            }
            else
            {
                userIdUsername = userId;
            }

            // Example: a setting of "App" with user name "user1" gives the account title
            // "App_user1".
            return Settings.TwoFactorName + "_" + userIdUsername;
        }

        private void ValidateTwoFactorCanBeRemovedForPosition(long positionId, ITransactionHelper t)
        {
            // long.MinValue is treated as "no position", so no setup rule is checked and removal
            // is allowed.
            if (positionId == long.MinValue)
            {
                return;
            }

            if (IsTwoFactorRequiredForPosition(positionId, t))
            {
                throw new ValidationException(WinTid.TwoFactorAuthRequiredBySetup);
            }
        }

        private void ValidateTwoFactorCanBeRemovedForSuperuser(string userId, ITransactionHelper t)
        {
            // The superuser's setup id comes from the user record's ApplikasjonsOppsettId.
            var setupId = _brukerService.HentBruker(userId, t).ApplikasjonsOppsettId;
            if (TwoFactorAuthRequiredForApplicationSetup(setupId, t))
            {
                throw new ValidationException(WinTid.TwoFactorAuthRequiredBySetup);
            }
        }

        private void ValidateCurrentPasswordForSuperuser(string userId, string currentPassword)
        {
            try
            {
                // Any failure from Logon, whatever its type, becomes the same ValidationException
                // below, and the original exception is discarded.
                _sikkerhetService.Logon(new WintidBrukerPaaloggingCargo(userId, currentPassword), false);
            }
            catch (Exception)
            {
                throw new ValidationException(WinTid.WinTid_Generell_InvalidPasswordLock);
            }
        }

        private void ValidateCurrentPasswordForPosition(long positionId, string currentPassword, ITransactionHelper t)
        {
            // The password is checked against the user name of the employee who holds the
            // position.
            var userIdUsername = _employeeService.GetEmployeeByPositionId(positionId, t, false).Username;
            try
            {
                _sikkerhetService.Logon(new PassordBrukerNavnPaalogging(userIdUsername, currentPassword), false);
            }
            catch (Exception)
            {
                throw new ValidationException(WinTid.WinTid_Generell_InvalidPasswordLock);
            }
        }

        private void ValidateEitherPositionOrUserIsSupplied(long? positionId, string userId)
        {
            // An empty user name counts as missing, the same as null.
            if (string.IsNullOrEmpty(userId) && !positionId.HasValue)
            {
                throw new ValidationException("Username or position must have a value");
            }

            // Exactly one identity must be given, because every stored row and query targets a
            // single position or a single user.
            if (!string.IsNullOrEmpty(userId) && positionId.HasValue)
            {
                throw new ValidationException("Can only manage either position or user, not both");
            }
        }

        private void ValidateCurrentPassword(long? positionId, string userId, string currentPassword, ITransactionHelper t)
        {
            // Whichever identity is given is checked. If both are given, both must pass, and if
            // neither is given nothing is checked here.
            if (positionId.HasValue)
            {
                ValidateCurrentPasswordForPosition(positionId.Value, currentPassword, t);
            }

            if (!string.IsNullOrEmpty(userId))
            {
                ValidateCurrentPasswordForSuperuser(userId, currentPassword);
            }
        }
    }
}
