using System;
using System.Windows.Forms;
using System.Collections;
using Renci.Common;
using AirExplorer.Roles;
using AirExplorer.Properties;

namespace Renci.Consumers
{
    // MessageModelConsumer provides the image list and mapping for account type icons
    // used by the UI tabs and account selectors.
    internal class MessageModelConsumer
    {
        // Image list of icons for different account types
        private ImageList _InfoSingleton;

        // Mapping from account key to the image index in QueryGetter()
        private Hashtable proxySingleton;

        // Whether initialization has been performed
        private bool m_PolicySingleton;

        private static MessageModelConsumer _SpareInstance;

        // Singleton instance of MessageModelConsumer for app-wide use
        private static MessageModelConsumer m_WorkerSingleton = new MessageModelConsumer();
        [System.Runtime.CompilerServices.SpecialName]
        public ImageList QueryGetter()
        {
            return _InfoSingleton;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void RestartGetter(ImageList init)
        {
            _InfoSingleton = init;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public static MessageModelConsumer LogoutGetter()
        {
            return m_WorkerSingleton;
        }

        // Initialize the image list and dictionary when the class is created.
        public MessageModelConsumer()
        {
            m_PolicySingleton = false;
            RestartGetter(new ImageList());
            proxySingleton = new Hashtable();
        }

        // Initialize common icons (+, local computer, all accounts, category) once,
        // using the given control.
        public void PrepareGetter(Control init)
        {
            // The first call does the setup and later calls are ignored, so the icons at indexes
            // 0–3 are added only once.
            if (m_PolicySingleton) { return; }
            m_PolicySingleton = true;
            // This works on the singleton's list even if it is called on another instance.
            RuleStrategy.InitStatus(m_WorkerSingleton.QueryGetter(), init);
            QueryGetter().ColorDepth = ColorDepth.Depth32Bit;
            // add plus icon
            QueryGetter().Images.Add(RuleStrategy.InsertStatus("plusBlue16x16.png", 16));
            // The fixed indexes 0–3 rely on the order in which the images are added below.
            proxySingleton.Add("+", 0);
            // add local computer icon
            QueryGetter().Images.Add(HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", CloudClient.ThumbSize.Small).ToBitmap());
            proxySingleton.Add("local", 1);
            // add all accounts icon
            QueryGetter().Images.Add(RuleStrategy.InsertStatus("all16x16.png", 16));
            proxySingleton.Add("ALL", 2);
            // add category icon
            QueryGetter().Images.Add(RuleStrategy.InsertStatus("tag16x16.png", 16));
            proxySingleton.Add("CATEGORY", 3);
        }

        // Get image index of an account by name; create and add image if missing.
        public int LoginGetter(String reference)
        {
            // Icons are created lazily per key, and the new index is the last slot of the image
            // list.
            if (!proxySingleton.ContainsKey(reference))
            {
                MappingCode client = PredicateCandidateProperty.PublishConfig().SortConfig().DefineStruct(reference);
                if (client != null)
                {
                    QueryGetter().Images.Add(RuleStrategy.SearchStatus(client, 16));
                    proxySingleton.Add(reference, QueryGetter().Images.Count - 1);
                    return QueryGetter().Images.Count - 1;
                }
                // An unknown key with no matching account gives -1, which callers use as an image
                // index.
                return -1;
            }
            return (int)proxySingleton[reference];
        }

        internal static bool UpdateAdvisableProducer()
        {
            return _SpareInstance == null;
        }
    }
}
