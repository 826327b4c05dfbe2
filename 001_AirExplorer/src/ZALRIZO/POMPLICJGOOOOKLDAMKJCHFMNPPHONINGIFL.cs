/*
 * Runs one file copy or move between two cloud connections by streaming a download from the source
 * file into a shared buffer that an uploader reads into the destination folder. A task is built
 * either from live file and folder objects or from a saved XML node; in the XML case the file and
 * folder are looked up by path when the run starts. EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI queues
 * RunTransfer on the thread pool, which resolves missing endpoints, consults the conflict
 * resolver, then starts the downloader before the uploader. Completion, cancellation and pause are
 * settled in the uploader and downloader event handlers, which set State and release the buffer.
 * Saved tasks use the same attribute names the XML constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Drawing.Drawing2D;
using System.Drawing;
using CloudClient.Export;
using CloudClient.Model;
using System.Xml;

namespace ZALRIZO
{
	class POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL : MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB
	{
		/// <summary>
		/// Null for tasks restored from XML; RunTransfer then looks it up by the Source path on
		/// sourceConnection.
		/// </summary>
		private ICloudFile sourceFile;

		/// <summary>
		/// Null for tasks restored from XML; RunTransfer then looks it up by Destination, or falls
		/// back to GFACKFPDACOEDKFADMBOCGMFDHFNKDPONJAB.
		/// </summary>
		private ICloudFolder destinationFolder;

		private IUploader uploader;

		private IDownloader downloader;
		/// <summary>
		/// Set by Cancel only when a downloader or uploader exists; the error handler uses it to
		/// turn a Queued-state error into Cancelled. Reset to false before each download starts.
		/// </summary>
		private bool cancelRequested;

		/// <summary>
		/// UTC time of the last applied upload progress; MinValue makes the first event of a run
		/// always pass the 300 ms throttle.
		/// </summary>
		private DateTime lastProgressUpdate;

		/// <summary>
		/// Written by the downloader and read by the uploader; recreated on every run and closed
		/// and nulled when the upload completes.
		/// </summary>
		private EIJHMPOEPABJKNOMHMMPBCAEFLIAMGCDAEHK transferBuffer;

		private HHHFNFIEDCEDCCLBDAFEMCKJIALIPJANIABD conflictResolver;
        private LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL sourceConnection;
        /// <summary>
        /// When true, the source file is passed to
        /// sourceConnection.GGAGPMKAJJKHINLGPNBBKGDAGBNMKNIICAGH after a successful upload. Tasks
        /// restored from XML always set it to false.
        /// </summary>
        private bool deleteSourceAfterTransfer;

        public ICloudFolder FNCEOPIBGACKNCIPCEMGJBKIBMAOFJOCBDKG()
        {
            return destinationFolder;
        }

        /// <summary>
        /// Starts Queued; Source, Destination and Size are taken from the file and folder only when
        /// they are non-null, and sourceConnection is resolved from the source file, while the
        /// destination connection goes to the base class.
        /// </summary>
        public POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL(ICloudFile file, ICloudFolder folder, HHHFNFIEDCEDCCLBDAFEMCKJIALIPJANIABD resolver, LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL destinationConnection, MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB parentTask, bool moveSource)
			: base(destinationConnection, parentTask)
		{
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
            conflictResolver = resolver;
			State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
			Operation = ACIOANGPMJHFHICIANAANNCAOBANBIIBAAFJ.Transfer;
			sourceFile = file;
			destinationFolder = folder;
            if (file != null)
			{
				Source = file.FullPath;
			}
            if (folder != null)
			{
				Destination = folder.FullPath;
			}
			BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
            deleteSourceAfterTransfer = moveSource;
            if (file != null)
            {
                Size = file.Size;
            }
			sourceConnection = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().GDLBHPDIHOHCMCBEKDGBCLFGIJHFBBNBLDBE(sourceFile);
		}

		/// <summary>
		/// Each attribute is read with SelectSingleNode(...).Value, so a missing attribute throws
		/// NullReferenceException; an unknown State name makes Enum.Parse throw ArgumentException
		/// (case is ignored) and a non-numeric Size makes long.Parse throw FormatException.
		/// </summary>
		public POMPLICJGOOOOKLDAMKJCHFMNPPHONINGIFL(XmlNode node, MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB parentTask)
			: base(null, parentTask)
		{
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			string state = node.SelectSingleNode("property/@State").Value;
			string destination = node.SelectSingleNode("property/@Destination").Value;
			string source = node.SelectSingleNode("property/@Source").Value;
			string sourceAcc = node.SelectSingleNode("property/@SourceAccount").Value;
			string sourceProv = node.SelectSingleNode("property/@SourceProvider").Value;
			string size = node.SelectSingleNode("property/@Size").Value;
			string destAcc = node.SelectSingleNode("property/@DestAccount").Value;
			string destProv = node.SelectSingleNode("property/@DestProvider").Value;
            // Both paths go through JIIILKIGBMMHFEOHCAHJMJKNNANIFCEMPILF with their own provider
            // before use.
            destination = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JIIILKIGBMMHFEOHCAHJMJKNNANIFCEMPILF(destProv, destination);
            source = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JIIILKIGBMMHFEOHCAHJMJKNNANIFCEMPILF(sourceProv, source);
			DFEECFNEEHLHJJFAFMFLCNEOBMNCGBGPBDJI(KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().GDLBHPDIHOHCMCBEKDGBCLFGIJHFBBNBLDBE(destProv, destAcc));
            sourceConnection = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().GDLBHPDIHOHCMCBEKDGBCLFGIJHFBBNBLDBE(sourceProv, sourceAcc);
            State = (HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA)Enum.Parse(typeof(HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA), state, true);
            // A task saved while GettingLink or Running is restored as Queued, so it is not shown
            // as active with no transfer behind it.
            if (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink || State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running)
			{
				State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
			}
			Operation = ACIOANGPMJHFHICIANAANNCAOBANBIIBAAFJ.Transfer;
			Destination = destination;
			Source = source;
			Size = long.Parse(size);
            deleteSourceAfterTransfer = false;
			// A finished task is shown complete by passing the full Size to
			// NMJLCHHMLLCNKKIKNIFODKMKJIEHECNGKFBC, the same method the upload handler feeds
			// BytesTransferred.
			if (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed)
			{
				Progress = 100;
				NMJLCHHMLLCNKKIKNIFODKMKJIEHECNGKFBC(Size);
			}
			BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
		}

		/// <summary>
		/// Returns at once; each call counts as a retry and moves the task to GettingLink before
		/// RunTransfer runs on a pool thread. The destinationFolder state argument is not read by
		/// RunTransfer.
		/// </summary>
		public override void EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI()
		{
			Retries++;
			State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink;
			BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			ThreadPool.QueueUserWorkItem(RunTransfer, destinationFolder);
		}
		/// <summary>
		/// Any exception in the setup path is reported through KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB
		/// with its message; after a successful start the rest of the run happens in the event
		/// handlers.
		/// </summary>
		private void RunTransfer(object state)
		{
            NBLGLJFNBJJGHFKFFAAGCFNPFNOHNPECPMMJ("");
			transferBuffer = new EIJHMPOEPABJKNOMHMMPBCAEFLIAMGCDAEHK(262144);
			// Offset 0 means every run, including a retry or resume, downloads again from the
			// first byte.
			long offset = 0L;
			try
			{
                if (sourceFile == null)
				{
					sourceFile = (ICloudFile)sourceConnection.GMCABAIEJBDCKIIIOIOKOHEAKDGMNADKFHLH(Source);
				}
                if (sourceFile == null)
				{
					KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB("Source file not found");
					return;
				}
                if (destinationFolder == null)
				{
					// The conflict resolver is rebuilt only here, with the source file as its only
					// item; tasks built from live objects keep the resolver passed to the
					// constructor.
					destinationFolder = (ICloudFolder)KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().GMCABAIEJBDCKIIIOIOKOHEAKDGMNADKFHLH(Destination);
                    if (destinationFolder == null)
					{
						destinationFolder = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().GFACKFPDACOEDKFADMBOCGMFDHFNKDPONJAB(Destination);
					}
                    if (destinationFolder != null)
					{
						conflictResolver = new HHHFNFIEDCEDCCLBDAFEMCKJIALIPJANIABD(destinationFolder, new List<ICloudItem>
						{
							sourceFile
						});
					}
				}
                if (destinationFolder == null)
				{
					KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB("Destination folder not found");
					return;
				}
                string name = sourceFile.Name;
                // The name is passed by ref, so the downloader can change it before it is used for
                // conflict handling and as the upload name.
                downloader = sourceFile.CreateDownloader(ref name);
				downloader.DownloadFileCompleted += OnDownloadCompleted;
				downloader.DownloadProgressChanged += OnDownloadProgressChanged;
                HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN action = conflictResolver.GetAction(sourceFile);
				// Skip or Same ends the run as Cancelled with nothing transferred; New swaps in a
				// name from OFCDIBJEIHJJNAEKNJPOCAPIOCHJCJPFNNCA for the destination folder, and
				// any other action keeps the name.
				if (action == HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.Skip || action == HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.Same)
				{
					State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
					return;
				}
				if (action == HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.New)
				{
					name = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.OFCDIBJEIHJJNAEKNJPOCAPIOCHJCJPFNNCA(destinationFolder, name);
				}
				State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running;
                // The start time is set here in UTC, as the upload progress handler checks
                // it against DateTime.MinValue and otherwise uses UTC.
                HPLPLEKIEDJFJDBOLBPEGIOFGMFMDPBEJGEN = DateTime.UtcNow;
                // Both resets must happen before StartDownload, since the handlers they feed can
                // fire as soon as the download begins.
                cancelRequested = false;
                lastProgressUpdate = DateTime.MinValue;
				if (!downloader.StartDownload(transferBuffer, offset))
				{
					// The error text is looked up by the key "ERRORCONNECTING" rather than written
					// inline.
					KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIFOIIEIIOFAPKEBKCOFEBLF("ERRORCONNECTING"));
					return;
				}
				// The buffer length is set to the full source size before the uploader is created
				// with that same size.
				transferBuffer.SetLength(sourceFile.Size);
                // The upload keeps the source file's created and updated times.
                uploader = destinationFolder.CreateUploader(transferBuffer, name, sourceFile.Size, sourceFile.CreatedTime, sourceFile.UpdatedTime, "");
				uploader.UploadFileCompleted += OnUploadCompleted;
				uploader.UploadProgressChanged += OnUploadProgressChanged;
				if (!uploader.StartUpload())
				{
					KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB("Error connecting to destination server");
					return;
				}
			}
            catch (Exception ex)
			{
                KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(ex.Message);
			}
		}
		/// <summary>
		/// Applies progress only when more than 300 ms have passed since the last applied event, or
		/// at 100% so the final value is never dropped. Example: events at 0, 100 and 350 ms apply
		/// the first, skip the second (100 &lt; 300) and apply the third.
		/// </summary>
		private void OnUploadProgressChanged(object sender, TransferProgressChangedEventArgs args)
		{
            if (HPLPLEKIEDJFJDBOLBPEGIOFGMFMDPBEJGEN == DateTime.MinValue)
			{
				HPLPLEKIEDJFJDBOLBPEGIOFGMFMDPBEJGEN = DateTime.UtcNow;
			}
            if (DateTime.UtcNow - lastProgressUpdate > new TimeSpan(0, 0, 0, 0, 300) || args.ProgressPercentage == 100)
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
		/// <summary>
		/// Three outcomes: Queued with cancelRequested becomes Cancelled with no message; Paused
		/// stays Paused, so errors caused by a pause's cancel calls are ignored; anything else
		/// becomes Error with the message.
		/// </summary>
		protected void KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(string message)
		{
            if (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued && cancelRequested)
			{
				State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
				BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
				return;
			}
			if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused)
			{
				State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error;
                NBLGLJFNBJJGHFKFFAAGCFNPFNOHNPECPMMJ(message);
				BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			}
		}
		/// <summary>
		/// Counters, speed and buffer are cleared first in every case. A cancel keeps Paused,
		/// otherwise it becomes Cancelled; success or error then also calls
		/// KIIGOBHNHPCMKNJKEACGHEMFCJNEPDJDGPHC, which a cancel skips.
		/// </summary>
		private void OnUploadCompleted(object sender, AsyncCompletedEventArgs args)
		{
            HOOODKPEODEIDPAHFAHIHHMHKJNHJOJGJPCK = 0L;
            CNPMLGKADAMKKHCMBOIMGPMEAHNIGLHCHBHD.Clear();
			Speed = 0.0;
			if (transferBuffer != null)
			{
				transferBuffer.Close();
			}
			transferBuffer = null;
			if (args.Cancelled)
			{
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
					State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed;
	                // Completed is set before the source is handed to
	                // GGAGPMKAJJKHINLGPNBBKGDAGBNMKNIICAGH, so a move counts as complete
	                // regardless of that call.
	                destinationFolder.Refresh();
	                if (deleteSourceAfterTransfer)
					{
						sourceConnection.GGAGPMKAJJKHINLGPNBBKGDAGBNMKNIICAGH(new ICloudItem[]
						{
							sourceFile
						});
					}
					BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
				}
				else
				{
					KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(args.Error.Message);
				}
				KIIGOBHNHPCMKNJKEACGHEMFCJNEPDJDGPHC();
			}
			// Nulling both stops later Cancel or pause calls from reaching finished transfers.
			uploader = null;
			downloader = null;
		}
		/// <summary>
		/// Download progress is ignored; the task's progress comes only from the upload side.
		/// </summary>
		private void OnDownloadProgressChanged(object sender, TransferProgressChangedEventArgs args)
		{
		}
		/// <summary>
		/// Never sets Completed; success is decided only by the upload. The buffer may already be
		/// null here if the upload finished first.
		/// </summary>
		private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs args)
		{
			if (args.Cancelled)
			{
				if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused)
				{
					State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
				}
				BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			}
			else
			{
				if (args.Error != null)
				{
					KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(args.Error.Message);
				}
			}
			if (transferBuffer != null)
			{
				transferBuffer.PCEFMIPLGPEDABBDKFKCGNMPHHKMJGGDGGBO();
			}
		}
		/// <summary>
		/// Queued, Error and Paused become Cancelled at once. For Running or GettingLink, each live
		/// downloader or uploader is cancelled and a missing one marks the task Cancelled directly;
		/// e.g. with a download started but no uploader yet, the download is cancelled and State
		/// becomes Cancelled immediately.
		/// </summary>
		public override void Cancel()
		{
            if (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued || State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error || State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused)
			{
				State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
			}
			if (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed)
			{
				return;
			}
			if (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running || State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink)
			{
				if (downloader != null)
				{
	                cancelRequested = true;
					downloader.Cancel();
				}
				else
				{
					State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
					BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
				}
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
		/// <summary>
		/// True only for Running or Queued; it gates pausing.
		/// </summary>
		public override bool OMDLLKMIPNNLKACEHJHCGIDOPEJDJPLFEJAI()
		{
			if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running)
			{
				if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// True only for Paused; it gates resuming.
		/// </summary>
		public override bool LLHCBPEBFPEEHBHJGOIFAIKHDAGFKIMJNAAF()
		{
			if (State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// State is set to Paused before the cancel calls, so the completion handlers, which leave
		/// Paused alone, do not turn the pause into Cancelled or Error.
		/// </summary>
		public override void PEEOOAKCNFFFPOOGLLGEIHAPFGDBMAMBHHPE()
		{
			if (OMDLLKMIPNNLKACEHJHCGIDOPEJDJPLFEJAI())
			{
				State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused;
				if (downloader != null)
				{
					downloader.Cancel();
				}
				if (uploader != null)
				{
					uploader.Cancel();
				}
			}
		}
		/// <summary>
		/// Only returns the task to Queued; nothing runs until EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI
		/// is called again.
		/// </summary>
		public override void IGBHJBCGJCNPEDOHIEPGKFDIMPPMOLGHALAL()
		{
			if (LLHCBPEBFPEEHBHJGOIFAIKHDAGFKIMJNAAF())
			{
				State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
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
		/// True for every state except Running and GettingLink.
		/// </summary>
		public override bool HAGGCIGBNEPHKMHFKCMGOLEJGFHMJCLCIMCI()
		{
			if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running)
			{
				if (State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Delegates to EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI, so this path also increments Retries.
		/// </summary>
		public override void NLAILDPJKJEOINGCKFFBKENEPAHABPKGLDBP()
		{
			EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI();
		}
		/// <summary>
		/// Builds a Task element of type Transfer with one property child per value, account and
		/// provider sharing one child. The element is appended to parent only at the end, so any
		/// exception, which is swallowed, leaves parent unchanged.
		/// </summary>
		public override void FCKIFCEPFBIFEKINIIGIEHLEGDKONOFFKELJ(XmlElement parent)
		{
			try
			{
				XmlAttribute xmlAttribute;
				XmlElement xmlElement;
				XmlDocument owner = parent.OwnerDocument;
				XmlElement xmlElement2 = owner.CreateElement("Task");
				xmlAttribute = owner.CreateAttribute("type");
				xmlAttribute.Value = "Transfer";
				xmlElement2.Attributes.Append(xmlAttribute);
				xmlElement = owner.CreateElement("property");
				xmlAttribute = owner.CreateAttribute("State");
				xmlAttribute.Value = State.ToString();
				xmlElement.Attributes.Append(xmlAttribute);
				xmlElement2.AppendChild(xmlElement);
				xmlElement = owner.CreateElement("property");
				xmlAttribute = owner.CreateAttribute("Destination");
				xmlAttribute.Value = Destination;
				xmlElement.Attributes.Append(xmlAttribute);
				xmlElement2.AppendChild(xmlElement);
				xmlElement = owner.CreateElement("property");
				xmlAttribute = owner.CreateAttribute("Source");
				xmlAttribute.Value = Source;
				xmlElement.Attributes.Append(xmlAttribute);
				xmlElement2.AppendChild(xmlElement);
				xmlElement = owner.CreateElement("property");
				xmlAttribute = owner.CreateAttribute("Size");
				xmlAttribute.Value = Size.ToString();
				xmlElement.Attributes.Append(xmlAttribute);
				xmlElement2.AppendChild(xmlElement);
				xmlElement = owner.CreateElement("property");
				xmlAttribute = owner.CreateAttribute("DestAccount");
				// The destination account comes from KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ(), the
				// same connection RunTransfer uses to find the destination folder.
				xmlAttribute.Value = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Name;
				xmlElement.Attributes.Append(xmlAttribute);
				xmlAttribute = owner.CreateAttribute("DestProvider");
				xmlAttribute.Value = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Provider;
				xmlElement.Attributes.Append(xmlAttribute);
				xmlElement2.AppendChild(xmlElement);
				xmlElement = owner.CreateElement("property");
				xmlAttribute = owner.CreateAttribute("SourceAccount");
				xmlAttribute.Value = sourceConnection.Account.Name;
				xmlElement.Attributes.Append(xmlAttribute);
				xmlAttribute = owner.CreateAttribute("SourceProvider");
				xmlAttribute.Value = sourceConnection.Account.Provider;
				xmlElement.Attributes.Append(xmlAttribute);
				xmlElement2.AppendChild(xmlElement);
				parent.AppendChild(xmlElement2);
			}
			catch
			{
			}
		}
		/// <summary>
		/// Destination provider icon, or null when there is no destination connection.
		/// </summary>
		public override System.Drawing.Image LFNDHINIEANALPOBDJAONMAHAKPLDLLIEHHL()
		{
			if (KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ() != null)
			{
				return KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Provider.Icon16x16;
			}
			return null;
		}
		/// <summary>
		/// Source provider icon, or null when there is no source connection.
		/// </summary>
		public override System.Drawing.Image IPPANHBJFBJKPIEFOFOGMBPLELAJMIBEBIBK()
		{
			if (sourceConnection != null)
			{
				return sourceConnection.Provider.Icon16x16;
			}
			return null;
		}
		/// <summary>
		/// Applies only to a live downloader; with none the value is dropped, not kept for the next
		/// run.
		/// </summary>
		internal override void LCBCFGNBKIOBIFNNCLCKNOLGHLBFFDPNLGON(int waitTime)
		{
			if (downloader != null)
			{
				downloader.WaitTime = waitTime;
			}
		}
		/// <summary>
		/// Applies only to a live uploader; with none the value is dropped, not kept for the next
		/// run.
		/// </summary>
		internal override void ANCBAGOBHOKJBHCELGMFJKCLECLFECFCDOJG(int waitTime)
		{
			if (uploader != null)
			{
				uploader.WaitTime = waitTime;
			}
		}
	}
}
