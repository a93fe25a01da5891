/*
 * Exception derived from WinTidApplicationException that carries no extra data. Each of its
 * constructors forwards directly to the base.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo {
	[Serializable]
	public class InvalidApprovalOrderException : WinTidApplicationException
	{
		/// <summary>
		/// Rebuilds the exception during deserialization by passing the stored data to the base
		/// class.
		/// </summary>
		protected InvalidApprovalOrderException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		public InvalidApprovalOrderException() { }

		public InvalidApprovalOrderException(Exception inner) : base(inner) { }

		public InvalidApprovalOrderException(string message) : base(message) { }

		public InvalidApprovalOrderException(string message, Exception inner) : base(message, inner) { }
	}
}
