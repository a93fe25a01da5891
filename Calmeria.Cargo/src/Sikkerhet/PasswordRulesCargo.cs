/*
 * Holds one named set of password rules. These cover length and attempt limits, character
 * requirements, a special-character string, an omit count, day counts for change timing, help text
 * and last-change metadata. Every setter stores a new value and raises IsChanged only when it
 * differs, and only the IsChanged setter clears the flag. An OppsettId of -1 marks an unsaved set.
 * Audit logging takes the properties from GetProperties and skips the name, the last-changed time
 * and OppsettId.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.AuditLog;
using Calmeria.Resources;

namespace Calmeria.Cargo.Sikkerhet
{
    [Serializable]
    public class PasswordRulesCargo : IAuditable
    {
        #region private variables

        /// <summary>
        /// These int.MinValue defaults stay in place with the parameterless constructor and are all
        /// replaced by the full constructor.
        /// </summary>
        private int _minimumPasswordLength = int.MinValue;
        private int _unsuccessfullAttemptsLimit = int.MinValue;
        private bool _blockScandinavianLetters;
        private bool _oneCapitalLetter;
        private bool _oneSmallLetter;
        private bool _oneNumber;
        private string _specialCharacters = String.Empty;
        private int _omitRequirements = int.MinValue;
        /// <summary>
        /// _changePassword has no constructor parameter, so it starts false on every instance until
        /// its setter runs.
        /// </summary>
        private bool _changePassword;
        private int _daysToChangePassword = int.MinValue;
        private int _daysNotToChangePasswordSinceLastChange = int.MinValue;
        private int _daysAlertToChangePassword = int.MinValue;
        private string _helpText = String.Empty;
        private DateTime _lastChanged;
        private string _lastChangedBy = String.Empty;
        /// <summary>
        /// -1 is the marker IsNew tests.
        /// </summary>
        private int _oppsettId = -1;
        private string _name;

        /// <summary>
        /// Neither constructor sets this field, so every new instance starts unchanged.
        /// </summary>
        private bool _isChanged;
        #endregion

        /// <summary>
        /// Leaves every field at its initializer, so IsNew is true and the numeric rules read
        /// int.MinValue.
        /// </summary>
        public PasswordRulesCargo()
        {
        }

        /// <summary>
        /// Assigns fields directly, bypassing the setters, so a set built here reports IsChanged
        /// false.
        /// </summary>
        public PasswordRulesCargo(int oppsettId, string name, int minimumPasswordLength, int unsuccessfullAttemptsLimit, 
            bool blockScandinavianLetters, bool oneCapitalLetter, bool oneSmallLetter, bool oneNumber, string specialCharacters, 
            int omitRequirements, int daysToChangePassword, int daysNotToChangePasswordSinceLastChange, int daysAlertToChangePassword,
            string helpText, DateTime lastChanged, string lastChangedBy)
        {
            _oppsettId = oppsettId;
            _name = name;
            _minimumPasswordLength = minimumPasswordLength;
            _unsuccessfullAttemptsLimit = unsuccessfullAttemptsLimit;
            _blockScandinavianLetters = blockScandinavianLetters;
            _oneCapitalLetter = oneCapitalLetter;
            _oneSmallLetter = oneSmallLetter;
            _oneNumber = oneNumber;
            _specialCharacters = specialCharacters;
            _omitRequirements = omitRequirements;
            _daysToChangePassword = daysToChangePassword;
            _daysNotToChangePasswordSinceLastChange = daysNotToChangePasswordSinceLastChange;
            _daysAlertToChangePassword = daysAlertToChangePassword;
            _helpText = helpText;
            _lastChanged = lastChanged;
            _lastChangedBy = lastChangedBy;
        }

        #region Properties

        public int MinimumPasswordLength
        {
            get { return _minimumPasswordLength; }
            set
            {
                // Each setter in this class follows this pattern: an equal value is ignored, and a
                // different one is stored and raises IsChanged.
                if (value != _minimumPasswordLength)
                {
                    _minimumPasswordLength = value;
                    _isChanged = true;
                }
            }
        }

        public int UnsuccessfulAttemptsLimit
        {
            get { return _unsuccessfullAttemptsLimit; }
            set
            {
                if (value != _unsuccessfullAttemptsLimit)
                {
                    _unsuccessfullAttemptsLimit = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Bool setters compare by value, so setting the same flag twice raises IsChanged at most
        /// once.
        /// </summary>
        public bool BlockScandinavianLetters
        {
            get { return _blockScandinavianLetters; }
            set
            {
                if (value != _blockScandinavianLetters)
                {
                    _blockScandinavianLetters = value;
                    _isChanged = true;
                }
            }
        }

        public bool OneCapitalLetter
        {
            get { return _oneCapitalLetter; }
            set
            {
                if (value != _oneCapitalLetter)
                {
                    _oneCapitalLetter = value;
                    _isChanged = true;
                }
            }
        }

        public bool OneSmallLetter
        {
            get { return _oneSmallLetter; }
            set
            {
                if (value != _oneSmallLetter)
                {
                    _oneSmallLetter = value;
                    _isChanged = true;
                }
            }
        }

        public bool OneNumber
        {
            get { return _oneNumber; }
            set
            {
                if (value != _oneNumber)
                {
                    _oneNumber = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Limits SpecialCharacters to 0 to 50 characters under the default ruleset; the field's
        /// empty-string default passes.
        /// </summary>
        [StringLengthValidator(0, 50, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string SpecialCharacters
        {
            get { return _specialCharacters; }
            set
            {
                // Ordinal string comparison, so a change in letter case alone still counts as a
                // change.
                if (value != _specialCharacters)
                {
                    _specialCharacters = value;
                    _isChanged = true;
                }
            }
        }

        public int OmitRequirements
        {
            get { return _omitRequirements; }
            set
            {
                if (value != _omitRequirements)
                {
                    _omitRequirements = value;
                    _isChanged = true;
                }
            }
        }

        public bool ChangePassword
        {
            get { return _changePassword; }
            set
            {
                if (value != _changePassword)
                {
                    _changePassword = value;
                    _isChanged = true;
                }
            }
        }

        public int DaysToChangePassword
        {
            get { return _daysToChangePassword; }
            set
            {
                if (value != _daysToChangePassword)
                {
                    _daysToChangePassword = value;
                    _isChanged = true;
                }
            }
        }

        public int DaysNotToChangePasswordSinceLastChange
        {
            get { return _daysNotToChangePasswordSinceLastChange; }
            set
            {
                if (value != _daysNotToChangePasswordSinceLastChange)
                {
                    _daysNotToChangePasswordSinceLastChange = value;
                    _isChanged = true;
                }
            }
        }

        public int DaysAlertToChangePassword
        {
            get { return _daysAlertToChangePassword; }
            set
            {
                if (value != _daysAlertToChangePassword)
                {
                    _daysAlertToChangePassword = value;
                    _isChanged = true;
                }
            }
        }

        public string HelpText
        {
            get { return _helpText; }
            set
            {
                if (value != _helpText)
                {
                    _helpText = value;
                    _isChanged = true;
                }
            }
        }

        public string LastChangedBy
        {
            get { return _lastChangedBy; }
            set
            {
                if (value != _lastChangedBy)
                {
                    _lastChangedBy = value;
                    // Goes through the IsChanged property rather than the field, with the same
                    // effect, since that setter only assigns.
                    IsChanged = true;
                }
            }
        }

        public DateTime LastChanged
        {
            get { return _lastChanged; }
            set
            {
                // DateTime equality compares ticks, so a value that differs only in time of day
                // still counts as a change.
                if (value != _lastChanged)
                {
                    _lastChanged = value;
                    _isChanged = true;
                }
            }
        }

        public int OppsettId
        {
            get { return _oppsettId; }
            set
            {
                if (value != _oppsettId)
                {
                    // Assigning -1 here makes IsNew true again, and assigning any other id makes
                    // it false.
                    _oppsettId = value;
                    _isChanged = true;
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    // Name is tracked for changes like the rules but is excluded from audit data.
                    _name = value;
                    _isChanged = true;
                }
            }
        }
        /// <summary>
        /// The setter is public so callers can reset the flag; the property setters only ever raise
        /// it.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }

            set
            {
                _isChanged = value;
            }
        }
        #endregion

        public bool IsNew
        {
            // True only while OppsettId is -1, so any other id, including 0, makes the set count
            // as stored.
            get { return OppsettId == -1; }
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            // IAuditable pairs this with the exclusion list below.
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            // Name, LastChanged and OppsettId are left out of audit data, while LastChangedBy is
            // not in this list.
            return new string[] { "Name", "LastChanged", "OppsettId" };
        }
    }
}
