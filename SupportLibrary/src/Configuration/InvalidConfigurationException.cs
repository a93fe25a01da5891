/*
 * Defines the exception for unusable configuration values, with constructors that pass a message
 * and an inner exception on to the library's SystemException base.
 */
using System;
using System.Runtime.Serialization;

namespace SupportLibrary.Configuration
{
	/// <summary>
	/// The configuration names a type or value that cannot be used.
	/// </summary>
	[Serializable]
	public class InvalidConfigurationException : SupportLibrary.Exceptions.SystemException
	{
		public InvalidConfigurationException() : base()
		{}

		public InvalidConfigurationException(Exception Inner) : base(Inner)
		{}

		public InvalidConfigurationException(string Message) : base(Message)
		{}

		public InvalidConfigurationException(string Message, Exception Inner) : base(Message, Inner)
		{}

		/// <summary>
		/// Rebuilds the exception from serialized data when a serialized instance is restored.
		/// </summary>
		protected InvalidConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}
}
