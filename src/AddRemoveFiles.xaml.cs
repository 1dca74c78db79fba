using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Collections.Specialized;

namespace Deployment_Tool.UserControls
{
    /// <summary>
    /// Interaction logic for AddRemoveFiles.xaml
    /// </summary>
    public partial class AddRemoveFiles : UserControl
    {
        /// <summary>
        /// String to be used in the OpenFileDialog filter property.
        /// </summary>
        public string FileFilter { get; set; }

        /// <summary>
        /// Initializes a new instance of the AddRemoveFiles class.
        /// </summary>
        public AddRemoveFiles()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Determines whether the underlying ListBox has items.
        /// </summary>
        public bool HasItems
        {
            get { return AccessoryListBox.HasItems; }
        }

        /// <summary>
        /// Collection of items in the ListBox.
        /// </summary>
        public ItemCollection Items
        {
            get { return AccessoryListBox.Items; }
        }

        /// <summary>
        /// Replaces the items of the ListBox with the given paths.
        /// </summary>
        public void Reset(List<string> listFiles)
        {
            AccessoryListBox.Items.Clear();
            foreach (string strFilename in listFiles)
            {
                AccessoryListBox.Items.Add(strFilename);
            }
        }
        /// <summary>
        /// Click event handled for the Add button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // The filter string must follow the OpenFileDialog format of description and pattern
            // pairs split by "|", or setting it throws.
            ofd.Filter = FileFilter;
            ofd.Multiselect = true;
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            if (ofd.ShowDialog() == true)
            {
                foreach (string strFilename in ofd.FileNames)
                {
                    //check if it exists in the list.
                    bool bFound = false;
                    // Duplicates are judged by file name alone, so "C:\a\x.dll" and "D:\b\x.dll"
                    // count as the same file and only the first one picked is kept.
                    string strNewFileName = System.IO.Path.GetFileName(strFilename);

                    // The list holds full paths, so each entry is cut down to its file name before
                    // the compare; the compare ignores case, as Windows file names do.
                    foreach (string item in this.AccessoryListBox.Items)
                    {
                        string strItemFileName = System.IO.Path.GetFileName(item);
                        if (string.Equals(strItemFileName, strNewFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        // The full path is stored because it is later used as the source of the
                        // file to add.
                        this.AccessoryListBox.Items.Add(strFilename);
                    }
                }
            }
        }
        /// <summary>
        /// Handles the Click event for the Remove button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Copy the selection first, since removing from Items also changes SelectedItems and
            // would break the foreach.
            StringCollection collection = new StringCollection();
            //Cant remove directly because the ItemsCollection will change mid removal. 
            foreach (string item in this.AccessoryListBox.SelectedItems)
            {
                collection.Add(item);
            }
            foreach (string item in collection)
            {
                this.AccessoryListBox.Items.Remove(item);
            }
        }
    }
}
