/*
 * Holds one synchronisation pair: a left and a right endpoint, each with a path, provider, account
 * name, optional alias and optional numeric account id. It is built either from a live
 * IteratorMethod or from XML written earlier by Save. For the IteratorMethod, an
 * InitializerAttributeService endpoint is recorded as provider and account "Local", and any other
 * endpoint takes its account details from PredicateCandidateProperty.PublishConfig().ChangeConfig.
 * Save and the XmlNode constructor form a round trip: Save emits property child elements, and the
 * constructor reads their attributes back by XPath no matter which property element carries each
 * one.
 */
using System;
using System.Xml;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using Renci.Common;


namespace AirExplorer.Expressions
{
    /// <summary>
    /// Fields come in left/right pairs, as the attribute names in Save show:
    /// m_DicCollection/_PrototypeCollection are paths, m_ServiceCollection/m_QueueCollection
    /// account names, _RulesCollection/_MappingCollection providers,
    /// _PropertyCollection/contextCollection aliases and _ContainerCollection/composerCollection
    /// ids.
    /// </summary>
    class ServerBaseExpression
    {
        public string m_DicCollection;
        public string _PrototypeCollection;
        public string m_ServiceCollection;
        public string _PropertyCollection;
        public string m_QueueCollection;
        public string contextCollection;

        public string _RulesCollection;
        public string _MappingCollection;


        public uint? _ContainerCollection;
        public uint? composerCollection;




        public ServerBaseExpression(AirExplorer.Lists.IteratorMethod item)
        {
            m_DicCollection = item.OrderDecorator().OrderBatchCreator();
            _PrototypeCollection = item.ChangeDecorator().OrderBatchCreator();
            // A local left endpoint gets only the "Local" markers; its alias and id stay null, so
            // Save later omits LeftAlias and LeftId.
            if ((item.OrderDecorator() is AirExplorer.Services.InitializerAttributeService))
            {
                _RulesCollection = "Local";
                m_ServiceCollection = "Local";
            }
            else
            {
                DefinitionTokenizer acc = PredicateCandidateProperty.PublishConfig().ChangeConfig(item.OrderDecorator() as AirExplorer.Annotations.PrototypeCode);
                _RulesCollection = acc.Account.Provider;
                m_ServiceCollection = acc.Account.Name;
                _PropertyCollection = acc.Account.DisplayName;

                // A null account id leaves the field null, which makes Save skip the LeftId
                // attribute.
                _ContainerCollection = acc.Account.Id != null ? acc.Account.Id : default(uint?);
            }
            // The right side uses the same lookup with the test written the other way round; the
            // outcome mirrors the left side.
            if (!(item.ChangeDecorator() is AirExplorer.Services.InitializerAttributeService))
            {
                DefinitionTokenizer acc = PredicateCandidateProperty.PublishConfig().ChangeConfig(item.ChangeDecorator() as AirExplorer.Annotations.PrototypeCode);
                _MappingCollection = acc.Account.Provider;
                m_QueueCollection = acc.Account.Name;
                contextCollection = acc.Account.DisplayName;
                composerCollection = acc.Account.Id != null ? acc.Account.Id : default(uint?);
            }
            else
            {
                _MappingCollection = "Local";
                m_QueueCollection = "Local";
            }

        }
        /// <summary>
        /// Reads a pair saved by Save. The two paths, two accounts and two providers are required:
        /// if any of those six attributes is missing, SelectSingleNode returns null and .Value
        /// throws NullReferenceException. Aliases and ids are optional because they use ?.Value.
        /// </summary>
        public ServerBaseExpression(XmlNode last)
        {
            m_DicCollection = last.SelectSingleNode("property/@LeftPath").Value;
            _PrototypeCollection = last.SelectSingleNode("property/@RightPath").Value;
            m_ServiceCollection = last.SelectSingleNode("property/@LeftAccount").Value;
            m_QueueCollection = last.SelectSingleNode("property/@RightAccount").Value;
            _RulesCollection = last.SelectSingleNode("property/@LeftProvider").Value;
            _MappingCollection = last.SelectSingleNode("property/@RightProvider").Value;
            contextCollection = last.SelectSingleNode("property/@RightAlias")?.Value;
            _PropertyCollection = last.SelectSingleNode("property/@LeftAlias")?.Value;

            string leftAccountId = last.SelectSingleNode("property/@LeftId")?.Value;
            // An absent or empty LeftId leaves the id null; a value that is not an unsigned number
            // makes UInt32.Parse throw, for example "-1" gives OverflowException and "abc"
            // FormatException.
            if (!string.IsNullOrEmpty(leftAccountId))
            {
                _ContainerCollection = UInt32.Parse(leftAccountId);
            }
            string rightAccountId = last.SelectSingleNode("property/@RightId")?.Value;
            if (!string.IsNullOrEmpty(rightAccountId))
            {
                composerCollection = UInt32.Parse(rightAccountId);
            }


            // This must run after both providers are read, because each path is passed through
            // CompareStub on its own side's provider string.
            _PrototypeCollection = _MappingCollection.CompareStub(_PrototypeCollection);
            m_DicCollection = _RulesCollection.CompareStub(m_DicCollection);
        }
        /// <summary>
        /// Always appends four property elements to task: one per path, one with the left account,
        /// provider and alias, and one with the right account, provider, alias and both ids. Empty
        /// aliases and null ids are left out, matching the optional reads in the XmlNode
        /// constructor.
        /// </summary>
        public void Save(XmlElement task)
        {
            XmlDocument doc = task.OwnerDocument;
            XmlElement taskElement = doc.CreateElement("property");

            XmlAttribute attribute = doc.CreateAttribute("LeftPath");
            attribute.Value = m_DicCollection;
            taskElement.Attributes.Append(attribute);
            task.AppendChild(taskElement);

            taskElement = doc.CreateElement("property");
            attribute = doc.CreateAttribute("RightPath");
            attribute.Value = _PrototypeCollection;
            taskElement.Attributes.Append(attribute);
            task.AppendChild(taskElement);

            taskElement = doc.CreateElement("property");
            attribute = doc.CreateAttribute("LeftAccount");
            attribute.Value = m_ServiceCollection;
            taskElement.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("LeftProvider");
            attribute.Value = _RulesCollection;
            taskElement.Attributes.Append(attribute);

            if (!string.IsNullOrEmpty(_PropertyCollection))
            {
                attribute = doc.CreateAttribute("LeftAlias");
                attribute.Value = _PropertyCollection;
                taskElement.Attributes.Append(attribute);
            }


            task.AppendChild(taskElement);

            taskElement = doc.CreateElement("property");
            attribute = doc.CreateAttribute("RightAccount");
            attribute.Value = m_QueueCollection;
            taskElement.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("RightProvider");
            attribute.Value = _MappingCollection;
            taskElement.Attributes.Append(attribute);

            if (!string.IsNullOrEmpty(contextCollection))
            {
                attribute = doc.CreateAttribute("RightAlias");
                attribute.Value = contextCollection;
                taskElement.Attributes.Append(attribute);
            }

            if (_ContainerCollection.HasValue)
            {
                attribute = doc.CreateAttribute("LeftId");
                attribute.Value = _ContainerCollection.ToString();
                taskElement.Attributes.Append(attribute);
            }

            if (composerCollection.HasValue)
            {
                attribute = doc.CreateAttribute("RightId");
                attribute.Value = composerCollection.ToString();
                taskElement.Attributes.Append(attribute);
            }

            task.AppendChild(taskElement);
        }
    }
}
