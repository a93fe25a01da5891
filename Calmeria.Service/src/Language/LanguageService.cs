/*
 * Returns a map from string keys to UserLanguageSettings for a list of manager ids, read through
 * one LanguageSqlDb held by the service. The public method forwards with a null transaction. When
 * no transaction is supplied, the internal method owns the one it gets, aborting it on failure and
 * finalizing it in finally.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Language;
using Calmeria.DataAccess.Language;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Language;

public class LanguageService : AbstractService
{
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (LanguageService));
    /// <summary>
    /// One data access instance per service object, reused by every call.
    /// </summary>
    private readonly LanguageSqlDb _languageSqlDb = new();

    public Dictionary<string, UserLanguageSettings> ListLanguageMapForManagersInListOrAll(List<string> managerIds)
    {
        return ListLanguageMapForManagersInListOrAll(managerIds, null);
    }

    internal Dictionary<string, UserLanguageSettings> ListLanguageMapForManagersInListOrAll(List<string> managerIds, ITransactionHelper transaction)
    {
        Log.TraceEntry(managerIds, transaction);
        var t = DataHelper.GetTransactionObject(transaction);
        try
        {
            // The result is traced and returned inside try. The finally block still runs after the
            // return value is computed, so an owned transaction is finalized on success too.
            var settings = _languageSqlDb.ListLanguageMapForManagersInListOrAll(managerIds, t);
            Log.TraceExit(settings);
            return settings;
        }
        catch (System.Exception e)
        {
            Log.TraceCatch(e);
            if (transaction == null)
            {
                t.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                t.FinalizeTransaction();
            }
        }
    }
}
