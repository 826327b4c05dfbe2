/*
 * Keeps one ImageList of file-type icons and downloaded thumbnails, plus maps from a path-derived
 * key or a file to an image index, where -1 means no image. GetThumbnailIndex answers at once with
 * the type icon. For a file not seen before it also starts a BackgroundWorker: LoadThumbnail
 * fetches the bytes, and ThumbnailLoaded adds the resized image and raises ThumbnailReady.
 * SetFolder empties the list and both maps together, because the stored indexes point into that
 * list. Images are added to the list under lock(this).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using CloudClient.Model;
using System.Drawing.Imaging;
using uEsAR3vEtagyD4hAxuU;
using pfGkZ1voC7BaaVfw1an;
using QcJ6k0NTfdxipyJU9rx;

namespace CloudThumbnails
{
	internal class ThumbnailCache
	{
		private ICloudFolder folder;
		/// <summary>
		/// -1 marks a file whose thumbnail could not be fetched or decoded, so it is not requested
		/// again.
		/// </summary>
		private Dictionary<ICloudFile, int> thumbnailIndexes;
		private Dictionary<string, int> iconIndexes;
		/// <summary>
		/// Files whose worker is still running, so a second request before completion starts no
		/// second download.
		/// </summary>
		private List<ICloudFile> pendingFiles;

		private IconSizeMode sizeMode;
		public ImageList Icons;

		public event J5TMUCU6IKKwdwQgl2S.ThumbnailReadyHandler ThumbnailReady;

		public	ThumbnailCache(IconSizeMode mode)
		{
			sizeMode = mode;

			Icons = new ImageList();
			Icons.ColorDepth = ColorDepth.Depth32Bit;

			int iconSize = IconProvider.YTkKCY9VDq(mode);

			Icons.ImageSize = new Size(iconSize, iconSize);

			thumbnailIndexes = new Dictionary<ICloudFile, int>();
			iconIndexes = new Dictionary<string, int>();
			pendingFiles = new List<ICloudFile>();

			LoadBuiltInIcons(iconSize);
		}

		/// <summary>The folder icon and the built-in icons, at the list's icon size.</summary>
		private void LoadBuiltInIcons(int iconSize)
		{
			GetIconIndex(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + ".FOLDER");

			Icons.Images.Add(ImageResizer.MKsOumN2EF(CloudClient.Properties.Resources.oSfR95E4Y8(), iconSize));
			iconIndexes.Add("specialcustomiconlocked", Icons.Images.Count - 1);

			Icons.Images.Add(ImageResizer.MKsOumN2EF(CloudClient.Properties.Resources.hOilPXXW4Y(), iconSize));
			iconIndexes.Add("sharefolderyellow", Icons.Images.Count - 1);

			Icons.Images.Add(ImageResizer.MKsOumN2EF(CloudClient.Properties.Resources.iRWlBMLoO6(), iconSize));
			iconIndexes.Add("sharefoldergrey", Icons.Images.Count - 1);

			Icons.Images.Add(ImageResizer.MKsOumN2EF(CloudClient.Properties.Resources.Ot8lxTP4TD(), iconSize));
			iconIndexes.Add("sharefolderblue", Icons.Images.Count - 1);

			Icons.Images.Add(ImageResizer.MKsOumN2EF(CloudClient.Properties.Resources.fsKRudxH48(), iconSize));
			iconIndexes.Add(".cloudencoded", Icons.Images.Count - 1);
		}

		/// <summary>
		/// Clearing the images also clears every stored index, then the folder and built-in icons
		/// are loaded again.
		/// </summary>
		public void SetFolder(ICloudFolder cloudFolder)
		{
			lock (this)
			{
				Icons.Images.Clear();
				thumbnailIndexes.Clear();
				iconIndexes.Clear();

				LoadBuiltInIcons(Icons.ImageSize.Width);
			}
			folder = cloudFolder;
		}

		private	uint GetImageListSize()
		{
			switch (sizeMode)
			{
				case IconSizeMode.Jumbo: return 4;
				case IconSizeMode.ExtraLarge: return 2;
				case IconSizeMode.Large: return 0;
				case IconSizeMode.Small: return 1;
			}

			return 0;
		}

		public	int GetIconIndex(string path)
		{
			string key = StringUtils.SizeFormatter.J7jejQ0Dn1(path);

			// A path that yields no key gets -1, and nothing is cached for it.
			if (string.IsNullOrEmpty(key))
			{
				return -1;
			}
			else if (iconIndexes.ContainsKey(key))
			{
				return iconIndexes[key];
			}

			Icon icon = IconProvider.skPK251dSf().gCFKIf5KVJ(path, sizeMode);
			if (icon != null)
			{
				lock (this)
				{
					try
					{
						Icons.Images.Add(icon);
					}
					catch
					{
						// If adding fails, -1 is cached for the key so the provider is not asked
						// again, unless another thread has stored an index for it meanwhile.
						if (iconIndexes.ContainsKey(key))
						{
							return iconIndexes[key];
						}
						else
						{
							iconIndexes.Add(key, -1);

							return -1;
						}
					}

					icon.Dispose();

					// Another thread may have added the same key after the first check outside the
					// lock; in that case its earlier index is returned.
					if (iconIndexes.ContainsKey(key))
					{
						return iconIndexes[key];
					}

					iconIndexes.Add(key, Icons.Images.Count - 1);

					return Icons.Images.Count - 1;
				}
			}
			else
			{
				if (iconIndexes.ContainsKey(key))
				{
					return iconIndexes[key];
				}
				else
				{
					// A null icon is cached as -1 too, so the provider is queried only once per
					// key.
					iconIndexes.Add(key, -1);

					return -1;
				}
			}
		}

		public	int GetThumbnailIndex(ICloudFile file)
		{
			if (thumbnailIndexes.ContainsKey(file))
			{
				int index = thumbnailIndexes[file];

				if (index == -1)
				{
					return GetIconIndex(file.Name);
				}
				else
				{
					return index;
				}
			}
			else if (sizeMode == IconSizeMode.Small)
			{
				return GetIconIndex(file.Name);
			}

			lock (this)
			{
				if (pendingFiles.Contains(file))
				{
					return GetIconIndex(file.Name);
				}

				pendingFiles.Add(file);
			}

			System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
			worker.DoWork += new System.ComponentModel.DoWorkEventHandler(LoadThumbnail);
			worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ThumbnailLoaded);
			object[] args = { file };
			worker.RunWorkerAsync(args);

			// The caller gets the type icon now, and the thumbnail arrives later through
			// ThumbnailReady.
			return GetIconIndex(file.Name);
		}

		private	void LoadThumbnail(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			ICloudFile file = (ICloudFile)((object[])e.Argument)[0];
			byte[] data = null;

			try
			{
				// Runs on the worker thread. Any failure leaves data null, which ThumbnailLoaded
				// records as -1.
				data = file.GetThumbnail();
			}
			catch
			{
			}

			e.Result = new object[] { file, data };
		}

		private static Bitmap ResizeImage(Image image, int width, int height)
		{
			int sourceWidth = image.Width; // Image start width
			int sourceHeight = image.Height; // Image start height

			int sourceX = 0;// rect x
			int sourceY = 0;// rect y

			int destX = 0;// image actual display x 
			int destY = 0; // image actual display y

			float scale = 0.0F;
			float scaleX = 0.0F;
			float scaleY = 0.0F;

			scaleX = (float)width / (float)sourceWidth;
			scaleY = (float)height / (float)sourceHeight;

			// Scales by the smaller ratio so the whole image fits, then centres it on the other
			// axis. Example: a 200x100 image in 48x48 gives scaleX 0.24 and scaleY 0.48, so scale
			// is 0.24 and the image is drawn 48x24 at destY 12.
			if (scaleY < scaleX)
			{
				scale = scaleY;
				destX = System.Convert.ToInt16((width - sourceWidth * scale) / 2);
			}
			else
			{
				scale = scaleX;
				destY = System.Convert.ToInt16((height - sourceHeight * scale) / 2);
			}

			int destWidth = (int)(sourceWidth * scale);   //image width
			int destHeight = (int)(sourceHeight * scale); //image height

			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
			Graphics graphics = Graphics.FromImage(bitmap);

			graphics.Clear(Color.Transparent);
			graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

			graphics.DrawImage(image, new Rectangle(destX, destY, destWidth, destHeight), new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight), GraphicsUnit.Pixel);

			graphics.Dispose();

			return bitmap;
		}

		private	void ThumbnailLoaded(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			object[] result = (object[])e.Result;
			ICloudFile file = (ICloudFile)result[0];
			byte[] data = (byte[])result[1];

			if (data == null)
			{
				if (!thumbnailIndexes.ContainsKey(file))
				{
					thumbnailIndexes.Add(file, -1);
				}
			}
			else
			{
				try
				{
					Image image = Image.FromStream(new MemoryStream(data));

					lock (this)
					{
						// Each thumbnail is scaled to the list's image size before it is added,
						// since the list holds a single image size.
						Bitmap bitmap = ResizeImage(image, Icons.ImageSize.Width, Icons.ImageSize.Height);

						Icons.Images.Add(bitmap);

						if (!thumbnailIndexes.ContainsKey(file))
						{
							thumbnailIndexes.Add(file, Icons.Images.Count - 1);
						}

						if (ThumbnailReady != null)
						{
							// The index passed is that of the image just added.
							ThumbnailReady(file, true, Icons.Images.Count - 1);
						}
					}
				}
				catch
				{
					if (!thumbnailIndexes.ContainsKey(file))
					{
						thumbnailIndexes.Add(file, -1);
					}
				}
			}

			// The file is removed in every outcome. From then on it is in thumbnailIndexes and is
			// answered from there without another fetch.
			pendingFiles.Remove(file);
		}
	}
}
