/*
 * Static helpers shared across the application: fixed identity strings, formatting of byte sizes,
 * speeds and times for transfer displays, and localized labels for task states, file operations
 * and mirror actions. The rest cover path and file-name helpers, registry lookups, reflection
 * tweaks of runtime and control internals, and DPI scaling for toolbars, menus, image lists and
 * images. The methods keep no state between calls; each works only on its arguments, the file
 * system, the registry or the Localizer singleton. GetUniqueFilePath and GetUniqueFileName both
 * rely on GetFileExtension, and MakeTextBoxTransparent relies on SetControlStyle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Interop;
using Microsoft.Win32;
using CloudClient;
using CloudClient.Model;
using Localization2;
using KmiWTKpTX5VeIy5weNG;
using gfKSObpmMvf42cJFeB5;
using sRYtLHpkvMPkWvhHWHm;
using muctQxInhpGiw8550Le;

namespace Common.Utilities
{
    internal class CommonUtilities
	{
		public static string AppName()
		{
			return "Air Explorer";
		}

		public static string AppFolderName()
		{
			return "AirExplorer";
		}

		public static string AppVersion()
		{
			return "1.16.3";
		}

		internal static string ProVersionUrl()
		{
			return "http://www.product.example/proversion.php";
		}

		/// <summary>
		/// Maps Idle to Normal, Active to High and Critical to Highest; any other JobState value
		/// falls through to Low.
		/// </summary>
		internal static NjuoeEpjESmKdPsqOPa.qBMpIlpS6SvvakRAdmm ToPriorityLevel(JobState jobState)
		{
			JobState state = jobState;
			NjuoeEpjESmKdPsqOPa.qBMpIlpS6SvvakRAdmm result;
			if (state == JobState.Idle)
			{
				result = NjuoeEpjESmKdPsqOPa.qBMpIlpS6SvvakRAdmm.Normal;
			}
			else if (state == JobState.Active)
			{
				result = NjuoeEpjESmKdPsqOPa.qBMpIlpS6SvvakRAdmm.High;
			}
			else if (state == JobState.Critical)
			{
				result = NjuoeEpjESmKdPsqOPa.qBMpIlpS6SvvakRAdmm.Highest;
			}
			else
			{
				result = NjuoeEpjESmKdPsqOPa.qBMpIlpS6SvvakRAdmm.Low;
			}
			return result;
		}

		/// <summary>
		/// Only the first match is used, and replacement is expanded by Match.Result, so $1 or
		/// ${name} refer to that match's groups. Matching ignores case and lets "." span newlines.
		/// No match gives an empty string, as does a match whose expansion is empty.
		/// </summary>
		internal static string ExtractRegexMatch(string input, string pattern, string replacement)
		{
			Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			Match match = regex.Match(input);
			string result;
			if (match.Success)
			{
				result = match.Result(replacement);
			}
			else
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Bytes and KB are whole numbers, with KB truncated by integer division, while MB and GB
		/// show up to two decimals. Example: 1536 gives "1 KB" and 1572864 gives "1.5 MB". Zero has
		/// its own wording "0 bytes", while 1 to 1023 use the "B" suffix; a negative size also
		/// lands in that first branch, so -5 gives "-5 B".
		/// </summary>
		internal static string FormatByteSize(long size)
		{
			string result;
			if (size == 0L)
			{
				result = "0 bytes";
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder();
				if (size < 1024L)
				{
					stringBuilder.Append(size);
					stringBuilder.Append(" B");
				}
				else if (size >= 1024L && size < 1048576L)
				{
					stringBuilder.Append(size / 1024L);
					stringBuilder.Append(" KB");
				}
				else if (size >= 1048576L && size < 1073741824L)
				{
					// The float division keeps the fraction, and the ###0.## format drops trailing
					// zeros, so 2097152 gives "2 MB"; the decimal separator follows the current
					// culture.
					stringBuilder.Append(((float)size / 1048576f).ToString("###0.##"));
					stringBuilder.Append(" MB");
				}
				else if (size >= 1073741824L)
				{
					stringBuilder.Append(((float)size / 1.07374182E+09f).ToString("###0.##"));
					stringBuilder.Append(" GB");
				}
				result = stringBuilder.ToString();
			}
			return result;
		}

		/// <summary>
		/// The unit is chosen from total alone, so done is shown in that same unit whatever its own
		/// size. Example: done 512000 and total 2097152 give "0.49 / 2 MB". When both are zero the
		/// result is an empty string; a zero total with a nonzero done goes to the KB branch.
		/// </summary>
		internal static string FormatProgressSizes(long done, long total)
		{
			string result;
			if (total == 0L && done == 0L)
			{
				result = "";
			}
			else if (total < 1048576L)
			{
				result = ((float)done / 1024f).ToString("##0.##") + " / " + ((float)total / 1024f).ToString("##0.##") + " KB";
			}
			else if (total < 1073741824L)
			{
				result = ((float)done / 1048576f).ToString("##0.##") + " / " + ((float)total / 1048576f).ToString("##0.##") + " MB";
			}
			else
			{
				result = ((float)done / 1.07374182E+09f).ToString("##0.##") + " / " + ((float)total / 1.07374182E+09f).ToString("##0.###") + " GB";
			}
			return result;
		}

		/// <summary>
		/// Each listed state is translated through the Localizer singleton; Paused uses the STOPPED
		/// key and GettingLink uses CONNECTING. Unlisted values fall back to the enum name,
		/// untranslated.
		/// </summary>
		internal static string GetStatusText(TaskState state)
		{
			TaskState taskState = state;
			string text;
			switch (taskState)
			{
			case TaskState.Running:
				text = Localizer.GetInstance().Translate("RUNNING");
				break;
			case TaskState.Paused:
				text = Localizer.GetInstance().Translate("STOPPED");
				break;
			case TaskState.Error:
				text = Localizer.GetInstance().Translate("ERROR");
				break;
			case TaskState.Completed:
				text = Localizer.GetInstance().Translate("COMPLETED");
				break;
			case TaskState.Queued:
				text = Localizer.GetInstance().Translate("QUEUED");
				break;
			case TaskState.GettingLink:
				text = Localizer.GetInstance().Translate("CONNECTING");
				break;
			case TaskState.Cancelled:
				text = Localizer.GetInstance().Translate("CANCELLED");
				break;
			default:
				text = state.ToString();
				break;
			}
			return text;
		}

		/// <summary>
		/// Each listed operation maps to a localization key spelled like its own name; anything
		/// else returns the enum name as is.
		/// </summary>
		internal static string GetOperationText(FileOperation operation)
		{
			FileOperation fileOperation = operation;
			string text;
			switch (fileOperation)
			{
			case FileOperation.Download:
				text = Localizer.GetInstance().Translate("DOWNLOAD");
				break;
			case FileOperation.Upload:
				text = Localizer.GetInstance().Translate("UPLOAD");
				break;
			case FileOperation.Delete:
				text = Localizer.GetInstance().Translate("DELETE");
				break;
			case FileOperation.Rename:
				text = Localizer.GetInstance().Translate("RENAME");
				break;
			case FileOperation.Copy:
				text = Localizer.GetInstance().Translate("COPY");
				break;
			case FileOperation.Transfer:
				text = Localizer.GetInstance().Translate("TRANSFER");
				break;
			case FileOperation.Move:
				text = Localizer.GetInstance().Translate("MOVE");
				break;
			default:
				text = operation.ToString();
				break;
			}
			return text;
		}

		internal static string GetMirrorActionText(MirrorAction action)
		{
			MirrorAction mirrorAction = action;
			string result;
			if (mirrorAction != MirrorAction.CopyToRight)
			{
				if (mirrorAction != MirrorAction.CopyToLeft)
				{
					if (mirrorAction != MirrorAction.DeleteRight)
					{
						if (mirrorAction != MirrorAction.DeleteLeft)
						{
							if (mirrorAction == MirrorAction.NoAction)
							{
								result = Localizer.GetInstance().Translate("NOACTION");
							}
							else
							{
								result = "Undetermined";
							}
						}
						else
						{
							result = Localizer.GetInstance().Translate("DELETELEFT");
						}
					}
					else
					{
						result = Localizer.GetInstance().Translate("DELETERIGHT");
					}
				}
				else
				{
					result = Localizer.GetInstance().Translate("COPYTOLEFT");
				}
			}
			else
			{
				result = Localizer.GetInstance().Translate("COPYRIGHT");
			}
			return result;
		}

		/// <summary>
		/// Re-translates each key and compares with exact string equality, so text must be the
		/// current language's label character for character. Text that matches none of them,
		/// including "Undetermined" or null, yields NoAction.
		/// </summary>
		internal static MirrorAction ParseMirrorAction(string text)
		{
			MirrorAction result;
			if (text == Localizer.GetInstance().Translate("COPYTOLEFT"))
			{
				result = MirrorAction.CopyToLeft;
			}
			else if (text == Localizer.GetInstance().Translate("COPYRIGHT"))
			{
				result = MirrorAction.CopyToRight;
			}
			else if (text == Localizer.GetInstance().Translate("DELETELEFT"))
			{
				result = MirrorAction.DeleteLeft;
			}
			else if (text == Localizer.GetInstance().Translate("DELETERIGHT"))
			{
				result = MirrorAction.DeleteRight;
			}
			else if (text == Localizer.GetInstance().Translate("NOACTION"))
			{
				result = MirrorAction.NoAction;
			}
			else
			{
				result = MirrorAction.NoAction;
			}
			return result;
		}

		/// <summary>
		/// Days appear only when positive; hours, minutes and seconds always appear, unpadded.
		/// Example: 1 day 2:03:04 gives "1d 2h 3m 4s" and 45 seconds gives "0h 0m 45s".
		/// Milliseconds are dropped.
		/// </summary>
		internal static string FormatTimeSpan(TimeSpan span)
		{
			return ((span.Days > 0) ? (span.Days + "d ") : "") + string.Concat(new object[]
			{
				span.Hours,
				"h ",
				span.Minutes,
				"m ",
				span.Seconds,
				"s"
			});
		}

		/// <summary>
		/// The raw value is labelled KB/s below 10240 and otherwise divided by 1024 and labelled
		/// MB/s, so 2048 shows as "2048 KB/s" and 20480 as "20 MB/s". Zero returns "0 KB/s"
		/// directly.
		/// </summary>
		internal static string FormatSpeed(double speed)
		{
			string result;
			if (speed == 0.0)
			{
				result = "0 KB/s";
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Remove(0, stringBuilder.Length);
				if (speed < 10240.0)
				{
					stringBuilder.Append(speed.ToString("#0.##"));
					stringBuilder.Append(" KB/s");
				}
				else
				{
					stringBuilder.Append((speed / 1024.0).ToString("#0.##"));
					stringBuilder.Append(" MB/s");
				}
				result = stringBuilder.ToString();
			}
			return result;
		}

		/// <summary>
		/// File.GetAttributes throws when the path does not exist, so a missing path raises an
		/// exception instead of returning false.
		/// </summary>
		internal static bool IsDirectory(string path)
		{
			FileAttributes attributes = File.GetAttributes(path);
			bool result = false;
			if ((attributes & FileAttributes.Directory) != (FileAttributes)0)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Both paths are escaped with separators kept as "/" and wrapped under a dummy host with a trailing slash, so
		/// Uri treats each as a directory. MakeRelativeUri then gives "../" style segments.
		/// Unescaping restores characters such as spaces.
		/// </summary>
		internal static string GetRelativePath(string fromPath, string toPath, bool useDirectorySeparator)
		{
			string result;
			if (fromPath == null)
			{
				throw new ArgumentNullException("fromPath");
			}
			else if (toPath == null)
			{
				throw new ArgumentNullException("toPath");
			}
			else
			{
				// Example: from C:\a\b to C:\a\c\d gives "../c/d/"; the trailing slash added to
				// both paths carries through into the result.
				Uri uri = new Uri("file://HOST/" + Uri.EscapeDataString(fromPath).Replace("%5C", "/").Replace("%2F", "/") + "/");
				Uri uri2 = new Uri("file://HOST/" + Uri.EscapeDataString(toPath).Replace("%5C", "/").Replace("%2F", "/") + "/");
				Uri relativeUri = uri.MakeRelativeUri(uri2);
				string text = Uri.UnescapeDataString(relativeUri.ToString());
				// Only when asked are the "/" separators turned into the platform separator;
				// otherwise the URI-style slashes stay.
				if (useDirectorySeparator)
				{
					text = text.Replace('/', Path.DirectorySeparatorChar);
				}
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Native GDI call that ConvertToBitmapSource uses to free the HBITMAP created by
		/// Bitmap.GetHbitmap.
		/// </summary>
		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Bridges a WinForms Bitmap to a WPF image source; the try/finally frees the handle even
		/// when the conversion throws.
		/// </summary>
		internal static System.Windows.Media.Imaging.BitmapSource ConvertToBitmapSource(Bitmap bitmap)
		{
			// GetHbitmap creates a GDI handle, which is released once the source is created.
			IntPtr hbitmap = bitmap.GetHbitmap();
			try
			{
				return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				DeleteObject(hbitmap);
			}
		}

		/// <summary>
		/// Inserts " (n)" before the extension, with n starting at 1 and counting up until no file
		/// of that name exists. Example: with report.txt and report (1).txt present, report.txt
		/// gives report (2).txt. Only files are checked, so a directory with the candidate name
		/// does not stop the loop.
		/// </summary>
		internal static string GetUniqueFilePath(string filePath)
		{
			string result;
			if (!File.Exists(filePath))
			{
				result = filePath;
			}
			else
			{
				string directoryName = Path.GetDirectoryName(filePath);
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
				string extension = GetFileExtension(filePath);
				int num = 0;
				string text;
				do
				{
					num++;
					text = Path.Combine(directoryName, fileNameWithoutExtension + " (" + num.ToString() + ")" + extension);
				}
				while (File.Exists(text));
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Same numbering as GetUniqueFilePath, but it probes the cloud folder with GetFileByName,
		/// where null means the name is free, and it returns a bare name rather than a path.
		/// </summary>
		internal static string GetUniqueFileName(ICloudFolder folder, string fileName)
		{
			string result;
			if (folder.GetFileByName(fileName) == null)
			{
				result = fileName;
			}
			else
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
				string extension = GetFileExtension(fileName);
				int num = 0;
				string text;
				do
				{
					num++;
					text = fileNameWithoutExtension + " (" + num.ToString() + ")" + extension;
				}
				while (folder.GetFileByName(text) != null);
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Null or empty names become "NONAME". Listed reserved characters are replaced with
		/// underscores first, then any others the platform reports as invalid. Device names CON,
		/// PRN, COMn and LPTn, alone or followed by a dot and matched without regard to case, get a
		/// leading underscore, so "com1.txt" becomes "_com1.txt".
		/// </summary>
		public static string SanitizeFileName(string name)
		{
			string result;
			if (string.IsNullOrEmpty(name))
			{
				result = "NONAME";
			}
			else
			{
				name = name.Replace("|", "_");
				name = name.Replace("\\", "_");
				name = name.Replace("/", "_");
				name = name.Replace(":", "_");
				name = name.Replace("*", "_");
				name = name.Replace("?", "_");
				name = name.Replace("<", "_");
				name = name.Replace(">", "_");
				name = name.Replace("\"", "_");
				char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
				for (int i = 0; i < invalidFileNameChars.Length; i++)
				{
					char oldChar = invalidFileNameChars[i];
					name = name.Replace(oldChar, '_');
				}
				if (new Regex("^con$|^prn$|(^lpt[0-9]$)|(^com[0-9]$)|(^con\\.)|(^prn\\.)|(^lpt[0-9]\\.)|(^com[0-9]\\.)", RegexOptions.IgnoreCase).Match(name).Success)
				{
					name = "_" + name;
				}
				result = name;
			}
			return result;
		}

		/// <summary>
		/// Puts high in the upper 16 bits and low in the lower 16, so low 10 and high 20 give
		/// 1310730. Casting low to ushort keeps a negative low such as -1 to the lower word
		/// (0x0000FFFF) instead of setting every bit.
		/// </summary>
		internal static int MakeLParam(short low, short high)
		{
			return (int)(high << 16 | (ushort)low);
		}

		/// <summary>
		/// Looks first under the Wow6432Node view of HKEY_LOCAL_MACHINE and then under the native
		/// path, and reads the key's default value. Returns null when neither key exists; a missing
		/// default value also gives null through the string cast.
		/// </summary>
		internal static string GetVlcInstallPath()
		{
			RegistryKey localMachine = Registry.LocalMachine;
			RegistryKey registryKey = localMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\VideoLAN\\VLC", false);
			if (registryKey == null)
			{
				registryKey = localMachine.OpenSubKey("SOFTWARE\\VideoLAN\\VLC", false);
			}
			string result;
			if (registryKey != null)
			{
				result = (string)registryKey.GetValue("");
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Follows the HKEY_CLASSES_ROOT chain: the extension key's default value names a file
		/// type, and that type's shell\open\command default value is the command line. A missing
		/// leading dot is added first. Any failure, such as an empty extension, an unregistered
		/// extension or a type with no open command, is caught and gives an empty string.
		/// </summary>
		internal static string GetFileOpenCommand(string extension)
		{
			string result;
			try
			{
				RegistryKey registryKey = Registry.ClassesRoot;
				RegistryKey registryKey2 = Registry.ClassesRoot;
				string text = "";
				if (!extension.Substring(0, 1).Equals("."))
				{
					extension = "." + extension;
				}
				registryKey = registryKey.OpenSubKey(extension);
				text = (string)registryKey.GetValue("");
				registryKey2 = registryKey2.OpenSubKey(text + "\\shell\\open\\command");
				string text2 = Convert.ToString(registryKey2.GetValue(null));
				result = text2;
			}
			catch
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Writes a DWORD named after this executable's file name under the current user's
		/// FEATURE_BROWSER_EMULATION key, which selects the rendering mode of the WebBrowser
		/// control for that executable. The key is created when absent, and every error is
		/// swallowed, so the call never throws.
		/// </summary>
		internal static void SetBrowserEmulationVersion()
		{
			try
			{
				string text = Environment.GetCommandLineArgs()[0];
				string name = Path.GetFileName(text);
				RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
				if (registryKey == null)
				{
					RegistryKey registryKey2 = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl", true);
					registryKey = registryKey2.CreateSubKey("FEATURE_BROWSER_EMULATION");
				}
				registryKey.SetValue(name, 10000, RegistryValueKind.DWord);
				registryKey.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Uses reflection on the internal System.Net settings class to set the private
		/// useUnsafeHeaderParsing field on its static Section instance, which changes HTTP response
		/// parsing for the whole app domain. Returns true only when every lookup succeeds and the
		/// field is set; a missing type, instance or field gives false.
		/// </summary>
		internal static bool EnableUnsafeHeaderParsing()
		{
			Assembly assembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
			bool result;
			if (assembly != null)
			{
				Type type = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
				if (type != null)
				{
					object value = type.InvokeMember("Section", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, new object[0]);
					if (value != null)
					{
						FieldInfo field = type.GetField("useUnsafeHeaderParsing", BindingFlags.Instance | BindingFlags.NonPublic);
						if (field != null)
						{
							field.SetValue(value, true);
							result = true;
							return result;
						}
					}
				}
			}
			result = false;
			return result;
		}

		/// <summary>
		/// Path.GetExtension throws for some inputs, such as names with characters it treats as
		/// invalid; the fallback then takes everything from the last dot, or an empty string when
		/// there is no dot.
		/// </summary>
		internal static string GetFileExtension(string fileName)
		{
			string result2;
			try
			{
				result2 = Path.GetExtension(fileName);
			}
			catch
			{
				string result = "";
				if (fileName.Contains('.'))
				{
					result = fileName.Substring(fileName.LastIndexOf('.'));
				}
				result2 = result;
			}
			return result2;
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of text and returns the digest as lowercase hex without dashes,
		/// two digits per byte, so digest bytes 0A FF become "0aff".
		/// </summary>
		internal static string ComputeMd5Hash(string text)
		{
			byte[] bytes = new UTF8Encoding().GetBytes(text);
			byte[] value = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(bytes);
			string result = BitConverter.ToString(value).Replace("-", string.Empty).ToLower();
			return result;
		}

		/// <summary>
		/// Draws on a white 16x16 bitmap a filled pie that starts at the top and sweeps clockwise
		/// by 3.6 degrees per percent, so 25 gives a 90-degree quarter, then outlines it with a
		/// light gray circle. The caller receives and owns the bitmap.
		/// </summary>
		internal static Bitmap CreateProgressIcon(int percent)
		{
			Bitmap bitmap = new Bitmap(16, 16);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.White);
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				float startAngle = -90f;
				float sweepAngle = 3.6f * (float)percent;
				Rectangle rect = new Rectangle(1, 1, 15, 15);
				SolidBrush solidBrush = new SolidBrush(Color.FromArgb(255, 30, 158, 248));
				graphics.FillPie(solidBrush, rect, startAngle, sweepAngle);
				rect = new Rectangle(1, 1, 15, 15);
				graphics.DrawEllipse(Pens.LightGray, rect);
			}
			return bitmap;
		}

		/// <summary>
		/// Spaces outside double quotes become newline markers and the text is split on them, with
		/// the empty pieces that repeated spaces leave dropped; a token quoted at both ends loses
		/// those quotes. Example: a "b c" d gives a, b c and d. Only spaces separate, not tabs, and
		/// a newline already in the input also splits. Inner quotes stay, so x"y z" remains one
		/// token, x"y z".
		/// </summary>
		public static string[] SplitCommandLine(string commandLine)
		{
			char[] array = commandLine.ToCharArray();
			bool flag = false;
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == '"')
				{
					flag = !flag;
				}
				if (!flag && array[i] == ' ')
				{
					array[i] = '\n';
				}
			}
			string[] array2 = new string(array).Split(new char[]
			{
				'\n'
			}, StringSplitOptions.RemoveEmptyEntries);
			for (int j = 0; j < array2.Length; j++)
			{
				string text = array2[j];
				if (text.StartsWith("\"") && text.EndsWith("\""))
				{
					array2[j] = text.Substring(1, text.Length - 2);
				}
			}
			return array2;
		}

		/// <summary>
		/// Only for the OneDrive service is a leading "SkyDrive" in the account name rewritten to
		/// "OneDrive"; every other name passes through unchanged.
		/// </summary>
		internal static string ReplaceLegacyServiceName(string serviceName, string accountName)
		{
			if (serviceName == "OneDrive" && accountName.StartsWith("SkyDrive"))
			{
				accountName = Regex.Replace(accountName, "^SkyDrive", "OneDrive");
			}
			return accountName;
		}

		/// <summary>
		/// Returns the element's desired size in device pixels. The transform comes from the
		/// element's presentation source, or, when it has none, from a temporary HwndSource that is
		/// disposed right after reading it. An element whose desired size is still zero is first
		/// measured with unlimited space. Example: desired 100x50 at 144 DPI gives 150x75.
		/// </summary>
		internal static System.Windows.Size GetDpiAdjustedSize(System.Windows.UIElement element)
		{
			System.Windows.PresentationSource presentationSource = System.Windows.PresentationSource.FromVisual(element);
			System.Windows.Media.Matrix matrix;
			if (presentationSource != null)
			{
				matrix = presentationSource.CompositionTarget.TransformToDevice;
			}
			else
			{
				HwndSource hwndSource = new HwndSource(default(HwndSourceParameters));
				try
				{
					matrix = hwndSource.CompositionTarget.TransformToDevice;
				}
				finally
				{
					if (hwndSource != null)
					{
						((IDisposable)hwndSource).Dispose();
					}
				}
			}
			if (element.DesiredSize == default(System.Windows.Size))
			{
				element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
			}
			return (System.Windows.Size)matrix.Transform((System.Windows.Vector)element.DesiredSize);
		}

		internal static void ScaleToolStripImages(ToolStrip toolStrip)
		{
			using (Graphics graphics = toolStrip.CreateGraphics())
			{
				// The DPI factor is rounded down to a multiple of 0.5: 120 DPI gives 1.25 and so
				// 1.0, which changes nothing, 144 gives 1.5, 168 gives 1.5 and 192 gives 2.0. Only
				// a factor above 1.0 scales the image size, after which AutoSize is turned off.
				double dpi = (double)Math.Max(graphics.DpiX, graphics.DpiY) / 96.0;
				double num = (double)((int)Math.Floor(dpi * 100.0) / 50 * 50) / 100.0;
				if (num > 1.0)
				{
					toolStrip.ImageScalingSize = new Size((int)((double)toolStrip.ImageScalingSize.Width * num), (int)((double)toolStrip.ImageScalingSize.Height * num));
					toolStrip.AutoSize = false;
				}
			}
		}

		/// <summary>
		/// Same half-step DPI rounding as ScaleToolStripImages, applied to a context menu's image
		/// size.
		/// </summary>
		internal static void ScaleContextMenuImages(ContextMenuStrip menu)
		{
			using (Graphics graphics = menu.CreateGraphics())
			{
				double dpi = (double)Math.Max(graphics.DpiX, graphics.DpiY) / 96.0;
				double num = (double)((int)Math.Floor(dpi * 100.0) / 50 * 50) / 100.0;
				if (num > 1.0)
				{
					menu.ImageScalingSize = new Size((int)((double)menu.ImageScalingSize.Width * num), (int)((double)menu.ImageScalingSize.Height * num));
					menu.AutoSize = false;
				}
			}
		}

		/// <summary>
		/// Same half-step factor, but each scaled dimension is capped at 255; e.g. 200 at factor
		/// 1.5 would be 300 and is clamped to 255.
		/// </summary>
		internal static void ScaleImageList(ImageList imageList, Control control)
		{
			using (Graphics graphics = control.CreateGraphics())
			{
				double dpi = (double)Math.Max(graphics.DpiX, graphics.DpiY) / 96.0;
				double num = (double)((int)Math.Floor(dpi * 100.0) / 50 * 50) / 100.0;
				if (num > 1.0)
				{
					int width = (int)((double)imageList.ImageSize.Width * num);
					if (width >= 256)
					{
						width = 255;
					}
					int height = (int)((double)imageList.ImageSize.Height * num);
					if (height >= 256)
					{
						height = 255;
					}
					imageList.ImageSize = new Size(width, height);
				}
			}
		}

		/// <summary>
		/// When the factor exceeds 1.0 a new Bitmap is returned, with the same 255 cap; otherwise
		/// the same image instance comes back, so the result may or may not be a new object.
		/// </summary>
		internal static Image ScaleImage(Image image, Control control)
		{
			Image result;
			using (Graphics graphics = control.CreateGraphics())
			{
				double dpi = (double)Math.Max(graphics.DpiX, graphics.DpiY) / 96.0;
				double num = (double)((int)Math.Floor(dpi * 100.0) / 50 * 50) / 100.0;
				if (num > 1.0)
				{
					int width = (int)((double)image.Width * num);
					if (width >= 256)
					{
						width = 255;
					}
					int height = (int)((double)image.Height * num);
					if (height >= 256)
					{
						height = 255;
					}
					result = new Bitmap(image, new Size(width, height));
				}
				else
				{
					result = image;
				}
			}
			return result;
		}

		/// <summary>
		/// The style is switched on first because WinForms rejects a transparent BackColor unless
		/// SupportsTransparentBackColor is set.
		/// </summary>
		public static void MakeTextBoxTransparent(TextBox textBox)
		{
			SetControlStyle(textBox, ControlStyles.SupportsTransparentBackColor, true);
			textBox.BackColor = Color.Transparent;
		}

		/// <summary>
		/// Invokes the protected Control.SetStyle by reflection so the style can be set from
		/// outside the control. Returns false only when control is null or the method is not found;
		/// exceptions from the invoke itself propagate.
		/// </summary>
		public static bool SetControlStyle(Control control, ControlStyles style, bool value)
		{
			bool result = false;
			Type typeFromHandle = typeof(Control);
			MethodInfo method = typeFromHandle.GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic);
			if (method != null && control != null)
			{
                method.Invoke(control, new object[]
                {
                    style,
                    value
                });
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Moves the first occurrence of item one step up or down, or to the first or last slot,
		/// and returns its resulting index. An item not in the list returns 0. A move past either
		/// end, or to the same index, leaves the list as it was and returns the current index.
		/// Example: in [a,b,c], c Down returns 2 unchanged; a Last gives [b,c,a] and returns 2.
		/// </summary>
		public static int MoveItem<T>(List<T> list, T item, CloudClient.MoveDirection direction)
		{
			int num = list.IndexOf(item);
			int result;
			if (num < 0)
			{
				result = 0;
			}
			else
			{
				int result2 = num;
				CloudClient.MoveDirection moveDirection = direction;
				if (moveDirection != CloudClient.MoveDirection.Up)
				{
					if (moveDirection != CloudClient.MoveDirection.Down)
					{
						if (moveDirection != CloudClient.MoveDirection.First)
						{
							if (moveDirection == CloudClient.MoveDirection.Last)
							{
								result2 = list.Count - 1;
							}
						}
						else
						{
							result2 = 0;
						}
					}
					else
					{
						result2 = num + 1;
					}
				}
				else
				{
					result2 = num - 1;
				}
                if (result2 >= 0)
                {
                    if (result2 < list.Count)
                    {
                        if (result2 != num)
                        {
                            // Insert accepts result2 after RemoveAt because result2 is at most the
                            // original Count-1, which is the shortened list's Count.
                            list.RemoveAt(num);
                            list.Insert(result2, item);
                            result = result2;
                            return result;
                        }
                    }
                }
				result = num;
			}
			return result;
		}
	}
}
