/*
 * Compares and synchronizes two roots, a left and a right item, each of which may be a cloud
 * folder or a local folder. A scan walks each tree and adds every folder and file to one shared
 * map keyed by '/'-separated path strings. Cloud listings run as thread-pool work items, at most
 * eight at a time, while local folders are walked on the calling thread. After the scan, the
 * compare rules decide each entry's action, from which the pending count and upload bytes are
 * derived. Starting a sync launches a dedicated thread that runs queued entries within an upload
 * limit, retries errored ones, and tracks completion through state-change callbacks, while a
 * shared cancel flag stops scans, the queue loop and running operations.
 */
namespace SyncTasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using CloudClient.Model;
    using DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA;
    using ZALRIZO;

    internal class MIDBGLHOPJADPCCHANPCJLFJHJCLCHBKIOEE
    {
        /// <summary>
        /// Roots of the comparison; ScanSide only walks an ICloudFolder or the local folder type,
        /// so a root of any other type adds nothing to the map.
        /// </summary>
        private IFileSystemItem _leftItem;
        private IFileSystemItem _rightItem;
        /// <summary>
        /// Computed once in the constructor from the matching root by a static helper on the map's
        /// entry type.
        /// </summary>
        private string _leftBasePath;
        private string _rightBasePath;
        /// <summary>
        /// Current rules, set to a fresh default object by the constructor and by
        /// CMJAMPIAHKGJIGFJHOFPAAMNMAJAGIFPEPLG and replaced by
        /// IFKFFOOJNFBGDCFBHHMIKMHEEBDPOKHBABII; it is the rules object actually applied when
        /// entries are re-evaluated.
        /// </summary>
        private KFKENDCJIIOPFPOCMAOIPDLOOELJNMDCGADL _compareRules;
        /// <summary>
        /// Set by IOBBCPDPCBKNNBDKIHGDMNMEEBNCEGNOPFFB and cleared when a sync starts or on reset;
        /// polled by scan workers, ScanSide and the sync loop.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Entries whose operations have been started; null until the first sync starts, and
        /// guarded by locking on the list itself.
        /// </summary>
        private List<PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA> _activeItems;
        /// <summary>
        /// Incremented before each refresh is queued and decremented when its work item finishes,
        /// so ScanSide can wait for it to reach zero.
        /// </summary>
        private int _runningListings;//Number of threads being used to traverse tree
        /// <summary>
        /// Entries found by the scan; replaced wholesale by BBNNDBJMFAGEJGDGOFGJEHCIPDLEKLOIMCHK
        /// and by the reset method, and locked by cloud scan workers while they add to it.
        /// </summary>
        public PPFBBOBNFBIIEJGJBBAOJLMFKNFGCPMIOPHJ MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM;

        /// <summary>
        /// Progress state: pending count and total bytes come from
        /// AHBEECEHFGPDMBANGAOFLOFLIEKMLKNFHNFJ, while completed count and bytes are raised by the
        /// state-change callbacks during a sync.
        /// </summary>
        private bool _isSyncing;
        private Int64 _totalBytes;
        private int _pendingCount;
        private int _completedCount;
        private Int64 _completedBytes;

        public bool OAIIJJJLKNPNJCCGGKIKEFHHBAINNGPHPJEP()
        {
            return _isSyncing;
        }
        private void SetSyncing(bool value)
        {
            _isSyncing = value;
        }
        public Int64 FHMEIDMAPJNLGGGKAFNBHAEPDMDEABIKIICL()
        {
            return _totalBytes;
        }
        private void SetTotalBytes(Int64 value)
        {
            _totalBytes = value;
        }
        public int ECOGPEJBELAEIKPFMMKANBCCHBFMKELEAOHP()
        {
            return _pendingCount;
        }
        private void SetPendingCount(int value)
        {
            _pendingCount = value;
        }
        public int FEJLHMCMCHPBGFCHGPOJGELANHAFPLIOFJEK()
        {
            return _completedCount;
        }
        private void SetCompletedCount(int value)
        {
            _completedCount = value;
        }
        public Int64 DGOIPIDHDDDJPPMGCGKMBKHEFHHPJHMOACBL()
        {
            return _completedBytes;
        }
        private void SetCompletedBytes(Int64 value)
        {
            _completedBytes = value;
        }

        //Event fired when done with syncqueue
        public event KCPKOIJMBLAPAEMOHOLNNPFPJKPFELFLCGCN PGNCOECCEAJJFIEGJIKFBMHFLHPMODBONJMC;

        //Updated
        public event KCPKOIJMBLAPAEMOHOLNNPFPJKPFELFLCGCN PDGADHOAPOOHADBENDKJIJAIHCHKLLNHKJPM;

        /// <summary>
        /// Starts with an empty map and default rules; nothing is scanned until
        /// BBNNDBJMFAGEJGDGOFGJEHCIPDLEKLOIMCHK is called.
        /// </summary>
        public MIDBGLHOPJADPCCHANPCJLFJHJCLCHBKIOEE(IFileSystemItem leftItem, IFileSystemItem rightItem)
        {
            _leftItem = leftItem;
            _rightItem = rightItem;
            _leftBasePath = PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA.KBADGGBNKCACPPHNDMAFDDLFAOPLHIALFGEP(leftItem);
            _rightBasePath = PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA.KBADGGBNKCACPPHNDMAFDDLFAOPLHIALFGEP(rightItem);
            MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM = new PPFBBOBNFBIIEJGJBBAOJLMFKNFGCPMIOPHJ();
            _compareRules = new NCFFGGICFKIPFAJGBBEGNIPPDIBPIJGHDMCI();
            _cancelled = false;
            this.SetSyncing(false);
        }

        /// <summary>
        /// Builds a description under the given name holding both roots' full paths, a provider and
        /// account name for each side, and the current rules.
        /// </summary>
        public FEAMDGOPDGEEEOAEHABFGJPENGPBGJDDABIL CKAPAPNJALLOANBMDJECNIFFBLDNLNKPHFFN(string name)
        {
            FEAMDGOPDGEEEOAEHABFGJPENGPBGJDDABIL result = new FEAMDGOPDGEEEOAEHABFGJPENGPBGJDDABIL(name);
            result.IJAGKEGNNLJLOJGLGFAMEPHMCNHIPMGIHAFG = this._leftItem.FullPath;
            result.CJNGLHFAFLMMCGCJJBLDJHCOHINPFHPHEEAI = this._rightItem.FullPath;
            // A local root gets the literal "Local" as both provider and account name; any other
            // root is looked up as a cloud item in the account registry.
            if (this._leftItem is FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)
            {
                result.IKLBBHBJFMACJGJGKHBOBEGKEEOHCCPLDLAG = "Local";
                result.EKODDOLHLNJCHNIOKOEGIBONEOHEKBOMHDCN = "Local";
            }
            else
            {
                LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL leftAccount = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().GDLBHPDIHOHCMCBEKDGBCLFGIJHFBBNBLDBE(this._leftItem as ICloudItem);
                result.IKLBBHBJFMACJGJGKHBOBEGKEEOHCCPLDLAG = leftAccount.Account.Provider;
                result.EKODDOLHLNJCHNIOKOEGIBONEOHEKBOMHDCN = leftAccount.Account.Name;
            }
            if (this._rightItem is FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)
            {
                result.NBLBNNOHDBJOOEJOAFHBLAOOBPPGPGOFAFML = "Local";
                result.HCBPGEEHGFMIKHFGGLNAOFFMGHNPCIBFKMFI = "Local";
            }
            else
            {
                LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL rightAccount = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().GDLBHPDIHOHCMCBEKDGBCLFGIJHFBBNBLDBE(this._rightItem as ICloudItem);
                result.NBLBNNOHDBJOOEJOAFHBLAOOBPPGPGOFAFML = rightAccount.Account.Provider;
                result.HCBPGEEHGFMIKHFGGLNAOFFMGHNPCIBFKMFI = rightAccount.Account.Name;
            }
            result.HDFANBCHEJAJOEOKEKFHIPBPBELCMAMPFCJP = this._compareRules;
            return result;
        }

        /// <summary>
        /// Returns true only when a scan stopped because of cancellation; in that case the right
        /// side may not have been scanned and the counts are left unchanged.
        /// </summary>
        public bool BBNNDBJMFAGEJGDGOFGJEHCIPDLEKLOIMCHK()
        {
            this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM = new PPFBBOBNFBIIEJGJBBAOJLMFKNFGCPMIOPHJ();
            if (this.ScanSide(true))
            {
                return true;
            }
            if (this.ScanSide(false))
            {
                return true;
            }
            // Passing the rules makes every entry re-evaluate its action before the pending count
            // and byte total are rebuilt.
            this.AHBEECEHFGPDMBANGAOFLOFLIEKMLKNFHNFJ(this._compareRules);
            return false;
        }
        /// <summary>
        /// The flag is set first so scan and queue loops stop picking up work, then each active
        /// operation for which LIDHKEJHBAIEFLKLLDCGJAFIOMGNIDAACOFP returns true is cancelled.
        /// </summary>
        public void IOBBCPDPCBKNNBDKIHGDMNMEEBNCEGNOPFFB()
        {
            this._cancelled = true;
            if (this.OAIIJJJLKNPNJCCGGKIKEFHHBAINNGPHPJEP())
            {
                PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA[] items;
                lock (this._activeItems)
                {
                    // Cancelling works on a snapshot taken under the lock, so items removed from
                    // the list by state-change callbacks cannot disturb the loop.
                    items = this._activeItems.ToArray();
                }
                foreach (PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA item in items)
                {
                    if ((item.PKMPLIFAICPPEKNBJPPEOMGPLMNMPMPHADMK() != null) && item.PKMPLIFAICPPEKNBJPPEOMGPLMNMPMPHADMK().LIDHKEJHBAIEFLKLLDCGJAFIOMGNIDAACOFP())
                    {
                        item.PKMPLIFAICPPEKNBJPPEOMGPLMNMPMPHADMK().Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the rules first, because the re-evaluation below reads the field rather than its
        /// argument.
        /// </summary>
        public void IFKFFOOJNFBGDCFBHHMIKMHEEBDPOKHBABII(KFKENDCJIIOPFPOCMAOIPDLOOELJNMDCGADL rules)
        {
            this._compareRules = rules;
            this.AHBEECEHFGPDMBANGAOFLOFLIEKMLKNFHNFJ(rules);
        }

        /// <summary>
        /// One pass over the map: pending counts every entry whose action is not Identical, and
        /// total bytes sums sizes only for UploadLeft and UploadRight. For example, entries
        /// Identical, UploadLeft of 100 bytes and DeleteRight give pending 2 and total 100.
        /// </summary>
        public void AHBEECEHFGPDMBANGAOFLOFLIEKMLKNFHNFJ(KFKENDCJIIOPFPOCMAOIPDLOOELJNMDCGADL rules = null)
        {
            int num = 0;
            Int64 num2 = 0L;
            foreach (KeyValuePair<string, PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA> keyValue in this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM)
            {
                // The argument only decides whether entries are re-evaluated; the evaluation
                // always uses the stored _compareRules, and with the default null the existing
                // actions are just counted.
                if (rules != null)
                {
                    keyValue.Value.JLMAFOBHHIAMCDHIENPLFKGECHIOAKCKMGFM(this._compareRules);
                }
                if (keyValue.Value.SyncActionValue != ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.Identical)
                {
                    num++;
                }
                if (keyValue.Value.SyncActionValue == ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.UploadLeft || keyValue.Value.SyncActionValue == ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.UploadRight)
                {
                    num2 += keyValue.Value.PKCENAEPIIDLGAIKHIBOPDHLKMBPDIFNOAPB();
                }
            }
            this.SetTotalBytes(num2);
            this.SetPendingCount(num);
        }

        public KFKENDCJIIOPFPOCMAOIPDLOOELJNMDCGADL DIDKGPKHAHGGPAIBGJFFHHGKJCKMNOHJLPOG()
        {
            return this._compareRules;
        }

        /// <summary>
        /// The counter is raised before queuing and, when called from ProcessPendingFolders, while
        /// the pending lock is held, so the dispatch loop and ScanSide's poll count the slot as
        /// taken before the work item runs.
        /// </summary>
        private void QueueFolderRefresh(ICloudFolder cloudFolder, IFileSystemItem itembase, bool isLeft, Stack<ICloudFolder> pending)
        {
            Interlocked.Increment(ref _runningListings);

            ThreadPool.QueueUserWorkItem(new WaitCallback(x =>
            {

                bool result = false;
                // Up to "MaxRetries" refresh attempts (default 6); after failed attempt n the
                // worker sleeps 300·3^n ms, so 900, 2700, 8100, 24300, 72900 and 218700 ms, about
                // 327.6 seconds in total when all six attempts fail.
                int MAXRETRIES = IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.NANJJOOPABHOIPNOEKJEMHNEDOLNHMAKBDHK("MaxRetries", 6);
                int retry = 1;
                while (!result)
                {
                    if (retry > MAXRETRIES)
                        break;
                    if (!(result = cloudFolder.Refresh()))
                    {
                        Thread.Sleep((int)Math.Pow(3, (double)retry) * 300);
                    }
                    retry++;
                }

                // A folder whose refresh never succeeds is skipped along with everything under it;
                // nothing of it enters the map.
                if (result)
                {
                    // On cancellation the worker leaves without calling ProcessPendingFolders, so
                    // no further listings start from this branch.
                    if (_cancelled)
                    {
                        Interlocked.Decrement(ref _runningListings);
                        return;
                    }
                    lock (MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM)
                    {
                        MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM.ABEEBPOBDKKJBHBHPMENCFAHEIEEGCANKHNF(cloudFolder, itembase, isLeft);
                    }
                    foreach (ICloudFile cloudFile in cloudFolder.Files)
                    {
                        lock (MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM)
                        {
                            MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM.ABEEBPOBDKKJBHBHPMENCFAHEIEEGCANKHNF(cloudFile, itembase, isLeft);
                        }
                    }
                    // Subfolders are pushed before the counter is decremented, so ScanSide never
                    // sees an empty stack and zero running listings while children are still
                    // waiting.
                    foreach (ICloudFolder subdir in cloudFolder.SubDirectories)
                    {
                        lock (pending)
                        {
                            pending.Push(subdir);
                        }
                    }
                }
                Interlocked.Decrement(ref _runningListings);
                // Each finished work item dispatches more folders itself; ScanSide calls
                // ProcessPendingFolders only once, so this chain is what carries the traversal
                // through the tree.
                ProcessPendingFolders(itembase, isLeft, pending);

            }), null);
        }

        /// <summary>
        /// Holds the pending lock for the whole dispatch, so only one thread pops at a time; the
        /// nested locks below re-enter on the same thread. Because pending is a stack, the walk
        /// goes depth-first.
        /// </summary>
        private void ProcessPendingFolders(IFileSystemItem itembase, bool isLeft, Stack<ICloudFolder> pending)
        {
            //Get Files And Folder Listings, Doing 8 requests at a time max
            lock (pending)
            {
                // Folders that already have file listings are added inline without raising the
                // counter, so a tree that is fully listed is drained in this one loop.
                while (_runningListings < 8)
                {
                    if (pending.Count <= 0)
                    {
                        break;
                    }
                    ICloudFolder cloudFolder = pending.Pop();

                    if (cloudFolder.Files != null)
                    {
                        //This file system item never needed refreshing
                        lock (this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM)
                        {
                            this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM.ABEEBPOBDKKJBHBHPMENCFAHEIEEGCANKHNF(cloudFolder, itembase, isLeft);
                        }
                        foreach (ICloudFile cloudFile in cloudFolder.Files)
                        {
                            lock (this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM)
                            {
                                this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM.ABEEBPOBDKKJBHBHPMENCFAHEIEEGCANKHNF(cloudFile, itembase, isLeft);
                            }
                        }
                        foreach (ICloudFolder subdir in cloudFolder.SubDirectories)
                        {
                            lock (pending)
                            {
                                pending.Push(subdir);
                            }
                        }
                    }
                    else
                    {
                        QueueFolderRefresh(cloudFolder, itembase, isLeft, pending);
                    }
                }
            }
        }
        /// <summary>
        /// Walks one root into the map and returns true only if cancellation interrupted the walk.
        /// A cloud root is listed by the thread pool while this thread polls; a local root is
        /// walked here directly.
        /// </summary>
        private bool ScanSide(bool isLeft)
        {
            IFileSystemItem itembase = isLeft ? this._leftItem : this._rightItem;
            if (itembase is ICloudFolder)
            {
                Stack<ICloudFolder> stack = new Stack<ICloudFolder>();
                ICloudFolder cloudFolder = itembase as ICloudFolder;
                stack.Push(cloudFolder);
                // Reset before dispatch because the counter is shared by the left and right scans,
                // which run one after the other.
                this._runningListings = 0;
                this.ProcessPendingFolders(itembase, isLeft, stack);
                int num = stack.Count;
                // Polls every 300 ms until the stack is empty and no listing is running, checking
                // the cancel flag on each pass.
                while (num > 0 || this._runningListings > 0)
                {
                    lock (stack)
                    {
                        num = stack.Count;
                    }
                    if (this._cancelled)
                    {
                        return true;
                    }
                    Thread.Sleep(300);
                }
            }
            else
            {
                // This walk runs on the calling thread, so it adds to the map without taking the
                // map lock; each folder, the root included, is added before its files and
                // subfolders.
                if (itembase is FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)
                {
                    Stack<FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE> localStack = new Stack<FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE>();
                    FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE localFolder = itembase as FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE;
                    localStack.Push(localFolder);
                    while (localStack.Count > 0)
                    {
                        localFolder = localStack.Pop();
                        this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM.ABEEBPOBDKKJBHBHPMENCFAHEIEEGCANKHNF(localFolder, itembase, isLeft);
                        if (this._cancelled)
                        {
                            return true;
                        }
                        foreach (OEJJFODACPAHPBDOJLNOPGKNGPFPKDICCLKI localFile in localFolder.KJBNFMNHCDDGOMBIMINAINDOMLKOFBCBFHBE())
                        {
                            this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM.ABEEBPOBDKKJBHBHPMENCFAHEIEEGCANKHNF(localFile, itembase, isLeft);
                        }
                        foreach (FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE subfolder in localFolder.EGCINCMOHBFODDBIMBOFELNBPOFPNBDECEHN())
                        {
                            localStack.Push(subfolder);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resets progress and cancellation, marks the sync as running, and returns at once while a
        /// new thread runs the queue loop.
        /// </summary>
        public void OKEIBMEIFAEGDHOEGPPOIJIKLGEKJAKHDMLD()
        {
            this._cancelled = false;
            this.SetCompletedCount(0);
            this.SetCompletedBytes(0L);
            if (this._activeItems != null)
            {
                this._activeItems.Clear();
            }
            this.SetSyncing(true);
            this._activeItems = new List<PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA>();
            Thread thread = new Thread(new ThreadStart(this.EOAIPIPJONHFCMLIKNEAPMHAMDJKMDHDLKEP));
            thread.Start();
        }

        /// <summary>
        /// Each pass starts at most one item while fewer than "SimultaneousUploads" items (default
        /// 5) are Running or GettingLink. The loop ends when no Queued entry remains and the active
        /// list is empty, or when cancelled.
        /// </summary>
        public void EOAIPIPJONHFCMLIKNEAPMHAMDJKMDHDLKEP()
        {
            while (!_cancelled)
            {
                bool doSleep = true;

                //Check if Syncque has count under Max Simultaneous Uploads

                int Running = 0;
                lock (_activeItems)
                {
                    Running = (from x in _activeItems where (x.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running || x.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink) select x).Count<PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA>();
                }
                if (Running < IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.NANJJOOPABHOIPNOEKJEMHNEDOLNHMAKBDHK("SimultaneousUploads", 5))
                {
                    //Take one item that is in the queued state
                    PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA syncItem = (from x in this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM.Values where (x.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued) select x).FirstOrDefault<PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA>();
                    // With nothing queued, the first errored active item is retried while its
                    // operation's Retries is below "Retries" (default 6); after that it is dropped
                    // from the active list without being counted as completed.
                    if (syncItem == null)
                    {
                        lock (_activeItems)
                        {
                            syncItem = (from x in _activeItems where (x.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error) select x).FirstOrDefault<PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA>();
                        }
                        if (syncItem != null)
                        {
                            //This Item is queued for re-try
                            int MAXRETRIES = IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.NANJJOOPABHOIPNOEKJEMHNEDOLNHMAKBDHK("Retries", 6);
                            if (syncItem.PKMPLIFAICPPEKNBJPPEOMGPLMNMPMPHADMK().Retries < MAXRETRIES)
                            {
                                // If setting State raises the event, the handler added first hears
                                // that change and detaches one copy of itself; the remove-then-add
                                // that follows leaves exactly one copy attached either way for the
                                // retried run.
                                syncItem.JPFJMKJHAEBAIMGEHOOCKDFMOLFOCLMCPFEA += new APLJCIPBMMKCLGHNCLDCJLBDDJIBDJOLBPHO(this.OnSyncItemStateChanged);
                                syncItem.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running;
                                syncItem.JPFJMKJHAEBAIMGEHOOCKDFMOLFOCLMCPFEA -= new APLJCIPBMMKCLGHNCLDCJLBDDJIBDJOLBPHO(this.OnSyncItemStateChanged);
                                syncItem.JPFJMKJHAEBAIMGEHOOCKDFMOLFOCLMCPFEA += new APLJCIPBMMKCLGHNCLDCJLBDDJIBDJOLBPHO(this.OnSyncItemStateChanged);
                                syncItem.PKMPLIFAICPPEKNBJPPEOMGPLMNMPMPHADMK().EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI();
                                continue;//Don't thread sleep...there may be more items to sync
                            }
                            else
                            {
                                lock (this._activeItems)
                                {
                                    this._activeItems.Remove(syncItem);
                                }
                                syncItem = null;
                            }
                        }
                        // Reached only when nothing is queued and no retry was started; an empty
                        // active list then means all work has ended.
                        if (this._activeItems.Count == 0)
                        {
                            break;
                        }
                    }
                    if (syncItem != null)
                    {
                        // The operation is built from both roots and stored on the item before it
                        // runs; a second handler is added after the Running assignment, so if that
                        // assignment raises the event, the first copy detaches itself and one
                        // remains.
                        syncItem.JPFJMKJHAEBAIMGEHOOCKDFMOLFOCLMCPFEA += new APLJCIPBMMKCLGHNCLDCJLBDDJIBDJOLBPHO(this.OnSyncItemStateChanged);
                        MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB operation = syncItem.ABBLBFIDMIKLBEMNNIHEHEGFALMHPEPHOMOG(this._leftItem, this._rightItem);
                        syncItem.KKOHEFBJHIEPNACMDHOJFGHHEEFDHPCEFBPB(operation);
                        if (operation != null)
                        {
                            lock (_activeItems)
                            {
                                _activeItems.Add(syncItem);
                            }
                            syncItem.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running;
                            syncItem.JPFJMKJHAEBAIMGEHOOCKDFMOLFOCLMCPFEA += new APLJCIPBMMKCLGHNCLDCJLBDDJIBDJOLBPHO(this.OnSyncItemStateChanged);
                            operation.EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI();
                        }
                        else
                        {
                            // No operation was produced, so the loop goes straight to its next
                            // pass without sleeping.
                            doSleep = false;
                        }
                    }
                }
                if (doSleep)
                {
                    Thread.Sleep(333);
                }
            }
            this.SetSyncing(false);
            // The done event is raised only when the queue drained, not when the loop stopped
            // through cancellation.
            if (PGNCOECCEAJJFIEGJIKFBMHFLHPMODBONJMC != null && !_cancelled)
            {
                PGNCOECCEAJJFIEGJIKFBMHFLHPMODBONJMC(this);
            }
        }

        /// <summary>
        /// On Completed, the operation is handed to its KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ
        /// object, the item's size and one count are added, and the item leaves the active list.
        /// Any state change detaches one copy of this handler and raises the update event.
        /// </summary>
        private void OnSyncItemStateChanged(PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA syncItem)
        {
            if (syncItem.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed)
            {
                if (syncItem.PKMPLIFAICPPEKNBJPPEOMGPLMNMPMPHADMK() != null)
                {
                    syncItem.PKMPLIFAICPPEKNBJPPEOMGPLMNMPMPHADMK().KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().DPALIOHFJOOBIADEELBMHFEFGDKNAMNEFKEN(syncItem.PKMPLIFAICPPEKNBJPPEOMGPLMNMPMPHADMK());
                }
                this.SetCompletedBytes(this.DGOIPIDHDDDJPPMGCGKMBKHEFHHPJHMOACBL() + syncItem.PKCENAEPIIDLGAIKHIBOPDHLKMBPDIFNOAPB());
                this.SetCompletedCount(this.FEJLHMCMCHPBGFCHGPOJGELANHAFPLIOFJEK() + 1);
                lock (this._activeItems)
                {
                    this._activeItems.Remove(syncItem);
                }
                if (syncItem.SyncActionValue == ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.DeleteLeft || syncItem.SyncActionValue == ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.DeleteRight)
                {
                    CompleteChildDeletes(syncItem);
                }
            }
            syncItem.JPFJMKJHAEBAIMGEHOOCKDFMOLFOCLMCPFEA -= new APLJCIPBMMKCLGHNCLDCJLBDDJIBDJOLBPHO(this.OnSyncItemStateChanged);
            if (this.PDGADHOAPOOHADBENDKJIJAIHCHKLLNHKJPM != null)
            {
                this.PDGADHOAPOOHADBENDKJIJAIHCHKLLNHKJPM(this);
            }
        }

        /// <summary>
        /// Marks every entry under a completed delete with the same action as Completed, so the
        /// sync loop, which only picks Queued entries, never runs them. For a deleted "a", "a/b"
        /// and "a/b/c.txt" are marked but "ab" is not; their bytes are not added.
        /// </summary>
        private void CompleteChildDeletes(PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA syncItem)
        {
            if (syncItem.SyncActionValue != ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.DeleteLeft && syncItem.SyncActionValue != ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.DeleteRight)
            {
                return;
            }
            var relativePath = syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL();
            foreach (var keyval in this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM.Where(pair => pair.Key.StartsWith(relativePath + "/") && pair.Value.SyncActionValue == syncItem.SyncActionValue))
            {
                keyval.Value.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed;
                this.SetCompletedCount(this.FEJLHMCMCHPBGFCHGPOJGELANHAFPLIOFJEK() + 1);
                if (this.PDGADHOAPOOHADBENDKJIJAIHCHKLLNHKJPM != null)
                {
                    this.PDGADHOAPOOHADBENDKJIJAIHCHKLLNHKJPM(this);
                }
            }
        }

        /// <summary>
        /// Copies the item's action to the item itself and to every key under its path.
        /// </summary>
        internal void PCOPDNJCIBJNCNILENJPJGBGFOCELNBBHDHI(PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA syncItem)
        {
            // The "/" after the prefix keeps siblings with a longer name out: for "docs" it
            // matches "docs" and "docs/x.txt" but not "docs2".
            var relativePath = syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL();
            foreach (var keyval in this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM.Where(pair => pair.Key == relativePath || pair.Key.StartsWith(relativePath + "/")))
            {
                keyval.Value.SyncActionValue = syncItem.SyncActionValue;
            }
        }

        /// <summary>
        /// Spreads an upload action up through every ancestor, since each parent gets the same
        /// action and is then processed again. For "a/b/c.txt" with UploadLeft it sets "a/b" and
        /// then "a"; "a" has no '/', so LastIndexOf returns -1, Math.Max makes it 0, the key is
        /// empty and the walk stops.
        /// </summary>
        internal void FGICMMNMOFFBNANJEIIMADJOJDOLDEAGGPAJ(PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA syncItem)
        {
            if (syncItem.SyncActionValue == ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.UploadLeft || syncItem.SyncActionValue == ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.UploadRight)
            {
                string key = syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL().Substring(0, Math.Max(0, syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL().LastIndexOf('/')));
                if (key.Length > 0)
                {
                    PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA parentItem = this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM[key];
                    if (parentItem != null)
                    {
                        parentItem.SyncActionValue = syncItem.SyncActionValue;
                        this.FGICMMNMOFFBNANJEIIMADJOJDOLDEAGGPAJ(parentItem);
                    }
                }
            }
        }

        /// <summary>
        /// Refused with false while a sync runs. Otherwise it fully refreshes cloud roots, empties
        /// the map and restores default rules; the map stays empty until
        /// BBNNDBJMFAGEJGDGOFGJEHCIPDLEKLOIMCHK scans again.
        /// </summary>
        internal bool CMJAMPIAHKGJIGFJHOFPAAMNMAJAGIFPEPLG()
        {
            if (this.OAIIJJJLKNPNJCCGGKIKEFHHBAINNGPHPJEP())
            {
                return false;
            }
            if (this._leftItem is ICloudFolder)
            {
                (this._leftItem as ICloudFolder).FullRefresh();
            }
            if (this._rightItem is ICloudFolder)
            {
                (this._rightItem as ICloudFolder).FullRefresh();
            }
            this.MDGFNHCNBIMLFLEANHDKEHECMNGCKIHOLOEM = new PPFBBOBNFBIIEJGJBBAOJLMFKNFGCPMIOPHJ();
            this._compareRules = new NCFFGGICFKIPFAJGBBEGNIPPDIBPIJGHDMCI();
            this._cancelled = false;
            return true;
        }
    }
}
