/*
 * Wraps a server hash request in a blocking call and in a Begin/End asynchronous pair built on
 * delegate BeginInvoke. SearchContainer stores each started delegate in a locked static dictionary
 * keyed by its IAsyncResult. UpdateContainer removes that entry and then calls EndInvoke, so each
 * IAsyncResult can be ended only once.
 */
using System;
using System.Collections.Generic;

namespace AirExplorer.Dictionaries
{
    public static class ReaderInterceptor
    {
        private delegate string ResolverAttributeService(string path);
        public static string InsertContainer(this Renci.Consumers.FilterModelConsumer v, string caller)
        {
            // The caller's path goes into the XSHA512 command; if the reply's RestartBatchInfo
            // flag is false, the reply is thrown wrapped in AdapterClassStruct, otherwise
            // RevertBatchReader supplies the returned string.
            var computeResult = v.Execute("XSHA512 {0}", caller);
            if (!computeResult.RestartBatchInfo)
                throw new AirExplorer.Structs.AdapterClassStruct(computeResult);

            return computeResult.RevertBatchReader();
        }

        private static Dictionary<IAsyncResult, ResolverAttributeService> m_ConfigInterceptor = new Dictionary<IAsyncResult, ResolverAttributeService>();
        public static IAsyncResult SearchContainer(this Renci.Consumers.FilterModelConsumer item, string ivk, AsyncCallback temp, object param2)
        {
            var d = new ResolverAttributeService(item.InsertContainer);
            var result = d.BeginInvoke(ivk, temp, param2);
            lock (m_ConfigInterceptor)
            {
                m_ConfigInterceptor.Add(result, d);
            }
            return result;
        }

        public static string UpdateContainer(IAsyncResult asset)
        {
            ResolverAttributeService d = null;
            lock (m_ConfigInterceptor)
            {
                // An unknown or already-ended IAsyncResult is rejected here, before EndInvoke, so
                // a second call cannot reach the delegate.
                if (!m_ConfigInterceptor.ContainsKey(asset))
                    throw new InvalidOperationException("The specified IAsyncResult was not found in the collection.");
                d = m_ConfigInterceptor[asset];
                m_ConfigInterceptor.Remove(asset);
            }

            return d.EndInvoke(asset);
        }
    }

}
