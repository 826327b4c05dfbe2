/*
 * Represents one local file, built from a FileInfo that supplies its full path, name and length.
 * Rename moves it within its own directory. Hashes are computed on first request and kept per hash
 * kind for later calls.
 */
using CloudClient.Misc;
using CloudClient.Model;
using AirExplorer.Initializer;
using AirExplorer.Utils;
using Amazon.S3;
using Amazon;
using Amazon.S3.Model;
using System.Windows;
using AirExplorer.Expressions;
using AirExplorer.Items;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using AirExplorer.Roles;
using System.Collections.Generic;
using System.IO;
using AirExplorer.Services;
using AirExplorer.Annotations;
using AirExplorer.Serialization;

namespace Renci.Schemes
{
    internal class InfoObserverSchema : IssuerCollection, TokenBaseRole
    {
        /// <summary>
        /// Hash cache holding at most one entry per HashEnum kind, filled by LogoutBatchCreator.
        /// </summary>
        private List<SetterPredicate> m_TaskCollection;
        public InfoObserverSchema(InitializerAttributeService param, FileInfo second) : base(param)
        {
            connectionCollection = second.FullName;
            Name = second.Name;
            Size = second.Length;
            CheckMock(FileInfoExtensions.CustomizeStub(second));
            RemoveMock(FileInfoExtensions.ValidateStub(second));
            m_TaskCollection = new List<SetterPredicate>();
        }
        internal override bool Rename(string p)
        {
            try
            {
                // The target stays in the file's current directory. Any exception, such as an
                // existing target name, returns false and leaves the path and Name untouched.
                FileInfo tf = new FileInfo(OrderBatchCreator());
                string fullpath = Path.Combine(tf.Directory.FullName, p);
                tf.MoveTo(fullpath);
                connectionCollection = fullpath;
                Name = p;
                return true;
            }
            catch
            {
                return false;
            }
        }
        public virtual SetterPredicate LogoutBatchCreator(HashEnum ident)
        {
            // A cached entry for the kind is returned first. Otherwise the matching
            // DescriptorUtilsInstance function hashes the file at connectionCollection and the
            // result is cached. A kind outside these four returns null and caches nothing, so it
            // is retried on every call.
            SetterPredicate g = m_TaskCollection.Find(h => h.m_ProducerPredicate == ident);
            if (g != null)
            {
                return g;
            }
            if (ident == HashEnum.MD5)
            {
                g = new SetterPredicate(ident, DescriptorUtilsInstance.VerifyException(connectionCollection));
                m_TaskCollection.Add(g);
            }
            else if (ident == HashEnum.SHA1)
            {
                g = new SetterPredicate(ident, DescriptorUtilsInstance.DestroyException(connectionCollection));
                m_TaskCollection.Add(g);
            }
            else if (ident == HashEnum.SHA256)
            {
                g = new SetterPredicate(ident, DescriptorUtilsInstance.DisableException(connectionCollection));
                m_TaskCollection.Add(g);
            }
            else if (ident == HashEnum.SHADROPBOX)
            {
                g = new SetterPredicate(ident, DescriptorUtilsInstance.SetException(connectionCollection));
                m_TaskCollection.Add(g);
            }
            return g;
        }
    }
}
