/*
 * Authorization failure whose message appends the throwing caller's file path, member name and
 * line number, which the compiler fills in through the caller-info attributes.
 */
using System;
using System.Runtime.CompilerServices;

namespace Lantedor.Mobile.Core.UserAuthorization
{
    public class UserNotAuthorizedException : Exception
    {
        public UserNotAuthorizedException(string message,
                                          [CallerFilePath] string filePath = "",
                                          [CallerMemberName] string memberName = "",
                                          [CallerLineNumber] int lineNumber = -1)
            : base($"User is not authorized: {message}. {Environment.NewLine} {filePath}::{memberName}::{lineNumber}") { }
    }
}
