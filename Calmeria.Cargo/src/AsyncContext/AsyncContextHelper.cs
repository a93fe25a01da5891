/*
 * Reads the current page type and a unique identifier from async-local storage, each under its own
 * fixed key, and lets tests clear both stores. GetPageTypeFromContextOrFail builds on
 * GetPageTypeFromContext and turns a missing or unsupported page into a ValidationException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.AsyncContext
{
    public static class AsyncContextHelper
    {
        public static WebHovedMenyEnum? GetPageTypeFromContext()
        {
            if (SupportLibrary.SupportLib.AsyncContext<WebHovedMenyEnum>.TryGetData("wintid_page_type", out AsyncLocal<WebHovedMenyEnum> m))
            {
                // A stored value that is not a named member of the enum, such as a number cast to
                // it, is treated as absent and yields null.
                if (Enum.IsDefined(typeof(WebHovedMenyEnum), m.Value))
                {
                    return m.Value;
                }
            }

            return null;
        }

        public static string GetUniqueIdFromContext()
        {
            if (SupportLibrary.SupportLib.AsyncContext<string>.TryGetData("wintid_page_type_unique_id", out AsyncLocal<string> m))
            {
                if (m != null)
                {
                    return m.Value;
                }
            }

            return null;
        }

        public static void ClearAllForTests()
        {
            //Need to make sure no contaminations happens in tests
            SupportLibrary.SupportLib.AsyncContext<string>.ClearForTests();
            //Need to make sure no contaminations happens in tests
            SupportLibrary.SupportLib.AsyncContext<WebHovedMenyEnum>.ClearForTests();
        }

        public static WebHovedMenyEnum GetPageTypeFromContextOrFail(List<WebHovedMenyEnum> supportedPages = null)
        {
            var pageType = GetPageTypeFromContext();
            if (pageType == null)
            {
                throw new ValidationException("The page type doesnt exist - its required to determine what you are doing");
            }

            // A null list accepts every defined page type. Otherwise the page must appear in the
            // list, so an empty list rejects all pages.
            if (supportedPages == null || supportedPages.Contains(pageType.Value))
            {
                return pageType.Value;
            }

            throw new ValidationException("This page is not supported");
        }
    }
}
