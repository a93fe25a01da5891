/*
 * Supplies a serializable exception class derived from WinTidApplicationException; its five
 * constructors add no state and pass their arguments straight to the base constructors.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class CouldNotDecryptNonEncryptedDataException : WinTidApplicationException
	{

		public CouldNotDecryptNonEncryptedDataException() {}

		public CouldNotDecryptNonEncryptedDataException(string message): base(message)
		{
		}

		public CouldNotDecryptNonEncryptedDataException(string message, Exception inner): base(message, inner)
		{
		}

		public CouldNotDecryptNonEncryptedDataException(Exception inner): base(inner)
		{
		}

		/// <summary>
		/// Restores the exception from serialized data, which a [Serializable] exception type needs
		/// in order to be deserialized.
		/// </summary>
		protected CouldNotDecryptNonEncryptedDataException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
