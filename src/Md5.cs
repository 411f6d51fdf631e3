/*
 * Reads a checksum list file, takes a version from its first non-empty line, and computes hex MD5
 * digests of local files. Md5Line holds one entry of that list: packed and unpacked checksums, a
 * file name, a year taken from that name, and the local file's current digest, computed when the
 * entry is created.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalsalix.Setup
{
    public class Md5 :ObservableObject
    {
        public static readonly string FileName = "files.md5";
        public string NewVersion { get; }
        public string FilePath { get; }
        public Md5(string filePath)
        {
            FilePath = filePath;

            string text;
            using (var sr = new StreamReader(FilePath, true))
                text = sr.ReadToEnd();

            // Remove empty lines
            var lines = Regex.Split(text, "\r\n|\r|\n").Where(x => !string.IsNullOrEmpty(x)).ToList();
            if (lines.Any() && lines.First().StartsWith(";") && System.Version.TryParse(lines.First().Substring(1), out this._version))
            {
                NewVersion = new System.Version(this._version.Major, this._version.Minor, Math.Max(this._version.Build, 0)).ToString();
                RaisePropertyChangedEvent("NewVersion");
            }
        }
        private System.Version _version;

        public static string GetMD5HashFromFile(string fileName)
        {
            // A missing file yields null rather than a digest.
            if (!File.Exists(fileName)) return null;
            
            byte[] retVal = null;
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
                    retVal = md5.ComputeHash(file);
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so a 16-byte digest becomes 32
                // characters.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }

    public class Md5Line
    {
        // xxxxxxxxxxxxxxxx *jalsalix.2014.exe
        public string UnpackedMD5 { get; }
        public string PackedMD5 { get; }
        public string FileName { get; }
        public string LocalFileName { get; }
        public int Year { get; }
        /// <summary>
        /// An asterisk in either checksum field makes this true.
        /// </summary>
        public bool DeleteLocal { get { return string.Equals(this.PackedMD5, "*") || string.Equals(this.UnpackedMD5, "*"); } }
        public string LocalMd5 { get; set; }

        public string UnpackedFilename { get; set; }

        public Md5Line(string unpackedMD5, string packedMD5, string fileName, string localFolder)
        {
            UnpackedMD5 = unpackedMD5;
            PackedMD5 = packedMD5;
            FileName = fileName;
            // Year is the last dot-separated part of the name without its extension, so
            // jalsalix.2014.exe gives 2014; a non-numeric part gives 0.
            if (int.TryParse(Path.GetFileNameWithoutExtension(FileName).Split('.').Last(), out var y)) Year = y; else Year = 0;
            LocalFileName = Path.Combine(localFolder, FileName);
            // LocalMd5 stays null when the file is absent, and ToString then reports that no local
            // file exists.
            if (File.Exists(LocalFileName))
                LocalMd5 = Setup.Md5.GetMD5HashFromFile(LocalFileName);
        }
        public override string ToString()
        {
            return $"{FileName} {Year} {(string.IsNullOrEmpty(this.LocalMd5) ?  "Nincs" : "Van") } helyi fájl";
        }
    }
}
