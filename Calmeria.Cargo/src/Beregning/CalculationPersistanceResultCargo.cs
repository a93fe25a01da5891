using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// Holds calculation results which can be persisted for caching.
    /// </summary>
    [Serializable]
    public class CalculationPersistanceResultCargo
    {
        /// <summary>
        /// The calculation timer contains operation timing for the given calculation.
        /// </summary>
        public Dictionary<string, double> TimingInMs { get; set; } = new Dictionary<string, double>();
    }
}
