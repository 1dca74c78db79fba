/*
 * Kinds of library location: default, a custom choice, or the cloud.
 */
namespace Deployment_Tool
{
    public enum SnagitLibraryLocationType
    {
        Default,
        Custom,
        Cloud,
    }
}
