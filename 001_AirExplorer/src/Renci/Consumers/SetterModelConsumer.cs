/*
 * Builds a de-duplicated queue of QueueUtilsInstance items from endpoint pairs and picks the next
 * one to run. ResolveWriter sends each incoming item to CollectWriter or RemoveWriter. Both assign
 * the endpoint pair a group number through CheckWriter and keep one entry per duplicate key in
 * m_ParamCollection, alongside the list itself. CountWriter later walks the list in order and
 * returns the first queued item whose group is neither at the concurrency limit nor dispatched
 * moments ago, then stamps that group's time in m_MapperCollection.
 */
using System.Collections.Generic;
using CloudClient;
using Renci.Common;
using Renci.Instances;

namespace Renci.Consumers
{
    class SetterModelConsumer : List<QueueUtilsInstance>
    {
        /// <summary>
        /// Maps the duplicate key from ExcludeWriter to the entry already in the list.
        /// </summary>
        Dictionary<string, QueueUtilsInstance> m_ParamCollection = new Dictionary<string, QueueUtilsInstance>();
        /// <summary>
        /// Maps a group number to the account tokens of every AccountTokenList endpoint placed in
        /// that group; being sorted, it is iterated in ascending group order.
        /// </summary>
        SortedDictionary<int, HashSet<AirExplorer.Items.SerializerPredicate>> m_ProcessorCollection = new SortedDictionary<int, HashSet<AirExplorer.Items.SerializerPredicate>>();
        /// <summary>
        /// Caches a group number for each WriteWriter endpoint-pair key.
        /// </summary>
        Dictionary<string, int> descriptorCollection = new Dictionary<string, int>();
        /// <summary>
        /// Maps a group number to the UtcNow ticks of its last dispatch from CountWriter; the value
        /// is 0 for a group never dispatched.
        /// </summary>
        Dictionary<int, long> m_MapperCollection = new Dictionary<int, long>();

        AirExplorer.Services.QueueMethod helperCollection;

        public SetterModelConsumer(AirExplorer.Services.QueueMethod ident)
        {
            helperCollection = ident;
        }
        /// <summary>
        /// True once CheckWriter has run for any pair, even if that item was then dropped for an
        /// empty name or as a duplicate.
        /// </summary>
        public bool RevertWriter()
        {
            return descriptorCollection.Count > 0;
        }
        /// <summary>
        /// The key depends on argument order: (x, y) and (y, x) give different strings and so
        /// separate cache entries.
        /// </summary>
        private string WriteWriter(AirExplorer.Serialization.ExceptionDispatcherSerializer config, AirExplorer.Serialization.ExceptionDispatcherSerializer visitor)
        {
            return config.GetHashCode().ToString() + visitor.GetHashCode().ToString();
        }
        /// <summary>
        /// Returns the cached group for a known pair. Otherwise the pair joins the first group, in
        /// ascending order, that already holds either endpoint's account token, and both tokens are
        /// added to it. Failing that, a new group one past the highest is created. For example,
        /// with groups 0 and 1 and no shared token, the loop leaves seq at 2; with no groups seq
        /// stays 0. Pairs with no AccountTokenList endpoint never match, so each new such pair gets
        /// its own group with an empty token set.
        /// </summary>
        private int CheckWriter(AirExplorer.Serialization.ExceptionDispatcherSerializer asset, AirExplorer.Serialization.ExceptionDispatcherSerializer second)
        {

            string key = WriteWriter(asset, second);
            if (descriptorCollection.ContainsKey(key))
            {
                return descriptorCollection[key];
            }

            int seq = 0;
            foreach (KeyValuePair<int, HashSet<AirExplorer.Items.SerializerPredicate>> a in m_ProcessorCollection)
            {
                seq = a.Key + 1;


                if (((asset) is AirExplorer.Lists.AccountTokenList && a.Value.Contains(((asset) as AirExplorer.Lists.AccountTokenList).SetupMap().RevertMap())) ||
                    ((second) is AirExplorer.Lists.AccountTokenList && a.Value.Contains(((second) as AirExplorer.Lists.AccountTokenList).SetupMap().RevertMap())))
                {
                    if ((asset) is AirExplorer.Lists.AccountTokenList)
                    {
                        a.Value.Add(((asset) as AirExplorer.Lists.AccountTokenList).SetupMap().RevertMap());
                    }
                    if ((second) is AirExplorer.Lists.AccountTokenList)
                    {
                        a.Value.Add(((second) as AirExplorer.Lists.AccountTokenList).SetupMap().RevertMap());
                    }
                    descriptorCollection.Add(key, a.Key);
                    return a.Key;
                }
            }

            HashSet<AirExplorer.Items.SerializerPredicate> tokens = new HashSet<AirExplorer.Items.SerializerPredicate>();
            if ((asset) is AirExplorer.Lists.AccountTokenList)
            {
                tokens.Add(((asset) as AirExplorer.Lists.AccountTokenList).SetupMap().RevertMap());
            }
            if ((second) is AirExplorer.Lists.AccountTokenList)
            {
                tokens.Add(((second) as AirExplorer.Lists.AccountTokenList).SetupMap().RevertMap());
            }
            m_ProcessorCollection[seq] = tokens;
            descriptorCollection.Add(key, seq);
            // Starting at 0 ticks means the new group passes CountWriter's recent-dispatch check
            // at once.
            m_MapperCollection.Add(seq, 0);
            return seq;
        }
        /// <summary>
        /// Both CollectWriter and RemoveWriter look entries up by this key, so an item arriving
        /// from either side maps to one list entry.
        /// </summary>
        private string ExcludeWriter(QueueUtilsInstance key)
        {
            // The duplicate key combines the endpoint pair with the name, lower-cased when
            // StartWriter is true, and then passes it through NormalizeFormC, so names that differ
            // only in case or normalisation give the same key.
            return (WriteWriter(key.CreateWriter(), key.CalcWriter()) + (key.StartWriter() ? key.UpdateWriter().ToLower() : key.UpdateWriter())).NormalizeFormC();
        }
        private void CollectWriter(AirExplorer.Serialization.ExceptionDispatcherSerializer param, AirExplorer.Serialization.ExceptionDispatcherSerializer col, AirExplorer.Serialization.ExceptionDispatcherSerializer consumer)
        {
            QueueUtilsInstance final = new QueueUtilsInstance(param, true, col, consumer, helperCollection, CheckWriter(col, consumer));
            // Items whose name is empty are dropped without logging.
            if (final.UpdateWriter().Length > 0)
            {
                string key = ExcludeWriter(final);
                if (!m_ParamCollection.ContainsKey(key))
                {

                    this.Add(final);
                    m_ParamCollection.Add(ExcludeWriter(final), final);
                    return;
                }

                string shortMessage = "The file " + final.UpdateWriter() + " is duplicated after UTF8 normalization";
                AirExplorer.Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Normal, "The file " + final.UpdateWriter() + " is duplicated after UTF8 normalization");


                // A duplicate is logged and reported to helperCollection as a (path, message)
                // pair. The path is the CreateWriter endpoint's OrderBatchCreator prefix plus the
                // name, with slashes turned into backslashes for IssuerCollection endpoints.
                string tag = final.UpdateWriter();
                if ((final.CreateWriter() is AirExplorer.Serialization.IssuerCollection))
                {
                    tag = tag.Replace('/', '\\');
                }
                tag = final.CreateWriter().OrderBatchCreator() + tag;




                helperCollection.VisitManager().Add(new KeyValuePair<string, string>(tag, shortMessage));
            }
        }
        private void RemoveWriter(AirExplorer.Serialization.ExceptionDispatcherSerializer i, AirExplorer.Serialization.ExceptionDispatcherSerializer col, AirExplorer.Serialization.ExceptionDispatcherSerializer consumer)
        {
            // Unlike CollectWriter, a matching key is not reported as a duplicate: the new
            // endpoint and col are handed to the existing entry through InstantiateWriter, and no
            // second entry is added.
            QueueUtilsInstance t = new QueueUtilsInstance(i, false, col, consumer, helperCollection, CheckWriter(consumer, col));

            QueueUtilsInstance orig;
            if (!m_ParamCollection.TryGetValue(ExcludeWriter(t), out orig))
            {
                if (t.UpdateWriter().Length > 0)
                {
                    this.Add(t);
                    m_ParamCollection.Add(ExcludeWriter(t), t);
                }
                return;
            }

            orig.InstantiateWriter(i, col);
        }
        public void ResolveWriter(AirExplorer.Serialization.ExceptionDispatcherSerializer reference, AirExplorer.Serialization.ExceptionDispatcherSerializer cont, bool isconsumer, AirExplorer.Serialization.ExceptionDispatcherSerializer t2)
        {
            if (isconsumer)
            {
                CollectWriter(reference, cont, t2);
            }
            else
            {
                RemoveWriter(reference, cont, t2);
            }
        }

