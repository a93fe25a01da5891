/*
 * Reports a failed singleton load as this library's SystemException, named in full because the
 * using for System would otherwise choose System.SystemException.
 */
using System;
using System.Runtime.Serialization;

namespace SupportLibrary.Extensions
{
	/// <summary>
	/// A singleton class could not be loaded or initialized.
	/// </summary>
	[Serializable]
	public class SingletonInitializationException : SupportLibrary.Exceptions.SystemException
	{
		public SingletonInitializationException() : base()
		{}

		public SingletonInitializationException(Exception Inner) : base(Inner)
		{}

		public SingletonInitializationException(string Message) : base(Message)
		{}

		public SingletonInitializationException(string Message, Exception Inner) : base(Message, Inner)
		{}

		/// <summary>
		/// Used on deserialization; passes the stored data to the base constructor.
		/// </summary>
		protected SingletonInitializationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}
}
