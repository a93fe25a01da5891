/*
 * Reports failed assertions. Check builds a text entry from the message, the user's logon name and
 * a trace, and CheckCondition publishes the failure through ExceptionManager.
 */
using System;
using System.Diagnostics;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using SupportLibrary.Session;
using System.Text;

namespace SupportLibrary.Exceptions
{
	public class AppAssert
	{
		public const int LineNumber = 0;

		/// <summary>
		/// Because of Conditional("DEBUG"), calls to this method are left out of builds that do not
		/// define DEBUG, and so is the evaluation of their arguments.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Check(bool condition, string errorText, int lineNumber, IUserContext user)
		{
			//Create the message body
			if( !condition )
			{
				string currentTrace;
				GenerateStackTrace( lineNumber, out currentTrace );

				var logEntry = new StringBuilder();
				logEntry.Append("Assert: ").Append("\r\n")
					.Append( errorText ).Append("\r\n")
					.Append("LogonName:").Append( user.LogonName ).Append("\r\n")
					.Append("Current OUID:").Append("\r\n")
					.Append( currentTrace );
			}

		}

		public static void CheckCondition(bool condition, string errorText, int lineNumber = LineNumber, IUserContext user = null)
		{
			if( !condition )
			{
				string currentTrace;
				GenerateStackTrace( lineNumber, out currentTrace );

				// Nothing is thrown here. The failure is only published, with errorText as the
				// message and no inner exception, and the caller carries on.
				ExceptionManager.Publish(new SystemException(errorText, null));
            }
		}


		private static void GenerateStackTrace( int lineNumber, out string currentTrace )
		{
			currentTrace = String.Empty;
		}
	}
}
