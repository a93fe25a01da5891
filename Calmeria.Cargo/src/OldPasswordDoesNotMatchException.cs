/*
 * Exception type derived from WinTidApplicationException that adds no members and passes every
 * constructor straight to the base, so callers can catch this case by its type.
 */
namespace Calmeria.Cargo
{
	#region Class OldPasswordDoesNotMatchException

	[System.Serializable()]
	public class OldPasswordDoesNotMatchException : SupportLibrary.Exceptions.WinTidApplicationException
	{
		/// <summary>
		/// Protected serialization constructor, which lets the [Serializable] exception be rebuilt
		/// when it is deserialized.
		/// </summary>
		protected OldPasswordDoesNotMatchException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{}

		public OldPasswordDoesNotMatchException()
			: base() {}

		public OldPasswordDoesNotMatchException(System.Exception Inner)
			: base(Inner) {}

		public OldPasswordDoesNotMatchException(string Message)
			: base(Message) {}

		public OldPasswordDoesNotMatchException(string Message, System.Exception Inner)
			: base(Message, Inner) {}
	}

	#endregion
}
