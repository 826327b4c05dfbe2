/*
 * Builds signed query strings by filling one shared parameter dictionary with consumer keys, a
 * GUID nonce, a Unix timestamp and an optional token, then signing it with HMAC-SHA1. Each public
 * Build method takes SyncRoot, rebuilds or reuses Parameters, sets the per-request values, and
 * only then calls ComputeSignature, because the signature covers the Parameters already in place.
 * ComputeSignature hashes a base string made of the method, the normalized URL and the sorted
 * parameters, keyed by the consumer secret and the stored token secret. FormatParameters then
 * renders every entry, signature included, behind a fixed prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OAuthSigning
{
    internal static class OAuthSigner
    {
        /// <summary>
        /// Reference point for GetTimestamp; DateTime subtraction ignores Kind, so UtcNow minus
        /// this value gives seconds since the Unix epoch.
        /// </summary>
        private static readonly DateTime UnixEpoch;

        /// <summary>
        /// Shared by all Build calls and read by BuildSignatureBase and FormatParameters; it is
        /// either rebuilt or kept from the previous call, so values left by one build can carry
        /// into the next.
        /// </summary>
        private static Dictionary<string, string> Parameters;

        /// <summary>
        /// Persists between calls: BuildAuthQuery never sets it, so its HMAC key uses whatever an
        /// earlier build stored, or an empty part after ClearTokenSecret.
        /// </summary>
        private static string TokenSecretValue;

        private static object SyncRoot;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static OAuthSigner()
        {
            UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Created once, so every Build call locks the same object.
            SyncRoot = new object();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetTokenSecret()
        {
            return TokenSecretValue;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetTokenSecret(string tokenSecret)
        {
            TokenSecretValue = tokenSecret;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ClearTokenSecret()
        {
            // With null stored, CreateHmac substitutes an empty string for the token part of the
            // key.
            SetTokenSecret(null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string BuildAuthQuery()
        {
            // SyncRoot is held as in BuildSignedQueryLocked, so the shared Parameters and token
            // secret are never written by two builds at once.
            lock (SyncRoot)
            {
                // When L5G(20) returns true, the dictionary from the previous call is kept and
                // only the nonce, timestamp and signature below are refreshed.
                if (!yb.StringResolver.L5G(20))
                {
                    Parameters = new Dictionary<string, string>
                    {
                        {
                        yb.StringResolver.M50(2572),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2604),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2644),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2670),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2704),
                        yb.StringResolver.M50(2752)
                    },

                        {
                        yb.StringResolver.M50(2774),
                        ""
                    },

                        {
                        yb.StringResolver.M50(1658),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2808),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2840),
                        yb.StringResolver.M50(2870)
                    }
                    };
                    // Two of the nine entries are dropped and two get consumer keys, leaving seven
                    // entries to sign.
                    Parameters.Remove(yb.StringResolver.M50(1658));
                    Parameters.Remove(yb.StringResolver.M50(2808));
                    Parameters[yb.StringResolver.M50(2572)] = CloudClientCloud4Shared.CloudProvider4Shared.RequestTokenConsumerKey;
                    Parameters[yb.StringResolver.M50(2604)] = CloudClientCloud4Shared.CloudProvider4Shared.ConsumerKey;
                }

                Parameters[yb.StringResolver.M50(2644)] = CreateNonce();
                Parameters[yb.StringResolver.M50(2774)] = GetTimestamp();
                // Signs a fixed URL and method from the resolver; this must follow the nonce and
                // timestamp because the signature covers them.
                Parameters[yb.StringResolver.M50(2670)] = ComputeSignature(yb.StringResolver.M50(1352), yb.StringResolver.M50(612));
                return yb.StringResolver.M50(2880) + FormatParameters();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string BuildSignedQuery(string token, string tokenSecret, string url)
        {
            // SyncRoot is held as in BuildSignedQueryLocked, so the shared Parameters and token
            // secret are never written by two builds at once.
            lock (SyncRoot)
            {
                string result;
                // When L5G(24) returns true, the previous dictionary, token secret and nonce are
                // reused, and only the timestamp, token and signature change.
                if (!yb.StringResolver.L5G(24))
                {
                    Parameters = new Dictionary<string, string>
                    {
                        {
                        yb.StringResolver.M50(2572),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2604),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2644),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2670),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2704),
                        yb.StringResolver.M50(2752)
                    },

                        {
                        yb.StringResolver.M50(2774),
                        ""
                    },

                        {
                        yb.StringResolver.M50(1658),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2808),
                        ""
                    },

                        {
                        yb.StringResolver.M50(2840),
                        yb.StringResolver.M50(2870)
                    }
                    };
                    SetTokenSecret(tokenSecret);
                    // Unlike BuildAuthQuery, this keeps the M50(2808) entry with an empty value
                    // and drops the M50(2572) one, so eight entries are signed.
                    Parameters.Remove(yb.StringResolver.M50(2572));
                    Parameters[yb.StringResolver.M50(2604)] = CloudClientCloud4Shared.CloudProvider4Shared.ConsumerKey;
                    // The nonce is made only on a rebuild, so a reused dictionary sends the
                    // previous nonce with a new timestamp.
                    Parameters[yb.StringResolver.M50(2644)] = CreateNonce();
                }

                Parameters[yb.StringResolver.M50(2774)] = GetTimestamp();
                // A null token reaches PercentEncode in FormatParameters, where EscapeDataString
                // throws ArgumentNullException.
                Parameters[yb.StringResolver.M50(1658)] = token;
                Parameters[yb.StringResolver.M50(2670)] = ComputeSignature(yb.StringResolver.M50(2896), yb.StringResolver.M50(612));
                result = yb.StringResolver.M50(2880) + FormatParameters();
                return result;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string BuildSignedQueryLocked(string token, string tokenSecret, string url, string method)
        {
            // Parameters is rebuilt on every call, unlike in the other two builds, so nothing from
            // an earlier call survives except the values set here.
            lock (SyncRoot)
            {
                Parameters = new Dictionary<string, string>
                {
                    {
                    yb.StringResolver.M50(2572),
                    ""
                },

                    {
                    yb.StringResolver.M50(2604),
                    ""
                },

                    {
                    yb.StringResolver.M50(2644),
                    ""
                },

                    {
                    yb.StringResolver.M50(2670),
                    ""
                },

                    {
                    yb.StringResolver.M50(2704),
                    yb.StringResolver.M50(2752)
                },

                    {
                    yb.StringResolver.M50(2774),
                    ""
                },

                    {
                    yb.StringResolver.M50(1658),
                    ""
                },

                    {
                    yb.StringResolver.M50(2808),
                    ""
                },

                    {
                    yb.StringResolver.M50(2840),
                    yb.StringResolver.M50(2870)
                }
                };
                SetTokenSecret(tokenSecret);
                Parameters.Remove(yb.StringResolver.M50(2572));
                // Both the M50(2572) and M50(2808) entries are removed, leaving seven entries.
                Parameters.Remove(yb.StringResolver.M50(2808));
                Parameters[yb.StringResolver.M50(2604)] = CloudClientCloud4Shared.CloudProvider4Shared.ConsumerKey;
                Parameters[yb.StringResolver.M50(2644)] = CreateNonce();
                Parameters[yb.StringResolver.M50(2774)] = GetTimestamp();
                Parameters[yb.StringResolver.M50(1658)] = token;
                // The caller's url and method are signed; the url's own query pairs go into the
                // signature base but not into the returned string.
                Parameters[yb.StringResolver.M50(2670)] = ComputeSignature(url, method);
                return yb.StringResolver.M50(2880) + FormatParameters();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FormatParameters()
        {
            StringBuilder builder = new StringBuilder();
            foreach (var parameter in Parameters)
            {
                // Keys are written as they are and values are percent-encoded; order follows the
                // dictionary's enumeration, not the sorted order used for signing.
                builder.AppendFormat(yb.StringResolver.M50(2980), (object)parameter.Key, (object)PercentEncode(parameter.Value));
            }


            // Trailing spaces are trimmed before trailing commas, so a separator left after the
            // last entry is removed; an empty dictionary gives an empty string.
            return builder.ToString().TrimEnd(new char[] { ' ' }).TrimEnd(new char[] { ',' });
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetTimestamp()
        {
            // Convert.ToInt64 rounds fractional seconds to the nearest whole number and sends
            // halves to the even one: 100.5 becomes 100 and 101.5 becomes 102.
            return Convert.ToInt64((DateTime.UtcNow - UnixEpoch).TotalSeconds).ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string CreateNonce()
        {
            // Default Guid formatting gives 32 hex digits in five hyphen-separated groups, 36
            // characters, new on each call.
            return Guid.NewGuid().ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string ComputeSignature(string url, string method)
        {
            // The base string reads the current Parameters and token secret, so callers must set
            // every other entry first; the signature entry itself is filtered out.
            string value = BuildSignatureBase(url, method);
            HMACSHA1 hMACSHA = CreateHmac();
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            // SHA-1 yields 20 bytes, which Base64 turns into 28 characters ending in one '='.
            return Convert.ToBase64String(hMACSHA.ComputeHash(bytes));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string BuildSignatureBase(string url, string method)
        {
            Uri uri = new Uri(url);
            string text = string.Format(yb.StringResolver.M50(3006), uri.Scheme, uri.Host);
            // The port is added only when it differs from the compared default: 80 with the first
            // scheme and 443 with the second are left out, while 8080 with either scheme is
            // appended after the M50(3054) separator.
            if (uri.Scheme != yb.StringResolver.M50(3028) || uri.Port != 80)
            {
                if (uri.Scheme != yb.StringResolver.M50(3040) || uri.Port != 443)
                {
                    text = string.Concat(text, yb.StringResolver.M50(3054), uri.Port);
                }
            }

            // AbsolutePath excludes the query and fragment; query pairs are signed separately as
            // parameters.
            text += uri.AbsolutePath;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(method).Append('&').Append(PercentEncode(text))
                         .Append('&');
            // The URL's query pairs join the signed parameters; SortedDictionary.Add throws
            // ArgumentException if a query key equals a key already in Parameters.
            Dictionary<string, string> dictionary = ParseQuery(uri.Query);
            // Keys are ordered by the ordinal string comparer. The signature base depends on this
            // order, so the server must order them the same way.
            SortedDictionary<string, string> sortedDictionary = new SortedDictionary<string, string>((IDictionary<string, string>)Parameters, StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> item in dictionary)
            {
                sortedDictionary.Add(item.Key, item.Value);
            }

            StringBuilder stringBuilder2 = new StringBuilder();
            // The signature entry is skipped because its own value cannot be part of what it
            // signs.
            foreach (KeyValuePair<string, string> item2 in sortedDictionary.Where(x => x.Key != yb.StringResolver.M50(2670)))
            {
                string text2 = item2.Value;
                // Only the values of these two keys are encoded here. Other values go in as
                // stored, and query values as Uri.Query already escaped them; the whole joined
                // string is then encoded once more below.
                if (item2.Key == yb.StringResolver.M50(2572) || item2.Key == yb.StringResolver.M50(3060))
                {
                    text2 = PercentEncode(item2.Value);
                }

                stringBuilder2.AppendFormat(yb.StringResolver.M50(3074), (object)item2.Key, (object)text2);
            }

            // TrimEnd removes any '&' after the last pair before the outer encoding, so the base
            // is the method, '&', the encoded URL, '&', then the encoded pairs.
            stringBuilder.Append(PercentEncode(stringBuilder2.ToString().TrimEnd(new char[] { '&' })));
            return stringBuilder.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static HMACSHA1 CreateHmac()
        {
            // The key combines the encoded consumer secret and encoded token secret through the
            // M50(3094) format; a null token secret counts as empty, so the key always has both
            // parts.
            string s = string.Format(yb.StringResolver.M50(3094), PercentEncode(CloudClientCloud4Shared.CloudProvider4Shared.ConsumerSecret), PercentEncode(GetTokenSecret() ?? string.Empty));
            // A new HMACSHA1 is made for each signature, so no keyed state is shared between
            // calls.
            return new HMACSHA1(Encoding.UTF8.GetBytes(s));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string PercentEncode(string value)
        {
            string[] array = new string[5]
            {
                        yb.StringResolver.M50(3112),
                        yb.StringResolver.M50(3118),
                        yb.StringResolver.M50(3124),
                        yb.StringResolver.M50(3130),
                        yb.StringResolver.M50(3136)
            };
            // EscapeDataString throws ArgumentNullException on null, so no caller may pass a null
            // value; it leaves letters, digits, '-', '.', '_' and '~' unescaped.
            StringBuilder stringBuilder = new StringBuilder(Uri.EscapeDataString(value));
            for (int i = 0; i < array.Length; i++)
            {
                // Each whole-string match is replaced by Uri.HexEscape of that entry's first
                // character only, which yields '%' and two uppercase hex digits.
                stringBuilder.Replace(array[i], Uri.HexEscape(array[i][0]));
            }

            return stringBuilder.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Remove(0, 1) drops exactly one character, whatever the length of the M50(474)
            // string.
            if (query.StartsWith(yb.StringResolver.M50(474)))
            {
                query = query.Remove(0, 1);
            }

            // An empty query, with or without the leading marker, yields an empty dictionary.
            if (string.IsNullOrEmpty(query))
            {
                return dictionary;
            }

            string[] array = query.Split(new char[] { '&' });
            for (int i = 0; i < array.Length; i++)
            {
                string text = array[i];
                // Empty pieces from '&&' and pieces starting with the M50(3142) string are
                // skipped; "a=1&&b" gives a with 1 and b with an empty value.
                if (!string.IsNullOrEmpty(text) && !text.StartsWith(yb.StringResolver.M50(3142)))
                {
                    if (text.IndexOf('=') > -1)
                    {
                        string[] array2 = text.Split(new char[] { '=' });
                        // Only the text between the first and second '=' is kept as the value, so
                        // "a=b=c" gives a with b; Dictionary.Add throws ArgumentException on a
                        // repeated key such as "a=1&a=2".
                        dictionary.Add(array2[0], array2[1]);
                    }
                    else
                    {
                        dictionary.Add(text, string.Empty);
                    }
                }
            }

            return dictionary;
        }
    }
}
