using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using Renci.Consumers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Renci.Common;
using AirExplorer.Lists;
using Renci.Schemes;
using AirExplorer.Listeners;
using System.Windows.Forms;
using AirExplorer.Items;
using AirExplorer.Serialization;
using AirExplorer.Classes;
using AirExplorer.Licensing;
using Renci.Services;
using System.Web;
using System.Net.NetworkInformation;
using Renci.Connections;
using AirExplorer.Expressions;
using Renci.Detections;
using Renci.Readers;
using Renci.SshNet;
using Renci.Logic;

namespace Renci.Instances
{
	/// <summary>
	/// A permission of a OneDrive for Business item that is granted to a user
	/// </summary>
	internal class PredicateUtilsInstance : GetterPredicate
	{
		/// <summary>
		/// Reads the permission from the entity returned by the provider
		/// </summary>
		/// <param name="asset">The permission entity returned by the provider</param>
		public PredicateUtilsInstance(Dictionary<String, Object> asset)
		{
			//check if this is a real operation that is granted to somebody
			if (!asset.ContainsKey("grantedTo"))
			{
				// Entries without a grantee leave Id null, which callers use to skip them.
				return;
			}
			//grab the proper ID
			Id = asset["id"] as String;
			//grab the role of the current user
			ArrayList roles = CreatorErrorDic.CreateGlobal((ArrayList)asset["roles"]);
			// Only the first role is kept; an empty roles list throws here.
			Role = roles[0] as String;
			Dictionary<String, Object> u = asset["grantedTo"] as Dictionary<String, Object>;
			u = u["user"] as Dictionary<String, Object>;
			//if user provides a display name
			if (u.ContainsKey("displayName"))
			{
				Name = u["displayName"].ToString();
				// No email is read from the entity, so the display name or the user id is shown in
				// both columns.
				Email = Name;
			}
			else //if not copy the user's ID
			{
				Name = u["id"].ToString();
				Email = Name;
			}
		}
	}
}
