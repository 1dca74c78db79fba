using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using WindowsInstaller;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using Deployment_Tool.Properties;
using System.Windows.Documents;
using ObsaDex.LicenseService;

namespace Deployment_Tool
{
	/// <summary>
	/// Interaction logic for GeneralOptions.xaml
	/// </summary>
	public partial class GeneralOptions : DeploymentPage
	{
		private enum KeyStatus
		{
			Empty,
			Valid,
			Invalid,
			UnableToVerify
		}

		private KeyStatus _keyStatus = KeyStatus.Empty;
		private bool _usePassiveLicensing = false;

		public GeneralOptions()
		{
			// This runs before InitializeComponent, so the passive/active licensing visibility
			// bindings read the right value the first time they are evaluated. It depends on
			// database, productID and productVersion already being set by the base page.
			_usePassiveLicensing = ShouldUsePassiveLicensing();

			InitializeComponent();
			pageOrder = 10;
		}

		// Get the status for the given key.
		// 1. The key is checked to determine if it's well formed (valid)
		// 2. The Product portion of the key is evaluated for a match against the CPIProgram being installed.
		// 3. The key is ok if its major version is greater than or equal to the major version of the CPIProgram being installed.
		//
		// This function may throw an exception if the version portion of the key cannot be parsed.
		private KeyStatus GetKeyStatus(string key)
		{
			// Default to Status.Empty
			KeyStatus status = KeyStatus.Empty;

			// Only perform the status test if the key is NOT empty.
			if (!string.IsNullOrEmpty(key))
			{
				// Start by setting the status to Invalid before performing further checks
				// that will set the final status to either Ok or Error
				status = KeyStatus.Invalid;

				// Step 1: The key is checked to determine if it's well formed (valid)
				ProductKey productKey = new ProductKey(key);

				if (productKey.IsValid)
				{
					// Step 2: The Product and Version portion of the key are evaluated for a match against the CPIProgram being installed.
					if (((productKey.Product == "Snagit") && (productID == Deployment_Tool.MainWindow.Product.Snagit)) || ((productKey.Product == "Camtasia Studio") && (productID == Deployment_Tool.MainWindow.Product.Camtasia)))
					{
						// Parsing the key's version string can throw; edit_key_TextChanged catches
						// that and reports UnableToVerify. When productVersion is null the status
						// stays Invalid, so a key that matches the product still shows as wrong.
						System.Version productKeyVersion = new System.Version(productKey.Version);
						if (productVersion != null)
						{
							// Step 3: The key is ok if the major version in the key is GTE to the major version of the CPI file being installed.
							status = (productKeyVersion.Major >= productVersion.Major) ? KeyStatus.Valid : KeyStatus.Invalid;
						}
					}
				}
			}

			// return the result
			return(status);
		}

		private bool ShouldUsePassiveLicensing()
		{
			// Passive licensing applies only to edition id "3". Any other value, including a
			// missing property, keeps the active licensing controls shown whatever the version.
			if (DatabaseHelper.GetProperty(database, "TSC_EDITION_ID") != "3")
			{
				return false;
			}


			//we check the CPI's version and if it's higher than the version that supported
			//passive key, we'll show the passive licensing pane

			var versionMinimumForPassiveLicensing = new System.Version("9999.0.0"); // default to some unreachable version
			switch (productID)
			{
				case MainWindow.Product.Snagit:
					versionMinimumForPassiveLicensing = new System.Version("21.0.0");
					break;
				case MainWindow.Product.Camtasia:
					versionMinimumForPassiveLicensing = new System.Version("20.0.7");
					break;
				default:
					break;
			}
			// The comparison is inclusive. For example, Camtasia 20.0.7 qualifies but 20.0.6 does
			// not, and any other product compares against the unreachable default and always gets
			// false.
			return productVersion >= versionMinimumForPassiveLicensing;
		}

		private void edit_key_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Define a block inside of which the App instance is prepared
			// to access the TSCKey library.
			(System.Windows.Application.Current as Deployment_Tool.App).PrepareTSCKey();

