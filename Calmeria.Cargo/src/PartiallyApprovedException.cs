/*
 * Exception derived from WinTidApplicationException with no state of its own. Each constructor
 * just hands its arguments to the base.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo {
	[Serializable]
	public class PartiallyApprovedException : WinTidApplicationException
	{
		/// <summary>
		/// Used for deserialization. The base class reads back all stored state.
		/// </summary>
		protected PartiallyApprovedException(SerializationInfo info, StreamingContext context) : base(info,context) {
		}
		public PartiallyApprovedException() { }

		public PartiallyApprovedException(Exception inner) : base(inner) { }

		public PartiallyApprovedException(string message) : base(message) { }

		public PartiallyApprovedException(string message, Exception inner) : base(message, inner) { }
	}
}
