/*
 * Update notice window: it reads the running program's product version, keeps the offered version
 * and an information link, and exposes all three as properties. The Later button only closes it.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Deployment_Tool
{
    /// <summary>
    /// Interaction logic for UpdateAvailableWindow.xaml
    /// </summary>
    public partial class UpdateAvailableWindow : Window
    {
        private Version _curVersion;
        private Version _newVersion;
        private string _strInfoUrl;

        public UpdateAvailableWindow(Version newVersion, string strInfoURL)
        {
            var assemblyInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            _newVersion = newVersion;
            // The Version constructor throws if ProductVersion is not in dotted numeric form.
            _curVersion = new Version(assemblyInfo.ProductVersion);
            _strInfoUrl = strInfoURL;

            InitializeComponent();

            // Set after InitializeComponent; keeps this window above the application's main
            // window.
            this.Owner = Application.Current.MainWindow;
        }

        private void btnLater_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public string CurrentVersion { get { if (_curVersion != null) return _curVersion.ToString(); else return null; } }
        public string NewVersion { get { if (_newVersion != null) return _newVersion.ToString(); else return null; } }
        /// <summary>
        /// Builds a new Uri on each read, which throws if the stored text is not an absolute URI.
        /// </summary>
        public Uri MoreInformationUrl { get { if (_strInfoUrl != null) return new Uri(_strInfoUrl); else return null; } }
    }
}
