/*
 * Exception derived from WinTidApplicationException with no added members. Callers can catch it by
 * type, and every constructor simply forwards to the base.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo {
	
	[Serializable]
	public class DayNotProjectAllocatedException : WinTidApplicationException
	{
		/// <summary>
		/// Serialization constructor: the base class restores the message and the inner exception
		/// from the stored data.
		/// </summary>
		protected DayNotProjectAllocatedException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		public DayNotProjectAllocatedException() { }

		public DayNotProjectAllocatedException(Exception inner) : base(inner) { }

		public DayNotProjectAllocatedException(string message) : base(message) { }

		public DayNotProjectAllocatedException(string message, Exception inner) : base(message, inner) { }
	}
}
