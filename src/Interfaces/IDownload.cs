/*
 * Declares fetching one file of an idea by user, title and file name, giving its local path.
 */
using System.Threading.Tasks;

namespace IdeasApp.Interfaces
{
    public interface IDownload
    {
        Task<string> Download(string user, string titulo, string archivo);
    }
}
