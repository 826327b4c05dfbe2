using System;
using System.Collections.Generic;

using AirExplorer.Dictionaries;
using AirExplorer.Enums;
using Renci.Instances;
using AirExplorer.Items;
using Renci.Consumers;

namespace Renci.Schemes
{
    internal class ProcessDefinition: ComposerUtilsInstance
    {
        private AirExplorer.Lists.MapperCode testsDefinition;
        public ProcessDefinition(AirExplorer.Lists.MapperCode param)
        {
            testsDefinition = param;
        }
        /// <summary>
        /// Always reports true; any failure from fetching the link or the transfer reaches the
        /// caller as an exception instead of false.
        /// </summary>
        public override bool ViewBatchCreator(System.IO.Stream first, long version_pred)
        {

            // RestartCallback
            try
            {
                // The download link is requested right before transfer because it is built from
                // the host list and path returned for that call.
                String ass = this.testsDefinition.VisitBatchCreator();
                Dictionary<string, string> dictionaryDefinition = new Dictionary<string, string>();
                RestartCallback(first, (long)version_pred, ass, dictionaryDefinition, this.testsDefinition.Size);
            }
            catch
            {
                throw;
            }

            return true;
        }
    }
}
