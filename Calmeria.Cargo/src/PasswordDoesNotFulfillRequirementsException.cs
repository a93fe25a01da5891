/*
 * Exception type derived from WinTidApplicationException that adds no state. It forwards every
 * constructor's message and inner exception unchanged to the base, so handlers can single out this
 * case by catching its type.
 */
namespace Calmeria.Cargo
{
	#region Class PasswordDoesNotFulfillRequirementsException

	[System.Serializable()]
	public class PasswordDoesNotFulfillRequirementsException : SupportLibrary.Exceptions.WinTidApplicationException
	{
		/// <summary>
		/// Protected serialization constructor, used when the [Serializable] exception is
		/// deserialized.
		/// </summary>
		protected PasswordDoesNotFulfillRequirementsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{}

		public PasswordDoesNotFulfillRequirementsException()
			: base() {}

		public PasswordDoesNotFulfillRequirementsException(System.Exception Inner)
			: base(Inner) {}

		public PasswordDoesNotFulfillRequirementsException(string Message)
			: base(Message) {}

		public PasswordDoesNotFulfillRequirementsException(string Message, System.Exception Inner)
			: base(Message, Inner) {}
	}

	#endregion
}
