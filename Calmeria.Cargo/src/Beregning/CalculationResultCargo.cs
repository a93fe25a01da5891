using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// Calculation results represents the overall result of a calculation process
    /// including the start- and end time and the calculation date for a date range.
    /// </summary>
    [Serializable]
    public class CalculationResultCargo
    {
        /// <summary>
        /// The time the calculation was started.
        /// </summary>
        public DateTime Started { get; set; }

        /// <summary>
        /// The time the calculation was completed.
        /// </summary>
        public DateTime Completed { get; set; }

        /// <summary>
        /// The total time spent processing the calculation.
        /// </summary>
        public TimeSpan Duration => Completed - Started;

        /// <summary>
        /// Gets or sets the calculation date which will be produced
        /// by the calculation process.
        /// </summary>
        public DateTime CalculationDate { get; set; }

        /// <summary>
        /// Gets or sets the calculation date which will be produced
        /// by the calculation process, and which will be inserted into
        /// the wtCalcDate table.
        /// </summary>
        public DateTime StartOfCalculationDate { get; set; }

        /// <summary>
        /// The related positionId of this calculation.
        /// </summary>
        public long PositionId { get; set; }

        /// <summary>
        /// How long it took to retrieve data from the database.
        /// </summary>
        public long PositionDataRetrievedInMs { get; set; }

        /// <summary>
        /// How long the calculation took, not including the persistance operation.
        /// </summary>
        public long CalculationTimerSumInMs { get; set; }

        /// <summary>
        /// How long it took to persist the result of the calculation.
        /// </summary>
        public long CalculationDataPersistedInMs { get; set; }

        /// <summary>
        /// The calculation timer contains operation timing for the given calculation.
        /// </summary>
        public List<KeyValuePair<DateTime, long>> CalculationTimer { get; set; } =
            new List<KeyValuePair<DateTime, long>>();

        /// <summary>
        /// Contains persistance results.
        /// </summary>
        public CalculationPersistanceResultCargo PersistanceResults { get; set; } = new CalculationPersistanceResultCargo();

        /// <summary>
        /// Holds the online response which is dependend on the
        /// client request.
        /// </summary>
        public string OnlineResponse { get; set; }

        /// <summary>
        /// Contains the calculation results per date.
        /// <para>
        /// HourlistRecords</para><para>
        /// - the actual result of the calculation process
        /// - May additionally contain a set of child elements if needed for the
        /// data structure.
        /// </para>
        /// </summary>
        public Dictionary<DateTime, CalculationResults> CalculationResultsMap { get; set; }

        /// <summary>
        /// Skjemabyttekoden can require a new calculation scheme identified
        /// by <see cref="MissingSchemeDate"/>. If this is the case, and the
        /// required calculation scheme is not present, the calculation is aborted.
        /// </summary>
        public bool AbortedDueToMissingScheme { get; set; }

        /// <summary>
        /// The date of the calculation scheme which is required to resolve this calculation.
        /// </summary>
        public DateTime MissingSchemeDate { get; set; }
    }
}
