using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Microsoft.ApplicationBlocks.ExceptionManagement;


namespace SupportLibrary.Exceptions
{
	#region BaseException
	/// <summary>
	/// Class for BaseException
	/// </summary>
	[Serializable]
	public abstract class BaseException : BaseApplicationException
	{
		#region constructors
		public BaseException()
		{
		}
		
		/// <summary>
		/// The message is empty, so the inner exception carries all the detail.
		/// </summary>
		public BaseException(Exception Inner) : base( "", Inner )
		{
		}
		
		public BaseException(string Message) : base( Message ) 
		{
		}
		
		public BaseException(string Message, Exception Inner) : base(Message, Inner)
		{
		}

		/// <summary>
		/// Required for deserialization of the serializable exception.
		/// </summary>
		protected BaseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			
		}
		#endregion

		/// <summary>
		/// Name of the resource string that gives the user's message; null when LocalizedMessage
		/// is used instead.
		/// </summary>
		public string ResourceName { get; set; }

		/// <summary>
		/// A message already in the user's language, used when ResourceName is null.
		/// </summary>
		public string LocalizedMessage { get; set; }

		/// <summary>
		/// Values for the named placeholders of the user's message, e.g. "0" fills {0}.
		/// </summary>
		public Dictionary<string, object> ParamDictionary { get; set; } = new Dictionary<string, object>();

	}
	#endregion
}

namespace SupportLibrary.Exceptions
{
	[Serializable]
	public class ValidationException:WinTidApplicationException 
	{
        /// <summary>
        /// This list is not written to the serialization stream, so after deserialization it starts
        /// out empty.
        /// </summary>
        readonly ArrayList _validationErrors = new ArrayList(1);

		protected ValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			
		}

		/// <summary>
		/// Default constructor of ValidationException
		/// </summary>
		public ValidationException():base()
		{}

		/// <summary>
		/// Parameterized constructor taking inner exception as paramaeter
		/// </summary>
		/// <param name="Inner">Inner Exception Object</param>
		public ValidationException(Exception Inner):base(Inner)
		{}

		/// <summary>
		/// Parameterized constructor taking error message as paramaeter
		/// </summary>
		/// <param name="Message">Error Message</param>
		public ValidationException(string Message):base(Message)
		{}

		/// <summary>
		/// Parameterized constructor taking error message and inner exception
		/// as paramaeter
		/// </summary>
		/// <param name="Message">Error Message</param>
		/// <param name="Inner">Inner Exception Object</param>
		public ValidationException(string Message, Exception Inner):base(Message,Inner)
		{}
		/// <summary>
		/// Callers add their errors to this list directly. The reference stays the same for the
		/// exception's lifetime.
		/// </summary>
		public ArrayList ValidationErrors
		{
			get { return _validationErrors; }
		}
	}
}
