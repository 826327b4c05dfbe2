using System;

namespace SyncSettings;

using System.Xml;
using CloudClient.Sync;
using AirExplorer.Synchronization;

abstract internal partial class SyncConfig {
  public string DisplayName = "";
  public string Note = "";
  public SyncAction OnlyExistsOnLeft = SyncAction.CopyToRight;
  public SyncAction OnlyExistsOnRight = SyncAction.DeleteRight;
  public SyncAction LeftIsNewer = SyncAction.CopyToRight;
  public SyncAction RightIsNewer = SyncAction.NoAction;
  public bool CompareHash;
  public string Filter = "";
  public bool FilterWhileComparing;
  public bool SyncOnlyRoot;
  public bool DontSyncOldFiles;
  public int OldFilesValue = 7;
  public TimeUnits OldFilesUnit = TimeUnits.Days;
  /// <summary>
  /// Written as the Type attribute. LoadFromXml picks the subclass from it, and any value it does
  /// not list loads as CustomSyncConfig.
  /// </summary>
  protected string ConfigType;

  /// <summary>
  /// Turns OldFilesValue into a span in its unit. For example, 7 with Day gives 7 days, and 7 with
  /// Hour gives 7 hours. Any unit not listed is treated as hours.
  /// </summary>
  public TimeSpan OldFilesSpan() {
    switch (OldFilesUnit) {
      case TimeUnits.Days:
        return new TimeSpan(OldFilesValue, 0, 0, 0);
      case TimeUnits.Hours:
        return new TimeSpan(0, OldFilesValue, 0, 0);
      case TimeUnits.Minutes:
        return new TimeSpan(0, 0, OldFilesValue, 0);
      default:
        return new TimeSpan(0, OldFilesValue, 0, 0);
    }
  }

  public void SaveToXml(XmlElement a) {
    XmlDocument i = a.OwnerDocument;
    XmlAttribute c;
    XmlElement d;
    // Each setting goes in its own property element. The loader finds it by attribute name, so the
    // order of elements does not matter.
    XmlElement e = i.CreateElement("SyncConf");
    c = i.CreateAttribute("Type");
    c.Value = ConfigType;
    e.Attributes.Append(c);
    d = i.CreateElement("property");
    c = i.CreateAttribute("OnlyExistsOnLeft");
    // Enums are saved as integers, so reordering SyncAction changes what saved files mean.
    c.Value = ((int)OnlyExistsOnLeft).ToString();
    d.Attributes.Append(c);
    e.AppendChild(d);
    d = i.CreateElement("property");
    c = i.CreateAttribute("OnlyExistsOnRight");
    c.Value = ((int)OnlyExistsOnRight).ToString();
    d.Attributes.Append(c);
    e.AppendChild(d);
    d = i.CreateElement("property");
    c = i.CreateAttribute("LeftIsNewer");
    c.Value = ((int)LeftIsNewer).ToString();
    d.Attributes.Append(c);
    e.AppendChild(d);
    d = i.CreateElement("property");
    c = i.CreateAttribute("RightIsNewer");
    c.Value = ((int)RightIsNewer).ToString();
    d.Attributes.Append(c);
    e.AppendChild(d);
    d = i.CreateElement("property");
    c = i.CreateAttribute("CompareHash");
    var x = c;
    var h = CompareHash;
    // bool.ToString gives "True" or "False", which Boolean.Parse reads back on load.
    x.Value = h.ToString();
    d.Attributes.Append(c);
    e.AppendChild(d);
    d = i.CreateElement("property");
    c = i.CreateAttribute("Filter");
    c.Value = Filter;
    d.Attributes.Append(c);
    e.AppendChild(d);
    d = i.CreateElement("property");
    c = i.CreateAttribute("DontSyncOldFiles");
    var @as = c;
    h = DontSyncOldFiles;
    @as.Value = h.ToString();
    d.Attributes.Append(c);
    e.AppendChild(d);
    d = i.CreateElement("property");
    c = i.CreateAttribute("OldFilesValue");
    var bk = c;
    var f = OldFilesValue;
    bk.Value = f.ToString();
    d.Attributes.Append(c);
    e.AppendChild(d);
    d = i.CreateElement("property");
    c = i.CreateAttribute("OldFilesUnit");
    c.Value = ((int)OldFilesUnit).ToString();
    d.Attributes.Append(c);
    e.AppendChild(d);
    a.AppendChild(e);
  }

  public static SyncConfig LoadFromXml(XmlNode a) {
    XmlNode c = a.SelectSingleNode("SyncConf");
    string d = c.Attributes["Type"].Value;
    var e = d switch {
      "Mirror" => new DefaultSyncOptions(),
      "MirrorUpdate" => (SyncConfig)new MirrorUpdateSyncConfig(),
      "Update" => (SyncConfig)new UpdateSyncConfig(),
      "Bidirectional" => (SyncConfig)new BidirectionalSyncConfig(),
      _ => (SyncConfig)new CustomSyncConfig {
        // Only an unrecognised Type reads the four compare results from the file. The named types
        // keep their own class defaults and ignore any saved values. For this branch all four
        // attributes must be present and numeric, or loading throws.
        OnlyExistsOnLeft = (SyncAction)int.Parse(c.SelectSingleNode("property/@OnlyExistsOnLeft").Value),
        OnlyExistsOnRight = (SyncAction)int.Parse(c.SelectSingleNode("property/@OnlyExistsOnRight").Value),
        LeftIsNewer = (SyncAction)int.Parse(c.SelectSingleNode("property/@LeftIsNewer").Value),
        RightIsNewer = (SyncAction)int.Parse(c.SelectSingleNode("property/@RightIsNewer").Value),
      },
    };
    // Optional attributes fall back to the same values as the field initialisers, so files saved
    // before a setting existed still load.
    if (c.SelectSingleNode("property/@CompareHash") != null) {
      e.CompareHash = Boolean.Parse(c.SelectSingleNode("property/@CompareHash").Value);
    } else {
      e.CompareHash = false;
    }
    if (c.SelectSingleNode("property/@Filter") != null) {
      e.Filter = c.SelectSingleNode("property/@Filter").Value;
    } else {
      e.Filter = "";
    }
    if (c.SelectSingleNode("property/@DontSyncOldFiles") != null) {
      e.DontSyncOldFiles = Boolean.Parse(c.SelectSingleNode("property/@DontSyncOldFiles").Value);
    } else {
      e.DontSyncOldFiles = false;
    }
    if (c.SelectSingleNode("property/@OldFilesValue") != null) {
      e.OldFilesValue = int.Parse(c.SelectSingleNode("property/@OldFilesValue").Value);
    } else {
      // Keep this in step with the initialiser of OldFilesValue.
      e.OldFilesValue = 7;
    }
    if (c.SelectSingleNode("property/@OldFilesUnit") != null) {
      // Units are stored as their integer value, so renumbering TimeUnits changes the meaning of
      // files already saved.
      e.OldFilesUnit = (TimeUnits)int.Parse(c.SelectSingleNode("property/@OldFilesUnit").Value);
    } else {
      e.OldFilesUnit = TimeUnits.Days;
    }
    return e;
  }
}