        /// <summary>
        /// key maps a group number to a count, which is compared with the SimultaneousUploads limit
        /// (5 is passed as the fallback argument). A group is busy when its count reaches the limit
        /// or when it was dispatched less than 2,200,000 ticks (0.22 seconds) ago. On return,
        /// second is true when every group is busy or when queued items exist only in busy groups.
        /// c is true when any queued item was seen or when the early all-busy exit is taken.
        /// </summary>
        public QueueUtilsInstance CountWriter(Dictionary<int, int> key, out bool second, out bool c)
        {
            c = true;

            int limit = AirExplorer.Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SimultaneousUploads", 5);
            HashSet<int> def = new HashSet<int>();
            foreach (KeyValuePair<int, int> row in key)
            {
                if (row.Value >= limit)
                {
                    def.Add(row.Key);
                }
            }
            foreach (KeyValuePair<int, long> Row in m_MapperCollection)
            {
                System.DateTime utcNow = System.DateTime.UtcNow;
                if (utcNow.Ticks - Row.Value < 2200000)
                {
                    def.Add(Row.Key);
                }
            }

            // This exit compares counts only. For example, two groups both dispatched within the
            // last 0.22 seconds give def.Count 2, so the method returns null with second true.
            if (def.Count >= m_ProcessorCollection.Count)
            {
                second = true;
                return null;
            }
            second = false;

            bool queuedFound = false;

            c = false;
            foreach (QueueUtilsInstance consumer in this)
            {
                if (consumer.State == TaskState.Queued)
                {
                    c = true;
                    // Queued items for which ForgotWriter returns true are skipped but still set
                    // c.
                    if (!consumer.ForgotWriter())
                    {
                        queuedFound = true;
                        if (def.Count == 0 ||
                            !def.Contains(consumer.AwakeWriter()))
                        {
                            // Stamping the group here stops a call within the next 0.22 seconds
                            // from picking another item of the same group.
                            m_MapperCollection[consumer.AwakeWriter()] = System.DateTime.UtcNow.Ticks;
                            return consumer;
                        }
                    }
                }
            }
            if (queuedFound)
            {
                second = true;
            }
            return null;
        }
    }
}
