/*
 * Turns an exception into a message for the user, translating application exceptions through
 * resource strings and flattening aggregates. A shared filter set suppresses messages that were
 * already returned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Calmeria.Resources;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;


namespace Calmeria.Service
{
  public class ErrorUtility
  {
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ErrorUtility));
    private static readonly IUserMessageFormatter UserMsgFormatter = new NamedParamUserMessageFormatter();

    /// <summary>
    /// A null filter is replaced by a fresh set, so duplicates are only suppressed across calls
    /// that pass the same set.
    /// </summary>
    public static string GetUserMessage(Exception exception, HashSet<string> messageFilter = null)
    {
      Log.TraceEntry(new object[] { exception, messageFilter });

      if (messageFilter == null)
      {
        messageFilter = new HashSet<string>();
      }

      string output = null;
      var exc = exception as WinTidApplicationException;

      if (exc != null)//If ta fra start, med oppsett av returnering av oversatt melding
      {
        try
        {
          // Any failure in lookup or formatting is caught and leaves output null, so the generic
          // fallback below applies.
          string msg = exc.ResourceName != null ? WinTid.ResourceManager.GetString(exc.ResourceName) : exc.LocalizedMessage;
          output = UserMsgFormatter.Format(msg, exc.ParamDictionary);
        }
        catch (Exception e) //Fikk ikke hentet ressurs melding
        {
          Log.TraceCatch("Resource string with a key '" + exc.ResourceName + "' was not found.", e);
        }
      }
      else if (exception is AggregateException)
      {
        var aggregateException = exception as AggregateException;
        var builder = new StringBuilder();

        // Inner messages are resolved recursively with the same filter, so a message repeated by
        // two inner exceptions appears once; each kept line ends with a newline.
        foreach (var innerException in aggregateException.InnerExceptions)
        {
          var innerMessage = GetUserMessage(innerException, messageFilter);
          if (!string.IsNullOrWhiteSpace(innerMessage))
          {
            builder.AppendLine(innerMessage);
          }
        }

        output = builder.ToString();
      }

      if (output == null)
      {
        output = !string.IsNullOrEmpty(exception.Message) ? exception.Message : WinTid.Mobil_Generell_FailHeader;
      }

      // A message already in the filter becomes an empty string. An aggregate whose inner messages
      // were all filtered also yields empty, not the fallback.
      if (!messageFilter.Contains(output))
      {
        messageFilter.Add(output);
      }
      else
      {
        output = "";
      }


      Log.TraceExit(output);
      return output;
    }
  }
}
