/*
 * Holds the settings for one sync job: what to do in each comparison case, whether to compare
 * hashes, a filter, and an age cutoff for old files. SaveToXml writes them as a SyncConf element
 * whose property children each carry one attribute. LoadFromXml reads that element back and picks
 * the concrete subclass from its Type attribute. Only custom configurations have their four
 * actions restored from the file. The other types take them from the object they create. Missing
 * optional properties fall back to the same values as the field initializers.
 */
using System;

namespace SyncSettings;

using System.Xml;
using CloudClient.Sync;
using AirExplorer.Synchronization;

abstract internal partial class SyncConfig {
  public string DisplayName = "";
  public string Note = "";
  /// <summary>
  /// The four actions cover the comparison cases; the defaults copy left-only and newer-left files
  /// to the right, delete right-only files, and leave newer-right files alone.
  /// </summary>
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
  /// Written as the Type attribute, which LoadFromXml uses to choose the subclass; subclasses are
  /// expected to set it.
  /// </summary>
  protected string ConfigType;

  /// <summary>
  /// Builds the cutoff from the TimeSpan(days, hours, minutes, seconds) constructor; for example, 7
  /// with Days gives seven days, and 7 with Minutes gives seven minutes.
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
        // Any other unit value is treated as hours.
        return new TimeSpan(0, OldFilesValue, 0, 0);
    }
  }

  public void SaveToXml(XmlElement parent) {
    XmlDocument doc = parent.OwnerDocument;
    XmlAttribute attr;
    XmlElement prop;
    // Each setting gets its own property element holding a single attribute, which is the shape
    // LoadFromXml queries with property/@Name.
    XmlElement conf = doc.CreateElement("SyncConf");
    attr = doc.CreateAttribute("Type");
    attr.Value = ConfigType;
    conf.Attributes.Append(attr);
    prop = doc.CreateElement("property");
    attr = doc.CreateAttribute("OnlyExistsOnLeft");
    // Enums are saved as integers, so reordering SyncAction changes what saved files mean.
    attr.Value = ((int)OnlyExistsOnLeft).ToString();
    prop.Attributes.Append(attr);
    conf.AppendChild(prop);
    prop = doc.CreateElement("property");
    attr = doc.CreateAttribute("OnlyExistsOnRight");
    attr.Value = ((int)OnlyExistsOnRight).ToString();
    prop.Attributes.Append(attr);
    conf.AppendChild(prop);
    prop = doc.CreateElement("property");
    attr = doc.CreateAttribute("LeftIsNewer");
    attr.Value = ((int)LeftIsNewer).ToString();
    prop.Attributes.Append(attr);
    conf.AppendChild(prop);
    prop = doc.CreateElement("property");
    attr = doc.CreateAttribute("RightIsNewer");
    attr.Value = ((int)RightIsNewer).ToString();
    prop.Attributes.Append(attr);
    conf.AppendChild(prop);
    prop = doc.CreateElement("property");
    attr = doc.CreateAttribute("CompareHash");
    // bool.ToString writes True or False, which Boolean.Parse reads back on load.
    attr.Value = CompareHash.ToString();
    prop.Attributes.Append(attr);
    conf.AppendChild(prop);
    prop = doc.CreateElement("property");
    attr = doc.CreateAttribute("Filter");
    attr.Value = Filter;
    prop.Attributes.Append(attr);
    conf.AppendChild(prop);
    prop = doc.CreateElement("property");
    attr = doc.CreateAttribute("DontSyncOldFiles");
    attr.Value = DontSyncOldFiles.ToString();
    prop.Attributes.Append(attr);
    conf.AppendChild(prop);
    prop = doc.CreateElement("property");
    attr = doc.CreateAttribute("OldFilesValue");
    attr.Value = OldFilesValue.ToString();
    prop.Attributes.Append(attr);
    conf.AppendChild(prop);
    prop = doc.CreateElement("property");
    attr = doc.CreateAttribute("OldFilesUnit");
    attr.Value = ((int)OldFilesUnit).ToString();
    prop.Attributes.Append(attr);
    conf.AppendChild(prop);
    parent.AppendChild(conf);
  }

  public static SyncConfig LoadFromXml(XmlNode node) {
    XmlNode conf = node.SelectSingleNode("SyncConf");
    string type = conf.Attributes["Type"].Value;
    // Mirror maps to DefaultSyncOptions; any Type value not listed here, including an unknown one,
    // becomes a CustomSyncConfig.
    var config = type switch {
      "Mirror" => new DefaultSyncOptions(),
      "MirrorUpdate" => (SyncConfig)new MirrorUpdateSyncConfig(),
      "Update" => (SyncConfig)new UpdateSyncConfig(),
      "Bidirectional" => (SyncConfig)new BidirectionalSyncConfig(),
      _ => (SyncConfig)new CustomSyncConfig {
        // The custom actions have no fallback, so these four attributes must be present and hold
        // integers for loading to succeed.
        OnlyExistsOnLeft = (SyncAction)int.Parse(conf.SelectSingleNode("property/@OnlyExistsOnLeft").Value),
        OnlyExistsOnRight = (SyncAction)int.Parse(conf.SelectSingleNode("property/@OnlyExistsOnRight").Value),
        LeftIsNewer = (SyncAction)int.Parse(conf.SelectSingleNode("property/@LeftIsNewer").Value),
        RightIsNewer = (SyncAction)int.Parse(conf.SelectSingleNode("property/@RightIsNewer").Value),
      },
    };
    // Each optional property is applied after construction, so on a named type it replaces
    // whatever that type set for it.
    if (conf.SelectSingleNode("property/@CompareHash") != null) {
      config.CompareHash = Boolean.Parse(conf.SelectSingleNode("property/@CompareHash").Value);
    } else {
      config.CompareHash = false;
    }
    if (conf.SelectSingleNode("property/@Filter") != null) {
      config.Filter = conf.SelectSingleNode("property/@Filter").Value;
    } else {
      config.Filter = "";
    }
    if (conf.SelectSingleNode("property/@DontSyncOldFiles") != null) {
      config.DontSyncOldFiles = Boolean.Parse(conf.SelectSingleNode("property/@DontSyncOldFiles").Value);
    } else {
      config.DontSyncOldFiles = false;
    }
    if (conf.SelectSingleNode("property/@OldFilesValue") != null) {
      config.OldFilesValue = int.Parse(conf.SelectSingleNode("property/@OldFilesValue").Value);
    } else {
      // Same fallback as the field initializer, so older files without the age settings load with
      // a seven-day cutoff.
      config.OldFilesValue = 7;
    }
    if (conf.SelectSingleNode("property/@OldFilesUnit") != null) {
      // Units are stored as their integer value, so renumbering TimeUnits changes the meaning of
      // files already saved.
      config.OldFilesUnit = (TimeUnits)int.Parse(conf.SelectSingleNode("property/@OldFilesUnit").Value);
    } else {
      config.OldFilesUnit = TimeUnits.Days;
    }
    return config;
  }
}
