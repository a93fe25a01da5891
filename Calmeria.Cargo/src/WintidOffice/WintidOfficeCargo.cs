/*
 * Holds a single server address string, stored and returned as given.
 */
using System;

using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.WintidOffice
{
    [Serializable]
	public class WintidOfficeCargo
    {
        /// <summary>
        /// Leaves the address null.
        /// </summary>
        public WintidOfficeCargo()
        {
        }

        public WintidOfficeCargo(string serverAddress)
        {
            _serverAddress = serverAddress;
        }

        #region Public Properties

        public string ServerAddress
        {
            get { return _serverAddress; }
            set { _serverAddress = value; }
        }

        #endregion

        #region Private fields

        private string _serverAddress;

        #endregion
	}
}
