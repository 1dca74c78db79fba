/*
 * Builds the feature-selection page. It loads feature view models from the installer database into
 * a tree once, tracks check changes on the child features, and turns the selection back into
 * Property-table inserts. ReloadData and InitializePage both call LoadData first, because
 * RebuildShareLinkDestinations and the office-output properties read _featureViewModels, which
 * only LoadData fills. Checking or unchecking a share-link output feature rebuilds
 * ShareLinkDestinations and may set a warning or move the selection to Disabled; checking an
 * office output feature refreshes IsAnySnagitOfficeOutputSelected. GetDatabaseActions writes
 * TSC_SHARE_LINK_DESTINATION only for a non-Screencast choice, and ReloadData maps an absent or
 * unknown id back to Screencast.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WindowsInstaller;

namespace Deployment_Tool
{
    sealed partial class Features : DeploymentPage
    {
        // Unique ids for features that qualify for tsc_Sharelink output
        private readonly Dictionary<ShareLinkDestination, string> _shareLinkIds = new Dictionary<ShareLinkDestination, string>()
        {
            {ShareLinkDestination.Screencast, _screencastPluginId },
            {ShareLinkDestination.OneDrive, _oneDrivePluginId },
            {ShareLinkDestination.GoogleDrive, _googleDrivePluginId },
            {ShareLinkDestination.Disabled, _disabledPluginId }
        };
        /// <summary>
        /// Constants, because switch case labels must be compile-time values; _shareLinkIds uses
        /// the same ones, so a written id reads back as the same destination.
        /// </summary>
        private const string _screencastPluginId = "{672CDBDB-0270-4eb9-83EC-216377522D21}";
        private const string _oneDrivePluginId = "{808B71EE-F742-4561-9EEA-B75D85DFF706}";
        private const string _googleDrivePluginId = "{94330D48-EB33-49BB-87F1-AD8C0352C010}";
        private const string _disabledPluginId = "Disabled";
        /// <summary>
        /// Guards LoadData so tree items are added and _featureViewModels is built only once, even
        /// though both InitializePage and ReloadData call it.
        /// </summary>
        private bool _dataLoaded = false;
        /// <summary>
        /// Children of the top-level tree items, one level deep; null until LoadData runs, which
        /// CanForceOfficePluginsToInstall and IsAnySnagitOfficeOutputSelected check for.
        /// </summary>
        private List<FeatureViewModel> _featureViewModels;
        /// <summary>
        /// Get-only, so RebuildShareLinkDestinations clears and refills this same instance instead
        /// of replacing it.
        /// </summary>
        public ObservableCollection<ShareLinkDestination> ShareLinkDestinations { get; } = new ObservableCollection<ShareLinkDestination>();
        private string _shareLinkWarning = string.Empty;
        /// <summary>
        /// RebuildShareLinkDestinations writes this field directly rather than through the setter,
        /// so a forced switch to Disabled does not clear the warning it has just set.
        /// </summary>
        private ShareLinkDestination _selectedShareLinkDestination;

        public Features()
        {
            InitializeComponent();
            pageOrder = 50;
        }

        public override bool GetDatabaseActions(Database db, ref List<DatabaseAction> listActions, ref string strError)
        {
            // Each top-level feature adds its own actions; the page itself adds only the two
            // Property inserts below.
            foreach (FeatureViewModel feature in FeatureTreeView.Items)
            {
                feature.GetDatabaseActions(ref listActions);
            }

            //If the force checkbox is shown and enabled, write property
            if (ForceInstallOfficeCheckBox.IsEnabled && ForceInstallOfficeCheckBox.Visibility == Visibility.Visible)
            {
                // IsChecked is a nullable bool, so an indeterminate (null) box writes nothing, the
                // same as unchecked.
                if (ForceInstallOfficeCheckBox.IsChecked == true)
                {
                    DatabaseActionSQL action = new DatabaseActionSQL(
                    "INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_FORCE_INSTALL_OFFICE_OUTPUT','1')", false);

                    listActions.Add(action);
                }
            }
            // Screencast is represented by the property being absent, and ReloadData's default
            // branch maps a missing id back to Screencast. Example: selecting Disabled inserts the
            // literal Disabled; selecting OneDrive inserts _oneDrivePluginId.
            if (SelectedShareLinkDestination != ShareLinkDestination.Screencast)
            {
                DatabaseActionSQL action = new DatabaseActionSQL(
                    "INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_SHARE_LINK_DESTINATION','" + _shareLinkIds[SelectedShareLinkDestination] + "')", false);

                listActions.Add(action);
                
            }
            return true;
        }

        public override void ReloadData()
        {
            // LoadData must run first so the tree items exist before each one reloads its state
            // from the database.
            LoadData();
            foreach (FeatureViewModel feature in FeatureTreeView.Items)
            {
                feature.ReloadData(database);
            }

            // Rebuilt from the reloaded check states before the selection is chosen, so the list
            // and warnings match the database; if the assignment below changes the selection, the
            // setter then clears that warning.
            RebuildShareLinkDestinations();

            string destinationId = DatabaseHelper.GetProperty(database, "TSC_SHARE_LINK_DESTINATION");
            // A null, empty or unrecognized value falls through to default and gives Screencast.
            switch (destinationId)
            {
                case _oneDrivePluginId:
                    SelectedShareLinkDestination = ShareLinkDestination.OneDrive;
                    break;
                case _googleDrivePluginId:
                    SelectedShareLinkDestination = ShareLinkDestination.GoogleDrive;
                    break;
                case _disabledPluginId:
                    SelectedShareLinkDestination = ShareLinkDestination.Disabled;
                    break;
                default:
                    SelectedShareLinkDestination = ShareLinkDestination.Screencast;
                    break;
            }

            // Any value other than "1", including a missing property, leaves the box unchecked.
            ForceInstallOfficeCheckBox.IsChecked = DatabaseHelper.GetProperty(database, "TSC_FORCE_INSTALL_OFFICE_OUTPUT") == "1";
           
        }

        private void OnTreeViewItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to IsChecked changes and only for MainWindow.Product.Snagit; other
            // property changes on a feature are ignored.
            if (sender is FeatureViewModel model && e.PropertyName == nameof(FeatureViewModel.IsChecked) && productID == MainWindow.Product.Snagit)
            {
                if (model.IsSnagitOfficeOutput)
                {
                    OnPropertyChanged(nameof(IsAnySnagitOfficeOutputSelected));
                }
                else if (model.IsShareLinkOutput)
                {
                    RebuildShareLinkDestinations();
                }
            }
        }

        private void LoadData()
        {
            if (!_dataLoaded)
            {
                List<FeatureViewModel> featureViewModels = FeatureViewModel.CreateFeatures(database);
                foreach (FeatureViewModel feature in featureViewModels)
                {
                    this.FeatureTreeView.Items.Add(feature);
                }
                // Only the children are kept, so top-level items are never scanned for share-link
                // or office output flags and get no PropertyChanged handler.
                _featureViewModels = featureViewModels.SelectMany(parent => parent.Children).ToList();
                _dataLoaded = true;
            }
        }

        private void RebuildShareLinkDestinations()
        {
            List<ShareLinkDestination> destinations = new List<ShareLinkDestination>();
            // Only checked share-link output features count; a checked one whose name matches none
            // of the three known feature names adds nothing.
            foreach (FeatureViewModel item in _featureViewModels.Where(item => item.IsShareLinkOutput && item.IsChecked == true))
            {
                if (item.Feature == FeatureViewModel.ScreenCastFeatureName)
                {
                    destinations.Add(ShareLinkDestination.Screencast);
                }
                else if (item.Feature == FeatureViewModel.OneDriveFeatureName)
                {
                    destinations.Add(ShareLinkDestination.OneDrive);
                }
                else if (item.Feature == FeatureViewModel.GoogleDriveFeatureName)
                {
                    destinations.Add(ShareLinkDestination.GoogleDrive);
                }
            }
            // Disabled entry always last
            destinations.Add(ShareLinkDestination.Disabled);

            ShareLinkDestinations.Clear();
            // Sorted by the enum's underlying values, so the display order follows
            // ShareLinkDestination rather than the order of the features.
            foreach (ShareLinkDestination dest in destinations.OrderBy(x => x))
            {
                ShareLinkDestinations.Add(dest);
            }

            // Example: with no share-link feature checked, only Disabled is listed,
            // ShareLinkAvailable is false and the no-plugin warning shows. If Screencast is
            // selected but missing from the list, the Screencast warning shows instead. Otherwise
            // a leftover no-plugin warning is cleared while any other warning stays.
            if (!ShareLinkAvailable)
            {
                ShareLinkWarning = Properties.Resources.NoShareLinkPluginWarningText;
            }
            else if (!ShareLinkDestinations.Contains(_selectedShareLinkDestination) && _selectedShareLinkDestination == ShareLinkDestination.Screencast)
            {
                ShareLinkWarning = Properties.Resources.ScreencastDisabledShareLinkWarningText;
            } 
            else if (_shareLinkWarning.Equals(Properties.Resources.NoShareLinkPluginWarningText, StringComparison.OrdinalIgnoreCase))
            {
                ShareLinkWarning = string.Empty;
            }

            //If SL feature can be customized and the selected destination is no longer available, change to disabled
            if (ShareLinkCanBeCustomized && !ShareLinkDestinations.Contains(_selectedShareLinkDestination))
            {
                // Below version 25.0.0 the selection is kept even when it is no longer listed.
                _selectedShareLinkDestination = ShareLinkDestination.Disabled;
            }

            // Raised unconditionally because the list may have changed even when the selection did
            // not.
            OnPropertyChanged(nameof(SelectedShareLinkDestination));
            OnPropertyChanged(nameof(ShareLinkAvailable));
        }

        protected override void InitializePage()
        {
            base.InitializePage();
            LoadData();
            // Needs _featureViewModels, so it must come after LoadData.
            RebuildShareLinkDestinations();
            foreach(var feature in _featureViewModels)
            {
                feature.PropertyChanged += OnTreeViewItemPropertyChanged;
            }
            // Both values read _featureViewModels, which was null until LoadData ran, so their
            // bindings are refreshed here.
            OnPropertyChanged(nameof(CanForceOfficePluginsToInstall));
            OnPropertyChanged(nameof(IsAnySnagitOfficeOutputSelected));
        }

        public override Visibility IsItemVisible
        {
            get
            {
                //Leverage base class then add our own logic
                if (base.IsItemVisible != Visibility.Visible || productID != MainWindow.Product.Snagit)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public bool CanForceOfficePluginsToInstall
        {
            get
            {
                // Example: 23.1.0 with any office output feature, checked or not, gives true;
                // 23.2.0 gives false.
                return ((productVersion <= new Version("23.1.0")) && (_featureViewModels != null) && _featureViewModels.Any(item => item.IsSnagitOfficeOutput));
            }
        }

        public bool IsAnySnagitOfficeOutputSelected
        {
            get
            {
                // A null list means the data is not loaded yet and counts as false; indeterminate
                // (null) checks do not count.
                return _featureViewModels == null ? false : _featureViewModels.Any(item => item.IsSnagitOfficeOutput && (item.IsChecked == true));
            }
        }
        public bool ShareLinkCanBeCustomized => productVersion >= new Version("25.0.0");

        /// <summary>
        /// Disabled is always listed, so more than one entry means at least one checked share-link
        /// feature matched a known destination.
        /// </summary>
        public bool ShareLinkAvailable => ShareLinkDestinations.Count > 1;

        public ShareLinkDestination SelectedShareLinkDestination
        {
            get
            {
                return _selectedShareLinkDestination;
            }
            set
            {
                // A real change of selection clears the current warning; assigning the same value
                // keeps it.
                if (SetProperty(ref _selectedShareLinkDestination, value))
                {
                    ShareLinkWarning = string.Empty;
                }
            }
        }
        public bool ShareLinkWarningVisible => !string.IsNullOrEmpty(_shareLinkWarning);
        public string ShareLinkWarning
        {
            get
            {
                return _shareLinkWarning;
            }
            set
            {
                if (SetProperty(ref _shareLinkWarning, value ))
                {
                    // ShareLinkWarningVisible is computed from the warning, so it needs its own
                    // notification.
                    OnPropertyChanged(nameof(ShareLinkWarningVisible));
                }
            }
        }
    }
}
