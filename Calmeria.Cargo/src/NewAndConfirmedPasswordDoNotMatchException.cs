/*
 * Declares a serializable WinTidApplicationException subtype without fields of its own; its
 * constructors hand message, inner exception or serialization data to the base.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class NewAndConfirmedPasswordDoNotMatchException : WinTidApplicationException
	{
		public NewAndConfirmedPasswordDoNotMatchException() {}
		public NewAndConfirmedPasswordDoNotMatchException(string Message): base(Message) {}
		public NewAndConfirmedPasswordDoNotMatchException(string Message, Exception Inner): base(Message, Inner) {}
		public NewAndConfirmedPasswordDoNotMatchException(Exception Inner): base(Inner) {}
		/// <summary>
		/// The runtime uses this constructor to rebuild the exception during deserialization.
		/// </summary>
		protected NewAndConfirmedPasswordDoNotMatchException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
