namespace AirExplorer.Synchronization
{
    using System;
    using System.Xml;
    using CloudClient.Sync;

#if SYNC_CONFIGURATION_BASE_COPY
    internal abstract class SyncConfiguration
    {
        public SyncAction OnlyExistsOnLeft;
        public SyncAction OnlyExistsOnRight;
        public SyncAction LeftIsNewer;
        public SyncAction RightIsNewer;
        public string Description;
        public string Name;
        /// <summary>
        /// Written to XML as the Type attribute; Load matches it against the literal names
        /// "Mirror", "MirrorUpdate", "Update" and "Bidirectional".
        /// </summary>
        protected string TypeName;

        /// <summary>
        /// Appends one SyncConf element under e, with the mode name as Type and one property
        /// element per action. Actions are written as their integer values, so the numeric values
        /// of SyncAction must stay stable for saved settings to load back as the same actions.
        /// </summary>
        public void Save(XmlElement e)
        {
            XmlAttribute u;
            XmlElement l;
            XmlDocument d = e.OwnerDocument;
            XmlElement n = d.CreateElement("SyncConf");
            u = d.CreateAttribute("Type");
            u.Value = this.TypeName;
            n.Attributes.Append(u);
            l = d.CreateElement("property");
            u = d.CreateAttribute("OnlyExistsOnLeft");
            u.Value = ((int) this.OnlyExistsOnLeft).ToString();
            l.Attributes.Append(u);
            n.AppendChild(l);
            l = d.CreateElement("property");
            u = d.CreateAttribute("OnlyExistsOnRight");
            u.Value = ((int) this.OnlyExistsOnRight).ToString();
            l.Attributes.Append(u);
            n.AppendChild(l);
            l = d.CreateElement("property");
            u = d.CreateAttribute("LeftIsNewer");
            u.Value = ((int) this.LeftIsNewer).ToString();
            l.Attributes.Append(u);
            n.AppendChild(l);
            l = d.CreateElement("property");
            u = d.CreateAttribute("RightIsNewer");
            u.Value = ((int) this.RightIsNewer).ToString();
            l.Attributes.Append(u);
            n.AppendChild(l);
            e.AppendChild(n);
        }

        /// <summary>
        /// Builds a mode from the first SyncConf child. Only an unrecognized Type, including
        /// "Custom", reads the stored action values; the four preset names give fresh presets, and
        /// any property elements saved with them are ignored.
        /// </summary>
        public static SyncConfiguration Load(XmlNode e)
        {
            XmlNode f = e.SelectSingleNode("SyncConf");
            string a = f.Attributes["Type"].Value;

            string q;
            if ((q = a) != null)
            {
                if (!(q == "Mirror"))
                {
                    if (!(q == "MirrorUpdate"))
                    {
                        if (!(q == "Update"))
                        {
                            if (q == "Bidirectional")
                            {
                                return new BidirectionalSyncConfiguration();
                            }
                        }
                        else
                        {
                            return new UpdateSyncConfiguration();
                        }
                    }
                    else
                    {
                        return new MirrorUpdateSyncConfiguration();
                    }
                }
                else
                {
                    return new MirrorSyncConfiguration();
                }
            }
            // Each action is read back with int.Parse, so a non-numeric attribute throws
            // FormatException, and a missing property node throws before any mode is returned.
            return new CustomSyncConfiguration
            {
                OnlyExistsOnLeft = (SyncAction) int.Parse(f.SelectSingleNode("property/@OnlyExistsOnLeft").Value),
                OnlyExistsOnRight = (SyncAction) int.Parse(f.SelectSingleNode("property/@OnlyExistsOnRight").Value),
                LeftIsNewer = (SyncAction) int.Parse(f.SelectSingleNode("property/@LeftIsNewer").Value),
                RightIsNewer = (SyncAction) int.Parse(f.SelectSingleNode("property/@RightIsNewer").Value)
            };
        }

