/*
 * Enumerates cloud storage services, with Description attributes supplying spaced, readable labels
 * for every member except Box and iCloud.
 */
using System.ComponentModel;

namespace Deployment_Tool
{
    public enum SnagitCloudLocation
    {
        Box,
        [Description("Dropbox Personal")]
        DropboxPersonal,
        [Description("Dropbox Business")]
        DropboxBusiness,
        [Description("Google Drive")]
        GoogleDrive,
        iCloud,
        [Description("OneDrive for Business")]
        OneDriveBusiness,
        [Description("OneDrive Personal")]
        OneDrivePersonal,
    }
}
