/*
 * Shows a page of approved ideas loaded over HTTP and lets the user open one to see its details
 * and attached files. The constructor shows the list panel through VerificaLayout, and a caller
 * then invokes UserName, which fills ListaIdeas from GetIdeas. Picking a row runs OnSelection,
 * which fetches the idea's date, status and file names, downloads each file through IDownload and
 * routes it by extension to the text, photo, audio or video controls. The click handlers and
 * OnBackButtonPressed swap which StackLayout panel is open, and they share arcAdjuntos and
 * audioPath with OnSelection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

using Plugin.Connectivity;
using Xamarin.Forms;

using IdeasApp.Interfaces;

namespace IdeasApp.Opciones
{
    public partial class IdeasAprobadas : ContentPage
    {
        /// <summary>
        /// Row item for ListaIdeas, where Titulo holds the combined 'first   //   second' text that
        /// OnSelection later splits back into a title and a user.
        /// </summary>
        public class Idea
        {
            public string Titulo { get; set; }
        }
        string user;
        /// <summary>
        /// Local path of the last downloaded .mp3 or .wav file, set by OnSelection and passed to
        /// IRecorder.Reproducir when play is pressed; when an idea has several audio files, the one
        /// processed last wins.
        /// </summary>
        string audioPath;
        /// <summary>
        /// True when the selected idea has two to four files (shown as one to three attachments);
        /// ClipClick only opens the attachment panel while it is true, and returning to the list
        /// clears it.
        /// </summary>
        bool arcAdjuntos;
        public IdeasAprobadas()
        {
            // InitializeComponent has to run first because VerificaLayout reads and sets the
            // layout fields declared in XAML.
            InitializeComponent();
            // Starts with the list panel shown and every other panel collapsed; VerificaLayout is
            // async void, so the constructor does not wait for its flip animation to finish.
            VerificaLayout();
        }
        /// <summary>
        /// Loads the list and reports whether it could: true once ListaIdeas has its items and row
        /// template, false after an offline alert. The whole body runs on the UI thread because it
        /// sets control properties and shows dialogs, so a caller on another thread can await it.
        /// </summary>
        public Task<bool> UserName(String u)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                user = u;
                if (CrossConnectivity.Current.IsConnected)
                {
                    // GetIdeas returns null when the request or parsing fails; the list then has
                    // no items while this method still returns true.
                    ListaIdeas.ItemsSource = await GetIdeas();
                    ListaIdeas.IsPullToRefreshEnabled = false;
                    // Each row is a TextCell bound to Idea.Titulo and drawn in black text.
                    var dataTemplate = new DataTemplate(typeof(TextCell));
                    dataTemplate.SetBinding(TextCell.TextProperty, "Titulo");
                    dataTemplate.SetValue(TextCell.TextColorProperty, Color.Black);
                    ListaIdeas.ItemTemplate = dataTemplate;
                    return true;
                }
                else
                {
                    await DisplayAlert("Error", "Conexión a internet no disponible, verifique su conectividad con la red! ", "Ok");
                    return false;
                }
            });
        }
        /// <summary>
        /// Downloads the approved ideas and turns them into list rows. It returns null when offline
        /// (after an alert) or when the request or JSON parsing throws, so callers must handle a
        /// null result.
        /// </summary>
        async Task<ObservableCollection<Idea>> GetIdeas()
        {
            // UserName has already checked connectivity, so this branch only matters if the
            // connection drops between the two checks or if GetIdeas is reached another way.
            if (CrossConnectivity.Current.IsConnected)
            {
                ObservableCollection<Idea> IdeaList = new ObservableCollection<Idea>();
                int i = 0;

                // A new HttpClient is created on each call; any exception from the request or from
                // reading the body goes to the catch below.
                var client = new HttpClient();
                string uri = "http://203.0.113.10:4567/HelloApp/api/ideasaprobadas";
                try
                {
                    HttpResponseMessage response = await client.GetAsync(uri);
                    string content = await response.Content.ReadAsStringAsync();
                    // The body is a JSON array of string arrays. Flattening it and dropping null
                    // or empty strings gives one flat sequence that is read two entries at a time.
                    // For example, [["Idea A","u1"],["Idea B","","u2"]] flattens to Idea A, u1,
                    // Idea B, u2.
                    var titulosUsuarios = JsonSerializer.Deserialize<string[][]>(content).SelectMany(x => x).Where(x => !String.IsNullOrEmpty(x)).ToArray();
                    // Each pass takes one pair and builds one row from it; with the example above,
                    // i goes 0, 2, 4 and two rows are built.
                    while (i < titulosUsuarios.Length)
                    {
                        String element = titulosUsuarios[i];
                        i++;
                        String element2 = titulosUsuarios[i];
                        i++;
                        // The row text joins the pair with three spaces, two slashes and three
                        // spaces, e.g. 'Idea A   //   u1'. OnSelection relies on this exact
                        // separator and on the last space to recover both parts.
                        IdeaList.Add(new Idea { Titulo = element + "   //   " + element2 });
                    }

                        return IdeaList;
                    }
                    catch (Exception)
                    {
                        // Any failure here gives null rather than an empty collection, and no
                        // alert is shown.
                        return null;
                    }
            }
            else
            {
                await DisplayAlert("Error", "Conexión a internet no disponible, verifique su conectividad con la red! ", "Ok");
                return null;
            }
        }
        /// <summary>
        /// Plays the file in audioPath through the platform IRecorder and swaps the Reproducir
        /// button for Pausa. If the recorder throws, both buttons keep their state and the
        /// exception message is shown.
        /// </summary>
        async void OnReproducirClicked(object sender, EventArgs args)
        {
            try
            {
                DependencyService.Get<IRecorder>().Reproducir(audioPath);
                Reproducir.IsVisible = false;
                Pausa.IsVisible = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Fallo", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Works like OnReproducirClicked in reverse: it pauses playback and shows Reproducir
        /// again, leaving both buttons unchanged if Pausa throws.
        /// </summary>
        async void OnPauseClicked(object sender, EventArgs args)
        {
            try
            {
                DependencyService.Get<IRecorder>().Pausa();
                Pausa.IsVisible = false;
                Reproducir.IsVisible = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Fallo", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Opens the attachment panel LayoutClip, but only when the selected idea has attachments
        /// (arcAdjuntos). It first collapses the idea, list, audio, photo and video panels, then
        /// grows LayoutClip from 0 to a height of 550.
        /// </summary>
        public void ClipClick(object sender, EventArgs args)
        {
            if (arcAdjuntos)
            {
                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;
                LayoutLista.IsVisible = false;

                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;

                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;

                // The callback writes HeightRequest on every tick: with rate 20 and length 1000,
                // the height updates about every 20 ms for one second along a CubicIn curve, which
                // starts slowly and speeds up toward 550.
                var layout = this.FindByName<StackLayout>("LayoutClip");
                Action<double> callback = input => { layout.HeightRequest = input; };
                double start = 0;
                double end = 550;
                uint rate = 20;
                uint length = 1000;
                Easing easing = Easing.CubicIn;
                layout.Animate("invis", callback, start, end, rate, length, easing);

                // Animate returns without waiting for the animation, so the panel becomes visible
                // at once and keeps growing while shown.
                LayoutClip.IsVisible = true;
            }
        }
        /// <summary>
        /// Toggles the photo panel. When it is hidden, the idea, list, audio and video panels
        /// collapse and LayoutFoto grows to 350. When it is already open and neither the idea nor
        /// the list panel is showing, the attachment panels collapse and the idea panel grows back
        /// to 400, so a second tap returns to the idea view.
        /// </summary>
        public void FotoClick(object sender, EventArgs args)
        {
            if (!LayoutFoto.IsVisible)
            {
                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;
                LayoutLista.IsVisible = false;

                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;

                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;

                var layout = this.FindByName<StackLayout>("LayoutFoto");
                Action<double> callback = input => { layout.HeightRequest = input; };
                double start = 0;
                double end = 350;
                uint rate = 20;
                uint length = 1000;
                Easing easing = Easing.CubicIn;
                layout.Animate("invis", callback, start, end, rate, length, easing);

                LayoutFoto.IsVisible = true;
            }
            else if (!LayoutIdea.IsVisible && !LayoutLista.IsVisible)
            {
                LayoutLista.IsVisible = false;

                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;

                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;

                LayoutClip.IsVisible = false;
                LayoutClip.HeightRequest = 0;

                // 400 is the same height OnSelection gives LayoutIdea when it opens an idea, so
                // the idea view returns to the size it had.
                var layout = this.FindByName<StackLayout>("LayoutIdea");
                Action<double> callback = input => { layout.HeightRequest = input; };
                double start = 0;
                double end = 400;
                uint rate = 20;
                uint length = 1000;
                Easing easing = Easing.CubicIn;
                layout.Animate("invis", callback, start, end, rate, length, easing);
                LayoutIdea.IsVisible = true;
            }
        }
        /// <summary>
        /// Follows the same toggle pattern as FotoClick for the audio panel, which grows to 200.
        /// When the selected idea has an audio file, the Reproducir button and its ReproLb label
        /// are also shown so playback can start.
        /// </summary>
        public void GrabarClick(object sender, EventArgs args)
        {
            if (!LayoutAudio.IsVisible)
            {
                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;
                LayoutLista.IsVisible = false;

                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;

                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                var layout = this.FindByName<StackLayout>("LayoutAudio");
                Action<double> callback = input => { layout.HeightRequest = input; };
                double start = 0;
                double end = 200;
                uint rate = 20;
                uint length = 1000;
                Easing easing = Easing.CubicIn;
                layout.Animate("invis", callback, start, end, rate, length, easing);

                // OnSelection makes AudioBtn visible only when it finds a .mp3 or .wav file, so
                // this check keeps the play controls hidden for ideas with no audio.
                if (AudioBtn.IsVisible)
                {
                    Reproducir.IsVisible = true;
                    ReproLb.IsVisible = true;
                }

                LayoutAudio.IsVisible = true;
            }
            else if (!LayoutIdea.IsVisible && !LayoutLista.IsVisible)
            {
                LayoutLista.IsVisible = false;

                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;

                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;

                LayoutClip.IsVisible = false;
                LayoutClip.HeightRequest = 0;

                var layout = this.FindByName<StackLayout>("LayoutIdea");
                Action<double> callback = input => { layout.HeightRequest = input; };
                double start = 0;
                double end = 400;
                uint rate = 20;
                uint length = 1000;
                Easing easing = Easing.CubicIn;
                layout.Animate("invis", callback, start, end, rate, length, easing);
                LayoutIdea.IsVisible = true;
            }
        }
        /// <summary>
        /// Follows the same toggle pattern for the video panel, the tallest at 650; a second tap
        /// while it is open collapses the attachment panels and reopens the idea view at 400.
        /// </summary>
        public void VideoClick(object sender, EventArgs args)
        {
            if (!LayoutVideo.IsVisible)
            {
                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;
                LayoutLista.IsVisible = false;

                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;

                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                var layout = this.FindByName<StackLayout>("LayoutVideo");
                Action<double> callback = input => { layout.HeightRequest = input; };
                double start = 0;
                double end = 650;
                uint rate = 20;
                uint length = 1000;
                Easing easing = Easing.CubicIn;
                layout.Animate("invis", callback, start, end, rate, length, easing);

                LayoutVideo.IsVisible = true;
            }
            else if (!LayoutIdea.IsVisible && !LayoutLista.IsVisible)
            {
                LayoutLista.IsVisible = false;

                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;

                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;

                LayoutClip.IsVisible = false;
                LayoutClip.HeightRequest = 0;

                var layout = this.FindByName<StackLayout>("LayoutIdea");
                Action<double> callback = input => { layout.HeightRequest = input; };
                double start = 0;
                double end = 400;
                uint rate = 20;
                uint length = 1000;
                Easing easing = Easing.CubicIn;
                layout.Animate("invis", callback, start, end, rate, length, easing);
                LayoutIdea.IsVisible = true;
            }
        }

        /// <summary>
        /// Returns to the list panel from any other panel and clears arcAdjuntos, so ClipClick does
        /// nothing until another idea with attachments is chosen. It does nothing if the list is
        /// already showing.
        /// </summary>
        public async void ListaIdeasClick(object sender, EventArgs args)
        {
            if (!LayoutLista.IsVisible)
            {
                arcAdjuntos = false;
                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;
                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;
                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;
                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;
                LayoutClip.IsVisible = false;
                LayoutClip.HeightRequest = 0;
                LayoutLista.IsVisible = true;
                // The flip pivots on the left edge: the list starts turned 180 degrees about its Y
                // axis and rotates to 0 over 1000 ms with CubicOut. The anchor goes back to the
                // centre only after the await, so later transforms use the usual pivot.
                LayoutLista.AnchorX = 0;
                LayoutLista.RotationY = 180;
                await LayoutLista.RotateYTo(0, 1000, Easing.CubicOut);
                LayoutLista.AnchorX = 0.5;
            }
        }

        /// <summary>
        /// Handles a tap on a list row. It splits the row text into title and user, fetches the
        /// idea's details and file names, downloads each file and fills the idea panel. The list is
        /// disabled and the activity indicator runs while this work is in progress.
        /// </summary>
        async void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Clearing the selection further down raises this event again with a null item;
                // this early return ends that second call.
                if (e.SelectedItem == null)
                {
                    return;
                }
                else
                {
                    ActInd.IsRunning = true;
                    ActInd.IsVisible = true;
                    // Disabling the list stops another row from being picked while this row's
                    // downloads are still running.
                    ListaIdeas.IsEnabled = false;
                    var seleccion = e.SelectedItem as Idea;
                    String TituloString = seleccion.Titulo;
                    // The title is everything before the first separator, and the user is
                    // everything after the last space. For 'Idea A   //   u1', ideaTitulo is 'Idea
                    // A' and usuario is 'u1'.
                    String ideaTitulo = TituloString.Substring(0, TituloString.IndexOf("   //   "));
                    String usuario = TituloString.Substring(TituloString.LastIndexOf(" ") + 1);
                    ((ListView)sender).SelectedItem = null;

                    string fecha, estado;
                    List<string> archivos;
                    try
                    {
                        var client2 = new HttpClient();
                        // The title is URL-escaped so that spaces and reserved characters in it
                        // form a single path segment; usuario is inserted unchanged.
                        string uri = "http://203.0.113.10:4567/HelloApp/api/misideasdetalle/" + usuario + "/" + Uri.EscapeDataString(ideaTitulo);
                        HttpResponseMessage response2 = await client2.GetAsync(uri);
                        string content2 = await response2.Content.ReadAsStringAsync();
                        // The detail response is split on brackets, commas and quotes rather than
                        // parsed as JSON. After repeated and blank pieces are removed, the first
                        // piece left is the date and the second is the status; for example,
                        // [["F","E"]] gives fecha F and estado E.
                        var lista1 = content2.Split('[', ',', ']', '"').ToList();
                        lista1 = lista1.Distinct().Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                        fecha = lista1[0];
                        estado = lista1[1];

                        var client3 = new HttpClient();
                        string uri3 = "http://203.0.113.10:4567/HelloApp/api/misideafiles/" + usuario + "/" + Uri.EscapeDataString(ideaTitulo);
                        HttpResponseMessage response3 = await client3.GetAsync(uri3);
                        string content3 = await response3.Content.ReadAsStringAsync();
                        // The file list is a plain JSON string array. Repeated and blank names are
                        // removed, and the remaining count decides which branch below runs.
                        var lista = JsonSerializer.Deserialize<string[]>(content3);
                        archivos = lista.ToList();
                        archivos = archivos.Distinct().Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                    }
                    catch (Exception ex)
                    {
                        // Any request or parsing failure shows the message, turns the list back on
                        // and leaves the idea panel unchanged.
                        await DisplayAlert("Fallo", ex.Message, "OK");
                        ActInd.IsRunning = false;
                        ListaIdeas.IsEnabled = true;
                        return;
                    }

                    IdeaTitulolb.Text = ideaTitulo;
                    IdeaEstadolb.Text = "Estado de la Idea: " + estado;
                    IdeaFechalb.Text = "Fecha de Creación: " + fecha;

                    // Media from the previously opened idea is cleared before the new files are
                    // applied, so a media button only appears when this idea has a file of that
                    // kind.
                    CirImg.Source = null;
                    AudioBtn.IsVisible = false;
                    FotoBtn.IsVisible = false;
                    VideoBtn.IsVisible = false;
                    videoPlayer.Source = null;

                    
                    // Only one count branch runs, for one to four files, and the attachment label
                    // shows one fewer than the file count; for example, 4 files give 'Archivos
                    // Adjuntos: 3'. With zero files or more than four, no branch runs, so the idea
                    // panel is not opened and only the labels change.
                    if (archivos.Count == 4)
                    {
                        arcAdjuntos = true;
                        IdeaArchlb.Text = "Archivos Adjuntos: 3";

                        var elemt1 = archivos.ElementAt(0);
                        var elemt2 = archivos.ElementAt(1);
                        var elemt3 = archivos.ElementAt(2);
                        var elemt4 = archivos.ElementAt(3);

                        // The downloads are awaited one after another through the platform
                        // IDownload, and each returns a local path whose extension decides where
                        // that file is shown.
                        String pathfile1 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt1);
                        String pathfile2 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt2);
                        String pathfile3 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt3);
                        String pathfile4 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt4);

                        // The page switches from the list to the idea view at height 400 only
                        // after every download has finished.
                        ActInd.IsRunning = false;
                        LayoutLista.IsVisible = false;
                        LayoutIdea.IsVisible = true;
                        LayoutIdea.HeightRequest = 400;
                        ListaIdeas.IsEnabled = true;

                        // Each file is sorted by its extension: .txt text goes into Texto, image
                        // types set CirImg and show FotoBtn, .mp3 or .wav set audioPath and show
                        // AudioBtn, and video types feed videoPlayer and show VideoBtn. The
                        // comparison is case-sensitive, so '.JPG' matches none of them.
                        var archivoExtension = Path.GetExtension(pathfile1);
                        if (archivoExtension == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile1);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension == ".jpg" || archivoExtension == ".png" || archivoExtension == ".bmp" || archivoExtension == ".gif" || archivoExtension == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            CirImg.Source = pathfile1;
                        }
                        if (archivoExtension == ".mp3" || archivoExtension == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile1;
                        }
                        if (archivoExtension == ".mp4" || archivoExtension == ".3gp" || archivoExtension == ".mkv"|| archivoExtension == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile1;
                        }

                        // The second file goes through the same checks; because the checks run in
                        // order, a later file of the same kind replaces what an earlier one set.
                        var archivoExtension2 = Path.GetExtension(pathfile2);
                        if (archivoExtension2 == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile2);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension2 == ".jpg" || archivoExtension2 == ".png" || archivoExtension2 == ".bmp" || archivoExtension2 == ".gif" || archivoExtension2 == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            CirImg.Source = pathfile2;
                        }
                        if (archivoExtension2 == ".mp3" || archivoExtension2 == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile2;
                        }
                        if (archivoExtension2 == ".mp4" || archivoExtension2 == ".3gp" || archivoExtension2 == ".mkv" || archivoExtension2 == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile2;
                        }

                        var archivoExtension3 = Path.GetExtension(pathfile3);
                        if (archivoExtension3 == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile3);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension3 == ".jpg" || archivoExtension3 == ".png" || archivoExtension3 == ".bmp" || archivoExtension3 == ".gif" || archivoExtension3 == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            CirImg.Source = pathfile3;
                        }
                        if (archivoExtension3 == ".mp3" || archivoExtension3 == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile3;
                        }
                        if (archivoExtension3 == ".mp4" || archivoExtension3 == ".3gp" || archivoExtension3 == ".mkv" || archivoExtension3 == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile3;
                        }
                        
                        var archivoExtension4 = Path.GetExtension(pathfile4);
                        if (archivoExtension4 == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile4);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension4 == ".jpg" || archivoExtension4 == ".png" || archivoExtension4 == ".bmp" || archivoExtension4 == ".gif" || archivoExtension4 == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            CirImg.Source = pathfile4;
                        }
                        if (archivoExtension4 == ".mp3" || archivoExtension4 == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile4;
                        }
                        if (archivoExtension4 == ".mp4" || archivoExtension4 == ".3gp" || archivoExtension4 == ".mkv" || archivoExtension4 == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile4;
                        }
                    }
                    // With three files, the flow is the same as above, and the label shows two
                    // attachments.
                    if (archivos.Count == 3)
                    {
                        arcAdjuntos = true;
                        IdeaArchlb.Text = "Archivos Adjuntos: 2";

                        var elemt1 = archivos.ElementAt(0);
                        var elemt2 = archivos.ElementAt(1);
                        var elemt3 = archivos.ElementAt(2);
                        
                        String pathfile1 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt1);
                        String pathfile2 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt2);
                        String pathfile3 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt3);
                        
                        ActInd.IsRunning = false;
                        LayoutLista.IsVisible = false;
                        LayoutIdea.IsVisible = true;
                        LayoutIdea.HeightRequest = 400;
                        ListaIdeas.IsEnabled = true;

                        var archivoExtension = Path.GetExtension(pathfile1);
                        if (archivoExtension == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile1);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension == ".jpg" || archivoExtension == ".png" || archivoExtension == ".bmp" || archivoExtension == ".gif" || archivoExtension == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            CirImg.Source = pathfile1;
                        }
                        if (archivoExtension == ".mp3" || archivoExtension == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile1;
                        }
                        if (archivoExtension == ".mp4" || archivoExtension == ".3gp" || archivoExtension == ".mkv" || archivoExtension == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile1;
                        }

                        var archivoExtension2 = Path.GetExtension(pathfile2);
                        if (archivoExtension2 == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile2);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension2 == ".jpg" || archivoExtension2 == ".png" || archivoExtension2 == ".bmp" || archivoExtension2 == ".gif" || archivoExtension2 == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            CirImg.Source = pathfile2;
                        }
                        if (archivoExtension2 == ".mp3" || archivoExtension2 == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile2;
                        }
                        if (archivoExtension2 == ".mp4" || archivoExtension2 == ".3gp" || archivoExtension2 == ".mkv" || archivoExtension2 == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile2;
                        }

                        var archivoExtension3 = Path.GetExtension(pathfile3);
                        if (archivoExtension3 == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile3);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension3 == ".jpg" || archivoExtension3 == ".png" || archivoExtension3 == ".bmp" || archivoExtension3 == ".gif" || archivoExtension3 == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            CirImg.Source = pathfile3;
                        }
                        if (archivoExtension3 == ".mp3" || archivoExtension3 == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile3;
                        }
                        if (archivoExtension3 == ".mp4" || archivoExtension3 == ".3gp" || archivoExtension3 == ".mkv" || archivoExtension3 == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile3;
                        }
                    }
                    // With two files, the label shows one attachment; arcAdjuntos is still set, so
                    // ClipClick can open the attachment panel.
                    if (archivos.Count == 2)
                    {
                        arcAdjuntos = true;
                        IdeaArchlb.Text = "Archivos Adjuntos: 1";

                        var elemt1 = archivos.ElementAt(0);
                        var elemt2 = archivos.ElementAt(1);

                        String pathfile1 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt1);
                        String pathfile2 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt2);
                        
                        ActInd.IsRunning = false;
                        LayoutLista.IsVisible = false;
                        LayoutIdea.IsVisible = true;
                        LayoutIdea.HeightRequest = 400;
                        ListaIdeas.IsEnabled = true;

                        var archivoExtension = Path.GetExtension(pathfile1);
                        if (archivoExtension == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile1);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension == ".jpg" || archivoExtension == ".png" || archivoExtension == ".bmp" || archivoExtension == ".gif" || archivoExtension == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            CirImg.Source = pathfile1;
                        }
                        if (archivoExtension == ".mp3" || archivoExtension == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile1;
                        }
                        if (archivoExtension == ".mp4" || archivoExtension == ".3gp" || archivoExtension == ".mkv" || archivoExtension == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile1;
                        }

                        var archivoExtension2 = Path.GetExtension(pathfile2);
                        if (archivoExtension2 == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile2);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension2 == ".jpg" || archivoExtension2 == ".png" || archivoExtension2 == ".bmp" || archivoExtension2 == ".gif" || archivoExtension2 == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            CirImg.Source = pathfile2;
                        }
                        if (archivoExtension2 == ".mp3" || archivoExtension2 == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile2;
                        }
                        if (archivoExtension2 == ".mp4" || archivoExtension2 == ".3gp" || archivoExtension2 == ".mkv" || archivoExtension2 == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile2;
                        }
                    }
                    // A single file is shown as zero attachments and leaves arcAdjuntos false, so
                    // ClipClick ignores taps for this idea; the file is still downloaded and shown
                    // by its type.
                    if (archivos.Count == 1)
                    {
                        arcAdjuntos = false;
                        IdeaArchlb.Text = "Archivos Adjuntos: 0";
                        var elemt1 = archivos.ElementAt(0);
                        String pathfile1 = await DependencyService.Get<IDownload>().Download(usuario, ideaTitulo, elemt1);
                        
                        ActInd.IsRunning = false;
                        LayoutLista.IsVisible = false;
                        LayoutIdea.IsVisible = true;
                        LayoutIdea.HeightRequest = 400;
                        ListaIdeas.IsEnabled = true;

                        var archivoExtension1 = Path.GetExtension(pathfile1);
                        if (archivoExtension1 == ".txt")
                        {
                            var textfromfile = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile1);
                            Texto.Text = textfromfile;
                        }
                        if (archivoExtension1 == ".jpg" || archivoExtension1 == ".png" || archivoExtension1 == ".bmp" || archivoExtension1 == ".gif" || archivoExtension1 == ".webp")
                        {
                            FotoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            CirImg.Source = pathfile1;
                        }
                        if (archivoExtension1 == ".mp3" || archivoExtension1 == ".wav")
                        {
                            AudioBtn.IsVisible = true;
                            audioPath = pathfile1;
                        }
                        if (archivoExtension1 == ".mp4" || archivoExtension1 == ".3gp" || archivoExtension1 == ".mkv" || archivoExtension1 == ".webm")
                        {
                            VideoBtn.IsVisible = true;
                            videoPlayer.IsVisible = true;
                            videoPlayer.Source = pathfile1;
                        }
                    }
                    // Reached on every path past the try block, including file counts that match
                    // no branch, so the indicator stops and the list can be used again.
                    ActInd.IsRunning = false;
                    ListaIdeas.IsEnabled = true;
                }
            }
            else
            {
                // When offline, a tap shows an alert and the selection stays as it is.
                await DisplayAlert("Error", "Conexión a internet no disponible, verifique su conectividad con la red! ", "Ok");
            }
        }
        /// <summary>
        /// Puts the page in its starting state: the detail and attachment panels collapsed,
        /// arcAdjuntos cleared and the list flipped into view. It runs the same steps as
        /// ListaIdeasClick and does nothing if the list is already visible.
        /// </summary>
        public async void VerificaLayout()
        {
            if (!LayoutLista.IsVisible)
            {
                arcAdjuntos = false;
                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;
                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;
                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;
                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;
                LayoutClip.IsVisible = false;
                LayoutClip.HeightRequest = 0;
                LayoutLista.IsVisible = true;
                LayoutLista.AnchorX = 0;
                LayoutLista.RotationY = 180;
                await LayoutLista.RotateYTo(0, 1000, Easing.CubicOut);
                LayoutLista.AnchorX = 0.5;
            }
        }
        /// <summary>
        /// The hardware back button moves the page back one level instead of leaving it. From an
        /// attachment panel it collapses the attachment panels and regrows the idea view to 400;
        /// from the idea view it returns to the list with the flip. Returning true keeps the page
        /// open; the default handling runs only when the list is showing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!LayoutIdea.IsVisible && !LayoutLista.IsVisible)
            {
                LayoutLista.IsVisible = false;

                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;

                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;

                LayoutClip.IsVisible = false;
                LayoutClip.HeightRequest = 0;

                var layout = this.FindByName<StackLayout>("LayoutIdea");
                Action<double> callback = input => { layout.HeightRequest = input; };
                double start = 0;
                double end = 400;
                uint rate = 20;
                uint length = 1000;
                Easing easing = Easing.CubicIn;
                layout.Animate("invis", callback, start, end, rate, length, easing);
                LayoutIdea.IsVisible = true;

                return true;
            }
            else if (LayoutIdea.IsVisible)
            {
                arcAdjuntos = false;

                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;

                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;

                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;

                LayoutClip.IsVisible = false;
                LayoutClip.HeightRequest = 0;

                LayoutLista.IsVisible = true;
                LayoutLista.AnchorX = 0;
                LayoutLista.RotationY = 180;
                // The rotation is started without an await because this override returns a bool
                // synchronously.
                LayoutLista.RotateYTo(0, 1000, Easing.CubicOut);
                LayoutLista.AnchorX = 0.5;

                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
