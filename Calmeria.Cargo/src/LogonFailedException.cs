/*
 * Defines a serializable exception derived from WinTidApplicationException, with constructors that
 * only forward their arguments to the base class.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class LogonFailedException : WinTidApplicationException
	{
		public LogonFailedException() {}

		public LogonFailedException(string message): base(message)
		{
		}

		public LogonFailedException(string message, Exception inner): base(message, inner)
		{
		}

		public LogonFailedException(Exception inner): base(inner)
		{
		}

		/// <summary>
		/// Needed so the runtime can deserialize the exception from SerializationInfo and
		/// StreamingContext.
		/// </summary>
		protected LogonFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
