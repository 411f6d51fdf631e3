/*
 * Tests Unpacker.UnpackFile on a file packed by the system lzma tool and on a truncated header,
 * checking the returned flag and the output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Jalsalix.Setup.Tests
{
    public class UnpackerTests
    {
        [Fact]
        public void UnpackFileRestoresAFilePackedByLzma()
        {
            var folder = TempFolder.Create();
            var original = Path.Combine(folder, "jalsalix.2014");
            var data = new byte[200000];
            new Random(7).NextBytes(data);
            // Zeroing the first half mixes a compressible run with random bytes; seed 7 keeps the
            // data repeatable.
            Array.Clear(data, 0, 100000);
            File.WriteAllBytes(original, data);
            Process.Start("lzma", "-k \"" + original + "\"").WaitForExit();
            // Turns jalsalix.2014.lzma into jalsalix.2014.exe beside it.
            var unpacked = Path.ChangeExtension(original + ".lzma", "exe");

            Assert.True(new Unpacker(null).UnpackFile(original + ".lzma", unpacked));
            Assert.Equal(data, File.ReadAllBytes(unpacked));
        }

        [Fact]
        public void UnpackFileFailsOnAShortHeaderAndLeavesNoFile()
        {
            var folder = TempFolder.Create();
            var packed = Path.Combine(folder, "short.lzma");
            var unpacked = Path.Combine(folder, "short.exe");
            // Eight bytes, fewer than the 13 of an .lzma header with five property bytes and an
            // eight-byte size.
            File.WriteAllBytes(packed, new byte[] { 0x5d, 0, 0, 0x80, 0, 1, 2, 3 });

            Assert.False(new Unpacker(null).UnpackFile(packed, unpacked));
            Assert.False(File.Exists(unpacked));
        }
    }
}
