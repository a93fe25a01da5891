/*
 * Declares a serializable exception deriving from WinTidApplicationException, adding no fields and
 * passing every constructor argument to the base.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class InvalidUserIdException : WinTidApplicationException
	{
		public InvalidUserIdException() { }
		public InvalidUserIdException(string Message): base(Message) { }
		public InvalidUserIdException(string Message, Exception Inner): base(Message, Inner) { }
		public InvalidUserIdException(Exception Inner): base(Inner) { }
		/// <summary>
		/// Lets the runtime rebuild the exception from SerializationInfo during deserialization.
		/// </summary>
		protected InvalidUserIdException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
