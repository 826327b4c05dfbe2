/*
 * Shows a native shell browse dialog, either for folders or, when built by CreatePrinterDialog or
 * CreateComputerDialog, in a mode marked by flag bit 8192 or 4096. The setters only store options
 * in fields. RunDialog turns those fields into flag bits, resolves a root item, allocates native
 * buffers and passes BrowseCallback to the native call. It then reads the result back into
 * selectedPath. BrowseCallback uses selectedPath, editHandle and flags to preselect a path and
 * keep the edit box and OK state in step with the selection. The finally block in RunDialog frees
 * the root item, the returned item and both buffers, so each run starts without them.
 */
using System;
using System.Runtime.InteropServices;

namespace App.FolderDialog {
	/// <summary>
	/// Prompts the user to select a folder, a printer or a computer.
	/// </summary>
internal
	class FolderBrowser : System.Windows.Forms.CommonDialog {

		/// <summary>
		/// Buffers are MaxPath times the system character size, for example 520 bytes when that
		/// size is 2.
		/// </summary>
		private static readonly int MaxPath = 260;

		/// <summary>
		/// Kept in a field while the native dialog runs, so the delegate handed to native code
		/// stays referenced until RunDialog clears it in its finally block.
		/// </summary>
		private wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.BrowseCallbackDelegate callback;

		private string description;
		private System.Environment.SpecialFolder rootFolder;
		private string selectedPath;
		/// <summary>
		/// When true, the next GetSelectedPath demands path-discovery permission for selectedPath
		/// before returning it.
		/// </summary>
		private bool selectedPathNeedsCheck;

		private bool showNewFolderButton;
		private bool showEditBox;
		private bool showUsageHint;
		private bool useNewStyle = true;
		private bool selectionEditEnabled = true;
		private bool includeFiles;

		/// <summary>
		/// Holds the mode bits added by InitPrinterDialog or InitComputerDialog, plus the option
		/// bits RunDialog sets before each call. BrowseCallback reads it during the dialog.
		/// </summary>
		private int flags;
		private IntPtr editHandle;
		/// <summary>
		/// Root item of the tree. Init methods set it ahead of time; otherwise RunDialog resolves
		/// it. It is freed and zeroed after every run.
		/// </summary>
		private IntPtr rootPidl;

		/// <summary>
		/// Creates a new folder browser. The default root folder is the desktop.
		/// </summary>
	public
		FolderBrowser() {
			Reset();
			}

#pragma warning disable 1591
		public static FolderBrowser CreatePrinterDialog() {
			FolderBrowser dialog = new FolderBrowser();
			dialog.InitPrinterDialog();
			return dialog;
		}

		public static FolderBrowser CreateComputerDialog() {
			FolderBrowser dialog = new FolderBrowser();
			dialog.InitComputerDialog();
			return dialog;
		}
#pragma warning restore 1591

		private void InitPrinterDialog() {
			// The mode bit is added once, right after construction. Resolving the root here means
			// RunDialog skips its rootFolder lookup for this run.
			flags += 8192;
			Description = "Select a printer:";
			wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellNative.Ia0uH5cLIEl(IntPtr.Zero, 4, ref rootPidl);
			// These setters only change fields, which take effect when RunDialog builds the flag
			// bits.
			SetShowNewFolderButton(false);
			SetShowEditBox(false);
		}

		private void InitComputerDialog() {
			flags += 4096;
			Description = "Select a computer:";
			wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellNative.Ia0uH5cLIEl(IntPtr.Zero, 18, ref rootPidl);
			SetShowNewFolderButton(false);
			SetShowEditBox(false);
		}

		/// <summary>
		/// Always returns 0. Only messages 1 and 2 are handled; any other message does nothing.
		/// </summary>
		private int BrowseCallback(IntPtr hwnd, int message, IntPtr lParam, IntPtr data) {
			switch (message) {
			case 2:
				IntPtr pidl = lParam;
				if (pidl != IntPtr.Zero) {
					// In printer or computer mode, message 1125 is sent with 1 and no path is
					// converted.
					if ((flags & 8192) == 8192 || (flags & 4096) == 4096) {
						wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.UserNative.KbYuHOThmm4(new HandleRef(null, hwnd), 1125, 0, 1);
						break;
						}
					// The buffer is freed right after the string is read, so path is a managed
					// copy and nothing leaks on the break paths below.
					var buffer = Marshal.AllocHGlobal(MaxPath * Marshal.SystemDefaultCharSize);
					var isFileSystem = wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellNative.RH3uHyng3Ke(pidl, buffer);
					var path = Marshal.PtrToStringAuto(buffer);
					Marshal.FreeHGlobal(buffer);
					// Sends 1 only when the item converts to a file-system path, and 0 otherwise.
					wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.UserNative.KbYuHOThmm4(new HandleRef(null, hwnd), 1125, 0, isFileSystem ? 1 : 0);
					if (!isFileSystem || string.IsNullOrEmpty(path)) break;
					// editHandle is nonzero only if message 1 found an "Edit" child window during
					// this run.
					if (showEditBox && selectionEditEnabled && editHandle != IntPtr.Zero) {
						wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.UserNative.G2MuH7VfJUe(editHandle, path);
						}
					if ((flags & 4) != 4) break;
					wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.UserNative.OyDuHRCkuNZ(new HandleRef(null, hwnd), 1124, 0, path);
					}
				break;
			case 1:
				// An empty selectedPath skips both the preselection and the edit box lookup, so
				// editHandle stays zero for the whole run.
				if (selectedPath.Length != 0) {
					wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.UserNative.OyDuHRCkuNZ(new HandleRef(null, hwnd), 1127,
					1, selectedPath);
					if (showEditBox && selectionEditEnabled) {
						editHandle = wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.UserNative.LP6uHs03GbV(new HandleRef(null, hwnd), IntPtr.Zero, "Edit", null);
						wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.UserNative.G2MuH7VfJUe(editHandle, selectedPath);
						}
					}
				break;
				}
			return 0;
		}

