/*
 * Exception type derived from WinTidApplicationException with no members of its own. Each of its
 * constructors forwards its arguments unchanged to the matching base constructor, so callers can
 * catch this case by type.
 */
namespace Calmeria.Cargo
{
	#region Class PasswordBlockedOnNextAttemptException

	[System.Serializable()]
	public class PasswordBlockedOnNextAttemptException : SupportLibrary.Exceptions.WinTidApplicationException
	{
		/// <summary>
		/// Serialization constructor that lets the [Serializable] exception be rebuilt on
		/// deserialization.
		/// </summary>
		protected PasswordBlockedOnNextAttemptException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{}

		public PasswordBlockedOnNextAttemptException()
			: base() {}

		public PasswordBlockedOnNextAttemptException(System.Exception inner)
			: base(inner) {}

		public PasswordBlockedOnNextAttemptException(string message)
			: base(message) {}

		public PasswordBlockedOnNextAttemptException(string message, System.Exception inner)
			: base(message, inner) {}
	}

	#endregion
}
