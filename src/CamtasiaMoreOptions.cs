/*
 * Turns this options page's checkbox and radio states into Windows Installer database edits.
 * GetDatabaseActions reads each control together with the inherited productVersion and appends
 * DatabaseActionSQL statements to the caller's list. Most statements rewrite a single Property
 * row. For auto-update on older versions, it inserts a Registry row instead. The read-only Boolean
 * and Visibility properties compare productVersion against fixed version thresholds.
 * ShowCurrentUserWarning is the only mutable state; the auto-update checkbox handler recomputes
 * it, and it raises a change notification only when its value flips.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WindowsInstaller;
using System.Windows.Input;
using System.Windows.Forms;
using Deployment_Tool.Extensions;

namespace Deployment_Tool
{
	public partial class CamtasiaMoreOptions : DeploymentPage
	{
		public CamtasiaMoreOptions()
		{
			InitializeComponent();
			pageOrder = 30;
			// Checked and Unchecked both go to one handler, so the warning flag follows the box in
			// both directions. Without the Unchecked hook, the flag would stay set after the box
			// is cleared.
			checkDisableAutoUpdates.Checked += OnUpdateCheckboxStateChanged;
			checkDisableAutoUpdates.Unchecked += OnUpdateCheckboxStateChanged;
		}

		/// <summary>
		/// Appends one SQL action per option the user changed and always returns true. It leaves
		/// strError and the database argument untouched. IsChecked is a nullable bool, so the ==
		/// true and == false tests both skip an indeterminate (null) box.
		/// </summary>
		public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
		{
			if (checkPowerPointAddin.IsChecked == false)
				listActions.Add(new DatabaseActionSQL("UPDATE Property SET Property.Value='0' where Property.Property='TSC_INST_PP_ADDIN'"));

			if (radioNoTUDI.IsChecked == true)
			{
				// Versions before 8.4 get an UPDATE of the TSC_TUDI_OPTIN row, and 8.4 and later
				// get an INSERT. For example, 8.3 gives an UPDATE (Major 8, Minor 3 < 4), while
				// 8.4 and 9.0 both give an INSERT.
				if ((productVersion.Major < 8) || ((productVersion.Major == 8) && (productVersion.Minor < 4)))
				{
					listActions.Add(new DatabaseActionSQL("UPDATE Property SET Property.Value='NO' where Property.Property='TSC_TUDI_OPTIN'"));
				}
				else
				{
					listActions.Add(new DatabaseActionSQL("INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_TUDI_OPTIN','NO')"));
				}
			}

			if (checkAnalytics.IsChecked == false)
			{
				// The row name switches at 20.0.0. For example, 19.0.13 targets
				// TSC_TRACKERBIRD_OPTIN and 20.0.0 targets TSC_ANALYTICS_OPTIN.
				var propertyName = (productVersion >= new Version(20, 0, 0)) ? "TSC_ANALYTICS_OPTIN" : "TSC_TRACKERBIRD_OPTIN";
				listActions.Add(new DatabaseActionSQL(
					$"UPDATE Property SET Property.Value='NO' where Property.Property='{propertyName}'"));
			}

			if (checkCrashReporting.IsChecked == false)
				listActions.Add(new DatabaseActionSQL("UPDATE Property SET Property.Value='NO' where Property.Property='TSC_CRASHREPORTING_OPTIN'"));

			if (checkDisableAutoUpdates.IsChecked == true)
			{
				// Major 9 and later clear the TSC_UPDATE_ENABLE property. Major 8 and earlier add
				// a Registry table row instead.
				if (productVersion.Major > 8)
				{
					listActions.Add(new DatabaseActionSQL($"UPDATE Property SET Property.Value='0' WHERE Property.Property='TSC_UPDATE_ENABLE'"));
				}
				else
				{
					// The doubled backslashes become single ones in the SQL text. The key path
					// embeds the major version twice, so Major 8 yields "...\8.0\...\8.0". The
					// "#0" value uses the Windows Installer Registry-table convention for an
					// integer value.
					var sql = $"INSERT INTO `Registry` (`Registry`.`Registry`,`Registry`.`Root`,`Registry`.`Key`,`Registry`.`Name`,`Registry`.`Value`,`Registry`.`Component_`) VALUES ('TSC_TRANSFORM_CheckForUpdateEnable',1,'Software\\ObsaDex\\Camtasia Studio\\{productVersion.Major}.0\\Camtasia Studio\\{productVersion.Major}.0','CheckForUpdateEnable','#0','registry78')";
					listActions.Add(new DatabaseActionSQL(sql));
				}
			}

			if(checkREDIRECTTOTHANKYOUPAGE.IsChecked == true)
			{
				listActions.Add(new DatabaseActionSQL($"UPDATE Property SET Property.Value='false' where Property.Property='TSC_REDIRECTTOTHANKYOUPAGE'"));
			}

			if(checkDisableLaunchTour.IsChecked == true)
			{
				listActions.Add(new DatabaseActionSQL($"UPDATE Property SET Property.Value='0' where Property.Property='TSC_LAUNCH_TOUR'"));
			}

			// The blocks from here on share one pattern: a checked box writes a fixed value into
			// one Property row. They read only the checkbox, never the matching Show_* property.
			if (checkDisableNotifications.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_IN_PRODUCT_NOTIFICATIONS_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableRegistrationDialog.IsChecked == true)
			{
				// This row and the activation-message row take the text 'false' rather than '0'.
				const string sql = "UPDATE Property SET Property.Value = 'false' WHERE Property.Property='TSC_SHOWREGISTERONLINEDIALOG'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableActivationMessage.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = 'false' WHERE Property.Property='TSC_SHOWACTIVATIONTIMEOUTMESSAGE'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableOneDrive.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_SHARED_LIBRARY_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableVimeo.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_VIMEO_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableYouTube.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_YOUTUBE_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableGoogleDrive.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_GOOGLEDRIVE_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableKnowmia.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_KNOWMIA_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableScreencast.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_SCREENCAST_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableVideoReview.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_VIDEOREVIEW_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisablePanopto.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_PANOPTO_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableQuizzing.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_QUIZZING_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableDynamicCaptions.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_DYNAMIC_CAPTIONS_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkExcludeObsaDexAgent.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_INCLUDEOBSADEXAGENT'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkHideProductKey.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_SHOWREGISTRATIONKEY'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkHideAssetService.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_SHOWASSETSERVICE'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableWelcomeSurvey.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_SHOWSURVEY'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableHostedSmartPlayer.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '0' WHERE Property.Property='TSC_HOSTEDSMARTPLAYER_ALLOW'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableWebView2Check.IsChecked == true)
			{
				// The two bypass options write '1' to turn a prerequisite check off, the reverse
				// of the '0' used by the disable options above.
				const string sql = "UPDATE Property SET Property.Value = '1' WHERE Property.Property='TSC_BYPASS_WEBVIEW2_CHECK'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (checkDisableMSVCRedistCheck.IsChecked == true)
			{
				const string sql = "UPDATE Property SET Property.Value = '1' WHERE Property.Property='TSC_BYPASS_MSVCREDIST_CHECK'";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			return (true);
		}

		/// <summary>
		/// Both TUDI radio properties give the same answer: true for 8.x and earlier, false from
		/// 9.0 on.
		/// </summary>
		public Boolean IsradioYesTUDIAvailable
		{
			get { return productVersion.Major < 9; }
		}

		public Boolean IsradioNoTUDIAvailable
		{
			get { return productVersion.Major < 9; }
		}

		public Boolean IsAnalyticsAvailable
		{
			get { return productVersion.Major >= 9; }
		}

		/// <summary>
		/// The threshold is 20.0.6, so 20.0.5 gives false and 20.0.6 gives true.
		/// </summary>
		public Boolean IsCrashReportingAvailable
		{
			get { return productVersion >= new Version(20, 0, 6); }
		}

		public override Visibility IsItemVisible
		{
			get
			{
				// The page needs both tests to pass: the base visibility must be Visible and
				// productID must equal the single product value compared here. Either failure
				// collapses it.
				if (base.IsItemVisible != System.Windows.Visibility.Visible || (productID != MainWindow.Product.Camtasia))
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}

		public Uri MoreInformationUrl
		{
			// Major, Minor and Build are passed as the three format arguments to the URL template
			// held in application settings. The Uri constructor throws if the formatted text is
			// not a valid absolute URI.
			get { return new Uri(string.Format(Properties.Settings.Default.TudiCamtasiaUrl, productVersion.Major, productVersion.Minor, productVersion.Build)); }
		}

		public Visibility ShowTudiLink
		{
			get
			{
				// From 8.4 on the link is Hidden, which keeps its layout space, rather than
				// Collapsed. For example, 8.3 gives Visible, while 8.4 and 9.0 give Hidden.
				if ((productVersion.Major >= 8) && ((productVersion.Major > 8) || (productVersion.Minor >= 4)))
					return Visibility.Hidden;
				else
					return Visibility.Visible;
			}
		}

		private void Hyperlink_Loaded(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// The version bounds are passed as strings to the BetweenInclusive extension.
		/// </summary>
		public Visibility ShowThankyouPageCheckbox => (productVersion.BetweenInclusive("8.4.3", "19.0.4")) ? Visibility.Visible : Visibility.Collapsed;

		public Visibility ShowDisableLaunchTourCheckbox => (productVersion.Major < 9) ? Visibility.Visible : Visibility.Collapsed;

		public Boolean AreNotificationsAvailable
		{
			get
			{
				// Both clauses require Major 8, so any 9.x or later gives false. For example,
				// 8.4.3 gives false, 8.4.4 gives true, 8.5.0 gives true and 9.0.0 gives false.
				return (productVersion.Major == 8 && productVersion.Minor == 4 && productVersion.Build > 3) || (productVersion.Major == 8 && productVersion.Minor > 4);
			}
		}

		private void OnUpdateCheckboxStateChanged(object sender, RoutedEventArgs e)
		{
			// Only major 8 and earlier raise the warning. Those are the versions for which
			// GetDatabaseActions writes the Registry row instead of a property.
			ShowCurrentUserWarning = checkDisableAutoUpdates.IsChecked == true && (productVersion.Major <= 8);
		}
		private bool _showCurrentUserWarning = false;

		public Visibility Show_DisableRegistrationDialog => productVersion.Major < 9 ? Visibility.Collapsed : Visibility.Visible;
		/// <summary>
		/// The option is visible only for majors 9 through 19.
		/// </summary>
		public Visibility Show_DisableActivationMessage => (productVersion.Major < 9) || (productVersion.Major >= 20) ? Visibility.Collapsed : Visibility.Visible;
		public Visibility Show_DisableOneDrive => productVersion.BetweenInclusive("9.0.0", "9.0.3.1627") ? Visibility.Visible : Visibility.Collapsed;
		/// <summary>
		/// The string form is parsed into a Version. The range is Major 9 up to, but not including,
		/// 22.2.0.
		/// </summary>
		public Visibility Show_DisableVimeo => (productVersion.Major >= 9) && (productVersion < new Version("22.2.0")) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableYouTube => productVersion >= new Version(19, 0, 13) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableGoogleDrive => (productVersion >= new Version(19, 0, 13)) && (productVersion < new Version(24, 1, 3)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableKnowmia => (productVersion >= new Version(19, 0, 13)) && (productVersion < new Version(24, 1, 5)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableScreencast => (productVersion >= new Version(19, 0, 13)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableVideoReview => (productVersion >= new Version(19, 0, 13)) && (productVersion < new Version(24, 1, 5)) ? Visibility.Visible : Visibility.Collapsed;
		/// <summary>
		/// The range is 21.0.7 up to, but not including, 25.0.1.
		/// </summary>
		public Visibility Show_DisablePanopto => (productVersion >= new Version(21, 0, 7)) && (productVersion < new Version(25, 0, 1)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableQuizzing => (productVersion >= new Version(19, 0, 7)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableDynamicCaptions => (productVersion >= new Version(24, 0, 1)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_ExcludeObsaDexAgent => (productVersion >= new Version(25, 0, 0)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_HideProductKey => (productVersion >= new Version(23, 0, 3)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_HideAssetService => (productVersion >= new Version(23, 3, 0)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableWelcomeSurvey => (productVersion >= new Version(24, 1, 0)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableWebView2Check => (productVersion >= new Version(21, 0, 12)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableMSVCRedistCheck => (productVersion >= new Version(22, 4, 2)) ? Visibility.Visible : Visibility.Collapsed;
		public Visibility Show_DisableHostedSmartPlayer => (productVersion >= new Version(19, 0, 8)) ? Visibility.Visible : Visibility.Collapsed;

		public bool ShowCurrentUserWarning
		{
			get => _showCurrentUserWarning;
			set 
			{
				// Returning early on an unchanged value avoids raising PropertyChanged for every
				// checkbox toggle that leaves the result the same.
				if (_showCurrentUserWarning == value)
					return;
				_showCurrentUserWarning = value;
				OnPropertyChanged(nameof(ShowCurrentUserWarning));
			}
		}
	}
}
