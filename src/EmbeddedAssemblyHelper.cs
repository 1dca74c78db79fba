/*
 * Reads resources embedded in the running assembly, as a stream or copied to a file, and lists the
 * embedded .dll names without their fixed prefix. ExtractToFile uses ExtractStream, and both
 * swallow exceptions, returning null or false instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Deployment_Tool
{
    class EmbeddedAssemblyHelper
    {
        public static Stream ExtractStream(string strAssemblyName)
        {
            Stream strm = null;
            try
            {
                Assembly current = Assembly.GetExecutingAssembly();
                // Takes the first resource name ending with the argument; if none matches, First
                // throws and the catch leaves the result null.
                var assemblyRes = current.GetManifestResourceNames().First(s => s.EndsWith(strAssemblyName));
                strm = current.GetManifestResourceStream(assemblyRes);
            }
            catch {}

            return strm;
        }

        public static bool ExtractToFile(string strAssemblyName, string strFileName)
        {
            bool bReturn = false;
            try
            {
                using (Stream strm = ExtractStream(strAssemblyName))
                using (Stream filestrm = File.Create(strFileName))
                {
                    if (strm != null)
                    {
                        strm.CopyTo(filestrm);
                        bReturn = true;
                    }
                }
            }
            catch {}
            return bReturn;
        }
        public static IEnumerable<string> GetAssemblyNames()
        {
            var names = Assembly.GetExecutingAssembly().GetManifestResourceNames()
                .Where(name => name.EndsWith(".dll"))
                .Select(name => name.Remove(0, "Deployment_Tool.EmbeddedDLLs.".Length))
                .ToList();
            // Drops one matching entry from the returned list.
            names.Remove("DeploymentToolCustomAction.dll");
            return names;
        }
    }
}
