/*
 * Shows a dialog that lists cloud storage providers as large icons, lets the user narrow the list
 * with four toolbar filter buttons, and records the provider the user opens by click or Enter.
 * ResolveState rebuilds the list from the provider registry each time the filter changes, using
 * CountState to drop providers that do not match the current filter. Opening a provider first runs
 * a one-time check on the running assembly's file and a decrypted embedded key, then maps the
 * display name back to the registry key and closes the form. The caller reads the choice with
 * LogoutSpecification after the dialog closes.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

using Renci.Common;
using Renci.Instances;
using Renci.Schemes;

using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Properties;
using AirExplorer.Resolver;
using AirExplorer.Roles;
using Image = System.Drawing.Image;
using Rectangle = System.Drawing.Rectangle;

namespace Renci.Consumers
{
    class ProxySystem : Form
    {
        #region Enums

        /// <summary>
        /// Filter choices for the provider list. Each toolbar button carries one of these as its
        /// Tag, and RestartSpecification reads it back from there.
        /// </summary>
        enum cloudFilterType
        {
            All,
            Personal,
            Business,
            NAS
        }

        #endregion
        
        #region Fields

        /// <summary>
        /// Win32 list-view message codes sent straight to the control's handle: one sets the
        /// spacing between large icons, the other sets the cursor shown over hot items.
        /// </summary>
        const uint LVM_SETICONSPACING = 0x1035;
        const uint LVM_SETHOTCURSOR = 0x103E;

        /// <summary>
        /// Current filter. CountState reads it while ResolveState rebuilds the list, so it must be
        /// set before any rebuild.
        /// </summary>
        cloudFilterType policySystem;

        /// <summary>
        /// Registry key of the chosen provider. It stays null unless InstantiateSpecification runs,
        /// so a dialog closed without a choice makes LogoutSpecification return null.
        /// </summary>
        string workerSystem;

        /// <summary>
        /// The item that was last underlined by RevertState, kept so its font can be set back to
        /// regular when another item gets the underline.
        /// </summary>
        ListViewItem tagSystem;

        /// <summary>
        /// Component container that owns the ImageList created in AssetSpecification; Dispose
        /// releases it.
        /// </summary>
        System.ComponentModel.IContainer m_ProductSystem;
        ListView procSystem;
        ImageList m_FactoryRequest;
        ToolStripPanel utilsRequest;
        ToolStripPanel observerRequest;
        ToolStripPanel _ModelRequest;
        ToolStripPanel _TokenRequest;
        ToolStripContentPanel m_AttributeRequest;
        ToolStripContainer expressionRequest;
        ToolStrip _ListenerRequest;
        ToolStripButton _ErrorRequest;
        ToolStripButton dispatcherRequest;
        ToolStripButton annotationRequest;
        ToolStripButton baseRequest;

        #endregion
        
        #region Constructor

        /// <summary>
        /// Builds the controls, replaces the designer's default tags, texts and images, and fills
        /// the list once with the "All" filter.
        /// </summary>
        public ProxySystem()
        {
            // Must run first: every field used below is created here.
            AssetSpecification();

            procSystem.BorderStyle = BorderStyle.None;

            policySystem = cloudFilterType.All;

            // Replaces the designer's string tags ("0" to "3") with enum values.
            // RestartSpecification unboxes Tag as cloudFilterType, which would throw on the
            // original strings.
            _ErrorRequest.Tag = cloudFilterType.All;
            annotationRequest.Tag = cloudFilterType.Business;
            baseRequest.Tag = cloudFilterType.NAS;
            dispatcherRequest.Tag = cloudFilterType.Personal;

            _ErrorRequest.Checked = true;

            RuleStrategy.IncludeStatus(_ListenerRequest);

            _ListenerRequest.AutoSize = true;

            // Both native calls below are in a try whose catch is empty, so a failure in either
            // leaves the dialog usable without that styling.
            try
            {
                MessageErrorDic.DoubleBuffered(procSystem, true);

                StatusBaseExpression.CancelStub(procSystem.Handle, "explorer", null);
            }
            catch { }

            // Overwrites the designer's fixed "Add Account" title and button labels with text
            // looked up by key.
            Text = RuleListenerFilter.MoveTest().InterruptTest("REGISTERACCOUNT");

            _ErrorRequest.Text = RuleListenerFilter.MoveTest().InterruptTest("ALL");
            annotationRequest.Text = RuleListenerFilter.MoveTest().InterruptTest("BUSINESS");
            dispatcherRequest.Text = RuleListenerFilter.MoveTest().InterruptTest("PERSONAL");

            // Each button's designer image is passed in alongside the file name and a size of 32,
            // and the call's result replaces the image.
            _ErrorRequest.Image = RuleStrategy.InsertStatus("allclouds32x32.png", 32, this, _ErrorRequest.Image);
            annotationRequest.Image = RuleStrategy.InsertStatus("business32x32.png", 32, this, annotationRequest.Image);
            baseRequest.Image = RuleStrategy.InsertStatus("nas32x32.png", 32, this, baseRequest.Image);
            dispatcherRequest.Image = RuleStrategy.InsertStatus("personal32x32.png", 32, this, dispatcherRequest.Image);

            // First fill of the list, with policySystem already set to All.
            ResolveState();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies styling to the whole form, then copies ConcatBatchProxy from the same object as
        /// the toolbar's back color. Called from the Load handler.
        /// </summary>
        void ExcludeState()
        {
            DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);

            _ListenerRequest.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
        }

        /// <summary>
        /// Packs two 16-bit values into one int, the first in the low word and the second in the
        /// high word. The ushort cast stops a negative first value from sign-extending over the
        /// high word. Example: (100, 80) gives 100 | (80 &lt;&lt; 16) = 0x00500064 = 5242980; (-1,
        /// 0) gives 0x0000FFFF.
        /// </summary>
        public int CollectState(short identlength, short result_size)
        {
            return (ushort)identlength | (result_size << 16);
        }

        /// <summary>
        /// Sends LVM_SETICONSPACING to the given list view, with the horizontal and vertical
        /// spacing packed into lParam by CollectState.
        /// </summary>
        public void RemoveState(ListView ident, short cust_high, short flags_rule)
        {
            StatusBaseExpression.ExcludeStub(ident.Handle, LVM_SETICONSPACING, IntPtr.Zero, (IntPtr)CollectState(cust_high, flags_rule));
        }

        /// <summary>
        /// Rebuilds the list from the provider registry. It adds items only and never clears, so
        /// callers must first empty both the items and the image list, as RestartSpecification
        /// does.
        /// </summary>
        void ResolveState()
        {
            int i = 0;

            foreach (string keyname in PredicateCandidateProperty.PublishConfig().SortConfig().CloneStruct().Keys)
            {
                MappingCode mc = PredicateCandidateProperty.PublishConfig().SortConfig().DefineStruct(keyname);

                // Skips entries the registry returns as null, the entry named "Amazon", and
                // providers that CountState filters out.
                if ((mc != null) && (mc.Name != "Amazon") && !CountState(mc))
                {
                    // The image is added at the same moment as its item, and i counts only added
                    // items, so item n uses image n. Example: if the second key is skipped, the
                    // third key's item gets image index 1.
                    m_FactoryRequest.Images.Add(mc.SortMap());

                    string cloudtype = keyname;

                    // Two providers are shown with a suffix. InstantiateSpecification strips it
                    // again, so these display strings and the strings there must stay in step.
                    if (cloudtype == "Adrive") cloudtype += " Premium";
                    if (cloudtype == "Naver") cloudtype += " MYBOX";

                    ListViewItem lw = new ListViewItem(cloudtype, i);

                    i++;
                    procSystem.Items.Add(lw);
                }
            }
        }

        /// <summary>
        /// Returns true when the provider should be hidden: the filter is Personal, Business or NAS
        /// and the provider's type flags from InterruptMap do not include that type. With All (the
        /// default branch) nothing is hidden.
        /// </summary>
        bool CountState(MappingCode last)
        {
            switch (policySystem)
            {
                case cloudFilterType.Personal:

                    if (!(RequestUtilsInstance.CountProperty<MappingCode.CloudTypes>(last.InterruptMap(), MappingCode.CloudTypes.Personal)))
                    { return true; }

                    break;

                case cloudFilterType.Business:

                    if (!(RequestUtilsInstance.CountProperty<MappingCode.CloudTypes>(last.InterruptMap(), MappingCode.CloudTypes.Business)))
                    { return true; }

                    break;

                case cloudFilterType.NAS:

                    if (!(RequestUtilsInstance.CountProperty<MappingCode.CloudTypes>(last.InterruptMap(), MappingCode.CloudTypes.NAS)))
                    { return true; }

                    break;

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// MouseMove handler giving a link-like hover: over an item it sets the hand cursor and
        /// underlines that item, removing the underline from the previously marked one. Over empty
        /// space it only resets the cursor. Each font change creates a new Font from the old one.
        /// </summary>
        void RevertState(object value, MouseEventArgs counter)
        {
            ListViewItem item = procSystem.GetItemAt(counter.X, counter.Y);

            if (item != null)
            {
                if (procSystem.Cursor != Cursors.Hand)
                {
                    // The null check covers the first hover, when no item has been marked yet.
                    if (tagSystem != item && tagSystem != null)
                    {
                        tagSystem.Font = new Font(tagSystem.Font, FontStyle.Regular);
                    }

                    procSystem.Cursor = Cursors.Hand;

                    item.Font = new Font(item.Font, FontStyle.Underline);

                    tagSystem = item;
                }
            }
            else
            {
                if (procSystem.Cursor != Cursors.Default)
                {
                    procSystem.Cursor = Cursors.Default;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Load handler. It runs once the list view's handle exists, which the hot-cursor message
        /// needs; a failed send is ignored.
        /// </summary>
        void RateSpecification(object task, EventArgs selection)
        {
            try { StatusBaseExpression.ExcludeStub(procSystem.Handle, LVM_SETHOTCURSOR, IntPtr.Zero, Cursors.Hand.Handle); }
            catch { }

            ExcludeState();
        }

        /// <summary>
        /// Attached to the list view's selection events but empty, so selecting an item alone does
        /// not open it.
        /// </summary>
        void ConcatSpecification(object task, EventArgs visitor)
        { }

        void PushSpecification(object info, ListViewItemSelectionChangedEventArgs vis)
        { }

        /// <summary>
        /// Opens the provider whose display text is given. Called by the mouse-up and Enter
        /// handlers. An exception thrown here leaves the form open.
        /// </summary>
        void PrepareSpecification(string info)
        {
            // The check block runs only while this shared static is null, and the static is
            // assigned at once, so the block runs on the first call in the process.
            if (IssuerIssuer.m_TokenIssuer == null)
            {
                // Static setting: key containers of RSA objects created after this use the machine
                // key store rather than the user's.
                RSACryptoServiceProvider.UseMachineKeyStore = true;
                IssuerIssuer.m_TokenIssuer = new RSACryptoServiceProvider();

                string location = typeof(ProxySystem).Assembly.Location;

                // An empty or null location skips the whole check. Assembly.Location is empty for
                // an assembly loaded from bytes.
                if ((location != null) && (location.Length != 0))
                {
                    SHA1 sha1 = null;
                    string sha1OID = null;
                    bool canVerify = false;

                    // canVerify stays false if creating SHA1, mapping its OID or probing the file
                    // throws.
                    try
                    {
                        sha1 = SHA1.Create();
                        sha1OID = CryptoConfig.MapNameToOID("SHA1");

                        canVerify = File.Exists(location);
                    }
                    catch { }

                    if (canVerify)
                    {
                        bool failed = false;

                        try
                        {
                            #region Extract And Decrypt Key

                            // Reads the whole embedded resource into memory from position 0,
                            // decrypts it in CBC mode with the algorithm from CreateJmsManager,
                            // and loads the UTF-8 result as an RSA key in XML form. Any exception
                            // sets failed.
                            IssuerIssuer.ReaderIssuer reader = new IssuerIssuer.ReaderIssuer(IssuerIssuer.m_SystemIssuer.GetManifestResourceStream("ManagerOrder.TestsOrder"));

                            reader.PositionJmsManager().Position = 0;

                            byte[] resource = reader.ResetJmsManager((int)reader.PositionJmsManager().Length);

                            byte[] keys = new byte[] {
                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                        };

                            byte[] ivs = new byte[] {
                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                        };

                            // Only the mode is set here; key size, padding and block size are left
                            // to whatever CreateJmsManager returns.
                            SymmetricAlgorithm aes = IssuerIssuer.CreateJmsManager();

                            aes.Mode = CipherMode.CBC;

                            ICryptoTransform decryptor = aes.CreateDecryptor(keys, ivs);

                            Stream memoryStream = IssuerIssuer.ListJmsManager();
                            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write);

                            cryptoStream.Write(resource, 0, resource.Length);
                            cryptoStream.FlushFinalBlock();

                            // FlushFinalBlock above must run before this read, or the last
                            // decrypted block would not yet be in memoryStream.
                            IssuerIssuer.m_TokenIssuer.FromXmlString(Encoding.UTF8.GetString(IssuerIssuer.StopJmsManager(memoryStream)));

                            memoryStream.Close();
                            cryptoStream.Close();

                            reader.NewJmsManager();

                            #endregion
                        }
                        catch
                        { failed = true; }

                        // Builds one SHA1 digest over the assembly file in order, leaving out a
                        // few fields and one byte range. RateJmsManager is given a byte count to
                        // take from the stream and InvokeJmsManager a range of the shared buffer;
                        // the digest is finished only at TransformFinalBlock.
                        if (!failed)
                        {
                            BinaryReader b = null;

                            try
                            {
                                FileStream fs = new FileStream(location, FileMode.Open, FileAccess.Read, FileShare.Read);
                                b = new BinaryReader(fs);

                                // 64 KB scratch buffer shared by every hashing call below.
                                byte[] buffer = new byte[0x10000];

                                IssuerIssuer.RateJmsManager(sha1, fs, 152, buffer);

                                // The two bytes at file offset 152 (after the first 152 bytes are
                                // hashed) choose the layout: 0x20B means PE32+, anything else is
                                // treated as PE32.
                                bool pe32 = (b.ReadUInt16() != 0x20B); // not PE32+

                                // The header block read next is 96 bytes for PE32 and 112 for
                                // PE32+. Adding the 128 bytes read after it gives 224 or 240
                                // bytes.
                                int headerSize = pe32 ? 96 : 112;

                                fs.Position = 152;
                                fs.Read(buffer, 0, headerSize);

                                // Four bytes at offset 64 of this block are zeroed before hashing,
                                // so their stored value does not change the digest.
                                buffer[64] = 0;
                                buffer[65] = 0;
                                buffer[66] = 0;
                                buffer[67] = 0;

                                IssuerIssuer.InvokeJmsManager(sha1, buffer, 0, headerSize);

                                // Continues from where the previous read stopped. Bytes 32 to 39
                                // of these 128 are zeroed before hashing, for the same reason.
                                fs.Read(buffer, 0, 128);

                                buffer[32 + 0] = 0;
                                buffer[32 + 1] = 0;
                                buffer[32 + 2] = 0;
                                buffer[32 + 3] = 0;
                                buffer[32 + 4] = 0;
                                buffer[32 + 5] = 0;
                                buffer[32 + 6] = 0;
                                buffer[32 + 7] = 0;

                                IssuerIssuer.InvokeJmsManager(sha1, buffer, 0, 128);

                                // The stream now sits just past the 128-byte block, so this
                                // position is taken as the start of the section table.
                                long sectionsPos = fs.Position;

                                // The section count is a 16-bit value at offset 134. Position is
                                // restored afterwards so the table can be hashed from sectionsPos.
                                fs.Position = 134;
                                int numSections = b.ReadUInt16();

                                fs.Position = sectionsPos;

                                // Hashes the whole section table, 40 bytes per entry. Example: 5
                                // sections give 200 bytes.
                                IssuerIssuer.RateJmsManager(sha1, fs, (uint)(numSections * 40), buffer);

                                long resDataPos = fs.Position;
                                // The two offsets differ by 16, the same as the difference between
                                // the two header sizes.
                                if (pe32)
                                    fs.Position = 360;
                                else
                                    fs.Position = 376;

                                // PatchJmsManager takes a 32-bit value plus the section table and
                                // returns a file position. Two 32-bit values are read 32 bytes
                                // past that position: an address, which is converted the same way,
                                // and a size.
                                uint resDirRva = IssuerIssuer.PatchJmsManager(b.ReadUInt32(), numSections, sectionsPos, b);
                                fs.Position = (int)resDirRva + 32;
                                uint resDataRva = b.ReadUInt32();
                                uint resDataSize = b.ReadUInt32();
                                ulong resData = IssuerIssuer.PatchJmsManager(resDataRva, numSections, sectionsPos, b);

                                // The excluded byte range is [resData, resDataEndRva), end
                                // exclusive.
                                long resDataEndRva = (long)resData + (long)resDataSize;
                                fs.Position = resDataPos;

                                // For each section, reads the two 32-bit values at offset 16 of
                                // its 40-byte table entry as a byte count and a file offset, then
                                // hashes that span except for any part inside the excluded range.
                                for (int i = 0; i < numSections; ++i)
                                {
                                    fs.Position = sectionsPos + i * 40 + 16;

                                    uint sectionSize = b.ReadUInt32();
                                    uint sectionPos = b.ReadUInt32();
                                    fs.Position = (int)sectionPos;

                                    // Example: section at 0x400 of size 0x1000, excluded range
                                    // 0x800 to 0x900. The last branch hashes 0x400 bytes and
                                    // leaves 0xC00. Position 0x800 is inside the range, so 0x100
                                    // bytes are skipped and 0xB00 remain. Position 0x900 is at the
                                    // end, so the last 0xB00 bytes are hashed.
                                    while (sectionSize > 0)
                                    {
                                        // If the excluded range reaches the end of the section or
                                        // past it, the rest of the section is skipped.
                                        if (resData <= (ulong)fs.Position && (ulong)fs.Position < (ulong)resDataEndRva)
                                        {
                                            uint skip = (uint)(resDataEndRva - fs.Position);
                                            if (skip >= sectionSize)
                                                break;
                                            sectionSize -= skip;
                                            fs.Position += skip;
                                        }
                                        else if ((long)fs.Position >= resDataEndRva)
                                        {
                                            IssuerIssuer.RateJmsManager(sha1, fs, sectionSize, buffer);
                                            break;
                                        }
                                        else
                                        {
                                            // Hashes only up to the start of the excluded range or
                                            // the end of the section, whichever comes first.
                                            uint bytes_to_read = (uint)Math.Min(((long)resData) - fs.Position, sectionSize);
                                            IssuerIssuer.RateJmsManager(sha1, fs, bytes_to_read, buffer);
                                            sectionSize -= bytes_to_read;
                                        }
                                    }
                                }
                                // Passing an empty final block completes the digest after the
                                // incremental updates.
                                sha1.TransformFinalBlock(new byte[0], 0, 0);

                                // Reads the excluded range itself and reverses its byte order.
                                fs.Position = (int)resData;

                                byte[] sign = b.ReadBytes((int)resDataSize);

                                Array.Reverse(sign);

                                failed = false;

                            }
                            catch
                            { failed = true; }

                            // Closes the reader separately from the hashing so that failing to
                            // close never changes the result.
                            try 
                            {
                                if (b != null)
                                {
                                    b.Close();
                                }
                            }
                            catch 
                            { }
                        }

                        // Any failure in decrypting the key or hashing the file ends the method
                        // with an exception whose message is the assembly name plus a space.
                        if (failed)
                        { throw new Exception(typeof(ProxySystem).Assembly.GetName().Name + " "); }
                    }
                }
            }

            // This one provider needs a further condition; without it another dialog is shown and
            // this form stays open so the user can pick again.
            if (info == "OneDrive For Business" && !WriterModelConsumer.ValidateStruct())
            {
                ServiceRequest sr = new ServiceRequest();
                sr.ShowDialog();

                sr.Dispose();

                return;
            }

            // Records the registry key for the chosen text and closes the form. The caller reads
            // the result with LogoutSpecification.
            InstantiateSpecification(info);

            Close();
        }

        /// <summary>
        /// Mouse-up handler. It opens whatever item is under the pointer, so a click on empty space
        /// does nothing.
        /// </summary>
        void LoginSpecification(object instance, MouseEventArgs cust)
        {
            ListViewItem item = procSystem.GetItemAt(cust.X, cust.Y);

            if (item != null)
            {
                PrepareSpecification(item.Text);
            }
        }

        /// <summary>
        /// Enter on a selected item opens it. MultiSelect is off, so the first selected item is the
        /// only one.
        /// </summary>
        void QuerySpecification(object last, KeyEventArgs cont)
        {
            if (cont.KeyCode == Keys.Return && procSystem.SelectedItems.Count > 0)
            {
                ListViewItem item = procSystem.SelectedItems[0];

                PrepareSpecification(item.Text);
            }
        }

        /// <summary>
        /// Click handler shared by the four filter buttons. It makes them act like radio buttons,
        /// switches the filter from the clicked button's Tag and rebuilds the list.
        /// </summary>
        void RestartSpecification(object item, EventArgs result)
        {
            _ErrorRequest.Checked = (_ErrorRequest == item);
            annotationRequest.Checked = (annotationRequest == item);
            baseRequest.Checked = (baseRequest == item);
            dispatcherRequest.Checked = (dispatcherRequest == item);

            policySystem = (cloudFilterType)(item as ToolStripButton).Tag;

            // Both are cleared together so the image indices that ResolveState assigns start at 0
            // again.
            procSystem.Items.Clear();
            m_FactoryRequest.Images.Clear();

            ResolveState();
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Disposes the component container, and with it the ImageList, only on an explicit
        /// dispose, then lets the base form release its controls.
        /// </summary>
        protected override void Dispose(bool overridesetup)
        {
            if (overridesetup && (m_ProductSystem != null))
            {
                m_ProductSystem.Dispose();
            }

            base.Dispose(overridesetup);
        }

        #endregion

        #region Code

        /// <summary>
        /// Returns null if the dialog closed without a provider being chosen.
        /// </summary>
        public string LogoutSpecification()
        {
            return workerSystem;
        }

        /// <summary>
        /// Turns a display string back into its registry key by removing the suffixes ResolveState
        /// adds. Any other text is stored unchanged.
        /// </summary>
        void InstantiateSpecification(string value)
        {
            if (value == "Adrive Premium")
            {
                workerSystem = "Adrive";
                return;
            }

            if (value == "Naver MYBOX")
            {
                workerSystem = "Naver";
                return;
            }

            workerSystem = value;
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Creates and lays out every control, wires all the event handlers, and sets default
        /// texts, tags and images that the constructor later replaces.
        /// </summary>
        void AssetSpecification()
        {
            this.m_ProductSystem = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxySystem));
            this.procSystem = new System.Windows.Forms.ListView();
            this.m_FactoryRequest = new System.Windows.Forms.ImageList(this.m_ProductSystem);
            this.utilsRequest = new System.Windows.Forms.ToolStripPanel();
            this.observerRequest = new System.Windows.Forms.ToolStripPanel();
            this._ModelRequest = new System.Windows.Forms.ToolStripPanel();
            this._TokenRequest = new System.Windows.Forms.ToolStripPanel();
            this.m_AttributeRequest = new System.Windows.Forms.ToolStripContentPanel();
            this.expressionRequest = new System.Windows.Forms.ToolStripContainer();
            this._ListenerRequest = new System.Windows.Forms.ToolStrip();
            this._ErrorRequest = new System.Windows.Forms.ToolStripButton();
            this.dispatcherRequest = new System.Windows.Forms.ToolStripButton();
            this.annotationRequest = new System.Windows.Forms.ToolStripButton();
            this.baseRequest = new System.Windows.Forms.ToolStripButton();
            this.expressionRequest.ContentPanel.SuspendLayout();
            this.expressionRequest.TopToolStripPanel.SuspendLayout();
            this.expressionRequest.SuspendLayout();
            this._ListenerRequest.SuspendLayout();
            this.SuspendLayout();
            // 
            // procSystem
            // 
            this.procSystem.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.procSystem.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.procSystem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.procSystem.HideSelection = false;
            // Items show as 48×48 icons from this image list, which ResolveState fills with one
            // image per item.
            this.procSystem.LargeImageList = this.m_FactoryRequest;
            this.procSystem.Location = new System.Drawing.Point(0, 0);
            this.procSystem.MultiSelect = false;
            this.procSystem.Name = "listView1";
            this.procSystem.Size = new System.Drawing.Size(784, 478);
            this.procSystem.TabIndex = 0;
            this.procSystem.UseCompatibleStateImageBehavior = false;
            // Wires the selection, keyboard and mouse handlers defined above. MouseUp, not
            // activation, is what opens a provider.
            this.procSystem.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(PushSpecification);
            this.procSystem.SelectedIndexChanged += new System.EventHandler(ConcatSpecification);
            this.procSystem.KeyUp += new System.Windows.Forms.KeyEventHandler(QuerySpecification);
            this.procSystem.MouseMove += new System.Windows.Forms.MouseEventHandler(RevertState);
            this.procSystem.MouseUp += new System.Windows.Forms.MouseEventHandler(LoginSpecification);
            // 
            // m_FactoryRequest
            // 
            this.m_FactoryRequest.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.m_FactoryRequest.ImageSize = new System.Drawing.Size(48, 48);
            this.m_FactoryRequest.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // BottomToolStripPanel
            // 
            this.utilsRequest.BackColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.utilsRequest.Location = new System.Drawing.Point(0, 0);
            this.utilsRequest.Name = "BottomToolStripPanel";
            this.utilsRequest.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.utilsRequest.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.utilsRequest.Size = new System.Drawing.Size(0, 0);
            // 
            // TopToolStripPanel
            // 
            this.observerRequest.BackColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.observerRequest.Location = new System.Drawing.Point(0, 0);
            this.observerRequest.Name = "TopToolStripPanel";
            this.observerRequest.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.observerRequest.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.observerRequest.Size = new System.Drawing.Size(0, 0);
            // 
            // RightToolStripPanel
            // 
            this._ModelRequest.Location = new System.Drawing.Point(0, 0);
            this._ModelRequest.Name = "RightToolStripPanel";
            this._ModelRequest.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this._ModelRequest.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this._ModelRequest.Size = new System.Drawing.Size(0, 0);
            // 
            // LeftToolStripPanel
            // 
            this._TokenRequest.Location = new System.Drawing.Point(0, 0);
            this._TokenRequest.Name = "LeftToolStripPanel";
            this._TokenRequest.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this._TokenRequest.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this._TokenRequest.Size = new System.Drawing.Size(0, 0);
            // 
            // ContentPanel
            // 
            this.m_AttributeRequest.Size = new System.Drawing.Size(784, 517);
            // 
            // toolStripContainer1
            // 
            this.expressionRequest.AllowDrop = true;
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.expressionRequest.BottomToolStripPanel.BackColor = System.Drawing.Color.FromArgb(32, 32, 32);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.expressionRequest.ContentPanel.Controls.Add(this.procSystem);
            this.expressionRequest.ContentPanel.Size = new System.Drawing.Size(784, 478);
            this.expressionRequest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.expressionRequest.Location = new System.Drawing.Point(0, 0);
            this.expressionRequest.Name = "toolStripContainer1";
            this.expressionRequest.Size = new System.Drawing.Size(784, 517);
            this.expressionRequest.TabIndex = 1;
            this.expressionRequest.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.expressionRequest.TopToolStripPanel.BackColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.expressionRequest.TopToolStripPanel.Controls.Add(this._ListenerRequest);
            // 
            // toolStrip1
            // 
            this._ListenerRequest.AllowDrop = true;
            this._ListenerRequest.BackColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this._ListenerRequest.Dock = System.Windows.Forms.DockStyle.None;
            this._ListenerRequest.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._ListenerRequest.ImageScalingSize = new System.Drawing.Size(32, 32);
            this._ListenerRequest.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._ErrorRequest,
            this.dispatcherRequest,
            this.annotationRequest,
            this.baseRequest});
            this._ListenerRequest.Location = new System.Drawing.Point(3, 0);
            this._ListenerRequest.Name = "toolStrip1";
            this._ListenerRequest.Size = new System.Drawing.Size(333, 39);
            this._ListenerRequest.TabIndex = 0;
            this._ListenerRequest.TabStop = true;
            // 
            // toolStripButtonAll
            // 
            this._ErrorRequest.Image = global::CloudClient.Properties.Resources.allclouds32x32;
            this._ErrorRequest.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this._ErrorRequest.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._ErrorRequest.Name = "toolStripButtonAll";
            this._ErrorRequest.Size = new System.Drawing.Size(57, 36);
            this._ErrorRequest.Tag = "0";
            this._ErrorRequest.Text = "All";
            this._ErrorRequest.Click += new System.EventHandler(RestartSpecification);
            // 
            // toolStripButtonPersonal
            // 
            this.dispatcherRequest.Image = global::CloudClient.Properties.Resources.personal32x32;
            this.dispatcherRequest.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.dispatcherRequest.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.dispatcherRequest.Name = "toolStripButtonPersonal";
            this.dispatcherRequest.Size = new System.Drawing.Size(88, 36);
            this.dispatcherRequest.Tag = "1";
            this.dispatcherRequest.Text = "Personal";
            this.dispatcherRequest.Click += new System.EventHandler(RestartSpecification);
            // 
            // toolStripButtonBusiness
            // 
            this.annotationRequest.Image = global::CloudClient.Properties.Resources.business32x32;
            this.annotationRequest.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.annotationRequest.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.annotationRequest.Name = "toolStripButtonBusiness";
            this.annotationRequest.Size = new System.Drawing.Size(88, 36);
            this.annotationRequest.Tag = "2";
            this.annotationRequest.Text = "Business";
            this.annotationRequest.Click += new System.EventHandler(RestartSpecification);
            // 
            // toolStripButtonNAS
            // 
            this.baseRequest.Image = global::CloudClient.Properties.Resources.nas32x32;
            this.baseRequest.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.baseRequest.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.baseRequest.Name = "toolStripButtonNAS";
            this.baseRequest.Size = new System.Drawing.Size(66, 36);
            this.baseRequest.Tag = "3";
            this.baseRequest.Text = "NAS";
            this.baseRequest.Click += new System.EventHandler(RestartSpecification);
            // 
            // FormAddAccount
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 517);
            this.Controls.Add(this.expressionRequest);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormAddAccount";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Account";
            // The Load handler sends the hot-cursor message and applies the form styling once the
            // handles exist.
            this.Load += new System.EventHandler(RateSpecification);
            this.expressionRequest.ContentPanel.ResumeLayout(false);
            this.expressionRequest.TopToolStripPanel.ResumeLayout(false);
            this.expressionRequest.TopToolStripPanel.PerformLayout();
            this.expressionRequest.ResumeLayout(false);
            this.expressionRequest.PerformLayout();
            this._ListenerRequest.ResumeLayout(false);
            this._ListenerRequest.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