			// Try retrieve the key status of the CPI File being installed.
			// This may throw an exception, e.g. when the version portion of the key cannot be parsed.
			try
			{
				// Retrieve the key status for the current key value.
				// This step may throw an exception and we catch it for reporting purposes.
				_keyStatus = GetKeyStatus(edit_key.Text);
			}
			catch (System.Exception ex)
			{
				// Exception testing the key status, make this obvious to the user so that they can re-try
				_keyStatus = KeyStatus.UnableToVerify;
			}
			
			// Now that we are out of this block. Release the TSCKey library.
			(System.Windows.Application.Current as Deployment_Tool.App).UnPrepareTSCKey();

			// Set the Visibility property of the ShowKey Controls according to the the New KeyStatus
			OnPropertyChanged("ShowKeyWrong");
			// The page raises change notifications for its computed visibility properties by name,
			// so these strings must match the property names exactly.
			OnPropertyChanged("ShowKeyOk");
			OnPropertyChanged("ShowKeyUnableToVerify");
		}

		public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
		{
			// ======= REGISTRATION =======
			//Make sure key, client id and passive certificate get stripped of whitespace before reaching database
			edit_key.Text = edit_key.Text.Replace(" ", string.Empty);
			edit_clientid.Text = edit_clientid.Text.Replace(" ", string.Empty);
			edit_passivecert.Text = edit_passivecert.Text.Replace(" ", string.Empty);

			// Snagit inserts TSC_SOFTWARE_KEY while Camtasia updates an existing row. The Camtasia
			// branch therefore only has an effect when the package already defines that property.
			// An empty key leaves the package unchanged.
			switch (productID)
			{
				case Deployment_Tool.MainWindow.Product.Snagit:
					if (edit_key.Text != "")
						listActions.Add(new DatabaseActionSQL(@"INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_SOFTWARE_KEY', ?)", false, edit_key.Text));
					break;
				case Deployment_Tool.MainWindow.Product.Camtasia:
					if (edit_key.Text != "")
						listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = ? WHERE Property.Property='TSC_SOFTWARE_KEY'", false, edit_key.Text));
					break;
			}

			switch (productID)
			{
				case Deployment_Tool.MainWindow.Product.Snagit:
					// Snagit stores the user under USERNAME and Camtasia under TSC_SOFTWARE_USER,
					// so the two products need separate branches.
					if (edit_username.Text != "")
						listActions.Add(new DatabaseActionSQL(@"INSERT INTO Property (Property.Property, Property.Value) VALUES ('USERNAME', ?)", false, edit_username.Text));
					break;
				case Deployment_Tool.MainWindow.Product.Camtasia:
					if (edit_username.Text != "")
						listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = ? WHERE Property.Property='TSC_SOFTWARE_USER'", false, edit_username.Text));
					break;
			}

			switch (productID)
			{
				case Deployment_Tool.MainWindow.Product.Snagit:
					if (edit_clientid.Text != "")
						listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = ? WHERE Property.Property='TSC_SOFTWARE_CLIENTID'", false, edit_clientid.Text));
					break;
				case Deployment_Tool.MainWindow.Product.Camtasia:
					if (edit_clientid.Text != "")
						listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = ? WHERE Property.Property='TSC_SOFTWARE_CLIENTID'", false, edit_clientid.Text));
					break;
			}

			switch (productID)
			{
				case Deployment_Tool.MainWindow.Product.Snagit:
					if (edit_passivecert.Text != "")
						listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = ? WHERE Property.Property='TSC_SOFTWARE_PASSIVELICENSEDATA'", false, edit_passivecert.Text));
					break;
				case Deployment_Tool.MainWindow.Product.Camtasia:
					if (edit_passivecert.Text != "")
						listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = ? WHERE Property.Property='TSC_SOFTWARE_PASSIVELICENSEDATA'", false, edit_passivecert.Text));
					break;
			}

			// ======= INSTALLATION =======
			if (radioCustomPath.IsChecked == true)
				if (BrowseForFolder.FileName != "")
					listActions.Add(new DatabaseActionSQL(@"INSERT INTO Property (Property.Property, Property.Value) VALUES ('INSTALLDIR', ?)", false, BrowseForFolder.FileName));

			// This condition must stay the same as ShowControlForSingleInstaller, which decides
			// when the language list is shown. ElementAt throws if SelectedLanguageIndex is past
			// the end of ListLanguages, including when Localized_Languages is missing and the list
			// is empty.
			if (this.productID == Deployment_Tool.MainWindow.Product.Camtasia && this.productVersion >= new System.Version("18.0.0"))
			{
				string lang_code = ListLanguages.ElementAt(SelectedLanguageIndex);

				// An UPDATE affects no row when the property is absent, so the code checks for it
				// first and inserts instead.
				if (DatabaseHelper.HasProperty(database, "TSC_LANG"))
				{
					listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = '" + lang_code + @"' WHERE Property.Property='TSC_LANG'", false));
				}
				else
				{
					listActions.Add(new DatabaseActionSQL(@"INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_LANG','" + lang_code + @"')", false));
				}
			}
			else if (this.productID == Deployment_Tool.MainWindow.Product.Snagit && this.productVersion.Major > 18)
			{
				string langCode = ListLanguages.ElementAt(SelectedLanguageIndex);

				if (DatabaseHelper.HasProperty(database, "TSC_APP_LANGUAGE"))
				{
					listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = '" + langCode + @"' WHERE Property.Property='TSC_APP_LANGUAGE'", false));
				}
				else
				{
					listActions.Add(new DatabaseActionSQL(@"INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_APP_LANGUAGE','" + langCode + @"')", false));
				}
			}

			switch (productID)
			{
				case Deployment_Tool.MainWindow.Product.Snagit:
					// For Snagit, START_NOW is turned off by deleting the row, and ReloadData
					// reads any non-empty value as checked. Camtasia is switched on by setting
					// both the property and the InitStartNow custom action target to '1'.
					if (checkStartSnagitWhenInstallationIsFinished.IsChecked == false)
						listActions.Add(new DatabaseActionSQL(@"DELETE FROM Property WHERE Property.Property='START_NOW'", false));
					break;
				case Deployment_Tool.MainWindow.Product.Camtasia:
					if (checkStartCamtasiaStudioWhenInstallationIsFinished.IsChecked == true)
					{
						listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = '1' WHERE Property.Property='START_NOW'", false));
						listActions.Add(new DatabaseActionSQL(@"UPDATE CustomAction SET CustomAction.Target = '1' WHERE CustomAction.Action='InitStartNow'", false));
					}
					break;
			}

			if (!string.IsNullOrEmpty(UpdaterProxyListEdit.Text))
			{
				string proxySql = @"INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_UPDATER_PROXYLIST_VALUE', ?)";

				listActions.Add(new DatabaseActionSQL(proxySql, false, UpdaterProxyListEdit.Text));
			}

			if (checkCreateShortcuts_Snagit.IsChecked == true)
				listActions.Add(new DatabaseActionSQL(@"INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_DESKTOP_LINK','1')", false));

			if (this.productID == Deployment_Tool.MainWindow.Product.Snagit)
			{
				if (checkRunSnagitWhenWindowsStarts.IsChecked == false)
					listActions.Add(new DatabaseActionSQL(@"DELETE FROM Property WHERE Property.Property='TSC_START_AUTO'", false));
			}

			if (this.productID == Deployment_Tool.MainWindow.Product.Snagit)
			{
				// Index 0 is the default item and writes nothing. Any other item inserts its Tag,
				// which ReloadData later matches back to reselect that item.
				if (this.cbVirtualMachine.SelectedIndex != 0)
					listActions.Add(new DatabaseActionSQL(@"INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_VM_OVERRIDE','" + (this.cbVirtualMachine.SelectedItem as ComboBoxItem).Tag + @"')", false));
			}

			if (checkCreateShortcuts_CamtasiaStudio.IsChecked == false)
			{				
				// Before version 9 the shortcut is turned off by deleting TSC_DESKTOP_LINK; from
				// version 9 on it is turned off by setting it to '0'. This block is not limited to
				// Camtasia.
				if (this.productVersion.Major < 9) // For versions <= 8.x delete the TSC_DESKTOP_LINK property
					listActions.Add(new DatabaseActionSQL(@"DELETE FROM Property WHERE Property.Property='TSC_DESKTOP_LINK'", false));
				else // For versions >= 9.x set the TSC_DESKTOP_LINK property to 0
					listActions.Add(new DatabaseActionSQL(@"UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_DESKTOP_LINK'", false));
			}
			if (this.productID == Deployment_Tool.MainWindow.Product.Camtasia)
			{
				if (installdefaultlibraryassets.IsChecked == false)
				{
					listActions.Add(new DatabaseActionSQL(@"DELETE FROM Property WHERE Property.Property='TSC_INST_MEDIA_LIBRARY'", false));
				}
			}

			return true;
		}

