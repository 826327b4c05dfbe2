/*
 * Specializes the OneDrive for Business provider for SharePoint. The constructor swaps in the
 * SharePoint scope and branding. Initialize calls CheckTenant to record the root site's name and
 * id, then GetRoots collects every drive from the root site, the searched sites and the user's own
 * drive into a drive-id-to-name map, and one OneDriveFolder root is built per entry. Search runs
 * one Graph search per root drive and filters the results by name. The collaborator methods call
 * the item's permissions and invite endpoints and report errors as CloudResultError instead of
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;
using CloudClientOneDriveForBusiness;
using CloudClientOneDriveForBusiness.Properties;
using Collaborators;
using OneDriveBusiness;
using OneDriveBusiness.Items;
namespace CloudSharePoint
{
    [PluginName("SharePoint")]
    [PluginDescription("SharePoint plugin")]
    public class CloudProviderSharePoint : CloudProviderOneDriveForBusiness
    {
        /// <summary>
        /// Replaces the scope, name and icons inherited from the OneDrive for Business base with
        /// SharePoint ones, and turns on folder sync mode.
        /// </summary>
        public CloudProviderSharePoint()
        {
            scope_v2 = scope_sharepoint;
            Name = "SharePoint";
            Icon16x16 = Resources.SharePoint16x16;
            Icon32x32 = Resources.SharePoint32x32;
            Icon48x48 = Resources.SharePoint48x48;
            SupportsFolderSyncMode = true;
        }

        /// <summary>
        /// Builds the map of drive id to display name that Initialize turns into roots, and as a
        /// side effect sets Available and Quota. Sites are gathered first and deduplicated by id,
        /// then each site's drives are listed. Any failure in the outer block is swallowed: the
        /// entries added so far are returned and Available/Quota keep their previous values.
        /// </summary>
        private Dictionary<string, string> GetRoots()
        {
            var sites = new Dictionary<string, string>();
            var sitesAll = new Dictionary<string, string>();
            // Quota figures come from the single drive with the largest total, not a sum. With
            // drives totalling 100 and 500, Quota is 500 and Available is that drive's remaining
            // value.
            long MaxQuota = 0;
            long MaxAvailable = 0;

            try
            {
                // The root site is seeded first, so if the wildcard search below returns it again,
                // the ContainsKey check skips it.
                Dictionary<string, object> currentUser = GetJson("sites/root", "");
                sitesAll.Add(currentUser["id"] as string, currentUser["name"] as string);

                //https://msdn.microsoft.com/en-us/library/office/dn878986.aspx#List_sites
                //GET https://graph.microsoft.com/v1.0/sites    
                var obj = GetJson("sites", "?search=*");
                ArrayList alObjects = JsonList(obj["value"]);
                foreach (Dictionary<string, object> drive in alObjects)
                {
                    if (!sitesAll.ContainsKey(drive["id"] as string))
                    {
                        sitesAll.Add(drive["id"] as string, drive["name"] as string);
                    }
                }

                foreach (KeyValuePair<string, string> site in sitesAll)
                {
                    var sitesObj = GetJson("sites/" + site.Key + "/drives", "");
                    ArrayList alSites = JsonList(sitesObj["value"]);
                    foreach (Dictionary<string, object> drive in alSites)
                    {
                        string driveId = drive["id"] as string;
                        string name = drive["name"] as string;
                        // Drive names are made unique by appending the site name, so a second
                        // library called Documents on site Team becomes Documents-Team. The
                        // suffixed name is not checked again, and a drive id seen twice makes Add
                        // throw, which ends the scan.
                        if (sites.ContainsValue(name))
                        {
                            name = name + "-" + site.Value;
                        }
                        sites.Add(driveId, name);

                        Dictionary<string, object> quota = drive["quota"] as Dictionary<string, object>;

                        // ToString then Parse accepts whatever numeric type the deserializer
                        // produced. A drive without a quota object throws here and stops the scan.
                        long driveMaxQuota = long.Parse(quota["total"].ToString());
                        long driveMaxAvailable = long.Parse(quota["remaining"].ToString());
                        if (driveMaxQuota > MaxQuota)
                        {
                            MaxQuota = driveMaxQuota;
                            MaxAvailable = driveMaxAvailable;
                        }
                    }
                }

                // The user's personal drive is added last, inside its own try. If fetching it
                // fails, or its id is already in the map, the site drives already collected are
                // kept.
                try
                {
                    Dictionary<string, object> drive = GetJson("me/drive/", "");
                    string driveId1 = drive["id"] as string;
                    string name1 = drive["name"] as string;
                    sites.Add(driveId1, name1);

                }
                catch
                {
                }
                Available = MaxAvailable;
                Quota = MaxQuota;
            }
            catch { }
            return sites;
        }

        /// <summary>
        /// Rebuilds _Roots from GetRoots, one OneDriveFolder per drive with the drive id as its
        /// last argument, and refreshes only the first root eagerly. CheckTenant's result is
        /// ignored. On any exception _Roots is cleared and false is returned; false is also
        /// returned when no drive was found.
        /// </summary>
        public override bool Initialize()
        {
            try
            {
                CheckTenant();
                _Roots = new List<ICloudFolder>();
                foreach (KeyValuePair<string, string> kv in GetRoots())
                {
                    OneDriveFolder rootfolder = new OneDriveFolder("root", kv.Value, this, kv.Key);
                    _Roots.Add(rootfolder);
                    if (_Roots.Count == 1)
                        rootfolder.Refresh();
                }
                return _Roots.Count > 0;
            }
            catch
            {
                _Roots = null;
                return false;
            }
        }

        /// <summary>
        /// Stores the root site's name as tenant, falling back to SharePoint when it is empty, and
        /// its id as HostId. Returns false if the request or a lookup throws.
        /// </summary>
        private bool CheckTenant()
        {
            try
            {
                Dictionary<string, object> currentUser = GetJson("sites/root", "");
                tenant = (currentUser["name"] as string);
                this.HostId = (currentUser["id"] as string);
                if (string.IsNullOrEmpty(tenant))
                {
                    tenant = "SharePoint";
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        //https://developer.microsoft.com/en-us/graph/docs/api-reference/v1.0/api/drive_get
        public override bool RefreshQuota()
        {
            // Reruns the full drive discovery for its Available/Quota side effect. The returned
            // map is only checked for at least one drive, and _Roots is left unchanged.
            return CheckTenant() && GetRoots().Count > 0;
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            // Full-text and path search, collaborators, versions and upload are supported; public
            // URLs and any unlisted feature report false.
            switch (feature)
            {
                case CloudFeatures.FullTextSearch:
                    return true;
                case CloudFeatures.PathSearch:
                    return true;
                case CloudFeatures.Collaborators:
                    return true;
                case CloudFeatures.Versions:
                    return true;
                case CloudFeatures.PublicURL:
                    return false;
                case CloudFeatures.FileUpload:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Looks up a drive id among the roots built by Initialize, casting each root to
        /// OneDriveFolder. Returns null when no root has that id.
        /// </summary>
        internal override ICloudFolder GetRootWithID(string _id)
        {
            foreach (ICloudFolder ico in _Roots)
            {
                if ((ico as OneDriveFolder).GetDriveId() == _id)
                {
                    return ico;
                }
            }
            return null;
        }


        /// <summary>
        /// Runs a server-side search per root drive, then keeps only items whose lowercased name
        /// contains the lowercased query, so hits found only in file content are dropped. On any
        /// error the handler is still called, with whatever items had passed the filter by then.
        /// </summary>
        public override void Search(SearchHandler _handler)
        {
            List<ICloudItem> objects = new List<ICloudItem>();
            //GET https://graph.microsoft.com/v1.0/me/drive/root/search(q='{search-value}')
            try
            {
                //https://graph.microsoft.com/v1.0/me/drive/root/search(q=%27a%27)
                ArrayList alObjects = new ArrayList();
                foreach (ICloudFolder folder in _Roots)
                {
                    // Single quotes are doubled so the text stays inside the q='...' literal. The
                    // text is then URL-encoded, and + is turned into %20 because UrlEncode writes
                    // spaces as +.
                    ArrayList alCurrentObjects = JsonList(GetJson("drives/" + (folder as OneDriveFolder).GetDriveId() + "/root/search(q='" + HttpUtility.UrlEncode((_handler.Text ?? "").Replace("'", "''")).Replace("+", "%20") + "')", "")["value"]);
                    alObjects.AddRange(alCurrentObjects);
                }

                foreach (Dictionary<string, object> obj in alObjects)
                {
                    // Items with a folder facet become OneDriveFolder; every other item becomes
                    // OneDriveFile.
                    if (obj.ContainsKey("folder")) //folder
                    {
                        OneDriveFolder folder = new OneDriveFolder(obj, this);
                        if (folder.Name.ToLower().Contains(_handler.TextLower))
                        {
                            objects.Add(folder);
                        }
                    }
                    else
                    {
                        OneDriveFile file = new OneDriveFile(obj, this);
                        if (file.Name.ToLower().Contains(_handler.TextLower))
                        {
                            objects.Add(file);
                        }
                    }
                }
            }
            catch { }
            _handler.InvokeResultsFound(objects, true);
        }

        public override  List<CloudItemMenu> GetCustomMenus()
        {
            List<CloudItemMenu> customMenu = new List<CloudItemMenu>();
            customMenu.Add(new CloudItemMenuCollaborators { Caption = Utils.GetGlobalizationString("Browse") + "\\" + "..." });
            customMenu.Add(new CloudItemMenuFileVersions());
            return customMenu;
        }

        /// <summary>
        /// Reads the item's permissions with role definitions expanded, raising the JSON length
        /// limit to Int32.MaxValue so long permission lists deserialize. Entries whose
        /// SharePointCollaborator has a null Id are dropped. Any error, including an item that is
        /// not a OneDriveFolder, comes back as CloudResultError with the exception message.
        /// </summary>
        public override CloudResult GetCollaboratorsFor(ICloudItem item)
        {
            try
            {
                string response = GetJsonString((item as OneDriveFolder).GetResourcePath() + "/permissions?expand=roleDefinitions", "");

                JavaScriptSerializer Serializer = new JavaScriptSerializer();
                Serializer.MaxJsonLength = System.Int32.MaxValue;
                Dictionary<string, object> jsonResponse = Serializer.Deserialize<Dictionary<string, object>>(response);
                ArrayList collaborators_array = JsonList(jsonResponse["value"]);

                List<Collaborator> retval = new List<Collaborator>();
                foreach (object collaborator in collaborators_array)
                {
                    SharePointCollaborator fdsf = new SharePointCollaborator(collaborator as Dictionary<string, object>);
                    if (fdsf.Id != null)
                    {
                        retval.Add(fdsf);
                    }
                }

                return new CloudResultOk { ResultObject = retval };
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult ChangeCollaboratorRoleForCloudItem(ICloudItem item, Collaborator collaborator, string newRole)
        {
            try
            {
                // PATCH replaces the permission's roles array with the single new role.
                SendJson((item as OneDriveFolder).GetResourcePath() + "/permissions/" + collaborator.Id, "{\"roles\":[\"" + newRole + "\"]}", "PATCH");
                return new CloudResultOk();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult AddCollaboratorForCloudItem(ICloudItem item, string email, string role)
        {
            try
            {
                // Invites one recipient with the given role, requiring sign-in and sending no
                // invitation email.
                string json = "{ " +
                              "\"recipients\": [ " +
                              "{ " +
                              "\"email\": \"" + email + "\"" +
                              " } " +
                              " ], " +
                              " \"message\": \"\", " +
                              " \"requireSignIn\": true, " +
                              " \"sendInvitation\": false, " +
                              " \"roles\": [ " +
                              "\"" + role + "\"" +
                              "] " +
                              "}";
                SendJson((item as OneDriveFolder).GetResourcePath() + "/invite", json, "POST");
                return new CloudResultOk();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult RemoveCollaboratorForCloudItem(ICloudItem item, Collaborator collaborator)
        {
            try
            {
                // Deletes the permission by its id with an empty body.
                SendJson((item as OneDriveFolder).GetResourcePath() + "/permissions/" + collaborator.Id, "", "DELETE");
                return new CloudResultOk();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
    }
}
