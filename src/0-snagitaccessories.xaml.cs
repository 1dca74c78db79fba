using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.IO;
using Deployment_Tool.Properties;
using WindowsInstaller;

namespace Deployment_Tool
{
    /// <summary>
    /// Interaction logic for 0-snagitaccessories.xaml
    /// </summary>
    public partial class SnagitAccessories : DeploymentPage
    {
        #region Constructor
        public SnagitAccessories()
        {
            InitializeComponent();
            pageOrder = 65;
        }
        #endregion
        #region Public Methods

        public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
        {
            //If we dont have accesories, do nothing.
            if (AccessoryFiles.HasItems)
            {
                // For accessories, we need to create folder and I cant find a good place in the db tables to
                // do this automatically. Instead we will use our database to add it.
                listActions.Add(new DatabaseActionSQL("INSERT INTO CreateFolder(Directory_, Component_) VALUES ('Default', 'SnagIt32.exe')"));
                // Add files
                foreach (string file in AccessoryFiles.Items)
                {
                    // The installed name is the bare file name, which is why AddRemoveFiles
                    // rejects two paths with the same name.
                    listActions.Add(new DatabaseActionAddFile(MainWindow.Product.Snagit, productVersion, System.IO.Path.GetFileName(file), "Default", "SnagIt32.exe", false, file, false));
                }
            }
            return true;
        }

        // This controls whether the page is visible based on the MainWindow.Product setting.
        public override Visibility IsItemVisible
        {
            // Hidden when the base class hides it or when the product is not Snagit; both must
            // allow it for the page to show.
            get { if (base.IsItemVisible != Visibility.Visible || productID != MainWindow.Product.Snagit) return Visibility.Collapsed; else return Visibility.Visible; }
        }

        public Uri MoreInformationUrl
        {
            get { return new Uri(Properties.Settings.Default.Snagit_accessories_website); }
        }

        #endregion
    }
}