		public override void ReloadData()
		{
			if (this.productID == Deployment_Tool.MainWindow.Product.Snagit)
			{
				// ======= REGISTRATION =======
				edit_key.Text = DatabaseHelper.GetProperty(database, "TSC_SOFTWARE_KEY");
				edit_clientid.Text = DatabaseHelper.GetProperty(database, "TSC_SOFTWARE_CLIENTID");
				edit_passivecert.Text = DatabaseHelper.GetProperty(database, "TSC_SOFTWARE_PASSIVELICENSEDATA");
				edit_username.Text = DatabaseHelper.GetProperty(database, "USERNAME");

				// ======= INSTALLATION =======
				BrowseForFolder.FileName = DatabaseHelper.GetProperty(database, "INSTALLDIR");
				// A non-empty INSTALLDIR is what marks the custom path as chosen, which matches
				// GetDatabaseActions writing INSTALLDIR only for a non-empty custom path.
				radioCustomPath.IsChecked = !(string.IsNullOrEmpty(BrowseForFolder.FileName));
				checkStartSnagitWhenInstallationIsFinished.IsChecked = !(string.IsNullOrEmpty(DatabaseHelper.GetProperty(database, "START_NOW")));
				checkCreateShortcuts_Snagit.IsChecked = (DatabaseHelper.GetProperty(database, "TSC_DESKTOP_LINK") == "1");
				checkRunSnagitWhenWindowsStarts.IsChecked = !(string.IsNullOrEmpty(DatabaseHelper.GetProperty(database, "TSC_START_AUTO")));
				_usePassiveLicensing = ShouldUsePassiveLicensing();
				OnPropertyChanged("ShowActiveLicensingControls");
				OnPropertyChanged("ShowPassiveLicensingControls");
				this.UpdaterProxyListEdit.Text = DatabaseHelper.GetProperty(database, "TSC_UPDATER_PROXYLIST_VALUE");

				// TSC_VM_OVERRIDE is read back only when the VM combo box is shown, which means
				// Snagit after 12.2.0. Otherwise the combo box keeps its XAML default.
				if(this.ShowControlForSnagitStrictlyHigherThan12_2_0 == System.Windows.Visibility.Visible)
				{
					string virtualMachineOverride = DatabaseHelper.GetProperty(database, "TSC_VM_OVERRIDE");

					// 0 is the default
					this.cbVirtualMachine.SelectedIndex = 0;

					// Picking the right combo box item
					foreach (var item in this.cbVirtualMachine.Items)
					{
						ComboBoxItem comboBoxItem = item as ComboBoxItem;
						// The cast assumes every combo box item is a ComboBoxItem with a string
						// Tag. When no item matches, index 0 stays selected.
						if (((string)comboBoxItem.Tag == virtualMachineOverride))
						{
							this.cbVirtualMachine.SelectedItem = comboBoxItem;
							break;
						}
					}
				}
			}
		}

