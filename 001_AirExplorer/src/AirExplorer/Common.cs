/*
 * Static helpers shared across the application. They turn byte counts, progress, speeds and time
 * spans into display text, and map transfer and sync enums to localized strings through the
 * Translator singleton. They also build unique or sanitized file names for local and cloud
 * folders, read program locations from the registry, and scale WinForms and WPF visuals for
 * high-DPI screens. The class keeps no fields, so each method works only from its arguments and
 * whatever file system, registry or display it queries. Both unique-name builders take extensions
 * from GetFileExtension, ToBitmapSource frees its handle through DeleteObject, and
 * SetTransparentTextBox goes through SetControlStyle.
 */
using System;
using System.Linq;

namespace AirExplorer
{
    /// <summary>
    /// Contains common code used in many different source code files.
    /// </summary>
    internal class Common
    {
        #region Properties


        /// <summary>
        /// Fixed identity strings: AppTitle keeps the space for display, while AppName has none.
        /// </summary>
        public static string AppTitle
        {
            get { return "Air Explorer"; }
        }

        public static string AppName
        {
            get { return "AirExplorer"; }
        }

        /// <summary>
        /// Returned as a literal, not read from assembly metadata.
        /// </summary>
        public static string AppVersion
        {
            get { return "1.9.0"; }
        }

        internal static string ProVersionUrl
        {
            get { return "http://www.product-site.example/proversion.php"; }
        }

        /// <summary>
        /// LeftBottom gives Bottom, RightBottom gives Left and RightTop gives Top; any other corner
        /// value falls through to Middle.
        /// </summary>
        internal static EdgePosition GetEdgePosition(ScreenCorner corner)
        {
            ScreenCorner _direction = corner;

            switch (_direction)
            {
                case ScreenCorner.LeftBottom:
                    return EdgePosition.Bottom;
                case ScreenCorner.RightBottom:
                    return EdgePosition.Left;
                case ScreenCorner.RightTop:
                    return EdgePosition.Top;
            }
            return EdgePosition.Middle;
        }

        #endregion Properties

        #region (Methods)

