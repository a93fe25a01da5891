/*
 * Defines a serializable exception type derived from WinTidApplicationException, whose
 * constructors only forward their arguments to the base.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class ChangePasswordDeniedException : WinTidApplicationException
	{
		public ChangePasswordDeniedException() { }
		public ChangePasswordDeniedException(string Message): base(Message) {}
		public ChangePasswordDeniedException(string Message, Exception Inner): base(Message, Inner) { }
		public ChangePasswordDeniedException(Exception Inner): base(Inner){ }
		/// <summary>
		/// The serialization constructor lets a [Serializable] exception be rebuilt from
		/// SerializationInfo when it is deserialized.
		/// </summary>
		protected ChangePasswordDeniedException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
