/*
 * Declares writing and reading whole text files by name, and uploading one under a user and title.
 */
namespace IdeasApp.Interfaces
{
    public interface ISaveAndLoad
    {
        void SaveText(string filename, string text);
        string LoadText(string filename);
        void UploadText(string filename, string user, string titulo);
    }
}
