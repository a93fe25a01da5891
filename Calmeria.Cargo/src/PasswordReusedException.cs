/*
 * Exception type derived from WinTidApplicationException that adds no members and forwards each
 * constructor unchanged to the base, so the case can be caught by type.
 */
namespace Calmeria.Cargo
{
	#region Class PasswordReusedException

	[System.Serializable()]
	public class PasswordReusedException : SupportLibrary.Exceptions.WinTidApplicationException
	{
		/// <summary>
		/// Serialization constructor, used when rebuilding the [Serializable] exception.
		/// </summary>
		protected PasswordReusedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{}

		public PasswordReusedException()
			: base() {}

		public PasswordReusedException(System.Exception inner)
			: base(inner) {}

		public PasswordReusedException(string message)
			: base(message) {}

		public PasswordReusedException(string message, System.Exception inner)
			: base(message, inner) {}
	}
	#endregion
}
