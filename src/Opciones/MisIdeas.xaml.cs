/*
 * Shows a user's list of ideas fetched over HTTP and, when one is tapped, its date, state and
 * attached files, downloaded through platform services and routed by file extension to text,
 * image, audio or video views. The user name must arrive through UserName first, because every
 * request URL is built from it. Panels are shown and hidden by setting IsVisible and
 * HeightRequest, and opened with a height animation from 0. The list panel, the idea panel and the
 * attachment panels act as mutually exclusive views. The back button walks from an attachment
 * panel to the idea panel, then to the list, then to the default page behavior.
 */
using IdeasApp.Interfaces;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Connectivity;
using Rox;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IdeasApp.Opciones
{
    public partial class MisIdeas : ContentPage
    {
        /// <summary>
        /// Set only by UserName and appended to every request URL; until then it is null, which
        /// string concatenation turns into an empty segment.
        /// </summary>
        private string user;
        /// <summary>
        /// Local path of the last .mp3 or .wav attachment processed in OnSelection; it is handed to
        /// the recorder service for playback.
        /// </summary>
        private String audioPath;
        /// <summary>
        /// True only after OnSelection loads an idea whose file list has 2 to 4 entries; ClipClick
        /// does nothing while it is false, and returning to the list clears it.
        /// </summary>
        private bool arcAdjuntos;

        public MisIdeas()
        {                  
            InitializeComponent();
            // VerificaLayout is async void, so the constructor returns while the list flip
            // animation is still running.
            VerificaLayout();
           
        }

        /// <summary>
        /// Completes with true when the list was loaded and false when the device is offline. The
        /// whole body is marshalled to the main thread because it assigns the ListView's source and
        /// template.
        /// </summary>
        public Task<bool> UserName(String u)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                // Stored before GetIdeas runs, because GetIdeas builds its URL from this field.
                user = u;
                if (CrossConnectivity.Current.IsConnected)
                {
                    // GetIdeas returns null on any request or parse failure, so the list is then
                    // left with no source and shows no rows.
                    ListaIdeas.ItemsSource = await GetIdeas();
                    ListaIdeas.IsPullToRefreshEnabled = false;

                    // Each row is a TextCell bound to the Idea.Titulo property and drawn in black.
                    DataTemplate listTemplate = new DataTemplate(typeof(TextCell));
                    listTemplate.SetBinding(TextCell.TextProperty, "Titulo");
                    listTemplate.SetValue(TextCell.TextColorProperty, Color.Black);
                    ListaIdeas.ItemTemplate = listTemplate;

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
        /// Requests the user's idea titles as a JSON string array and wraps each one in an Idea.
        /// Any exception, whether network or JSON, yields null, and an offline device shows an
        /// alert and also yields null.
        /// </summary>
        private async Task <ObservableCollection<Idea>> GetIdeas()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                ObservableCollection<Idea> IdeaList = new ObservableCollection<Idea>();
                int i = 0;

                HttpClient httpClient = new HttpClient();
                var url = "http://203.0.113.41:4567/HelloApp/api/misideas/" + user;
                try
                {
                    var response = await httpClient.GetAsync(url);
                    String content_Response = await response.Content.ReadAsStringAsync();

                    // Drops null entries, empty strings and any entry whose trimmed text is the
                    // word null; for example ["A", null, " null ", "A", "B"] keeps "A", "A", "B"
                    // here.
                    System.Collections.Generic.List<string> list = JsonSerializer.Deserialize<string[]>(content_Response).
                                                                    Where(x => !string.IsNullOrEmpty(x) && !x.Trim().Equals("null")).ToList();

                    // Removes whitespace-only entries and duplicates, keeping the first
                    // occurrence, so the example above becomes "A", "B" in server order.
                    list = list.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();

                    while (i < list.Count)
                    {
                        IdeaList.Add(new Idea { Titulo = list[i] });
                        i++;
                    }
                    return IdeaList;
                }
                catch (Exception)
                {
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
        /// async void because it is an event handler; any exception from the recorder service is
        /// shown in an alert instead of escaping.
        /// </summary>
        async void OnReproducirClicked(object sender, EventArgs args)
        {
            try
            {
                // audioPath is null until an audio attachment has been loaded in OnSelection.
                DependencyService.Get<IRecorder>().Reproducir(audioPath);
                // Swaps the two buttons so that only Pausa is visible while playing;
                // OnPauseClicked swaps them back.
                Reproducir.IsVisible = false;
                Pausa.IsVisible = true;
            }
            catch (Exception e)
            {
                await this.DisplayAlert("Fallo", e.Message, "OK");
            }
        }

        async void OnPauseClicked(object sender, EventArgs args)
        {
            try
            {
                DependencyService.Get<IRecorder>().Pausa();
                Pausa.IsVisible = false;
                Reproducir.IsVisible = true;
            }
            catch (Exception e)
            {
                await this.DisplayAlert("Fallo", e.Message, "OK");
            }
        }

        /// <summary>
        /// Opens the attachments panel only when the current idea has attachments, closing the
        /// idea, list and media panels first.
        /// </summary>
        public void ClipClick(object sender, EventArgs args)
        {
            if(arcAdjuntos == true)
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

                var layout = this.FindByName<StackLayout>("LayoutClip");
                Action<double> callbackx = input => layout.HeightRequest = input;
                // Grows HeightRequest from 0 to 550 in 20 ms steps over 1000 ms with a cubic-in
                // curve; the callback writes each step straight into the layout.
                layout.Animate("invis", callbackx, 0, 550, 20, 1000, Easing.CubicIn);

                LayoutClip.IsVisible = true;                
            }
        }

        /// <summary>
        /// Works as a toggle. If the photo panel is hidden, it closes the other panels and opens
        /// the photo panel at height 350. If the photo panel is already shown and neither the idea
        /// nor the list is visible, it collapses every panel and reopens the idea panel at height
        /// 400.
        /// </summary>
        public void FotoClick(object sender, EventArgs args)
        {
            if (LayoutFoto.IsVisible == false)
            {
                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;
                LayoutLista.IsVisible = false;
                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;                
                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;

                var layout = this.FindByName<StackLayout>("LayoutFoto");
                Action<double> callbackx = input => layout.HeightRequest = input;
                // The animation starts at height 0 even though the panel is made visible on the
                // next line, so it appears collapsed and grows.
                layout.Animate("invis", callbackx, 0, 350, 20, 1000, Easing.CubicIn);
                LayoutFoto.IsVisible = true;
            }
            else
            {
                // Applies only while a media or clip panel is in front; when the idea or list
                // panel is showing, a second tap does nothing.
                if (LayoutIdea.IsVisible == false && LayoutLista.IsVisible == false)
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
                    Action<double> callbackx = input => layout.HeightRequest = input;
                    layout.Animate("invis", callbackx, 0, 400, 20, 1000, Easing.CubicIn);
                    LayoutIdea.IsVisible = true;
                }
            }    
        }

        /// <summary>
        /// Same toggle as FotoClick for the audio panel, opening at height 200 and returning to the
        /// idea panel on a second tap.
        /// </summary>
        public void GrabarClick(object sender, EventArgs args)
        {
            if(LayoutAudio.IsVisible == false)
            {
                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;
                LayoutLista.IsVisible = false;
                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;
                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                var layout = this.FindByName<StackLayout>("LayoutAudio");
                Action<double> callbackx = input => layout.HeightRequest = input;
                layout.Animate("invis", callbackx, 0, 200, 20, 1000, Easing.CubicIn);
                // The play button and its label appear only if OnSelection found an audio
                // attachment and made AudioBtn visible.
                if (AudioBtn.IsVisible == true)
                {
                    Reproducir.IsVisible = true;
                    ReproLb.IsVisible = true;
                }                

                LayoutAudio.IsVisible = true;
            }
            else
            {
                if (LayoutIdea.IsVisible == false && LayoutLista.IsVisible == false)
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
                    Action<double> callbackx = input => layout.HeightRequest = input;
                    layout.Animate("invis", callbackx, 0, 400, 20, 1000, Easing.CubicIn);
                    LayoutIdea.IsVisible = true;
                }
            }
            
            
        }

        /// <summary>
        /// Same toggle as FotoClick for the video panel, opening at height 650 and returning to the
        /// idea panel on a second tap.
        /// </summary>
        public void VideoClick(object sender, EventArgs args)
        {
            if (LayoutVideo.IsVisible == false)
            {
                LayoutIdea.IsVisible = false;
                LayoutIdea.HeightRequest = 0;
                LayoutLista.IsVisible = false;
                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;
                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;

                var layout = this.FindByName<StackLayout>("LayoutVideo");
                Action<double> callbackx = input => layout.HeightRequest = input;
                layout.Animate("invis", callbackx, 0, 650, 20, 1000, Easing.CubicIn);
                LayoutVideo.IsVisible = true;
            }
            else
            {
                if (LayoutIdea.IsVisible == false && LayoutLista.IsVisible == false)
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
                    Action<double> callbackx = input => layout.HeightRequest = input;
                    layout.Animate("invis", callbackx, 0, 400, 20, 1000, Easing.CubicIn);
                    LayoutIdea.IsVisible = true;
                }
            }
            
        }

        /// <summary>
        /// Brings the list back only when it is hidden. It clears arcAdjuntos and collapses every
        /// other panel before flipping the list in.
        /// </summary>
        public async void ListaIdeasClick(object sender, EventArgs args)
        {
            if (LayoutLista.IsVisible == false)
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
                // With the anchor at the left edge, the list swings in from 180° to 0° around that
                // edge over 1000 ms. The anchor is then put back at the center so later transforms
                // pivot normally.
                LayoutLista.AnchorX = 0;
                LayoutLista.RotationY = 180;
                await LayoutLista.RotateYTo(0, 1000, Easing.CubicOut);
                LayoutLista.AnchorX = 0.5;
            }
                      
        }

        /// <summary>
        /// Loads the tapped idea's date, state and attachment list, downloads each attachment and
        /// fills the idea panel. While this runs, the list is disabled and the activity indicator
        /// spins.
        /// </summary>
        async void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Clearing the selection below raises this handler again with a null item; this
                // check ends that second call.
                if (e.SelectedItem == null)
                    return;

                ActInd.IsRunning = true;
                ActInd.IsVisible = true;
                ListaIdeas.IsEnabled = false;

                string ideaTitulo = ((Idea)e.SelectedItem).Titulo;

                ((ListView)sender).SelectedItem = null;
                String fecha, estado;
                System.Collections.Generic.List<string> lista;
                try
                {
                    //Obtiene los datos según la idea
                    HttpClient httpClient = new HttpClient();
                    // The title is escaped so that spaces or slashes in it stay inside one path
                    // segment.
                    var url = "http://203.0.113.41:4567/HelloApp/api/misideasdetalle/" + user + "/" + Uri.EscapeDataString(ideaTitulo);
                    var response = await httpClient.GetAsync(url);
                    String content_Response = await response.Content.ReadAsStringAsync();

                    // The raw body is split on brackets, commas and double quotes, and blanks and
                    // duplicates are dropped. For example ["x","y"] splits into "", "", "x", "",
                    // "", "y", "", "" and ends as [x, y]. The date and state values must therefore
                    // not contain those characters.
                    System.Collections.Generic.List<string> list = content_Response.Split('[', ',', ']', '"').ToList();
                    list = list.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();

                    // Both indexes need at least two distinct values. If the date and state are
                    // equal, Distinct leaves one entry, and list[1] throws into the catch below.
                    fecha = list[0];
                    estado = list[1];

                    //Obtiene los distintos archivos adjuntos que tenga la idea
                    HttpClient httpClientic = new HttpClient();
                    var urlic = "http://203.0.113.41:4567/HelloApp/api/misideafiles/" + user + "/" + Uri.EscapeDataString(ideaTitulo);
                    var responseic = await httpClientic.GetAsync(urlic);
                    String content_Responseic = await responseic.Content.ReadAsStringAsync();

                    // The file endpoint, unlike the detail one, is parsed as a proper JSON string
                    // array.
                    string[] listic = JsonSerializer.Deserialize<string[]>(content_Responseic);
                    lista = listic.ToList();

                    lista = lista.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
                }
                catch (Exception ex)
                {
                    // Any failure in either request shows the message, stops the spinner and
                    // re-enables the list, leaving the current panels as they were.
                    await DisplayAlert("Fallo", ex.Message, "OK");
                    ActInd.IsRunning = false;
                    ListaIdeas.IsEnabled = true;
                    return;
                }
                //Datos de la idea
                IdeaTitulolb.Text = ideaTitulo;
                IdeaEstadolb.Text = "Estado de la Idea: " + estado;
                IdeaFechalb.Text = "Fecha de Creación: " + fecha;

                //Elementos quitados
                CirImg.Source = null;
                AudioBtn.IsVisible = false;
                FotoBtn.IsVisible = false;
                VideoBtn.IsVisible = false;
                videoPlayer.Source = null;

                // The label counts one less than the number of entries, so 4 entries read as 3
                // attachments. Only counts from 1 to 4 are handled. With 0 or more than 4 entries
                // no branch runs: the idea panel is not opened, and the spinner stops at the end
                // of the method.
                if (lista.Count == 4)
                {
                    arcAdjuntos = true;
                    IdeaArchlb.Text = "Archivos Adjuntos: 3";

                    var elemt1 = lista.ElementAt(0);
                    var elemt2 = lista.ElementAt(1);
                    var elemt3 = lista.ElementAt(2);
                    var elemt4 = lista.ElementAt(3);
                    // Downloads run one after another. Each call returns a local file path whose
                    // extension decides how the file is shown below.
                    string pathfile1 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt1);
                    string pathfile2 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt2);
                    string pathfile3 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt3);
                    string pathfile4 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt4);

                    // The list is hidden and the idea panel is shown at a fixed height of 400 only
                    // after every download has finished.
                    ActInd.IsRunning = false;
                    LayoutLista.IsVisible = false;
                    LayoutIdea.IsVisible = true;
                    LayoutIdea.HeightRequest = 400;

                    ListaIdeas.IsEnabled = true;

                    // Extension tests are exact and case-sensitive, so ".JPG" matches no branch. A
                    // file with an extension outside these lists is downloaded but not shown.
                    var extension = Path.GetExtension(pathfile1);
                    if (extension == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile1);
                        Texto.Text = content;
                    }
                    // When several files share a kind, each later file overwrites the earlier one.
                    // For example a.txt, b.png and c.png leave Texto from a.txt and the image from
                    // c.png.
                    if (extension == ".jpg" || extension == ".png" || extension == ".bmp" || extension == ".gif" || extension == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        CirImg.Source = pathfile1;
                    }
                    // Stores the path for OnReproducirClicked; AudioBtn then lets GrabarClick
                    // reveal the play controls.
                    if (extension == ".mp3" || extension == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile1;
                    }
                    if (extension == ".mp4" || extension == ".3gp" || extension == ".mkv" || extension == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile1;
                    }                 

                    //2
                    var extension2 = Path.GetExtension(pathfile2);
                    if (extension2 == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile2);
                        Texto.Text = content;
                    }
                    if (extension2 == ".jpg" || extension2 == ".png" || extension2 == ".bmp" || extension2 == ".gif" || extension2 == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        CirImg.Source = pathfile2;
                    }
                    if (extension2 == ".mp3" || extension2 == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile2;
                    }
                    if (extension2 == ".mp4" || extension2 == ".3gp" || extension2 == ".mkv" || extension2 == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile2;
                    }
                    //3
                    var extension3 = Path.GetExtension(pathfile3);
                    if (extension3 == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile3);
                        Texto.Text = content;
                    }
                    if (extension3 == ".jpg" || extension3 == ".png" || extension3 == ".bmp" || extension3 == ".gif" || extension3 == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        CirImg.Source = pathfile3;
                    }
                    if (extension3 == ".mp3" || extension3 == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile3;
                    }
                    if (extension3 == ".mp4" || extension3 == ".3gp" || extension3 == ".mkv" || extension3 == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile3;
                    }
                    //4
                    var extension4 = Path.GetExtension(pathfile4);
                    if (extension4 == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile4);
                        Texto.Text = content;
                    }
                    if (extension4 == ".jpg" || extension4 == ".png" || extension4 == ".bmp" || extension4 == ".gif" || extension4 == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        CirImg.Source = pathfile4;
                    }
                    if (extension4 == ".mp3" || extension4 == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile4;
                    }
                    if (extension4 == ".mp4" || extension4 == ".3gp" || extension4 == ".mkv" || extension4 == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile4;
                    }
                }

                // Same flow as the four-entry branch for three entries, labelled as 2 attachments.
                if (lista.Count == 3)
                {
                    arcAdjuntos = true;
                    IdeaArchlb.Text = "Archivos Adjuntos: 2";
                    var elemt1 = lista.ElementAt(0);
                    var elemt2 = lista.ElementAt(1);
                    var elemt3 = lista.ElementAt(2);
                    string pathfile1 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt1);
                    string pathfile2 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt2);
                    string pathfile3 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt3);


                    ActInd.IsRunning = false;
                    LayoutLista.IsVisible = false;
                    LayoutIdea.IsVisible = true;
                    LayoutIdea.HeightRequest = 400;

                    ListaIdeas.IsEnabled = true;

                    var extension = Path.GetExtension(pathfile1);

                    if (extension == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile1);
                        Texto.Text = content;
                    }
                    if (extension == ".jpg" || extension == ".png" || extension == ".bmp" || extension == ".gif" || extension == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        CirImg.Source = pathfile1;
                    }
                    if (extension == ".mp3" || extension == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile1;
                    }
                    if (extension == ".mp4" || extension == ".3gp" || extension == ".mkv" || extension == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile1;
                    }

                    //2
                    var extension2 = Path.GetExtension(pathfile2);
                    if (extension2 == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile2);
                        Texto.Text = content;
                    }
                    if (extension2 == ".jpg" || extension2 == ".png" || extension2 == ".bmp" || extension2 == ".gif" || extension2 == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        CirImg.Source = pathfile2;
                    }
                    if (extension2 == ".mp3" || extension2 == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile2;
                    }
                    if (extension2 == ".mp4" || extension2 == ".3gp" || extension2 == ".mkv" || extension2 == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile2;
                    }
                    //3
                    var extension3 = Path.GetExtension(pathfile3);
                    if (extension3 == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile3);
                        Texto.Text = content;
                    }
                    if (extension3 == ".jpg" || extension3 == ".png" || extension3 == ".bmp" || extension3 == ".gif" || extension3 == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        CirImg.Source = pathfile3;
                    }
                    if (extension3 == ".mp3" || extension3 == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile3;
                    }
                    if (extension3 == ".mp4" || extension3 == ".3gp" || extension3 == ".mkv" || extension3 == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile3;
                    }
                }

                // Same flow for two entries, labelled as 1 attachment; this is the smallest count
                // that sets arcAdjuntos.
                if (lista.Count == 2)
                {
                    arcAdjuntos = true;
                    IdeaArchlb.Text = "Archivos Adjuntos: 1";
                    var elemt1 = lista.ElementAt(0);
                    var elemt2 = lista.ElementAt(1);
                    string pathfile1 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt1);
                    string pathfile2 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt2);

                    ActInd.IsRunning = false;
                    LayoutLista.IsVisible = false;
                    LayoutIdea.IsVisible = true;
                    LayoutIdea.HeightRequest = 400;

                    ListaIdeas.IsEnabled = true;

                    var extension = Path.GetExtension(pathfile1);
                    if (extension == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile1);
                        Texto.Text = content;
                    }

                    if (extension == ".jpg" || extension == ".png" || extension == ".bmp" || extension == ".gif" || extension == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        CirImg.Source = pathfile1;
                    }
                    if (extension == ".mp3" || extension == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile1;
                    }
                    if (extension == ".mp4" || extension == ".3gp" || extension == ".mkv" || extension == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile1;
                    }
                    //2
                    var extension2 = Path.GetExtension(pathfile2);
                    if (extension2 == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile2);
                        Texto.Text = content;
                    }

                    if (extension2 == ".jpg" || extension2 == ".png" || extension2 == ".bmp" || extension2 == ".gif" || extension2 == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        CirImg.Source = pathfile2;
                    }
                    if (extension2 == ".mp3" || extension2 == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile2;
                    }
                    if (extension2 == ".mp4" || extension2 == ".3gp" || extension2 == ".mkv" || extension2 == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile2;
                    }
                }

                // A single entry is labelled as 0 attachments and clears arcAdjuntos, so ClipClick
                // stays inactive for this idea. The one file is still downloaded and routed like
                // the others.
                if (lista.Count == 1)
                {
                    arcAdjuntos = false;
                    IdeaArchlb.Text = "Archivos Adjuntos: 0";
                    var elemt1 = lista.ElementAt(0);
                    string pathfile1 = await DependencyService.Get<IDownload>().Download(user, ideaTitulo, elemt1);

                    ActInd.IsRunning = false;
                    LayoutLista.IsVisible = false;
                    LayoutIdea.IsVisible = true;
                    LayoutIdea.HeightRequest = 400;
                    ListaIdeas.IsEnabled = true;
                    var extension = Path.GetExtension(pathfile1);

                    if (extension == ".txt")
                    {
                        string content = DependencyService.Get<ISaveAndLoad>().LoadText(pathfile1);
                        Texto.Text = content;
                    }
                    if (extension == ".jpg" || extension == ".png" || extension == ".bmp" || extension == ".gif" || extension == ".webp")
                    {
                        FotoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        CirImg.Source = pathfile1;
                    }
                    if (extension == ".mp3" || extension == ".wav")
                    {
                        AudioBtn.IsVisible = true;
                        audioPath = pathfile1;
                    }
                    if (extension == ".mp4" || extension == ".3gp" || extension == ".mkv" || extension == ".webm")
                    {
                        VideoBtn.IsVisible = true;
                        videoPlayer.IsVisible = true;
                        videoPlayer.Source = pathfile1;
                    }
                }
                // Reached after any count, including counts with no matching branch, so the
                // spinner always stops and the list is usable again.
                ActInd.IsRunning = false;
                ListaIdeas.IsEnabled = true;
            }
            else
            {
                await DisplayAlert("Error", "Conexión a internet no disponible, verifique su conectividad con la red! ", "Ok");                
                return;
            }
        }

        /// <summary>
        /// Called from the constructor to start on the list view. It collapses every other panel,
        /// clears arcAdjuntos and flips the list in like ListaIdeasClick.
        /// </summary>
        public async void VerificaLayout()
        {
            if(LayoutLista.IsVisible == false)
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
        /// Returning true consumes the back press. When a media or clip panel is in front, it goes
        /// back to the idea panel at height 400. When the idea panel is in front, it goes back to
        /// the list. When the list is already showing, the default page behavior runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (LayoutIdea.IsVisible == false && LayoutLista.IsVisible == false)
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
                Action<double> callbackx = input => layout.HeightRequest = input;
                layout.Animate("invis", callbackx, 0, 400, 20, 1000, Easing.CubicIn);
                LayoutIdea.IsVisible = true;
                return true;
            }
            else
            {
                // Reached when the idea panel is visible. It collapses everything, clears
                // arcAdjuntos and flips the list back in.
                if (LayoutLista.IsVisible == false)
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
                    // The flip is started without being awaited, so the anchor reset on the next
                    // line happens right away rather than after the animation.
                    LayoutLista.RotateYTo(0, 1000, Easing.CubicOut);
                    LayoutLista.AnchorX = 0.5;
                    return true;
                }
                else
                {
                    return base.OnBackButtonPressed();
                }
            }                           
          
        }
        

        /// <summary>
        /// Row model for the ideas list; Titulo is the only field, is bound by the row template and
        /// is sent, escaped, as the idea key in the detail and file requests.
        /// </summary>
        public class Idea
        {
            public string Titulo { get; set; }
        }

        
    }
}
