// Stand-in for the phone's microphone and speaker, named for the phone API they replace
// (Android.Media.MediaRecorder and MediaPlayer). The recorder writes a WAV file of silence as long as
// the time recorded; the player opens the file and keeps its state, but makes no sound.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Android.Media
{
    public class MediaRecorder
    {
        const int SampleRate = 8000;
        string outputFile;
        FileStream output;
        readonly Stopwatch recorded = new Stopwatch();

        public void SetOutputFile(string path)
        {
            outputFile = path;
        }

        public void Prepare()
        {
            // Misuse throws InvalidOperationException in this stub, whereas Xamarin.Android
            // surfaces these state errors as Java.Lang.IllegalStateException.
            if (outputFile == null)
                throw new InvalidOperationException("No output file set");
            output = File.Create(outputFile);
        }

        public void Start()
        {
            if (output == null)
                throw new InvalidOperationException("Recorder not prepared");
            recorded.Restart();
        }

        public void Stop()
        {
            if (!recorded.IsRunning)
                throw new InvalidOperationException("Recorder not started");
            recorded.Stop();
            int dataLength = (int)(recorded.Elapsed.TotalSeconds * SampleRate) * 2;
            using (var writer = new BinaryWriter(output, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
                writer.Write(new byte[dataLength]);
            }
            output.Dispose();
            output = null;
        }

        public void Release()
        {
            output?.Dispose();
            output = null;
        }
    }

    public class MediaPlayer
    {
        FileStream source;
        bool prepared;

        public bool IsPlaying { get; private set; }

        public void SetDataSource(string path)
        {
            if (source != null)
                throw new InvalidOperationException("Data source already set");
            source = File.OpenRead(path);
        }

        public void Prepare()
        {
            if (source == null)
                throw new InvalidOperationException("No data source set");
            prepared = true;
        }

        public void Start()
        {
            if (!prepared)
                throw new InvalidOperationException("Player not prepared");
            IsPlaying = true;
        }

        public void Pause()
        {
            if (!prepared)
                throw new InvalidOperationException("Player not prepared");
            IsPlaying = false;
        }

        public void Reset()
        {
            IsPlaying = false;
            prepared = false;
            source?.Dispose();
            source = null;
        }
    }
}
