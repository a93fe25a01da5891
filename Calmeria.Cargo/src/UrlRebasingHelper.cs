/*
 * Reduces a URL to an app-relative form without a leading slash. RebaseToAppRelativeUrl first cuts
 * an absolute URL down to its path, query and fragment, and then handles "~/" and "/" prefixes.
 * Only site-root paths pass through StripLeadingUnknownSegments, which drops leading segments
 * until one matches a WebHovedMenyEnum name, using IsKnownMenuSegment. Input that is blank, or
 * becomes empty, yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo
{
    public static class UrlRebasingHelper
    {
        /// <summary>
        /// Built once from the WebHovedMenyEnum member names, and OrdinalIgnoreCase lets a segment
        /// match a member name in any letter case.
        /// </summary>
        private static readonly HashSet<String> KnownWebMenuSegments = new HashSet<string>(Enum.GetNames(typeof(WebHovedMenyEnum)), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Turns a redirect URL into an app-relative one. Absolute URLs are reduced to their path, query and fragment,
        /// and site-root paths have leading path segments stripped up to the first known menu segment.
        /// </summary>
        public static String RebaseToAppRelativeUrl(String url)
        {
            if ( String.IsNullOrWhiteSpace(url)) return null;

            url = url.Trim();

            Uri uriResult;
            if (Uri.TryCreate(url, UriKind.Absolute, out uriResult))
            {
                var segment = uriResult.PathAndQuery;
                if (!String.IsNullOrEmpty(uriResult.Fragment))
                {
                    segment += uriResult.Fragment;
                }
                url = segment.Trim();
            }


            // Already app-root relative: "~/Controller/Action"
            if (url.StartsWith("~/", StringComparison.Ordinal))
            {
                // The segment stripping applies only to site-root paths, not to "~/" ones.
                return url.Substring(2); // "Controller/Action"
            }

            // Site-root path: "/Controller/Action" -> "Controller/Action"
            if (url.StartsWith("/", StringComparison.Ordinal))
            {
                url = url.Substring(1);
                url = StripLeadingUnknownSegments(url);
            }
            // A bare "/" leaves an empty string and so returns null; relative input with neither
            // prefix passes through unchanged.
            if (!String.IsNullOrWhiteSpace(url))
            {
                return url;
            }
            return null;
        }

        private static String StripLeadingUnknownSegments(String url)
        {
            // Cuts at the first '?' or '#' so that only path segments are inspected; the suffix is
            // reattached unchanged at the end.
            var queryOrFragmentStart = url.IndexOfAny(new[] { '?', '#' });
            var routePart = queryOrFragmentStart >= 0 ? url.Substring(0, queryOrFragmentStart) : url;
            var querySuffix = queryOrFragmentStart >= 0 ? url.Substring(queryOrFragmentStart) : String.Empty;

            var segments = routePart.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var firstKnownSegmentIndex = 0;
            // Stops at the first known segment but always keeps at least the last one; for
            // example, "app/X/Y" gives "X/Y" if X is a menu name, and "Y" if no segment matches.
            while (segments.Length - firstKnownSegmentIndex > 1 && !IsKnownMenuSegment(segments[firstKnownSegmentIndex]))
            {
                firstKnownSegmentIndex++;
            }

            // When nothing is dropped, routePart stays as written, including empty segments from
            // "//"; otherwise it is rebuilt from the non-empty segments only.
            if (firstKnownSegmentIndex > 0)
            {
                var trimmedSegments = new String[segments.Length - firstKnownSegmentIndex];
                Array.Copy(segments, firstKnownSegmentIndex, trimmedSegments, 0, trimmedSegments.Length);
                routePart = String.Join("/", trimmedSegments);
            }

            return routePart + querySuffix;
        }

        private static Boolean IsKnownMenuSegment(String segment)
        {
            if (String.IsNullOrWhiteSpace(segment))
            {
                return false;
            }

            return KnownWebMenuSegments.Contains(segment);
        }
    }
}
