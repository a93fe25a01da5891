using System;

namespace Calmeria.Service.Beregning {
    /// <summary>
    /// Calculation entry points per employee, keyed by the employee number.
    /// </summary>
    public interface IBeregningService {
        /// <summary>
        /// Returns the date that needs to be calculated, and it's good practise to start calculating employee's position from that date.
        /// </summary>
        DateTime FindFirstDayNotCalculated(Int64 ansattNr);
        /// <summary>
        /// Pair with FindFirstDayNotCalculated to pick fraDato, so no uncalculated day before it is
        /// skipped.
        /// </summary>
        string CalculatePosition(Int64 ansattNr, DateTime fraDato);
    }
}
