using AirExplorer.Composer;
using AirExplorer.Lists;
using AirExplorer.Roles;
using CloudClient.Entities;
using Renci.Consumers;
using Renci.Schemes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Renci.Services;
using System.Web;
using CloudClientOneDriveForBusiness.Properties;
using Renci.Writers;
using Renci.Instances;
using AirExplorer.Items;
using AirExplorer.Classes;
using AirExplorer.Dictionaries;
using Renci.Consumers.Users;
using System.Web.Script.Serialization;
using Renci.Detections;
using Renci.Licensing;
using Renci.Common;

namespace AirExplorer.Serialization
{
	/// <summary>
	/// Represents a SharePoint site, whose document libraries are shown as folders
	/// </summary>
	internal class QueueRole : AccountTokenList
	{
		//local cache that stores the site id, so that it can be used for all the requests
		private String siteId;

		/// <summary>
		/// Creates the entry for a SharePoint site
		/// </summary>
		/// <param name="param">The current instance of the provider</param>
		/// <param name="reg">The site id</param>
		/// <param name="res">The site name</param>
		public QueueRole(MappingCode param, String reg, String res)
		{
			// The site id is kept so that every later request is addressed to this site.
			siteId = reg;
			this.Name = res;

			EnableMap(param);
		}

		public override String OrderBatchCreator()
		{
			return Name;
		}

		public override ServerModelConsumer Refresh()
		{
			try
			{
				List<AccountTokenList> folders = new List<AccountTokenList>();

				// Each document library of the site becomes a child folder rooted at "root".
				Dictionary<String, Object> j = (SetupMap() as RulesRole).InsertOrder("/sites/" + siteId + "/drives", "", false);

				ArrayList array = PublisherAnnotationRole.PrintOrder((ArrayList)j["value"]);

				//go through all the drives
				foreach (Dictionary<String, Object> v in array)
				{
					String id = (String)v["id"];
					String name = (String)v["name"];

					//update the path of the current folder
					ComparatorRole folder = new ComparatorRole("root", name, (PublisherAnnotationRole)(SetupMap() as RulesRole), id, this.Name);

					folders.Add(folder);
				}
				NewMap(folders);
				// The site itself holds no files, so the file list is always set empty.
				RegisterMap(new List<MapperCode>());
			}
			catch
			{
				return false;
			}

			return true;
		}

		public override ServerModelConsumer InsertBatchCreator(String setup)
		{
			// A site only shows its libraries, so create, upload, delete, move and rename are all
			// refused here.
			return new SerializerWrapperItem("It is not possible to create a folder here");
		}

		public override ProcessErrorDic CompareBatchCreator(Stream task, String ord, long template_high, DateTime first2, DateTime col3, String ivk4 = "")
		{
			throw new Exception("It is not possible to upload files here");
		}

		public override ServerModelConsumer Delete()
		{
			return new SerializerWrapperItem("It is not possible to delete a folder here");
		}

		public override String CancelBatchCreator()
		{
			return "";
		}

		public override ServerModelConsumer GetBatchCreator(AccountTokenList setup)
		{
			return new SerializerWrapperItem("It is not possible to move a folder or files here");
		}

		public override void FindBatchCreator()
		{
		}

		public override ServerModelConsumer Rename(String newName)
		{
			return new SerializerWrapperItem("It is not possible to rename this item");
		}
	}
}
