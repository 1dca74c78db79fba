/*
 * Reports whether the current user's "testDev" registry value under the tool's key is true. A
 * missing key or value gives false.
 */
namespace Deployment_Tool.Utils
{
    using System;
    using Microsoft.Win32;

    internal static class ServerHelper
    {
        public static bool IsUsingDevServer()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\ObsaDex\DeploymentTool"))
            {
                if (key != null)
                {
                    var value = key.GetValue("testDev");
                    // Convert.ToBoolean reads a DWORD 1 or the string "True" as true.
                    return value != null && Convert.ToBoolean(value);
                }
            }
            return false;
        }
    }
}
