using System;
using System.Runtime.Serialization;

namespace SupportLibrary.Exceptions
{
	/// <summary>
	/// An error in the application's rules or input, with a message meant for the user.
	/// </summary>
	[Serializable]
	public class WinTidApplicationException : BaseException
	{
		public WinTidApplicationException() : base()
		{}

		public WinTidApplicationException(Exception Inner) : base(Inner)
		{}

		public WinTidApplicationException(string Message) : base(Message)
		{}

		public WinTidApplicationException(string Message, Exception Inner) : base(Message, Inner)
		{}

		protected WinTidApplicationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}

		/// <summary>
		/// A code that tells callers which rule failed.
		/// </summary>
		public string ErrorCode { get; set; }
	}

	/// <summary>
	/// An error in the system below the application, such as the database or the configuration.
	/// </summary>
	[Serializable]
	public class SystemException : BaseException
	{
		public SystemException() : base()
		{}

		public SystemException(Exception Inner) : base(Inner)
		{}

		public SystemException(string Message) : base(Message)
		{}

		public SystemException(string Message, Exception Inner) : base(Message, Inner)
		{}

		protected SystemException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	/// <summary>
	/// Reading data failed; the cause is the inner exception.
	/// </summary>
	[Serializable]
	public class CouldNotFetchDataException : SystemException
	{
		public CouldNotFetchDataException() : base()
		{}

		public CouldNotFetchDataException(Exception Inner) : base(Inner)
		{}

		public CouldNotFetchDataException(string Message) : base(Message)
		{}

		public CouldNotFetchDataException(string Message, Exception Inner) : base(Message, Inner)
		{}

		protected CouldNotFetchDataException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	/// <summary>
	/// Writing data failed; the cause is the inner exception.
	/// </summary>
	[Serializable]
	public class CouldNotSaveDataException : SystemException
	{
		public CouldNotSaveDataException() : base()
		{}

		public CouldNotSaveDataException(Exception Inner) : base(Inner)
		{}

		public CouldNotSaveDataException(string Message) : base(Message)
		{}

		public CouldNotSaveDataException(string Message, Exception Inner) : base(Message, Inner)
		{}

		protected CouldNotSaveDataException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	/// <summary>
	/// Deleting data failed; the cause is the inner exception.
	/// </summary>
	[Serializable]
	public class CouldNotDeleteDataException : SystemException
	{
		public CouldNotDeleteDataException() : base()
		{}

		public CouldNotDeleteDataException(Exception Inner) : base(Inner)
		{}

		public CouldNotDeleteDataException(string Message) : base(Message)
		{}

		public CouldNotDeleteDataException(string Message, Exception Inner) : base(Message, Inner)
		{}

		protected CouldNotDeleteDataException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	/// <summary>
	/// The database server could not be reached.
	/// </summary>
	[Serializable]
	public class DbServerConnectionException : SystemException
	{
		public DbServerConnectionException() : base()
		{}

		public DbServerConnectionException(Exception Inner) : base(Inner)
		{}

		public DbServerConnectionException(string Message) : base(Message)
		{}

		public DbServerConnectionException(string Message, Exception Inner) : base(Message, Inner)
		{}

		protected DbServerConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	/// <summary>
	/// The data asked for does not exist.
	/// </summary>
	[Serializable]
	public class DataNotFoundException : WinTidApplicationException
	{
		public DataNotFoundException() : base()
		{}

		public DataNotFoundException(Exception Inner) : base(Inner)
		{}

		public DataNotFoundException(string Message) : base(Message)
		{}

		public DataNotFoundException(string Message, Exception Inner) : base(Message, Inner)
		{}

		protected DataNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	/// <summary>
	/// An argument has a value the operation cannot use.
	/// </summary>
	[Serializable]
	public class InvalidParameterException : WinTidApplicationException
	{
		public InvalidParameterException() : base()
		{}

		public InvalidParameterException(Exception Inner) : base(Inner)
		{}

		public InvalidParameterException(string Message) : base(Message)
		{}

		public InvalidParameterException(string Message, Exception Inner) : base(Message, Inner)
		{}

		protected InvalidParameterException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	/// <summary>
	/// The day has no calculated result yet, so the operation on it cannot be done.
	/// </summary>
	[Serializable]
	public class DayNotCalculatedException : WinTidApplicationException
	{
		public DayNotCalculatedException() : base()
		{}

		public DayNotCalculatedException(Exception Inner) : base(Inner)
		{}

		public DayNotCalculatedException(string Message) : base(Message)
		{}

		public DayNotCalculatedException(string Message, Exception Inner) : base(Message, Inner)
		{}

		protected DayNotCalculatedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}
}
