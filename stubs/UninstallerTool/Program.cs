// Stand-in for the product's uninstaller, which is not part of this source. The Deployment Tool
// extracts it next to the batch file it writes, whose first line calls it as
// "UninstallerTool.exe -product <name> [-remove <v1,v2,...>]". It removes the installed Windows
// Installer products whose name starts with <name>: those of the listed versions, or all of them.
// An msiexec exit code other than 0 or 3010 ends it with that code, so the batch's ERRORLEVEL
// check stops before the install.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace UninstallerTool
{
    class Program
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        static int Main(string[] args)
        {
            string strProduct = null;
            string[] versions = null;
            for (int i = 0; i < args.Length; i++)
            {
                string strValue = i + 1 < args.Length ? args[i + 1] : string.Empty;
                if (args[i] == "-product")
                {
                    strProduct = strValue;
                    i++;
                }
                else if (args[i] == "-remove")
                {
                    // Without -remove every version found is removed.
                    versions = strValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToArray();
                    i++;
                }
            }

            if (string.IsNullOrEmpty(strProduct))
            {
                Console.Error.WriteLine("Usage: UninstallerTool.exe -product <name> [-remove <version,version,...>]");
                return 1;
            }

            HashSet<string> productCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey uninstallKey = baseKey.OpenSubKey(UninstallKey))
                {
                    if (uninstallKey == null)
                    {
                        continue;
                    }

                    foreach (string strProductCode in uninstallKey.GetSubKeyNames())
                    {
                        Guid guid;
                        if (!Guid.TryParseExact(strProductCode, "B", out guid) || productCodes.Contains(strProductCode))
                        {
                            continue;
                        }

                        using (RegistryKey productKey = uninstallKey.OpenSubKey(strProductCode))
                        {
                            if (productKey == null || !Equals(productKey.GetValue("WindowsInstaller"), 1))
                            {
                                continue;
                            }

                            string strName = productKey.GetValue("DisplayName") as string;
                            string strVersion = productKey.GetValue("DisplayVersion") as string ?? string.Empty;
                            if (strName == null || !strName.StartsWith(strProduct, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            // 12.1 takes 12.1.0 and 12.1.3, not 12.10.0.
                            if (versions != null && !versions.Any(v => strVersion == v || strVersion.StartsWith(v + ".")))
                            {
                                continue;
                            }

                            productCodes.Add(strProductCode);
                            Console.WriteLine("Removing {0} {1} {2}", strName, strVersion, strProductCode);
                            int iExitCode = Uninstall(strProductCode);
                            if (iExitCode != 0 && iExitCode != 3010)
                            {
                                return iExitCode;
                            }
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Runs msiexec /x for the product code silently, waits for it and returns its exit code;
        /// 3010 means removed, with a restart pending.
        /// </summary>
        private static int Uninstall(string strProductCode)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("msiexec.exe", "/x " + strProductCode + " /qn /norestart");
            startInfo.UseShellExecute = false;
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
