/*
 * Pairs one deadline setup with a list of years, each giving the number of deadlines counted for
 * that year.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineSetupYearlyCargo
    {
        public DeadlineSetupCargo Setup { get; set; }
        public List<DeadlineSetupYearDeadlineCount> YearsAndDeadlineCounts { get; set; }
    }

    [Serializable]
    public class DeadlineSetupYearDeadlineCount
    {
        public int Year { get; set; }
        public int NrOfDeadlines { get; set; }
    }
}
