// Stand-in for the LZMA SDK's SevenZip.Compression.LZMA.Decoder, which no registry here serves:
// only the members that Unpacker calls, handing the decoding on to SharpCompress's LzmaStream.
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    public class Decoder
    {
        private byte[] properties;

        public void SetDecoderProperties(byte[] properties)
        {
            this.properties = properties;
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, object progress)
        {
            new LzmaStream(properties, inStream, inSize, outSize).CopyTo(outStream);
        }
    }
}
