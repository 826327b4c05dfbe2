#region Imports

using AirExplorer.Consumers;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Roles;
using Renci.Consumers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

#endregion

namespace AirExplorer.Classes
{
    /// <summary>
    /// The account node at the root. It offers only the fixed Inbox and Sent folders and refuses
    /// every change.
    /// </summary>
    internal class ConsumerParameter : AccountTokenList
    {
        #region Variables
        private Dictionary<string, object> m_PrinterParameter;
        #endregion

        #region Constructors
        public ConsumerParameter(Dictionary<string, object> init, string col, MappingCode util)
        {
            m_PrinterParameter = init;
            Name = col;
            EnableMap(util);
        }
        #endregion

        #region Overrides        
        public override string OrderBatchCreator()
        {
            return Name;
        }


        public override ServerModelConsumer Refresh()
        {
            // The two folders are built only once. After that, Refresh does nothing while the
            // child list exists.
            if (DestroyMap() == null)
            {
                DisableMap(new List<AccountTokenList>());
                Files = new List<MapperCode>();

                try
                {
                    // If a key is missing, the cast throws and false is returned, but the child
                    // and file lists are already set and stay empty, so later refreshes will not
                    // retry.
                    string base_uri = (string)m_PrinterParameter["base_uri"];
                    string account_id = (string)m_PrinterParameter["account_id"];
                    string account_name = (string)m_PrinterParameter["account_name"];

                    ExporterModelConsumer inbox = new ExporterModelConsumer("inbox", "Inbox", SetupMap() as StateTokenList, base_uri, account_id, this);
                    DestroyMap().Add(inbox);

                    ExporterModelConsumer sent = new ExporterModelConsumer("sentitems", "Sent", SetupMap() as StateTokenList, base_uri, account_id, this);
                    DestroyMap().Add(sent);

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public override ServerModelConsumer InsertBatchCreator(string v)
        {
            return new SerializerWrapperItem("It is not possible to create a folder here");
        }

        public override ProcessErrorDic CompareBatchCreator(Stream reference, string col, long no_tag, DateTime t2, DateTime x3, string pred4 = "")
        {
            throw new Exception("It is not possible to upload files here");
        }

        public override ServerModelConsumer Delete()
        {
            return new SerializerWrapperItem("It is not possible to delete a folder here");
        }

        public override string CancelBatchCreator()
        {
            return "";
        }

        public override ServerModelConsumer GetBatchCreator(AccountTokenList setup)
        {
            return new SerializerWrapperItem("It is not possible to move a folder or files here");
        }

        public override void FindBatchCreator() { }

        public override ServerModelConsumer Rename(string newName)
        {
            return new SerializerWrapperItem("It is not possible to rename this item");
        }
        #endregion
    }
}
