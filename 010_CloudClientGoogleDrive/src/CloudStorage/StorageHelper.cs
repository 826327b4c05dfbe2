/*
 * Picks a content-type string for a file and decides whether a failed web request should be
 * retried. GetMimeType compares the lowercased extension against a fixed list of AppStrings.oCQ
 * values, then falls back to the Windows registry, then to a default. RetryOnWebException either
 * sleeps and increments the caller's attempt counter, or throws, so a caller can loop on it while
 * reusing the same ref counter.
 */
using CloudClientGoogleDrive;
using KS;
using Microsoft.Win32;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CloudStorage
{
    internal class StorageHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMimeType(string fileName)
        {
            // When AppStrings.oWz(60) is true, all lookup is skipped and oCQ(1430) is returned.
            if (!AppStrings.oWz(60))
            {
                // This default holds unless the registry supplies an accepted value.
                string mimeType = AppStrings.oCQ(10022);
                // Lowercasing makes the comparisons below case-insensitive.
                string extension = Path.GetExtension(fileName).ToLower();
                // The checks run in order and the first match returns.
                if (extension == AppStrings.oCQ(10072))
                {
                    return AppStrings.oCQ(10084);
                }
                if (extension == AppStrings.oCQ(10120))
                {
                    return AppStrings.oCQ(10132);
                }
                if (extension == AppStrings.oCQ(10156))
                {
                    return AppStrings.oCQ(10170);
                }
                if (extension == AppStrings.oCQ(10194))
                {
                    return AppStrings.oCQ(10206);
                }
                if (extension == AppStrings.oCQ(10228))
                {
                    return AppStrings.oCQ(10240);
                }
                if (extension == AppStrings.oCQ(10264))
                {
                    return AppStrings.oCQ(10276);
                }
                if (extension == AppStrings.oCQ(1576))
                {
                    return AppStrings.oCQ(1430);
                }
                if (extension == AppStrings.oCQ(1724))
                {
                    return AppStrings.oCQ(1590);
                }
                if (extension == AppStrings.oCQ(10316))
                {
                    return AppStrings.oCQ(10328);
                }
                // OpenSubKey yields null for an unknown extension, which the null check below
                // covers.
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension);
                if (key != null && key.GetValue(AppStrings.oCQ(10380)) != null)
                {
                    mimeType = key.GetValue(AppStrings.oCQ(10380)).ToString();
                    // A registry value that lacks oCQ(800) is discarded in favour of the default.
                    if (!mimeType.Contains(AppStrings.oCQ(800)))
                    {
                        mimeType = AppStrings.oCQ(10022);
                    }
                }
                return mimeType;
            }
            return AppStrings.oCQ(1430);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RetryOnWebException(WebException exception, ref int attempt)
        {
            // Message checks run before the status check, so a timeout whose message matches is
            // handled by an earlier branch.
            if (exception.Message.Contains(AppStrings.oCQ(7132)))
            {
                // Only this branch converts before deciding, and it throws the converted exception
                // unless its message contains oCQ(7142).
                System.Exception apiException = CloudProviderGoogleDrive.ToApiException(exception);
                if (apiException.Message.Contains(AppStrings.oCQ(7142)))
                {
                    // The delay is in seconds, so it is multiplied by 1000 for milliseconds. This
                    // blocks the calling thread.
                    Thread.Sleep(CloudProviderGoogleDrive.GetRetryDelaySeconds(attempt) * 1000);
                    // The counter is raised after sleeping, so the next failure uses the next
                    // attempt's delay.
                    attempt++;
                }
                else
                {
                    throw apiException;
                }
            }
            else if (exception.Message.Contains(AppStrings.oCQ(7184)))
            {
                Thread.Sleep(CloudProviderGoogleDrive.GetRetryDelaySeconds(attempt) * 1000);
                attempt++;
            }
            else if (exception.Message.Contains(AppStrings.oCQ(7194)))
            {
                Thread.Sleep(CloudProviderGoogleDrive.GetRetryDelaySeconds(attempt) * 1000);
                attempt++;
            }
            else if (exception.Status == WebExceptionStatus.Timeout)
            {
                Thread.Sleep(CloudProviderGoogleDrive.GetRetryDelaySeconds(attempt) * 1000);
                attempt++;
            }
            else
            {
                // Any unmatched failure ends retrying by throwing the converted exception.
                throw CloudProviderGoogleDrive.ToApiException(exception);
            }
        }
    }
}
