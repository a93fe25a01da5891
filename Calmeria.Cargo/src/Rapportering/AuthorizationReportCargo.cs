/*
 * Holds one row of the authorization report as settable properties over private fields. A row
 * holds a user name and id, an authorized user name and id, and an authorized-from date.
 */
using System;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// Authorization report cargo class
    /// </summary>
    [Serializable]
    public class AuthorizationReportCargo
    {
        #region Private Fields

        private string _userName;
        private string _userId;
        private string _authorizedUserName;
        private string _authorizedUserId;
        private DateTime _authorizedFromDate;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Leaves both names and both ids null and AuthorizedFromDate at default(DateTime) until
        /// the setters are used.
        /// </summary>
        public AuthorizationReportCargo()
        {
        }

        /// <summary>
        /// Parameter useerId is stored as UserId. The positional order is user name, user id,
        /// authorized name, authorized id, then the from date, so two adjacent strings can be
        /// swapped without a compile error.
        /// </summary>
        public AuthorizationReportCargo(String userName, String useerId, String authorizedUserName, String authorizedUserId, DateTime authorizedFromDate)
        {
            _userName = userName;
            _userId = useerId;
            _authorizedUserName = authorizedUserName;
            _authorizedUserId = authorizedUserId;
            _authorizedFromDate = authorizedFromDate;
        }
        #endregion Constructors

        #region Public Properties

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        public string AuthorizedUserName
        {
            get { return _authorizedUserName; }
            set { _authorizedUserName = value; }
        }
        public string AuthorizedUserId
        {
            get { return _authorizedUserId; }
            set { _authorizedUserId = value; }
        }
        public DateTime AuthorizedFromDate
        {
            get { return _authorizedFromDate; }
            set { _authorizedFromDate = value; }
        }
        
        #endregion Public Properties
    }
}
