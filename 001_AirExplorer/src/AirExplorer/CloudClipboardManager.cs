/*
 * Puts cloud items on the Windows clipboard (Copy, Cut) or into a drag object (CreateDragData),
 * and turns a later paste or drop back into an item list for a destination. Each stored item is
 * recorded by its full path plus its connection's account name and provider. On paste, each
 * connection is found again from that account name and provider, and the item is then looked up by
 * its path. Only one drag object and one clipboard object exist per instance, and every call
 * reuses them. Their events call OnDragDrop and OnClipboardPaste with the destination string.
 */
namespace AirExplorer
{
	internal class CloudClipboardManager
	{
		public static CloudClipboardManager GetInstance()
		{
			return CloudClipboardManager.instance;
		}

		public CloudClipboardManager()
		{
			BGEGAOLGDKPLEFKHIJMPHICPPAHJEKNPGLGL dragData = new BGEGAOLGDKPLEFKHIJMPHICPPAHJEKNPGLGL();
			this.dragDataObject = dragData;
			BGEGAOLGDKPLEFKHIJMPHICPPAHJEKNPGLGL clipboardData = new BGEGAOLGDKPLEFKHIJMPHICPPAHJEKNPGLGL();
			this.clipboardDataObject = clipboardData;
			// The handlers read the data back from these same fields, not from the sender, so they
			// only see what this instance last stored.
			this.clipboardDataObject.HKHNKJCDJEGOIAPBFMCJDMJEKFFCLEIPFHJL += new FOPIJKPLBENDHIIIFLEJMCHIKNGOGBFDMADD(this.OnClipboardPaste);
			this.dragDataObject.HKHNKJCDJEGOIAPBFMCJDMJEKFFCLEIPFHJL += new FOPIJKPLBENDHIIIFLEJMCHIKNGOGBFDMADD(this.OnDragDrop);
		}

		/// <summary>
		/// Returns null for an empty list. It also returns null if any single item has no
		/// connection, so one unresolved item drops the whole list rather than just that entry.
		/// </summary>
		private NKKABIBPDNMGMEGFPAPDLBEEELJLCAIKPNDB BuildCloudFileList(global::System.Collections.Generic.List<global::CloudClient.Model.ICloudItem> items)
		{
			if (items.Count == 0)
			{
				return null;
			}
			NKKABIBPDNMGMEGFPAPDLBEEELJLCAIKPNDB fileList = new NKKABIBPDNMGMEGFPAPDLBEEELJLCAIKPNDB();
			foreach (global::CloudClient.Model.ICloudItem cloudItem in items)
			{
				BDHNBKKJDHCOGBKLPKKHEKHNHMDKEPBKJILA entry = new BDHNBKKJDHCOGBKLPKKHEKHNHMDKEPBKJILA();
				entry.LNENKKLEJJEGCJAAAHDHNMFKCCNGFKJBPEAC = cloudItem.FullPath;
				LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL connection = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().GDLBHPDIHOHCMCBEKDGBCLFGIJHFBBNBLDBE(cloudItem);
				if (connection == null)
				{
					return null;
				}
				entry.KGAJFMICCMHJNNDDEPDIFNMAMKBAIOGNEPGO = connection.Account.Name;
				entry.OOJPKNAHIGPJEIFIDMEDBPAMFMMHIKDJPEEJ = connection.Account.Provider;
				fileList.LILAJHJEBDFPOMCEFBFHOOOBHAGFDGDEALCI.Add(entry);
			}
			return fileList;
		}

		/// <summary>
		/// Null or empty input returns null and leaves the shared drag object as it was.
		/// </summary>
		public object CreateDragData(global::System.Collections.Generic.List<global::CloudClient.Model.ICloudItem> items)
		{
			if (items == null || items.Count == 0)
			{
				return null;
			}
			this.dragDataObject.DHIAAEJDEIHDBCDGJFJFAEHIFPIMOIBDBMIG();
			// The shared object is reused on every call, so these formats are set to null on each
			// use.
			this.dragDataObject.SetData("FileGroupDescriptorW", null);
			this.dragDataObject.SetData("FileContents", null);
			this.dragDataObject.SetData("Performed DropEffect", null);
			// Stored by its type, which is how OnDragDrop reads it back. The "cloudfiles" list is
			// only used by the paste path.
			this.dragDataObject.SetData(items);
			this.dragDataObject.SetData("cloudfiles", this.BuildCloudFileList(items));
			return this.dragDataObject;
		}

		/// <summary>
		/// Does nothing unless the list stored by CreateDragData is present and non-empty.
		/// </summary>
		private void OnDragDrop(object sender, string destination)
		{
			global::System.Collections.Generic.List<global::CloudClient.Model.ICloudItem> list = this.dragDataObject.GetData(typeof(global::System.Collections.Generic.List<global::CloudClient.Model.ICloudItem>)) as global::System.Collections.Generic.List<global::CloudClient.Model.ICloudItem>;
			if (list != null && list.Count > 0)
			{
				DGHAKGKKOKFOPCBNDHIJLPLCCJGJONDFDOHH.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().MBKEIAIPJNAALOLNCGACJEJHEFDMPGHJCKGB().GGDLDPFGECHGJMJDAPLKBCMGAMHGPKBOEFNA();
				// A drop always passes false for the flag that a paste takes from the stored drop
				// effect.
				LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL.AEBODEFBENDBAHDIKADKDDGGMIPOFJOIOHAD(list, destination, false);
			}
		}

