// Missing in the part: the collaborator built from one permission entry of an item (the provider's
// GetCollaboratorsFor). Written from that caller and the permission fields the part sends.
using System.Collections.Generic;
using GoogleDriveFiles;

namespace CloudClientGoogleDrive
{
    internal class GoogleDriveCollaborator : CloudClient.Model.Collaborator
    {
        public GoogleDriveCollaborator(Dictionary<string, object> permission)
        {
            Id = GoogleDriveFile.ReadStringValue("id", permission);
            Name = GoogleDriveFile.ReadStringValue("name", permission);
            Email = GoogleDriveFile.ReadStringValue("emailAddress", permission);
            Role = GoogleDriveFile.ReadStringValue("role", permission);
        }
    }
}
