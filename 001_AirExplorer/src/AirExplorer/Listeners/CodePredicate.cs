/*
 * Walks a tree of AccountTokenList nodes breadth-first, refreshing nodes on thread-pool workers
 * with a fixed upper limit on how many run at once. MapServer puts the root in a shared queue,
 * starts FlushServer, then polls every 300 ms until the queue is empty and no worker is active, or
 * until the caller's flag asks it to stop. FlushServer hands nodes whose PatchMap is true to
 * AddServer and expands the rest in place. Each AddServer worker refreshes its node with retries,
 * enqueues the node's children and calls FlushServer again, so the work keeps moving. ListServer
 * decides which children are left out of the queue.
 */
using AirExplorer.Licensing;
using AirExplorer.Lists;
using AirExplorer.Properties;
using Renci.Consumers;
using Renci.Instances;
using System;
using System.Collections.Generic;
using System.Threading;

namespace AirExplorer.Listeners
{
    /// <summary>
    /// Recursive directory scanner
    /// </summary>
    class CodePredicate
    {
        #region Private Vars
        /// <summary>
        /// Highest number of refresh workers FlushServer lets run at once, set from the constructor
        /// argument.
        /// </summary>
        private int _TemplatePredicate;
        /// <summary>
        /// Count of refresh workers in flight, changed only through Interlocked; MapServer keeps
        /// polling while it is above zero.
        /// </summary>
        private int m_SystemPredicate;
        /// <summary>
        /// Set once the caller's flag is seen; workers then stop enqueuing children and do not call
        /// FlushServer again.
        /// </summary>
        private bool requestPredicate = false;
        /// <summary>
        /// Queue of nodes still to visit, shared by MapServer, FlushServer and the workers, and
        /// also the lock object they use.
        /// </summary>
        private Queue<AccountTokenList> _ClientPredicate;
        /// <summary>
        /// Raised by FlushServer together with m_ThreadPredicate, the string of the last node
        /// dequeued; MapServer copies that string into its cont argument and lowers the flag.
        /// </summary>
        private bool m_ImporterPredicate = false;
        private string m_ThreadPredicate;
        private PropertyUtilsInstance _AlgoPredicate;
        /// <summary>
        /// String of the root node; ListServer cuts its length from the front of each child's
        /// string.
        /// </summary>
        private string _FieldPredicate;
        #endregion

        /// <summary>
        /// ScanDir default constructor
        /// </summary>
        public CodePredicate(int ident_size)
        {
            this._TemplatePredicate = ident_size;
        }

