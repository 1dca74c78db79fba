/*
 * Checks that extracting an embedded resource to a file replaces an existing, longer file entirely
 * instead of writing over its start, comparing the file's bytes with the resource's own stream.
 */
using System;
using System.IO;
using System.Reflection;
using Deployment_Tool;
using Xunit;

namespace DeploymentTool.Tests
{
    public class EmbeddedAssemblyHelperTests
    {
        // The helper is internal to the tool, so it is reached by name.
        private static object Call(string strMethod, params object[] args)
        {
            // The helper type is looked up in the tool's assembly through a type from it; a
            // failing call surfaces as a TargetInvocationException from Invoke.
            Type helper = typeof(DatabaseHelper).Assembly.GetType("Deployment_Tool.EmbeddedAssemblyHelper");
            return helper.GetMethod(strMethod, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void ExtractToFileReplacesALargerExistingFileWhole()
        {
            byte[] expected;
            using (var strm = (Stream)Call("ExtractStream", "UninstallerTool.exe"))
            using (var copy = new MemoryStream())
            {
                strm.CopyTo(copy);
                expected = copy.ToArray();
            }
            string strFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe");
            // Zero-filled and 4096 bytes longer than the resource, so leftover bytes would make
            // the lengths differ.
            File.WriteAllBytes(strFileName, new byte[expected.Length + 4096]);
            try
            {
                Assert.True((bool)Call("ExtractToFile", "UninstallerTool.exe", strFileName));
                Assert.Equal(expected, File.ReadAllBytes(strFileName));
            }
            finally
            {
                File.Delete(strFileName);
            }
        }
    }
}
