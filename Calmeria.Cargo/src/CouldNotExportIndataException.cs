/*
 * Serializable exception for failed indata export that adds no members of its own and passes every
 * constructor argument unchanged to WinTidApplicationException.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class CouldNotExportIndataException : WinTidApplicationException
	{
		#region Constructors and Finalizers

		public CouldNotExportIndataException() : base()
		{
		}

		public CouldNotExportIndataException(Exception inner) : base(inner)
		{
		}

		public CouldNotExportIndataException(string message) : base(message)
		{
		}

		public CouldNotExportIndataException(string message, Exception inner) : base(message, inner)
		{
		}

		#endregion

		#region Protected constructor

		/// <summary>
		/// Serialization constructor that .NET uses, together with the Serializable attribute, to
		/// rebuild the exception from SerializationInfo, for example when it crosses a
		/// serialization boundary.
		/// </summary>
		protected CouldNotExportIndataException(SerializationInfo info,
		                                        StreamingContext context) : base(info, context)
		{
		}

		#endregion
	}
}