        protected SyncConfiguration()
        {
            AirExplorer.Core.RuntimeCheck.Run();
        }
    }


#endif

    internal class DefaultSyncOptions : SyncSettings.SyncConfig
    {
        public DefaultSyncOptions()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            this.OnlyExistsOnLeft = SyncAction.CopyToRight;
            this.OnlyExistsOnRight = SyncAction.DeleteRight;
            this.LeftIsNewer = SyncAction.CopyToRight;
            // Left always wins: even when the right copy is newer, it is overwritten from the
            // left.
            this.RightIsNewer = SyncAction.CopyToRight;
            this.Note = Localization2.Localizer.GetInstance().Translate("MIRRORDESC");
            this.DisplayName = Localization2.Localizer.GetInstance().Translate("MIRROR");
            this.ConfigType = "Mirror";
        }
    }


    internal class MirrorUpdateSyncConfig : SyncSettings.SyncConfig
    {
        public MirrorUpdateSyncConfig()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            this.OnlyExistsOnLeft = SyncAction.CopyToRight;
            // Unlike Update, files found only on the right are deleted, so the right side ends up
            // holding only what the left has.
            this.OnlyExistsOnRight = SyncAction.DeleteRight;
            this.LeftIsNewer = SyncAction.CopyToRight;
            // A newer right copy is kept rather than overwritten, which is the only difference
            // from Mirror.
            this.RightIsNewer = SyncAction.NoAction;
            this.Note = Localization2.Localizer.GetInstance().Translate("MIRRORUPDATEDESC");
            this.DisplayName = Localization2.Localizer.GetInstance().Translate("MIRRORUPDATE");
            this.ConfigType = "MirrorUpdate";
        }
    }


    internal class UpdateSyncConfig : SyncSettings.SyncConfig
    {
        public UpdateSyncConfig()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            this.OnlyExistsOnLeft = SyncAction.CopyToRight;
            // Nothing is ever removed from the right; this mode only adds and refreshes from the
            // left.
            this.OnlyExistsOnRight = SyncAction.NoAction;
            this.LeftIsNewer = SyncAction.CopyToRight;
            this.RightIsNewer = SyncAction.NoAction;
            this.Note = Localization2.Localizer.GetInstance().Translate("UPDATEDESC");
            this.DisplayName = Localization2.Localizer.GetInstance().Translate("UPDATE");
            this.ConfigType = "Update";
        }
    }


    internal class BidirectionalSyncConfig : SyncSettings.SyncConfig
    {
        public BidirectionalSyncConfig()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            this.OnlyExistsOnLeft = SyncAction.CopyToRight;
            // The only preset that writes to the left side, so either side may be changed by a
            // run.
            this.OnlyExistsOnRight = SyncAction.CopyToLeft;
            this.LeftIsNewer = SyncAction.CopyToRight;
            this.RightIsNewer = SyncAction.CopyToLeft;
            this.Note = Localization2.Localizer.GetInstance().Translate("BIDIRECTIONALDESC");
            this.DisplayName = Localization2.Localizer.GetInstance().Translate("BIDIRECTIONAL");
            this.ConfigType = "Bidirectional";
        }
    }


    internal class CustomSyncConfig : SyncSettings.SyncConfig
    {
        public CustomSyncConfig()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            // Defaults match MirrorUpdate until Load or the user sets other actions; Name and
            // Description still come from the CUSTOM texts.
            this.OnlyExistsOnLeft = SyncAction.CopyToRight;
            this.OnlyExistsOnRight = SyncAction.DeleteRight;
            this.LeftIsNewer = SyncAction.CopyToRight;
            this.RightIsNewer = SyncAction.NoAction;
            this.Note = Localization2.Localizer.GetInstance().Translate("CUSTOMDESC");
            this.DisplayName = Localization2.Localizer.GetInstance().Translate("CUSTOM");
            this.ConfigType = "Custom";
        }
    }
}
