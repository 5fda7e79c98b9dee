/*
 * Turns an exception into text: by default only its message, otherwise a tagged multi-line report
 * of type, message, source, stack trace and help link.
 */
using System;

namespace LibraryException
{
    public static class StaticException
    {
       public static string BuilderExceptionMessage(Exception ex, bool onlymsg = true)
        {
           string response = string.Empty;

           if (onlymsg) return ex.Message;

            // Each tag gets its own line, and a null property leaves its tag empty.
            response += "[Type]" + ex.GetType().Name + Environment.NewLine;
            response += "[Message]" + ex.Message + Environment.NewLine;
            response += "[Source]" + ex.Source + Environment.NewLine;
            response += "[StackTrace]" + ex.StackTrace + Environment.NewLine;
            response += "[HelpLink]" + ex.HelpLink + Environment.NewLine;

            return response;
        }
    }
}
