/*
 * Four DeploymentPage subclasses turn their radio buttons or file list into DatabaseAction
 * entries, which GetDatabaseActions appends to the caller's listActions. Three of the pages
 * implement ReloadData, which restores their radios from installer Property values that
 * GetDatabaseActions writes, so the property names and value strings in each pair must stay
 * identical. Three pages override IsItemVisible to show only when the base page is visible and
 * productID matches their product. The uninstall page reads and writes its uninstall mode and
 * version list on the application's MainWindow instead of the database.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using WindowsInstaller;

namespace Deployment_Tool
{
    /// <summary>
    /// Interaction logic for CamtasiaAssets.xaml
    /// </summary>
    public partial class CamtasiaAssets : DeploymentPage
    {
        public CamtasiaAssets()
        {
            InitializeComponent();
            pageOrder = 60;
        }

        /// <summary>
        /// Adds one DatabaseActionAddFile per entry in AssetFiles and returns false without adding
        /// anything if the chosen component is absent; strError is left untouched. With no asset
        /// files the database is not queried for a component and the method returns true.
        /// </summary>
        public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
        {
			// If the camtasia 4 media is present, we'll install to that
			var installMediaTo40 = DatabaseHelper.HasComponent(database, "DefaultMedia40.libzip");
            // Cleared below when the version 4.0 media component exists, so files go to
            // Asset_Library_40 with the flag false; otherwise they go to Asset_Library with the
            // flag true.
            var isMediaInClassicFolder = true;	// All assets at this time go into the Classic Folder
			var folderName = "Asset_Library";
			if (installMediaTo40)
            {
				isMediaInClassicFolder = false;
				folderName = "Asset_Library_40";
			}

			if (AssetFiles.HasItems)
			{
				// Since we have stuff to install, let's figure out or component
				var componentName = productVersion >= new Version(21, 0, 0) ? "CreateAssetLibrary40Folder" : "CamRecorder.exe";
				if (!DatabaseHelper.HasComponent(database, componentName))
				{
					return false;
				}
				
				foreach (string file in AssetFiles.Items)
				{
					// Only the file name goes into the install table, while the full path is
					// passed separately as the source to copy from.
					listActions.Add(new DatabaseActionAddFile(MainWindow.Product.Camtasia, productVersion, Path.GetFileName(file), folderName, componentName, isMediaInClassicFolder, file, false));
				}
			}
			return true;
        }

        /// <summary>
        /// Collapsed whenever the base page is hidden or the product is not Product.Camtasia.
        /// </summary>
        public override Visibility IsItemVisible
        {
            get
            {
                if ((base.IsItemVisible != Visibility.Visible) || (productID != MainWindow.Product.Camtasia))
                {
                    return Visibility.Collapsed;
                }
                else
                {
					return Visibility.Visible;
                }
            }
        }

		public Uri MoreInformationUrl
		{
			// Builds a new Uri from the setting on each read, so a setting that is not a valid
			// absolute URI throws here.
			get { return new Uri(Deployment_Tool.Properties.Settings.Default.Camtasia_mediaassets_website); }
		}
	}

    public partial class SnagitUninstallOptions : DeploymentPage
    {
        public SnagitUninstallOptions()
        {
            InitializeComponent();
            pageOrder = 80;
        }

        /// <summary>
        /// Writes TSC_DATA_STORE as 0 for keep and 1 for delete, the same values ReloadData maps
        /// back. When the undecided radio is checked, no action is added.
        /// </summary>
        public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
        {
            if (radioKeep.IsChecked.GetValueOrDefault())
            {
                listActions.Add(new DatabaseActionSQL("INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_DATA_STORE',0)", false));
            }
            else if (radioDelete.IsChecked.GetValueOrDefault())
            {
                listActions.Add(new DatabaseActionSQL("INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_DATA_STORE',1)", false));
            }
            return true;
        }

        public override void ReloadData()
        {
            // Any value other than "0" or "1", including a missing property, selects the undecided
            // radio.
            string strValue = DatabaseHelper.GetProperty(database, "TSC_DATA_STORE");
            switch (strValue)
            {
                case "0":
                    radioKeep.IsChecked = true;
                    break;

                case "1":
                    radioDelete.IsChecked = true;
                    break;

                default:
                    radioUndecided.IsChecked = true;
                    break;
            }
        }

        // listener for radio button selection to store which previous versions get uninstalled
        void OnUninstallOptionRadioToggle(object sender, RoutedEventArgs e)
        {
            // If none of the three radios is checked, UninstallOption keeps its previous value.
            if (RadioNone.IsChecked.GetValueOrDefault())
            {
				Main.UninstallOption = MainWindow.UninstallOptions.DoNotUninstall;
            }
			else if (RadioAll.IsChecked.GetValueOrDefault())
			{
				Main.UninstallOption = MainWindow.UninstallOptions.UninstallAllPreviousVersions;
			}
			else if (RadioCustomUninstall.IsChecked.GetValueOrDefault())
            {
				Main.UninstallOption = MainWindow.UninstallOptions.UninstallSpecificVersions;
            }
			// Raised after every toggle so a binding to the warning brush re-reads it and switches
			// between red and gray.
			OnPropertyChanged("UninstallSpecificVersionsWarningColor");
		}

		public Uri DeploymentToolGuideUrl
		{
			get { return new Uri(Deployment_Tool.Properties.Settings.Default.SnagitDeploymentToolGuide); }
		}

		public override Visibility IsItemVisible
        {
            get
            {
                if ((base.IsItemVisible != Visibility.Visible) || (productID != MainWindow.Product.Snagit))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// A null return means the page has no error. Text made only of spaces is not empty, so it
        /// passes this check.
        /// </summary>
        public override string GetErrorMessage()
        {
			if (RadioCustomUninstall.IsChecked.GetValueOrDefault() && string.IsNullOrEmpty(UninstallCommandLineEdit.Text))
            {
                return "You must enter which versions to uninstall.";
            }

			return null;
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Sets Handled to true, which blocks input containing any character other than digits,
            // '.' or ','; "12.0,13" passes, while "v12" is rejected.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.,]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private static MainWindow Main
        {
            // The "as" cast yields null when the application's main window is not a MainWindow, so
            // the callers below would then fail on member access.
            get { return System.Windows.Application.Current.MainWindow as MainWindow; }
        }

		/// <summary>
		/// Keeps the typed version list on the main window rather than on this page, so the value
		/// is shared with whatever reads PreviousVersionCsv there.
		/// </summary>
		public string Versions
        {
            get { return Main.PreviousVersionCsv; }
            set { Main.PreviousVersionCsv = value; }
        }

		protected override void InitializePage()
		{
			base.InitializePage();
		}

		public System.Windows.Media.Brush UninstallSpecificVersionsWarningColor
		{
			get
			{
				System.Windows.Media.Brush warningColor = System.Windows.SystemColors.GrayTextBrush;
				if (RadioCustomUninstall.IsChecked.GetValueOrDefault())
				{
					warningColor = System.Windows.Media.Brushes.Red;
				}
				return warningColor;
			}
		}
	}

    public partial class CamtasiaUninstallOptions : DeploymentPage
    {
        public CamtasiaUninstallOptions()
        {
            InitializeComponent();
            pageOrder = 85;
        }

        /// <summary>
        /// Only the delete choice produces an action, setting the keep property to 0; choosing keep
        /// adds nothing.
        /// </summary>
        public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
        {
            // Lastly, handle the UI keep or delete library option
            if (radioDelete.IsChecked.GetValueOrDefault())
            {
                // Versions before 18 name the property after the library
                string propertyName = productVersion.Major < 18 ? "TSC_KEEP_LIBRARY" : "TSC_KEEP_USER_DATA";
                // Example: a major version of 17 writes TSC_KEEP_LIBRARY, and 18 or later writes
                // TSC_KEEP_USER_DATA. ReloadData must choose the name the same way.
                string sql = string.Format("INSERT INTO Property (Property.Property, Property.Value) VALUES ('{0}',0)", propertyName);
                listActions.Add(new DatabaseActionSQL(sql, false));
            }

            return true;
        }

        public override void ReloadData()
        {
            string propertyName = productVersion.Major < 18 ? "TSC_KEEP_LIBRARY" : "TSC_KEEP_USER_DATA";
            string strValue = DatabaseHelper.GetProperty(database, propertyName);

            // Only an exact "0" means delete, so a missing or empty property, or any other value,
            // restores the keep radio.
            if (strValue == "0")
            {
                this.radioDelete.IsChecked = true;
            }
            else
            {
                this.radioKeep.IsChecked = true;
            }            
        }

        public override Visibility IsItemVisible
        {
            get
            {
                // Also hidden for product major versions below 9, so a version 8.x page never
                // shows.
                if ((base.IsItemVisible != Visibility.Visible) ||
                    (productID != MainWindow.Product.Camtasia) || 
                    (productVersion.Major < 9))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

		protected override void InitializePage()
		{
			base.InitializePage();
		}
	}

    public partial class UserInterface : DeploymentPage
    {
        public UserInterface()
        {
            InitializeComponent();
            pageOrder = 96;
        }

        #region GetDatabaseActions

        /// <summary>
        /// Always adds a UserInterfaceOptions action, even when no radio is checked, in which case
        /// it carries FullInterface and RebootNotConfigured. The Property rows are added only for a
        /// checked radio.
        /// </summary>
        public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
        {
            // See http://msdn.microsoft.com/en-us/library/aa367560(VS.85).aspx for UI Levels constants for 
            // display amounts and uninstall options
            var userInterfaceLevel = MainWindow.UserInterfaceLevel.FullInterface;
            var rebootOptions = MainWindow.RebootOptions.RebootNotConfigured;
            string rebootOptionString = null;
            string userInterfaceLevelString = null;

            // Radios for restart properties of the msi installation
            if (radioForceRestart.IsChecked.GetValueOrDefault())
            {
                rebootOptions = MainWindow.RebootOptions.ForceRestart;
                rebootOptionString = "ForceRestart";
            }
            else if (radioPromptRestart.IsChecked.GetValueOrDefault())
            {
                rebootOptions = MainWindow.RebootOptions.PromptRestart;
                rebootOptionString = "PromptRestart";
            }
            else if (radioNoRestart.IsChecked.GetValueOrDefault())
            {
                rebootOptions = MainWindow.RebootOptions.NoRestart;
                rebootOptionString = "NoRestart";
            }
            else if (radioDoNotConfigure.IsChecked.GetValueOrDefault())
            {
                // The enum stays RebootNotConfigured here, but the string is still written so
                // ReloadData can re-check this radio later.
                rebootOptionString = "DoNotConfigure";
            }

            // Radios for user interface level while running the msi installation
            if (radioFullInterface.IsChecked.GetValueOrDefault())
            {
                userInterfaceLevel = MainWindow.UserInterfaceLevel.FullInterface;
                userInterfaceLevelString = "FullInterface";
            }

            // These checks are separate ifs, so if more than one UI radio were checked, the last
            // matching one would set the level.
            if (radioNoUI.IsChecked.GetValueOrDefault())
            {
                userInterfaceLevel = MainWindow.UserInterfaceLevel.NoUI;
                userInterfaceLevelString = "NoUI";
            }

            if (radioBasicUIWithoutModalDialogEnd.IsChecked.GetValueOrDefault())
            {
                userInterfaceLevel = MainWindow.UserInterfaceLevel.BasicUIWithoutModalDialogEndAndHideCancelButton;
                userInterfaceLevelString = "BasicUIWithoutModalDialogEndAndHideCancelButton";
            }

            listActions.Add(new UserInterfaceOptions(userInterfaceLevel, rebootOptions));

            // The strings written here are the exact case labels ReloadData matches, so renaming
            // one side breaks restoring the page.
            if (rebootOptionString != null)
            {
                listActions.Add(new DatabaseActionSQL("INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_DT_RebootOptions','" + rebootOptionString + "')", true));
            }

            if (userInterfaceLevelString != null)
            {
                listActions.Add(new DatabaseActionSQL("INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_DT_UserInterfaceLevel','" + userInterfaceLevelString + "')", true));
            }

            return true;
        }

        #endregion

        public Uri MoreInformationUrl
        {
            get { return new Uri(Deployment_Tool.Properties.Settings.Default.MSDN_CommandLine); }
        }

        /// <summary>
        /// When NoUI is selected together with prompt-restart, the selection is moved to
        /// DoNotConfigure so those two choices never stay combined.
        /// </summary>
        void PromptRestartEnableChange(object sender, RoutedEventArgs e)
        {
            if (radioNoUI.IsChecked.GetValueOrDefault())
            {
                if (radioPromptRestart.IsChecked.GetValueOrDefault())
                {
                    radioDoNotConfigure.IsChecked = true;
                }
            }
        }

        public bool IsFullDisplayAvailable
        {
            // The full-interface radio is disabled for Snagit from major 12 and for Camtasia above
            // major 8. A value already reloaded as full interface stays checked but greyed out.
            get { return !((productID == MainWindow.Product.Snagit && productVersion.Major >= 12) || (productID == MainWindow.Product.Camtasia && productVersion.Major > 8)); }
        }

        /// <summary>
        /// For other products, both property groups are ignored and the radios keep whatever state
        /// they already had.
        /// </summary>
        public override void ReloadData()
        {
            // Restart and UI are only configured in snagit
            if (productID == MainWindow.Product.Snagit)
            {
                string rebootOptions = DatabaseHelper.GetProperty(database, "TSC_DT_RebootOptions");
                string userInterfaceLevel = DatabaseHelper.GetProperty(database, "TSC_DT_UserInterfaceLevel");

                // An absent or unrecognized value matches no case, so it leaves the current radio
                // selection unchanged.
                switch (rebootOptions)
                {
                    case "ForceRestart":
                        this.radioForceRestart.IsChecked = true;
                        break;
                    case "PromptRestart":
                        this.radioPromptRestart.IsChecked = true;
                        break;
                    case "NoRestart":
                        this.radioNoRestart.IsChecked = true;
                        break;
                    case "DoNotConfigure":
                        this.radioDoNotConfigure.IsChecked = true;
                        break;
                }

                switch (userInterfaceLevel)
                {
                    case "FullInterface":
                        this.radioFullInterface.IsChecked = true;
                        break;
                    case "NoUI":
                        this.radioNoUI.IsChecked = true;
                        break;
                    case "BasicUIWithoutModalDialogEndAndHideCancelButton":
                        this.radioBasicUIWithoutModalDialogEnd.IsChecked = true;
                        break;
                }
            }
        }
    }
}
