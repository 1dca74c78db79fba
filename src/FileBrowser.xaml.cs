/*
 * A reusable path picker: a text box holds the path, and the browse button opens a Windows Forms
 * folder, open-file or save-file dialog chosen by BrowseType, then writes the chosen path back
 * into the text box. OverwritingPrompt records that a save dialog returned a file that already
 * exists, and any later edit of the text clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Deployment_Tool
{
    /// <summary>
    /// Interaction logic for FileBrowser.xaml
    /// </summary>
    public partial class FileBrowser : UserControl
    {
        public enum Type
        {
            Folder,
            OpenFile,
            SaveFile
        };

        public FileBrowser()
        {
            InitializeComponent();
            OverwritingPrompt = false;
        }

        public Type BrowseType { get; set; }

        public string BrowseFilter { get; set; }

        /// <summary>
        /// Reads and writes the text box directly, so setting it from code also raises
        /// editCustomPath_TextChanged when the text changes.
        /// </summary>
        public string FileName { get { return editCustomPath.Text; } set { editCustomPath.Text = value; } }

        public bool OverwritingPrompt { get; private set; }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            switch(BrowseType)
            {
                case Type.Folder:
                    // The folder dialog is not seeded with the current path.
                    var dialogFolder = new System.Windows.Forms.FolderBrowserDialog();
                    if (dialogFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        FileName = dialogFolder.SelectedPath;
                    }
                    break;
                case Type.OpenFile:
                    var dialogOpenFile = new System.Windows.Forms.OpenFileDialog();
                    dialogOpenFile.Filter = BrowseFilter;

                    if (!String.IsNullOrEmpty(FileName))
                    {
                        // For C:\Setup\app.msi this gives C:\Setup, which becomes the start folder
                        // only if that directory exists.
                        var foldername = System.IO.Path.GetDirectoryName(FileName);
                        if (System.IO.Directory.Exists(foldername)) dialogOpenFile.InitialDirectory = foldername;
                    }

                    if (dialogOpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        FileName = dialogOpenFile.FileName;
                    }
                    break;
                case Type.SaveFile:
                    var dialogSaveFile = new System.Windows.Forms.SaveFileDialog();
                    dialogSaveFile.Filter = BrowseFilter;

                    if (!String.IsNullOrEmpty(FileName))
                    {
                        var foldername = System.IO.Path.GetDirectoryName(FileName);
                        if( System.IO.Directory.Exists(foldername))
                        {
                            dialogSaveFile.InitialDirectory = foldername;
                            // From the same example this prefills app.msi, so the user can confirm
                            // the existing name.
                            dialogSaveFile.FileName = System.IO.Path.GetFileName(FileName);
                        }
                    }

                    if (dialogSaveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        FileName = dialogSaveFile.FileName;
                        // FileName is assigned before the flag is set because its text change
                        // resets OverwritingPrompt.
                        if (System.IO.File.Exists(FileName))
                        {
                            OverwritingPrompt = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// After any edit, typed or set by code, the earlier overwrite check no longer applies to
        /// the current text.
        /// </summary>
        private void editCustomPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            OverwritingPrompt = false;
        }
    }
}
