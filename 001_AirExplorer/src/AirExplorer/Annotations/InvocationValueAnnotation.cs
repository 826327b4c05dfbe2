/*
 * Opens an authenticated GET download for one remote file and keeps the request and response in
 * inherited fields for the caller to read from. The authorization header is computed over the
 * exact download URL and method, so it must be built from the same URL string that is requested.
 * Any failure returns false instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Structs;
using Renci.Instances;

namespace AirExplorer.Annotations
{
	internal class InvocationValueAnnotation : ComposerUtilsInstance
	{
		private MapperCode configWatcher;

		public InvocationValueAnnotation(MapperCode param)
		{
			configWatcher = param;
		}

		public override bool ViewBatchCreator(Stream ident, long resultPtr)
		{
			// Request and response are reset to null first, so a failed call leaves no stale
			// objects from an earlier attempt.
			_ServerPredicate = resultPtr;
			resolverPredicate = ident;
			repositoryPredicate = null;
			_ReponsePredicate = null;
			try
			{
				string text = "https://api.4shared.com/v1_2/files/" + configWatcher.Id + "/download";
				string value = StructValueAnnotation.CheckPrinter(((object)configWatcher.SetupMap() as MockClassStruct).AccessToken, ((object)configWatcher.SetupMap() as MockClassStruct).ComputePrinter(), text, "GET");
				repositoryPredicate = (HttpWebRequest)WebRequest.Create(text);
				// Only a positive value is handed to RevertSetter together with the request; zero
				// or a negative value skips that step.
				if (resultPtr > 0)
				{
					AuthenticationInterpreterListener.RevertSetter(resultPtr, repositoryPredicate);
				}
				repositoryPredicate.Method = "GET";
				repositoryPredicate.KeepAlive = true;
				repositoryPredicate.ReadWriteTimeout = 160000;
				repositoryPredicate.Timeout = 160000;
				repositoryPredicate.Headers.Add("Authorization", value);
				_ReponsePredicate = (HttpWebResponse)repositoryPredicate.GetResponse();
				// CountMock runs only after a response has arrived.
				CountMock();
			}
			catch (WebException ex)
			{
				// For an HTTP error, the server's error body is written to the console before
				// false is returned.
				if (ex.Response != null)
				{
					Console.WriteLine(new StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
