/*
 * Downloads files from a fixed base address plus a sub-folder, either blocking into a given folder
 * or in the background into the view model's install folder. Construction immediately fetches the
 * checksum list into the temp folder and, on success, hands a parsed Md5 to the view model. Each
 * synchronous download records in HasNetworkAccess whether the network was reachable. Background
 * downloads are saved as a .temp file, moved over the target on completion, and then unpacked to
 * an .exe beside it. The target and temp names are fields shared by the two async methods, so they
 * always hold the names from the most recent DownloadAsync call.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace Jalsalix.Setup
{
    public class Downloader
    {
        private MainVM mainVM;
        private string targetFileName;
        private string tempFileName;
        public string BaseUriString { get; } = @"https://www.jalsalix.example/letolt/";
        public Downloader(MainVM mainVM, string subUriString)
        {
            this.mainVM = mainVM;
            this.SubUriString = subUriString;

            // Letöltjük a md5 fájlt alapból.
            string tempPath = DownloadSync(Setup.Md5.FileName, Path.GetTempPath());

            // DownloadSync returns null on failure and also clears HasNetworkAccess, so the
            // checksum list is parsed only after a successful fetch.
            if (HasNetworkAccess && !string.IsNullOrWhiteSpace(tempPath))
                mainVM.Md5 = new Md5(tempPath);
        }
        public string SubUriString { get; }
        public string UriFolderString { get; }
        public bool HasNetworkAccess { get; private set; }
        /// <summary>
        /// The base ends in a slash, and the sub-folder and file name are joined by another slash.
        /// </summary>
        private string FileUriString(string filename) => BaseUriString + SubUriString + "/" + filename;
        public string FileDownloadPath(string filename) => Path.Combine(mainVM.TelepitoMappa, filename);
        
        /// <summary>
        /// Synchronous
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="targetFolder"></param>
        /// <returns></returns>
        public string DownloadSync(string filename, string targetFolder)
        {
            var targetFileName = Path.Combine(targetFolder, filename);
            // Removing the old copy first means a failed download leaves no stale file with the
            // target name.
            if (File.Exists(targetFileName)) File.Delete(targetFileName);
            try
            {
                using (var wc = new WebClient())
                {
                    wc.DownloadFile(FileUriString(filename), targetFileName);
                    do
                    {
                    } while (wc.IsBusy);
                }
                HasNetworkAccess = true;
            }
            catch (Exception ex)
            {
                // Any failure is logged with source and target, marks the network as unreachable
                // and yields null instead of a path.
                Logger.Write(ex, FileUriString(filename) + " => " + targetFileName);
                HasNetworkAccess = false;
                return null;
            }
            return targetFileName;
        }

        /// <summary>
        /// Asynchronous
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string DownloadAsync(string filename)
        {
            // The returned path is where the packed file will be once the transfer finishes; it
            // does not mean the file exists yet.
            targetFileName = FileDownloadPath(filename);
            try
            {
                // nincs .NET 4.5 ezért előbb temp-be mentjük aztán áthelyezzük...
                tempFileName = targetFileName + ".temp";

                using (var wc = new WebClient())
                {
                    // The completion handler reads the targetFileName and tempFileName fields set
                    // in this call.
                    wc.DownloadFileCompleted += Async_DownloadFileCompleted;
                    wc.DownloadFileAsync(new Uri(FileUriString(filename)), tempFileName);                    
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex, FileUriString(filename) + " => " + targetFileName);
                HasNetworkAccess = false;
                return null;
            }
            return targetFileName;
        }
        private void Async_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled transfer is only logged, and the target is left untouched.
            if (e.Error != null || e.Cancelled)
            {
                Logger.Write(e.Error, tempFileName + " => " + targetFileName);
                return;
            }

            // File.Move cannot overwrite, so any existing target is removed first.
            if (File.Exists(targetFileName)) File.Delete(targetFileName);
            File.Move(tempFileName, targetFileName);

            // Kicsomagoljuk a fájlokat
            var unpacker = new Unpacker(null);
            // The output keeps the target name with its extension replaced, so a.bin is unpacked
            // to a.exe. The success flag returned by UnpackFile is not checked.
            unpacker.UnpackFile(targetFileName, Path.ChangeExtension(targetFileName, "exe"));
        }
    }
}
