/*
 * Asserts how Md5 reads a version line from an .md5 listing and how Md5Line takes a year, a delete
 * mark and the local file's hash.
 */
using System.IO;
using Xunit;

namespace Jalsalix.Setup.Tests
{
    public class Md5Tests
    {
        [Fact]
        public void NewVersionIsReadFromTheFirstLineOnly()
        {
            var folder = TempFolder.Create();
            var withVersion = Path.Combine(folder, "with.md5");
            File.WriteAllText(withVersion, "\r\n;1.2.3.4\r\nabc def *jalsalix.exe\r\n");
            var without = Path.Combine(folder, "without.md5");
            File.WriteAllText(without, "abc def *jalsalix.exe\n;1.2.3.4\n");
            var twoParts = Path.Combine(folder, "two.md5");
            File.WriteAllText(twoParts, ";1.2\nabc def *jalsalix.exe\n");

            Assert.Equal("1.2.3", new Md5(withVersion).NewVersion);
            Assert.Null(new Md5(without).NewVersion);
            Assert.Equal("1.2.0", new Md5(twoParts).NewVersion);
        }

        [Fact]
        public void Md5LineReadsYearDeleteMarkAndLocalHash()
        {
            var folder = TempFolder.Create();
            File.WriteAllText(Path.Combine(folder, "jalsalix.2014.exe"), "abc");

            var local = new Md5Line("u", "p", "jalsalix.2014.exe", folder);
            Assert.Equal(2014, local.Year);
            Assert.False(local.DeleteLocal);
            // The well-known MD5 of the three bytes abc written above.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", local.LocalMd5);

            // A '*' in either of the first two arguments sets DeleteLocal; with no local file the
            // year is 0 and both hash reads give null.
            var missing = new Md5Line("*", "p", "jalsalix.exe", folder);
            Assert.Equal(0, missing.Year);
            Assert.True(missing.DeleteLocal);
            Assert.Null(missing.LocalMd5);
            Assert.True(new Md5Line("u", "*", "jalsalix.exe", folder).DeleteLocal);
            Assert.Null(Md5.GetMD5HashFromFile(Path.Combine(folder, "jalsalix.exe")));
        }
    }
}
