/*
 * Carries a client version string and a server version string, stored and returned without parsing
 * or checks.
 */
using System;

using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.WintidOffice
{
    [Serializable]
	public class AboutWintidOfficeCargo
    {
        /// <summary>
        /// Leaves both versions null until they are set.
        /// </summary>
        public AboutWintidOfficeCargo()
        {
        }

        /// <summary>
        /// Stores both strings exactly as given.
        /// </summary>
        public AboutWintidOfficeCargo(string clientVersion, string serverVersion)
        {
            _clientVersion = clientVersion;
            _serverVersion = serverVersion;
        }

        #region Public Properties

        public string ClientVersion
        {
            get { return _clientVersion; }
            set { _clientVersion = value; }
        }

        public string ServerVersion
        {
            get { return _serverVersion; }
            set { _serverVersion = value; }
        }
        #endregion

        #region Private fields

        private string _clientVersion;
        private string _serverVersion;

        #endregion
    }
}
