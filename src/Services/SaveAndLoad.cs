/*
 * Reads and writes whole text files by name in the app's local folder, and sends one to the server
 * through the shared LocalFiles upload. The assembly attribute registers it with
 * DependencyService.
 */
using System.IO;
using IdeasApp.Interfaces;
using IdeasApp.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(SaveAndLoad))]
namespace IdeasApp.Services
{
    public class SaveAndLoad : ISaveAndLoad
    {
        public void SaveText(string filename, string text)
        {
            // Replaces the whole file, creating it when needed.
            File.WriteAllText(LocalFiles.PathOf(filename), text);
        }

        public string LoadText(string filename)
        {
            // Throws FileNotFoundException when nothing was saved under that name.
            return File.ReadAllText(LocalFiles.PathOf(filename));
        }

        public void UploadText(string filename, string user, string titulo)
        {
            LocalFiles.Upload(filename, user, titulo);
        }
    }
}
