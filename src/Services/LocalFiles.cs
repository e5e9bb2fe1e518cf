/*
 * Resolves file names to paths inside a per-app folder under LocalApplicationData. It also posts a
 * local file to the server as multipart form data. SaveAndLoad, Recorder and Remember build their
 * paths through PathOf, Download uses Folder, and SaveAndLoad and Recorder upload through Upload.
 */
using System;
using System.IO;
using System.Net.Http;

namespace IdeasApp.Services
{
    // The app's one local folder, and the upload that ISaveAndLoad and IRecorder share.
    static class LocalFiles
    {
        public static string Folder
        {
            get
            {
                // The path is recomputed and the folder created on every read, so callers never
                // find it missing. CreateDirectory is a no-op when the folder already exists.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.AppName);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string PathOf(string filename)
        {
            // Path.Combine returns filename unchanged when it is rooted, so an absolute path does
            // not end up inside the folder.
            return Path.Combine(Folder, filename);
        }

        public static void Upload(string filename, string user, string titulo)
        {
            string path = PathOf(filename);
            // A null user becomes an empty segment, which puts two slashes in a row in the URL. A
            // null titulo makes EscapeDataString throw ArgumentNullException.
            var uploadServiceBaseAddress = "http://203.0.113.41:4567/HelloApp/api/Upload/" + Uri.EscapeDataString(user ?? string.Empty) + "/" + Uri.EscapeDataString(titulo);
            // OpenRead throws when the file is missing, before any request is built.
            using (var stream = File.OpenRead(path))
            using (var httpClient = new HttpClient())
            {
                var multipartFormDataContent = new MultipartFormDataContent();
                // The form field name and the file name go out wrapped in quotes. The file name
                // sent is the full local path, not just the name.
                multipartFormDataContent.Add(new StreamContent(stream), "\"file\"", $"\"{path}\"");
                var request = new HttpRequestMessage(HttpMethod.Post, uploadServiceBaseAddress) { Content = multipartFormDataContent };
                // Send is synchronous, so the calling thread blocks until the reply arrives. A
                // non-success status throws.
                httpClient.Send(request).EnsureSuccessStatusCode();
            }
        }
    }
}
