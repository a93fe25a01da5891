/*
 * Packs an error message and an optional error code, built either from an exception or from two
 * given strings.
 */
using System;

namespace Calmeria.Cargo.Shared
{
    public class ErrorResultWithCode
    {
        public string Message { get; set; }
        public string Code { get; set; }

        public ErrorResultWithCode(Exception ex, string userInfo = null)
        {
            // A non-null userInfo replaces the exception text as Message.
            Message = userInfo ?? ex.Message;
            // Only a ValidationException supplies a code; any other exception leaves Code null.
            Code = ex is SupportLibrary.Exceptions.ValidationException ? ((SupportLibrary.Exceptions.ValidationException)ex).ErrorCode : null;
        }

        public ErrorResultWithCode(string message, string code)
        {
            Message = message;
            Code = code;
        }
    }
}