		public override string GetErrorMessage()
		{
			// Stripping spaces changes edit_key.Text, which raises TextChanged and re-checks the
			// key before the status test below. UnableToVerify does not block the page; only
			// Invalid does.
			edit_key.Text = edit_key.Text.Replace(" ", "");
			
			if (_keyStatus == KeyStatus.Invalid)
			{
				return "Please enter a valid key";
			}

			if ((radioCustomPath.IsChecked==true) && string.IsNullOrEmpty(BrowseForFolder.editCustomPath.Text))
			{
				return "You must specify a valid path";
			}
			return null;
		}
		
		public Visibility ShowKeyWrong	
		{
			get	
			{
				if(_keyStatus != KeyStatus.Invalid)
					return Visibility.Hidden;
				return Visibility.Visible;
			}
		}
		public Visibility ShowKeyOk
		{
			get	
			{
				if (_keyStatus != KeyStatus.Valid)
					return Visibility.Hidden;
				return Visibility.Visible;
			}
		}
		public Visibility ShowKeyUnableToVerify
		{
			get
			{
				if (_keyStatus != KeyStatus.UnableToVerify)
					return Visibility.Hidden;
				return Visibility.Visible;
			}
		}

		public Visibility ShowActiveLicensingControls
		{
			get
			{
				if (_usePassiveLicensing)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}
		public Visibility ShowPassiveLicensingControls
		{
			get
			{
				if (_usePassiveLicensing)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}
		public Visibility ShowControlForSnagitStrictlyHigherThan12_2_0
		{
			get
			{
				bool showControl = (this.productID == MainWindow.Product.Snagit) && (this.productVersion > new System.Version("12.2.0"));
				return (showControl) ? Visibility.Visible : Visibility.Collapsed;
			}
		}
        public Visibility ShowUpdaterProxyListControls
        {
            get
            {
                bool updaterProxyControl = false;
                bool updaterProxyControlSnagit24 = false;

                if (this.productID == MainWindow.Product.Snagit)
                {
                    // This shows the proxy list for 23.x from 23.2.1 and for any version from
                    // 24.1.2. Versions between 24.0 and 24.1.1 stay hidden.
                    if ((this.productVersion.Major == 23 && this.productVersion >= new System.Version("23.2.1")) ||
                        (this.productVersion >= new System.Version("24.1.2")))
                    {
                        updaterProxyControlSnagit24 = true;
                    }
                }

                return ((updaterProxyControl == true) || (updaterProxyControlSnagit24 == true)) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility ShowAdvancedGeneralOptionsGroup
		{
			get
			{
				bool showControlCamtasia = false;
				bool showControlSnagit = this.productID == MainWindow.Product.Snagit && this.productVersion >= new System.Version("12.2.0");
				return (showControlCamtasia || showControlSnagit) ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public Visibility ShowControlForSingleInstaller
		{
			get
			{
				bool showControlCamtasia = (this.productID == MainWindow.Product.Camtasia) && (this.productVersion >= new System.Version("18.0.0"));
				bool showControlSnagit = (this.productID == MainWindow.Product.Snagit) && (this.productVersion.Major > 18);
				return (showControlCamtasia || showControlSnagit) ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public Visibility ShowStartSnagitWhenInstallFinished
		{
			get
			{
				return (this.productID == MainWindow.Product.Snagit) && (this.productVersion.Major < 12) ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public Visibility ShowStartCamtasiaAfterInstallation
		{
			get
			{
				return (this.productID == MainWindow.Product.Camtasia) && (this.productVersion.Major < 9) ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		
		private int _selectedLanguageIndex;
		public ObservableCollection<string> ListLanguages
		{
			get
			{
				ObservableCollection<string> collection = new ObservableCollection<string>();
				string localizedLanguages = DatabaseHelper.GetProperty(database, "Localized_Languages");
				// Every comma-separated entry becomes a list item as written, without trimming.
				// The index saved in GetDatabaseActions refers to this order, so it has to match
				// the order in the combo box.
				if (localizedLanguages != null)
				{
					foreach (string x in localizedLanguages.Split(new char[] { ',' }))
					{
						collection.Add(x);
					}
				}

				return collection;
			}
		}

		public int SelectedLanguageIndex
		{
			get 
			{
				return _selectedLanguageIndex; 
			}
			set 
			{ 
				_selectedLanguageIndex = value; 
			}
		}

		public Uri SupportEmailUrl
		{
			get
			{
				return new Uri(Settings.Default.SupportEmailUrl);
			}	
		}
	}
}
