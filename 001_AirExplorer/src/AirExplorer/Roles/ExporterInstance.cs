/*
 * Sets one named HTTP header on an HttpWebRequest, sending headers that the plain header
 * collection would reject either to the matching request property or to a non-public add method. A
 * static table maps each listed header name to the request property whose name is the header
 * without hyphens.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;

namespace AirExplorer.Roles
{
    public static class ExporterInstance
    {
        /// <summary>
        /// Range goes through the reflected AddWithoutValidate call, and Connection becomes the
        /// KeepAlive flag. These two tests are case-sensitive, while the table lookup ignores case.
        /// </summary>
        public static void ForgotException(this HttpWebRequest request, string ivk, string dic)
        {
            if (ivk == "Range")
            {
                m_CreatorInstance.Invoke(request.Headers, new object[] { "Range", dic });
            }
            else if (ivk == "Connection")
            {
                request.KeepAlive = dic.ToLower() == "keep-alive";
            }
            else if (m_PageInstance.ContainsKey(ivk))
            {
                PropertyInfo pi = m_PageInstance[ivk];
                // The text is parsed to the property's type, so "12345" for Content-Length becomes
                // Int64 12345; text that cannot be parsed throws.
                if (pi.PropertyType == typeof(DateTime))
                {
                    pi.SetValue(request, DateTime.Parse(dic), null);
                }
                else if (pi.PropertyType == typeof(Boolean))
                {
                    pi.SetValue(request, Boolean.Parse(dic), null);
                }
                else if (pi.PropertyType == typeof(Int64))
                {
                    pi.SetValue(request, Int64.Parse(dic), null);
                }
                else
                {
                    pi.SetValue(request, dic, null);
                }
            }
            else
            {
                // Any name that is not in the table goes straight into the header collection.
                request.Headers[ivk] = dic;
            }
        }

        /// <summary>
        /// Field initializers run before this body, so the name list and the case-insensitive table
        /// already exist here.
        /// </summary>
        static ExporterInstance()
        {
            m_CreatorInstance = typeof(WebHeaderCollection).GetMethod("AddWithoutValidate", BindingFlags.Instance | BindingFlags.NonPublic);
            Type requestType = typeof(HttpWebRequest);
            foreach (string header in valInstance)
            {
                // For example, "If-Modified-Since" looks up IfModifiedSince.
                string propertyName = header.Replace("-", "");
                PropertyInfo property = requestType.GetProperty(propertyName);
                m_PageInstance[header] = property;
            }
        }

        static string[] valInstance = new string[]{
               "Accept","Connection", "Content-Length", "Content-Type", "Date", "Expect",
			"Host",
      "If-Modified-Since", "Keep-Alive", "Proxy-Connection", "Range", "Referer", "Transfer-Encoding",
      "User-Agent"
          };

        static Dictionary<string, PropertyInfo> m_PageInstance = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
        static MethodInfo m_CreatorInstance;
    }
}
