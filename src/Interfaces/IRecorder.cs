/*
 * Declares recording audio to a file, stopping it, playing and pausing a file, and uploading one
 * under a user and title.
 */
namespace IdeasApp.Interfaces
{
    public interface IRecorder
    {
        string Grabar(string filename);
        void Parar();
        void Reproducir(string path);
        void Pausa();
        void SubirArchivo(string filename, string user, string titulo);
    }
}
