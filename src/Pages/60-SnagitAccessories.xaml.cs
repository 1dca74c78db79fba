/*
 * Lets a Snagit package carry capture-preset and theme files, installed into a DeployedAssets
 * folder under INSTALLDIR. GetDatabaseActions first adds the folder's Directory and CreateFolder
 * rows, then one add-file action per listed file, all tied to the Snagit executable's component.
 * ReloadData extracts the files back by extension into the two lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Deployment_Tool.Properties;
using WindowsInstaller;

namespace Deployment_Tool.Pages
{
	public partial class SnagitAccessories : DeploymentPage
	{
		public SnagitAccessories()
		{
			InitializeComponent();
			pageOrder = 60;
		}


		public override bool GetDatabaseActions(Database database, ref List<DatabaseAction> listActions, ref string strError)
		{
			// The folder rows are queued once, before any file action that targets DeployedAssets,
			// and only when at least one list has files.
			if (PresetFiles.HasItems || ThemeFiles.HasItems)
			{
				string sql = "INSERT INTO Directory(Directory, Directory_Parent, DefaultDir) VALUES ('DeployedAssets', 'INSTALLDIR', 'DeployedAssets')";
				listActions.Add(new DatabaseActionSQL(sql));

				sql = "INSERT INTO CreateFolder(Directory_, Component_) VALUES ('DeployedAssets', '" + SnagitExeName + "')";
				listActions.Add(new DatabaseActionSQL(sql));
			}

			if (PresetFiles.HasItems)
			{
				// Each item is a local path whose file name becomes the installed name. Presets
				// and themes share the folder and component, and are told apart only by extension
				// on reload.
				listActions.AddRange(PresetFiles.Items.Cast<string>().Select(item => new DatabaseActionAddFile(MainWindow.Product.Snagit, productVersion, Path.GetFileName(item), "DeployedAssets", SnagitExeName, false, item, false)));
			}

			if (ThemeFiles.HasItems)
			{
				listActions.AddRange(ThemeFiles.Items.Cast<string>().Select(item => new DatabaseActionAddFile(MainWindow.Product.Snagit, productVersion, Path.GetFileName(item), "DeployedAssets", SnagitExeName, false, item, false)));
			}

			return true;
		}

		private string OutputInstallationDirectory => productVersion < new Version("18.0.0") ? "Default" : "DefaultOutputs";
		private string OutputExtension => productVersion < new Version("18.0.0") ? "snagacc" : "tscplugin";
		/// <summary>
		/// The component key follows the executable name, which changes at 22.0.0.
		/// GetDatabaseActions and ReloadData must use the same value for the files to round-trip.
		/// </summary>
		private string SnagitExeName => productVersion>= new Version("22.0.0") ? "SnagItCapture.exe" : "Snagit32.exe";


		public override void ReloadData()
		{
			// Uses the same directory, component and flags as the add-file actions, filtered by
			// file extension.
			List<string> sources = DatabaseHelper.ExtractFilesFromCustomTable(database, TempDir, MainWindow.Product.Snagit, "DeployedAssets", SnagitExeName, false, "*.snagpresets");
			PresetFiles.Reset(sources);

			sources = DatabaseHelper.ExtractFilesFromCustomTable(database, TempDir, MainWindow.Product.Snagit, "DeployedAssets", SnagitExeName, false, "*.snagtheme");
			ThemeFiles.Reset(sources);
		}


		public override Visibility IsItemVisible
		{
			get
			{
				if (base.IsItemVisible == Visibility.Visible && productID == MainWindow.Product.Snagit)
				{
					return Visibility.Visible;
				}
				else
				{
					return Visibility.Collapsed;
				}
			}
		}

		public Uri MoreInformationUrl => new Uri(Settings.Default.Snagit_accessories_website);

		public bool AreCapturePresetsAvailable => productVersion >= new Version("13.1.0");
		public bool AreToolThemesAvailable => productVersion >= new Version("13.1.0");

		public string OutputFilter => "Snagit Output (*." + OutputExtension + ")|*." + OutputExtension;

	}
}
