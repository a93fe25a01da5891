/*
 * Serializable exception for an invalid registration type that holds no state of its own and
 * forwards every constructor to WinTidApplicationException.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class InvalidRegistrationTypeException : WinTidApplicationException
	{
		#region Constructors and Finalizers

		public InvalidRegistrationTypeException() : base()
		{
		}

		public InvalidRegistrationTypeException(Exception inner) : base(inner)
		{
		}

		public InvalidRegistrationTypeException(string message) : base(message)
		{
		}

		public InvalidRegistrationTypeException(string message, Exception inner) : base(message, inner)
		{
		}

		#endregion

		#region Protected constructor

		/// <summary>
		/// Protected deserialization constructor, so .NET can restore the exception from
		/// SerializationInfo.
		/// </summary>
		protected InvalidRegistrationTypeException(SerializationInfo info,
		                                           StreamingContext context) : base(info, context)
		{
		}

		#endregion
	}
}
