/*
 * A deployment wizard page for two installer Property values, TSC_FUSE_ENABLE and TSC_FUSE_PORT.
 * LoadFuseSettings reads both from the package database once and caches them, and it is called
 * lazily from the visibility and enabled getters. The page shows only when both reads succeed.
 * User input from the checkbox and port box is validated by getPortNumber. GetDatabaseActions then
 * queues SQL UPDATE actions only for values that differ from the cached ones.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WindowsInstaller;

namespace Deployment_Tool
{
    public partial class Fuse : DeploymentPage
    {
        /// <summary>
        /// Null means the properties have not been read yet, false means reading failed, and true
        /// means both were read; this keeps the queries from running more than once.
        /// </summary>
        private bool? _IsFuseAvailable = null;
        private bool _IsFuseEnabled;
        private int _FusePort;

        public Fuse() : base()
        {
            InitializeComponent();
            pageOrder = 40;
        }

        protected override void InitializePage()
        {
            base.InitializePage();

            LoadFuseSettings();

            OnPropertyChanged("IsFuseEnabled");
            OnPropertyChanged("FusePortNumber");
        }

        protected void LoadFuseSettings()
        {
            if (_IsFuseAvailable == null)
            {
                // This is set before querying so that any exception below, swallowed by the empty
                // catch, leaves the page marked unavailable and later calls do not retry.
                _IsFuseAvailable = false;

                try
                {
                    // Read the TSC_FUSE_ENABLE property
                    Record record = null;
                    View view = database.OpenView("SELECT Value FROM Property WHERE Property='TSC_FUSE_ENABLE'");
                    view.Execute();
                    record = view.Fetch();
                    // Any stored integer other than 1 counts as disabled.
                    _IsFuseEnabled = record.get_IntegerData(1) == 1;
                    view.Close();

                    // Read the TSC_FUSE_PORT property
                    view = database.OpenView("SELECT Value FROM Property WHERE Property='TSC_FUSE_PORT'");
                    view.Execute();
                    record = view.Fetch();
                    _FusePort = record.get_IntegerData(1);
                    view.Close();

                    _IsFuseAvailable = true;
                }
                catch { }
            }
        }

        // Only show this page if the property exists in the MSI package
        public override Visibility IsItemVisible
        {
            get
            {
                LoadFuseSettings();

                // The page collapses if the base page hides it or the properties could not be
                // read.
                if (base.IsItemVisible != System.Windows.Visibility.Visible || !(_IsFuseAvailable ?? false))
                {
                    return System.Windows.Visibility.Collapsed;
                }

                return System.Windows.Visibility.Visible;
            }
        }

        public bool IsFuseEnabled
        {
            get
            {
                LoadFuseSettings();

                return _IsFuseEnabled;
            }
        }

        public string FusePortNumber
        {
            get
            {
                return _FusePort.ToString();
            }
        }

        private int getPortNumber()
        {
            // The value -1 means no usable port: the checkbox is unchecked, or the text fails the
            // format or range check.
            int port = -1;

            if (fuseEnabled.IsChecked ?? false)
            {
                // Check the format of the number
                string text = portNumber.Text;
                // The digits-only pattern rejects empty text, signs and spaces before parsing. For
                // example, "080" passes and becomes 80, while "70000" matches but fails the range
                // test.
                var regex = new System.Text.RegularExpressions.Regex(@"^[0-9]+$");
                if (regex.IsMatch(text))
                {
                    // Check the number is in the valid range for ports.
                    int n;
                    if (Int32.TryParse(text, out n) && n >= 1 && n <= 65535)
                    {
                        port = n;
                    }
                }
            }

            return port;
        }

        public override string GetErrorMessage()
        {
            // Only an enabled fuse needs a port, since getPortNumber also returns -1 whenever the
            // box is unchecked.
            if ((fuseEnabled.IsChecked ?? false) && getPortNumber() == -1)
            {
                return "Please enter a valid port number (between 1 and 65535)";
            }

            return null;
        }

        public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
        {
            // Handle the fuse being enabled/disabled
            if (fuseEnabled.IsChecked != _IsFuseEnabled)
            {
                // A null checkbox state differs from both cached values, so an update is queued
                // and it writes "0".
                listActions.Add(new DatabaseActionSQL("UPDATE Property SET Property.Value = '" + (fuseEnabled.IsChecked ?? false ? "1" : "0") + "' WHERE Property.Property='TSC_FUSE_ENABLE'", false));
            }

            // Handle the fuse port number
            int port = getPortNumber();
            // The port is written only when the fuse is enabled, the port is valid and it differs
            // from the value read from the package.
            if ((fuseEnabled.IsChecked ?? false) && port != -1 && port != _FusePort)
            {
                listActions.Add(new DatabaseActionSQL("UPDATE Property SET Property.Value = '" + port.ToString() + "' WHERE Property.Property='TSC_FUSE_PORT'", false));
            }

            return true;
        }

        public override void ReloadData()
        {
            // The checkbox is set only for an exact "1", read fresh from the database rather than
            // from the cached fields.
            fuseEnabled.IsChecked = DatabaseHelper.GetProperty(database, "TSC_FUSE_ENABLE") == "1";
            portNumber.Text = DatabaseHelper.GetProperty(database, "TSC_FUSE_PORT");
        }
    }
}
