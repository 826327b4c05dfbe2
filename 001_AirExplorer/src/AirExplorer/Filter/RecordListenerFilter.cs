/*
 * Caches hash strings of files by path and hash kind, so repeated requests for an unchanged file
 * skip rehashing. ReflectException is the only entry point. It returns a cached value while the
 * file's last write time equals the time stored with the entry, and it drops the whole entry when
 * the time differs. Otherwise it computes the hash and stores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CloudClient.Model;
using Renci.Consumers;
using Renci.Instances;

namespace AirExplorer.Filter
{
    class RecordListenerFilter
    {

        #region CacheData

        /// <summary>
        /// One cache entry per path: the write time seen when the entry was created, plus one
        /// stored result per hash kind.
        /// </summary>
        internal class DefinitionParam
        {
            public readonly DateTime _RoleParam;
            public readonly string m_RecordParam;
            public readonly Dictionary<HashEnum, SetterPredicate> m_BridgeParam;
            /// <summary>
            /// Adds or replaces the result for the value's hash kind; the entry's write time is
            /// left as it was.
            /// </summary>
            public void RevertPublisher(SetterPredicate v)
            {
                m_BridgeParam[v.m_ProducerPredicate] = v;
            }

            public DefinitionParam(string reference, DateTime b, SetterPredicate dic)
            {
                m_RecordParam = reference;
                _RoleParam = b;
                m_BridgeParam = new Dictionary<HashEnum, SetterPredicate>();
                m_BridgeParam.Add(dic.m_ProducerPredicate, dic);
            }
        }

        #endregion

        private Dictionary<string, DefinitionParam> cache;

        public RecordListenerFilter()
        {
            cache = new Dictionary<string, DefinitionParam>();
        }

        public string ReflectException(string v, HashEnum b)
        {
            var fileInfo = new FileInfo(v);
            if (cache.ContainsKey(v))
            {
                if (fileInfo.LastWriteTime == cache[v]._RoleParam)
                {
                    if (cache[v].m_BridgeParam.ContainsKey(b))
                    {
                        return cache[v].m_BridgeParam[b].Value;
                    }
                }
                else
                {
                    // A changed write time invalidates every hash kind for the path, so the entry
                    // is rebuilt below with the new time.
                    cache.Remove(v);
                }
            }

            SetterPredicate setterPredicate = null;
            // MD5 and SHA256 each go to their own helper on DescriptorUtilsInstance.
            if (b == HashEnum.MD5)
            {
                setterPredicate = new SetterPredicate(b, DescriptorUtilsInstance.VerifyException(v));
            }
            else if (b == HashEnum.SHA256)
            {
                setterPredicate = new SetterPredicate(b, DescriptorUtilsInstance.DestroyException(v));
            }

            if (setterPredicate != null)
            {
                // Reached when the write time matched but this hash kind was not stored yet, so
                // the new kind joins the existing entry and keeps its old time.
                if (cache.ContainsKey(v))
                {
                    cache[v].RevertPublisher(setterPredicate);
                    return setterPredicate.Value;
                }

                var entry = new DefinitionParam(v, fileInfo.LastWriteTime, setterPredicate);
                cache.Add(v, entry);
                return setterPredicate.Value;
            }

            return setterPredicate.Value;
        }
    }
}
