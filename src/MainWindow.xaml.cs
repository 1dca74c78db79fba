  /*
   * Runs a wizard that turns a Windows Installer package into a transform (MST) and a batch file
   * that installs with it, and checks a configured manifest for a newer tool version. Its pages
   * are DeploymentPage objects held in a list box; picking an item navigates the frame to that
   * page. Choosing an MSI, by browsing or by dropping a file, opens it read-only through the
   * Windows Installer COM object and checks its product name and major version. If it passes, the
   * file stores the shared state (m_database, m_strOriginalMSI, m_product, m_versionProduct) and
   * rebuilds the page list. Importing an MST reopens that MSI with the transform applied and
   * reloads the pages. Creating the transform gathers DatabaseActions from every visible page,
   * then writes the MST, the batch file and, if needed, the uninstaller executable.
   */
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Navigation;
  using System.Windows.Threading;
  using System.Xml;
  using System.Linq;
  using WindowsInstaller;
  using Deployment_Tool.Properties;
  using Deployment_Tool.Utils;
  namespace Deployment_Tool
  {
      public partial class MainWindow : Window, INotifyPropertyChanged
      {
          public enum Product
          {
              Unknown = 0,
              Snagit = 1,
              Camtasia = 2,
          }

          public enum RebootOptions
          {
              RebootNotConfigured = 0,
              ForceRestart = 1,
              PromptRestart = 2,
              NoRestart = 3,
          }

          public enum UninstallOptions
          {
              DoNotUninstall = 0,
              UninstallAllPreviousVersions = 1,
              UninstallSpecificVersions = 2,
          }

          public enum UserInterfaceLevel
          {
              FullInterface = 0,
              NoUI = 1,
              BasicUIWithoutModalDialogEndAndHideCancelButton = 2,
          }

          /// <summary>
          /// Path of the accepted MSI, set only after it passes the product and version checks. It
          /// feeds the window title, the reopen done on MST import, and the /I argument of the
          /// generated command line.
          /// </summary>
          public string m_strOriginalMSI;
          /// <summary>
          /// Path of the last MST applied on import; opening a new MSI sets it back to null.
          /// </summary>
          public string m_strOriginalMST;
          /// <summary>
          /// Windows Installer automation object, created from its ProgID in the constructor and
          /// used for every OpenDatabase call.
          /// </summary>
          private WindowsInstaller.Installer m_installerObj;
          /// <summary>
          /// Database the pages read from and CreateTransform compares against. An accepted MSI or
          /// MST import replaces it, and Window_Closing releases it.
          /// </summary>
          public WindowsInstaller.Database m_database;
          public Product m_product;
          public Version m_versionProduct;
          /// <summary>
          /// Public and set outside this file; any value other than DoNotUninstall adds the
          /// uninstaller lines to the batch file and extracts the tool.
          /// </summary>
          public UninstallOptions UninstallOption;
          private const string UninstallerToolName = "UninstallerTool.exe";
          /// <summary>
          /// Cache for TempDir; null until that property first resolves a folder.
          /// </summary>
          private string _tempDir;
          /// <summary>
          /// Index of the page the frame last navigated to; -1 at start, so the first real
          /// selection always navigates.
          /// </summary>
          private int m_iPrevSelectedIndex = -1;
          /// <summary>
          /// Appended after "-remove" in the batch uninstall line, but only when UninstallOption is
          /// UninstallSpecificVersions.
          /// </summary>
          public string PreviousVersionCsv = string.Empty;
          /// <summary>
          /// Captured when the window is constructed on the UI thread, so the update-check thread
          /// can post UI work back to it.
          /// </summary>
          protected Dispatcher UiThreadDispatcher = Dispatcher.CurrentDispatcher;

          /// <summary>
          /// True for both uninstall options, so WriteBatchAndShortcutFile and the extraction step
          /// check one flag instead of the enum.
          /// </summary>
          public bool ExtractUninstallerTool
          {
              get
              {
                  return UninstallOption != UninstallOptions.DoNotUninstall;
              }
          }

          public MainWindow()
          {
              InitializeComponent();

              // Creating the object late-bound from its ProgID means the constructor depends on
              // Windows Installer automation being registered on the machine.
              Type installerType = Type.GetTypeFromProgID("WindowsInstaller.Installer");
              m_installerObj = Activator.CreateInstance(installerType) as WindowsInstaller.Installer;

              // Attached once here, so every later navigation of the frame goes through the
              // handler below.
              frame.NavigationService.Navigated += NavigationService_Navigated;
          }

          void NavigationService_Navigated(object sender, NavigationEventArgs e)
          {
              // Drops the journal entry after each navigation, so the frame keeps no back history
              // and pages change only through the list box.
              frame.NavigationService.RemoveBackEntry();
          }

          /// <summary>
          /// Builds the title from the tool name, the MSI file name and the selected page title,
          /// leaving out missing parts. Example: tool "T", MSI "C:\x\setup.msi", page "Options"
          /// gives "T (setup.msi): Options"; before any MSI, only "T: Options". Bindings refresh
          /// only when OnPropertyChanged("AppTitle") is raised.
          /// </summary>
          public string AppTitle
          {
              get
              {
                  // Looking at the type of installer to create Window title
                  string strMsiDisplayName = null;
                  string strPageTitle = null;
                  if (string.IsNullOrEmpty(m_strOriginalMSI) == false)
                  {
                      strMsiDisplayName = Path.GetFileName(m_strOriginalMSI);
                  }
                  if (listBox.SelectedIndex >= 0 && listBox.SelectedIndex < listBox.Items.Count)
                  {
                      // The cast assumes every list item is a DeploymentPage, which holds because
                      // only pages are added.
                      var item = listBox.Items[listBox.SelectedIndex] as DeploymentPage;
                      strPageTitle = item.Title;
                  }
                  return ProductToolName +
                          (strMsiDisplayName != null ? " (" + strMsiDisplayName + ")" : "") +
                          (strPageTitle != null ? ": " + strPageTitle : "");
              }
          }

          /// <summary>
          /// Returns null when m_product is Unknown, that is, before any MSI has been accepted.
          /// </summary>
          public string ProductName
          {
              get
              {
                  string strResult = null;
                  switch (m_product)
                  {
                      case Product.Snagit:
                          strResult = "Snagit";
                          break;
                      case Product.Camtasia:
                          strResult = "Camtasia";
                          break;
                  }
                  return strResult;
              }
          }

          /// <summary>
          /// Resolves the working folder once and caches it. It tries, in order, the system temp
          /// path, a subfolder of roaming application data, one of local application data, and
          /// finally a folder under the current directory. The first that exists or can be created
          /// is used; the last choice is returned without being created. The folder name is fixed,
          /// so every run resolves the same path.
          /// </summary>
          public string TempDir
          {
              get
              {
                  if (_tempDir == null)
                  {
                      _tempDir = Path.Combine(Path.GetTempPath(), "TSCDT-{2AF2F2CF-E3C6-40FF-8A5D-1072AEC68715}");
                      if (!CreateUniqueTempDir(_tempDir))
                      {
                          _tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ObsaDex", "TSCDT-{2AF2F2CF-E3C6-40FF-8A5D-1072AEC68715}");
                          if (!CreateUniqueTempDir(_tempDir))
                          {
                              _tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"ObsaDex", "TSCDT-{2AF2F2CF-E3C6-40FF-8A5D-1072AEC68715}");
                              if (!CreateUniqueTempDir(_tempDir))
                              {
                                  _tempDir = Path.Combine(@".\", "TSCDT-{2AF2F2CF-E3C6-40FF-8A5D-1072AEC68715}");
                              }
                          }
                      }
                  }
                  return _tempDir;
              }
          }

          /// <summary>
          /// An existing directory counts as success; any exception from CreateDirectory is
          /// swallowed and reported as false so TempDir can try its next location.
          /// </summary>
          private static bool CreateUniqueTempDir(string path)
          {
              if (Directory.Exists(path))
              {
                  return true;
              }
              try
              {
                  Directory.CreateDirectory(path);
                  return true;
              }
              catch { }
              return false;
          }

          /// <summary>
          /// Read from the version resource of the running assembly; used as the caption of every
          /// message box and as the title prefix.
          /// </summary>
          private string ProductToolName
          {
              get
              {
                  return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
              }
          }

          /// <summary>
          /// Rebuilds the wizard after an MSI is accepted. Item 0, the welcome page, stays; every
          /// other page is created fresh, so settings entered for an earlier MSI are dropped. Pages
          /// are found by reflecting over all DeploymentPage subclasses, created through their
          /// parameterless constructors, and sorted by ascending pageOrder.
          /// </summary>
          private void ResetPages()
          {
              // Remove unnecessary pages first
              while (listBox.Items.Count >= 2)
              {
                  // Removing at index 1 until one item remains keeps the welcome page at index 0.
                  listBox.Items.RemoveAt(1);
              }
              // SelectionChanged skips index -1, so the previous index is taken from what is left.
              m_iPrevSelectedIndex = listBox.SelectedIndex;
              // Any new DeploymentPage subclass in this assembly joins the wizard automatically;
              // it needs a public parameterless constructor or CreateInstance throws.
              Assembly asm = Assembly.GetExecutingAssembly();
              var pages = new List<DeploymentPage>();
              foreach (Type type in asm.GetTypes())
              {
                  if (type.IsSubclassOf(typeof(DeploymentPage)))
                  {
                      pages.Add(Activator.CreateInstance(type) as DeploymentPage);
                  }
              }
              // List.Sort is not stable, so pages with equal pageOrder may come out in either
              // relative order.
              pages.Sort(delegate (DeploymentPage x, DeploymentPage y)
              {
                  return x.pageOrder.CompareTo(y.pageOrder);
              });
              foreach (var deploymentPage in pages)
              {
                  // Skip specific pages
                  if (deploymentPage.GetType() == typeof(Welcome) || deploymentPage.GetType() == typeof(DisableSnagitFeature))
                  {
                      // Welcome is already at index 0, so it is skipped here to avoid a second
                      // copy; the other type skipped here never enters the list at all.
                      continue;
                  }
                  if (deploymentPage.GetType() == typeof(CreateTransform))
                  {
                      var createTransformPage = deploymentPage as CreateTransform;
                      // Routes the create-transform page's button to
                      // transformPage_EventCreateTransformPushed on this window.
                      createTransformPage.EventCreateTransformPushed += transformPage_EventCreateTransformPushed;
                  }
                  else if (deploymentPage.GetType() == typeof(ImportSettings))
                  {
                      var importSettingsPage = deploymentPage as ImportSettings;
                      // The import page's MST choice goes to welcomePage_EventMSTFileSelected,
                      // which reopens the MSI with that transform.
                      importSettingsPage.EventMSTFileSelected += welcomePage_EventMSTFileSelected;
                  }
                  listBox.Items.Add(deploymentPage);
              }
          }

          /// <summary>
          /// At first only the welcome page exists; SelectFirstVisibleItem sets the selection, and
          /// that triggers navigation to it.
          /// </summary>
          private void Window_Loaded(object sender, RoutedEventArgs e)
          {
              var welcomePage = new Welcome();
              welcomePage.EventMSIFileSelected += welcomePage_EventMSIFileSelected;
              listBox.Items.Add(welcomePage);
              SelectFirstVisibleItem();

              var strDownloadLocation = Settings.Default.UpdateManifestUrl;
              if (!string.IsNullOrEmpty(strDownloadLocation))
              {
                  // New thread so the UI doesn't lock up while we peek at the update location
                  Thread checkdownload = new Thread(new ParameterizedThreadStart(CheckNewDownloadAvailable));
                  // The manifest URL is passed as the thread argument; CheckNewDownloadAvailable
                  // turns it back into a string.
                  checkdownload.Start(strDownloadLocation);
              }
          }


          /// <summary>
          /// Runs on a worker thread. It reads a manifest whose root is TSCDeploymentToolUpdate,
          /// with NewVersion and then NewDownloadLocation children in that order. Any failure while
          /// fetching or parsing leaves both values null, so nothing is shown. Example: manifest
          /// "3.2.0" against a running ProductVersion of "3.1.5" compares greater, so the window is
          /// posted; an equal or lower version shows nothing.
          /// </summary>
          private void CheckNewDownloadAvailable(object str)        // we're assuming an object string here...
          {
              Version newVersion = null;
              string strNewDownloadLocation = null;
              try
              {
                  string updateUrl = str.ToString();
                  // If using the dev server, point the update url at the dev host
                  if (ServerHelper.IsUsingDevServer())
                  {
                      // When ServerHelper reports the development server, the production host in
                      // the URL is replaced before the manifest is read.
                      updateUrl = updateUrl.Replace("www.vendor.example", "www.vendor-dev.example");
                  }

                  using (XmlTextReader reader = new XmlTextReader(updateUrl))
                  {
                      reader.XmlResolver = null;
                      reader.WhitespaceHandling = WhitespaceHandling.None;
                      reader.MoveToContent();
                      // ReadStartElement consumes the root, and each ReadElementContentAsString
                      // consumes one child; different names or a different order throw and end up
                      // in the empty catch.
                      reader.ReadStartElement("TSCDeploymentToolUpdate", "");
                      {
                          string strNewVersion = reader.ReadElementContentAsString("NewVersion", "");
                          // A malformed version string makes the Version constructor throw, which
                          // is swallowed like any other manifest error.
                          newVersion = new Version(strNewVersion);
                          strNewDownloadLocation = reader.ReadElementContentAsString("NewDownloadLocation", "");
                      }
                  }
              }
              catch { }

              if ((newVersion != null) && (strNewDownloadLocation != null))
              {
                  FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                  Version versionCurrent = new Version(versionInfo.ProductVersion);
                  if (newVersion.CompareTo(versionCurrent) > 0)
                  {
                      // WPF windows must be created on the UI thread, so the dialog is posted
                      // through the dispatcher captured at construction.
                      UiThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate (object arg)
                      {
                          ShowNewDownloadAvailableWindow(newVersion, strNewDownloadLocation);
                          return null;
                      }), null);
                  }
              }
          }

          private void ShowNewDownloadAvailableWindow(Version newVersion, string strInfoURL)
          {
              UpdateAvailableWindow updateWindow = new UpdateAvailableWindow(newVersion, strInfoURL);
              // ShowDialog is modal, so the main window stays blocked until the update notice
              // closes.
              updateWindow.ShowDialog();
          }

          private void SelectFirstVisibleItem()
          {
              SelectNextVisibleItem(typeof(DeploymentPage));
          }

          /// <summary>
          /// Scans from index 0, not from the current selection, and picks the first item whose
          /// type is t or derives from it and whose page reports Visible. Setting SelectedIndex
          /// raises SelectionChanged, and that performs the navigation. If nothing matches, the
          /// selection stays as it is.
          /// </summary>
          private void SelectNextVisibleItem(Type t)
          {
              for (int i = 0; i < listBox.Items.Count; i++)
              {
                  if ((listBox.Items[i].GetType().IsSubclassOf(t)) || (listBox.Items[i].GetType() == t))
                  {
                      if ((listBox.Items[i] as DeploymentPage).IsItemVisible == Visibility.Visible)
                      {
                          listBox.SelectedIndex = i;
                          listBox.Focus();
                          break;
                      }
                  }
              }
          }

          /// <summary>
          /// Tries to open the file for reading with no sharing. Any IOException counts as locked,
          /// including a missing file, since FileNotFoundException derives from IOException.
          /// Callers use the result only to swap in a friendlier error text.
          /// </summary>
          protected bool IsFileLocked(FileInfo file)
          {
              FileStream stream = null;

              try
              {
                  // FileShare.None fails if any other handle is open on the file.
                  stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
              }
              catch (IOException)
              {
                  //the file is unavailable because it is:
                  //still being written to
                  //or being processed by another thread
                  //or does not exist (has already been processed)
                  return true;
              }
              finally
              {
                  if (stream != null)
                      stream.Close();
              }

              //file is not locked
              return false;
          }

          /// <summary>
          /// format must contain a {0} placeholder; the counter starts at 0 and rises until no file
          /// of that name exists. Example: "{0}.mst" gives TempDir\0.mst, then 1.mst if 0.mst is
          /// taken. The name is only checked, not created, so the caller must create it.
          /// </summary>
          private string GetTempFileName(string format)
          {
              int counter = 0;
              string fileName;
              do
              {
                  fileName = Path.Combine(TempDir, String.Format(format, counter));
                  counter++;
              }
              while (File.Exists(fileName));
              return fileName;
          }

          /// <summary>
          /// Applies an imported MST to the current MSI. It does nothing unless an MSI has already
          /// been accepted. The original MSI is reopened read-only so that a transform applied
          /// earlier is discarded. The MST is copied to a new temp name and the copy is applied.
          /// Only when every step succeeds are m_database and m_strOriginalMST replaced, visible
          /// pages reloaded, and the first visible GeneralOptions page selected. Any failure shows
          /// a message and keeps the previous state.
          /// </summary>
          private void welcomePage_EventMSTFileSelected(string strFileName)
          {
              using (new WaitCursor())
              {
                  if ((m_database != null) && (string.IsNullOrEmpty(m_strOriginalMSI) == false))
                  {
                      // Open again the MSI database so that so we reset the applied transforms
                      WindowsInstaller.Database importedOriginalMSI = null;
                      try
                      {
                          importedOriginalMSI = m_installerObj.OpenDatabase(m_strOriginalMSI, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
                      }
                      catch { };
                      // The empty catch above leaves the reference null, and this check is the
                      // only place an OpenDatabase failure is detected.
                      if (importedOriginalMSI == null)
                      {
                          MessageBox.Show(this, "Failed to re-open the MSI file: '" + m_strOriginalMSI + "'", ProductToolName, MessageBoxButton.OK, MessageBoxImage.Error);
                          return;
                      }

                      try
                      {
                          string formattedTempFileName = GetTempFileName("{0}.mst");
                          File.Copy(strFileName, formattedTempFileName);
                          // The combined error flags let the transform apply even when its rows
                          // already exist or are missing in the database; other transform errors
                          // still throw into the catch below.
                          importedOriginalMSI.ApplyTransform(formattedTempFileName, MsiTransformError.msiTransformErrorAddExistingRow | MsiTransformError.msiTransformErrorDeleteNonExistingRow | MsiTransformError.msiTransformErrorUpdateNonExistingRow);
                      }
                      catch (Exception ex)
                      {
                          // Failed to apply the mst to the imported MSI
                          string strErrorMessage = ex.ToString();

                          // Check if the source mst file was locked by other process
                          if (IsFileLocked(new FileInfo(strFileName))) strErrorMessage = "The file is locked by another application";

                          MessageBox.Show(this, "Failed to open MST file: '" +
                              strFileName + "'" +
                              (strErrorMessage != null ? Environment.NewLine + Environment.NewLine + strErrorMessage : ""), ProductToolName, MessageBoxButton.OK, MessageBoxImage.Error);
                          return;
                      }
                      // A false result from DatabaseHelper.CheckSelect on the transformed database
                      // is treated as a failed transform.
                      if (DatabaseHelper.CheckSelect(importedOriginalMSI) == false)
                      {
                          MessageBox.Show(this, "Failed to apply the transform file", ProductToolName, MessageBoxButton.OK, MessageBoxImage.Error);
                          return;
                      }
                      // The new database and MST path are stored only after every check has
                      // passed.
                      m_database = importedOriginalMSI;
                      m_strOriginalMST = strFileName;

                      // Reload data of pages that are visible
                      for (int i = 0; i < listBox.Items.Count; i++)
                      {
                          DeploymentPage deploymentPage = (DeploymentPage)listBox.Items[i];
                          if (deploymentPage.IsItemVisible == Visibility.Visible)
                          {
                              // Only visible pages are reloaded; hidden pages keep whatever they
                              // loaded before.
                              deploymentPage.ReloadData();
                          }
                      }

                      // Go to next page
                      SelectNextVisibleItem(typeof(GeneralOptions));
                  }
              }
          }

          /// <summary>
          /// Validates and adopts a newly chosen MSI; both the welcome page and Window_Drop call
          /// it. The ProductName prefix chooses the product and ProductVersion sets a minimum major
          /// version. Example: a first-product package at "10.2.0" has Major 10, below 11, so it is
          /// rejected after a message. On acceptance the shared fields are set, any imported MST is
          /// forgotten, the pages are rebuilt and GeneralOptions is selected. On rejection the
          /// previously loaded MSI stays active.
          /// </summary>
          private void welcomePage_EventMSIFileSelected(string strFileName)
          {
              using (new WaitCursor())
              {
                  string strErrorMessage = null;
                  string strProductName = null;
                  WindowsInstaller.Database importedOriginalMSI = null;
                  Product productID = Product.Unknown;
                  Version versionProduct = null;
                  try
                  {
                      importedOriginalMSI = m_installerObj.OpenDatabase(strFileName, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
                  }
                  catch (Exception ex)
                  {
                      strErrorMessage = ex.ToString();
                      // The raw exception text is replaced only when the exclusive open also
                      // fails.
                      if (IsFileLocked(new FileInfo(strFileName))) strErrorMessage = "The file is locked by another application";
                  }
                  if (importedOriginalMSI == null)
                  {
                      MessageBox.Show(this, "Failed to open MSI file: '" +
                          strFileName + "'" +
                          (strErrorMessage != null ? Environment.NewLine + Environment.NewLine + strErrorMessage : ""), ProductToolName, MessageBoxButton.OK, MessageBoxImage.Error);
                  }
                  else
                  {
                      // Check for valid product
                      strProductName = DatabaseHelper.GetProperty(importedOriginalMSI, "ProductName");
                      // A missing or malformed ProductVersion leaves versionProduct null, so the
                      // package falls through to the "not supported" branch.
                      Version.TryParse(DatabaseHelper.GetProperty(importedOriginalMSI, "ProductVersion"), out versionProduct);
                      if (versionProduct != null && strProductName != null && strProductName.StartsWith("Snagit"))
                      {
                          productID = Product.Snagit;
                          if (versionProduct.Major < 11)
                          {
                              MessageBox.Show(this, "This tool only supports Snagit version 11 and later", ProductToolName);
                              // Nulling the reference is how rejection is signalled; the final
                              // check then skips adopting the database.
                              importedOriginalMSI = null;
                          }
                      }
                      else if (versionProduct != null && strProductName != null && strProductName.StartsWith("Camtasia"))
                      {
                          productID = Product.Camtasia;
                          if (versionProduct.Major < 8)
                          {
                              MessageBox.Show(this, "This tool only supports Camtasia version 8 and later", ProductToolName);
                              importedOriginalMSI = null;
                          }
                      }
                      else
                      {
                          MessageBox.Show(this, "This tool only supports Snagit (version 11 and later) or Camtasia (version 8 and later).", ProductToolName);
                          importedOriginalMSI = null;
                      }
                  }

                  // All three values must be set; this is the only point where shared state
                  // changes for a new MSI.
                  if (importedOriginalMSI != null && productID != Product.Unknown && versionProduct != null)
                  {
                      m_database = importedOriginalMSI;
                      m_strOriginalMSI = strFileName;
                      m_strOriginalMST = null; // Reset since we opened a new MSI file
                      m_product = productID;
                      m_versionProduct = versionProduct;
                      ResetPages();
                      SelectNextVisibleItem(typeof(GeneralOptions));
                  }
                  // Raised on success and on failure alike, because the MSI name in the title may
                  // have changed.
                  OnPropertyChanged("AppTitle");  // Redraw the title
              }
          }

          // Page is changed (data bindings are updated)
          private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
          {
              // Only the list box's own selection changes navigate. Re-selecting the current index
              // and clearing the selection (-1) are ignored. On cancellation the selection goes
              // back to m_iPrevSelectedIndex, and the cancelling page's GetErrorMessage text, or
              // "Internal Error" when empty, is shown.
              if (sender == listBox)
              {
                  if ((m_iPrevSelectedIndex != listBox.SelectedIndex) && (listBox.SelectedIndex != -1))
                  {
                      // Navigate returns false when the navigation is cancelled; the error text is
                      // then taken from the page still shown, which cancelled it.
                      if (!frame.Navigate(listBox.Items[listBox.SelectedIndex]))
                      {
                          // Set back the previous selected item (it will not
                          // call SelectionChanged again since the index is
                          // the same)
                          listBox.SelectedIndex = m_iPrevSelectedIndex;
                          String strErrorMessage = (frame.Content as DeploymentPage).GetErrorMessage();
                          MessageBox.Show(this, !string.IsNullOrEmpty(strErrorMessage) ? strErrorMessage : "Internal Error", ProductToolName, MessageBoxButton.OK, MessageBoxImage.Error);
                      }
                      // Update member here, else recursion bites us
                      m_iPrevSelectedIndex = listBox.SelectedIndex;
                  }
              }
              OnPropertyChanged("AppTitle");  // Redraw the window title
          }

          private bool WriteBatchAndShortcutFile(string strBatFilename, string strTargetPath, string strArguments)
          {
              bool bSuccess = true;
              try
              {
                  StreamWriter writeBatchFile = new StreamWriter(strBatFilename);
                  if (ExtractUninstallerTool)
                  {
                      // m_product is formatted as its enum member name, which is the -product
                      // value the uninstaller receives.
                      string uninstallLine = string.Format("{0} -product {1} ", UninstallerToolName, m_product);
                      if (UninstallOption == UninstallOptions.UninstallSpecificVersions)
                      {
                          uninstallLine += "-remove " + PreviousVersionCsv;
                      }

                      writeBatchFile.WriteLine(uninstallLine);
                      // Stops the batch with the uninstaller's exit code when it is non-zero, so
                      // msiexec never runs after a failed uninstall.
                      string errorCheck = "IF %ERRORLEVEL% NEQ 0 EXIT /b %ERRORLEVEL%";
                      writeBatchFile.WriteLine(errorCheck);
                  }
                  // The target is written unquoted; the MSI and MST paths are already quoted
                  // inside strArguments.
                  writeBatchFile.WriteLine(strTargetPath + " " + strArguments);
                  writeBatchFile.Close();
              }
              catch
              {
                  bSuccess = false;
              }

              return bSuccess;
          }

          /// <summary>
          /// The target is msiexec.exe for every option. Arguments always start with /I on the
          /// stored MSI path plus TRANSFORMS, and a UI switch and a reboot switch are appended.
          /// Example: NoUI and NoRestart with C:\p\a.msi and C:\p\a.mst give /I "C:\p\a.msi"
          /// TRANSFORMS="C:\p\a.mst" /quiet /norestart. FullInterface and RebootNotConfigured add
          /// nothing.
          /// </summary>
          private void GetCommandLine(UserInterfaceLevel uil, RebootOptions ro, string strMSTFile, out string strTargetPath, out string strArguments)
          {
              // Setup target path to Windows Installer if ForceRestart or PromptRestart was selected
              strTargetPath = "msiexec.exe";

              // Setup command arguments for the batch file depending on UI and Reboot options
              strArguments = string.Format(@"/I ""{0}"" TRANSFORMS=""{1}""", m_strOriginalMSI, strMSTFile);

              // UI level
              switch (uil)
              {
                  case UserInterfaceLevel.NoUI:
                      strArguments += " /quiet";
                      break;
                  case UserInterfaceLevel.BasicUIWithoutModalDialogEndAndHideCancelButton:
                      strArguments += " /passive";
                      break;
                  case UserInterfaceLevel.FullInterface:
                      break;
              }

              // Reboot options
              switch (ro)
              {
                  case RebootOptions.ForceRestart:
                      strArguments += " /forcerestart";
                      break;
                  case RebootOptions.PromptRestart:
                      strArguments += " /promptrestart";
                      break;
                  case RebootOptions.NoRestart:
                      strArguments += " /norestart";
                      break;
                  case RebootOptions.RebootNotConfigured:
                      break;
              }
          }

          /// <summary>
          /// Produces the output files when the create-transform page is pushed. Visible pages are
          /// checked in list order: first GetErrorMessage, then GetDatabaseActions. The first page
          /// that fails is selected and reported, and nothing is written. UI and reboot choices
          /// come from the first UserInterfaceOptions action; if there is none, the defaults
          /// declared above are used. Files are produced only if at least one non-optional action
          /// exists. The batch file and uninstaller are written whatever CreateTransform returns,
          /// and the final message reports the first failure in the order extraction, then
          /// transform or batch.
          /// </summary>
          private void transformPage_EventCreateTransformPushed(string strMSTFile, string strBatFile)
          {
              using (new WaitCursor())
              {
                  if (m_database != null)
                  {
                      UserInterfaceLevel uil = UserInterfaceLevel.FullInterface;
                      RebootOptions ro = RebootOptions.RebootNotConfigured;

                      List<DatabaseAction> listDatabaseActions = new List<DatabaseAction>();

                      // Query the database information from the visible pages through GetDatabaseActions
                      for (int i = 0; i < listBox.Items.Count; i++)
                      {
                          DeploymentPage deploymentPage = (DeploymentPage)listBox.Items[i];
                          if (deploymentPage.IsItemVisible == Visibility.Visible)
                          {
                              // First, check if current settings are ok for this deployment page
                              var strErrorMessage = deploymentPage.GetErrorMessage();
                              if (!string.IsNullOrEmpty(strErrorMessage))
                              {
                                  // Selecting the page navigates to it, so the user sees the page
                                  // that failed before the message.
                                  listBox.SelectedIndex = i; // select it
                                  MessageBox.Show(this, strErrorMessage, ProductToolName, MessageBoxButton.OK, MessageBoxImage.Error);
                                  return;
                              }
                              if (deploymentPage.GetDatabaseActions(m_database, ref listDatabaseActions, ref strErrorMessage) == false)
                              {
                                  listBox.SelectedIndex = i; // select it
                                  MessageBox.Show(this, (string.IsNullOrEmpty(strErrorMessage) ? "Unable to apply settings of this page" : strErrorMessage), ProductToolName, MessageBoxButton.OK, MessageBoxImage.Error);
                                  return;
                              }
                          }
                      }
                      foreach (var action in listDatabaseActions)
                      {
                          // The match is on the exact type, so an action of a type derived from
                          // UserInterfaceOptions is not picked up here.
                          if (action.GetType() == typeof(UserInterfaceOptions))
                          {
                              uil = (action as UserInterfaceOptions).userInterfaceLevel;
                              ro = (action as UserInterfaceOptions).rebootOptions;
                              break;
                          }
                      }

                      // Optional actions alone do not count as changes, so a list holding only
                      // optional actions produces no files.
                      if (listDatabaseActions.Count(action => !action.Optional) > 0) // Includes only required actions
                      {
                          // Create the mst file
                          string strErrors = "";
                          bool bSuccess = DatabaseHelper.CreateTransform(m_database, m_strOriginalMSI, strMSTFile, ref listDatabaseActions, ref strErrors);

                          // Create the batch file
                          GetCommandLine(uil, ro, strMSTFile, out string strTargetPath, out string strArguments);
                          // An empty batch path means no batch file was requested, and that counts
                          // as success.
                          bool bSuccessBat = string.IsNullOrEmpty(strBatFile) || WriteBatchAndShortcutFile(strBatFile, strTargetPath, strArguments);
                          bool extractSuccess = true;

                          // The uninstaller is extracted only when a batch file was written, since
                          // only the batch file calls it.
                          if (bSuccessBat && ExtractUninstallerTool && !string.IsNullOrEmpty(strBatFile))
                          {
                              try
                              {
                                  // The tool is placed next to the batch file, whose first line
                                  // calls it by bare name.
                                  string outputLocation = Path.GetDirectoryName(strBatFile) + "\\" + UninstallerToolName;
                                  extractSuccess = EmbeddedAssemblyHelper.ExtractToFile(UninstallerToolName, outputLocation);
                              }
                              catch
                              {
                                  extractSuccess = false;
                              }
                          }

                          if (bSuccess && bSuccessBat && extractSuccess)
                          {
                              MessageBox.Show(this, "Transform file and Batch file have been successfully generated", ProductToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                          }
                          else
                          {
                              if (!extractSuccess)
                              {
                                  MessageBox.Show(this, "Failed to extract uninstaller tool.", ProductToolName, MessageBoxButton.OK, MessageBoxImage.Error);
                              }
                              else
                              {
                                  // strErrors holds what CreateTransform reported; it stays empty
                                  // if only the batch file failed.
                                  MessageBox.Show(this, "Failed to create transform and Batch file:" + Environment.NewLine + strErrors, ProductToolName, MessageBoxButton.OK, MessageBoxImage.Error);
                              }
                          }
                      }
                      else
                      {
                          MessageBox.Show(this, "No changes found, no transform file has been generated", ProductToolName, MessageBoxButton.OK, MessageBoxImage.Warning);
                      }
                  }
              }
          }

          // INotifyPropertyChanged
          public event PropertyChangedEventHandler PropertyChanged;
          /// <summary>
          /// Copies nothing; the check and call use the field directly. This follows the usual
          /// INotifyPropertyChanged pattern, and the title binding listens for "AppTitle".
          /// </summary>
          private void OnPropertyChanged(string propertyName)
          {
              if (PropertyChanged != null)
              {
                  PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
              }
          }

          /// <summary>
          /// Only the current database is released. Reading TempDir here can create the folder if
          /// it was never used, and then it is removed at once. Delete failures, such as files
          /// still in use, are ignored.
          /// </summary>
          private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
          {
              if (m_database != null)
              {
                  Marshal.FinalReleaseComObject(m_database);
              }
              string tempDir = TempDir;
              if (Directory.Exists(tempDir))
              {
                  try
                  {
                      Directory.Delete(tempDir, true);
                  }
                  catch { }
              }
          }

          /// <summary>
          /// Only a drop of exactly one file is handled. It goes through the same validation as
          /// browsing, which rejects anything it cannot open as a supported package.
          /// </summary>
          private void Window_Drop(object sender, System.Windows.DragEventArgs e)
          {
              if (e.Data.GetDataPresent(DataFormats.FileDrop))
              {
                  var arrFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
                  if (arrFiles != null)
                  {
                      var nFiles = arrFiles.Count();
                      if (nFiles == 1)
                      {
                          welcomePage_EventMSIFileSelected(arrFiles[0]);
                      }
                  }
              }
          }

          /// <summary>
          /// The effect starts as None and is marked handled, so dropping is allowed only for
          /// exactly one file ending in .msi, compared case-insensitively. Example: "SETUP.MSI" is
          /// accepted; two files, or a single ".mst", are refused.
          /// </summary>
          private void Window_DragOver(object sender, System.Windows.DragEventArgs e)
          {
              e.Effects = DragDropEffects.None;
              e.Handled = true;
              if (e.Data.GetDataPresent(DataFormats.FileDrop))
              {
                  var arrFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
                  if (arrFiles != null)
                  {
                      var nFiles = arrFiles.Count();
                      if (nFiles == 1 &&
                          Path.GetExtension(arrFiles[0]).Equals(".msi", StringComparison.InvariantCultureIgnoreCase))
                      {
                          e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                      }
                  }
              }
          }
      }
  }
