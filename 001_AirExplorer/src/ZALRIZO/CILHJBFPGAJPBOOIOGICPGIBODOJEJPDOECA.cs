/*
 * Downloads one cloud file into a local ".part" file, moves it over Destination on success and,
 * for names ending in ".cloudencoded", decrypts the result in place with a password-derived key.
 * The constructor rebuilds a task from XML that FCKIFCEPFBIFEKINIIGIEHLEGDKONOFFKELJ writes,
 * taking progress from any existing ".part" file. EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI queues
 * StartDownloadWorker on the thread pool, which resolves the source, settles name conflicts, opens
 * the part stream and starts the downloader. Progress and completion come back through downloader
 * events, and State decides whether a stopped transfer keeps its ".part" file (Paused) or loses
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Windows.Forms;
using CloudClient.Model;
using CloudClient.Export;

namespace ZALRIZO {
	class CILHJBFPGAJPBOOIOGICPGIBODOJEJPDOECA : MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB {

		/// <summary>
		/// Null until StartDownloadWorker creates it and again after completion; Cancel and the
		/// pause method test it to tell whether a transfer is live.
		/// </summary>
		private IDownloader downloader;
		/// <summary>
		/// Reset to DateTime.MinValue on each start so the first progress event always passes the
		/// 300 ms throttle.
		/// </summary>
		private DateTime lastProgressUpdate;
		/// <summary>
		/// Set by Cancel only when a downloader exists; KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB reads
		/// it to report a stopped Queued task as Cancelled rather than Error.
		/// </summary>
		private bool cancelRequested;
		/// <summary>
		/// Resolved from sourcePath on the first worker run and kept for retries, so the lookup and
		/// conflictResolver are built once.
		/// </summary>
		private ICloudFile sourceFile;
		private GIMGONCBNGJBMLMJBHCEBNNPAHBMDKKHNMCC conflictResolver;
		private String sourcePath;
		private bool deleteSourceAfterDownload;
		/// <summary>
		/// Kept open across the transfer and closed by both the completion handler and the error
		/// path before the file is moved or deleted.
		/// </summary>
		private FileStream partStream;
		/// <summary>
		/// Static, so only one task of this class prompts at a time; a password stored on the
		/// account by one task is seen by the others once they get the lock.
		/// </summary>
		private static object passwordLock = new object();

		public bool JIEGHMJDILPOMHFOEFJHFDDLKABALONFPEJC() {
			return Destination.EndsWith(".cloudencoded");
		}

		/// <summary>
		/// Every listed attribute must be present, or .Value on a null node throws; Size must parse
		/// as a long and State must name an enum member, case ignored.
		/// </summary>
		public CILHJBFPGAJPBOOIOGICPGIBODOJEJPDOECA(XmlNode node, MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB parent) :
			base(null, parent) {
			string state = node.SelectSingleNode("property/@State").Value;
			string destination = node.SelectSingleNode("property/@Destination").Value;
			string source = node.SelectSingleNode("property/@Source").Value;
			string account = node.SelectSingleNode("property/@Account").Value;
			string provider = node.SelectSingleNode("property/@Provider").Value;
			string size = node.SelectSingleNode("property/@Size").Value;
			source = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JIIILKIGBMMHFEOHCAHJMJKNNANIFCEMPILF(provider, source);
			DFEECFNEEHLHJJFAFMFLCNEOBMNCGBGPBDJI(KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().GDLBHPDIHOHCMCBEKDGBCLFGIJHFBBNBLDBE(provider, account));
			this.State = (HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA)(Enum.Parse(typeof(HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA), state, true));
			// A task saved while fetching a link or with no state is reloaded as Queued so it can
			// be started again.
			if(this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink || this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.None) {
				this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
			}
			this.Operation = ACIOANGPMJHFHICIANAANNCAOBANBIIBAAFJ.Download;
			this.Destination = destination;
			this.Source = source;
			this.Size = long.Parse(size);

			sourceFile = null;
			sourcePath = source;
			deleteSourceAfterDownload = false;
			// Restores progress from bytes already on disk, e.g. Size 1000 with a 250-byte part
			// file gives Progress 25.
			if(File.Exists(Destination + ".part")) {
				FileInfo partInfo = new FileInfo(Destination + ".part");
				NMJLCHHMLLCNKKIKNIFODKMKJIEHECNGKFBC(partInfo.Length);
				Progress = (int)(((float)AJOKCBFBIKPJNKKMJMACBBJEOICPHCGDPKIO() / (float)Size) * 100);
			}
			// A completed task reports full progress whatever the part file holds.
			if(this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed) {
				Progress = 100;
				NMJLCHHMLLCNKKIKNIFODKMKJIEHECNGKFBC(Size);
			}
			BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
		}

		public override void EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI() {
			// Every start, including the first, counts as a retry.
			Retries += 1;
			this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink;
			BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			System.Threading.ThreadPool.QueueUserWorkItem(StartDownloadWorker, sourceFile);
		}

		private void StartDownloadWorker(object state) {
			// Runs on a pool thread; the lookup happens only once because the result is cached in
			// sourceFile.
			if(sourceFile == null) {
				sourceFile = (ICloudFile)(KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().GMCABAIEJBDCKIIIOIOKOHEAKDGMNADKFHLH(sourcePath));
				if(sourceFile != null) {
					conflictResolver = new GIMGONCBNGJBMLMJBHCEBNNPAHBMDKKHNMCC(Path.GetDirectoryName(Destination), new List<ICloudItem> { sourceFile });
				}
			}
			if(sourceFile == null) {
				KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB("Source file not found");
				return;
			}
			long resumeOffset = 0;
			try {
				var directory = Path.GetDirectoryName(Destination);
				if(!Directory.Exists(directory)) {
					Directory.CreateDirectory(directory);
				}
				// The resolver is asked only when the target exists. Skip and SkipAll end as
				// Cancelled without touching it; Rename swaps in a new Destination; any other
				// action falls through, and on success the existing file is deleted and replaced.
				if(File.Exists(Destination)) {
					var conflictAction = conflictResolver.GetAction(sourceFile);
					switch(conflictAction) {
						case HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.SkipAll:
						case HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.Skip:
							State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
							return;
						case HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.Rename:
							Destination = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.OFCDIBJEIHJJNAEKNJPOCAPIOCHJCJPFNNCA(Destination);
							break;
					}
				}
				string fileName = Path.GetFileName(Destination);
				string originalFileName = fileName;
				// The downloader may change the name through the ref argument, e.g. "a.txt" to
				// "b.txt"; Destination then has its "\a.txt" part replaced with "\b.txt", so the
				// part file and final name follow.
				downloader = sourceFile.CreateDownloader(ref fileName);
				downloader.DownloadFileCompleted += OnDownloadFileCompleted;
				downloader.DownloadProgressChanged += OnDownloadProgressChanged;
				if(fileName != originalFileName) {
					Destination = Destination.Replace(@"\" + originalFileName, @"\" + fileName);
				}
				// Resume point is the current part-file length; OpenOrCreate keeps those bytes and
				// FileShare.Read still lets other readers open the file.
				if(File.Exists(Destination + ".part")) {
					FileInfo partInfo = new FileInfo(Destination + ".part");
					resumeOffset = partInfo.Length;
				}
				partStream = new FileStream(Destination + ".part", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
				this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running;
				if(downloader.StartDownload(partStream, resumeOffset)) {
					Source = sourceFile.Name;
					HPLPLEKIEDJFJDBOLBPEGIOFGMFMDPBEJGEN = DateTime.UtcNow;
					cancelRequested = false;
					lastProgressUpdate = DateTime.MinValue;
				}
				else {
					KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("ERRORCONNECTING"));
				}
			}
			catch(Exception e) {
				KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(e.Message);
			}
		}

		private void OnDownloadProgressChanged(object sender, TransferProgressChangedEventArgs e) {
			if(HPLPLEKIEDJFJDBOLBPEGIOFGMFMDPBEJGEN == DateTime.MinValue) {
				HPLPLEKIEDJFJDBOLBPEGIOFGMFMDPBEJGEN = DateTime.UtcNow;
			}
			// Updates at most once per 300 ms, except that reaching 100 percent or the full Size
			// is always pushed so the final figure isn't dropped.
			if(DateTime.UtcNow - lastProgressUpdate > new TimeSpan(0, 0, 0, 0, 300) || e.ProgressPercentage == 100 || e.BytesTransferred == Size) {
				Progress = e.ProgressPercentage;
				// A positive total from the server replaces the Size loaded from XML.
				if(e.TotalBytesToTransfer > 0) {
					Size = e.TotalBytesToTransfer;
				}
				NMJLCHHMLLCNKKIKNIFODKMKJIEHECNGKFBC(e.BytesTransferred);
				HOOODKPEODEIDPAHFAHIHHMHKJNHJOJGJPCK = e.SessionTransferred;
				BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
				APLMKOJJAHJINEALKEFAODHNFENIDOBCBJNG();
				lastProgressUpdate = DateTime.UtcNow;
			}
		}

		private void OnDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
			try {
				// The part stream must be closed before the file below can be deleted or moved.
				if(partStream != null) {
					partStream.Close();
				}
				partStream = null;
			}
			catch { }
			HOOODKPEODEIDPAHFAHIHHMHKJNHJOJGJPCK = 0;
			CNPMLGKADAMKKHCMBOIMGPMEAHNIGLHCHBHD.Clear();
			Speed = 0;
			// A cancel while Paused keeps the part file so a later start resumes from its length;
			// any other cancel deletes it and ends as Cancelled.
			if(e.Cancelled) {
				if(this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused) {
					try {
						File.Delete(Destination + ".part");
					}
					catch { }
					this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
					BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
				}
			}
			else if(e.Error == null) {
				// Success: an existing Destination is overwritten by the finished part file, then
				// the cloud file's update time is copied onto it, ignoring failures.
				if(File.Exists(Destination)) {
					File.Delete(Destination);
				}
				File.Move(Destination + ".part", Destination);
				Progress = 100;
				BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
				try {
					File.SetCreationTime(Destination, sourceFile.UpdatedTime);
					File.SetLastWriteTime(Destination, sourceFile.UpdatedTime);
				}
				catch { }
				// A failed decryption marks the task Error even though the download itself
				// finished.
				if(!DecryptDownloadedFile()) {
					this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error;
				}
				else {
					if(deleteSourceAfterDownload) {
						KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().GGAGPMKAJJKHINLGPNBBKGDAGBNMKNIICAGH(new ICloudItem[] { sourceFile });
					}
					this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed;
					BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
				}
			}
			else {
				KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(e.Error.Message);
			}
			// Runs after every outcome; clearing downloader makes later Cancel or pause calls
			// treat the task as not running.
			KIIGOBHNHPCMKNJKEACGHEMFCJNEPDJDGPHC();
			downloader = null;
		}

		/// <summary>
		/// Returns true for names without ".cloudencoded" and for files whose first eight bytes
		/// don't match the expected value, leaving them as they are. Otherwise the header must be
		/// the magic value, version 1, a 64-byte salt block and a 16-byte MD5; the password is
		/// checked by decrypting the salt block and comparing its MD5. Any exception returns false.
		/// </summary>
		private bool DecryptDownloadedFile() {
			if(Destination.EndsWith(".cloudencoded")) {
				try {
					var stream = new FileStream(Destination, FileMode.Open, FileAccess.ReadWrite);
					var reader = new BinaryReader(stream);
					long magic = reader.ReadInt64();
					if(magic != 58261948629778432L) {
						stream.Close();
						return true;
					}
					long version = reader.ReadInt64();
					if(version != 1L) {
						stream.Close();
						return false;
					}
					byte[] salt = reader.ReadBytes(64);
					byte[] md5Hash = reader.ReadBytes(16);
					byte[] dataKey = Encoding.UTF8.GetBytes("DATA_KEY_SALT");
					string pass;
					byte[] saltData;
					byte[] hash;
					ANNIIMHPCBGKBOMAMMCDIHFOMCBBGFEIFAJK aes;
					// Loops until the password matches or the user gives none: a stored password
					// is tried first, a wrong one shows a message, is cleared from the account and
					// leads to a new prompt.
					lock(passwordLock) {
						pass = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Password;
						while(true) {
							if(pass == null || pass.Length == 0) {
								pass = AskPassword();
								KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Password = pass;
							}
							if(pass == null || pass.Length == 0) {
								stream.Close();
								MessageBox.Show(EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().DLFIDJIMBIAIHBMBGBCIPCCDBDBPEGBEBNOG("UNECRYPTERROR", new string[] { sourceFile.Name }), LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.OJPCNHFGCAOKANDJDIBONCOBPLAJHGBEGANJ(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								return false;
							}
							// The 32-byte key comes from the password with the UTF-8 bytes of
							// "DATA_KEY_SALT" as salt; the IV is key bytes 2,1,4,3,5,6,7,8
							// followed by eight zero bytes.
							PasswordDeriveBytes pd = new PasswordDeriveBytes(pass, dataKey);
							byte[] key = pd.GetBytes(32);
							byte[] IV = new byte[] { key[2], key[1], key[4], key[3], key[5], key[6], key[7], key[8], 0, 0, 0, 0, 0, 0, 0, 0 };
							aes = new ANNIIMHPCBGKBOMAMMCDIHFOMCBBGFEIFAJK(key, IV);
							saltData = aes.OPJJCMPLAJFOCEHPJBMIMBCOBINBHELJKAMG(salt);
							MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
							hash = md5.ComputeHash(saltData, 0, salt.Length);
							// Clearing pass makes the next iteration prompt again when the hash
							// doesn't match.
							pass = null;
							if(!hash.SequenceEqual(md5Hash)) {
								MessageBox.Show(EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().DLFIDJIMBIAIHBMBGBCIPCCDBDBPEGBEBNOG("INVALIDPASSWORD", new object[] { sourceFile.Name }), LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.OJPCNHFGCAOKANDJDIBONCOBPLAJHGBEGANJ());
								KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Password = null;
							}
							else {
								break;
							}
						}
					}
					if(!hash.SequenceEqual(md5Hash)) {
						stream.Close();
						return false;
					}
					long totalBytes = 0;
					byte[] buffer = new byte[8192];
					// Decrypts in place: each 8192-byte chunk is read, its decrypted form written
					// at totalBytes, then the stream seeks back to where reading stopped. A short
					// last chunk is trimmed so only real bytes are decrypted. Progress is read
					// position over length, e.g. 4096 of 16384 bytes gives 25.
					while(true) {
						var size = stream.Read(buffer, 0, buffer.Length);
						var partLeft = stream.Position;
						if(size <= 0) break;
						if(size < buffer.Length) {
							var tmp = new byte[size];
							Buffer.BlockCopy(buffer, 0, tmp, 0, size);
							buffer = tmp;
						}
						saltData = aes.OPJJCMPLAJFOCEHPJBMIMBCOBINBHELJKAMG(buffer);
						stream.Seek(totalBytes, SeekOrigin.Begin);
						stream.Write(saltData, 0, saltData.Length);
						totalBytes += saltData.Length;
						stream.Seek(partLeft, SeekOrigin.Begin);
						Progress = (int)((partLeft * 100) / stream.Length);
						BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
					}
					// Cuts off any bytes past the decrypted data before the file is renamed
					// without ".cloudencoded", replacing any existing file of that name.
					stream.SetLength(totalBytes);
					stream.Close();
					if(File.Exists(Destination.Replace(".cloudencoded", ""))) {
						File.Delete(Destination.Replace(".cloudencoded", ""));
					}
					File.Move(Destination, Destination.Replace(".cloudencoded", ""));
				}
				catch {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns null when the dialog isn't confirmed, which the caller treats the same as an
		/// empty password.
		/// </summary>
		private string AskPassword() {
			using(NMBBPDHBBKEJLOPHADMKFBFHMDAHGBLNANCA dialog = new NMBBPDHBBKEJLOPHADMKFBFHMDAHGBLNANCA()) {
				if(dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
					return dialog.DHOBILFFPIBABJHHJKPOCMPDEPHIBICHAGFI();
				}
			}
			return null;
		}

		/// <summary>
		/// Shared error path: closes the part stream, turns a cancelled Queued task into Cancelled,
		/// and leaves a Paused task untouched so a pause isn't shown as an error; other states
		/// record the message and become Error.
		/// </summary>
		protected void KDLEPIKOODFGIODCFKMFJCKPJCPHBOHFACGB(string message) {
			if(partStream != null) {
				try {
					partStream.Close();
					partStream = null;
				}
				catch { }
			}
			if(this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued && cancelRequested) {
				this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
				BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			}
			else {
				if(this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused) {
					NBLGLJFNBJJGHFKFFAAGCFNPFNOHNPECPMMJ(message);
					this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error;
					BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
				}
			}
		}

		public override void Cancel() {
			// Tasks not transferring lose their part file and become Cancelled at once; completed
			// tasks are left alone.
			if(this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued || this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error || this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused) {
				try {
					File.Delete(Destination + ".part");
				}
				catch { }
				this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
			}
			if(this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed) {
				return;
			}
			// With a live downloader, only the flag is set and the downloader asked to stop; the
			// completion event then deletes the part file and sets Cancelled.
			if(this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink || this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.None || this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running) {
				if(downloader != null) {
					cancelRequested = true;
					downloader.Cancel();
				}
				else {
					this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Cancelled;
					BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
				}
			}
			else if(this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error) {
				this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused;
			}
			BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
		}

		public override bool LIDHKEJHBAIEFLKLLDCGJAFIOMGNIDAACOFP() {
			return this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed;
		}

		public override bool HAGGCIGBNEPHKMHFKCMGOLEJGFHMJCLCIMCI() {
			// True except while a link is being fetched or no state is set.
			return this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink && this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.None;
		}

		public override void NLAILDPJKJEOINGCKFFBKENEPAHABPKGLDBP() {
			EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI();
		}

		/// <summary>
		/// True for the states before a transfer has started.
		/// </summary>
		public override bool OMDLLKMIPNNLKACEHJHCGIDOPEJDJPLFEJAI() {
			return this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink || this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.None ||
				this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
		}

		public override bool LLHCBPEBFPEEHBHJGOIFAIKHDAGFKIMJNAAF() {
			return this.State == HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused;
		}

		public override void PEEOOAKCNFFFPOOGLLGEIHAPFGDBMAMBHHPE() {
			// State is set to Paused before stopping the downloader, so the completion handler
			// sees Paused and keeps the part file.
			if(OMDLLKMIPNNLKACEHJHCGIDOPEJDJPLFEJAI()) {
				this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Paused;
				if(downloader != null) {
					downloader.Cancel();
				}
			}
		}

		public override void IGBHJBCGJCNPEDOHIEPGKFDIMPPMOLGHALAL() {
			// Only a Paused task moves back to Queued.
			if(LLHCBPEBFPEEHBHJGOIFAIKHDAGFKIMJNAAF()) {
				this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
				BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			}
		}

		/// <summary>
		/// Writes the shape the constructor reads: a Download Task with one property element per
		/// attribute, except Account and Provider, which share one element. Source prefers the
		/// resolved file's full path over the stored one.
		/// </summary>
		public override void FCKIFCEPFBIFEKINIIGIEHLEGDKONOFFKELJ(XmlElement parent) {
			XmlDocument doc = parent.OwnerDocument;
			XmlElement task = doc.CreateElement("Task");

			XmlAttribute attribute = doc.CreateAttribute("type");
			attribute.Value = "Download";
			task.Attributes.Append(attribute);

			XmlElement propertyElement = doc.CreateElement("property");
			attribute = doc.CreateAttribute("State");
			attribute.Value = this.State.ToString();
			propertyElement.Attributes.Append(attribute);
			task.AppendChild(propertyElement);

			propertyElement = doc.CreateElement("property");
			attribute = doc.CreateAttribute("Destination");
			attribute.Value = Destination;
			propertyElement.Attributes.Append(attribute);
			task.AppendChild(propertyElement);

			propertyElement = doc.CreateElement("property");
			attribute = doc.CreateAttribute("Source");
			if(sourceFile != null) {
				attribute.Value = sourceFile.FullPath;
			}
			else {
				attribute.Value = sourcePath;
			}
			propertyElement.Attributes.Append(attribute);
			task.AppendChild(propertyElement);

			propertyElement = doc.CreateElement("property");
			attribute = doc.CreateAttribute("Size");
			attribute.Value = Size.ToString();
			propertyElement.Attributes.Append(attribute);
			task.AppendChild(propertyElement);

			propertyElement = doc.CreateElement("property");
			attribute = doc.CreateAttribute("Account");
			attribute.Value = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Name;
			propertyElement.Attributes.Append(attribute);
			attribute = doc.CreateAttribute("Provider");
			attribute.Value = KOAELAPLPKHBKIGNLEAPIMCBDIKEDPAGOPCJ().Account.Provider;
			propertyElement.Attributes.Append(attribute);
			task.AppendChild(propertyElement);

			parent.AppendChild(task);
		}

		public override Image LFNDHINIEANALPOBDJAONMAHAKPLDLLIEHHL() {
			return NFIBCBEAKNHFCILACOGNIFMNGJELOIFFGGOE.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IDEGMHDEOCAMAOHJGCDBLFPBGBEFKHCNGEMF(
				".MYCOMPUTER", MENJBEGOOOHACAPBJCNFBFGICKAKHCNPAIGI.Large).ToBitmap();
		}

		internal override void LCBCFGNBKIOBIFNNCLCKNOLGHLBFFDPNLGON(int value) {
			// The value reaches the downloader only while one exists; otherwise it is dropped.
			if(downloader != null) {
				downloader.WaitTime = value;
			}
		}
	}
}
