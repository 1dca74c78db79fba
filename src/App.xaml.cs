using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Deployment_Tool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Lets the runtime load the key library, which is embedded in this assembly rather than
        /// shipped beside it. Pair every call with UnPrepareTSCKey.
        /// </summary>
        public void PrepareTSCKey()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveEmbeddedAssembly;
        }

        public void UnPrepareTSCKey()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveEmbeddedAssembly;
        }

        /// <summary>
        /// Serves an assembly the runtime cannot find from the resource
        /// "Deployment_Tool.EmbeddedDLLs.&lt;name&gt;.dll"; null when there is none.
        /// </summary>
        private static Assembly ResolveEmbeddedAssembly(object sender, ResolveEventArgs args)
        {
            string strDllName = new AssemblyName(args.Name).Name + ".dll";
            if (!EmbeddedAssemblyHelper.GetAssemblyNames().Contains(strDllName))
            {
                return null;
            }
            using (Stream strm = EmbeddedAssemblyHelper.ExtractStream(strDllName))
            using (MemoryStream memory = new MemoryStream())
            {
                strm.CopyTo(memory);
                return Assembly.Load(memory.ToArray());
            }
        }
    }
}
