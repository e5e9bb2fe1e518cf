/*
 * Declares how one stored user name and password pair is kept, read, checked for and deleted.
 */
namespace IdeasApp.Interfaces
{
    public interface IRemember
    {
        bool DoCredentialsExist();
        string UserName { get; }
        string Password { get; }
        void DeleteCredentials();
        void SaveCredentials(string userName, string password);
    }
}