		/// <summary>
		/// Fills a one-element array through the native call and returns its only entry. The
		/// finally block in RunDialog uses it to free item pointers.
		/// </summary>
		private static wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellMalloc GetShellMalloc() {
			var mallocs = new wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellMalloc[1];
			wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellNative.eequHHZpMxQ(mallocs);
			return mallocs[0];
		}

	    /// <summary>
		/// Resets all properties to their default values.
		/// </summary>
	public
		override void Reset() {
			// flags, showUsageHint and selectionEditEnabled are left as they are, so a mode bit
			// added by an Init method survives the Reset that the constructor runs first.
			rootFolder = System.Environment.SpecialFolder.Desktop;
			description = string.Empty;
			selectedPath = string.Empty;
			selectedPathNeedsCheck = false;
			showNewFolderButton = true;
			showEditBox = true;
			useNewStyle = true;
			includeFiles = false;
			editHandle = IntPtr.Zero;
			rootPidl = IntPtr.Zero;
		}

		/// <summary>
		/// Displays the dialog to the user.
		/// </summary>
		/// <param name="hwndOwner">Window handle</param>
		/// <returns>True if a selection was made</returns>
		/// <exception cref="InvalidOperationException">Root item for folder browser does not exist</exception>
	protected
		override bool RunDialog(IntPtr hwndOwner) {
			var res = false;
			// Tries rootFolder first, then the fixed value 0. If both give no item, the dialog
			// cannot open and an exception is thrown.
			if (rootPidl == IntPtr.Zero) {
				wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellNative.Ia0uH5cLIEl(hwndOwner, (int)rootFolder, ref rootPidl);
				if (rootPidl == IntPtr.Zero) {
					wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellNative.Ia0uH5cLIEl(hwndOwner, 0, ref rootPidl);
					if (rootPidl == IntPtr.Zero) {
						throw new InvalidOperationException("FolderBrowserDialogNoRootFolder");
						}
					}
				}

			// Cleared so the callback never writes to an edit window left over from an earlier
			// run.
			editHandle = IntPtr.Zero;
			// Options become flag bits just before the call, so setters take effect on the next
			// RunDialog. The bits of an earlier run are cleared first; the mode bits stay.
			flags &= ~(16384 | 64 | 512 | 16 | 256);
			if (includeFiles) {
				flags |= 16384;
				}
			if (useNewStyle) {
				flags |= 64;
				}
			if (!showNewFolderButton) {
				flags |= 512;
				}
			if (showEditBox) {
				flags |= 16;
				}
			if (showUsageHint) {
				flags |= 256;
				}
			// Runs only when cross-thread checks are enabled, and before any native memory is
			// allocated.
			if (System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls && System.Windows.Forms.Application.OleRequired() != System.Threading.ApartmentState.STA) throw new System.Threading.ThreadStateException("DebuggingException: ThreadMustBeSTA");
			var pidl = IntPtr.Zero;
			var displayNameBuffer = IntPtr.Zero;
			var pathBuffer = IntPtr.Zero;
			try {
				var browseInfo = new wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.BrowseInfo();
				displayNameBuffer = Marshal.AllocHGlobal(MaxPath * Marshal.SystemDefaultCharSize);
				pathBuffer = Marshal.AllocHGlobal(MaxPath * Marshal.SystemDefaultCharSize);
				callback = BrowseCallback;
				browseInfo.T6suHKwo55y = rootPidl;
				browseInfo.jyPuHCEbG0b = hwndOwner;
				browseInfo.SDguHF7e8S2 = displayNameBuffer;
				browseInfo.lk8uHYi3ZLd = description;
				browseInfo.QjouHTVsAdw = flags;
				browseInfo.AtOuHnJf7X5 = callback;
				browseInfo.z4OuHxoLbTP = IntPtr.Zero;
				browseInfo.JCJuHtyHc6c = 0;
				// A zero result leaves res false and selectedPath unchanged.
				pidl = wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellNative.uYnuHkFWNJJ(browseInfo);
				// In printer or computer mode the answer is read from the display-name buffer, and
				// selectedPathNeedsCheck is not set.
				if ((flags & 8192) == 8192 || (flags & 4096) == 4096) {
					if (pidl != IntPtr.Zero) {
						selectedPath = Marshal.PtrToStringAuto(browseInfo.SDguHF7e8S2);
						res = true;
						}
					} else if (pidl != IntPtr.Zero) {
					// Converts the returned item into pathBuffer and marks the path for a
					// permission check on its next read.
					wMOKbYZNUJ9nC2m7r5W.SPeO9KZsnq0CcedaiM2.ShellNative.RH3uHyng3Ke(pidl, pathBuffer);
					selectedPathNeedsCheck = true;
					selectedPath = Marshal.PtrToStringAuto(pathBuffer);
					res = true;
					}
				} finally {
				// Frees rootPidl even when an Init method set it. A later run of the same instance
				// therefore resolves its root from rootFolder, while the mode bit in flags stays.
				var malloc = GetShellMalloc();
				malloc.MKXPnOgDlDj(rootPidl);
				rootPidl = IntPtr.Zero;
				if (pidl != IntPtr.Zero) {
					malloc.MKXPnOgDlDj(pidl);
					}
				if (pathBuffer != IntPtr.Zero) {
					Marshal.FreeHGlobal(pathBuffer);
					}
				if (displayNameBuffer != IntPtr.Zero) {
					Marshal.FreeHGlobal(displayNameBuffer);
					}
				callback = null;
				}
			return res;
			}

