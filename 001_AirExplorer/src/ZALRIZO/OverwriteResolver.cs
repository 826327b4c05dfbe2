/*
 * Decides, for each cloud item about to be copied into a local folder, what to do with an existing
 * local file of the same name, asking the user once per clash. GetAction lazily builds the list of
 * clashes by walking the source items against the local tree. It then returns a stored decision or
 * shows a task dialog through AskUser. A "for all" checkbox in the dialog copies the chosen action
 * to every still-undecided clash, so later GetAction calls return without prompting.
 */
using CloudClient.Model;
using PSTaskDialog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ZALRIZO
{
	internal class OverwriteResolver
	{
		/// <summary>
		/// Null until the first GetAction call builds it. Holds one entry per local file that a
		/// source item would collide with.
		/// </summary>
		private List<ConflictItem> conflicts;
		private String localFolder;
		private List<ICloudItem> sources;
		public OverwriteResolver(String localFolder, List<ICloudItem> sources)
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			this.localFolder = localFolder;
			this.sources = sources;
		}
		/// <summary>
		/// Top-level files are checked directly under localFolder. Each folder is first passed to
		/// LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL.CENOJBINKMELJCLFOAANDCLBBIKPELNIBPJJ with false,
		/// and then walked recursively.
		/// </summary>
		private void BuildConflicts()
		{
			this.conflicts = new List<ConflictItem>();
			foreach (ICloudItem current in this.sources) {
				if (current is ICloudFile) {
					if (File.Exists(Path.Combine(this.localFolder, current.Name))) {
						var val = new ConflictItem(this.localFolder, current);
						this.conflicts.Add(val);
					}
				} else if (current is ICloudFolder) {
					LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL.CENOJBINKMELJCLFOAANDCLBBIKPELNIBPJJ((current as ICloudFolder), false);
					this.AddFolderConflicts(this.localFolder, current as ICloudFolder);
				}
			}
		}
		/// <summary>
		/// Mirrors the cloud folder under parentFolder. If that local directory is missing, nothing
		/// below it can clash, so the method returns. Any exception silently ends the walk of this
		/// subtree, and entries added before it are kept.
		/// </summary>
		private void AddFolderConflicts(String parentFolder, ICloudFolder folder)
		{
			try {
				String text = Path.Combine(parentFolder, folder.Name);
				bool flag = !Directory.Exists(text);
				if (flag) {
					return;
				}
				foreach (ICloudFile item in folder.Files) {
					bool flag2 = File.Exists(Path.Combine(text, item.Name));
					if (flag2) {
						var val = new ConflictItem(text, item);
						this.conflicts.Add(val);
					}
				}
				foreach (ICloudFolder item2 in folder.SubDirectories) {
					this.AddFolderConflicts(text, item2);
				}
			} catch {
			}
		}
		/// <summary>
		/// Counts conflicts whose Action is still DLNBCAJDKDMNJFPLHBHFAAKPJHMPHKLPKLPL, the value
		/// that GetAction treats as undecided.
		/// </summary>
		private Int32 CountPending()
		{
			int num = 0;
			foreach (ConflictItem current in this.conflicts) {
				bool flag = current.Action == HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.DLNBCAJDKDMNJFPLHBHFAAKPJHMPHKLPKLPL;
				if (flag) {
					num++;
				}
			}
			return num;
		}
		public HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN GetAction(ICloudItem item)
		{
			// The lock on the instance serialises the lazy build and the prompting. Concurrent
			// callers therefore see one dialog at a time, and each sees the choices a "for all"
			// answer has already applied.
			Monitor.Enter(this);
			HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN result;
			try {
				bool flag = this.conflicts == null;
				if (flag) {
					this.BuildConflicts();
				}
				foreach (ConflictItem current in this.conflicts) {
					// The match uses == on an interface, which is reference identity. The caller
					// must pass the same instance that is in sources. An item with no match
					// returns DLNMLOIECJKLGKJDLNLOJHBIGJBFNNNPBLFK.
					bool flag2 = current.Item == item;
					if (flag2) {
						bool flag3 = current.Action != HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.DLNBCAJDKDMNJFPLHBHFAAKPJHMPHKLPKLPL;
						if (flag3) {
							result = current.Action;
							return result;
						}
						// If the dialog throws, it is shown again in forced emulation mode. An
						// exception from that retry leaves GetAction, and the finally block still
						// releases the lock.
						try {
							this.AskUser(current, false);
						} catch {
							this.AskUser(current, true);
						}
						result = current.Action;
						return result;
					}
				}
				result = HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.DLNMLOIECJKLGKJDLNLOJHBIGJBFNNNPBLFK;
			} finally {
				Monitor.Exit(this);
			}
			return result;
		}
		private void AskUser(ConflictItem conflict, Boolean forceEmulation)
		{
			FileInfo fileInfo = new FileInfo(Path.Combine(conflict.LocalFolder, conflict.Item.Name));
			String text = "";
			String text2 = "";
			String text3 = "";
			String text4 = "";
			// The "BIGGER" tag goes to whichever side, cloud or local, is larger. The "NEWER" tag
			// goes to whichever side has the later time. Equal values tag neither side.
			bool flag = conflict.Item.Size > fileInfo.Length;
			if (flag) {
				text = " (" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("BIGGER") + ")";
			} else {
				bool flag2 = conflict.Item.Size < fileInfo.Length;
				if (flag2) {
					text2 = " (" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("BIGGER") + ")";
				}
			}
			bool flag3 = conflict.Item.UpdatedTime > fileInfo.LastWriteTime;
			if (flag3) {
				text3 = " (" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("NEWER") + ")";
			} else {
				bool flag4 = conflict.Item.UpdatedTime < fileInfo.LastWriteTime;
				if (flag4) {
					text4 = " (" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("NEWER") + ")";
				}
			}
			String cloudDescription = conflict.Item.Name + "\n" + conflict.Item.FullPath + "\n" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("FILESIZE") + ": " + LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AEOCCMAHHPJJPPHOCMHHFOABPJINMKFIBPGN(conflict.Item.Size) + text + "\n" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("FILEDATE") + ": " + conflict.Item.UpdatedTime.ToString() + text3;
			String localDescription = fileInfo.Name + "\n" + fileInfo.Directory.FullName + "\n" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("FILESIZE") + ": " + LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AEOCCMAHHPJJPPHOCMHHFOABPJINMKFIBPGN(fileInfo.Length) + text2 + "\n" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("FILEDATE") + ": " + fileInfo.LastWriteTime.ToString() + text4;
			String fileName = Path.GetFileName(LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.OFCDIBJEIHJJNAEKNJPOCAPIOCHJCJPFNNCA(fileInfo.FullName));
			cTaskDialog.ForceEmulationMode = forceEmulation;
			String title = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("COPYFILE");
			String mainInstruction = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("ALREADYCONTAINS");
			String content = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("CLICKKEEP");
			String expandedInfo = "";
			String footer = "";
			String verificationText;
			// The checkbox text appears only when more than one conflict is undecided, this one
			// included. Its count comes from a second CountPending call.
			if (this.CountPending() > 1) {
				verificationText = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().DLFIDJIMBIAIHBMBGBCIPCCDBDBPEGBEBNOG("DOACTIONFORALL", new Object[]{
					this.CountPending().ToString()
				});
			} else {
				verificationText = "";
			}
			// The three options, separated by "|", are in order: copy and replace, don't copy, and
			// copy while keeping both under the renamed fileName. The returned index selects the
			// action below.
			Int32 num = cTaskDialog.ShowCommandBox(title, mainInstruction, content, expandedInfo, footer, verificationText, EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("COPYANDREPLACE") + "\n" + cloudDescription + "|" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("DONTCOPY") + "\n" + localDescription + "|" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("COPYKEEP") + "\n" + EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().DLFIDJIMBIAIHBMBGBCIPCCDBDBPEGBEBNOG("COPYRENAMETO", new Object[]{
					fileName
				}), true, eSysIcons.None, eSysIcons.Warning);
			bool flag5 = num == 0;
			if (flag5) {
				conflict.Action = HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.DLJJLGINFAHLMNKGIFIDPPPPFGJIOCKKMFJE;
			} else {
				// A return of -1 is handled the same as the second option. Any value other than 0,
				// 1, -1 or 2 leaves Action unchanged.
				bool flag6 = num == 1 || num == -1;
				if (flag6) {
					conflict.Action = HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.DLNPOIHDDPIIBDLMJNGIIADOHDPJLEOMPFPM;
				} else {
					bool flag7 = num == 2;
					if (flag7) {
						conflict.Action = HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.JEKKFPBLLAOMBJLFKGNCIFIFPEEOIIAIPPIAOA;
					}
				}
			}
			// With the box checked, this action is copied onto every undecided conflict, so those
			// items never prompt.
			bool verificationChecked = cTaskDialog.VerificationChecked;
			if (verificationChecked) {
				foreach (ConflictItem current in this.conflicts) {
					bool flag8 = current.Action == HLAHFPLNOPHLMLHDELJPIBNPIDFPHMIFOOBN.DLNBCAJDKDMNJFPLHBHFAAKPJHMPHKLPKLPL;
					if (flag8) {
						current.Action = conflict.Action;
					}
				}
			}
		}
	}
}
