/*
 * Serializable exception for an invalid registration sequence that has no members of its own; all
 * constructors forward directly to WinTidApplicationException.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class InvalidRegistrationSequenceException : WinTidApplicationException
	{
		#region Constructors and Finalizers

		public InvalidRegistrationSequenceException() : base()
		{
		}

		public InvalidRegistrationSequenceException(Exception inner) : base(inner)
		{
		}

		public InvalidRegistrationSequenceException(string message) : base(message)
		{
		}

		public InvalidRegistrationSequenceException(string message, Exception inner) : base(message, inner)
		{
		}

		#endregion

		#region Protected constructor

		/// <summary>
		/// Deserialization constructor, needed alongside the Serializable attribute so that a
		/// serialized instance can be restored.
		/// </summary>
		protected InvalidRegistrationSequenceException(SerializationInfo info,
		                                               StreamingContext context) : base(info, context)
		{
		}

		#endregion
	}
}
