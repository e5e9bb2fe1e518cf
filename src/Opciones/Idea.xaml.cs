/*
 * Collects an idea on a Xamarin.Forms page: a title, free text, and an optional recorded audio
 * clip, photo and video, then uploads them to a web API. Four panels share the screen. The
 * Grabar/Foto/Video click handlers swap in one media panel, and VerificaLayout or the back button
 * brings back the idea panel along with the text saved in ideaText. The media handlers fill
 * _mediaFilePhoto, _mediaFileVideo and the recorder path and set the arcFoto, arcVideo and audio
 * flags, which CargarIdea later reads to decide what to send. While an upload runs, the upload
 * flag blocks a second CargarIdea and any switch to a media panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using IdeasApp.Interfaces;
using PCLCrypto;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace IdeasApp.Opciones
{
    public partial class Idea
    {
        /// <summary>
        /// Photo taken or picked. Its stream is opened again both by the preview and by the upload,
        /// so it is kept until a successful upload clears it.
        /// </summary>
        private MediaFile _mediaFilePhoto;
        /// <summary>
        /// Video taken or picked. Its Path feeds the player and the multipart file name, and its
        /// stream feeds the upload.
        /// </summary>
        private MediaFile _mediaFileVideo;
        /// <summary>
        /// Local text file name, built in CargarIdea as the title plus ".txt" and passed to
        /// ISaveAndLoad.
        /// </summary>
        private string filename;
        /// <summary>
        /// Name handed to the recorder when recording starts. CargarIdea passes the same name to
        /// SubirArchivo.
        /// </summary>
        private string filenameAudio;
        /// <summary>
        /// Path returned by IRecorder.Grabar, used only for playback.
        /// </summary>
        private string rutaAudio;    
        /// <summary>
        /// Set true when SaveText succeeds and checked before UploadText runs.
        /// </summary>
        private bool guardar;
        /// <summary>
        /// User name set through UserName and escaped into both API URLs. A null user becomes an
        /// empty path segment.
        /// </summary>
        private string user;
        /// <summary>
        /// True while recording. It is also the return value of the timer callback, so setting it
        /// false stops the chronometer ticks.
        /// </summary>
        private bool grabacion;
        /// <summary>
        /// True once a recording has been stopped. It gates playback, pause and the audio upload.
        /// </summary>
        private bool audio;
        /// <summary>
        /// Mark a held photo or video as part of the idea. CargarIdea uploads each one only while
        /// its flag is true.
        /// </summary>
        private bool arcFoto, arcVideo;
        /// <summary>
        /// Measures the length of the current recording for the Cronometro label.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Editor text saved when a media panel opens and written back when the idea panel returns.
        /// </summary>
        private string ideaText;
        /// <summary>
        /// True while CargarIdea runs. It stops a second upload from starting and stops the media
        /// panels from opening meanwhile.
        /// </summary>
        private bool upload;

        /// <summary>
        /// The editor starts with a gray placeholder. The focus handlers swap it out and back in,
        /// and CargarIdea compares against the same literal to detect a missing description.
        /// </summary>
        public Idea ()
        {
            InitializeComponent();
            EdiTexto.Text = "Digite su Idea...";
            EdiTexto.TextColor = Color.Gray;            
        }

        /// <summary>
        /// Each time the page appears the idea panel flips in. AnchorX 0 pivots the Y rotation on
        /// the left edge, the panel turns from 180 to 0 degrees over one second, and the anchor
        /// then goes back to the center.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetBackButtonTitle(this, "Menú");
            LayoutIdea.AnchorX = 0;
            LayoutIdea.RotationY = 180;            
            await LayoutIdea.RotateYTo(0, 1000, Easing.CubicOut);
            LayoutIdea.AnchorX = 0.5;
        }        

        /// <summary>
        /// Stores the user name placed in the title-check and upload URLs, so it needs to be called
        /// before an upload.
        /// </summary>
        public void UserName(string u)
        {
            user = u;
        }

        /// <summary>
        /// Clears the placeholder so the user types black text into an empty editor. Real text is
        /// kept and turned black, which also covers text that VerificaLayout restored in gray.
        /// </summary>
        private void MyEditor_Focused(object sender, FocusEventArgs e)
        {  
            if (EdiTexto.Text.Equals("Digite su Idea..."))
            {
                EdiTexto.Text = "";
                EdiTexto.TextColor = Color.Black;
            }
            if (!string.IsNullOrEmpty(EdiTexto.Text))
            {
                EdiTexto.Text = EdiTexto.Text;
                EdiTexto.TextColor = Color.Black;                
            }
        }

        /// <summary>
        /// Puts the gray placeholder back only when the editor is left empty. Whitespace-only text
        /// stays as typed.
        /// </summary>
        private void MyEditor_Unfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(EdiTexto.Text))
            {
                EdiTexto.Text = "Digite su Idea...";
                EdiTexto.TextColor = Color.Gray;                
            }            
        }        

        /// <summary>
        /// Formats the stopwatch as hours:minutes:seconds with two digits each; for example, 75
        /// seconds elapsed shows "00:01:15".
        /// </summary>
        private void elapsedTime()
        {            
            TimeSpan ts = stopWatch.Elapsed;
            string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
            Cronometro.Text = elapsedTime;
        }

        /// <summary>
        /// Checks microphone permission and requests it when missing, first showing a rationale
        /// alert if the platform asks for one. Recording starts only when the final status is
        /// Granted; any other status leaves the page unchanged.
        /// </summary>
        async void OnGrabarClicked(object sender, EventArgs args)
        {            
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Microphone);
            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Microphone))
                {
                    await DisplayAlert("Permiso para Micrófono", "Se necesita acceder al Micrófono", "OK");
                }

                // The request result replaces the checked status, so the Granted test below sees
                // the user's answer.
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Microphone });
                status = results[Permission.Microphone];
            }
            

            if (status == PermissionStatus.Granted)
            {                
                try
                {                   
                    Reproducir.IsVisible = true;
                    Pausa.IsVisible = false;
                    // The same file name is used for every recording and later for SubirArchivo,
                    // so both refer to one file.
                    filenameAudio = "IdeaAudio.wav";
                    // Reset before Start so each recording is timed from zero, not added to an
                    // earlier one.
                    stopWatch.Reset();
                    stopWatch.Start();
                    // The callback runs every 10 ms and returns grabacion, so ticks continue until
                    // OnPararClicked or OnEliminarAudioClicked sets it false.
                    Device.StartTimer(TimeSpan.FromSeconds(0.01), () =>
                    {
                        elapsedTime();                        
                        return grabacion;
                    });
                    Cronometro.IsVisible = true;
                    // The returned path is kept only for OnReproducirClicked; the upload uses the
                    // file name instead.
                    rutaAudio = DependencyService.Get<IRecorder>().Grabar(filenameAudio);                    
                    grabacion = true;
                    // While recording, only the stop button is offered, and deleting is hidden
                    // until recording stops.
                    Grabar.IsVisible = false;
                    Parar.IsVisible = true;                    
                    Eliminar.IsVisible = false;
                    EliminarLb.IsVisible = false;
                }
                catch (Exception e)
                {
                    await DisplayAlert("Fallo", e.Message, "OK");
                }
            }            
        }
        
        /// <summary>
        /// Drops the recording from the idea. With audio false, the clip is neither played nor
        /// uploaded, and with grabacion false the chronometer timer stops on its next tick.
        /// </summary>
        private void OnEliminarAudioClicked(object sender, EventArgs args)
        {
            grabacion = false;
            audio = false;            
            CirImgAudio.Source = null;
            Cronometro.IsVisible = false;
            Eliminar.IsVisible = false;
            EliminarLb.IsVisible = false;
        }

        /// <summary>
        /// Stops the recorder only if a recording is running. It then marks the clip available,
        /// stops the stopwatch and refreshes the label once so the final length stays shown. The
        /// buttons switch back to record and delete either way.
        /// </summary>
        private async void OnPararClicked(object sender, EventArgs args)
        {         
            try
            {
                if (grabacion) {                    
                    DependencyService.Get<IRecorder>().Parar();
                    grabacion = false;
                    audio = true;
                    stopWatch.Stop();
                    elapsedTime();
                    CirImgAudio.Source = "grabaraudio16x16.png";
                }
                Parar.IsVisible = false;
                Grabar.IsVisible = true;
                Eliminar.IsVisible = true;
                EliminarLb.IsVisible = true;
            }
            catch (Exception e)
            {
                await DisplayAlert("Fallo", e.Message, "OK");
            }
        }

        /// <summary>
        /// Plays only when a finished recording exists, then swaps the play button for the pause
        /// button.
        /// </summary>
        private async void OnReproducirClicked(object sender, EventArgs args)
        {
            if (audio)
            {
                try
                {
                    DependencyService.Get<IRecorder>().Reproducir(rutaAudio);
                    
                    Reproducir.IsVisible = false;
                    Pausa.IsVisible = true;                    
                }
                catch (Exception e)
                {                                       
                    await DisplayAlert("Fallo", e.Message, "OK");
                }
            }            
        }

        /// <summary>
        /// Pauses playback when a recording exists. After the try, the buttons always end showing
        /// play, even when there was no audio or the pause failed.
        /// </summary>
        private async void OnPauseClicked(object sender, EventArgs args)
        {
            if (audio)
            {
                try
                {
                    DependencyService.Get<IRecorder>().Pausa();
                    
                    Pausa.IsVisible = false;
                    Reproducir.IsVisible = true;
                }
                catch (Exception e)
                {
                    await DisplayAlert("Fallo", e.Message, "OK");
                }
            }
            Pausa.IsVisible = false;
            Reproducir.IsVisible = true;
        }        

        /// <summary>
        /// Records a video with the camera after checking that a camera exists and video capture is
        /// supported. SaveToAlbum also keeps a copy in the device album.
        /// </summary>
        private async void VideoClicked(object sender, EventArgs args)
        {            
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
                {
                    await DisplayAlert("No Camara", ":( No hay Camara disponible.", "OK");
                    return;
                }

                _mediaFileVideo = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                {                    
                    Name = "IdeaVideo.mp4",
                    Directory = "IdeasApp",
                    SaveToAlbum = true
                });

                // A null result means the capture was cancelled, so the earlier selection and
                // flags stay as they were.
                if (_mediaFileVideo == null)
                    return;
                arcVideo = true;
                CirImgVideo.Source = "grabarvideo16x16.png";
                // The player is given the file path directly, and the delete controls appear so
                // the video can be dropped again.
                videoPlayer.Source = _mediaFileVideo.Path;
                videoPlayer.IsVisible = true;
                EliminarVideo.IsVisible = true;
                EliminarVideoLb.IsVisible = true;
            }
            catch (Exception e)
            {
                await DisplayAlert("Fallo", e.Message, "OK");
            }            
        }

        /// <summary>
        /// Picks an existing video instead of recording one. The result is handled the same way as
        /// VideoClicked: null leaves everything unchanged.
        /// </summary>
        private async void SelectVideoClicked(object sender, EventArgs args)
        {                        
            try
            {
                if (!CrossMedia.Current.IsPickVideoSupported)
                {
                    await DisplayAlert("Videos no son soportados", ":( Permiso denegado para acceder a videos.", "OK");
                    return;
                }
                _mediaFileVideo = await CrossMedia.Current.PickVideoAsync();

                if (_mediaFileVideo == null)
                    return;
                arcVideo = true;
                CirImgVideo.Source = "grabarvideo16x16.png";
                videoPlayer.Source = _mediaFileVideo.Path;
                videoPlayer.IsVisible = true;
                EliminarVideo.IsVisible = true;
                EliminarVideoLb.IsVisible = true;
            }
            catch (Exception e)
            {
                await DisplayAlert("Fallo", e.Message, "OK");
            }
        }

        /// <summary>
        /// Removes the video from the idea. _mediaFileVideo is left in place, but arcVideo false
        /// keeps it from being uploaded.
        /// </summary>
        private void OnEliminarVideoClicked(object sender, EventArgs args)
        {
            arcVideo = false;
            CirImgVideo.Source = null;
            videoPlayer.Source = null;
            videoPlayer.IsVisible = false;
            EliminarVideo.IsVisible = false;
            EliminarVideoLb.IsVisible = false;
        }

        /// <summary>
        /// Takes a photo after checking camera availability and photo support, saving a copy to the
        /// album.
        /// </summary>
        private async void PhotoClicked(object sender, EventArgs args)
        {           
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camara", ":( No hay Camara disponible.", "OK");
                    return;
                }

                _mediaFilePhoto = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "IdeasApp",
                    Name = "IdeaPhoto.jpg",
                    SaveToAlbum = true
                });

                // Cancelling the camera returns null and leaves any earlier photo selected.
                if (_mediaFilePhoto == null)                
                    return;
                arcFoto = true;
                CirImgFoto.Source = "camara16x16.png";
                EliminarPhoto.IsVisible = true;
                EliminarPhotoLb.IsVisible = true;
                // The preview opens a fresh stream from the media file each time the image loads,
                // so the file must stay available while it is shown.
                CirImg.Source = ImageSource.FromStream(() =>
                {                    
                    return _mediaFilePhoto.GetStream();
                });

            }
            catch (Exception e)
            {
                await DisplayAlert("Fallo", e.Message, "OK");
            }            
        }
        
        /// <summary>
        /// Picks an existing photo from the album. Success or cancel is handled the same way as
        /// PhotoClicked.
        /// </summary>
        private async void SelectPhotoClicked(object sender, EventArgs args)
        {
            try
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Fotografias no soportadas", ":( Permiso para acceder a los albunes ha sido negado.", "OK");
                    return;
                }
                _mediaFilePhoto = await CrossMedia.Current.PickPhotoAsync();

                if (_mediaFilePhoto == null)                
                    return;
                arcFoto = true;                
                CirImgFoto.Source = "camara16x16.png";
                EliminarPhoto.IsVisible = true;
                EliminarPhotoLb.IsVisible = true;
                CirImg.Source = ImageSource.FromStream(() =>
                {                    
                    return _mediaFilePhoto.GetStream();
                });

            }
            catch (Exception e)
            {
                await DisplayAlert("Fallo", e.Message, "OK");
            }            
        }

        /// <summary>
        /// Removes the photo from the idea and its preview. The file reference remains, but arcFoto
        /// false skips it on upload.
        /// </summary>
        private void OnEliminarFotoClicked(object sender, EventArgs args)
        {   
            arcFoto = false;                     
            CirImgFoto.Source = null;
            CirImg.Source = null;            
            EliminarPhoto.IsVisible = false;
            EliminarPhotoLb.IsVisible = false;
        }

        /// <summary>
        /// CargarIdea is async void, so this handler returns at once. The upload flag inside it
        /// keeps repeated taps from starting a second run.
        /// </summary>
        private void OnBtnUploadClicked(object sender, EventArgs args)
        {
            CargarIdea();            

        }

        /// <summary>
        /// Copies the stream from its current position to the end into a byte array, going through
        /// a MemoryStream. The input stream is not disposed here.
        /// </summary>
        public static byte[] LeerStream(Stream data)
        {
            using (var memStream = new MemoryStream())
            {
                data.CopyTo(memStream);                
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Uploads the idea in a fixed order: connectivity check, title check on the server,
        /// description check, then local text save, text upload, audio, photo and video. Each later
        /// step runs only while upload is still true, so the first failure skips the rest but keeps
        /// the selections for a retry. The progress bar steps through 0.1, 0.2, 0.5, 0.75 and 1.
        /// </summary>
        private async void CargarIdea()
        {
            // Re-entry guard: a call made while another upload is running does nothing.
            if (upload != true)
            {
                upload = true;
                // Returns to the idea panel so the user sees the progress controls during the
                // upload.
                VerificaLayout();
                if (CrossConnectivity.Current.IsConnected)
                {
                    string titulo = TemaIdea.Text;
                    // A blank or whitespace-only title stops the upload before any network call.
                    if (!string.IsNullOrWhiteSpace(titulo))
                    {
                        await ProgBar.ProgressTo(0.1, 900, Easing.Linear);
                        LabelProgress.Text = "Cargando Archivos...";
                        var httpClient = new HttpClient();                        
                        // Both segments are escaped; for example, the title "Mi idea" is sent as
                        // "Mi%20idea".
                        string UrlValTitulo = "http://203.0.113.41:4567/HelloApp/api/title/" + Uri.EscapeDataString(user ?? string.Empty) + "/" + Uri.EscapeDataString(titulo);
                        string result;
                        // A network failure on the title check clears the progress, frees the
                        // upload flag and ends the method.
                        try
                        {
                            var resp = await httpClient.GetAsync(UrlValTitulo);
                            result = await resp.Content.ReadAsStringAsync();
                        }
                        catch (Exception e)
                        {
                            await DisplayAlert("Fallo", e.Message + " El Archivo no puede ser subido, vuelva a intentar", "OK");
                            LabelProgress.Text = "";
                            ProgBar.Progress = 0;
                            upload = false;
                            return;
                        }
                        // Continues only when the response body is exactly the string "true". Any
                        // other body, including a failed request's content, is reported as an
                        // existing title.
                        if (result == "true")
                        {
                            string textoIdea = EdiTexto.Text;
                            // The editor still showing the placeholder counts as no description.
                            if (textoIdea != "Digite su Idea...")
                            {
                                ProgBar.IsVisible = true;
                                var httpClient2 = new HttpClient();
                                var uploadServiceBaseAddress = "http://203.0.113.41:4567/HelloApp/api/Upload/" + Uri.EscapeDataString(user ?? string.Empty) + "/" + Uri.EscapeDataString(titulo);
                                // The file name uses the raw, unescaped title.
                                filename = titulo + ".txt";
                                try
                                {
                                    DependencyService.Get<ISaveAndLoad>().SaveText(filename, textoIdea);
                                    guardar = true;
                                }
                                catch (Exception e)
                                {
                                    await DisplayAlert("Fallo", e.Message + " El Archivo no puede ser subido, vuelva a intentar", "OK");
                                    LabelProgress.Text = "";
                                    ProgBar.Progress = 0;
                                    upload = false;
                                }

                                // UploadText runs only if the save succeeded and no earlier step
                                // cleared upload. Otherwise a failure alert is shown and upload is
                                // cleared, so later steps are skipped.
                                try
                                {
                                    if (guardar && upload)
                                    {
                                        DependencyService.Get<ISaveAndLoad>().UploadText(filename, user, titulo);
                                        await ProgBar.ProgressTo(0.2, 900, Easing.Linear);
                                        LabelProgress.Text = "Cargando Archivos...";
                                    }
                                    else
                                    {
                                        await DisplayAlert("Fallo", "El Archivo no puede ser subido, vuelva a intentar", "OK");
                                        upload = false;
                                    }
                                }
                                catch (Exception e)
                                {
                                    await DisplayAlert("Fallo", e.Message + " El Archivo no puede ser subido, vuelva a intentar", "OK");
                                    LabelProgress.Text = "";
                                    ProgBar.Progress = 0;
                                    upload = false;
                                }

                                try
                                {
                                    // Sends the recording under the shared file name only if a
                                    // stopped clip exists. If there is no audio, this step is
                                    // skipped without touching the progress bar.
                                    if (audio && upload)
                                    {
                                        DependencyService.Get<IRecorder>().SubirArchivo(filenameAudio, user, titulo);
                                        await ProgBar.ProgressTo(0.5, 900, Easing.Linear);
                                        LabelProgress.Text = "Cargando Archivos...";
                                    }
                                }
                                catch (Exception e)
                                {
                                    await DisplayAlert("Fallo", e.Message + " El Archivo de Audio no puede ser subido, vuelva a intentar", "OK");
                                    LabelProgress.Text = "";
                                    ProgBar.Progress = 0;
                                    upload = false;
                                }

                                try
                                {
                                    if (arcFoto && upload)
                                    {                                        
                                        // The whole photo is read into memory, compressed through
                                        // ICompress and posted as the multipart field "file". The
                                        // device path is the file name, and the quotes are written
                                        // literally into the header.
                                        var photoBytes = LeerStream(_mediaFilePhoto.GetStream());
                                        using (var stream = new MemoryStream(DependencyService.Get<ICompress>().Compress(photoBytes)))
                                        {
                                            var multipartFormDataContent = new MultipartFormDataContent();
                                            multipartFormDataContent.Add(new StreamContent(stream), "\"file\"", $"\"{_mediaFilePhoto.Path}\"");
                                            var response = await httpClient2.PostAsync(uploadServiceBaseAddress, multipartFormDataContent);
                                            // A non-success HTTP status throws here. The catch
                                            // then clears upload, so the video step is skipped.
                                            response.EnsureSuccessStatusCode();
                                            await ProgBar.ProgressTo(0.75, 900, Easing.Linear);
                                            LabelProgress.Text = "Cargando Archivos...";
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    await DisplayAlert("Fallo", e.Message + " El Archivo de la Fotografía no puede ser subido, vuelva a intentar", "OK");
                                    LabelProgress.Text = "";
                                    ProgBar.Progress = 0;
                                    upload = false;
                                }

                                try
                                {
                                    if (arcVideo && upload)
                                    {                                        
                                        // The video is compressed and posted like the photo, to
                                        // the same upload address.
                                        var videoBytes = LeerStream(_mediaFileVideo.GetStream());
                                        using (var stream = new MemoryStream(DependencyService.Get<ICompress>().Compress(videoBytes)))
                                        {
                                            var multipartFormDataContent = new MultipartFormDataContent();
                                            multipartFormDataContent.Add(new StreamContent(stream), "\"file\"", $"\"{_mediaFileVideo.Path}\"");
                                            var response = await httpClient2.PostAsync(uploadServiceBaseAddress, multipartFormDataContent);
                                            response.EnsureSuccessStatusCode();
                                            await ProgBar.ProgressTo(1, 1000, Easing.Linear);
                                            LabelProgress.Text = "Cargando Archivos...";
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    await DisplayAlert("Fallo", e.Message + " El Archivo de Video no puede ser subido, vuelva a intentar", "OK");
                                    LabelProgress.Text = "";
                                    ProgBar.Progress = 0;
                                    upload = false;
                                }
                                // Reached with upload still true only when every step succeeded.
                                // The bar is completed, the user is told, and every control and
                                // media flag is reset for the next idea.
                                if (upload)
                                {
                                    await ProgBar.ProgressTo(1, 1000, Easing.Linear);
                                    LabelProgress.Text = "Cargando Archivos: 100%";
                                    await DisplayAlert("Completado", "La carga de Archivos fue Completada", "OK");
                                    ProgBar.IsVisible = false;

                                    //Limpiar Todos los controles para la siguiente idea

                                    //Layout Idea
                                    LabelProgress.Text = "";
                                    arcFoto = false;
                                    arcVideo = false;
                                    Eliminar.IsVisible = false;
                                    EliminarLb.IsVisible = false;
                                    EliminarPhoto.IsVisible = false;
                                    EliminarPhotoLb.IsVisible = false;
                                    EliminarVideo.IsVisible = false;
                                    EliminarVideoLb.IsVisible = false;
                                    TemaIdea.Text = "";
                                    EdiTexto.Text = "Digite su Idea...";
                                    EdiTexto.TextColor = Color.Gray;
                                    audio = false;
                                    grabacion = false;
                                    Cronometro.Text = "";
                                    _mediaFilePhoto = null;
                                    CirImg.Source = "";
                                    CirImgAudio.Source = "";
                                    CirImgFoto.Source = "";
                                    CirImgVideo.Source = "";
                                    _mediaFileVideo = null;
                                    LabelProgress.Text = "";
                                    ProgBar.Progress = 0;
                                }
                                // Freed on every outcome of this branch, including after a
                                // failure, so the upload button can be used again.
                                upload = false;
                            }
                            else
                            {
                                // Missing description: the user is told, the progress is reset and
                                // the guard is freed.
                                await DisplayAlert("Error", "La Idea necesita una descripción!", "OK");
                                LabelProgress.Text = "";
                                ProgBar.Progress = 0;
                                upload = false;

                            }
                        }
                        else
                        {
                            // The server did not answer "true", so the title is reported as
                            // already used.
                            await DisplayAlert("Error", "El Título de la Idea ya existe en su registro, por favor cree un nuevo título!", "OK");
                            LabelProgress.Text = "";
                            ProgBar.Progress = 0;
                            upload = false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Error", "La Idea necesita un título!", "Ok");
                        LabelProgress.Text = "";
                        ProgBar.Progress = 0;
                        upload = false;
                    }
                }
                else
                {
                    // No connection: only the guard is freed, since no progress was shown yet.
                    await DisplayAlert("Error", "Conexión a internet no disponible, verifique su conectividad con la red! ", "Ok");
                    upload = false;
                }
            }
        }

        /// <summary>
        /// Toggles the audio panel. When the panel is hidden and no upload is running, it saves the
        /// editor text, collapses the other panels to height 0 and animates this panel's height
        /// from 0 to 400 over 1000 ms in 20 ms steps. When the panel is already shown,
        /// VerificaLayout takes the user back to the idea panel.
        /// </summary>
        public void GrabarClick(object sender, EventArgs args)
        {
            if (!LayoutAudio.IsVisible)
            {
                if (upload != true)
                {
                    ideaText = EdiTexto.Text;
                    LayoutIdea.IsVisible = false;
                    LayoutVideo.IsVisible = false;
                    LayoutVideo.HeightRequest = 0;
                    LayoutFoto.IsVisible = false;
                    LayoutFoto.HeightRequest = 0;
                    var layout = this.FindByName<StackLayout>("LayoutAudio");
                    layout.Animate("invis", input => layout.HeightRequest = input, 0, 400, 20, 1000, Easing.CubicIn);
                    LayoutAudio.IsVisible = true;
                }
            }
            else
            {
                VerificaLayout();
            }
        }

        /// <summary>
        /// Same toggle for the photo panel, animated to a height of 600.
        /// </summary>
        public void FotoClick(object sender, EventArgs args)
        {
            if (!LayoutFoto.IsVisible)
            {
                if (upload != true)
                {
                    ideaText = EdiTexto.Text;
                    LayoutIdea.IsVisible = false;
                    LayoutAudio.IsVisible = false;
                    LayoutAudio.HeightRequest = 0;
                    LayoutVideo.IsVisible = false;
                    LayoutVideo.HeightRequest = 0;
                    var layout = this.FindByName<StackLayout>("LayoutFoto");
                    layout.Animate("invis", input => layout.HeightRequest = input, 0, 600, 20, 1000, Easing.CubicIn);
                    LayoutFoto.IsVisible = true;
                }
            }
            else
            {
                VerificaLayout();
            }
        }

        /// <summary>
        /// Same toggle for the video panel, animated to a height of 600.
        /// </summary>
        public void VideoClick(object sender, EventArgs args)
        {
            if (!LayoutVideo.IsVisible)
            {
                if (upload != true)
                {
                    ideaText = EdiTexto.Text;
                    LayoutIdea.IsVisible = false;
                    LayoutAudio.IsVisible = false;
                    LayoutAudio.HeightRequest = 0;
                    LayoutFoto.IsVisible = false;
                    LayoutFoto.HeightRequest = 0;
                    var layout = this.FindByName<StackLayout>("LayoutVideo");
                    layout.Animate("invis", input => layout.HeightRequest = input, 0, 600, 20, 1000, Easing.CubicIn);
                    LayoutVideo.IsVisible = true;
                }
            }
            else
            {
                VerificaLayout();
            }
        }

        /// <summary>
        /// Acts only when the idea panel is hidden: it collapses all three media panels, flips the
        /// idea panel in with the same left-edge rotation as OnAppearing, and restores ideaText.
        /// The text is set gray, and focusing the editor turns it black again.
        /// </summary>
        public async void VerificaLayout()
        {
            if (!LayoutIdea.IsVisible)
            {
                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;
                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;
                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;                
                LayoutIdea.IsVisible = true;
                LayoutIdea.AnchorX = 0;
                LayoutIdea.RotationY = 180;               
                await LayoutIdea.RotateYTo(0, 1000, Easing.CubicOut);
                LayoutIdea.AnchorX = 0.5;
                EdiTexto.Text = ideaText;
                EdiTexto.TextColor = Color.Gray;
            }
        }

        /// <summary>
        /// Hardware back press: the chronometer is always hidden. When a media panel is open, the
        /// idea panel is restored and true is returned so the press doesn't leave the page.
        /// Otherwise default navigation runs. The rotation is started without waiting, since this
        /// override is synchronous.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Cronometro.IsVisible = false;
            if (!LayoutIdea.IsVisible)
            {               
                LayoutAudio.IsVisible = false;
                LayoutAudio.HeightRequest = 0;                
                LayoutFoto.IsVisible = false;
                LayoutFoto.HeightRequest = 0;                
                LayoutVideo.IsVisible = false;
                LayoutVideo.HeightRequest = 0;                
                LayoutIdea.IsVisible = true;
                LayoutIdea.AnchorX = 0;
                LayoutIdea.RotationY = 180;
                LayoutIdea.RotateYTo(0, 1000, Easing.CubicOut);
                LayoutIdea.AnchorX = 0.5;
                EdiTexto.Text = ideaText;
                EdiTexto.TextColor = Color.Gray;

                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
