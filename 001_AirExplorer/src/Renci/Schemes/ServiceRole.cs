using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Expressions;
using AirExplorer.Listeners;
using CloudClient.Entities;
using Renci.Common;
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Renci.Instances;
using Renci.Licensing;
using Renci.Operations;
using Renci.Bridges;
using Renci.Writers;
using Renci.Nodes;
using CloudClientOneDriveForBusiness.Properties;
using Renci.SshNet.Common;
using CloudClient.Model;
using AirExplorer.Licensing;
using Renci.Dom;
using AirExplorer.EventHandlers;
using Renci.Services;
using Renci.Roles;
using System.Drawing.Imaging;
using Renci.Consumers;
using AirExplorer.Serialization;
using Renci.Readers;
using Renci.Attributes;

namespace Renci.Schemes
{
	/// <summary>
	/// Provider for the Permissions section inside file properties
	/// </summary>
	internal class ServiceRole : MockBaseExpression
	{
		/// <summary>
		/// Initializes the permissions list
		/// </summary>
		/// <param name="reference">The file that will be used to get the permissions</param>
		public ServiceRole(PrototypeCode reference)
		{
			// Maps the server role values to the localized names offered when changing a
			// permission.
			_RegPredicate.Add(new KeyValuePair<String, String>("write", AuthenticationInterpreterListener.CheckSetter("WRITER")));
			_RegPredicate.Add(new KeyValuePair<String, String>("read", AuthenticationInterpreterListener.CheckSetter("READER")));
			ListMock(reference);
		}

		protected override void FillBatchDescriptor(List<GetterPredicate> first)
		{
			//present each permission entity in the properties window
			foreach (GetterPredicate gp in first)
			{
				// The last column is left empty.
				ListViewItem item = new ListViewItem(new string[] { gp.Name, gp.Email, GetRoleName(gp.Role), "" });
				item.Tag = gp;
				indexerPredicate.Items.Add(item);
			}
		}

		private String GetRoleName(String i)
		{
			if (i == "write")
			{
				return AuthenticationInterpreterListener.CheckSetter("WRITER");
			}
			if (i == "read")
			{
				return AuthenticationInterpreterListener.CheckSetter("READER");
			}
			if (i == "owner")
			{
				return AuthenticationInterpreterListener.CheckSetter("OWNER");
			}
			// Unknown roles are shown as the raw server value.
			return i;
		}
	}
}
