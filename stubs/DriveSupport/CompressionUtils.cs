// Stand-in for the maker's drive-communication library (not available): its compression helper,
// handing on to System.IO.Compression (GZip).
using System.IO;
using System.IO.Compression;

namespace DriveSupport
{
    public static class CompressionUtils
    {
        public static byte[] Compress(byte[] data)
        {
            var output = new MemoryStream();
            using (var zip = new GZipStream(output, CompressionMode.Compress))
            {
                zip.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        /// <summary>Reads the whole compressed stream, closes it and returns the plain bytes as a stream.</summary>
        public static Stream Decompress(Stream compressed)
        {
            var output = new MemoryStream();
            using (var zip = new GZipStream(compressed, CompressionMode.Decompress))
            {
                zip.CopyTo(output);
            }
            output.Position = 0;
            return output;
        }
    }
}
