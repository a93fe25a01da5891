/*
 * Exception type derived from WinTidApplicationException that adds no members and passes every
 * constructor unchanged to the base, so callers can catch it by type.
 */
namespace Calmeria.Cargo
{
	#region Class PasswordBlockedException

	[System.Serializable()]
	public class PasswordBlockedException : SupportLibrary.Exceptions.WinTidApplicationException
	{
		/// <summary>
		/// Needed for deserializing the [Serializable] exception; it only forwards to the base.
		/// </summary>
		protected PasswordBlockedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{}

		public PasswordBlockedException()
			: base() {}

		public PasswordBlockedException(System.Exception inner)
			: base(inner) {}

		public PasswordBlockedException(string message)
			: base(message) {}

		public PasswordBlockedException(string message, System.Exception inner)
			: base(message, inner) {}
	}

	#endregion
}
