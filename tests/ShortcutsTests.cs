/*
 * Tests desktop shortcut creation in an isolated current folder: xUnit builds a new instance for
 * each test, so the constructor gives every test a fresh temporary folder and Dispose puts the
 * previous one back.
 */
using System;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace Jalsalix.Setup.Tests
{
    // Under Mono the common desktop folder is empty, so the shortcuts land in the current folder.
    public class ShortcutsTests : IDisposable
    {
        private readonly string previousFolder = Environment.CurrentDirectory;

        public ShortcutsTests()
        {
            Environment.CurrentDirectory = TempFolder.Create();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousFolder;
        }

        [Fact]
        public void ToDesktopWritesTheShortcutAndLeavesAnExistingOneAlone()
        {
            var link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "Jalsalix.lnk");

            // The text is read before the second call, so the final comparison shows an existing
            // link is kept rather than overwritten with the other target.
            Shortcuts.ToDesktop("Jalsalix", "Jalsalix", @"C:\Jalsalix\Jalsalix.Main.exe", @"C:\Jalsalix");
            var text = File.ReadAllText(link);
            Shortcuts.ToDesktop("Jalsalix", "Other", @"D:\Other\Other.exe", @"D:\Other");

            Assert.Contains(@"TargetPath=C:\Jalsalix\Jalsalix.Main.exe", text);
            Assert.Contains(@"WorkingDirectory=C:\Jalsalix", text);
            Assert.Equal(text, File.ReadAllText(link));
        }

        [Fact]
        public void ToDesktopWithVbsWritesTheScriptWithQuotesDoubled()
        {
            try
            {
                // Only the written script is checked; starting it throws Win32Exception off
                // Windows, which is ignored.
                Shortcuts.ToDesktopWithVbs("Jalsalix", "a \"quoted\" name", @"C:\Jalsalix\Jalsalix.Main.exe", @"C:\Jalsalix");
            }
            catch (Win32Exception)
            {
                // starting the script needs Windows
            }

            var script = File.ReadAllText("CreateLnk.vbs");
            // VBScript escapes a quote inside a string literal by doubling it.
            Assert.Contains("OMyShortcut.Description = \"a \"\"quoted\"\" name\"", script);
            Assert.Contains("OMyShortcut.TargetPath = \"C:\\Jalsalix\\Jalsalix.Main.exe\"", script);
            Assert.Contains("OMyShortcut.WorkingDirectory = \"C:\\Jalsalix\"", script);
        }
    }
}