        /// <summary>
        /// Obtains the group's files and folders list
        /// </summary>
        /// <param name="ident">The root group</param>
        /// <param name="cont"></param>
        /// <param name="field"></param>
        /// <param name="connection2"></param>
        /// <returns></returns>
        public bool MapServer(AccountTokenList ident, ref string cont, ref bool field, PropertyUtilsInstance connection2 = null)
        {
            this._AlgoPredicate = connection2;
            this._FieldPredicate = ident.OrderBatchCreator();

            // Reset on each call so one instance can run more than one scan in turn.
            this.requestPredicate = false;
            this.m_SystemPredicate = 0;

            this._ClientPredicate = new Queue<AccountTokenList>();
            this._ClientPredicate.Enqueue(ident);

            // Read before FlushServer so the loop is entered at least once; workers that
            // FlushServer starts keep it going through m_SystemPredicate.
            int queueCountCopy = this._ClientPredicate.Count;

            this.FlushServer();

            // Ends only when the queue is empty and no worker is running, for example it keeps
            // waiting while one worker is still active even though the queue is empty.
            while ((queueCountCopy > 0) || (this.m_SystemPredicate > 0))
            {
                lock (this._ClientPredicate)
                {
                    queueCountCopy = this._ClientPredicate.Count;
                }

                // field refers to the caller's variable, so setting it to true ends the wait on
                // the next pass and tells workers to stop adding children.
                if (field)
                {
                    requestPredicate = true;
                }

                if (requestPredicate)
                {
                    break;
                }

                // The string is copied out at most once per 300 ms pass, so values set in between
                // can be skipped.
                if (m_ImporterPredicate)
                {
                    cont = m_ThreadPredicate;
                    m_ImporterPredicate = false;
                }

                Thread.Sleep(300);
            }
            // True means the scan was stopped through field; false means the queue drained and
            // every worker finished.
            if (requestPredicate)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Flush the queue
        /// </summary>
        private void FlushServer()
        {
            lock (this._ClientPredicate)
            {
                // Dequeues until the worker limit is reached or the queue is empty; with a limit
                // of 4 and 2 workers running, at most 2 more refreshes start, and nodes expanded
                // in place do not count toward the limit.
                while (this.m_SystemPredicate < this._TemplatePredicate)
                {
                    if (this._ClientPredicate.Count > 0)
                    {
                        var accountTokenList = this._ClientPredicate.Dequeue();

                        m_ThreadPredicate = accountTokenList.OrderBatchCreator();
                        m_ImporterPredicate = true;

                        // Nodes whose PatchMap is true are refreshed on a worker; the others have
                        // their children read at once through DestroyMap.
                        if (accountTokenList.PatchMap())
                        {
                            this.AddServer(accountTokenList);
                        }
                        else
                        {
                            var accountTokenLists = accountTokenList.DestroyMap();

                            foreach (AccountTokenList folderList in accountTokenLists)
                            {
                                // When ListServer returns true, the child and everything below it
                                // are left out of the scan.
                                if (!this.ListServer(folderList))
                                {
                                    lock (this._ClientPredicate)
                                    {
                                        this._ClientPredicate.Enqueue(folderList);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Scan the folder and gets the folders list
        /// </summary>
        /// <param name="res"></param>
        private void AddServer(AccountTokenList res)
        {
            // Counted before the work item is queued, so MapServer never sees zero while this node
            // is pending.
            Interlocked.Increment(ref this.m_SystemPredicate);

            ThreadPool.QueueUserWorkItem(x =>
            {
                ServerModelConsumer refreshResult = (ServerModelConsumer)false;
                // Retry count is read from settings under "MaxRetries", with 6 passed as the
                // second argument.
                int maxRetries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("MaxRetries", 6);
                for (int retry = 1; (bool)refreshResult == false && retry <= maxRetries; retry++)
                {
                    refreshResult = res.Refresh();
                    if ((bool)refreshResult == false)
                    {
                        // When PostMock is true, retrying stops at once without waiting.
                        if (refreshResult.PostMock())
                        {
                            break;
                        }
                        // Waits 300 × 3^retry ms, capped at 45000: 900, 2700, 8100 and 24300 ms,
                        // then 45000 for retries 5 and 6.
                        Thread.Sleep((int)Math.Min(Math.Pow(3, retry) * 300, 45000));
                    }
                }

                if ((bool)refreshResult == false)
                {
                    // After the last failed retry the node is only logged, and its children are
                    // not scanned.
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Error refreshing folder " + res.Name);
                }
                else
                {
                    PredicateCandidateProperty.PublishConfig().DeleteConfig().PublishProducer();

                    if (this.requestPredicate == false)
                    {
                        var accountTokenLists = res.DestroyMap();

                        foreach (AccountTokenList folderList in accountTokenLists)
                        {
                            if (!this.ListServer(folderList))
                            {
                                lock (this._ClientPredicate)
                                {
                                    this._ClientPredicate.Enqueue(folderList);
                                }
                            }
                        }
                    }
                    else
                    {
                        Interlocked.Decrement(ref this.m_SystemPredicate);
                        return;
                    }
                }

                // Decremented before FlushServer runs, so this worker's slot is free for the next
                // dequeue.
                Interlocked.Decrement(ref this.m_SystemPredicate);

                // Each finished worker calls FlushServer again; after MapServer's first call, this
                // is the only way new workers start.
                if (this.requestPredicate == false)
                {
                    this.FlushServer();
                }
            });
        }

        /// <summary>
        /// Returns true to drop a child. It checks only when a settings object was passed and
        /// FilterWhileComparing or SyncOnlyRoot is set: the child's string, minus the root's
        /// length, goes to PrepareMessage, so root "abc" and child "abc/x" give "/x". Otherwise
        /// every child is kept.
        /// </summary>
        private bool ListServer(AccountTokenList key)
        {
            if (_AlgoPredicate != null && (_AlgoPredicate.FilterWhileComparing || _AlgoPredicate.SyncOnlyRoot))
            {
                string key2 = key.OrderBatchCreator().Remove(0, _FieldPredicate.Length);
                return _AlgoPredicate.PrepareMessage(key2, out _);
            }
            return false;
        }
    }
}
