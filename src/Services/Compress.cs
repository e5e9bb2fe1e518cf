/*
 * Gzip-compresses a byte array in memory. The assembly Dependency attribute registers it so that
 * Xamarin.Forms' DependencyService can supply it as ICompress.
 */
using System.IO;
using System.IO.Compression;
using IdeasApp.Interfaces;
using IdeasApp.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(Compress))]
namespace IdeasApp.Services
{
    public class Compress : ICompress
    {
        byte[] ICompress.Compress(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
                    gzip.Write(data, 0, data.Length);
                // The GZipStream has to be disposed first, because disposing flushes the last
                // compressed block and the gzip footer into output. ToArray still works after the
                // GZipStream has closed output.
                return output.ToArray();
            }
        }
    }
}
