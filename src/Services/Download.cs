/*
 * Fetches one file from the idea server over HTTP and writes it into the app's local folder,
 * returning the full path. The assembly attribute registers it with DependencyService.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using IdeasApp.Interfaces;
using IdeasApp.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(Download))]
namespace IdeasApp.Services
{
    // Saves a file of an idea under <user>/<titulo>/<archivo> in the app's folder.
    public class Download : IDownload
    {
        async Task<string> IDownload.Download(string user, string titulo, string archivo)
        {
            // Each segment is escaped, so a slash or space inside a user, title or file name stays
            // within its own segment and adds no path level.
            var url = "http://203.0.113.41:4567/HelloApp/api/download/" + Uri.EscapeDataString(user) + "/" + Uri.EscapeDataString(titulo) + "/" + Uri.EscapeDataString(archivo);
            using (var httpClient = new HttpClient())
            {
                var response = await httpClient.GetAsync(url);
                // A non-success status throws HttpRequestException before any folder or file is
                // touched.
                response.EnsureSuccessStatusCode();
                var bytes = await response.Content.ReadAsByteArrayAsync();
                // CreateDirectory makes the user and title folders when they are missing and does
                // nothing when they exist. FullName gives the absolute path.
                string folder = Directory.CreateDirectory(Path.Combine(LocalFiles.Folder, user, titulo)).FullName;
                string path = Path.Combine(folder, archivo);
                // Replaces any earlier copy of the same file.
                File.WriteAllBytes(path, bytes);
                return path;
            }
        }
    }
}