		public void Copy(global::System.Collections.Generic.List<global::CloudClient.Model.ICloudItem> items)
		{
			if (items == null || items.Count == 0)
			{
				return;
			}
			// OnClipboardPaste treats only 2,0,0,0 as a move, so this value pastes with the flag
			// false.
			byte[] array = new byte[]
			{
				5,
				0,
				0,
				0
			};
			global::System.IO.MemoryStream memoryStream = new global::System.IO.MemoryStream();
			memoryStream.Write(array, 0, array.Length);
			this.clipboardDataObject.DHIAAEJDEIHDBCDGJFJFAEHIFPIMOIBDBMIG();
			this.clipboardDataObject.SetData("FileGroupDescriptorW", null);
			this.clipboardDataObject.SetData("FileContents", null);
			this.clipboardDataObject.SetData("Performed DropEffect", null);
			this.clipboardDataObject.SetData("cloudfiles", this.BuildCloudFileList(items));
			this.clipboardDataObject.SetData("Preferred DropEffect", memoryStream);
			// Passing false means the data is not left on the clipboard after the application
			// exits.
			global::System.Windows.Forms.Clipboard.SetDataObject(this.clipboardDataObject, false);
		}

		/// <summary>
		/// Same as Copy, but the drop effect 2,0,0,0 makes the paste pass true. Unlike Copy, it
		/// does not set "Performed DropEffect" and does not check items first.
		/// </summary>
		public void Cut(global::System.Collections.Generic.List<global::CloudClient.Model.ICloudItem> items)
		{
			byte[] array = new byte[]
			{
				2,
				0,
				0,
				0
			};
			global::System.IO.MemoryStream memoryStream = new global::System.IO.MemoryStream();
			memoryStream.Write(array, 0, array.Length);
			this.clipboardDataObject.DHIAAEJDEIHDBCDGJFJFAEHIFPIMOIBDBMIG();
			this.clipboardDataObject.SetData("FileGroupDescriptorW", null);
			this.clipboardDataObject.SetData("FileContents", null);
			this.clipboardDataObject.SetData("cloudfiles", this.BuildCloudFileList(items));
			this.clipboardDataObject.SetData("Preferred DropEffect", memoryStream);
			global::System.Windows.Forms.Clipboard.SetDataObject(this.clipboardDataObject, false);
		}

		private void OnClipboardPaste(object sender, string destination)
		{
			NKKABIBPDNMGMEGFPAPDLBEEELJLCAIKPNDB fileList = (NKKABIBPDNMGMEGFPAPDLBEEELJLCAIKPNDB)this.clipboardDataObject.GetData("cloudfiles");
			// A missing or non-stream value leaves isMove false.
			global::System.IO.MemoryStream memoryStream = this.clipboardDataObject.GetData("Preferred DropEffect", true) as global::System.IO.MemoryStream;
			bool isMove = false;
			if (memoryStream != null)
			{
				byte[] array = new byte[4];
				// If this is the stream written by Copy or Cut, its position is 4 after Write.
				// Without the rewind, Read would get nothing and a cut would paste as a copy.
				memoryStream.Seek(0L, global::System.IO.SeekOrigin.Begin);
				memoryStream.Read(array, 0, 4);
				// Bytes past what Read returned stay 0. For example, a one-byte stream holding 2
				// still compares as 2,0,0,0.
				isMove = (array[0] == 2 && array[1] == 0 && array[2] == 0 && array[3] == 0);
			}
			global::System.Collections.Generic.List<global::CloudClient.Model.ICloudItem> list = new global::System.Collections.Generic.List<global::CloudClient.Model.ICloudItem>();
			if (fileList != null)
			{
				DGHAKGKKOKFOPCBNDHIJLPLCCJGJONDFDOHH.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().MBKEIAIPJNAALOLNCGACJEJHEFDMPGHJCKGB().GGDLDPFGECHGJMJDAPLKBCMGAMHGPKBOEFNA();
				foreach (BDHNBKKJDHCOGBKLPKKHEKHNHMDKEPBKJILA entry in fileList.LILAJHJEBDFPOMCEFBFHOOOBHAGFDGDEALCI)
				{
					global::CloudClient.Model.ICloudItem cloudItem = null;
					// Entries whose account is gone, or whose path no longer resolves, are skipped
					// silently. If none resolve, nothing is pasted.
					LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL connection = KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().GDLBHPDIHOHCMCBEKDGBCLFGIJHFBBNBLDBE(entry.OOJPKNAHIGPJEIFIDMEDBPAMFMMHIKDJPEEJ, entry.KGAJFMICCMHJNNDDEPDIFNMAMKBAIOGNEPGO);
					if (connection != null)
					{
						cloudItem = connection.GMCABAIEJBDCKIIIOIOKOHEAKDGMNADKFHLH(entry.LNENKKLEJJEGCJAAAHDHNMFKCCNGFKJBPEAC);
					}
					if (cloudItem != null)
					{
						list.Add(cloudItem);
					}
				}
				if (list.Count > 0)
				{
					LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL.AEBODEFBENDBAHDIKADKDDGGMIPOFJOIOHAD(list, destination, isMove);
				}
			}
		}

		/// <summary>
		/// Creates the instance returned by GetInstance. The public constructor can still make
		/// others, each with its own pair of data objects.
		/// </summary>
		static CloudClipboardManager()
		{
			global::AirExplorer.CloudClipboardManager.instance = new global::AirExplorer.CloudClipboardManager();
		}

		private static global::AirExplorer.CloudClipboardManager instance;

		private BGEGAOLGDKPLEFKHIJMPHICPPAHJEKNPGLGL dragDataObject;

		private BGEGAOLGDKPLEFKHIJMPHICPPAHJEKNPGLGL clipboardDataObject;
	}
}
