namespace Renci.Schemes
{
    using AirExplorer.Lists;
    using System;
    using System.IO;
    using System.Collections.Generic;
    using Renci.Instances;

    class InitializerObserverSchema : ComposerUtilsInstance
    {
        private AirExplorer.Lists.MapperCode m_ObjectRole;
        private string m_ParamsRole;

        public InitializerObserverSchema(AirExplorer.Lists.MapperCode ident, string caller = null) : base()
        {
            m_ObjectRole = ident;
            m_ParamsRole = caller;
        }

        /// <summary>
        /// Downloads the item's content from the given offset. When a version id was supplied, it
        /// downloads that earlier version instead.
        /// </summary>
        public override bool ViewBatchCreator(Stream last, long removeTOKENAt)
        {
            try
            {                
                string body = (m_ObjectRole as  StrategyUtilsInstance).PrepareGlobal();

                if (!string.IsNullOrEmpty(m_ParamsRole))
                {                                
                    body = body + "/versions/" + m_ParamsRole;
                }

                string attr = (m_ObjectRole.SetupMap() as AirExplorer.Dictionaries.CreatorErrorDic).algoRole + body + "/content";

                Dictionary<string, string> d = new Dictionary<string, string>();
                d.Add("Authorization", "Bearer " + (m_ObjectRole.SetupMap() as AirExplorer.Dictionaries.CreatorErrorDic).AccessToken);

                RestartCallback(last, removeTOKENAt, attr, d, m_ObjectRole.Size);
            }
            catch (System.Net.WebException ep)
            {
                // A 416 means the offset is past the end of the content, so the download starts
                // again from byte 0. Because the retry is made with an offset of 0, it cannot
                // happen twice.
                if (ep.Message.Contains("416") && removeTOKENAt > 0)
                {
                    return ViewBatchCreator(last, 0);
                }

                throw;
            }

            return true;
        }
    }
}
