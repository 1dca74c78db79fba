/*
 * Holds the library, settings and plugin location options for the installer and converts them to
 * and from Property rows. ReloadData reads TSC_DATA_STORE_LOCATION, TSC_ACCESSORY_INSTALL_PATH,
 * TSC_APP_DATA_PATH and the two "1" flags into the bound properties. GetDatabaseActions writes
 * rows only for a custom or cloud library, enabled custom paths, and the two flags when they are
 * switched off. Setters raise notifications for the dependent warning colours and for prompt
 * availability. GetErrorMessage rejects empty or single-quoted paths, since the paths are
 * concatenated into SQL text, and several labels and visibility flags depend on productVersion
 * thresholds.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using WindowsInstaller;

namespace Deployment_Tool
{
    /// <summary>
    /// Interaction logic for SnagitPaths.xaml
    /// </summary>
    public partial class SnagitPaths : DeploymentPage
    {
        public SnagitPaths()
        {
            InitializeComponent();
            pageOrder = 55;
        }

        public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
        {
            // Default writes no location row; Custom writes the path with '/' turned into '\', so
            // C:/Shared/Lib becomes C:\Shared\Lib; Cloud writes the enum member name, which
            // ReloadData parses back.
            if (LibraryLocationType == SnagitLibraryLocationType.Custom)
            {
                string cleanPath = CustomLibraryLocation.Replace('/', '\\');
                DatabaseActionSQL action = new DatabaseActionSQL(
                "INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_DATA_STORE_LOCATION','" + cleanPath + "')", false);
                listActions.Add(action);
            }
            else if (LibraryLocationType == SnagitLibraryLocationType.Cloud)
            {
                DatabaseActionSQL action = new DatabaseActionSQL(
                "INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_DATA_STORE_LOCATION','" + CloudLocation.ToString() + "')", false);
                listActions.Add(action);
            }

            // Written as entered; unlike the library path, slashes are not normalized here.
            if (UseCustomPluginsLocation)
            {
                DatabaseActionSQL action = new DatabaseActionSQL(
                "INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_ACCESSORY_INSTALL_PATH','" + CustomPluginsLocation + "')", false);
                listActions.Add(action);
            }

            if (UseCustomSettingsLocation)
            {
                DatabaseActionSQL action = new DatabaseActionSQL(
                "INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_APP_DATA_PATH','" + CustomSettingsLocation + "')", false);
                listActions.Add(action);
            }

            // The no-prompt flag applies only to the default library type; with Custom or Cloud
            // chosen it is not written even if prompting was turned off.
            if (LibraryLocationType == SnagitLibraryLocationType.Default && !PromptUserForLibraryLocation)
            {
                DatabaseActionSQL action = new DatabaseActionSQL(
                "INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_NO_PROMPT_FOR_LIBRARY_LOCATION','1')", false);
                listActions.Add(action);
            }

            // An absent property means moving is allowed, matching the true field default and
            // ReloadData's != "1" test.
            if (!AllowLibraryMove)
            {
                DatabaseActionSQL action = new DatabaseActionSQL(
                "INSERT INTO Property (Property.Property, Property.Value) VALUES ('TSC_NO_DATA_STORE_MOVE','1')", false);
                listActions.Add(action);
            }
            return true;
        }
        
        private SnagitLibraryLocationType _libraryLocationType;
        private string _customLibraryLocation = string.Empty;
        
        private SnagitCloudLocation _cloudLocation;
        
        /// <summary>
        /// True by default because ReloadData treats a missing TSC_NO_PROMPT_FOR_LIBRARY_LOCATION
        /// as prompting allowed.
        /// </summary>
        private bool _promptUserForLibraryLocation = true;
        
        private bool _allowLibraryMove = true;
        
        private bool _useCustomPluginsLocation = false;
        private string _customPluginsLocation = string.Empty;

        private bool _useCustomSettingsLocation = false;
        private string _customSettingsLocation = string.Empty;

        public override void ReloadData()
        {
            string dataStore = DatabaseHelper.GetProperty(database, "TSC_DATA_STORE_LOCATION");
            // An empty or missing value leaves LibraryLocationType and the path unchanged.
            if(!string.IsNullOrEmpty(dataStore))
            {
                // A value equal to a SnagitCloudLocation name, as written by
                // CloudLocation.ToString(), is read as Cloud; anything else is taken as a custom
                // path.
                if(Enum.TryParse<SnagitCloudLocation>(dataStore, out SnagitCloudLocation parsedLocation))
                {
                    CloudLocation = parsedLocation;
                    LibraryLocationType = SnagitLibraryLocationType.Cloud;
                }
                else
                {
                    CustomLibraryLocation = dataStore;
                    LibraryLocationType = SnagitLibraryLocationType.Custom;
                }
            }
            // Only the exact value "1" turns prompting off; a missing or different value keeps it
            // on.
            PromptUserForLibraryLocation = DatabaseHelper.GetProperty(database, "TSC_NO_PROMPT_FOR_LIBRARY_LOCATION") != "1";

            AllowLibraryMove = DatabaseHelper.GetProperty(database, "TSC_NO_DATA_STORE_MOVE") != "1";

            CustomPluginsLocation = DatabaseHelper.GetProperty(database, "TSC_ACCESSORY_INSTALL_PATH");
            // The use flags are only set when a path is found and are never cleared here, so an
            // empty property keeps the earlier checkbox state.
            if(!string.IsNullOrEmpty(CustomPluginsLocation))
            {
                UseCustomPluginsLocation = true;
            }
            CustomSettingsLocation = DatabaseHelper.GetProperty(database, "TSC_APP_DATA_PATH");
            if (!string.IsNullOrEmpty(CustomSettingsLocation))
            {
                UseCustomSettingsLocation = true;
            }
        }

        public string DefaultLibraryPathText
        {
            get
            {
                // Major 22 and later show the documents-folder path; earlier majors show the local
                // app-data DataStore path.
                string defaultPath = (productVersion.Major >= 22) ? "%USERPROFILE%\\Documents\\Snagit" :
                    "%LOCALAPPDATA%\\ObsaDex\\SnagIt\\DataStore";
                return "Use default location (" + defaultPath + ")";
            }
        }


        public string DefaultLibraryPathNote
        {
            get
            {
                // From major 22 the note also warns against network locations.
                string noteText = (productVersion.Major >= 22) ? "Do not use a network location. Set a location that cannot be shared by multiple users " +
                    "or accessed by a single user from two locations at the same time." : "The location cannot be shared by multiple users " +
                    "or accessed by a single user from two locations at the same time.";
                return "Snagit automatically saves all captures into the selected folder below.\r\nNote: " + noteText;
            }
        }

        public string DefaultOutputPathText
        {
            get
            {
                // From major 18 the path ends in the major number, so version 24.1 gives
                // ...\Outputs\24; earlier versions show a fixed Accessories folder.
                string defaultPath = (productVersion.Major >= 18) ? string.Format("%LOCALAPPDATA%\\ObsaDex\\Snagit\\Outputs\\{0}",productVersion.Major) :
                                                            "%LOCALAPPDATA%\\ObsaDex\\SnagIt\\Accessories";
                return "Use default location (" + defaultPath + ")";
            }
        }
     
        public string VirtualizedOutputInstallDirSuggestion
        {
            get
            {
                // Same version split as DefaultOutputPathText; before major 18 the suggestion
                // points at the x86 common files folder.
                string suggestedPath = (productVersion.Major >= 18) ? string.Format("%COMMONPROGRAMFILES%\\ObsaDex Shared\\Snagit\\Outputs\\{0}",productVersion.Major) :
                                                            "%COMMONPROGRAMFILES(x86)%\\ObsaDex Shared\\SnagIt\\Accessories";
                return "For virtualized environments, you should use a location that is common and available to all users. For 64-bit environment, we suggest you use:\n" + suggestedPath;
            }
        }

        public override Visibility IsItemVisible
        {
            // Collapsed unless the base allows it, the product is MainWindow.Product.Snagit and
            // the version is above 12.2.0; 12.2.0 itself is hidden, 12.2.1 is shown.
            get
            {
                //Leverage base class then add our own logic
                if (base.IsItemVisible != Visibility.Visible ||
                    this.productID != MainWindow.Product.Snagit ||
                    this.productVersion <= new Version("12.2.0"))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Brush DatastoreWarningColor
        {
            get
            {
                // Gray marks the field as inactive; in Custom mode a path with an
                // environment-variable reference shows normal text, and any other path shows red.
                Brush returnBrush = SystemColors.GrayTextBrush;

                if (LibraryLocationType == SnagitLibraryLocationType.Custom)
                {
                    // The pattern needs at least one character between two percent signs:
                    // %APPDATA%\Lib matches, while C:\Lib and %% do not.
                    Regex rx = new Regex("%.+%");
                    returnBrush = (rx.IsMatch(CustomLibraryLocation)) ? SystemColors.WindowTextBrush : Brushes.Red;
                }

                return returnBrush;
            }
        }

        public Brush InstalledAccessoriesWarningColor
        {
            get
            {
                Brush returnBrush = SystemColors.GrayTextBrush;

                if (UseCustomPluginsLocation)
                {
                    // Any custom plugins path shows red whatever its text, which is why the
                    // CustomPluginsLocation setter raises no colour notification.
                    returnBrush = Brushes.Red;
                }

                return returnBrush;
            }
        }

        public Brush AppDataWarningColor
        {
            get
            {
                Brush returnBrush = SystemColors.GrayTextBrush;

                if (UseCustomSettingsLocation)
                {
                    Regex rx = new Regex("%.+%");
                    // Same %...% rule as DatastoreWarningColor; both the flag and the path setters
                    // re-notify this colour.
                    returnBrush = (rx.IsMatch(CustomSettingsLocation)) ? SystemColors.WindowTextBrush : Brushes.Red;
                }

                return returnBrush;
            }
        }
        /// <summary>
        /// True up to and including 24.1.4, so 24.1.4 gives true and 24.2.0 gives false.
        /// </summary>
        public bool PluginsAreModular => productVersion <= new Version("24.1.4");
        /// <summary>
        /// True from 22.1.0 on.
        /// </summary>
        public bool CanDeployCloudLibrary => productVersion >= new Version("22.1.0");

        public SnagitLibraryLocationType LibraryLocationType 
        {
            get
            {
                return _libraryLocationType;
            }
            set
            {
                // DatastoreWarningColor and UserCanBePromptedForLibraryLocation both read
                // LibraryLocationType, so they are re-notified when the value actually changes.
                if (SetProperty(ref _libraryLocationType, value))
                {
                    OnPropertyChanged(nameof(DatastoreWarningColor));
                    OnPropertyChanged(nameof(UserCanBePromptedForLibraryLocation));
                }
            }
        }

        public bool UserCanBePromptedForLibraryLocation
        {
            get
            {
                // Example: Default on 23.2 gives true; Default on 24.0 or any Custom or Cloud type
                // gives false.
                return LibraryLocationType == SnagitLibraryLocationType.Default && productVersion < new Version("24.0.0");
            }
        }

        public string CustomLibraryLocation
        {
            get
            {
                return _customLibraryLocation;
            }
            set
            {
                // Editing the text can flip the colour between red and normal, so it is
                // re-notified.
                if(SetProperty(ref _customLibraryLocation, value))
                { 
                    OnPropertyChanged(nameof(DatastoreWarningColor));
                }
            }
        }

        public bool PromptUserForLibraryLocation
        {
            get
            {
                return _promptUserForLibraryLocation;
            }
            set
            {
                SetProperty(ref _promptUserForLibraryLocation, value);
            }
        }

        public bool AllowLibraryMove
        {
            get
            {
                return _allowLibraryMove;
            }
            set
            {
                SetProperty(ref _allowLibraryMove, value);
            }
        }
 
        public bool UseCustomPluginsLocation
        {
            get
            {
                return _useCustomPluginsLocation;
            }
            set
            {
                if(SetProperty(ref _useCustomPluginsLocation, value))
                {
                    OnPropertyChanged(nameof(InstalledAccessoriesWarningColor));
                }
            }
        }

        public string CustomPluginsLocation
        {
            get
            {
                return _customPluginsLocation;
            }
            set
            {
                SetProperty(ref _customPluginsLocation, value);
            }
        }

        public bool UseCustomSettingsLocation
        {
            get
            {
                return _useCustomSettingsLocation;
            }
            set
            {
                if(SetProperty(ref _useCustomSettingsLocation, value))
                {
                    OnPropertyChanged(nameof(AppDataWarningColor));
                }
            }
        }

        public string CustomSettingsLocation
        {
            get
            {
                return _customSettingsLocation;
            }
            set
            {
                if(SetProperty(ref _customSettingsLocation, value))
                {
                    OnPropertyChanged(nameof(AppDataWarningColor));
                }
            }
        }

        public SnagitCloudLocation CloudLocation 
        { 
            get
            {
                return _cloudLocation;
            }
            set
            {
                SetProperty(ref _cloudLocation, value);
            }
        }

        public override string GetErrorMessage()
        {
            // Only paths whose option is active are checked; Default library type with an empty
            // CustomLibraryLocation passes.
            if ((LibraryLocationType == SnagitLibraryLocationType.Custom && string.IsNullOrEmpty(CustomLibraryLocation)) 
                || (UseCustomSettingsLocation && string.IsNullOrEmpty(CustomSettingsLocation)) 
                || (UseCustomPluginsLocation && string.IsNullOrEmpty(CustomPluginsLocation)))
            {
                // Emptiness is tested before quotes, so an empty active path always gets this
                // message.
                return "You must specify a valid path";
            }

            // Paths are written into installer SQL statements, where a single quote cannot be escaped
            if ((LibraryLocationType == SnagitLibraryLocationType.Custom && CustomLibraryLocation.Contains("'"))
                || (UseCustomSettingsLocation && CustomSettingsLocation.Contains("'"))
                || (UseCustomPluginsLocation && CustomPluginsLocation.Contains("'")))
            {
                return "The path must not contain a single quote (')";
            }

            // Null means the page is valid.
            return null;

        }

        /// <summary>
        /// A new Uri is built from application settings on each read; the Uri constructor throws
        /// UriFormatException if the setting is not a valid absolute URI.
        /// </summary>
        public Uri SnagitDeploymentToolGuide => new Uri(Deployment_Tool.Properties.Settings.Default.SnagitDeploymentToolGuide);

        public Uri SnagitNetworkLocationBestPractices => new Uri(Deployment_Tool.Properties.Settings.Default.SnagitNetworkLocationBestPractices);


    }
}
