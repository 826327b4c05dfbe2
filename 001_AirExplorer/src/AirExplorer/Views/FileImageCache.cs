/*
 * Keeps one image list of file-type icons and downloaded thumbnails for the current view size, and
 * maps icon keys and files to their positions in it. Callers ask GetFileImageIndex for an index.
 * Outside Small mode, a file without a cached result starts a background download, and the call
 * returns the icon index meanwhile. When the download finishes, the thumbnail is resized, appended
 * and announced through ThumbnailLoaded. SetFolder empties the list and both maps, so every index
 * handed out before it is invalid.
 */
using CloudClient.Model;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
namespace AirExplorer.Views
{
	internal class FileImageCache
	{
		private ICloudFolder currentFolder;
		/// <summary>
		/// Maps a file to its thumbnail position, or to -1 once fetching or decoding its thumbnail
		/// has failed, so that file falls back to its icon.
		/// </summary>
		private System.Collections.Generic.Dictionary<ICloudFile, int> thumbnailIndexes;
		/// <summary>
		/// Maps an icon key to its image position, or to -1 when no icon could be added, so the
		/// provider is asked at most once per key.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, int> iconIndexes;
		/// <summary>
		/// Files whose thumbnail worker has been started but has not completed yet; this stops a
		/// second worker starting for the same file.
		/// </summary>
		private System.Collections.Generic.List<ICloudFile> pendingThumbnails;
		private IconViewMode viewMode;
		public ImageList Images;
		private ThumbnailLoadedHandler thumbnailLoaded;
		public event ThumbnailLoadedHandler ThumbnailLoaded
		{
			// Lock-free subscribe: the combined delegate is stored only if the field still holds
			// the value it was built from, and otherwise the loop retries with the newer value.
			add
			{
				ThumbnailLoadedHandler current = this.thumbnailLoaded;
				ThumbnailLoadedHandler previous;
				do
				{
					previous = current;
					ThumbnailLoadedHandler combined = (ThumbnailLoadedHandler)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<ThumbnailLoadedHandler>(ref this.thumbnailLoaded, combined, previous);
				}
				while (current != previous);
			}
			remove
			{
				ThumbnailLoadedHandler current = this.thumbnailLoaded;
				ThumbnailLoadedHandler previous;
				do
				{
					previous = current;
					ThumbnailLoadedHandler combined = (ThumbnailLoadedHandler)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<ThumbnailLoadedHandler>(ref this.thumbnailLoaded, combined, previous);
				}
				while (current != previous);
			}
		}
		public FileImageCache(IconViewMode mode)
		{
			StartupCheck.Instance.Run();
			this.viewMode = mode;
			this.Images = new ImageList();
			this.Images.ColorDepth = ColorDepth.Depth32Bit;
			int imageSize = (int)IconProvider.GetImageSize(mode);
			this.Images.ImageSize = new Size(imageSize, imageSize);
			this.thumbnailIndexes = new System.Collections.Generic.Dictionary<ICloudFile, int>();
			this.iconIndexes = new System.Collections.Generic.Dictionary<string, int>();
			this.pendingThumbnails = new System.Collections.Generic.List<ICloudFile>();
			// The list is empty here, so the folder icon gets index 0 if the provider returns one.
			this.GetIconIndex(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + ".FOLDER");
		}
		public void SetFolder(ICloudFolder folder)
		{
			// Clearing the list also clears both index maps, then reloads the folder icon at
			// index 0.
			this.Images.Images.Clear();
			this.thumbnailIndexes.Clear();
			this.iconIndexes.Clear();
			this.GetIconIndex(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + ".FOLDER");
			this.currentFolder = folder;
		}
		private uint GetShellImageListSize()
		{
			// Large and any mode not listed both give 0.
			switch (this.viewMode)
			{
			case IconViewMode.Jumbo:
				return 4u;
			case IconViewMode.ExtraLarge:
				return 2u;
			case IconViewMode.Large:
				return 0u;
			case IconViewMode.Small:
				return 1u;
			}
			return 0u;
		}
		public int GetIconIndex(string fileName)
		{
			string iconKey = FileTypeHelper.GetIconKey(fileName);
			int result;
			if (string.IsNullOrEmpty(iconKey))
			{
				result = -1;
			}
			else
			{
				// A cached -1 is returned as is, so a failed key is not retried.
				if (this.iconIndexes.ContainsKey(iconKey))
				{
					result = this.iconIndexes[iconKey];
				}
				else
				{
					Icon icon = IconProvider.GetInstance().GetIcon(fileName, this.viewMode);
					if (icon != null)
					{
						object obj = this;
						int index;
						// After the add, the key is checked again under the lock. If another call
						// stored it meanwhile, that stored index wins. Otherwise the new image is
						// the last one, at Count - 1.
						lock (obj)
						{
							try
							{
								this.Images.Images.Add(icon);
							}
							catch
							{
								// When Add throws, an index already stored by another call is
								// kept, and otherwise -1 is cached for the key.
								if (this.iconIndexes.ContainsKey(iconKey))
								{
									result = this.iconIndexes[iconKey];
									return result;
								}
								this.iconIndexes.Add(iconKey, -1);
								index = -1;
								return index;
							}
							icon.Dispose();
							if (this.iconIndexes.ContainsKey(iconKey))
							{
								index = this.iconIndexes[iconKey];
								return index;
							}
							this.iconIndexes.Add(iconKey, this.Images.Images.Count - 1);
							index = this.Images.Images.Count - 1;
						}
						result = index;
					}
					else
					{
						if (this.iconIndexes.ContainsKey(iconKey))
						{
							result = this.iconIndexes[iconKey];
						}
						else
						{
							this.iconIndexes.Add(iconKey, -1);
							result = -1;
						}
					}
				}
			}
			return result;
		}
		public int GetFileImageIndex(ICloudFile file)
		{
			int result;
			if (this.thumbnailIndexes.ContainsKey(file))
			{
				int imageListIndex = this.thumbnailIndexes[file];
				if (imageListIndex == -1)
				{
					result = this.GetIconIndex(file.Name);
				}
				else
				{
					result = imageListIndex;
				}
			}
			else
			{
				// Small mode never fetches thumbnails and uses icons only.
				if (this.viewMode == IconViewMode.Small)
				{
					result = this.GetIconIndex(file.Name);
				}
				else
				{
					object obj = this;
					lock (obj)
					{
						// A worker is already running for this file, so only the icon is returned.
						if (this.pendingThumbnails.Contains(file))
						{
							result = this.GetIconIndex(file.Name);
							return result;
						}
						this.pendingThumbnails.Add(file);
					}
					BackgroundWorker backgroundWorker = new BackgroundWorker();
					backgroundWorker.DoWork += new DoWorkEventHandler(this.thumbnailWorker_DoWork);
					backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.thumbnailWorker_RunWorkerCompleted);
					object[] argument = new object[]
					{
						file
					};
					backgroundWorker.RunWorkerAsync(argument);
					// The icon index is returned right away, and the thumbnail arrives later
					// through ThumbnailLoaded.
					result = this.GetIconIndex(file.Name);
				}
			}
			return result;
		}
		private void thumbnailWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			object[] args = e.Argument as object[];
			ICloudFile file = (ICloudFile)args[0];
			byte[] thumbnail = null;
			// Any exception from the fetch leaves the thumbnail null, which the completion handler
			// records as -1.
			try
			{
				thumbnail = file.GetThumbnail();
			}
			catch
			{
			}
			e.Result = new object[]
			{
				file,
				thumbnail
			};
		}
		/// <summary>
		/// Scales to fit inside the target box, keeping the aspect ratio, and centres the result on
		/// the shorter axis. Example: 200x100 into 64x64 gives ratios 0.32 and 0.64, so 0.32 is
		/// used, the drawn size is 64x32, and destY = (64 - 32) / 2 = 16.
		/// </summary>
		private static Bitmap ResizeImage(Image image, int targetWidth, int targetHeight)
		{
			int width = image.Width;
			int height = image.Height;
			int srcX = 0;
			int srcY = 0;
			int destX = 0;
			int destY = 0;
			float nPercent = 0f;
			float nPercentW = 0f;
			float nPercentH = 0f;
			nPercentW = (float)targetWidth / (float)width;
			nPercentH = (float)targetHeight / (float)height;
			if (nPercentH < nPercentW)
			{
				nPercent = nPercentH;
				destX = Convert.ToInt16(((float)targetWidth - (float)width * nPercent) / 2f);
			}
			else
			{
				nPercent = nPercentW;
				destY = Convert.ToInt16(((float)targetHeight - (float)height * nPercent) / 2f);
			}
			int destWidth = (int)((float)width * nPercent);
			int destHeight = (int)((float)height * nPercent);
			Bitmap bitmap = new Bitmap(targetWidth, targetHeight, PixelFormat.Format24bppRgb);
			bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.Clear(Color.Transparent);
			graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			graphics.DrawImage(image, new Rectangle(destX, destY, destWidth, destHeight), new Rectangle(srcX, srcY, width, height), GraphicsUnit.Pixel);
			graphics.Dispose();
			return bitmap;
		}
		private void thumbnailWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			object[] results = e.Result as object[];
			ICloudFile file = (ICloudFile)results[0];
			byte[] thumb = (byte[])results[1];
			if (thumb == null)
			{
				if (!this.thumbnailIndexes.ContainsKey(file))
				{
					this.thumbnailIndexes.Add(file, -1);
				}
			}
			else
			{
				try
				{
					Image image = Image.FromStream(new MemoryStream(thumb));
					object obj = this;
					lock (obj)
					{
						// The thumbnail is scaled to the list's image size, which was set from the
						// view mode in the constructor.
						Bitmap value = FileImageCache.ResizeImage(image, this.Images.ImageSize.Width, this.Images.ImageSize.Height);
						this.Images.Images.Add(value);
						// The appended bitmap is last, so its index is Count - 1. If the file
						// already has an entry, that entry is kept.
						if (!this.thumbnailIndexes.ContainsKey(file))
						{
							this.thumbnailIndexes.Add(file, this.Images.Images.Count - 1);
						}
						if (this.thumbnailLoaded != null)
						{
							// Subscribers get the file, true and the new index, so they can redraw
							// that item.
							this.thumbnailLoaded(file, true, this.Images.Images.Count - 1);
						}
					}
				}
				catch
				{
					if (!this.thumbnailIndexes.ContainsKey(file))
					{
						this.thumbnailIndexes.Add(file, -1);
					}
				}
			}
			// The file is removed from the pending list on every path, which lets a later call
			// start a new fetch if the file has no cached entry.
			this.pendingThumbnails.Remove(file);
		}
	}
}
