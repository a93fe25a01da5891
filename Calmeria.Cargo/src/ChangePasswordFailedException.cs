/*
 * Declares a serializable WinTidApplicationException subtype with no members of its own; each
 * constructor hands its message, inner exception or serialization data to the base.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class ChangePasswordFailedException : WinTidApplicationException
	{
		public ChangePasswordFailedException() {}

		public ChangePasswordFailedException(string message): base(message)
		{
		}

		public ChangePasswordFailedException(string message, Exception inner): base(message, inner)
		{
		}

		public ChangePasswordFailedException(Exception inner): base(inner)
		{
		}

		/// <summary>
		/// Used by the runtime when deserializing, so the exception survives serialization
		/// boundaries.
		/// </summary>
		protected ChangePasswordFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
