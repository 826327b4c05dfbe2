/*
 * Represents one named sync task: a Name, one or more ServerBaseExpression pairs and a ValMethod
 * settings object, loaded from or saved to a Sync XML element. The first pair is stored directly
 * on the task element and each further pair in a syncpair element under syncpairs; the XmlNode
 * constructor reads that same layout back.
 */
using System.Collections.Generic;
using System.Xml;
using AirExplorer.Expressions;
using AirExplorer.Lists;
using Renci.Common;


namespace AirExplorer.Filter
{
    internal class RegistryListenerFilter
    {
        public string Name;
        public ValMethod m_ConfigurationCollection;
        private List<ServerBaseExpression> visitorCollection;

        public RegistryListenerFilter(XmlNode first)
        {
            Name = first.SelectSingleNode("@Name").Value;
            visitorCollection = new List<ServerBaseExpression>();

            // The task node itself holds the first pair's property elements, so it is parsed
            // before any syncpair children.
            InstantiateProcess().Add(new ServerBaseExpression(first));

            XmlNodeList nodes = first.SelectNodes("*/syncpair");
            if (nodes != null)
            {
                foreach (XmlNode pair in nodes)
                {
                    InstantiateProcess().Add(new ServerBaseExpression(pair));
                }
            }
            m_ConfigurationCollection = ValMethod.ExcludeManager(first);
        }
        public RegistryListenerFilter(string res, List<IteratorMethod> visitor)
        {
            Name = res;
            visitorCollection = new List<ServerBaseExpression>();
            foreach (IteratorMethod syncPair in visitor)
            {
                InstantiateProcess().Add(new ServerBaseExpression(syncPair));
            }
        }
        /// <summary>
        /// Needs at least one pair, since element 0 is saved unconditionally; with exactly one pair
        /// no syncpairs element is written.
        /// </summary>
        public void Save(XmlElement tasks)
        {
            XmlDocument doc = tasks.OwnerDocument;
            XmlElement task = doc.CreateElement("Sync");
            XmlAttribute attribute = doc.CreateAttribute("Name");

            attribute.Value = Name;
            task.Attributes.Append(attribute);
            InstantiateProcess()[0].Save(task);

            if (InstantiateProcess().Count > 1)
            {
                XmlElement syncPairs = doc.CreateElement("syncpairs");

                for (int i = 1; i < InstantiateProcess().Count; i++)
                {
                    ServerBaseExpression syncPair = InstantiateProcess()[i];

                    XmlElement syncPairElement = doc.CreateElement("syncpair");
                    syncPair.Save(syncPairElement);
                    syncPairs.AppendChild(syncPairElement);
                }
                task.AppendChild(syncPairs);
            }
            m_ConfigurationCollection.Save(task);
            tasks.AppendChild(task);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public List<ServerBaseExpression> InstantiateProcess() 
        { 
            return visitorCollection; 
        } 
        [System.Runtime.CompilerServices.SpecialName]
        void CompareProcess(List<ServerBaseExpression> key) 
        { 
            visitorCollection = key; 
        } 
    }
}
