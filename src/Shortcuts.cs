/*
 * Creates Windows shortcut files for a target program in two ways. One uses the Windows Script
 * Host COM object to write into the all-users desktop or start menu. The other writes a VBScript
 * that builds a shortcut on the current user's desktop and launches it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Jalsalix.Setup
{
    public static class Shortcuts
    {
        public static void ToDesktop(string shortcutName, string description, string targetPath, string workingDirectory)
            => Create(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), shortcutName, description, targetPath, workingDirectory);
        public static void ToStartMenu(string shortcutName, string description, string targetPath, string workingDirectory)
            => Create(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), shortcutName, description, targetPath, workingDirectory);
        private static void Create(string menuFolderPath, string shortcutName, string description, string targetPath, string workingDirectory)
        {
            var filename = Path.Combine(menuFolderPath, shortcutName + ".lnk");
            // An existing shortcut with the same name is left as it is, so repeated calls do
            // nothing.
            if (File.Exists(filename)) return;

            var shell = new IWshRuntimeLibrary.WshShell();

            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(filename);

            shortcut.Description = description;
            shortcut.TargetPath = targetPath;
            // The icon is taken from the target file itself.
            shortcut.IconLocation = targetPath;
            shortcut.WorkingDirectory = workingDirectory;
            shortcut.Save();
        }

        public static void ToDesktopWithVbs(string shortcutName, string description, string targetPath, string workingDirectory)
        {
            // Every value passes through VbsEscape, so a quote inside it cannot end the VBScript
            // string literal early.
            string text = String.Join("\n",
                    "Dim WshShell",
                    "Set WshShell = CreateObject(\"Wscript.shell\")",
                    "Dim strDesktop",
                    "strDesktop = WshShell.SpecialFolders(\"Desktop\")",
                    "Dim oMyShortcut",
                    "Set oMyShortcut = WshShell.CreateShortcut(strDesktop + \"\\" + VbsEscape(shortcutName) + ".lnk\")",
                    "OMyShortcut.TargetPath = \"" + VbsEscape(targetPath) + "\"",
                    "OMyShortcut.IconLocation = \"" + VbsEscape(targetPath) + "\"",
                    "OMyShortcut.Description = \"" + VbsEscape(description) + "\"",
                    "OMyShortcut.WorkingDirectory = \"" + VbsEscape(workingDirectory) + "\"",
                    "oMyShortCut.Save",
                    "Set WshShell = Nothing",
                    "Set oMyShortcut = Nothing",
            "");

            // A relative name puts the script in the current working directory, and opening it
            // without append replaces any earlier copy.
            const string vbscriptfile = "CreateLnk.vbs";
            using (var streamwriter = new StreamWriter(vbscriptfile, false))
            {
                streamwriter.Write(text);
            }

            // Process.Start hands the .vbs file to the shell, which runs it with the registered
            // script host. The call does not wait for the shortcut to be created.
            Process.Start(vbscriptfile);
        }

        /// <summary>
        /// Doubles quotes as VBScript requires, so a "b" becomes a ""b"", and turns line breaks
        /// into spaces to keep each value on one script line. Null becomes empty.
        /// </summary>
        private static string VbsEscape(string value)
            => (value ?? string.Empty).Replace("\"", "\"\"").Replace("\r", " ").Replace("\n", " ");
    }
}
