/*
 * Defines menu entries for selected cloud items, where each entry reports whether it is visible
 * and enabled for a selection and can be run against it. The collaborators entry shows when the
 * selection contains at least one folder and is enabled only when exactly one item is selected.
 * Running it performs no work itself and only returns an ok result tagged "COLLABORATORS".
 */
using System.Collections.Generic;
using System.Linq;
using Localization2;

namespace CloudClient.Model
{
	public abstract class CloudItemMenu
	{
		public abstract bool IsVisibleFor(List<ICloudItem> cloudItems, out bool isChecked);
		public abstract bool IsEnabledFor(List<ICloudItem> cloudItems, out bool isChecked);
		public abstract CloudResult ExecuteFor(List<ICloudItem> cloudItems);

		private string _IconId;
		public string IconId
		{
			get { return _IconId; }
			protected set { _IconId = value; }
		}

		private string _Caption;
		public string Caption
		{
			get { return _Caption; }
			set { _Caption = value; }
		}
	}

	public class CloudItemMenuCollaborators : CloudItemMenu
	{
		public CloudItemMenuCollaborators()
		{
			Caption = Localizer.GetInstance().Translate("COLLABORATORS");
			IconId = "collaborators16x16.png";
		}

		public override CloudResult ExecuteFor(List<ICloudItem> cloudItems)
		{
			return new CloudResultOk
			{
				ResultInfo = "COLLABORATORS"
			};
		}

		private bool IsCollaboratorSupported(List<ICloudItem> cloudItems)
		{
			return cloudItems.Any(item => item is ICloudFolder);
		}

		public override bool IsEnabledFor(List<ICloudItem> cloudItems, out bool isChecked)
		{
			isChecked = false;
			return cloudItems.Count == 1;
		}

		public override bool IsVisibleFor(List<ICloudItem> cloudItems, out bool isChecked)
		{
			isChecked = false;
			// Null and empty selections are turned away here before the folder check, so the Any
			// call never receives null.
			return cloudItems != null && cloudItems.Count != 0 && IsCollaboratorSupported(cloudItems);
		}
	}
}
