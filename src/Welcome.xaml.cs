  /*
   * Two wizard pages that pass file choices up to the main window through events. Welcome is
   * always visible: its browse button raises EventMSIFileSelected with the chosen MSI path, and it
   * exposes version-resource text and two configured URLs for binding. ImportSettings sorts at
   * pageOrder 5, shows only for one product value, and raises EventMSTFileSelected with a chosen
   * MST path.
   */
  using System.Diagnostics;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Forms;
  using Deployment_Tool.Properties;
  namespace Deployment_Tool
  {
    public partial class Welcome : DeploymentPage
    {
        /// <summary>
        /// Receives the full path chosen in the dialog; MainWindow subscribes its MSI validation
        /// handler.
        /// </summary>
        public delegate void MSIFileSelectedHandler(string strFileName);
        public event MSIFileSelectedHandler EventMSIFileSelected;

        public Welcome()
        {
            InitializeComponent();
        }
        /// <summary>
        /// A cancelled dialog, or no subscriber, does nothing; the page itself never opens the
        /// file.
        /// </summary>
        private void browse_Click(object sender, RoutedEventArgs e)
        {
            // This is the Windows Forms dialog, so ShowDialog returns a DialogResult rather than a
            // nullable bool.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Windows Installer Package (*.msi)|*.msi|All files (*.*)|*.*";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                if (EventMSIFileSelected != null)
                {
                    EventMSIFileSelected(ofd.FileName);
                }
            }
        }
        /// <summary>
        /// Always Visible regardless of the base rule, so the page can be reached before any MSI is
        /// loaded.
        /// </summary>
        public override Visibility IsItemVisible
        {
            get
            {
                return Visibility.Visible;
            }
        }
        public string LegalCopyright
        {
            get
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return versionInfo.LegalCopyright;
            }
        }
        /// <summary>
        /// Example: product name "Tool" and version "2.0.1" give "Tool v2.0.1".
        /// </summary>
        public string ProductNameAndVersion
        {
            get
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string strProductName = versionInfo.ProductName;
                string strProductVersion = versionInfo.ProductVersion;
                return strProductName + " v" + strProductVersion;
            }
        }

          public System.Uri MoreInformationUrl
          {
              get
              {
                  // The Uri constructor throws if the configured setting is empty or not an
                  // absolute URI.
                  return new System.Uri(Settings.Default.MSIRepository);
              }
          }

          public System.Uri EnterpriseMSIInstallationGuideUrl
          {
              get
              {
                  return new System.Uri(Settings.Default.EnterpriseMSISetupGuides);
              }
          }

      }

      public partial class ImportSettings : DeploymentPage
      {
        public delegate void MSTFileSelectedHandler(string strFileName);
        public event MSTFileSelectedHandler EventMSTFileSelected;

        public ImportSettings()
        {
            InitializeComponent();
            // ResetPages sorts pages by this value, which sets where this page appears in the
            // list.
            pageOrder = 5;
        }

        public override Visibility IsItemVisible
        {
            get
            {
                // Both conditions must hold: the base rule must report Visible, and productID must
                // equal that one Product value.
                if ((base.IsItemVisible != Visibility.Visible) || (productID != MainWindow.Product.Snagit))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private void Open_MST_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // Only .mst files are offered; the chosen path is passed on unchanged to MainWindow,
            // which copies and applies it.
            ofd.Filter = "Transform File (*.mst)|*.mst";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                if (EventMSTFileSelected != null)
                {
                    EventMSTFileSelected(ofd.FileName);
                }
            }
        }
    }
  }
