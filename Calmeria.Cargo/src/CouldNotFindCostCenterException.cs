/*
 * Exception type that adds no fields or behaviour of its own and forwards each of its five
 * constructors straight to WinTidApplicationException, so it differs from the base only in its
 * type.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
	[Serializable]
	public class CouldNotFindCostCenterException : WinTidApplicationException
	{
		/// <summary>
		/// Serialization constructor that lets the [Serializable] exception be rebuilt from
		/// SerializationInfo.
		/// </summary>
		protected CouldNotFindCostCenterException(SerializationInfo info, StreamingContext context) : base(info, context){}
		public CouldNotFindCostCenterException(){}
		public CouldNotFindCostCenterException(Exception inner) : base(inner) { }
		public CouldNotFindCostCenterException(string message) : base(message){}
		public CouldNotFindCostCenterException(string message, Exception inner) : base(message, inner){}
	}


}
