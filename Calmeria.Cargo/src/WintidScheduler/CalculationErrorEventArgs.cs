/*
 * Immutable event data for a calculation error. It holds a return code, a message and an employee
 * number, and ToString combines the three into one line.
 */
using System;

namespace Calmeria.Cargo.WintidScheduler
{
	[Serializable]
	public class CalculationErrorEventArgs : EventArgs
	{
		private readonly int _returnCode;
		private readonly string _message;
		private readonly long _employeeNumber;

		public CalculationErrorEventArgs(int returnCode, string message, long employeeNumber)
		{
			_returnCode = returnCode;
			_employeeNumber = employeeNumber;
			_message = message;
		}

		public long EmployeeNumber
		{
			get { return _employeeNumber; }
		}

		public int ReturnCode
		{
			get { return _returnCode; }
		}

		public String Message
		{
			get { return _message; }
		}

		public override string ToString()
		{
			// For example, employee 42, code 3 and message "x" give "(PositionId: 42) 3: x"; the
			// employee number is printed under the PositionId label.
			return string.Format("(PositionId: {0}) {1}: {2}", _employeeNumber, ReturnCode, Message);
		}
	}
}
