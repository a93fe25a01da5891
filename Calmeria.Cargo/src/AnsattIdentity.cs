/*
 * Holds the identity of a signed-in person: display name, a lower-cased username, password,
 * application and project setup ids, position id, and the roles the person holds together with the
 * one role currently active. An identity is built in one of four ways: from the full argument list
 * (also used by the EmployeeCargo extension), from a PersonCargoNew record, from a username and
 * employee id only, or through the empty constructor kept for serialization. IsInManagerRole and
 * IsInEmployeeRole look only at the active role, while HasManagerRole and HasEmployeeRole look at
 * the role array. After construction, callers can still change the application setup id, the
 * password deadline, the username and the roles; the other fields are readonly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Calmeria.Cargo.Person;

namespace Calmeria.Cargo
{
    /// <summary>
    /// <para>Identity of a logged-in employee or user, with its roles and setup ids.</para>
    /// </summary>
    [Serializable]
    public class AnsattIdentity : IWintidIdentity
    {
        #region Private Datamembers

        private readonly string _navn;
        private readonly long _positionId;
        private string _brukernavn;
        private readonly string _passord;
        private int _applikasjonsOppsettid;
        private readonly int _prosjektOppsettid;
        private int _passordMaaByttesInnen;
        private readonly int _employeeId;
        private readonly string _description;
        /// <summary>
        /// Every role this identity may take. The Has...Role properties read it. Only the empty
        /// constructor leaves it null.
        /// </summary>
        private IdentityRole[] _roles;
        /// <summary>
        /// The single role in use now. Neither the constructors nor OverrideRoles check that it
        /// appears in _roles.
        /// </summary>
        private IdentityRole _activeRole;

        #endregion

        #region Constructor

        /// <summary>
        /// General constructor for AnsattIdentity
        /// </summary>
        /// <param name="navn"></param>
        /// <param name="id"></param>
        /// <param name="brukernavn"></param>
        /// <param name="passord"></param>
        /// <param name="applikasjonoppsettId"></param>
        /// <param name="prosjektOppsettId"></param>
        /// <param name="passordMaaByttesInnen"></param>
        /// <param name="employeeId"></param>
        /// <param name="roles"></param>
        /// <param name="description"></param>
        public AnsattIdentity(string navn, long id, string brukernavn, string passord, int applikasjonoppsettId,
                              int prosjektOppsettId, int passordMaaByttesInnen, int employeeId,
                              IdentityRole[] roles = null, string description = "", IdentityRole activeRole = IdentityRole.Employee)
        {
            _navn = navn;
            _positionId = id;
            _brukernavn = brukernavn;
            _passord = passord;
            _applikasjonsOppsettid = applikasjonoppsettId;
            _prosjektOppsettid = prosjektOppsettId;
            _passordMaaByttesInnen = passordMaaByttesInnen;
            _employeeId = employeeId;
            // A null role list becomes an empty array, so HasManagerRole and HasEmployeeRole can
            // call Contains and simply get false.
            _roles = roles ?? new IdentityRole[] { };
            _description = description;
            _activeRole = activeRole;
        }

        /// <summary>
        /// Empty constructor for serialization
        /// </summary>
        public AnsattIdentity()
        {
        }

        /// <summary>
        /// Short form: both Employee and Manager are granted, but _activeRole is never assigned, so
        /// it holds the enum's zero value. Name, password and setup ids keep their defaults.
        /// </summary>
        public AnsattIdentity(string username, int employeeId)
        {
            _brukernavn = username;
            _employeeId = employeeId;
            _roles = new[] { IdentityRole.Employee, IdentityRole.Manager };
        }

        public AnsattIdentity(PersonCargoNew person, IdentityRole activeRole)
        {
            // Position data is taken only for an employee with a current position. Otherwise
            // project setup id and position id are set to their MinValue and the description to
            // empty.
            if (person.IsAnsatt && person.CurrentPositionInAnyChain != null)
            {
                _prosjektOppsettid = person.CurrentPositionInAnyChain.ProjectSetupId;
                _positionId = person.CurrentPositionInAnyChain.PositionId;
                _description = person.CurrentPositionInAnyChain.Description;
            }
            else
            {
                _prosjektOppsettid = int.MinValue;
                _positionId = long.MinValue;
                _description = "";
            }

            // A user takes name, username and application setup id from the Bruker record. Anyone
            // else uses the employee username as both name and username, and takes the application
            // setup id from the position; without a position it stays 0.
            if (person.IsBruker)
            {
                _navn = person.Bruker.Navn;
                _brukernavn = person.Bruker.BrukerId;
                _applikasjonsOppsettid = person.Bruker.ApplikasjonsOppsettId;
            }
            else
            {
                _navn = person.Employee.Username;
                _brukernavn = person.Employee.Username;
                if (person.CurrentPositionInAnyChain != null)
                {
                    _applikasjonsOppsettid = person.CurrentPositionInAnyChain.SetupId;
                }
            }

            _passord = person.Password;
            // Identities built from a person always get int.MaxValue as the password deadline.
            _passordMaaByttesInnen = int.MaxValue;
            _employeeId = person.EmployeeId;

            // Roles follow the person's kinds: Bruker adds Manager and Ansatt adds Employee. A
            // person who is both gets [Manager, Employee], and one who is neither gets an empty
            // array.
            var rolesList = new List<IdentityRole>();
            if (person.IsBruker)
            {
                rolesList.Add(IdentityRole.Manager);
            }

            if (person.IsAnsatt)
            {
                rolesList.Add(IdentityRole.Employee);
            }

            _roles = rolesList.ToArray();
            _activeRole = activeRole;
        }

        #endregion

        /// <summary>
        /// Only an active role of Manager counts as manager; every other active role makes
        /// IsInEmployeeRole true.
        /// </summary>
        public bool IsInManagerRole => _activeRole == IdentityRole.Manager;
        public bool IsInEmployeeRole => !IsInManagerRole;

        /// <summary>
        /// These ask whether the role is held at all, whichever role is active.
        /// </summary>
        public bool HasManagerRole => _roles.Contains(IdentityRole.Manager);
        public bool HasEmployeeRole => _roles.Contains(IdentityRole.Employee);

        #region IWintidIdentity implementation

        public long PositionId
        {
            get => _positionId;
        }

        public bool IsAuthenticated => true;

        // To IIdentity
        public string Name => _navn;

        /// <summary>
        /// The stored username is lower-cased with the invariant culture on every read, e.g. "OLA"
        /// reads as "ola". It is null if none is set, and OverrideUsername stores the raw value.
        /// </summary>
        public string Brukernavn => _brukernavn?.ToLowerInvariant();

        public string Passord => _passord;

        public int ApplikasjonOppsettID => _applikasjonsOppsettid;

        public void UpdateApplicationSetupId(int newId)
        {
            _applikasjonsOppsettid = newId;
        }

        public int ProsjektOppsettID => _prosjektOppsettid;

        public int PassordMaaByttesInnen
        {
            get => _passordMaaByttesInnen;
            set => _passordMaaByttesInnen = value;
        }

        /// <summary>Gets the name of the authentication type.</summary>
        /// <returns>
        /// The name of the authentication type.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public string AuthenticationType => "WinTid";

        public int EmployeeId => _employeeId;

        public string Description => _description;

        public IdentityRole[] Roles => _roles;
        public IdentityRole ActiveRole => _activeRole;
        /// <summary>
        /// Roles and active role are replaced together and stored as given, with no check that the
        /// active role is among the roles.
        /// </summary>
        public void OverrideRoles(IdentityRole[] roles, IdentityRole activeRole)
        {
            _roles = roles;
            _activeRole = activeRole;
        }

        public void OverrideUsername(string userName)
        {
            _brukernavn = userName;
        }

        #endregion

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone refers to the same _roles array.
        /// OverrideRoles on either copy replaces only that copy's reference.
        /// </summary>
        public AnsattIdentity Clone()
        {
            return (AnsattIdentity)MemberwiseClone();
        }
    }
}
