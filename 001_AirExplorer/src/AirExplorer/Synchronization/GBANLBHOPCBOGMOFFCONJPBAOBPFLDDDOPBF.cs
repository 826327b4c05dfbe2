namespace AirExplorer.Synchronization
{
    using System;
    using System.Xml;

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


    internal class MirrorSyncConfiguration : SyncConfiguration
    {
        public MirrorSyncConfiguration()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            this.OnlyExistsOnLeft = SyncAction.CopyLeftToRight;
            this.OnlyExistsOnRight = SyncAction.DeleteRight;
            this.LeftIsNewer = SyncAction.CopyLeftToRight;
            // Left always wins: even when the right copy is newer, it is overwritten from the
            // left.
            this.RightIsNewer = SyncAction.CopyLeftToRight;
            this.Description = Languages.LanguageManager.GetCurrent().GetText("MIRRORDESC");
            this.Name = Languages.LanguageManager.GetCurrent().GetText("MIRROR");
            this.TypeName = "Mirror";
        }
    }


    internal class MirrorUpdateSyncConfiguration : SyncConfiguration
    {
        public MirrorUpdateSyncConfiguration()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            this.OnlyExistsOnLeft = SyncAction.CopyLeftToRight;
            // Unlike Update, files found only on the right are deleted, so the right side ends up
            // holding only what the left has.
            this.OnlyExistsOnRight = SyncAction.DeleteRight;
            this.LeftIsNewer = SyncAction.CopyLeftToRight;
            // A newer right copy is kept rather than overwritten, which is the only difference
            // from Mirror.
            this.RightIsNewer = SyncAction.DoNothing;
            this.Description = Languages.LanguageManager.GetCurrent().GetText("MIRRORUPDATEDESC");
            this.Name = Languages.LanguageManager.GetCurrent().GetText("MIRRORUPDATE");
            this.TypeName = "MirrorUpdate";
        }
    }


    internal class UpdateSyncConfiguration : SyncConfiguration
    {
        public UpdateSyncConfiguration()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            this.OnlyExistsOnLeft = SyncAction.CopyLeftToRight;
            // Nothing is ever removed from the right; this mode only adds and refreshes from the
            // left.
            this.OnlyExistsOnRight = SyncAction.DoNothing;
            this.LeftIsNewer = SyncAction.CopyLeftToRight;
            this.RightIsNewer = SyncAction.DoNothing;
            this.Description = Languages.LanguageManager.GetCurrent().GetText("UPDATEDESC");
            this.Name = Languages.LanguageManager.GetCurrent().GetText("UPDATE");
            this.TypeName = "Update";
        }
    }


    internal class BidirectionalSyncConfiguration : SyncConfiguration
    {
        public BidirectionalSyncConfiguration()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            this.OnlyExistsOnLeft = SyncAction.CopyLeftToRight;
            // The only preset that writes to the left side, so either side may be changed by a
            // run.
            this.OnlyExistsOnRight = SyncAction.CopyRightToLeft;
            this.LeftIsNewer = SyncAction.CopyLeftToRight;
            this.RightIsNewer = SyncAction.CopyRightToLeft;
            this.Description = Languages.LanguageManager.GetCurrent().GetText("BIDIRECTIONALDESC");
            this.Name = Languages.LanguageManager.GetCurrent().GetText("BIDIRECTIONAL");
            this.TypeName = "Bidirectional";
        }
    }


    internal class CustomSyncConfiguration : SyncConfiguration
    {
        public CustomSyncConfiguration()
        {
            AirExplorer.Core.RuntimeCheck.Run();
            // Defaults match MirrorUpdate until Load or the user sets other actions; Name and
            // Description still come from the CUSTOM texts.
            this.OnlyExistsOnLeft = SyncAction.CopyLeftToRight;
            this.OnlyExistsOnRight = SyncAction.DeleteRight;
            this.LeftIsNewer = SyncAction.CopyLeftToRight;
            this.RightIsNewer = SyncAction.DoNothing;
            this.Description = Languages.LanguageManager.GetCurrent().GetText("CUSTOMDESC");
            this.Name = Languages.LanguageManager.GetCurrent().GetText("CUSTOM");
            this.TypeName = "Custom";
        }
    }
}
