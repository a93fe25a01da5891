/*
 * Serializable exception for an invalid absence registration that adds nothing of its own; every
 * constructor forwards its arguments unchanged to WinTidApplicationException.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class InvalidAbsenceRegistrationException : WinTidApplicationException
	{
		#region Constructors and Finalizers

		public InvalidAbsenceRegistrationException() : base()
		{
		}

		public InvalidAbsenceRegistrationException(Exception inner) : base(inner)
		{
		}

		public InvalidAbsenceRegistrationException(string message) : base(message)
		{
		}

		public InvalidAbsenceRegistrationException(string message, Exception inner) : base(message, inner)
		{
		}

		#endregion

		#region Protected constructor

		/// <summary>
		/// Rebuilds the exception from serialized data. Without this constructor, deserializing an
		/// instance of this Serializable type would fail.
		/// </summary>
		protected InvalidAbsenceRegistrationException(SerializationInfo info,
		                                              StreamingContext context) : base(info, context)
		{
		}

		#endregion
	}
}
