/*
 * Decides which Snagit registry file, if any, goes into the installer database: a .reg file the
 * user picks, one exported from the Snagit installed on this machine, or none. ReloadData restores
 * that choice from the database, GetErrorMessage checks it, and GetDatabaseActions turns it into a
 * DatabaseActionAddFile. A one-second timer raises change notifications for the three state
 * properties. Each of those properties re-reads the registry and the process list through
 * NumberOfSnagitCaptureProcesses, so bound controls track whether Snagit is installed and running.
 * productVersion selects both the executable name and the registry key.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using WindowsInstaller;
using System.Diagnostics;
using Deployment_Tool.Properties;
using System.Timers;
using System.Runtime.InteropServices;

namespace Deployment_Tool
{
    /// <summary>
    /// Interaction logic for SnagitRegFile.xaml
    /// </summary>
    public partial class SnagitRegFile : DeploymentPage
    {
        /// <summary>
        /// Fires every second so bindings re-evaluate the installed and running state; it starts
        /// enabled in the constructor.
        /// </summary>
        protected Timer timer;
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern uint GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string lpszLongPath, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszShortPath, uint cchBuffer);
        /// <summary>
        /// Version 21.x gives Snagit32.exe and 22.0.0 or later gives SnagItCapture.exe; the name is
        /// used as the component key file and also for the process lookup.
        /// </summary>
        private string SnagitExeName {
            get {
                if (productVersion < new Version("22.0.0"))
                    return "Snagit32.exe";
                else
                    return "SnagItCapture.exe";
            }
        }
        /// <summary>
        /// Holds the dispatcher of whichever thread constructs the page.
        /// </summary>
        protected Dispatcher UiThreadDispatcher = Dispatcher.CurrentDispatcher;

        public SnagitRegFile()
        {
            InitializeComponent();
            pageOrder = 70;
            timer = new Timer(1000);
            timer.Elapsed += timer_Elapsed;
            timer.Enabled = true;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread; this handler only raises
        /// notifications, and the bound getters then query the system again.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnPropertyChanged("IsSnagitInstalledAndNotRunning");
            OnPropertyChanged("IsSnagitNotInstalled");
            OnPropertyChanged("IsSnagitInstalledAndRunning");
        }

        public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
        {
            bool result = true;
            // IsChecked is a nullable bool, so null counts as unchecked; if neither import option
            // is checked, no action is added and the method returns true.
            if (radioImportSnagitReg.IsChecked == true)
            {
                // The final argument is false for the user's own file and true for the exported
                // temp file further down.
                listActions.Add(new DatabaseActionAddFile(MainWindow.Product.Snagit,
                                                            productVersion,
                                                            "Snagit.reg",
                                                            "INSTALLDIR",
                                                            SnagitExeName,
                                                            false,
                                                            BrowseForReg.FileName,
                                                            false));
            }
            // Check to see if they just want the registry settings and export it.
            else if (radioThisMachineSettings.IsChecked == true)
            {
                try
                {
                    // GetTempFileName creates the file; the short form keeps spaces out of the
                    // unquoted /e argument built below.
                    var tempHklmFilename = ToShortPathName(Path.GetTempFileName());
                    // Deleted first so that finding the file afterwards shows that Snagit wrote
                    // the export.
                    File.Delete(tempHklmFilename);
                    // SnagitPath is null when no install is registered; Start then throws, and the
                    // catch block turns that into the error message.
                    var process = new Process { StartInfo = new ProcessStartInfo { FileName = SnagitPath, Arguments = $"/e {tempHklmFilename}" } };
                    process.Start();
                    process.WaitForExit();
                    if (!File.Exists(tempHklmFilename))
                        throw new FileNotFoundException();
                    listActions.Add(new DatabaseActionAddFile(MainWindow.Product.Snagit,
                                                                productVersion,
                                                                "Snagit.reg",
                                                                "INSTALLDIR",
                                                                SnagitExeName,
                                                                false,
                                                                tempHklmFilename,
                                                                true));
                }
                catch
                {
                    result = false;
                    strError = "Unable to create Snagit.reg using Snagit.  Verify that Snagit is correctly installed.";
                }
            }
            return result;
        }

        public override void ReloadData()
        {
            // Uses the same product, directory, key file and file name that GetDatabaseActions
            // writes, so a Snagit.reg saved earlier is found again.
            var registryFiles = DatabaseHelper.ExtractFilesFromCustomTable(
                database,
                TempDir,
                MainWindow.Product.Snagit,
                "INSTALLDIR",
                SnagitExeName,
                false,
                "Snagit.reg"
            );

            // Only exactly one match restores the import choice; zero or several matches fall back
            // to no import.
            if (registryFiles.Count == 1)
            {
                radioImportSnagitReg.IsChecked = true;
                BrowseForReg.FileName = registryFiles.First();
            }
            else
            {
                radioNoSnagitRegImport.IsChecked = true;
            }
        }

        /// <summary>
        /// True to show this page. False to hide this page. Base class also restricts the page from view if
        /// the software is not selected.
        /// </summary>
        public override Visibility IsItemVisible
        {
            // The page is collapsed if the base class hides it or the selected product is not
            // Snagit.
            get => ((base.IsItemVisible != Visibility.Visible) || (productID != MainWindow.Product.Snagit) ? Visibility.Collapsed : Visibility.Visible); 
        }

        protected string SnagitPath
        {
            get
            {
                // Keyed by the major version only, e.g. 22.3.1 reads SOFTWARE\ObsaDex\SnagIt\22.
                var subKey = $@"SOFTWARE\ObsaDex\SnagIt\{productVersion.Major}";
                string path = null;
                // The 64-bit view is tried first, then the 32-bit view; the first non-empty
                // GlobalInstallPath wins, and the result is null if neither view has one.
                foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var key = baseKey.OpenSubKey(subKey))
                    {
                        path = key?.GetValue("GlobalInstallPath", null) as string;
                    }
                    if (!string.IsNullOrEmpty(path)) break;
                }
                return path;
            }
        }

        protected int NumberOfSnagitCaptureProcesses
        {
            get
            {
                // -1 means not installed, meaning either no registry path or no file at that path;
                // otherwise the result is the count of running processes, which may be zero.
                var processCount = -1;
                var path = SnagitPath;
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    // Matches every process on the machine with that name, e.g. SnagItCapture for
                    // SnagItCapture.exe.
                    var processes = Process.GetProcessesByName(
                        Path.GetFileNameWithoutExtension(SnagitExeName));
                    processCount = processes.Length;
                }
                return processCount;
            }
        }

        /// <summary>
        /// These three properties are mutually exclusive because the count is always either -1 or a
        /// process count of zero or more.
        /// </summary>
        public bool IsSnagitInstalledAndRunning => NumberOfSnagitCaptureProcesses > 0;

        public bool IsSnagitInstalledAndNotRunning => NumberOfSnagitCaptureProcesses == 0;

        public bool IsSnagitNotInstalled => NumberOfSnagitCaptureProcesses == -1;

        /// <summary>
        /// Fills the configured format string with the major, minor and build numbers as
        /// placeholders 0, 1 and 2.
        /// </summary>
        public Uri MoreInformationUrl => new Uri(string.Format(Settings.Default.TudiSnagitUrl, productVersion.Major.ToString(), productVersion.Minor.ToString(),productVersion.Build.ToString()));

        /// <summary>
        /// Retrieves an error message. Used when validating the values on a page to determine if its complete.
        /// </summary>
        /// <returns>An error message, or NULL if the page is valid and there is no error to display.</returns>
        public override string GetErrorMessage()
        {
            if (radioImportSnagitReg.IsChecked == true)
            {
                if (!File.Exists(BrowseForReg.FileName))
                    return "The file you selected does not exist";
            }
            else if (radioThisMachineSettings.IsChecked == true && !radioThisMachineSettings.IsEnabled)
            {
                return "Please exit Snagit or choose another option";
            }
            return null;
        }

        /// <summary>
        /// Gets the short path name of a given long path.
        /// http://stackoverflow.com/questions/21865483/get-the-short-file-name-using-c-sharp
        /// Adapted from http://www.pinvoke.net/default.aspx/kernel32.GetShortPathName
        /// </summary>
        /// <param name="longName">File <c>path</c> or name.</param>
        /// <returns>Shortened path or file name.</returns>
        public static string ToShortPathName(string longName)
        {
            // Uses a 256-character buffer; if the call writes nothing, an empty string is
            // returned.
            uint bufSize = 256;
            StringBuilder shortNameBuffer = new StringBuilder((int)bufSize);

            GetShortPathName(longName, shortNameBuffer, bufSize);

            return shortNameBuffer.ToString();
        }

    }
}
