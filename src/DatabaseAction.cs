using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using WindowsInstaller;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Deployment_Tool
{
    /// <summary>
    /// One step that changes an installer database; Execute reports its outcome as a bool.
    /// </summary>
    public interface DatabaseAction
    {
        bool Execute(WindowsInstaller.Installer installerObj, WindowsInstaller.Database db);

        bool Optional { get; }
    }

    /// <summary>
    /// Runs one SQL statement against the working database; a null statement is skipped and still
    /// reports success.
    /// </summary>
    public class DatabaseActionSQL : DatabaseAction
    {
        protected string _sqlString;
        /// <summary>
        /// Optional marks a step whose failure the caller may tolerate.
        /// </summary>
        protected bool _optional;
        /// <summary>
        /// Values for the statement's ? markers, in order, so user text never enters the SQL.
        /// </summary>
        protected string[] _parameters;

        public DatabaseActionSQL(string str, bool optional = false, params string[] parameters)
        {
            _sqlString = str;
            _optional = optional;
            _parameters = parameters;
        }

        bool DatabaseAction.Execute(Installer installerObj, Database db)
        {
            if( _sqlString != null )
                DatabaseHelper.ExecuteSqlStatement(db, _sqlString, _parameters);
            return true;
        }

        public override string ToString()
        {
            return this.GetType().ToString() + " with " +
                    "_sqlString=\"" + ((_sqlString != null) ? _sqlString : "null") + "\"";
        }

        public bool Optional
        {
            get
            {
                return _optional;
            }
        }
    }

    /// <summary>
    /// Stores one extra file in the TscDTFile table, first making sure the custom action DLL, table
    /// and sequence rows exist.
    /// </summary>
    public class DatabaseActionAddFile : DatabaseAction
    {
        protected MainWindow.Product _product;
        protected Version _version;
        protected string _strFilename;
        protected string _strFoldername;
        protected string _strActualContentPath;
        protected string _strComponentToAttachTheCustomActionTo;
        protected bool _bIsCamtasiaAsset;
        protected bool _bDeleteFileAfterInsertion;

        public DatabaseActionAddFile(MainWindow.Product product, Version version, string strFilename, string strFoldername, string strComponentToAttachTheCustomActionTo, bool bIsCamtasiaAsset, string strActualContentPath, bool bDeleteFileAfterInsertion)
        {
            _product = product;
            _version = version;
            _strFilename = strFilename;
            _strFoldername = strFoldername;
            _strComponentToAttachTheCustomActionTo = strComponentToAttachTheCustomActionTo;
            _bIsCamtasiaAsset = bIsCamtasiaAsset;
            _strActualContentPath = strActualContentPath;
            _bDeleteFileAfterInsertion = bDeleteFileAfterInsertion;
        }

        bool DatabaseAction.Execute(Installer installerObj, Database db)
        {
            DatabaseHelper.InsertFileInCustomTable(_product, _version, installerObj, db, _strFilename, _strFoldername, _strComponentToAttachTheCustomActionTo, _bIsCamtasiaAsset, _strActualContentPath);
            // The source file is deleted only after it has been streamed into the record; delete
            // errors are ignored so a locked file does not fail the step.
            if( _bDeleteFileAfterInsertion )
            {
                try
                {
                    File.Delete(_strActualContentPath);
                }
                catch { }
            }
            return true;
        }

        public override string ToString()
        {
            return this.GetType().ToString() + " with " +
                    "_product=" + _product.ToString() + ", " +
                    "_version=" + _version.ToString() + ", " +
                    "_strFilename=\"" + ((_strFilename != null) ? _strFilename : "null") + "\", " +
                    "_strFoldername=\"" + ((_strFoldername != null) ? _strFoldername : "null") + "\", " +
                    "_strActualContentPath=\"" + ((_strActualContentPath != null) ? _strActualContentPath : "null") + "\", " +
                    "_strComponentToAttachTheCustomActionTo=\"" + ((_strComponentToAttachTheCustomActionTo != null) ? _strComponentToAttachTheCustomActionTo : "null") + "\", " +
                    "_bIsCamtasiaAsset=" + _bIsCamtasiaAsset.ToString() + ", " +
                    "_bDeleteFileAfterInsertion=" + _bDeleteFileAfterInsertion.ToString();
        }

        public bool Optional
        {
            get
            {
                return false;
            }
        }
    };

    /// <summary>
    /// Carries the chosen UI level and reboot option; executing it changes nothing in the database.
    /// </summary>
    public class UserInterfaceOptions : DatabaseAction
    {
        public UserInterfaceOptions(MainWindow.UserInterfaceLevel uil, MainWindow.RebootOptions ro)
        {
            userInterfaceLevel = uil;
            rebootOptions = ro;
        }

        bool DatabaseAction.Execute(Installer installerObj, Database db)
        {
            return true;
        }

        public MainWindow.UserInterfaceLevel userInterfaceLevel { get; private set; }
        public MainWindow.RebootOptions rebootOptions { get; private set; }

        public bool Optional
        {
            get
            {
                return true; // things are optional but we don't want a warning if any fail
            }
        }
    };

    public class DatabaseHelper
    {
        /// <summary>
        /// Fills fields from 1 upward, since record field 0 is not a parameter; ("A","B") gives
        /// fields 1 and 2.
        /// </summary>
        private static Record CreateParameterRecord(params string[] values)
        {
            // A new Installer object is created on each call so helpers do not need one passed in.
            Installer installerObj = (Installer)Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
            Record record = installerObj.CreateRecord(values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                record[i + 1] = values[i];
            }
            return record;
        }

        public static string GetProperty(Database database, string property)
        {
            string result = null;
            View view = database.OpenView("SELECT Property.Value FROM Property WHERE Property.Property = ?");
            view.Execute(CreateParameterRecord(property));
            Record record = view.Fetch();
            if (record != null)
            {
                result = record[1];
            }
            // Returns null when no row matches; only the first matching row is read.
            view.Close();

            return result;
        }

        /// <summary>
        /// Returns false rather than throwing when the query fails, such as when the Property table
        /// cannot be read.
        /// </summary>
        public static bool CheckSelect(Database database)
        {
            bool result = false;
            try
            {
                View view = database.OpenView("SELECT Property.Value FROM Property WHERE Property.Property = 'TEST'");
                view.Execute();
                view.Close();
                result = true;
            }
            catch
            {
                // eat the exception
            }

            return result;
        }

        public static string GetRegistryValue(Database database, string registry)
        {
            string result = null;
            View view = database.OpenView("SELECT Registry.Value FROM Registry WHERE Registry.Registry = ?");
            view.Execute(CreateParameterRecord(registry));
            Record record = view.Fetch();
            if (record != null)
            {
                result = record[1];
            }
            view.Close();

            return result;
        }

        public static int? GetFeatureLevel(Database database, string feature)
        {
            int? result = null;
            View view = database.OpenView("SELECT Feature.Level FROM Feature WHERE Feature.Feature = ?");
            view.Execute(CreateParameterRecord(feature));
            Record record = view.Fetch();
            if (record != null)
            {
                // IntegerData is used because Level is an integer column; the result is null when
                // the feature is absent.
                result = record.IntegerData[1];
            }
            view.Close();

            return result;
        }

        // Uses a View to see if the MSI has a component name, rather than an MSI API not supported for 64- or ARM64-bit MSI packages
        public static bool HasComponent(Database database, string strComponentName)
        {
            bool retVal = false;
            View view = database.OpenView("SELECT Component FROM Component WHERE Component = ?");
            view.Execute(CreateParameterRecord(strComponentName));
            if (view.Fetch() != null)
            {
                retVal = true;
            }
            view.Close();

            return retVal;
        }

        public static void ExecuteSqlStatement(Database database, string sql, params string[] parameters)
        {
            View dbView = database.OpenView(sql);
            dbView.Execute(parameters.Length > 0 ? CreateParameterRecord(parameters) : null);
            dbView.Close();
        }

        public static bool IsBinaryInserted(Database database, string binaryName)
        {
            var view = database.OpenView("SELECT Name FROM Binary WHERE Name = ?");
            view.Execute(CreateParameterRecord(binaryName));
            var result = view.Fetch();
            // The view is closed before the result is tested; only whether a row came back is
            // used.
            view.Close();
            return (result != null);
        }

        public static void InsertFileInCustomTable(MainWindow.Product product, Version version, Installer installerObj, Database database, string strName, string strTargetPath, string strComponentToAttachTheCustomActionTo, bool bIsCamtasiaAsset, string strActualContentPath)
        {
            // The Custom table is the secret to installing custom files. Why?
            // Our CA DLL doesn't have the files to be inserted. Through the power of Windows Installer source tree, the file
            // is stored in the database by passing the file to the Windows Installer Component as a binary object using
            // OLE automation then that file is extracted on the target machine by our CA code at each install.
            //
            // Oddities:
            // 1) In Camtasia 9+, we are starting to use the PackageFolder to install content
            // 2) Bitness (32-bit vs 64-bit): our CA DLL must support both, even though the destination folder may not exist on the installing
            //    machine. There is Wow64 redirection involved but the test machine and the developer's machine have both
            //    Example: on a 64-bit Windows installing a 32-bit Camtasia app, ProgramFiles in SHGetKnownFolderPath()
            //    is actually ProgramFilesx86 but the drive is on D: and therefore, the Custom Action SHGetKnownFolderPath doesn't
            //    exist. So it gets put in the directory we tell it: D:\Program files\ObsaDex\Camtasia 9\GreenScreen\codecs\avi_tscc.acf

            InsertCustomActionDllInBinaryTable(installerObj, database, product, version);

            Record record;
            // The asset flag is put into the SQL text because it is only ever 1 or 0; the other
            // values go through parameters.
            View view = database.OpenView("INSERT INTO TscDTFile (Filename, Folder, Component, IsCamtasiaAssetLib, Data) VALUES (?, ?, ?, " + (bIsCamtasiaAsset ? "1" : "0") + ", ?)");

            record = installerObj.CreateRecord(4);
            record[1] = strName;
            record[2] = strTargetPath;
            record[3] = strComponentToAttachTheCustomActionTo;
            // SetStream reads the file at this path into the OBJECT column, so the file must exist
            // until Execute runs.
            record.SetStream(4, strActualContentPath);
            view.Execute(record);
            view.Close();
        }

        /// <summary>
        /// Tries subfolders named 0, 1, 2 and so on under rootPath and creates the first one that
        /// does not exist, so every extraction gets a fresh empty folder.
        /// </summary>
        private static string GetTempFolderForFiles(string rootPath)
        {
            // need to create a place for all of the files to go which is empty
            int nTempfolder = 0;
            string strTempFolder = null;
            do
            {
                strTempFolder = Path.Combine(rootPath, nTempfolder.ToString());
                nTempfolder++;
            } while (Directory.Exists(strTempFolder));

            Directory.CreateDirectory(strTempFolder);

            return strTempFolder;
        }

        public static List<string> ExtractFilesFromCustomTable(Database database, string rootPath, MainWindow.Product product, string strTargetPath, string strComponentToAttachTheCustomActionTo, bool bIsCamtasiaAsset, string filepattern)
        {
            // The Custom table is the secret to installing custom files. Why?
            // Our CA DLL doesn't have the files to be inserted. Through the power of Windows Installer source tree, the file
            // is stored in the database by passing the file to the Windows Installer Component as a binary object using
            // OLE automation then that file is extracted on the target machine by our CA code at each install.
            //
            // Oddities:
            // 1) In Camtasia 9+, we are starting to use the PackageFolder to install content
            // 2) Bitness (32-bit vs 64-bit): our CA DLL must support both, even though the destination folder may not exist on the installing
            //    machine. There is Wow64 redirection involved but the test machine and the developer's machine have both
            //    Example: on a 64-bit Windows installing a 32-bit Camtasia app, ProgramFiles in SHGetKnownFolderPath()
            //    is actually ProgramFilesx86 but the drive is on D: and therefore, the Custom Action SHGetKnownFolderPath doesn't
            //    exist. So it gets put in the directory we tell it: D:\Program files\ObsaDex\Camtasia 9\GreenScreen\codecs\avi_tscc.acf

            List<string> listFiles = new List<string>();

            // need to create a place for all of the files to go which is empty
            string strTempFolder = GetTempFolderForFiles(rootPath);

            string query = "SELECT Filename, Data FROM TscDTFile WHERE Folder = ? AND Component = ? AND IsCamtasiaAssetLib = " + (bIsCamtasiaAsset ? "1" : "0");

            try
            {
                View view = database.OpenView(query);
                view.Execute(CreateParameterRecord(strTargetPath, strComponentToAttachTheCustomActionTo));

                // Rows with an empty Data stream are skipped and produce no file.
                Record record = view.Fetch();
                while (record != null)
                {
                    string strDestPath = Path.Combine(strTempFolder, record[1]);

                    if (record.get_DataSize(2) > 0)
                    {
                        string strAcfContents = record.ReadStream(2, record.get_DataSize(2), MsiReadStream.msiReadStreamDirect);
                        byte[] cBytes = new byte[record.get_DataSize(2)];
                        // The stream is read as a string and its UTF-16 chars are copied byte for
                        // byte; DataSize bytes fill the array from the start of that char buffer.
                        Buffer.BlockCopy(strAcfContents.ToCharArray(), 0, cBytes, 0, cBytes.Length);

                        string strTransformedPath = Path.Combine(strTempFolder, record[1]);
                        File.WriteAllBytes(strTransformedPath, cBytes);

                        // Now, just see if the file name matches a pattern or not since those files that are put into the folder as arguments are 
                        if (Directory.GetFiles(strTempFolder, filepattern).Count(file => string.Equals(record[1], Path.GetFileName(file), StringComparison.InvariantCultureIgnoreCase)) == 0)
                        {
                            // if no match to the pattern, just delete the file
                            File.Delete(strTransformedPath);
                        }
                        else
                        {
                            listFiles.Add(strTransformedPath);
                        }

                        // Releases the stream data held by this record before fetching the next
                        // row.
                        record.ClearData();
                    }

                    record = view.Fetch();
                }
                view.Close();
            }
            catch (System.Runtime.InteropServices.COMException) { }
            return listFiles;
        }

        public static bool HasProperty(Database database, string property)
        {
            bool retVal = false;
            View view = database.OpenView("SELECT Property.Value FROM Property WHERE Property.Property = ?");
            view.Execute(CreateParameterRecord(property));
            if (view.Fetch() != null)
            {
                retVal = true;
            }
            view.Close();

            return retVal;
        }

        public static void InsertFileInBinaryTable(Installer installerObj, Database database, string strName, string strFilePath)
        {
            View view = database.OpenView("INSERT INTO Binary (Name, Data) VALUES (?, ?)");
            Record record = installerObj.CreateRecord(2);
            record[1] = strName;
            record.SetStream(2, strFilePath);
            view.Execute(record);
            view.Close();
        }

        public static void InsertCustomActionDllInBinaryTable(Installer installerObj, Database database, MainWindow.Product product, Version version)
        {
            // Everything in this block runs only once per database: the binary name shows whether
            // the DLL, table, custom actions and sequence rows were already added.
            if (!IsBinaryInserted(database, "DeploymentToolCustomAction"))
            {
                string strTempFile = Path.GetTempFileName();

                bool bExtracted = false;
                // Camtasia 9 and later receive the 64-bit build of the custom action DLL; all
                // other cases get the default build.
                if (product == MainWindow.Product.Camtasia && version.Major >= 9)
                {
                    bExtracted = EmbeddedAssemblyHelper.ExtractToFile("DeploymentToolCustomActionX64.dll", strTempFile);
                }
                else
                {
                    bExtracted = EmbeddedAssemblyHelper.ExtractToFile("DeploymentToolCustomAction.dll", strTempFile);
                }
                
                // When extraction fails, no Binary row is added, but the table and custom action
                // rows below are still created.
                if (bExtracted)
                {
                    InsertFileInBinaryTable(installerObj, database, "DeploymentToolCustomAction", strTempFile);

                    File.Delete(strTempFile);
                }

                // The primary key is Filename plus Folder, so adding the same name to the same
                // folder twice makes the insert fail.
                ExecuteSqlStatement(database, "CREATE TABLE TscDTFile ( Filename CHAR(255) NOT NULL, Folder CHAR(255) NOT NULL, Component CHAR(255) NOT NULL, IsCamtasiaAssetLib SHORT NOT NULL, Data OBJECT NOT NULL PRIMARY KEY Filename, Folder )");

                // Type 1 runs a function from a DLL stored in the Binary table; 3073 adds the
                // deferred, no-impersonate flags, so both deferred actions run in system context
                // during the script.
                ExecuteSqlStatement(database, "INSERT INTO CustomAction (Action, Type, Source, Target) VALUES ('TSC_DT_CA_InstallFilesImm', 1, 'DeploymentToolCustomAction', 'InstallFilesImmediate')");
                ExecuteSqlStatement(database, "INSERT INTO CustomAction (Action, Type, Source, Target) VALUES ('TSC_DT_CA_InstallFilesDef', 3073, 'DeploymentToolCustomAction', 'InstallUninstallFilesDeferred')");
                ExecuteSqlStatement(database, "INSERT INTO CustomAction (Action, Type, Source, Target) VALUES ('TSC_DT_CA_UninstallFilesDef', 3073, 'DeploymentToolCustomAction', 'InstallUninstallFilesDeferred')");

                // Sequence numbers differ per product because they must fall between that
                // product's own standard actions; any other product throws after the rows above
                // were written.
                switch(product)
                {
                    case MainWindow.Product.Snagit:
                        {
                            ExecuteSqlStatement(database, "INSERT INTO InstallExecuteSequence (Action, Sequence) VALUES ('TSC_DT_CA_InstallFilesImm', 3549)");
                            ExecuteSqlStatement(database, "INSERT INTO InstallExecuteSequence (Action, Sequence) VALUES ('TSC_DT_CA_UninstallFilesDef', 3550)");
                            ExecuteSqlStatement(database, "INSERT INTO InstallExecuteSequence (Action, Sequence) VALUES ('TSC_DT_CA_InstallFilesDef', 6566)");
                            break;
                        }
                    case MainWindow.Product.Camtasia:
                        {
                            ExecuteSqlStatement(database, "INSERT INTO InstallExecuteSequence (Action, Sequence) VALUES ('TSC_DT_CA_InstallFilesImm', 1912)");
                            ExecuteSqlStatement(database, "INSERT INTO InstallExecuteSequence (Action, Sequence) VALUES ('TSC_DT_CA_UninstallFilesDef', 2039)");
                            ExecuteSqlStatement(database, "INSERT INTO InstallExecuteSequence (Action, Sequence) VALUES ('TSC_DT_CA_InstallFilesDef', 2372)");
                            break;
                        }
                    default:
                        {
                            throw new NotImplementedException();
                        }
                }
            }
        }

        public static bool CreateTransform(Database database, string strOriginalMSI, string strMSTFile, ref List<DatabaseAction> listActions, ref string strError)
        {
            string strTempMSIFile = Path.GetTempFileName();
            bool bResult = true;
            string strStep = ""; // used as a back trace
            try
            {
                Type classType = Type.GetTypeFromProgID("WindowsInstaller.Installer");
                Installer installerObj = (Installer)Activator.CreateInstance(classType);
                // Edits are made on a copy so the original package stays untouched for the
                // transform diff; an existing temp file is overwritten.
                File.Copy(strOriginalMSI, strTempMSIFile, true);

                FileAttributes fileAttr = File.GetAttributes(strTempMSIFile);
                if ((fileAttr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // Clear the read only bit
                    File.SetAttributes(strTempMSIFile, fileAttr & ~FileAttributes.ReadOnly);
                }

                Database dbTempMsi = installerObj.OpenDatabase(strTempMSIFile, MsiOpenDatabaseMode.msiOpenDatabaseModeDirect);
                // The original is opened read-only and is the base the transform is generated
                // against.
                Database dbOriginalMsi = installerObj.OpenDatabase(strOriginalMSI, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);

                if (dbTempMsi != null && dbOriginalMsi != null)
                {
                    // Actions run in list order, and later actions may rely on rows earlier ones
                    // added; strStep records the current one for the error text.
                    foreach (DatabaseAction action in listActions)
                    {
                        strStep = action.ToString();
                        action.Execute(installerObj, dbTempMsi);

                    }
                    // Commit must come before GenerateTransform, which compares the committed copy
                    // with the original.
                    dbTempMsi.Commit();

                    dbTempMsi.GenerateTransform(dbOriginalMsi, strMSTFile);
                    // No validation or error suppression flags are set, so the transform applies
                    // to any package with no checks.
                    dbTempMsi.CreateTransformSummaryInfo(database, strMSTFile, MsiTransformError.msiTransformErrorNone, MsiTransformValidation.msiTransformValidationNone);
                }
                dbOriginalMsi = null;
                dbTempMsi = null;
                installerObj = null;
            }
            catch (Exception e)
            {
                // On failure the error text lists the exception, the step that failed and every
                // planned step, numbered from 1.
                bResult = false;
                strError = "Exception caught: " + e.ToString() + Environment.NewLine + Environment.NewLine;
                strError = strError + "While executing " + strStep + Environment.NewLine + Environment.NewLine;
                strError = strError + "List of steps to execute: ";
                int index = 1;
                foreach (DatabaseAction action in listActions)
                {
                    strError = strError + Environment.NewLine + index.ToString() + ") " + action.ToString();
                    index++;
                }
            }

            // The COM database handles may still hold the temp copy open, so a background thread
            // collects garbage and retries the delete up to five times, waiting 0, 1, 2, 3 and 4
            // seconds before each try.
            Thread deleteTempFileThread = new Thread(() =>
            {
                GC.Collect();
                // delete the temp file that we were using
                for (int nAttempt = 0; nAttempt < 5; nAttempt++)
                {
                    Thread.Sleep(nAttempt * 1000);
                    try
                    {
                        File.Delete(strTempMSIFile);
                    }
                    catch
                    {
                        continue;
                    }
                    break;
                }
            });
            deleteTempFileThread.Start();

            // The result is returned without waiting for the cleanup thread.
            return bResult;
        }
    };
}