		/// <summary>
		/// Text shown above the tree in the dialog.
		/// </summary>
	public
		string Description {
			get		{ return description; }
			// Null becomes an empty string, so the getter and the native call never see null.
			set		{ description = value == null ? string.Empty : value; }
			}

		/// <summary>
		/// Location to begin browsing for directories.
		/// </summary>
		/// <value>Enumeration that determines starting location</value>
	public
		System.Environment.SpecialFolder GetRootFolder() {
			return rootFolder;
			}

	public
		void SetRootFolder(System.Environment.SpecialFolder value) {
			// Rejects any value that is not a defined SpecialFolder member, so the cast in
			// RunDialog always gets a named folder.
			if (!System.Enum.IsDefined(typeof(System.Environment.SpecialFolder), value)) throw new System.ComponentModel.InvalidEnumArgumentException("value", (int)value, typeof(System.Environment.SpecialFolder));
			rootFolder = value;
			}

		/// <summary>
		/// Retrieves the selected path.
		/// </summary>
		/// <value>Value of selected path</value>
	public
		string GetSelectedPath() {
			// If Demand throws, the flag stays set and the next read demands again. After a
			// successful demand, later reads return directly.
			if ((selectedPath != null) && (selectedPath.Length != 0) && selectedPathNeedsCheck) {
				var permission = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.PathDiscovery, selectedPath);
				permission.Demand();
				selectedPathNeedsCheck = false;
				}
			return selectedPath;
			}

	public
		void SetSelectedPath(string value) {
			// Null is stored as an empty string. The flag forces a permission demand on the next
			// GetSelectedPath.
			selectedPath = value == null ? string.Empty : value;
			selectedPathNeedsCheck = true;
			}

		/// <summary>
		/// Whether the dialog shows a "New Folder" button
		/// </summary>
	public
		bool GetShowNewFolderButton() {
			return showNewFolderButton;
			}

	public
		void SetShowNewFolderButton(bool value) {
			showNewFolderButton = value;
			}

		/// <summary>
		/// Whether the dialog shows an edit box
		/// </summary>
	public
		bool GetShowEditBox() {
			return showEditBox;
			}

	public
		void SetShowEditBox(bool value) {
			showEditBox = value;
			}

	public
		bool GetUseNewStyle() {
			return useNewStyle;
			}

	public
		void SetUseNewStyle(bool value) {
			useNewStyle = value;
			}

	public
		bool GetIncludeFiles() {
			return includeFiles;
			}

	public
		void SetIncludeFiles(bool value) {
			includeFiles = value;
			}

	public
		bool GetSelectionEditEnabled() {
			return selectionEditEnabled;
			}

	public
		void SetSelectionEditEnabled(bool value) {
			selectionEditEnabled = value;
			}

	public
		bool GetShowUsageHint() {
			return showUsageHint;
			}

	public
		void SetShowUsageHint(bool value) {
			showUsageHint = value;
			}

		/// <summary>
		/// Raised when the user clicks the Help button on the dialog box.
		/// </summary>
	public
		event EventHandler HelpRequested {
			// Forwards handlers to the HelpRequest event inherited from CommonDialog.
			add		{ HelpRequest += value; }
			remove	{ HelpRequest -= value; }
			}
		}
	}
