/*
 * Drives the wizard's last page. It checks where a transform file and an optional batch file will
 * be written, asks before overwriting existing files, and passes both paths to subscribers of
 * EventCreateTransformPushed. On first load it fills in default paths from the original installer
 * path. It also reads the license text from the open installer database into the rich text box.
 * ReloadData replaces both paths with an unused "-modified" transform name next to the original
 * transform, but only when that folder passes the write probe. Write access is tested by creating
 * and deleting a scratch file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using WindowsInstaller;

namespace Deployment_Tool
{
	public partial class CreateTransform : DeploymentPage
	{
		#region Construction

		public CreateTransform()
		{
			InitializeComponent();
			// Overrides the base constructor's default page order of 0.
			pageOrder = 99;
		}
		/// <summary>
		/// Raised only after validation passes and any overwrite question is answered Yes; the
		/// batch path passed may be empty.
		/// </summary>
		public event CreateTransformPushedHandler EventCreateTransformPushed;
		public delegate void CreateTransformPushedHandler(string strMSTFile, string strBatFile);
		/// <summary>
		/// The batch checks run after the transform checks and overwrite strValidationError, so
		/// only the last failure is shown. For example, with the EULA unchecked and a missing batch
		/// folder, the user sees the batch message.
		/// </summary>
		private void btnCreateTransform_Click(object sender, RoutedEventArgs e)
		{
			string strValidationError = null;
			// The product name from the running executable's version info is used as the caption
			// of every message box here.
			FileVersionInfo appInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

			// EULA checkbox must be checked
			if (checkAcceptEULA.IsChecked != true)
			{
				strValidationError = "You must accept the EULA to generate a transform";
			}
			// Must have valid file path for transform
			else if (string.IsNullOrEmpty(BrowseForTransform.FileName))
			{
				strValidationError = "Please enter a valid transform path";
			}
			else
			{
				string strMSTFolder = Path.GetDirectoryName(BrowseForTransform.FileName);
				if (string.IsNullOrEmpty(strMSTFolder) || !Directory.Exists(strMSTFolder))
				{
					strValidationError = "Please enter a valid transform path";
				}
				else if (!hasWriteAccessToFolder(strMSTFolder))
				{
					strValidationError = "Can not write file to the transform path: access is denied.";
				}
			}

			// If bat file has a path it must be a valid one
			if (!string.IsNullOrEmpty(BrowseForBatch.FileName))
			{
				string strBatFolder = Path.GetDirectoryName(BrowseForBatch.FileName);
				if (string.IsNullOrEmpty(strBatFolder) || !Directory.Exists(strBatFolder))
				{
					strValidationError = "Please enter a valid batch path";
				}
				else if (!hasWriteAccessToFolder(strBatFolder))
				{
					strValidationError = "Can not write file to the batch path";
				}
			}

			// There was an error show that message
			if (null != strValidationError)
			{
				MessageBox.Show(strValidationError, appInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// Check if files exist show message but don't cause validation errors
			if (!string.IsNullOrEmpty(BrowseForTransform.FileName) && !BrowseForTransform.OverwritingPrompt && File.Exists(BrowseForTransform.FileName) &&
				!string.IsNullOrEmpty(BrowseForBatch.FileName) && !BrowseForBatch.OverwritingPrompt && File.Exists(BrowseForBatch.FileName))
			{
				// Asks only about files that already exist and whose browse control has
				// OverwritingPrompt false; one combined question is used when both files qualify.
				strValidationError = "Transform and Batch files already exist. Do you want to overwrite them?";
			}
			else if (!string.IsNullOrEmpty(BrowseForTransform.FileName) && !BrowseForTransform.OverwritingPrompt && File.Exists(BrowseForTransform.FileName))
			{
				strValidationError = "Transform file already exists. Do you want to overwrite it?";
			}
			else if (!string.IsNullOrEmpty(BrowseForBatch.FileName) && !BrowseForBatch.OverwritingPrompt && File.Exists(BrowseForBatch.FileName))
			{
				strValidationError = "Batch file already exists. Do you want to overwrite it?";
			}

			// Choosing No cancels; Yes falls through and raises the event.
			if (null != strValidationError)
			{
				if (MessageBoxResult.No == MessageBox.Show(strValidationError, appInfo.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question))
					return;
			}

			if (null != EventCreateTransformPushed)
			{
				EventCreateTransformPushed(BrowseForTransform.FileName, BrowseForBatch.FileName);
			}
		}

		/// <summary>
		/// Called once, from the base class's first Loaded. The base runs first so placeholder text
		/// is replaced and the navigation check is hooked. Paths already entered are kept;
		/// otherwise C:\x\setup.msi gives C:\x\setup.bat and C:\x\setup.mst.
		/// </summary>
		protected override void InitializePage()
		{
			base.InitializePage();

			// default the batch and transform filenames based on the MSI file
			if (string.IsNullOrEmpty(BrowseForBatch.FileName))
				BrowseForBatch.FileName = Path.ChangeExtension(MSIFileName, ".bat");
			if (string.IsNullOrEmpty(BrowseForTransform.FileName))
				BrowseForTransform.FileName = Path.ChangeExtension(MSIFileName, ".mst");

			// The wait cursor lasts until the using block disposes it, after the license has
			// loaded or failed.
			using (new WaitCursor())
			{
				// Load up the EULA
				try
				{
					View viewLicense = null;

					// The license is RTF stored in the Control table's Text column, under a dialog
					// name that differs between the two product IDs.
					if (this.productID == MainWindow.Product.Snagit)
						viewLicense = database.OpenView("SELECT Text FROM Control WHERE Dialog_='License_Dlg' AND Control='License'");
					else if (this.productID == MainWindow.Product.Camtasia)
						viewLicense = database.OpenView("SELECT Text FROM Control WHERE Dialog_='License_Dialog' AND Control='License'");
					viewLicense.Execute();

					Record recordLicense = viewLicense.Fetch();
					// The string is turned into bytes in the system default code page and parsed
					// as RTF into the current selection. Any exception from the query, fetch or
					// parse shows one generic message and leaves the box as it was.
					MemoryStream s = new MemoryStream(Encoding.Default.GetBytes(recordLicense[1]));
					richTextBox.Selection.Load(s, DataFormats.Rtf);

					viewLicense.Close();
				}
				catch
				{
					MessageBox.Show("Unable to load EULA");
				}
			}
		}

		/// <summary>
		/// Picks an unused name: DP_Test.txt, then DP_Test0.txt, DP_Test1.txt and so on. Writing
		/// and deleting that file proves write access. Only UnauthorizedAccessException is turned
		/// into false; other exceptions reach the caller.
		/// </summary>
		protected static bool hasWriteAccessToFolder(string folderPath)
		{
			try
			{
				string testfile = Path.Combine(folderPath, "DP_Test.txt");
				int fnameCounter = 0;
				while (File.Exists(testfile))
				{
					testfile = Path.Combine(folderPath, string.Format("DP_Test{0}.txt", fnameCounter.ToString()));
					++fnameCounter;
				}
				StreamWriter writer = new StreamWriter(testfile);
				writer.WriteLine("Test");
				writer.Close();
				File.Delete(testfile);
				return true;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}
		/// <summary>
		/// If the original transform's folder fails the write probe, both paths are left unchanged.
		/// </summary>
		public override void ReloadData()
		{
			string strMST = this.MSTFileName;
			if (!hasWriteAccessToFolder(Path.GetDirectoryName(strMST)))
				return;

			// Create a new unique MST file name
			string strUniq;
			string folder = Path.GetDirectoryName(strMST);
			string filenameMod = Path.GetFileNameWithoutExtension(strMST) + "-modified";
			string strFileBase = Path.Combine(folder, filenameMod) + ".mst";
			string strFileUniqFormat = Path.Combine(folder, filenameMod) + "-{0}.mst";
			// For C:\t\base.mst it tries C:\t\base-modified.mst, then base-modified-1.mst,
			// base-modified-2.mst, and stops at the first name that does not exist.
			for (long fnameCounter = 0;; ++fnameCounter)
			{
				strUniq = (fnameCounter == 0 ? strFileBase : String.Format(strFileUniqFormat, fnameCounter));
				if (false == File.Exists(strUniq))
				{
					break;
				}
			}

			BrowseForTransform.FileName = strUniq;
			// The batch file shares the chosen transform's base name.
			BrowseForBatch.FileName = Path.ChangeExtension(strUniq, ".bat");
		}
		#endregion // Construction
	}
}
