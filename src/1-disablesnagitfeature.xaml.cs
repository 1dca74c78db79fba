/*
 * Turns a page of check boxes into Windows Installer database edits, with a converter that flips a
 * boolean for bindings. Each checked box on the DisableSnagitFeature page adds one SQL update that
 * sets the value of one Registry table row. If any box is checked, a final insert adds the
 * TSC_TRANSFORM property. The page shows only when the base class shows it and the product is
 * Snagit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using WindowsInstaller;

namespace Deployment_Tool
{
    //Used to convert between two opposite flags.
    internal class NotConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The value is unboxed straight to bool, so the binding must supply a bool; null or any
        /// other type throws.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //convert false to true and true to false.
            return !((bool)value);
        }

        /// <summary>
        /// Uses the same negation as Convert, so a two-way binding round-trips: an unchecked
        /// (false) control writes true back to its source.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //convert false to true and true to false.
            return !((bool)value);
        }
    }
    /// <summary>
    /// Interaction logic for 1-disablesnagitfeature.xaml
    /// </summary>
    public partial class DisableSnagitFeature : DeploymentPage
    {
        #region Constructor
        public DisableSnagitFeature()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// IsChecked is a nullable bool, so comparing with true treats an indeterminate (null) box
        /// as unchecked. The method always returns true and leaves strError unchanged.
        /// </summary>
        public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
        {
            bool bTransform = false;
            if (checkDisableAutomaticUpdate.IsChecked == true)
            {
                // In the Installer Registry table, a '#' prefix stores an integer, so '#1' writes
                // DWORD 1. If no row has this key, the update changes nothing.
                listActions.Add(new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1292'"));
                bTransform = true;
            }
            if (checkDisableRegisterSnagitOnline.IsChecked == true)
            {
                listActions.Add(new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1293'"));
                bTransform = true;
            }
            if (checkDisablePrinterCapture.IsChecked == true)
            {
                listActions.Add(new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1294'"));
                bTransform = true;
            }
            if (checkDisableVideoCapture.IsChecked == true)
            {
                listActions.Add(new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1296'"));
                bTransform = true;
            }
            if (checkDisableTextCapture.IsChecked == true)
            {
                listActions.Add(new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1297'"));
                bTransform = true;
            }
            if (checkDisableImageCapture.IsChecked == true)
            {
                listActions.Add(new DatabaseActionSQL("update Registry set Registry.Value='#1' where Registry.Registry='registry1298'"));
                bTransform = true;
            }

            // If any settings have been adjusted, add a custom property to write a transform to the disk.
            if(bTransform)
            {
                // Added once, after all the updates. For example, two checked boxes give three
                // actions.
                listActions.Add(new DatabaseActionSQL("insert into Property (Property.Property, Property.Value) values ('TSC_TRANSFORM','Yes')"));
            }
            return true;
        }
        // This controls whether the page is visible based on the MainWindow.Product setting.
        public override Visibility IsItemVisible
        {
            get { if (base.IsItemVisible != Visibility.Visible || productID != MainWindow.Product.Snagit) return Visibility.Collapsed; else return Visibility.Visible; }
        }
        #endregion
    }
}
