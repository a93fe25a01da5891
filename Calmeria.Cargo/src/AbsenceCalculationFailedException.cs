/*
 * Exception derived from WinTidApplicationException that adds no state of its own. Each
 * constructor passes its arguments straight to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo {
    [Serializable]
	public class AbsenceCalculationFailedException : WinTidApplicationException
	{
		/// <summary>
		/// This serialization constructor rebuilds the exception from stored data. The base class
		/// restores all of the state.
		/// </summary>
		protected AbsenceCalculationFailedException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		public AbsenceCalculationFailedException() { }

		public AbsenceCalculationFailedException(Exception inner) : base(inner) { }

		public AbsenceCalculationFailedException(string message) : base(message) { }

		public AbsenceCalculationFailedException(string message, Exception inner) : base(message, inner) { }
	}
}
