/*
 * Provides a serializable subtype of WinTidApplicationException that carries no extra data; every
 * constructor delegates to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class CouldNotEncryptAlreadyEncryptedDataException : WinTidApplicationException
	{
		public CouldNotEncryptAlreadyEncryptedDataException() {}

		public CouldNotEncryptAlreadyEncryptedDataException(string message): base(message)
		{
		}

		public CouldNotEncryptAlreadyEncryptedDataException(string message, Exception inner): base(message, inner)
		{
		}

		public CouldNotEncryptAlreadyEncryptedDataException(Exception inner): base(inner)
		{
		}

		/// <summary>
		/// Called by the runtime while deserializing; the base rebuilds the message and inner
		/// exception from the SerializationInfo.
		/// </summary>
		protected CouldNotEncryptAlreadyEncryptedDataException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
