/*
 * Downloads one file's content with an HTTP GET carrying a bearer token, and retries after web
 * errors. ViewBatchCreator takes the URL from objectRule and stores the target stream and a number
 * in inherited fields. When that number is positive, it passes it with the request to
 * RevertSetter. Once a response arrives it calls the inherited CountMock and returns. A
 * WebException goes to GlobalExpressionContainer.ExcludeProperty; if that throws a "malware or
 * spam" error and the GoogleDrive.AllowAbuse setting is true, acknowledgeAbuse=true is added to
 * the URL and the loop tries again.
 */
using AirExplorer.Containers;
using AirExplorer.Expressions;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Serialization;
using Renci.Instances;
using System;
using System.IO;
using System.Net;

namespace AirExplorer.Classes
{
    internal class AdvisorAnnotationClass : ComposerUtilsInstance
    {
        private MapperCode objectRule;
        public AdvisorAnnotationClass(MapperCode key)
        {
            objectRule = key;
        }

        public override bool ViewBatchCreator(Stream spec, long second_Z)
        {
            bool reference = false;
            // repair changes only inside ExcludeProperty, which takes it by reference; once it
            // exceeds 8, the WebException is rethrown instead of retried.
            int repair = 1;

            string urlToDownload = ((MappingDispatcherSerializer)(object)objectRule).InstantiateProperty();

            while (!reference)
            {
                // Inherited fields are reset on every pass so a failed attempt leaves no request
                // or response behind for the next one.
                resolverPredicate = spec;
                _ServerPredicate = second_Z;
                repositoryPredicate = null;
                _ReponsePredicate = null;
                try
                {
                    if (string.IsNullOrEmpty(urlToDownload))
                    {
                        // A plain Exception, not a WebException, so it skips the retry handler and
                        // leaves the method at once.
                        throw new Exception("This file type can not be downloaded");
                    }

                    repositoryPredicate = (HttpWebRequest)WebRequest.Create(urlToDownload);

                    if (_ServerPredicate > 0)
                    {
                        AuthenticationInterpreterListener.RevertSetter(_ServerPredicate, repositoryPredicate);
                    }
                    repositoryPredicate.Method = "GET";
                    repositoryPredicate.KeepAlive = true;
                    // Both timeouts are 160000 ms, which is 160 seconds.
                    repositoryPredicate.ReadWriteTimeout = 160000;
                    repositoryPredicate.Timeout = 160000;
                    repositoryPredicate.Headers.Add("Authorization", "Bearer " + (objectRule.SetupMap() as FieldRule).AccessToken);

                    _ReponsePredicate = (HttpWebResponse)repositoryPredicate.GetResponse();

                    CountMock();

                    reference = true;
                }
                catch (WebException ex)
                {
                    if (repair > 8)
                    {
                        throw;
                    }

                    try
                    {
                        GlobalExpressionContainer.ExcludeProperty(ex, ref repair);
                    }
                    catch (Exception exc)
                    {
                        if (exc.Message.Contains("malware or spam"))
                        {
                            // The setting defaults to "False"; bool.Parse throws on any text other
                            // than true or false, in any letter case.
                            if (bool.Parse(((objectRule.SetupMap() as FieldRule).RevertMap()).FillServer("GoogleDrive.AllowAbuse", "False")))
                            {
                                // The flag is already on the URL, so another retry would meet the
                                // same refusal forever.
                                if (urlToDownload.Contains("acknowledgeAbuse"))
                                {
                                    throw;
                                }
                                else
                                {
                                    string urlextention = "acknowledgeAbuse=true";
                                    // For example ".../file?alt=media" becomes
                                    // ".../file?alt=media&acknowledgeAbuse=true", while a URL
                                    // without a query gets "?acknowledgeAbuse=true".
                                    if (urlToDownload.Contains("?"))
                                    {
                                        urlToDownload = urlToDownload + "&" + urlextention;
                                    }
                                    else
                                    {
                                        urlToDownload = urlToDownload + "?" + urlextention;
                                    }
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            return true;
        }
    }
}
