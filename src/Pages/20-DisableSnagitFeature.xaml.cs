/*
 * Turns the options on a Snagit-only deployment page into Windows Installer SQL actions, and reads
 * those choices back. GetDatabaseActions queues one statement per checked option. Some options
 * edit Registry rows and others edit Property rows. ReloadData rebuilds each checkbox from the
 * same keys, so a saved package reopens with its choices. Version properties limit which values
 * ReloadData reads. The Tudi checkbox handlers keep the in-app message radio group in step with
 * the checkbox.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using WindowsInstaller;

namespace Deployment_Tool.Pages
{
	public partial class DisableSnagitFeature : DeploymentPage
	{
		public DisableSnagitFeature()
		{
			InitializeComponent();
			pageOrder = 20;
		}

		public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
		{
			// Becomes true once any Registry-table option is queued. It only decides whether the
			// TSC_TRANSFORM row is added at the end; it is not the return value.
			bool bResult = false;

            if (checkDisableAutomaticUpdate.IsChecked == true)
            {
	            // '#1' is the Registry-table form for the integer value 1. ReloadData treats
	            // exactly this text as checked.
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1292'");
	            listActions.Add(actionSQL);

	            // With no database, only the Registry update above is queued, because the updater
	            // action names can't be looked up.
	            if (database != null)
	            {
		            // Actions from a merged module carry the module ID as a suffix. The capture
		            // after the fixed prefix is therefore what gets appended to the action names
		            // below.
		            Regex regex = new Regex(@"^TSCUpdater_MergeModule\.(.*)$");
		            string GUID = null;
		            View view = database.OpenView("SELECT ModuleID FROM ModuleSignature");
		            view.Execute();
		            Record rec = view.Fetch();
		            // Stops at the first matching ModuleID, so 'TSCUpdater_MergeModule.X1' gives
		            // GUID 'X1'. If no row matches, GUID stays null and no deletions are queued.
		            while (rec != null)
		            {
			            var match = regex.Match(rec[1]);
			            if (match.Success)
			            {
				            GUID = match.Groups[1].Value;
				            break;
			            }
			            rec = view.Fetch();
		            }
		            // The view is closed before the deletion statements are queued, which run
		            // later against the same tables.
		            view.Close();

		            // A quote in the suffix would end the SQL string literal early, so such a
		            // suffix skips both deletions. The Registry update is still queued.
		            if (GUID != null && !GUID.Contains("'"))
		            {
			            // Only the InstallExecuteSequence rows are removed; no other table is
			            // touched.
			            actionSQL = new DatabaseActionSQL("delete from InstallExecuteSequence where InstallExecuteSequence.Action='AddScheduledTask." + GUID + "'");
			            listActions.Add(actionSQL);
			            actionSQL = new DatabaseActionSQL("delete from InstallExecuteSequence where InstallExecuteSequence.Action='AddSettingsEntry." + GUID + "'");
			            listActions.Add(actionSQL);
		            }
	            }

	            bResult = true;
            }

            if (checkDisableRegisterSnagitOnline.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1293'");
	            listActions.Add(actionSQL);
	            bResult = true;
            }

            if (checkDisablePrinterCapture.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1294'");
	            listActions.Add(actionSQL);
	            bResult = true;
            }

            if (checkDisableVideoCapture.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1296'");
	            listActions.Add(actionSQL);
	            bResult = true;
            }

            if (checkDisableTextCapture.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1297'");
	            listActions.Add(actionSQL);

	            bResult = true;
            }

            if (checkDisableImageCapture.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1298'");
	            listActions.Add(actionSQL);

	            bResult = true;
            }

            if (checkDisableNotifications.IsChecked == true)
            {
	            // None of the Property-table options set bResult, so on their own they add no
	            // TSC_TRANSFORM row.
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_IN_PRODUCT_NOTIFICATIONS_ALLOW'");
	            listActions.Add(actionSQL);
            }

            if (checkDisableOnlineHelp.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_ALLOW_ONLINE_HELP'");
	            listActions.Add(actionSQL);
            }

            // The banner preference is written only while Tudi is left enabled. Checking Tudi
            // already forces the 'no messages' radio through its Checked handler.
            if (checkDisableTudi.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_ALLOW_TUDI'");
	            listActions.Add(actionSQL);
            }
            else if (InAppMessagingAvailable) {
	            // IsChecked is a nullable bool, so HasValue and Value are both tested. If
	            // tips-and-promotions is selected, nothing is written, and ReloadData falls back
	            // to that same choice when the property is absent.
	            if (radioNoInAppMessages.IsChecked.HasValue && radioNoInAppMessages.IsChecked.Value) {
		            // The enum is stored as its integer text, which Enum.TryParse in ReloadData
		            // accepts.
		            DatabaseActionSQL actionSql = new DatabaseActionSQL($"INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_INAPPNOTIFICATIONBANNERPREFERENCE', '{(int) InAppNotificationBannerPreference.ShowNone}')");
		            listActions.Add(actionSql);
	            }
	            else if (radioInAppTipMessages.IsChecked.HasValue && radioInAppTipMessages.IsChecked.Value) {
		            DatabaseActionSQL actionSql = new DatabaseActionSQL($"INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_INAPPNOTIFICATIONBANNERPREFERENCE', '{(int) InAppNotificationBannerPreference.ShowTips}')");
		            listActions.Add(actionSql);
	            }
            }


            if (checkDisableIdentity.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_ALLOW_IDENTITY'");
	            listActions.Add(actionSQL);
            }

            if (checkDisableOutputManager.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_ALLOW_OUTPUT_MANAGER'");
	            listActions.Add(actionSQL);
            }

            if (checkDisableJobsToBeDone.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_ALLOW_SURVEY'");
	            listActions.Add(actionSQL);
            }

            if (checkDisableDumpFiles.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_CRASH_DUMPS_ENABLED'");
	            listActions.Add(actionSQL);
            }

            if (checkDisableWebView2Check.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("UPDATE Property SET Property.Value = '1' WHERE Property.Property='TSC_BYPASS_WEBVIEW2_CHECK'");
	            listActions.Add(actionSQL);
            }

            if (checkHideProductKey.IsChecked == true)
            {
	            // This option and the webcam option use INSERT, adding a new Property row rather
	            // than changing an existing one.
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_HIDE_REGISTRATION_KEY','1')");
	            listActions.Add(actionSQL);
            }

            if (checkDisableWebcamOn.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_DISABLE_WEBCAM_ON_BY_DEFAULT','1')");
	            listActions.Add(actionSQL);
            }

            if (checkDisableSQLCE.IsChecked == true)
            {
	            DatabaseActionSQL actionSQL = new DatabaseActionSQL("UPDATE Property SET Property.Value = '1' WHERE Property.Property='TSC_DISABLE_SQLCE'");
	            listActions.Add(actionSQL);
            }

            if (checkDisableOnboardingWelcome.IsChecked == true)
            {
	            DatabaseActionSQL actionSql = new DatabaseActionSQL("UPDATE Property SET Property.Value = '1' WHERE Property.Property = 'TSC_DISABLE_ONBOARDING_WELCOME'");
	            listActions.Add(actionSql);
            }

			// Set only when at least one Registry-table option was queued.
			if (bResult)
			{
				DatabaseActionSQL actionSQL = new DatabaseActionSQL("insert into Property (Property.Property, Property.Value) values ('TSC_TRANSFORM','Yes')");
				listActions.Add(actionSQL);
			}

			// Returns true in every case and leaves strError unchanged.
			return true;
		}


		/// <summary>
		/// Each checkbox is set by comparing the stored value with the exact text its option
		/// writes, so any other value unchecks it. Options whose availability property is false are
		/// not read, and those boxes keep their current state.
		/// </summary>
		public override void ReloadData()
		{
			checkDisableAutomaticUpdate.IsChecked = DatabaseHelper.GetRegistryValue(database, "registry1292") == "#1";
			checkDisableRegisterSnagitOnline.IsChecked = DatabaseHelper.GetRegistryValue(database, "registry1293") == "#1";
			checkDisablePrinterCapture.IsChecked = DatabaseHelper.GetRegistryValue(database, "registry1294") == "#1";
			checkDisableVideoCapture.IsChecked = DatabaseHelper.GetRegistryValue(database, "registry1296") == "#1";
			if (IsTextCaptureAvailable)
			{
				checkDisableTextCapture.IsChecked = DatabaseHelper.GetRegistryValue(database, "registry1297") == "#1";
			}
			checkDisableImageCapture.IsChecked = DatabaseHelper.GetRegistryValue(database, "registry1298") == "#1";
			if (AreNotificationsAvailable)
			{
				checkDisableNotifications.IsChecked = DatabaseHelper.GetProperty(database, "TSC_IN_PRODUCT_NOTIFICATIONS_ALLOW") == "0";
			}

			if (IsSnagit13OrHigher)
			{
				checkDisableOnlineHelp.IsChecked = DatabaseHelper.GetProperty(database, "TSC_ALLOW_ONLINE_HELP") == "0";
				checkDisableTudi.IsChecked = DatabaseHelper.GetProperty(database, "TSC_ALLOW_TUDI") == "0";
				checkDisableIdentity.IsChecked = DatabaseHelper.GetProperty(database, "TSC_ALLOW_IDENTITY") == "0";
				checkDisableOutputManager.IsChecked = DatabaseHelper.GetProperty(database, "TSC_ALLOW_OUTPUT_MANAGER") == "0";
			}

			if (InAppMessagingAvailable) {
				string property = DatabaseHelper.GetProperty(database, "TSC_INAPPNOTIFICATIONBANNERPREFERENCE");
				// A missing or unparsable value falls back to ShowTipsAndPromotions. This matches
				// the case where GetDatabaseActions writes nothing.
				if (property == null || !Enum.TryParse(property, out InAppNotificationBannerPreference inAppNotificationBannerPreference)) {
					inAppNotificationBannerPreference = InAppNotificationBannerPreference.ShowTipsAndPromotions;
				}

				// Enum.TryParse also accepts integers with no named member, and such a value
				// matches no case here, leaving the radios unchanged.
				switch (inAppNotificationBannerPreference) {
					case InAppNotificationBannerPreference.ShowNone:
						radioNoInAppMessages.IsChecked = true;
						break;
					case InAppNotificationBannerPreference.ShowTips:
						radioInAppTipMessages.IsChecked = true;
						break;
					case InAppNotificationBannerPreference.ShowTipsAndPromotions:
						radioInAppTipPromoMessages.IsChecked = true;
						break;
				}
			}

			if (IsDisableJTBDAvailable)
			{
				checkDisableJobsToBeDone.IsChecked = DatabaseHelper.GetProperty(database, "TSC_ALLOW_SURVEY") == "0";
			}

			if (IsDisableDumpfileAvailable)
			{
				checkDisableDumpFiles.IsChecked = DatabaseHelper.GetProperty(database, "TSC_CRASH_DUMPS_ENABLED") == "0";
			}

			if (IsDisableWebView2Available)
			{
				checkDisableWebView2Check.IsChecked = DatabaseHelper.GetProperty(database, "TSC_BYPASS_WEBVIEW2_CHECK") == "1";
			}

			if (IsHideProductKeyAvailable)
			{
				checkHideProductKey.IsChecked = DatabaseHelper.GetProperty(database, "TSC_HIDE_REGISTRATION_KEY") == "1";
			}

			if (IsDisableWebcamOnByDefaultAvailable)
			{
				checkDisableWebcamOn.IsChecked = DatabaseHelper.GetProperty(database, "TSC_DISABLE_WEBCAM_ON_BY_DEFAULT") == "1";
			}

			if (IsDisableSQLCE) {
				checkDisableSQLCE.IsChecked = DatabaseHelper.GetProperty(database, "TSC_DISABLE_SQLCE") == "1";
			}

			if (IsOnboardingWelcomeDisabledAvailable) {
				checkDisableOnboardingWelcome.IsChecked = DatabaseHelper.GetProperty(database, "TSC_DISABLE_ONBOARDING_WELCOME") == "1";
			}
		}



		public override Visibility IsItemVisible
		{
			get
			{
				// Shown only when the base page is visible and the product is Snagit.
				if (base.IsItemVisible == Visibility.Visible && productID == MainWindow.Product.Snagit)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		public bool IsTextCaptureAvailable => productVersion.Major < 12;
		public bool AreNotificationsAvailable => new Version("12.2.1") < productVersion && productVersion < new Version("18.0.0");
		/// <summary>
		/// The comparison is strictly greater than 12.2.0, so 12.2.0 gets the old text and 12.2.1
		/// gets the new one.
		/// </summary>
		public string VideoDisableText => productVersion > new Version("12.2.0") ? Properties.Resources.DisableSnagitVideoCheckbox : Properties.Resources.DisableSnagitVideoOldCheckbox;
		public bool IsSnagit13OrHigher => productVersion.Major >= 13;
		public bool IsDisableWebView2Available => productVersion.Major >= 22;
		public bool IsHideProductKeyAvailable => productVersion >= new Version("22.0.1");
		public bool IsDisableSQLCE => productVersion >= new Version("24.0.3");
		public bool IsOnboardingWelcomeDisabledAvailable => productVersion >= new Version("24.1.0");
		public bool IsDisableWebcamOnByDefaultAvailable => productVersion >= new Version("22.1.0");
		public bool IsDisableJTBDAvailable => productVersion >= new Version("21.4.3");
		public bool IsDisableDumpfileAvailable => new Version("18.0.2") <= productVersion;
		public bool InAppMessagingAvailable => productVersion.Major >= 18;
		/// <summary>
		/// Fills the configured format string with major, minor and build as arguments 0, 1 and 2.
		/// </summary>
		public Uri MoreInformationUrl => new Uri(string.Format(Properties.Settings.Default.TudiSnagitUrl, productVersion.Major, productVersion.Minor, productVersion.Build));

		/// <summary>
		/// Disabling Tudi leaves 'no messages' as the only valid choice, so the radio group is
		/// forced to it.
		/// </summary>
		private void CheckDisableTudi_OnChecked(object sender, RoutedEventArgs e) {
			radioNoInAppMessages.IsChecked = true;
			radioInAppTipMessages.IsChecked = false;
			radioInAppTipPromoMessages.IsChecked = false;
		}

		/// <summary>
		/// Unchecking resets the group to tips and promotions, the same default ReloadData uses
		/// when no preference is stored.
		/// </summary>
		private void CheckDisableTudi_OnUnchecked(object sender, RoutedEventArgs e) {
			radioNoInAppMessages.IsChecked = false;
			radioInAppTipMessages.IsChecked = false;
			radioInAppTipPromoMessages.IsChecked = true;
		}


		public Visibility ShowUpdaterBITsInfo
		{
			get
			{
				bool shouldShow = false;
				if (productID == MainWindow.Product.Snagit)
				{

					// && binds before ||, so the section shows for 23.2.1 through the rest of
					// 23.x, and from 24.0.4 onward. For example, 23.1.0 and 24.0.0 stay hidden.
					if (productVersion.Major == 23 && productVersion >= new Version("23.2.1") || productVersion >= new Version("24.0.4"))
					{
						shouldShow = true;
					}
				}
				return shouldShow ? Visibility.Visible : Visibility.Collapsed;
			}
		}
	}
}
