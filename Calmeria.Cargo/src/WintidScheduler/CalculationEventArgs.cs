/*
 * Immutable progress data for a calculation run. It holds a total employee count and a remaining
 * count, and ToString derives the percentage completed from the two.
 */
using System;

namespace Calmeria.Cargo.WintidScheduler
{
	[Serializable]
	public class CalculationEventArgs : EventArgs
	{
		private readonly long _numberOfEmployeesTotal;
		private readonly long _numberOfEmployeesCompleted;

		/// <summary>
		/// The second argument is the remaining count, which NumberOfEmployeesLeft returns.
		/// </summary>
		public CalculationEventArgs(long numberOfEmployeesTotal, long numberOfEmployeesLeft)
		{
			_numberOfEmployeesTotal = numberOfEmployeesTotal;
			_numberOfEmployeesCompleted = numberOfEmployeesLeft;
		}

		public long NumberOfEmployeesTotal
		{
			get { return _numberOfEmployeesTotal; }
		}

		public long NumberOfEmployeesLeft
		{
			get { return _numberOfEmployeesCompleted; }
		}

		public override string ToString()
		{
			// Percent done is (total - left) / total * 100; for example, total 200 and left 50
			// give "50 of 200 Employees left. 75.00% complete." A total of 0 is a floating-point
			// division, so it yields NaN or infinity rather than throwing.
			return string.Format("{0} of {1} Employees left. {2:0.00}% complete.", NumberOfEmployeesLeft, NumberOfEmployeesTotal, (NumberOfEmployeesTotal - NumberOfEmployeesLeft) / (double)NumberOfEmployeesTotal * 100.0);
		}
	}
}
