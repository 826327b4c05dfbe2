/*
 * Runs one upload of a local file into a cloud folder as a queued task that can be started,
 * paused, resumed, cancelled, restarted and saved to XML. A task is built either from a folder and
 * path or from a saved XML node, and both constructors leave it Queued, or Completed when restored
 * that way. Starting asks for a password if needed, sets GettingLink and hands the rest to a
 * thread-pool worker. The worker resolves the folder, applies the conflict decision, opens the
 * file (wrapped when ciphered) and starts an uploader whose events then drive progress and the
 * final state. State is read and written from the worker, the uploader's events and the control
 * methods; Pause sets Paused before cancelling the uploader so the completion handler can tell a
 * pause from a cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Threading;
using CloudClient;
using CloudClient.Model;
using CloudClient.Export;

namespace ZALRIZO
{
    class CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM : MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB
    {
        private IUploader uploader = null;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first progress event always passes the 300 ms
        /// throttle.
        /// </summary>
        private DateTime lastProgressUpdate;
        /// <summary>
        /// Set only when Cancel stops a live uploader; the error handler reads it to turn a later
        /// error on a Queued task into Cancelled.
        /// </summary>
        private bool cancelRequested = false;
        private ICloudFolder destinationFolder = null;
        private UploadConflictResolver conflictResolver = null;
        private bool deleteSourceOnComplete = false;
        private bool ciphered = false;
        private string password = null;
        private string uploadFileName = null;
        /// <summary>
        /// Owned by the task: it is the file stream or the cipher wrapper around it, and it is
        /// closed by the completion handler or the error handler.
        /// </summary>
        private Stream uploadStream = null;
        private DateTime creationTime;
        private DateTime lastWriteTime;
        /// <summary>
        /// Text taken from the uploader's State and handed back to CreateUploader on the next
        /// start; it is cleared on success and by the restart method.
        /// </summary>
        private string taskState = "";

        public bool JIEGHMJDILPOMHFOEFJHFDDLKABALONFPEJC()
        {
            return ciphered;
        }

        public ICloudFolder FNCEOPIBGACKNCIPCEMGJBKIBMAOFJOCBDKG()
        {
            return destinationFolder;
        }

        public CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM(ICloudFolder folder, string sourcePath, UploadConflictResolver resolver, LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL device, MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB parentTask, bool deleteSource, bool cipher) : base(device, parentTask)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();

            conflictResolver = resolver;            
            Operation = ACIOANGPMJHFHICIANAANNCAOBANBIIBAAFJ.Upload;
            State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
            deleteSourceOnComplete = deleteSource;
            if (folder != null)
            {
                Destination = folder.FullPath;
            }
            Source = sourcePath;
            destinationFolder = folder;          
            ciphered = cipher;            
            if (device != null && device.Account != null)
            {
                password = device.Account.Password;
            }
            taskState = "";
            // A missing file leaves Size, creationTime and lastWriteTime at their defaults; the
            // worker later fails when it opens the stream.
            if (File.Exists(sourcePath))
            {
                FileInfo fileInfo = new FileInfo(sourcePath);

                Size = fileInfo.Length;
                creationTime = fileInfo.CreationTime;
                lastWriteTime = fileInfo.LastWriteTime;
                if (ciphered)
                {
                    // With ciphering the estimate is the file length plus 96, so a 1000-byte file
                    // shows 1096; the worker replaces this with the opened stream's own Length.
                    Size += 96L;
                }
            }

            BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
        }

        public CMNKACFAAIFNGBCAHPINNFKJBABONOCGFEAM(XmlNode node, MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB parentTask, UploadConflictResolver resolver) : base(null, parentTask)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
            // Each SelectSingleNode matches the first property element carrying that attribute,
            // the layout written by the XML save method; a missing attribute makes .Value throw
            // NullReferenceException.
            string stateText = node.SelectSingleNode("property/@State").Value;
            string destination = node.SelectSingleNode("property/@Destination").Value;
            string source = node.SelectSingleNode("property/@Source").Value;
            string accountName = node.SelectSingleNode("property/@Account").Value;
            string providerName = node.SelectSingleNode("property/@Provider").Value;
            string sizeText = node.SelectSingleNode("property/@Size").Value;
            string cipheredText = node.SelectSingleNode("property/@Ciphered").Value;
            taskState = node.SelectSingleNode("property/@TaskState").Value;

            destination = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JIIILKIGBMMHFEOHCAHJMJKNNANIFCEMPILF(providerName, destination);
            // The device is looked up by the saved provider and account names, since the base
            // constructor got null here.
            DFEECFNEEHLHJJFAFMFLCNEOBMNCGBGPBDJI(KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().GDLBHPDIHOHCMCBEKDGBCLFGIJHFBBNBLDBE(providerName, accountName));
            State = (HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA)Enum.Parse(typeof(HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA), stateText, true);            
            // No transfer survives a reload, so a task saved mid-transfer comes back Queued and
            // must be started again.
            if ((State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink) || (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running))
            {
                State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
            }
            Operation = ACIOANGPMJHFHICIANAANNCAOBANBIIBAAFJ.Upload;
            Destination = destination;
            Source = source;
            // The saved size is only a fallback; if the file still exists it is recomputed just
            // below.
            Size = Int64.Parse(sizeText);
            ciphered = bool.Parse(cipheredText);
            conflictResolver = resolver;
            // With no shared resolver a new one is made from the destination path, and the source
            // is registered either way so GetAction can answer for it.
            if (resolver == null)
            {
                conflictResolver = new UploadConflictResolver(Destination);
            }
            conflictResolver.AddSource(Source);

            if (File.Exists(Source))
            {
                FileInfo fileInfo = new FileInfo(Source);

                Size = fileInfo.Length;
                creationTime = fileInfo.CreationTime;
                lastWriteTime = fileInfo.LastWriteTime;
                if (ciphered)
                {
                    Size += 96L;
                }
            }

            // Delete-after-upload is not saved, so a restored task never removes its source.
            deleteSourceOnComplete = false;
            if (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed)
            {
                Progress = 100;
                // A restored Completed task shows its full size as transferred through the same
                // call the progress handler uses for BytesTransferred.
                NMJLCHHMLLCNKKIKNIFODKMKJIEHECNGKFBC(Size);
            }

            BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
        }

        public override void EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI()
        {
            // Counted on every start, including restarts and resumed tasks.
            Retries++;

            // A ciphered task with no password asks for one; OK stores it on the account and in
            // this task, while dismissing the dialog turns ciphering off, so the file is uploaded
            // as is.
            if (ciphered && (password == null || password.Length == 0))
            {
                NDKFMOAKGCNJAIHJPHHHOKHMBHGONFJGACLH key = new NDKFMOAKGCNJAIHJPHHHOKHMBHGONFJGACLH();
                if (key.ShowDialog() == DialogResult.OK)
                {
                    password = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Password = key.DHOBILFFPIBABJHHJKPOCMPDEPHIBICHAGFI();
                }
                else
                {
                    ciphered = false;
                }
                key.Dispose();
            }

            // Set before the worker is queued so Cancel or Pause made during link resolution
            // changes this value, which the worker checks before opening the file.
            State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink;
            BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
            // The rest runs off the caller's thread; the worker reads the destinationFolder field
            // itself.
            ThreadPool.QueueUserWorkItem(StartUploadWorker, destinationFolder);
        }

        private void StartUploadWorker(object state)
        {
            try
            {
                uploadFileName = Path.GetFileName(Source);
                if (ciphered)
                {
                    // Ciphered uploads get the extra suffix, so "a.txt" is stored as
                    // "a.txt.cloudencoded" unless a rename changes it.
                    uploadFileName += ".cloudencoded";
                }
                // A task restored from XML has only the Destination path; the device is asked
                // once, then through a second call if the first gives null.
                if (destinationFolder == null)
                {
                    destinationFolder = (ICloudFolder)KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().GMCABAIEJBDCKIIIOIOKOHEAKDGMNADKFHLH(Destination);
                    if (destinationFolder == null)
                    {
                        destinationFolder = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().GFACKFPDACOEDKFADMBOCGMFDHFNKDPONJAB(Destination);
                    }

                    // A resolver made here knows only this one source; an existing one is pointed
                    // at the resolved folder instead.
                    if (conflictResolver == null)
                    {
                        conflictResolver = new UploadConflictResolver(destinationFolder, new List<string>() {Source});
                    }
                    else
                    {
                        conflictResolver.SetTargetFolder(destinationFolder);
                    }
                }

                if (destinationFolder == null)
                {
                    KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB("Destination folder not found");
                    return;
                }

                // Rename asks the helper for a new name in the destination folder; Skip and Delete
                // end the task as Cancelled without uploading; any other action keeps the current
                // name.
                switch (conflictResolver.GetAction(Source))
                {
                    case HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.Rename:
                        uploadFileName = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.OFCDIBJEIHJJNAEKNJPOCAPIOCHJCJPFNNCA(destinationFolder, uploadFileName);
                        break;
                    case HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.Skip:
                    case HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.Delete:
                        State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
                        return;
                }

                // A Cancel or Pause made while the task was getting its link ends the worker before any
                // upload starts.
                if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink)
                {
                    return;
                }
                
                // FileShare.Read lets other readers open the file while it is uploaded, but not
                // writers.
                FileStream fileStream = new FileStream(Source, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (!ciphered)
                {
                    uploadStream = fileStream;
                }
                else
                {
                    uploadStream = new FPGLMJFLOLKDALPHDAJAFOAFMJOIIOFKHBHI(fileStream, ciphered, password);
                }
                // From here Size is the length of the stream actually sent, which includes any
                // cipher overhead.
                Size = uploadStream.Length;
                uploader = destinationFolder.CreateUploader(uploadStream, uploadFileName, Size, creationTime, lastWriteTime, taskState);
                // Handlers are attached before StartUpload so events raised during the start are
                // not missed.
                uploader.UploadFileCompleted += new AsyncCompletedEventHandler(OnUploadFileCompleted);
                uploader.UploadProgressChanged += new TransferProgressChangedEventHandler(OnUploadProgressChanged);
                if (!uploader.StartUpload())
                {
                    // A failed start is reported as a connection error only when no message has
                    // been recorded yet, so an error already set by a handler is not replaced.
                    if (string.IsNullOrEmpty(OBIPEEJJMDGAEAAKMOPCFNOBPJFJDHPIAAHI()))
                    {
                        KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("ERRORCONNECTING"));
                    }
                }
                else if ((State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed) && (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error))
                {
                    State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running;
                    BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
                }
            }
            catch (Exception exception)
            {
                // Any failure in the worker, including a missing source file, becomes an Error
                // state through the shared error handler.
                KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(exception.Message);
            }
        }

        private void OnUploadProgressChanged(object sender, TransferProgressChangedEventArgs args)
        {
            // The first progress event of a run sets this timestamp once; later events keep it.
            if (HPLPLEKIEDJFJDBOLBPEGIOFGMFMDPBEJGEN == DateTime.MinValue)
            {
                HPLPLEKIEDJFJDBOLBPEGIOFGMFMDPBEJGEN = DateTime.UtcNow;
            }
            TimeSpan timeSpan = DateTime.UtcNow - lastProgressUpdate;
            // Updates are applied at most about every 300 ms, but a 100% event always gets
            // through; events at 0, 100 and 350 ms apply the first and third.
            if ((timeSpan > new TimeSpan(0, 0, 0, 0, 300)) || (args.ProgressPercentage == 100))
            {
                Progress = args.ProgressPercentage;
                Size = args.TotalBytesToTransfer;
                NMJLCHHMLLCNKKIKNIFODKMKJIEHECNGKFBC(args.BytesTransferred);
                HOOODKPEODEIDPAHFAHIHHMHKJNHJOJGJPCK = args.SessionTransferred;
                BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
                APLMKOJJAHJINEALKEFAODHNFENIDOBCBJNG();
                lastProgressUpdate = DateTime.UtcNow;
            }
        }

        private void OnUploadFileCompleted(object sender, AsyncCompletedEventArgs args)
        {
            // The stream is closed on every outcome, including cancel and pause.
            if (uploadStream != null)
            {
                uploadStream.Close();
            }
            uploadStream = null;
            if (uploader != null)
            {                
                // The uploader's state is kept so a resume after Pause can pass it back to
                // CreateUploader.
                taskState = uploader.State;
            }
            HOOODKPEODEIDPAHFAHIHHMHKJNHJOJGJPCK = 0;
            CNPMLGKADAMKKHCMBOIMGPMEAHNIGLHCHBHD.Clear();
            Speed = 0d;
            if (args.Cancelled)
            {
                // Pause sets Paused before cancelling the uploader, so a cancellation seen while
                // Paused keeps the task paused; otherwise it counts as a user cancel.
                if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused)
                {
                    State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
                }
                BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
            }
            else
            {
                if (args.Error == null)
                {
                    Progress = 100;
                    if (uploader.RefreshFolderOnFinish)
                    {
                        FNCEOPIBGACKNCIPCEMGJBKIBMAOFJOCBDKG().Refresh();
                    }
                    taskState = "";
                    // Deleting the source happens only after a successful upload, and a failed
                    // delete is ignored and does not change the outcome.
                    if (deleteSourceOnComplete)
                    {
                        try
                        {
                            File.Delete(Source);
                        }
                        catch
                        {
                        }
                    }

                    State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed;
                    BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
                }
                else
                {
                    KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(args.Error.Message);
                }
                // Called after both success and error, but not after a cancel or pause.
                KIIGOBHNHPCMKNJKEACGHEMFCJNEPDJDGPHC();

            }
            uploader = null;
        }

        protected void KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(string message)
        {
            // A message containing "413" sets Retries one above the "Retries" setting read with 6
            // as the second argument, e.g. 7.
            if (message.Contains("413"))
            {
                Retries = IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.NANJJOOPABHOIPNOEKJEMHNEDOLNHMAKBDHK("Retries", 6) + 1;
            }
            // An error that arrives after Cancel stopped the uploader, once the task is Queued
            // again, ends as Cancelled instead of Error.
            if ((State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued) && cancelRequested)
            {
                State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
                BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
            }
            else if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused)
            {
                NBLGLJFNBJJGHFKFFAAGCFNPFNOHNPECPMMJ(message);
                State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error;
                BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
            }

            // The stream is closed but not set to null here; OnUploadFileCompleted does that.
            if (uploadStream != null)
            {
                uploadStream.Close();
            }
        }

        public override void Cancel()
        {
            // Tasks with no live transfer are cancelled at once.
            if ((State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued) || (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error) || (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused))
            {
                State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
            }
            if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed)
            {
                // With a live uploader the final state comes later through OnUploadFileCompleted;
                // without one the worker is still resolving the link and sees the Cancelled state
                // at its GettingLink check.
                if ((State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running) || (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink))
                {
                    if (uploader != null)
                    {
                        cancelRequested = true;
                        uploader.Cancel();
                    }
                    else
                    {
                        State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
                        BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
                    }
                }
                else if (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error)
                {
                    State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused;
                }
                BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
            }
        }

        /// <summary>
        /// True for every state except Completed.
        /// </summary>
        public override bool LIDHKEJHBAIEFLKLLDCGJAFIOMGNIDAACOFP()
        {
            if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// True whenever no transfer is in progress, meaning any state other than Running or
        /// GettingLink.
        /// </summary>
        public override bool HAGGCIGBNEPHKMHFKCMGOLEJGFHMJCLCIMCI()
        {
            if ((State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running) && (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clearing the saved uploader state makes the next start begin without it, unlike a resume
        /// from Pause.
        /// </summary>
        public override void NLAILDPJKJEOINGCKFFBKENEPAHABPKGLDBP()
        {
            taskState = "";
            EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI();
        }
        
        /// <summary>
        /// True while the task is waiting, resolving its link or transferring; these are the states
        /// Pause acts on.
        /// </summary>
        public override bool OMDLLKMIPNNLKACEHJHCGIDOPEJDJPLFEJAI()
        {
            if ((State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running) || (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink) || (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for Paused and Error, the states that resume moves back to Queued.
        /// </summary>
        public override bool LLHCBPEBFPEEHBHJGOIFAIKHDAGFKIMJNAAF()
        {
            if ((State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused) || (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error))
            {
                return true;
            }
            return false;
        }

        public override void PEEOOAKCNFFFPOOGLLGEIHAPFGDBMAMBHHPE()
        {
            // Paused is set before uploader.Cancel so the completion handler keeps it; a task
            // still resolving its link has no uploader and stops at the worker's GettingLink
            // check.
            if (OMDLLKMIPNNLKACEHJHCGIDOPEJDJPLFEJAI())
            {
                State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused;
                BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
                if (uploader != null)
                {
                    uploader.Cancel();                    
                }
            }
        }

        public override void IGBHJBCGJCNPEDOHIEPGKFDIMPPMOLGHALAL()
        {
            // Resume only requeues the task; starting it again happens elsewhere, and the kept
            // taskState is reused then.
            if (LLHCBPEBFPEEHBHJGOIFAIKHDAGFKIMJNAAF())
            {
                State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
                BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
            }
        }

        /// <summary>
        /// Writes a Task element of type Upload with one property child per value; the last child
        /// carries both Account and Provider, the layout the XML constructor reads back.
        /// </summary>
        public override void FCKIFCEPFBIFEKINIIGIEHLEGDKONOFFKELJ(XmlElement parent)
        {
            XmlDocument ownerDocument = parent.OwnerDocument;
            XmlElement element = ownerDocument.CreateElement("Task");
            XmlAttribute node = ownerDocument.CreateAttribute("type");
            node.Value = "Upload";
            element.Attributes.Append(node);

            XmlElement element2 = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("State");
            node.Value = State.ToString();
            element2.Attributes.Append(node);
            element.AppendChild(element2);

            element2 = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Destination");
            node.Value = Destination;
            element2.Attributes.Append(node);
            element.AppendChild(element2);

            element2 = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Source");
            node.Value = Source;
            element2.Attributes.Append(node);
            element.AppendChild(element2);

            element2 = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Ciphered");
            node.Value = ciphered.ToString();
            element2.Attributes.Append(node);
            element.AppendChild(element2);

            element2 = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Size");
            node.Value = Size.ToString();
            element2.Attributes.Append(node);
            element.AppendChild(element2);

            element2 = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("TaskState");
            // A live uploader's current state is preferred over the copy kept in taskState.
            node.Value = uploader != null ? uploader.State : taskState;
            element2.Attributes.Append(node);
            element.AppendChild(element2);

            element2 = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Account");
            // Reads the device's account with no null check, so saving needs a device.
            node.Value = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Name;
            element2.Attributes.Append(node);

            node = ownerDocument.CreateAttribute("Provider");
            node.Value = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Provider;
            element2.Attributes.Append(node);
            element.AppendChild(element2);
            parent.AppendChild(element);
        }

        public override Image LFNDHINIEANALPOBDJAONMAHAKPLDLLIEHHL()
        {
            // Returns the provider's 16-pixel icon when the task has a device, otherwise null.
            if (KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ() != null)
            {
                return KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Provider.Icon16x16;
            }
            return null;
        }

        public override Image IPPANHBJFBJKPIEFOFOGMBPLELAJMIBEBIBK()
        {
            // Looks up the ".MYCOMPUTER" icon at the x16 size and returns it as a bitmap.
            return NFIBCBEAKNHFCILACOGNIFMNGJELOIFFGGOE.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IDEGMHDEOCAMAOHJGCDBLFPBGBEFKHCNGEMF(".MYCOMPUTER", MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.x16).ToBitmap();
        }

        internal override void ANCBAGOBHOKJBHCELGMFJKCLECLFECFCDOJG(int waitTime)
        {
            // Only a live uploader gets the value; it is not stored, so a later uploader starts
            // without it.
            if (uploader != null)
            {
                uploader.WaitTime = waitTime;
            }
        }
    }
}
