/*
 * A team ID entry box that shows an error marker while it holds non-blank text that is not a GUID,
 * checked once at construction and again on each edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Deployment_Tool
{
    /// <summary>
    /// Interaction logic for TeamIdGuid.xaml
    /// </summary>
    public partial class TeamIdGuid : UserControl
    {
        public TeamIdGuid()
        {
            InitializeComponent();
            ShowTeamIdInvalid();
        }

        public string Text
        {
            // Trims and strips braces, so {…} input yields the bare GUID, while the validity
            // checks use the raw text.
            get { return editTeamIdGuid.Text.Trim().Replace("{", "").Replace("}", ""); }
            set { editTeamIdGuid.Text = value; }
        }

        public bool HasTeamId()
        {
            return !string.IsNullOrWhiteSpace(editTeamIdGuid.Text);
        }

        public bool IsTeamIdValid()
        {
            Guid guid;
            return Guid.TryParse(editTeamIdGuid.Text, out guid);
        }

        private void editTeamIdGuid_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowTeamIdInvalid();
        }

        private void ShowTeamIdInvalid()
        {
            // Blank text hides the marker, so an empty field counts as no team ID, not as an
            // error.
            errorTeamIdGuid.Visibility = (HasTeamId() && !IsTeamIdValid()) ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
