/*
 * Decompresses one LZMA file into another with the 7-Zip SDK decoder and reports success. The
 * input starts with 5 bytes of decoder properties and an 8-byte little-endian uncompressed size,
 * followed by the compressed data. Errors are logged, and any partly written output is deleted.
 */
using System;
using System.IO;

namespace Jalsalix.Setup
{
    public class Unpacker
    {
        private readonly MainVM mainVM;

        public Unpacker(MainVM mainVM)
        {
            this.mainVM = mainVM;
        }
        public bool UnpackFile(string packedFileName, string unpackedFileName)
        {
            try
            {
                using (Stream inStream = new FileStream(packedFileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] properties = new byte[5];
                    // A file shorter than the properties header returns false before any output
                    // file is created.
                    if (inStream.Read(properties, 0, properties.Length) != properties.Length) return false;

                    using (Stream outStream = new FileStream(unpackedFileName, FileMode.Create, FileAccess.Write))
                    {
                        SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();
                        decoder.SetDecoderProperties(properties);

                        long outSize = 0;
                        for (var i = 0; i < 8; i++)
                        {
                            var v = inStream.ReadByte();
                            if (v < 0)
                                throw new Exception("Can't Read 1");
                            // Bytes are read least significant first: 0x10 followed by seven zero
                            // bytes gives 16.
                            outSize |= ((long)v) << (8 * i);
                        }
                        // Every byte after the 13-byte header is treated as compressed input.
                        long compressedSize = inStream.Length - inStream.Position;
                        decoder.Code(inStream, outStream, compressedSize, outSize, null);
                        outStream.Flush();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                try
                {
                    // Cleanup failures are swallowed so that the method still returns false.
                    if (File.Exists(unpackedFileName)) File.Delete(unpackedFileName);
                }
                catch { }
            }
            return false;
        }
    }
}
