/*
 * Writes to a static, append-only text log. Init chooses a file and opens it for appending, and
 * Write formats a timestamped entry with each exception's full inner chain, then flushes it at
 * once. If Init was never called, Write opens a file in the application folder first. When the
 * chosen file cannot be opened, numbered siblings are tried until one opens.
 */
using System;
using System.IO;
using System.Text;

namespace Jalsalix.Setup
{
    [System.Diagnostics.DebuggerStepThrough]
    public static class Logger
    {
        public static bool Initialized { get { return logStream != null; } }
        public static string LogFile { get; private set; }
        private static Stream logStream = null;

        public static void Init(string gLogFile)
        {
            LogFile = gLogFile;
            // An empty name falls back to log\jalsalix.updater.log under the application folder.
            if (string.IsNullOrEmpty(LogFile)) LogFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log"), "jalsalix.updater.log");
            LogFile = Path.Combine(Path.GetDirectoryName(LogFile), Path.GetFileNameWithoutExtension(LogFile) + Path.GetExtension(LogFile));
            try
            {
                string SourceLogFile = LogFile;
                // The loop ends only when a stream opens. Each IOException, such as a file locked
                // by another process, moves on to the next numbered name, always built from the
                // original name: jalsalix.updater.log, then jalsalix.updater.0.log, then
                // jalsalix.updater.1.log. Other exceptions leave the loop and reach the outer
                // catch.
                for (int i = 0; true;)
                {
                    if (!Directory.Exists(Path.GetDirectoryName(LogFile))) Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    try
                    {
                        logStream = new FileStream(LogFile, FileMode.Append, FileAccess.Write);
                        break;
                    }
                    catch (IOException)
                    {
                        LogFile = Path.Combine(Path.GetDirectoryName(SourceLogFile), Path.GetFileNameWithoutExtension(SourceLogFile) + "." + i++ + Path.GetExtension(SourceLogFile));
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public static void Dispose()
        {
            if (logStream != null)
            {
                logStream.Flush();
                logStream.Close();
            }
        }
        public static void Write(string msg)
        {
            Write((Exception[])null, msg);
        }
        public static void Write(Exception e)
        {
            Write(new Exception[] { e }, null);
        }
        public static void Write(Exception e, string msg)
        {
            Write(new Exception[] { e }, msg);
        }
        public static void Write(Exception[] e)
        {
            Write(e, null);
        }
        public static void Write(Exception[] e, string msg)
        {
            // Without a prior Init, the first write opens Jalsalix.Setup.log in the application
            // folder.
            if (!Initialized) Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jalsalix.Setup.log"));

            string exMsg = null;
            string exMsg2 = null;


            string sep = "";
            // Null entries in the array are skipped, and a null or empty array logs the message
            // alone.
            if ((e != null) && (e.Length != 0))
            {
                exMsg = "";
                exMsg2 = "";
                for (int i = 0; i < e.Length; i++)
                {
                    var item = e[i];
                    if (item != null)
                        ExtractInnerException(item, ref exMsg, ref exMsg2, ref sep);
                }
            }

            // Each entry is a dashed separator, then the timestamp, message and exception text on
            // their own lines; a null message or exception text leaves its line empty.
            var s = string.Format("---------\n{0}\n{1}\n{2}\n", DateTime.Now, msg, exMsg);
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            if (logStream != null)
            {
                logStream.Write(bytes, 0, bytes.Length);
                // Flushing after every entry keeps the file current even if Dispose is never
                // called.
                logStream.Flush();
            }
        }
        private static void ExtractInnerException(Exception e, ref string exMsg, ref string exMsg2, ref string sep)
        {
            if (e != null)
            {
                exMsg += sep + e.ToString();
                exMsg2 += sep + e.Message;
                // sep starts empty and is shared by reference across the array and each inner
                // chain. It becomes a newline after the first exception, so exceptions are
                // separated by newlines with no leading one.
                sep = "\n";
                if (e.InnerException != null)
                    ExtractInnerException(e.InnerException, ref exMsg, ref exMsg2, ref sep);
            }
        }
    }
}
