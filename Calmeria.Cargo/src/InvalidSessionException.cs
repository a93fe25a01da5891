/*
 * Defines a serializable WinTidApplicationException subtype whose constructors forward message,
 * inner exception or serialization data unchanged.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class InvalidSessionException : WinTidApplicationException
	{
		public InvalidSessionException() { }
		public InvalidSessionException(string Message): base(Message) { }
		public InvalidSessionException(string Message, Exception Inner): base(Message, Inner) { }
		public InvalidSessionException(Exception Inner): base(Inner) { }
		/// <summary>
		/// The serialization constructor lets the runtime reconstruct the exception after it has
		/// been serialized.
		/// </summary>
		protected InvalidSessionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
