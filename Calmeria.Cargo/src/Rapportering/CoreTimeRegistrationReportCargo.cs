/*
 * A report selection that only sets the inherited _rapportType to CoreTimeRegistrationReport when
 * it is constructed.
 */
using System;

namespace Calmeria.Cargo.Rapportering
{
    [Serializable]
    public class CoreTimeRegistrationReportCargo : RapportCargoBase
    {
        public CoreTimeRegistrationReportCargo()
        {
            _rapportType = RapportTypeEnum.CoreTimeRegistrationReport;
        }
    }
}
