using Calmeria.Cargo.Felles;
using System;

namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// The liste for the AbsencePercentReportSetups
    /// </summary>
    [Serializable]
    public class AbsencePercentReportSetupList : AbstractIdAndCargoDictionary<int, AbsencePercentReportSetupCargo>
    {
    }
}
