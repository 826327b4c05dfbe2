/*
 * Decides whether a sync item should be skipped, based on its path (root-only, include and exclude
 * patterns), its size limits and its date limits, and gives a reason token for the first rule that
 * matches. The settings live in private fields, reached through paired get/set methods and
 * properties. They can be loaded from an XML node's <property> children (CalcMessage) and written
 * back the same way (Save). LoginMessage tests the left item and then the right item of a
 * QueueUtilsInstance. PrepareMessage applies only the path rules to a bare path string. Pattern
 * text is split on ';' or newlines and turned into case-insensitive regular expressions before
 * matching.
 */
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Serialization;
using CloudClient.Sync;
using Renci.Schemes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Renci.Instances
{
    /// <summary>
    /// Holds one set of filter settings. With the default constructor, the field initializers
    /// apply: limits of 100 and 500 in SizeUnits.MB, and day values of 7.
    /// </summary>
    internal class PropertyUtilsInstance
    {
        /// <summary>
        /// Exclude pattern list, stored as raw text separated by ';' or newlines; it is saved under
        /// the attribute name "Filter".
        /// </summary>
        private string adapterMethod = "";
        /// <summary>
        /// Include pattern list, in the same text format; when it is non-empty, any path that
        /// matches none of its patterns is filtered.
        /// </summary>
        private string _ResolverMethod = "";
        /// <summary>
        /// When set, items whose size is at or below the lower limit are filtered.
        /// </summary>
        private bool _ServerMethod;
        /// <summary>
        /// When set, items whose size is at or above the upper limit are filtered, unless the
        /// lower-limit rule has already decided.
        /// </summary>
        private bool _MockMethod;
        /// <summary>
        /// Lower size limit, counted in the unit held by stateMethod; it is converted to bytes by
        /// CompareMessage.
        /// </summary>
        private long callbackMethod = 100;
        /// <summary>
        /// Upper size limit, counted in the unit held by m_SpecificationMethod.
        /// </summary>
        private long taskMethod = 500;
        private SizeUnits stateMethod = SizeUnits.MB;
        private SizeUnits m_SpecificationMethod = SizeUnits.MB;
        /// <summary>
        /// Enables the "older than" date rule in LogoutMessage.
        /// </summary>
        private bool _ItemMethod;
        /// <summary>
        /// Enables the "newer than" date rule in InstantiateMessage.
        /// </summary>
        private bool broadcasterMethod;
        private DatePeriodType _IssuerMethod;
        private DatePeriodType m_ReponseMethod;
        private TimeUnits m_RepositoryMethod;
        private TimeUnits _ConnectionMethod;
        /// <summary>
        /// Number of OldFilesUnit units used when OlderDatePeriodType is SpecifyPeriod; the default
        /// of 7 matches the fallback used in CalcMessage.
        /// </summary>
        private int m_PoolMethod = 7;
        private int m_AccountMethod = 7;
        /// <summary>
        /// Both date fields start at construction time and are replaced when settings are loaded
        /// from XML.
        /// </summary>
        private DateTime _PublisherMethod = DateTime.Now;
        private DateTime _InfoMethod = DateTime.Now;
        /// <summary>
        /// Root-only flag read by CloneMessage.
        /// </summary>
        private bool proxyMethod;
        private bool _PolicyMethod;

        /// <summary>
        /// Exclude pattern accessor pair; InitMessage, Save and ToString all read the exclude list
        /// through ReflectMessage.
        /// </summary>
        public string ReflectMessage()
        {
            return adapterMethod;
        }

        public void CreateMessage(string last)
        {
            adapterMethod = last;
        }

        public string IncludeFilter
        {
            get { return _ResolverMethod; }
            set { _ResolverMethod = value; }
        }

        /// <summary>
        /// Accessor pair for the "exclude smaller than" flag, read by CallMessage and ToString.
        /// </summary>
        public bool DisableMessage()
        {
            return _ServerMethod;
        }

        public void ValidateMessage(bool addinit)
        {
            _ServerMethod = addinit;
        }

        public bool VisitMessage()
        {
            return _MockMethod;
        }

        public void AwakeMessage(bool forceident)
        {
            _MockMethod = forceident;
        }

        /// <summary>
        /// Accessor pair for the lower size limit; the value is a count of EnableMessage() units,
        /// not bytes.
        /// </summary>
        public long StopMessage()
        {
            return callbackMethod;
        }

        public void StartMessage(long noTask)
        {
            callbackMethod = noTask;
        }

        public long PostMessage()
        {
            return taskMethod;
        }

        public void ResetMessage(long setuplength)
        {
            taskMethod = setuplength;
        }

        /// <summary>
        /// Unit of the lower size limit; InvokeMessage and ChangeMessage hold the unit of the upper
        /// limit.
        /// </summary>
        internal SizeUnits EnableMessage()
        {
            return stateMethod;
        }

        internal void OrderMessage(SizeUnits param)
        {
            stateMethod = param;
        }

        internal SizeUnits InvokeMessage()
        {
            return m_SpecificationMethod;
        }

        internal void ChangeMessage(SizeUnits last)
        {
            m_SpecificationMethod = last;
        }

        public bool FlushMessage()
        {
            return _ItemMethod;
        }

        public void AddMessage(bool isident)
        {
            _ItemMethod = isident;
        }

        public bool PublishMessage()
        {
            return broadcasterMethod;
        }

        public void TestMessage(bool setupinstall)
        {
            broadcasterMethod = setupinstall;
        }

        internal DatePeriodType OlderDatePeriodType
        {
            get { return _IssuerMethod; }
            set { _IssuerMethod = value; }
        }

        internal DatePeriodType NewerDatePeriodType
        {
            get { return m_ReponseMethod; }
            set { m_ReponseMethod = value; }
        }

        internal TimeUnits OldFilesUnit
        {
            get { return m_RepositoryMethod; }
            set { m_RepositoryMethod = value; }
        }

        internal TimeUnits NewFilesUnit
        {
            get { return _ConnectionMethod; }
            set { _ConnectionMethod = value; }
        }

        public int OldFilesValue
        {
            get { return m_PoolMethod; }
            set { m_PoolMethod = value; }
        }

        public int NewFilesValue
        {
            get { return m_AccountMethod; }
            set { m_AccountMethod = value; }
        }

        public DateTime OldFilesDateTime
        {
            get { return _PublisherMethod; }
            set { _PublisherMethod = value; }
        }

        public DateTime NewFilesDateTime
        {
            get { return _InfoMethod; }
            set { _InfoMethod = value; }
        }

        public bool SyncOnlyRoot
        {
            get { return proxyMethod; }
            set { proxyMethod = value; }
        }

        public bool FilterWhileComparing
        {
            get { return _PolicyMethod; }
            set { _PolicyMethod = value; }
        }

        public PropertyUtilsInstance()
        {
        }

        /// <summary>
        /// Loads every setting from the node's &lt;property&gt; attributes. A present but malformed
        /// value makes the matching Parse call throw, so construction fails.
        /// </summary>
        public PropertyUtilsInstance(XmlNode task)
        {
            CalcMessage(task);
        }

        /// <summary>
        /// Applies only the path rules to a bare path: root-only (with its flag forced to true),
        /// then include, then exclude. The first hit sets token and returns true; otherwise token
        /// stays empty and the result is false.
        /// </summary>
        public bool PrepareMessage(string v, out string token)
        {
            token = "";

            if (CloneMessage(v, true))
            {
                token = "Filtered-RootOnly";
                return true;
            }

            if (PrintMessage(v))
            {
                token = "Filtered-Name-Include";
                return true;
            }

            if (InitMessage(v))
            {
                token = "Filtered-Name-Exclude";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests the left item first and then the right item, skipping a side whose item is null.
        /// On each side the rules run in a fixed order, and the first hit sets attr to its reason
        /// and returns true. Size and date rules run only when QueryMessage accepts the item. If
        /// neither side hits, the result is false and attr is "".
        /// </summary>
        public bool LoginMessage(QueueUtilsInstance asset, out string attr)
        {
            attr = "";

            // The left side is judged by its relative path and by the item returned from
            // SetWriter; CompareWriter supplies the flag that CloneMessage returns for shallow
            // paths.
            if (asset.SetWriter() != null)
            {
                if (CloneMessage(asset.RelativePathLeft, asset.CompareWriter()))
                {
                    attr = "Filtered-RootOnly";
                    return true;
                }

                if (PrintMessage(asset.RelativePathLeft))
                {
                    attr = "Filtered-Name-Include";
                    return true;
                }

                if (InitMessage(asset.RelativePathLeft))
                {
                    attr = "Filtered-Name-Exclude";
                    return true;
                }

                // The size is compared in bytes against limits that CallMessage converts from
                // their configured units.
                if (QueryMessage(asset.SetWriter()) && CallMessage(asset.SetWriter().Size))
                {
                    attr = "Filtered-Size";
                    return true;
                }

                if (QueryMessage(asset.SetWriter()) && LogoutMessage(asset.SetWriter().WriteMock()))
                {
                    attr = "Filtered-OldFile";
                    return true;
                }

                if (QueryMessage(asset.SetWriter()) && InstantiateMessage(asset.SetWriter().WriteMock()))
                {
                    attr = "Filtered-NewFile";
                    return true;
                }
            }

            // The right side repeats the same checks in the same order, using RelativePathRight
            // and CustomizeWriter.
            if (asset.CustomizeWriter() != null)
            {
                if (CloneMessage(asset.RelativePathRight, asset.CompareWriter()))
                {
                    attr = "Filtered-RootOnly";
                    return true;
                }

                if (PrintMessage(asset.RelativePathRight))
                {
                    attr = "Filtered-Name-Include";
                    return true;
                }

                if (InitMessage(asset.RelativePathRight))
                {
                    attr = "Filtered-Name-Exclude";
                    return true;
                }

                if (QueryMessage(asset.CustomizeWriter()) && CallMessage(asset.CustomizeWriter().Size))
                {
                    attr = "Filtered-Size";
                    return true;
                }

                if (QueryMessage(asset.CustomizeWriter()) && LogoutMessage(asset.CustomizeWriter().WriteMock()))
                {
                    attr = "Filtered-OldFile";
                    return true;
                }

                if (QueryMessage(asset.CustomizeWriter()) && InstantiateMessage(asset.CustomizeWriter().WriteMock()))
                {
                    attr = "Filtered-NewFile";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Size and date filters apply only to items of these two types; for any other item, only
        /// the path rules are checked.
        /// </summary>
        public bool QueryMessage(ExceptionDispatcherSerializer def)
        {
            return def is MapperCode || def is InfoObserverSchema;
        }

        /// <summary>
        /// Turns OldFilesValue into a TimeSpan according to OldFilesUnit; any unit other than Days
        /// or Minutes is read as hours. For example, 7 with Minutes gives 00:07:00, and 7 with Days
        /// gives 7.00:00:00.
        /// </summary>
        public TimeSpan RestartMessage()
        {
            switch (this.OldFilesUnit)
            {
                case TimeUnits.Days: return new TimeSpan(this.OldFilesValue, 0, 0, 0);
                case TimeUnits.Hours: return new TimeSpan(0, this.OldFilesValue, 0, 0);
                case TimeUnits.Minutes: return new TimeSpan(0, 0, this.OldFilesValue, 0);
                default: return new TimeSpan(0, this.OldFilesValue, 0, 0);
            }
        }


        /// <summary>
        /// Works like RestartMessage, but uses NewFilesValue and NewFilesUnit.
        /// </summary>
        public TimeSpan AssetMessage()
        {
            switch (this.NewFilesUnit)
            {
                case TimeUnits.Days: return new TimeSpan(this.NewFilesValue, 0, 0, 0);
                case TimeUnits.Hours: return new TimeSpan(0, this.NewFilesValue, 0, 0);
                case TimeUnits.Minutes: return new TimeSpan(0, 0, this.NewFilesValue, 0);
                default: return new TimeSpan(0, this.NewFilesValue, 0, 0);
            }
        }

        /// <summary>
        /// Older-file rule; it returns false unless the older flag is set. With SpecifyPeriod, 7
        /// days and a timestamp 10 days back, the age of 10 days exceeds 7 days, so the item is
        /// filtered. ThisMonth and ThisYear compare against midnight on the first day of the
        /// current month or year, in local time.
        /// </summary>
        private bool LogoutMessage(DateTime v)
        {
            if (FlushMessage())
            {
                switch (OlderDatePeriodType)
                {
                    case DatePeriodType.SpecifyPeriod:
                        return ((DateTime.Now - v) > RestartMessage());
                    case DatePeriodType.SpecifyDate:
                        return (v) < OldFilesDateTime;
                    case DatePeriodType.ThisMonth:
                        return (v) < new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    case DatePeriodType.ThisYear:
                        return (v) < new DateTime(DateTime.Now.Year, 1, 1);
                    default:
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Newer-file rule, the mirror of LogoutMessage: with SpecifyPeriod the item is filtered
        /// when its age is shorter than AssetMessage(), and the other period types filter
        /// timestamps after their cutoff.
        /// </summary>
        private bool InstantiateMessage(DateTime last)
        {
            if (PublishMessage())
            {
                switch (NewerDatePeriodType)
                {
                    case DatePeriodType.SpecifyPeriod:
                        return ((DateTime.Now - last) < AssetMessage());
                    case DatePeriodType.SpecifyDate:
                        return (last) > NewFilesDateTime;
                    case DatePeriodType.ThisMonth:
                        return (last) > new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    case DatePeriodType.ThisYear:
                        return (last) > new DateTime(DateTime.Now.Year, 1, 1);
                    default:
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts a limit to bytes using powers of 1024. For example, the default 100 MB becomes
        /// 100 * 1024 * 1024 = 104,857,600, and 500 MB becomes 524,288,000. Units not listed are
        /// returned unchanged.
        /// </summary>
        private long CompareMessage(long IDsetup, SizeUnits ivk)
        {
            switch (ivk)
            {
                case SizeUnits.bytes: return IDsetup;
                case SizeUnits.KB: return IDsetup * 1024;
                case SizeUnits.MB: return IDsetup * 1024 * 1024;
                default: return IDsetup;
            }
        }

        /// <summary>
        /// The lower-limit test has priority. A size of 50 MB with the smaller-than rule on and a
        /// 100 MB limit is filtered, whatever the upper rule says. Both comparisons include their
        /// limit, so a size exactly equal to a limit is filtered too.
        /// </summary>
        private bool CallMessage(long flagstask)
        {
            bool result;

            if (this.DisableMessage() && flagstask <= CompareMessage(StopMessage(), EnableMessage()))
            {
                result = true;
            }
            else
            {
                if (!this.VisitMessage())
                {
                    result = false;
                }
                else
                {
                    result = (flagstask >= CompareMessage(PostMessage(), InvokeMessage()));
                }
            }

            return result;
        }

        /// <summary>
        /// Splits on ';' and on Environment.NewLine, drops empty pieces, and turns each piece into
        /// a regex with SelectMessage. An empty spec gives an empty list; a null spec throws,
        /// because Split is called on it.
        /// </summary>
        private List<string> IncludeMessage(string spec)
        {
            string[] array = spec.Split(new string[]
            {
                ";",
                Environment.NewLine
            }, StringSplitOptions.RemoveEmptyEntries);
            List<string> list = new List<string>();
            string[] array2 = array;

            for (int i = 0; i < array2.Length; i++)
            {
                string pattern = array2[i];
                list.Add(SelectMessage(pattern));
            }

            return list;
        }

        /// <summary>
        /// Include rule: returns true (filtered) only when the include list is non-empty and no
        /// pattern matches. With "*.txt", the path "a.doc" is filtered and "a.txt" is kept; an
        /// empty IncludeFilter filters nothing.
        /// </summary>
        private bool PrintMessage(string param)
        {
            List<string> list = IncludeMessage(IncludeFilter);

            if (list.Count != 0)
            {
                using (List<string>.Enumerator enumerator = list.GetEnumerator())
                {
                    
                    while (enumerator.MoveNext())
                    {
                        string pattern = enumerator.Current;

                        if (DefineMessage(pattern, param))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exclude rule: returns true as soon as any exclude pattern matches; an empty exclude list
        /// returns false.
        /// </summary>
        private bool InitMessage(string setup)
        {
            using (List<string>.Enumerator enumerator = IncludeMessage(ReflectMessage()).GetEnumerator())
            {
                string pattern;
            

                while (enumerator.MoveNext())
                {
                    pattern = enumerator.Current;

                    if (DefineMessage(pattern, setup))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Tells whether the text parses as a .NET regular expression, by running a match against
        /// an empty string and catching the ArgumentException that invalid syntax raises.
        /// </summary>
        private bool NewMessage(string last)
        {
            if (string.IsNullOrEmpty(last))
            {
                return false;
            }

            try
            {
                Regex.Match("", last);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts a user pattern to a regex. Text wrapped in [ ] whose whole form is a valid
        /// regex has the brackets stripped and is used as a raw regex. Otherwise the pattern is
        /// treated as a wildcard: "." , "(" , ")" , "[" and "]" are escaped, "*" becomes ".*", and
        /// the result is anchored. For example, "*.txt" becomes "^.*\.txt$".
        /// </summary>
        private string SelectMessage(string first)
        {
            if (first.Length == 0)
            {
                return "";
            }

            if (first.StartsWith("[") && first.EndsWith("]") && NewMessage(first))
            {
                return first.Substring(1, first.Length - 2);
            }

            first = first + "$";
            // Dots are escaped before "*" is expanded to ".*"; this order keeps the dot added by
            // that expansion from being escaped.
            first = first.Replace(".", "\\.");
            first = first.Replace("*", ".*");
            first = first.Replace("(", "\\(");
            first = first.Replace(")", "\\)");
            first = first.Replace("[", "\\[");
            first = first.Replace("]", "\\]");
            if (!first.StartsWith("*"))
            {
                first = "^" + first;
            }

            return first;
        }

        /// <summary>
        /// Matching ignores case. An exception from a bad pattern is treated as no match, so that
        /// pattern neither includes nor excludes anything.
        /// </summary>
        private bool DefineMessage(string last, string cfg)
        {
            bool result;

            try
            {
                bool isMatch = Regex.IsMatch(cfg, last, RegexOptions.IgnoreCase);
                result = isMatch;
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// When SyncOnlyRoot is off, nothing is filtered. When it is on, a path containing two or
        /// more '/' characters is filtered ("/dir/a.txt"); a path with one or none ("/a.txt")
        /// returns the caller's flag instead.
        /// </summary>
        private bool CloneMessage(string reference, bool appendcaller)
        {
            bool result;

            if (this.SyncOnlyRoot)
            {
                if ((from c in reference
                     where c == '/'
                     select c).Count<char>() <= 1L)
                {
                    result = appendcaller;
                }
                else
                {
                    result = true;
                }

            }
            else
            {
                result = false;
            }

            return result;
        }
        
        /// <summary>
        /// The four helpers that follow each append one &lt;property&gt; child to the element,
        /// carrying one attribute whose name is the last argument. They differ only in how the
        /// value is turned into text: a long number here, raw text in SearchMessage, "True"/"False"
        /// in UpdateMessage, and the round-trip "o" format in PatchMessage.
        /// </summary>
        private void InsertMessage(XmlElement spec, long remove_IVKAt, string c)
        {
            XmlDocument ownerDocument = spec.OwnerDocument;
            XmlElement xmlElement = ownerDocument.CreateElement("property");
            XmlAttribute xmlAttribute = ownerDocument.CreateAttribute(c);
            xmlAttribute.Value = remove_IVKAt.ToString();
            xmlElement.Attributes.Append(xmlAttribute);
            spec.AppendChild(xmlElement);
        }

        private void SearchMessage(XmlElement key, string caller, string state)
        {
            XmlDocument ownerDocument = key.OwnerDocument;
            XmlElement xmlElement = ownerDocument.CreateElement("property");
            XmlAttribute xmlAttribute = ownerDocument.CreateAttribute(state);
            xmlAttribute.Value = caller;
            xmlElement.Attributes.Append(xmlAttribute);
            key.AppendChild(xmlElement);
        }

        private void UpdateMessage(XmlElement v, bool evaluatecaller, string rule)
        {
            XmlDocument ownerDocument = v.OwnerDocument;
            XmlElement xmlElement = ownerDocument.CreateElement("property");
            XmlAttribute xmlAttribute = ownerDocument.CreateAttribute(rule);
            xmlAttribute.Value = evaluatecaller.ToString();
            xmlElement.Attributes.Append(xmlAttribute);
            v.AppendChild(xmlElement);
        }

        private void PatchMessage(XmlElement ident, DateTime vis, string serv)
        {
            XmlDocument ownerDocument = ident.OwnerDocument;
            XmlElement xmlElement = ownerDocument.CreateElement("property");
            XmlAttribute xmlAttribute = ownerDocument.CreateAttribute(serv);
            xmlAttribute.Value = vis.ToString("o");
            xmlElement.Attributes.Append(xmlAttribute);
            ident.AppendChild(xmlElement);
        }

        /// <summary>
        /// Appends one &lt;property&gt; element per setting to conf. Some names (OldFilesValue,
        /// OldFilesUnit) are written twice, and DontSyncOldFiles and excludeOlderThanDate both come
        /// from FlushMessage. PopMessage reads the first matching attribute, so the first copy
        /// written is the one loaded back.
        /// </summary>
        public void Save(XmlElement conf)
        {
            XmlDocument _ = conf.OwnerDocument;
            SearchMessage(conf, ReflectMessage(), "Filter");
            UpdateMessage(conf, FlushMessage(), "DontSyncOldFiles");
            InsertMessage(conf, (long)OldFilesValue, "OldFilesValue");
            InsertMessage(conf, (int)OldFilesUnit, "OldFilesUnit");
            SearchMessage(conf, IncludeFilter, "IncludeFilter");
            UpdateMessage(conf, DisableMessage(), "excludeSmallerThan");
            UpdateMessage(conf, VisitMessage(), "excludeLargerThan");
            InsertMessage(conf, StopMessage(), "lowerSizeLimit");
            InsertMessage(conf, PostMessage(), "upperSizeLimit");
            InsertMessage(conf, (long)((int)EnableMessage()), "lowerSizeUnits");
            InsertMessage(conf, (long)((int)InvokeMessage()), "upperSizeUnits");
            UpdateMessage(conf, FlushMessage(), "excludeOlderThanDate");
            UpdateMessage(conf, PublishMessage(), "excludeNewerThanDate");
            InsertMessage(conf, (long)((int)OlderDatePeriodType), "OlderDatePeriodType");
            InsertMessage(conf, (long)((int)NewerDatePeriodType), "NewerDatePeriodType");
            InsertMessage(conf, (long)((int)OldFilesUnit), "OldFilesUnit");
            InsertMessage(conf, (long)((int)NewFilesUnit), "NewFilesUnit");
            InsertMessage(conf, (long)OldFilesValue, "OldFilesValue");
            InsertMessage(conf, (long)NewFilesValue, "NewFilesValue");
            PatchMessage(conf, OldFilesDateTime, "OldFilesDateTime");
            PatchMessage(conf, NewFilesDateTime, "NewFilesDateTime");
            UpdateMessage(conf, SyncOnlyRoot, "SyncOnlyRoot");
            UpdateMessage(conf, FilterWhileComparing, "FilterWhileComparing");
        }

        private string PopMessage(XmlNode init, string caller, string consumer)
        {
            string result;

            if (init.SelectSingleNode("property/@" + caller) != null)
            {
                string value = init.SelectSingleNode("property/@" + caller).Value;
                result = value ?? consumer;
            }
            else
            {
                result = consumer;
            }

            return result;
        }

        /// <summary>
        /// Reads every setting as text with a fallback, then parses all of them. Any unparsable
        /// value throws before the remaining settings are assigned. bool.Parse ignores case, so the
        /// "True"/"False" text written by Save loads back correctly.
        /// </summary>
        private void CalcMessage(XmlNode key)
        {
            CreateMessage(PopMessage(key, "Filter", ""));
            string text = PopMessage(key, "DontSyncOldFiles", "false");
            string text2 = PopMessage(key, "OldFilesValue", "7");
            string caller = PopMessage(key, "OldFilesUnit", 0.ToString());
            string text3 = PopMessage(key, "IncludeFilter", "");
            string text4 = PopMessage(key, "excludeSmallerThan", "false");
            string text5 = PopMessage(key, "excludeLargerThan", "false");
            string lowerLimit = PopMessage(key, "lowerSizeLimit", "100");
            string text6 = PopMessage(key, "upperSizeLimit", "500");
            string caller2 = PopMessage(key, "lowerSizeUnits", 2.ToString());
            string caller3 = PopMessage(key, "upperSizeUnits", 2.ToString());
            string text7 = PopMessage(key, "excludeOlderThanDate", "false");
            string text8 = PopMessage(key, "excludeNewerThanDate", "false");
            string caller4 = PopMessage(key, "OlderDatePeriodType", 0.ToString());
            string caller5 = PopMessage(key, "NewerDatePeriodType", 0.ToString());
            string caller6 = PopMessage(key, "NewFilesUnit", 0.ToString());
            string text9 = PopMessage(key, "NewFilesValue", "7");
            string text10 = PopMessage(key, "OldFilesDateTime", DateTime.Now.ToString("o"));
            string text11 = PopMessage(key, "NewFilesDateTime", DateTime.Now.ToString("o"));
            string text12 = PopMessage(key, "SyncOnlyRoot", "false");
            string text13 = PopMessage(key, "FilterWhileComparing", "false");
            // AddMessage is called again below with excludeOlderThanDate, so that later value is
            // the one the older flag keeps.
            AddMessage(bool.Parse(text));
            OldFilesValue = int.Parse(text2);
            OldFilesUnit = (TimeUnits)int.Parse(caller);
            IncludeFilter = text3;
            ValidateMessage(bool.Parse(text4));
            AwakeMessage(bool.Parse(text5));
            StartMessage(long.Parse(lowerLimit));
            ResetMessage(long.Parse(text6));
            OrderMessage((SizeUnits)int.Parse(caller2));
            ChangeMessage((SizeUnits)int.Parse(caller3));
            AddMessage(bool.Parse(text7));
            TestMessage(bool.Parse(text8));
            OlderDatePeriodType = (DatePeriodType)int.Parse(caller4);
            NewerDatePeriodType = (DatePeriodType)int.Parse(caller5);
            NewFilesUnit = (TimeUnits)int.Parse(caller6);
            NewFilesValue = int.Parse(text9);
            OldFilesDateTime = DateTime.Parse(text10);
            NewFilesDateTime = DateTime.Parse(text11);
            SyncOnlyRoot = bool.Parse(text12);
            FilterWhileComparing = bool.Parse(text13);
        }

        /// <summary>
        /// Builds a one-line summary of the active rules, with newlines in the pattern lists shown
        /// as "; ". Sections appear in this order: exclude, include, upper size, lower size, older
        /// date, newer date. Settings that are off add nothing, so a filter with no rules gives "".
        /// </summary>
        public override string ToString()
        {
            string text = "";

            if (!string.IsNullOrEmpty(ReflectMessage()))
            {
                text = text + "Exclude: " + ReflectMessage().Replace(Environment.NewLine, "; ") + "; ";
            }

            if (!string.IsNullOrEmpty(IncludeFilter))
            {
                text = text + "Include: " + IncludeFilter.Replace(Environment.NewLine, "; ") + "; ";
            }

            if (VisitMessage())
            {
                // This label is shown when the larger-than rule is on, using the upper limit and
                // its unit.
                text = string.Concat(text, "Size < ", PostMessage(), " ", FacadeIdentifier.QueryStub(InvokeMessage()), "; ");
            }

            if (DisableMessage())
            {
                text = string.Concat(text, "Size > ", StopMessage(), " ", FacadeIdentifier.QueryStub(EnableMessage()), "; ");
            }

            if (FlushMessage())
            {
                if (OlderDatePeriodType == DatePeriodType.SpecifyDate)
                {
                    text = text + "Date < " + OldFilesDateTime.ToShortDateString() + "; ";
                }
                else if (OlderDatePeriodType == DatePeriodType.ThisMonth)
                {
                    text = text + "Date < " + FacadeIdentifier.CloneStub(OlderDatePeriodType) + "; ";
                }
                else
                {
                    if (OlderDatePeriodType == DatePeriodType.ThisYear)
                    {
                        text = text + "Date < " + FacadeIdentifier.CloneStub(OlderDatePeriodType);
                    }
                    else
                    {
                        if (OlderDatePeriodType == DatePeriodType.SpecifyPeriod)
                        {
                            // Period rules show the count and unit, for example "Date < 7 "
                            // followed by the unit text that FacadeIdentifier.LoginStub returns.
                            text = string.Concat(text, "Date < ", OldFilesValue, " ", FacadeIdentifier.LoginStub(OldFilesUnit), "; ");
                        }
                    }
                }
            }

            if (this.PublishMessage())
            {
                if (NewerDatePeriodType == DatePeriodType.SpecifyDate)
                {
                    text = text + "Date > " + NewFilesDateTime.ToShortDateString() + "; ";
                }
                else if (NewerDatePeriodType == DatePeriodType.ThisMonth)
                {
                    text = text + "Date > " + FacadeIdentifier.CloneStub(NewerDatePeriodType) + "; ";
                }
                else if (NewerDatePeriodType == DatePeriodType.ThisYear)
                {
                    text = text + "Date > " + FacadeIdentifier.CloneStub(NewerDatePeriodType);
                }
                else if (NewerDatePeriodType == DatePeriodType.SpecifyPeriod)
                {
                    text = text + "Date > " + NewFilesValue + " " + FacadeIdentifier.LoginStub(NewFilesUnit) + "; ";
                }
            }

            return text;
        }
    }
}
