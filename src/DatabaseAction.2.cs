namespace Deployment_Tool
{
    /// <summary>
    /// One step that changes an installer database; Execute reports its outcome as a bool.
    /// </summary>
    public interface DatabaseAction
    {
        bool Execute(WindowsInstaller.Installer installerObj, WindowsInstaller.Database db);

        bool Optional { get; }
    }
}
