/*
 * Exception type derived from WinTidApplicationException that adds no members. Each of its
 * constructors passes its arguments unchanged to the base, so callers can catch this specific
 * condition by type.
 */
using System;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.WintidScheduler
{
	[Serializable]
	public class DataCollectionStreamsOrSomeTerminalsNotReadyException : WinTidApplicationException
	{
		/// <summary>
		/// Protected serialization constructor, which lets the [Serializable] exception be rebuilt
		/// on deserialization.
		/// </summary>
		protected DataCollectionStreamsOrSomeTerminalsNotReadyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }
		public DataCollectionStreamsOrSomeTerminalsNotReadyException() : base() { }
		public DataCollectionStreamsOrSomeTerminalsNotReadyException(System.Exception inner) : base(inner) { }
		public DataCollectionStreamsOrSomeTerminalsNotReadyException(string message) : base(message) { }
		public DataCollectionStreamsOrSomeTerminalsNotReadyException(string message, System.Exception inner) : base(message, inner) { }
	}
}
