/*
 * Carries a list of employee log entries for a handled alert. The constructor and the setter keep
 * the caller's list reference, so later edits to that list show through here.
 */
using System;
using System.Collections.Generic;

using Calmeria.Cargo.Ansatt;

namespace Calmeria.Cargo.Varsling
{
    [Serializable]
	public class BehandletVarslingCargoMedLogg
    {
        /// <summary>
        /// Leaves the list null.
        /// </summary>
        public BehandletVarslingCargoMedLogg()
        {
        }

        public BehandletVarslingCargoMedLogg(List<AnsattLoggCargo> listAnsattLoggCargo)
        {
            _listAnsattLoggCargo = listAnsattLoggCargo;
        }
        
		#region Public Properties

        public List<AnsattLoggCargo> ListAnsattLoggCargo
        {
            get { return _listAnsattLoggCargo; }
            set { _listAnsattLoggCargo = value; }
        }

        #endregion

        #region Private Fields

        private List<AnsattLoggCargo> _listAnsattLoggCargo;

        #endregion
    }
}
