/*
 * Wraps Android's MediaRecorder and MediaPlayer. The recording lives in recorder from Grabar until
 * Parar. One MediaPlayer is created on first playback and reused, and playerPath records which
 * file it currently holds prepared.
 */
using Android.Media;
using IdeasApp.Interfaces;
using IdeasApp.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(Recorder))]
namespace IdeasApp.Services
{
    // Records from the microphone into the app's folder and plays a file back.
    public class Recorder : IRecorder
    {
        MediaRecorder recorder;
        MediaPlayer player;
        string playerPath;

        public string Grabar(string filename)
        {
            string path = LocalFiles.PathOf(filename);
            recorder = new MediaRecorder();
            recorder.SetOutputFile(path);
            recorder.Prepare();
            recorder.Start();
            return path;
        }

        public void Parar()
        {
            // Parar needs a Grabar before it. Without a recording, recorder is null and this
            // throws NullReferenceException.
            recorder.Stop();
            recorder.Release();
            recorder = null;
        }

        public void Reproducir(string path)
        {
            if (player == null)
                player = new MediaPlayer();
            // The player is reloaded when the path changes or while it is playing. If it is paused
            // on the same file, the reload is skipped and Start resumes where it stopped. For
            // example, Reproducir(a), Pausa(), Reproducir(a) resumes a. Calling Reproducir(a)
            // while a plays restarts a from the beginning.
            if (path != playerPath || player.IsPlaying)
            {
                player.Reset();
                // playerPath is cleared before loading. If SetDataSource or Prepare throws, the
                // next call then reloads instead of starting an unprepared player.
                playerPath = null;
                player.SetDataSource(path);
                player.Prepare();
                playerPath = path;
            }
            player.Start();
        }

        public void Pausa()
        {
            // Does nothing before the first Reproducir has created a player.
            player?.Pause();
        }

        public void SubirArchivo(string filename, string user, string titulo)
        {
            LocalFiles.Upload(filename, user, titulo);
        }
    }
}