        /// <summary>
        /// The regex is case-insensitive and single-line, so '.' also matches newlines, and the
        /// replacement template is expanded against the first match only. Example: input "id=42",
        /// pattern "id=(\d+)" and replacement "$1" return "42". No match returns an empty string
        /// rather than null, so a failed match looks the same as an empty capture.
        /// </summary>
        internal static string GetRegexResult(string input, string pattern, string replacement)
        {
            System.Text.RegularExpressions.Regex _regx = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            System.Text.RegularExpressions.Match _match = _regx.Match(input);

            if ((_match).Success)
            {
                return _match.Result(replacement);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Zero gets its own "0 bytes" text; otherwise the unit is picked by range. KB uses integer
        /// division, so 1536 bytes shows "1 KB". MB and GB divide as float with up to two decimals
        /// in the current culture, so 1572864 bytes gives "1.5 MB". Negative values land in the
        /// first branch and print as bytes.
        /// </summary>
        internal static string FormatSize(long bytes)
        {
            if (bytes == 0)
            {
                return "0 bytes";
            }

            System.Text.StringBuilder size = new System.Text.StringBuilder();

            if (bytes < 1024)
            {
                size.Append(bytes); size.Append(" B");
            }
            else if (bytes >= 1024 && bytes < 1048576)
            {
                size.Append((bytes / 1024)); size.Append(" KB");
            }
            else if (bytes >= 1048576 && bytes < 1073741824)
            {
                size.Append(((bytes / 1048576.0f)).ToString("###0.##")); size.Append(" MB");
            }
            else if (bytes >= 1073741824)
            {
                size.Append(((bytes / 1073741824.0f)).ToString("###0.##")); size.Append(" GB");
            }
            return size.ToString();
        }

        /// <summary>
        /// The unit is chosen from total alone, and both values are scaled by it, so they always
        /// share a unit. Example: current 512000 and total 1024000 is under 1048576, giving "500 /
        /// 1000 KB". Only both values being zero returns empty; a zero total with a nonzero current
        /// still formats.
        /// </summary>
        internal static string FormatProgress(long current, long total)
        {
            if (total == 0 && current == 0)
            {
                return "";
            }

            if (total < 1048576)
            {
                var df2 = (current / 1024.0f).ToString("##0.##");
                var df1 = (total / 1024.0f).ToString("##0.##");
                return df2 + " / " + df1 + " KB";


            }
            else if (total < 1073741824)
            {
                var df2 = (current / 1048576.0f).ToString("##0.##");
                var df1 = (total / 1048576.0f).ToString("##0.##");
                return df2 + " / " + df1 + " MB";


            }
            else
            {
                var df2 = (current / 1073741824.0f).ToString("##0.##");
                var df1 = (total / 1073741824.0f).ToString("##0.###");
                return df2 + " / " + df1 + " GB";


            }
        }

        /// <summary>
        /// Each status maps to a translation key, and Paused uses the "STOPPED" key. A value
        /// without a case returns the enum's own name, untranslated.
        /// </summary>
        internal static string GetStatusText(TransferStatus direction)
        {
            TransferStatus _direction = direction;
            switch (_direction)
            {
                case TransferStatus.Running:
                    return Translator.GetInstance().GetString("RUNNING");
                case TransferStatus.Paused:
                    return Translator.GetInstance().GetString("STOPPED");
                case TransferStatus.Error:
                    return Translator.GetInstance().GetString("ERROR");
                case TransferStatus.Completed:
                    return Translator.GetInstance().GetString("COMPLETED");
                case TransferStatus.Queued:
                    return Translator.GetInstance().GetString("QUEUED");
                case TransferStatus.GettingLink:
                    return Translator.GetInstance().GetString("CONNECTING");
                case TransferStatus.Cancelled:
                    return Translator.GetInstance().GetString("CANCELLED");
                default:
                    return direction.ToString();
            }
        }

        /// <summary>
        /// One translation key per transfer kind, with the untranslated enum name as the fallback.
        /// </summary>
        internal static string GetTransferTypeText(TransferType transferType)
        {
            TransferType _transferType = transferType;

            switch (_transferType)
            {
                case TransferType.Download:
                    return Translator.GetInstance().GetString("DOWNLOAD");
                case TransferType.Upload:
                    return Translator.GetInstance().GetString("UPLOAD");
                case TransferType.Delete:
                    return Translator.GetInstance().GetString("DELETE");
                case TransferType.Rename:
                    return Translator.GetInstance().GetString("RENAME");
                case TransferType.Copy:
                    return Translator.GetInstance().GetString("COPY");
                case TransferType.Transfer:
                    return Translator.GetInstance().GetString("TRANSFER");
                case TransferType.Move:
                    return Translator.GetInstance().GetString("MOVE");
                default:
                    return transferType.ToString();
            }
        }

        /// <summary>
        /// Produces the labels that ParseSyncAction reads back, so the keys in the two methods must
        /// stay in step. An unknown action gets the literal "Undetermined", which is not
        /// translated.
        /// </summary>
        internal static string GetSyncActionText(SyncItem.SyncAction action)
        {
            SyncItem.SyncAction _action = action;

            switch (_action)
            {
                case SyncItem.SyncAction.CopyRight:
                    return Translator.GetInstance().GetString("COPYRIGHT");
                case SyncItem.SyncAction.CopyToLeft:
                    return Translator.GetInstance().GetString("COPYTOLEFT");
                case SyncItem.SyncAction.DeleteRight:
                    return Translator.GetInstance().GetString("DELETERIGHT");
                case SyncItem.SyncAction.DeleteLeft:
                    return Translator.GetInstance().GetString("DELETELEFT");
                case SyncItem.SyncAction.Nothing:
                    return Translator.GetInstance().GetString("NOACTION");
                default:
                    return "Undetermined";
            }
        }

        /// <summary>
        /// Reverses GetSyncActionText by comparing against the labels in the current language,
        /// using exact, case-sensitive equality. Text that matches none of them, such as
        /// "Undetermined" or a label from another language, yields Nothing, the same result as the
        /// NOACTION label.
        /// </summary>
        internal static SyncItem.SyncAction ParseSyncAction(string s)
        {
            if (s == Translator.GetInstance().GetString("COPYTOLEFT"))
            {
                return SyncItem.SyncAction.CopyToLeft;
            }

            if (s == Translator.GetInstance().GetString("COPYRIGHT"))
            {
                return SyncItem.SyncAction.CopyRight;
            }

            if (s == Translator.GetInstance().GetString("DELETELEFT"))
            {
                return SyncItem.SyncAction.DeleteLeft;
            }

            if (s == Translator.GetInstance().GetString("DELETERIGHT"))
            {
                return SyncItem.SyncAction.DeleteRight;
            }

            if (s == Translator.GetInstance().GetString("NOACTION"))
            {
                return SyncItem.SyncAction.Nothing;
            }

            return SyncItem.SyncAction.Nothing;

        }

        /// <summary>
        /// Days appear only when there is at least one; hours, minutes and seconds are always
        /// printed, even when zero. Example: 1 day 2 h 3 min 4 s gives "1d 2h 3m 4s", and 90
        /// seconds gives "0h 1m 30s". Milliseconds are dropped.
        /// </summary>
        internal static string FormatTimeSpan(System.TimeSpan time)
        {
            string strTime;

            if (time.Days > 0)
            {
                strTime = time.Days + "d ";
            }
            else
            { strTime = ""; }

            strTime = strTime + time.Hours + "h " + time.Minutes + "m " + time.Seconds + "s";

            return strTime;
        }

        /// <summary>
        /// The input is read as kilobytes per second. Below 10240 it stays in KB/s, so 5000 shows
        /// "5000 KB/s". From 10240 up it is divided by 1024, so 20480 shows "20 MB/s". Zero
        /// short-circuits to "0 KB/s".
        /// </summary>
        internal static string FormatSpeed(double d)
        {
            if (d == 0)
            {
                return "0 KB/s";
            }

            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Remove(0, s.Length);

            if (d < 10240)
            {
                s.Append(d.ToString("#0.##")); s.Append(" KB/s");
            }
            else
            {
                s.Append((d / 1024).ToString("#0.##")); s.Append(" MB/s");
            }

            return s.ToString();
        }

        /// <summary>
        /// File.GetAttributes throws when the path does not exist, so callers must pass an existing
        /// path. The result tests only the Directory flag bit.
        /// </summary>
        internal static bool IsDirectory(string filePath)
        {
            System.IO.FileAttributes attr = System.IO.File.GetAttributes(filePath);
            bool isDirectory = false;

            if ((attr & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
            {
                isDirectory = true;
            }

            return isDirectory;
        }

        /// <summary>
        /// Both paths are percent-escaped, placed under a dummy host and given a trailing slash, so
        /// Uri treats them as directories. MakeRelativeUri computes the difference, and unescaping
        /// restores the original characters. With pathSlash true, the URI '/' separators become the
        /// platform separator; otherwise they stay forward slashes.
        /// </summary>
        internal static string GetRelativePath(string fromPath, string toPath, bool pathSlash)
        {
            if (fromPath == null)
            { throw new System.ArgumentNullException("fromPath"); }
            if (toPath == null)
            { throw new System.ArgumentNullException("toPath"); }

            System.Uri fromUri = new System.Uri("file://HOST/" + System.Uri.EscapeDataString(fromPath) + "/");
            System.Uri toUri = new System.Uri("file://HOST/" + System.Uri.EscapeDataString(toPath) + "/");
            System.Uri relativeUri = fromUri.MakeRelativeUri(toUri);
            string relativePath = System.Uri.UnescapeDataString(relativeUri.ToString());

            if (pathSlash)
            { relativePath = relativePath.Replace('/', System.IO.Path.DirectorySeparatorChar); }
            return relativePath;
        }

        /// <summary>
        /// Copies a GDI+ bitmap into a WPF BitmapSource through an HBITMAP, and Int32Rect.Empty
        /// takes the whole bitmap. The source Bitmap is not disposed here and stays with the
        /// caller.
        /// </summary>
        internal static System.Windows.Media.Imaging.BitmapSource ToBitmapSource(System.Drawing.Bitmap source)
        {
            System.IntPtr ptr = source.GetHbitmap(); //obtain the Hbitmap 

            System.Windows.Media.Imaging.BitmapSource img = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                ptr,
                System.IntPtr.Zero,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()
                );
            // The image holds its own copy of the pixels, so the GDI handle is released here.
            DeleteObject(ptr);
            return img;
        }

        /// <summary>
        /// Frees the HBITMAP that GetHbitmap allocated. Without it, each conversion would keep a
        /// GDI object alive for the life of the process.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(System.IntPtr hObject);

        /// <summary>
        /// Returns the path unchanged if no file exists there. Otherwise it inserts " (n)" before
        /// the extension, counting from 1 until File.Exists reports no file. Example: with
        /// "report.txt" and "report (1).txt" present, the result is "report (2).txt" in the same
        /// directory.
        /// </summary>
        internal static string GetUniqueFileName(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                return filePath;
            }

            string dir = System.IO.Path.GetDirectoryName(filePath);
            string fn = System.IO.Path.GetFileNameWithoutExtension(filePath);
            string fe = GetFileExtension(filePath);
            int cnt = 0;
            string fp;

            do
            {
                cnt++;
                fp = System.IO.Path.Combine(dir, fn + " (" + cnt + ")" + fe);

            } while (System.IO.File.Exists(fp));

            return fp;
        }

        /// <summary>
        /// Same numbering scheme against a cloud folder, asking GetFileByName for each candidate
        /// until it returns null. It works on bare names with no directory part.
        /// </summary>
        internal static string GetUniqueFileName(CloudClient.Model.ICloudFolder cloudFolder, string fileName)
        {
            if (cloudFolder.GetFileByName(fileName) == null)
            {
                return fileName;
            }

            string fn = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string fe = GetFileExtension(fileName);
            int cnt = 0;
            string fp;

            do
            {
                cnt++;
                fp = fn + " (" + cnt + ")" + fe;
            } while (cloudFolder.GetFileByName(fp) != null);

            return fp;
        }

        /// <summary>
        /// Null or empty input yields "NONAME". Reserved characters become underscores, first from
        /// the explicit list and then from every character the platform reports as invalid. Then a
        /// name that equals one of the device names in the pattern, or starts with one followed by
        /// a dot, gets a leading underscore, case-insensitively. Examples: "con.txt" becomes
        /// "_con.txt" and "a:b" becomes "a_b".
        /// </summary>
        public static string GetSafeFileName(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "NONAME";
            }

            s = s.Replace("|", "_");
            s = s.Replace("\\", "_");
            s = s.Replace("/", "_");
            s = s.Replace(":", "_");
            s = s.Replace("*", "_");
            s = s.Replace("?", "_");
            s = s.Replace("<", "_");
            s = s.Replace(">", "_");
            s = s.Replace("\"", "_");

            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                s = s.Replace(c, '_');
            }

            var regex = new System.Text.RegularExpressions.Regex("^con$|^prn$|(^lpt[0-9]$)|(^com[0-9]$)|(^con\\.)|(^prn\\.)|(^lpt[0-9]\\.)|(^com[0-9]\\.)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            var match = regex.Match(s);

            if (match.Success)
            {
                s = "_" + s;
            }

            return s;
        }

        /// <summary>
        /// Packs two 16-bit values into one int, with lo as the low word. Operator precedence makes
        /// this (lo &amp; 0xffff) | (hi &lt;&lt; 16), and the mask stops lo's sign extension from
        /// filling the high bits. Example: lo = -1 and hi = 1 give 0xFFFF | 0x10000 = 131071.
        /// </summary>
        internal static int MakeLong(short lo, short hi)
        {
            return lo & 0xffff | hi << 16;
        }

        /// <summary>
        /// Reads the default value of the player's key under HKLM, trying the 32-bit view under
        /// Wow6432Node first and then the native path. Returns null when neither key exists; the
        /// cast expects that value to be a string or absent.
        /// </summary>
        internal static string GetVlcPath()
        {
            // see in registry if player is installed
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey sk1 = rk.OpenSubKey("SOFTWARE\\Wow6432Node\\VideoLAN\\VLC", false);

            if (sk1 == null)
            {
                sk1 = rk.OpenSubKey("SOFTWARE\\VideoLAN\\VLC", false);
            }

            if (sk1 != null)
            {
                return (string)sk1.GetValue("");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Opens the extension's key under HKEY_CLASSES_ROOT, reads its default value as a program
        /// identifier, and returns the default value of that identifier's shell\open\command key.
        /// That is the raw command string stored there, not necessarily a bare path. A missing
        /// leading dot is added first, so "txt" becomes ".txt". An empty extension or any missing
        /// key throws inside the try and yields an empty string.
        /// </summary>
        internal static string GetAssociatedProgram(string ext)
        {
            Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.ClassesRoot;
            Microsoft.Win32.RegistryKey RKApp = Microsoft.Win32.Registry.ClassesRoot;
            string AppLocation = "";
            try
            {

                if (ext.Substring(0, 1) != ".")
                {
                    ext = "." + ext;
                }

                RK = RK.OpenSubKey(ext);

                AppLocation = (string)RK.GetValue("");
                RKApp = RKApp.OpenSubKey(AppLocation + "\\shell\\open\\command");
                String s = System.Convert.ToString(RKApp.GetValue(null));
                return s;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Writes a DWORD named after the running executable's file name into the current user's
        /// browser-emulation feature-control key, creating that key when it is absent. Any failure,
        /// such as the parent key not existing, is swallowed, so the caller never learns whether
        /// the value was written.
        /// </summary>
        internal static void SetBrowserEmulation()
        {
            try
            {
                string appName = System.IO.Path.GetFileName(System.Environment.GetCommandLineArgs()[0]);
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                if (key == null)
                {
                    Microsoft.Win32.RegistryKey key1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl", true);
                    key = key1.CreateSubKey("FEATURE_BROWSER_EMULATION");
                }
                key.SetValue(appName, 10000, Microsoft.Win32.RegistryValueKind.DWord);
                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// Uses reflection to reach the internal settings object of the System.Net configuration
        /// through its static non-public Section property. It then sets the private
        /// useUnsafeHeaderParsing field to true for the whole process. Returns true only when every
        /// lookup succeeds; if any type, property or field is not found, the method returns false
        /// and changes nothing.
        /// </summary>
        internal static bool SetAllowUnsafeHeaderParsing()
        {
            System.Reflection.Assembly netAssembly = System.Reflection.Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            if (netAssembly != null)
            {
                Type settingsSectionType = netAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (settingsSectionType != null)
                {
                    object settingsInstance = settingsSectionType.InvokeMember("Section", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic, null, null, new object[] { });
                    if (settingsInstance != null)
                    {
                        System.Reflection.FieldInfo flagField = settingsSectionType.GetField("useUnsafeHeaderParsing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (flagField != null)
                        {
                            flagField.SetValue(settingsInstance, true);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Path.GetExtension throws on characters that are invalid in a path. The fallback then
        /// takes everything from the last dot, so "a|b.txt" gives ".txt". With no dot, the result
        /// stays empty.
        /// </summary>
        internal static string GetFileExtension(string name)
        {
            string fileExt = "";

            try
            {
                fileExt = System.IO.Path.GetExtension(name);
            }
            catch
            {
                if (name.Contains('.'))
                {
                    fileExt = name.Substring(name.LastIndexOf('.'));
                }

            }

            return fileExt;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input and renders the 16-byte digest as 32 lowercase hex
        /// digits, so equal inputs always give equal strings.
        /// </summary>
        internal static string GetMd5Hash(string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = new System.Text.UTF8Encoding().GetBytes(input);
            byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(data);

            // Create a new Stringbuilder to collect the bytes and create a string.
            string sBuilder = BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();

            // Return the hexadecimal string.
            return sBuilder;
        }

        /// <summary>
        /// Draws a 16x16 pie on white at 3.6 degrees per unit, so progress is read as a percentage:
        /// 50 fills 180 degrees and 100 the full circle. GDI+ measures angles clockwise from the
        /// positive x axis, so starting at -90 begins the fill at the top. The gray ellipse is
        /// drawn last so the outline sits over the pie's edge. The caller owns the returned Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap CreateProgressIcon(int progress)
        {
            System.Drawing.Bitmap img = new System.Drawing.Bitmap(16, 16);
            using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(img))
            {
                gfx.Clear(System.Drawing.Color.White);

                gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                float startAngle = -90;
                float sweepAngle = 3.6f * progress;

                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(1, 1, 15, 15);
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 30, 158, 248)))
                {
                    gfx.FillPie(brush, rect, startAngle, sweepAngle);
                }

                rect = new System.Drawing.Rectangle(1, 1, 15, 15);
                gfx.DrawEllipse(System.Drawing.Pens.LightGray, rect);
            }
            return img;
        }

        /// <summary>
        /// Turns spaces outside double quotes into '\n' and splits on that character, so runs of
        /// spaces leave no empty entries. A token wrapped entirely in quotes loses them: copy "a
        /// b.txt" c gives copy, a b.txt and c. Quotes inside a token stay, and any newline already
        /// in the input also acts as a separator.
        /// </summary>
        public static string[] SplitCommandLine(string commandLine)
        {
            char[] parmChars = commandLine.ToCharArray();
            bool inQuote = false;
            for (int index = 0; index < parmChars.Length; index++)
            {
                if (parmChars[index] == '"')
                    inQuote = !inQuote;
                if (!inQuote && parmChars[index] == ' ')
                    parmChars[index] = '\n';
            }
            string[] _args = (new string(parmChars)).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            for (int _index = 0; _index < _args.Length; _index++)
            {
                string argument = _args[_index];
                if (argument.StartsWith("\"") && argument.EndsWith("\""))
                    _args[_index] = argument.Substring(1, argument.Length - 2);
            }
            return _args;
        }

        /// <summary>
        /// Rewrites only the leading old prefix, and only for that exact cloud name. Other cloud
        /// names, or the old prefix appearing later in the folder name, pass through unchanged.
        /// </summary>
        internal static string FixOneDriveFolderName(string cloudName, string folderName)
        {
            if (cloudName == "OneDrive" && folderName.StartsWith("SkyDrive"))
            {
                folderName = System.Text.RegularExpressions.Regex.Replace(folderName, "^SkyDrive", "OneDrive");
            }

            return folderName;
        }

        /// <summary>
        /// Converts the element's desired size from device-independent units to physical pixels
        /// using the display's DPI transform. The temporary HwndSource supplies that matrix and is
        /// disposed straight after. An element with no measure pass yet is first measured with
        /// unlimited space. The cast to Vector applies only the scaling, not any translation.
        /// </summary>
        internal static System.Windows.Size GetElementPixelSize(System.Windows.UIElement element)
        {
            System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(element);
            System.Windows.Media.Matrix transformToDevice;
            if (source != null) // element has already been shown
            {
                transformToDevice = source.CompositionTarget.TransformToDevice;
            }
            else // pretend we are rendering to a window
            {
                using (var tmpSource = new System.Windows.Interop.HwndSource(new System.Windows.Interop.HwndSourceParameters()))
                {
                    transformToDevice = tmpSource.CompositionTarget.TransformToDevice;
                }
            }

            if (element.DesiredSize == new System.Windows.Size(0, 0))
            {
                element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return (System.Windows.Size)transformToDevice.Transform((System.Windows.Vector)element.DesiredSize);
        }

        /// <summary>
        /// Multiplies the strip's current ImageScalingSize by the DPI zoom and then turns AutoSize
        /// off. Each call scales the size it finds, so a second call on the same strip enlarges it
        /// again.
        /// </summary>
        internal static void ScaleToolStrip(System.Windows.Forms.ToolStrip tmpStrip)
        {
            using (System.Drawing.Graphics g = tmpStrip.CreateGraphics())
            {
                float dpi = System.Math.Max(g.DpiX, g.DpiY);
                // Rounds the zoom down to a multiple of 0.5. At 144 dpi, 150 / 50 * 50 gives 150,
                // so zoom is 1.5. At 120 dpi, integer division turns 125 into 100, so zoom is 1.0
                // and nothing changes.
                double zoom = (int)System.Math.Floor(dpi / 96.0 * 100) / 50 * 50 / 100.0;

                if (zoom > 1)
                {
                    var newWidth = (int)(tmpStrip.ImageScalingSize.Width * zoom);
                    var newHeight = (int)(tmpStrip.ImageScalingSize.Height * zoom);

                    tmpStrip.ImageScalingSize = new System.Drawing.Size(newWidth, newHeight);
                    tmpStrip.AutoSize = false;
                }
            }
        }

        /// <summary>
        /// Same rounding and resize as ScaleToolStrip, applied to a context menu strip.
        /// </summary>
        internal static void ScaleContextMenuStrip(System.Windows.Forms.ContextMenuStrip tmpStrip)
        {
            using (System.Drawing.Graphics g = tmpStrip.CreateGraphics())
            {
                float dpi = System.Math.Max(g.DpiX, g.DpiY);
                double zoom = (int)System.Math.Floor(dpi / 96.0 * 100) / 50 * 50 / 100.0;

                if (zoom > 1)
                {
                    var newWidth = (int)(tmpStrip.ImageScalingSize.Width * zoom);
                    var newHeight = (int)(tmpStrip.ImageScalingSize.Height * zoom);

                    tmpStrip.ImageScalingSize = new System.Drawing.Size(newWidth, newHeight);
                    tmpStrip.AutoSize = false;
                }
            }
        }

        /// <summary>
        /// Takes DPI from the given control, because an ImageList has no graphics of its own. Each
        /// scaled side is capped at 255: a 192-pixel side at zoom 1.5 would be 288 and becomes 255.
        /// </summary>
        internal static void ScaleImageList(System.Windows.Forms.ImageList tmpImgList, System.Windows.Forms.Control uc)
        {
            using (System.Drawing.Graphics g = uc.CreateGraphics())
            {
                float dpi = System.Math.Max(g.DpiX, g.DpiY);
                double zoom = (int)System.Math.Floor(dpi / 96.0 * 100) / 50 * 50 / 100.0;

                if (zoom > 1)
                {
                    var newWidth = (int)(tmpImgList.ImageSize.Width * zoom);
                    if (newWidth >= 256)
                    { newWidth = 255; }

                    var newHeight = (int)(tmpImgList.ImageSize.Height * zoom);
                    if (newHeight >= 256)
                    { newHeight = 255; }

                    tmpImgList.ImageSize = new System.Drawing.Size(newWidth, newHeight);
                }
            }
        }

        /// <summary>
        /// When zoom exceeds 1, returns a new resized bitmap with each side capped at 255, as in
        /// ScaleImageList. Otherwise it returns the same instance it was given. The old image is
        /// never disposed here.
        /// </summary>
        internal static System.Drawing.Image ScaleImage(System.Drawing.Image oldImg, System.Windows.Forms.Control uc)
        {
            using (System.Drawing.Graphics g = uc.CreateGraphics())
            {
                float dpi = System.Math.Max(g.DpiX, g.DpiY);
                double zoom = (int)System.Math.Floor(dpi / 96.0 * 100) / 50 * 50 / 100.0;

                if (zoom > 1)
                {
                    var newWidth = (int)(oldImg.Width * zoom);
                    if (newWidth >= 256)
                    { newWidth = 255; }

                    var newHeight = (int)(oldImg.Height * zoom);
                    if (newHeight >= 256)
                    { newHeight = 255; }

                    return new System.Drawing.Bitmap(oldImg, new System.Drawing.Size(newWidth, newHeight));

                }

                return oldImg;
            }

        }

        /// <summary>
        /// The style is enabled first because WinForms rejects a transparent BackColor on a control
        /// without SupportsTransparentBackColor; reversing the two lines would throw.
        /// </summary>
        public static void SetTransparentTextBox(System.Windows.Forms.TextBox txtSearch)
        {
            SetControlStyle(txtSearch, System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
            txtSearch.BackColor = System.Drawing.Color.Transparent;
        }

        /// <summary>
        /// SetStyle is protected on Control, so it is looked up and invoked through reflection on
        /// the base type. Returns false for a null control or when the method is not found, and
        /// true once the call has been made.
        /// </summary>
        public static bool SetControlStyle(System.Windows.Forms.Control c, System.Windows.Forms.ControlStyles flag, bool value)
        {
            bool return_value = false;
            System.Type typeControl = typeof(System.Windows.Forms.Control);
            System.Reflection.MethodInfo mi = typeControl.GetMethod("SetStyle",
              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            if (mi != null)
            {
                if (c != null)
                {
                    mi.Invoke(c, new object[] { flag, value });
                    return_value = true;
                }
            }
            return return_value;
        }

        #endregion Methods


    }
}
