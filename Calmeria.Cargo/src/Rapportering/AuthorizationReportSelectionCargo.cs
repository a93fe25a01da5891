using System;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// I denne klassen finnes alle egenskapene til Autorisasjonsrapporten.
    /// Befolkes på webklienten og sendes til database laget.
    /// </summary>
    [Serializable]
    public class AuthorizationReportSelectionCargo : RapportCargoBase
    {

        /// <summary>
        /// Defaults to false, so future authorizations are left out unless this is turned on.
        /// </summary>
        private bool _includeFutureAuthorizations;

        /// <summary>
        /// Sets the report type in the base class so the data layer knows which report to run.
        /// </summary>
        public AuthorizationReportSelectionCargo()
        {
            _rapportType = RapportTypeEnum.AuthorizationReport;
        }

        /// <summary>
        /// Whether or not the report should include future authorizations
        /// </summary>
        public bool IncludeFutureAuthorizations
        {
            get { return _includeFutureAuthorizations; }
            set { _includeFutureAuthorizations = value; }
        }
    }
}
