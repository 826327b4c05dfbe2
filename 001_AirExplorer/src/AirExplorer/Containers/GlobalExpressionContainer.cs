/*
 * Provides two helpers for HTTP work. One picks a content type for a file name, with a generic
 * binary fallback. The other decides whether a failed request may be retried and, if so, sleeps
 * before the caller's next attempt.
 */
using AirExplorer.Expressions;
using System;
using System.Net;
using System.Threading;

namespace AirExplorer.Containers
{
    internal class GlobalExpressionContainer
    {
        public static string CheckProperty(string instance)
        {
            // Used whenever SortStatus returns null or an empty string.
            string fallback = "application/octetstream";
            string mime = Renci.Instances.ContainerStrategy.SortStatus(instance);
            if (string.IsNullOrEmpty(mime))
                return fallback;
            return mime;
        }

        internal static void ExcludeProperty(WebException ex, ref int attempt)
        {
            // A 403 is retried only when the converted error reports a rate limit; any other 403
            // is thrown.
            if (ex.Message.Contains("403"))
            {
                Exception error = FieldRule.FlushProperty(ex);
                if (!error.Message.Contains("Rate Limit Exceeded"))
                    throw error;
            }
            else if (!ex.Message.Contains("500") && !ex.Message.Contains("502") && !ex.Message.Contains("503") && !ex.Message.Contains("504")
                && !ex.Message.Contains("429") && ex.Status != WebExceptionStatus.Timeout)
            {
                // Reached for any failure other than 500, 502, 503, 504, 429 or a timeout, which
                // is thrown instead of retried.
                throw FieldRule.FlushProperty(ex);
            }
            // The delay in seconds comes from EnableProperty for this attempt, and the by-ref
            // increment lets the caller's loop count toward its limit.
            Thread.Sleep(FieldRule.EnableProperty(attempt) * 1000);
            attempt++;
        }
    }
}
