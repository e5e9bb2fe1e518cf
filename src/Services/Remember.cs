/*
 * Stores and reads a login pair through LocalFiles, so the file sits beside the app's other files.
 * Every property read goes back to disk, and the assembly attribute registers the class with
 * DependencyService.
 */
using System.IO;
using IdeasApp.Interfaces;
using IdeasApp.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(Remember))]
namespace IdeasApp.Services
{
    // Keeps one user name and password, a line each, in a file of the app's folder.
    public class Remember : IRemember
    {
        static string CredentialsPath => LocalFiles.PathOf("credentials.txt");

        /// <summary>
        /// Each read reloads the whole file. It throws when the file is missing, and
        /// IndexOutOfRangeException when the file has no lines.
        /// </summary>
        public string UserName => File.ReadAllLines(CredentialsPath)[0];

        /// <summary>
        /// Needs a second line. A user name that contains a line break would make this return part
        /// of the name instead of the password.
        /// </summary>
        public string Password => File.ReadAllLines(CredentialsPath)[1];

        public bool DoCredentialsExist()
        {
            return File.Exists(CredentialsPath);
        }

        public void DeleteCredentials()
        {
            // File.Delete does not throw when the file is already absent.
            File.Delete(CredentialsPath);
        }

        public void SaveCredentials(string userName, string password)
        {
            // Overwrites any earlier pair.
            File.WriteAllLines(CredentialsPath, new[] { userName, password });
        }
    }
}
