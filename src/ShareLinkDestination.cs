/*
 * Lists share-link destinations; Description attributes give display text where it differs from
 * the member name.
 */
using System.ComponentModel;

namespace Deployment_Tool
{
    internal enum ShareLinkDestination
    {
        [Description("Screencast (Default)")]
        Screencast,
        OneDrive,
        [Description("Google Drive")]
        GoogleDrive,
        [Description("None (Disable Share Link)")]
        Disabled,
    }
}
