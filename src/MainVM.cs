/*
 * View model of the installer window. On construction it allows only one running instance, picks
 * the release channel and loads its Md5 data, finds an existing installation and its database
 * folder, and seeds the folder properties. Changes to Zenverel and Db are handled by its own
 * PropertyChanged listener, which derives the Telepito folder, the database folder, the
 * subdatabase count and the local version, so those setters must run after the listener is
 * attached. Run stages files in the Telepito folder, runs the downloaded updater against the
 * chosen folders and waits for it, then places the updater and an optional desktop shortcut, with
 * IsIdle gating both commands meanwhile.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Jalsalix.Main.Utils;

namespace Jalsalix.Setup
{
    public class MainVM : ObservableObject
    {
        public static readonly string TitleBase = "Jalsalix telepítő";        
        public MainVM()
        {
            // GetProcessesByName includes the current process, so a count above one means another
            // instance with the same name is already running, and this one exits with code 0
            // before any state is built.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
                Environment.Exit(0);

            // Registered early so that unhandled exceptions from here on are logged and reported
            // in a message box.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            try
            {
                // TLS 1.2 is enabled for the downloads that follow; if this throws, it is only
                // logged and construction continues.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                Logger.Write(ex, "TLS 1.2 bekapcsolás sikertelen");
            }

            Version version = Assembly.GetEntryAssembly().GetName().Version;
            version = new Version(version.Major, version.Minor, version.Build);
            this.Title = string.Format("{0}  (v {1})", TitleBase, version);

            // Must be attached before Zenverel and Db are assigned below, otherwise their derived
            // folders, subdatabase count and version info would not be computed.
            PropertyChanged += MainVM_PropertyChanged;

            TestCommand = new RelayCommand(Test);
            // The first call moves TargetSet from null to program and fetches its data, including
            // NewVersion, which GetExistingVersionInfos compares against when Zenverel is set
            // further down.
            Test();
            ExistingZenverelFolder = GetExistingZenverelFolder();
            // Read from the config file of the installation found, or null when none was found.
            ExistingDbFolder = GetExistingDbFolder(ExistingZenverelFolder);

            // Db is assigned before Zenverel, and the Zenverel handler only overwrites Db when no
            // existing database folder was found, so a configured database location is kept.
            if (!string.IsNullOrEmpty(ExistingDbFolder))
                Db = ExistingDbFolder;
            Zenverel = ExistingZenverelFolder ?? @"C:\Jalsalix";
            // A desktop shortcut is preselected only for a fresh install, when no existing
            // installation folder was found.
            IsDesktop = string.IsNullOrEmpty(ExistingZenverelFolder);

            RunCommand = new RelayCommand(Run, IfCanRun);
            ExitCommand = new RelayCommand<Window>(Exit, IfIdle);

            // Set last; until then IsIdle is false, so neither command reports itself runnable
            // during construction.
            IsIdle = true;
        }

        /// <summary>
        /// Logs the exception and names the log file. When the runtime reports the process as
        /// terminating, it exits with code -1 once the message box is closed.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                Logger.Write(ex);
                MessageBox.Show("Kezeletlen hiba történt (" + ex.Message + ") További információ a " + Logger.LogFile + " fájlban",
                    TitleBase, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            if (e.IsTerminating)
                Environment.Exit(-1);
        }

        #region public
        public string Title { get; }

        /// <summary>
        /// Keeps derived state in step with the two editable folders. It runs synchronously inside
        /// each setter's RaisePropertyChangedEvent call.
        /// </summary>
        private void MainVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Zenverel")
            {
                // E.g. Zenverel C:\Jalsalix gives C:\Jalsalix\Telepito as the staging folder used
                // by Run.
                TelepitoMappa = Path.Combine(Zenverel, "Telepito");
                if (string.IsNullOrEmpty(ExistingDbFolder))
                    Db = Path.Combine(Zenverel, "db");
                // Re-reads the installed main program version under the new folder and compares it
                // with NewVersion.
                GetExistingVersionInfos(Zenverel);
            }
            if (e.PropertyName == "Db")
            {
                // Counts subdirectories only when common.db3 exists in Db. Otherwise, including
                // when the folder is missing, the count stays 0.
                SubDbNo = 0;
                if (Directory.Exists(Db) && File.Exists(Path.Combine(Db, "common.db3")))
                    SubDbNo = Directory.EnumerateDirectories(Db).Count();
            }
        }

        private int _subDbNo;
        public int SubDbNo
        {
            get { return this._subDbNo; }
            set { this._subDbNo = value; RaisePropertyChangedEvent("SubDbNo"); }
        }

        private bool _isReady;
        public bool IsReady
        {
            get { return this._isReady; }
            set { this._isReady = value; RaisePropertyChangedEvent("IsReady"); }
        }

        private bool _isRunning;
        public bool IsRunning
        {
            get { return this._isRunning; }
            // NotRunning is computed from IsRunning, so both notifications are raised together.
            set { this._isRunning = value; RaisePropertyChangedEvent("IsRunning"); RaisePropertyChangedEvent("NotRunning"); }
        }

        public bool NotRunning { get { return !IsRunning; } }

        private Cursor _cursor;
        public Cursor Cursor
        {
            get { return this._cursor; }
            set { this._cursor = value; RaisePropertyChangedEvent("Cursor"); }
        }

        private bool _isIdle;
        public bool IsIdle
        {
            get { return this._isIdle; }
            set { this._isIdle = value; RaisePropertyChangedEvent("IsIdle"); }
        }
        /// <summary>
        /// These two overloads are the CanExecute predicates, one for parameterless commands and
        /// one for RelayCommand&lt;Window&gt;.
        /// </summary>
        private bool IfIdle() { return IsIdle; }
        private bool IfIdle(Window obj) { return IsIdle; }


        public string ExistingZenverelFolder { get; private set; }

        public string ExistingDbFolder { get; }

        public string _zenverel;
        public string Zenverel
        {
            get { return this._zenverel; }
            set { this._zenverel = value; RaisePropertyChangedEvent("Zenverel"); }
        }
        private bool _isZenverelVisible;
        public bool IsZenverelVisible
        {
            get { return this._isZenverelVisible; }
            set { this._isZenverelVisible = value; RaisePropertyChangedEvent("IsZenverelVisible"); }
        }


        public string _telepitomappa;
        public string TelepitoMappa
        {
            get { return this._telepitomappa; }
            set { this._telepitomappa = value; RaisePropertyChangedEvent("TelepitoMappa"); }
        }


        public string _db;
        public string Db
        {
            get { return this._db; }
            set { this._db = value; RaisePropertyChangedEvent("Db"); }
        }
        private bool _isDbVisible;
        public bool IsDbVisible
        {
            get { return this._isDbVisible; }
            set { this._isDbVisible = value; RaisePropertyChangedEvent("IsDbVisible"); }
        }
        private bool _isStartMenu;
        public bool IsStartMenu
        {
            get { return this._isStartMenu; }
            set { this._isStartMenu = value; RaisePropertyChangedEvent("IsStartMenu"); }
        }
        private bool _isDesktop;
        public bool IsDesktop
        {
            get { return this._isDesktop; }
            set { this._isDesktop = value; RaisePropertyChangedEvent("IsDesktop"); }
        }

        private Downloader downloader;
        public Md5 Md5 { get; set; }

        public RelayCommand TestCommand { get; }
        private bool _isTest;
        public bool IsTest
        {
            get { return this._isTest; }
            set { this._isTest = value; RaisePropertyChangedEvent("IsTest"); }
        }
        /// <summary>
        /// Toggles the release channel: null or program.test becomes program, and program becomes
        /// program.test, so successive calls alternate. A new Downloader is built for the chosen
        /// channel each time.
        /// </summary>
        private void Test()
        {
            if (string.IsNullOrEmpty(TargetSet) || TargetSet == "program.test")
                TargetSet = "program";
            else
                TargetSet = "program.test";
            IsTest = TargetSet == "program.test";

            // Cleared first so that a non-null value after the Downloader is constructed can only
            // come from that construction. If it is still null, an error box is shown and
            // NewVersion keeps its previous value.
            Md5 = null;
            downloader = new Downloader(this, TargetSet);
            if (Md5 != null)
            {
                NewVersion = Md5.NewVersion;
            }
            else
            {
                MessageBox.Show("Nem sikerült letölteni a " + Setup.Md5.FileName + " fájlt", TitleBase, MessageBoxButton.OK,
                MessageBoxImage.Hand);
            }
        }

        public RelayCommand RunCommand { get; }

        private string _localVersion;
        public string LocalVersion
        {
            get { return this._localVersion; }
            // Both version flags depend on LocalVersion, so their bindings are refreshed too.
            set { this._localVersion = value; RaisePropertyChangedEvent("LocalVersion"); RaisePropertyChangedEvent("IsBackVersion"); RaisePropertyChangedEvent("IsActualVersion"); }
        }
        private string _localVersionInfo;
        public string LocalVersionInfo
        {
            get { return this._localVersionInfo; }
            set { this._localVersionInfo = value; RaisePropertyChangedEvent("LocalVersionInfo"); }
        }
        private string _newVersion;
        public string NewVersion
        {
            get { return this._newVersion; }
            set
            {
                this._newVersion = value;
                RaisePropertyChangedEvent("NewVersion");
                // CanRun and both version flags depend on NewVersion, so they are refreshed with
                // it.
                RaisePropertyChangedEvent("CanRun"); RaisePropertyChangedEvent("IsBackVersion"); RaisePropertyChangedEvent("IsActualVersion");
            }
        }

        /// <summary>
        /// True when the installed version is newer than the offered one, e.g. local 2.1.0 against
        /// new 2.0.5. False when either version is empty.
        /// </summary>
        public bool IsBackVersion { get { return (!string.IsNullOrEmpty(LocalVersion) && !string.IsNullOrEmpty(NewVersion) && new Version(LocalVersion).CompareTo(new Version(NewVersion)) > 0); } }
        /// <summary>
        /// True only when both versions are present and equal by System.Version comparison.
        /// </summary>
        public bool IsActualVersion { get { return (!string.IsNullOrEmpty(LocalVersion) && !string.IsNullOrEmpty(NewVersion) && new Version(LocalVersion).CompareTo(new Version(NewVersion)) == 0); } }
        public bool CanRun { get { return !string.IsNullOrEmpty(NewVersion); } }
        /// <summary>
        /// Run is possible only while idle and once a NewVersion is known.
        /// </summary>
        public bool IfCanRun() { return IsIdle && CanRun; }

        private string _targetSet;
        public string TargetSet
        {
            get { return this._targetSet; }
            set { this._targetSet = value; RaisePropertyChangedEvent("TargetSet"); }
        }

        private string MainExe { get; } = "Jalsalix.Main.exe";
        private const string updaterExeFn = "Jalsalix.Updater.exe";

        /// <summary>
        /// Local path of the updater downloaded by Run; null or empty means the download did not
        /// succeed.
        /// </summary>
        private string UpdaterLocalFn;

        /// <summary>
        /// Installs into Zenverel in order: prepare Telepito, stage the Md5 file and the updater
        /// there, run the updater with the chosen target, base and database folders, then remove
        /// the update folder beside Telepito. IsIdle and IsRunning are switched for the whole run
        /// and restored in finally, also after the early returns.
        /// </summary>
        private void Run()
        {
            IsIdle = false;
            IsRunning = true;
            // tovabb dolgozik, mert a DoEvents jellege miatt van meg esely arra, hogy a
            // masik felvett parancs lefutson, mielott a Run befejezodne 
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)delegate { Thread.Sleep(50); });

            try
            {
                Cursor = Cursors.Wait;

                if (downloader != null)
                {
                    // Creates the folder or deletes its top-level files. On false an error box is
                    // shown and Run ends without setting IsReady.
                    if (!FolderExists(TelepitoMappa, true))
                    {
                        MessageBox.Show("Nem sikerült létrehozni a " + TelepitoMappa + " mappát!", TitleBase, MessageBoxButton.OK,
                           MessageBoxImage.Hand);
                        return;
                    }

                    // The file at Md5.FilePath is copied into Telepito under the Md5 file name,
                    // replacing any earlier copy.
                    string newfilename = Path.Combine(TelepitoMappa, Path.GetFileName(Setup.Md5.FileName));
                    if (File.Exists(newfilename))
                        File.Delete(newfilename);
                    File.Copy(Md5.FilePath, newfilename);

                    UpdaterLocalFn = downloader.DownloadSync(updaterExeFn, TelepitoMappa);
                    if (string.IsNullOrEmpty(UpdaterLocalFn))
                    {
                        MessageBox.Show("Nem sikerült letölteni az Jalsalix.Updater-t! További információ a " + Logger.LogFile + " fájlban", TitleBase, MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        return;
                    }
                    try
                    {
                        // Run continues only after the updater process exits. Example arguments:
                        // /target program /basefolder "C:\Jalsalix" /dbfolder "C:\Jalsalix\db"
                        // /initialize /silent.
                        Process.Start(UpdaterLocalFn,
                            "/target " + TargetSet + " " +
                            "/basefolder " + Quote(Zenverel) + " " +
                            "/dbfolder " + Quote(Db) +
                            " /initialize /silent").WaitForExit();
                        // move updater to the new dir
                        var dest = Path.Combine(Zenverel, updaterExeFn);
                        // Places a copy of the updater in Zenverel, replacing an existing one; the
                        // copy in Telepito remains.
                        if (File.Exists(dest))
                            File.Delete(dest);
                        File.Copy(UpdaterLocalFn, dest);

                        // make shortcut
                        if (IsDesktop)
                            try
                            {
                                // A shortcut failure is reported and logged but does not stop the
                                // installation.
                                Shortcuts.ToDesktopWithVbs("Jalsalix", "Jalsalix", Path.Combine(Zenverel, MainExe), Zenverel);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Asztali ikon létrehozása sikertelen! További információ a " + Logger.LogFile + " fájlban", TitleBase, MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                                Logger.Write(ex);
                            }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Jalsalix.Updater indítása sikertelen! További információ a " + Logger.LogFile + " fájlban", TitleBase, MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        Logger.Write(ex);
                    }
                }
                // Also reached when starting the updater threw and was reported above, and when
                // downloader is null; only the early returns skip it.
                IsReady = true;

                string updatedir = TelepitoMappa.Replace("Telepito", "update");
                if (Directory.Exists(updatedir))
                {
                    foreach (FileInfo file in new DirectoryInfo(updatedir).GetFiles())
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(ex, file.Name + " nem törölhető.");
                        }
                    }
                    try
                    {
                        // Non-recursive delete; if subfolders or undeletable files remain, this
                        // throws and the error is only logged.
                        Directory.Delete(updatedir);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(ex, updatedir + " nem törölhető.");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Telepítés sikertelen! További információ a " + Logger.LogFile + " fájlban", TitleBase, MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                Logger.Write(ex);
            }
            finally
            {
                // Runs after early returns as well, so the commands become usable again and the
                // wait cursor is cleared.
                IsIdle = true;
                IsRunning = false;
                Cursor = Cursors.Arrow;
            }
        }

        // In quotes; backslashes before the closing quote are doubled, so they stay in the argument.
        private static string Quote(string path)
        {
            // Counts trailing backslashes and appends as many again, e.g. C:\Jalsalix\ has one and
            // becomes "C:\Jalsalix\\".
            return "\"" + path + new string('\\', path.Length - path.TrimEnd('\\').Length) + "\"";
        }

        public RelayCommand<Window> ExitCommand { get; }
        /// <summary>
        /// The window argument is not used; the whole application is shut down.
        /// </summary>
        private void Exit(Window window)
        {
            Application.Current.Shutdown();
        }

        #endregion

        #region private
        /// <summary>
        /// Looks for an existing installation folder, first under each user profile's AppData\Local
        /// and then at the root of drives C to G. Both places accept the Jalsalix name or the
        /// Zenverel name.
        /// </summary>
        private string GetExistingZenverelFolder()
        {
            string ret = null;
            try
            {
                // The first profile that holds such a folder ends the scan. That folder is taken
                // if its configured database folder has subdirectories, otherwise only if it was
                // created before a fixed cutoff date. Exceptions here are swallowed by the empty
                // catch, and ret keeps whatever it held.
                foreach (string userfolder in Directory.GetDirectories(@"C:\Users"))
                {
                    var testfolder = Path.Combine(userfolder, @"AppData\Local\Jalsalix");
                    if (!Directory.Exists(testfolder))
                        testfolder = Path.Combine(userfolder, @"AppData\Local\Zenverel");
                    if (Directory.Exists(testfolder))
                    {
                        string dbfolder = GetExistingDbFolder(testfolder);
                        if (dbfolder != null && Directory.Exists(dbfolder) && Directory.GetDirectories(dbfolder).Count() > 0)
                        {
                            ret = testfolder;
                            break;
                        }
                        else
                        {
                            if (Directory.GetCreationTime(testfolder).CompareTo(new DateTime(2019, 12, 30)) < 0)
                            {
                                ret = testfolder;
                            }
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            // Checks drives C, D, E, F and G. With no profile result, the first drive root found
            // is returned at once. Otherwise a drive root whose database folder is missing or has
            // no subfolders is renamed with a yyyyMMddHHmmss time suffix, and a failed rename is
            // only logged.
            for (char drive = 'C'; drive < 'H'; drive++)
            {
                string basefolder = drive + @":\Jalsalix";
                if (!Directory.Exists(basefolder))
                    basefolder = drive + @":\Zenverel";
                if (Directory.Exists(basefolder))
                {
                    if (string.IsNullOrEmpty(ret))
                        return basefolder;
                    string dbfolder = GetExistingDbFolder(basefolder);
                    if (dbfolder == null || !Directory.Exists(dbfolder) || Directory.GetDirectories(dbfolder).Count() == 0)
                        try
                        {
                            Directory.Move(basefolder, basefolder + "_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                        }
                        catch
                        {
                            Logger.Write(basefolder + " mappa átnevezése sikertelen.");
                        }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the dbFolder setting from Jalsalix.Main.config in the given folder. It returns
        /// null if the folder, the file or the setting is missing. The file is read with DTD
        /// processing ignored and no resolver.
        /// </summary>
        private string GetExistingDbFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return null;
            var appconfigfile = Path.Combine(folder, "Jalsalix.Main.config");
            if (!File.Exists(appconfigfile))
                return null;
            XElement xe;
            using (var reader = XmlReader.Create(appconfigfile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                xe = XElement.Load(reader, LoadOptions.None);
            // Finds an add element under the root's appSettings by its first attribute value and
            // takes its last attribute value, so attribute order matters: key first, value last.
            var dbFolder = xe.Element("appSettings")?.Elements("add")?.FirstOrDefault(x => x.FirstAttribute.Value == "dbFolder")?.LastAttribute?.Value;
            if (dbFolder == null)
                return null;
            if (!dbFolder.Contains("{baseFolder}"))
                return dbFolder;
            var baseFolder = xe.Element("appSettings")?.Elements("add")?.FirstOrDefault(x => x.FirstAttribute.Value == "baseFolder")?.LastAttribute?.Value;
            // Falls back to the folder that holds the config when no baseFolder setting is
            // present.
            if (string.IsNullOrEmpty(baseFolder))
                baseFolder = folder;
            // Both placeholder spellings resolve to a single separator. E.g. with base
            // C:\Jalsalix, both {baseFolder}\db and {baseFolder}db become C:\Jalsalix\db.
            dbFolder = dbFolder.Replace("{baseFolder}\\", baseFolder + "\\");
            dbFolder = dbFolder.Replace("{baseFolder}", baseFolder + "\\");
            return dbFolder;
        }

        /// <summary>
        /// Resets the version to empty and the info to Nincs, then reads the FileVersion of the
        /// main program in dir when that file exists.
        /// </summary>
        private void GetExistingVersionInfos(string dir)
        {
            // Rebuilt for the current TargetSet each time Zenverel changes.
            downloader = new Downloader(this, TargetSet);
            LocalVersion = string.Empty;
            LocalVersionInfo = "Nincs";
            if (!Directory.Exists(dir))
                return;
            var exefn = Path.Combine(dir, MainExe);
            if (File.Exists(exefn))
            {
                LocalVersion = FileVersionInfo.GetVersionInfo(exefn).FileVersion;
                // IsActualVersion already sees the new LocalVersion here, because it is computed
                // on every read.
                LocalVersionInfo = IsActualVersion ? "Aktuális" : string.Empty;
            }
            RaisePropertyChangedEvent("IsActualVersion");
            RaisePropertyChangedEvent("IsBackVersion");
        }

        /// <summary>
        /// Returns true when the folder exists or was created; with toClear, every top-level file
        /// must also be deleted, while subfolders are left in place. Each failure is logged and
        /// shown in an error box before returning false.
        /// </summary>
        public static bool FolderExists(string folderpath, bool toClear)
        {
            try
            {
                if (!Directory.Exists(folderpath))
                {
                    Directory.CreateDirectory(folderpath);
                }
                else if (toClear)
                {
                    foreach (FileInfo f in new DirectoryInfo(folderpath).GetFiles())
                    {
                        try
                        {
                            f.Delete();
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(ex, f.Name + " nem törölhető.");
                            MessageBox.Show("Nem sikerült kiüríteni a \"" + folderpath + "\" mappát!", TitleBase, MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(ex, "CreateDirectory(\"" + folderpath + "\" failed");
                MessageBox.Show("Nem sikerült létrehozni a \"" + folderpath + "\" mappát!", TitleBase, MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return false;
            }
        }

        #endregion
    }
}
