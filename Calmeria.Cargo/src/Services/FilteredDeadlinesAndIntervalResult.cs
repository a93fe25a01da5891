/*
 * Pairs a from/to date range with a list of deadline setups, all held as plain public fields.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;

namespace Calmeria.Cargo.Services
{
    public class FilteredDeadlinesAndIntervalResult
    {
        public DateTime FromDate;
        public DateTime ToDate;
        public List<DeadlineSetupCargo> FilteredSetups;
    }
}
