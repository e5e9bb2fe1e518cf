/*
 * Login screen that fills in saved credentials from the IRemember service, encrypts
 * "username+password" with a random salt, and sends the ciphertext and salt as Base64 path
 * segments to a REST login endpoint. A reply of exactly "true" opens SelectMenu for that user and,
 * when the switch is on, replaces any stored credentials with the new pair. A reply of "false",
 * any other reply, empty fields, no connection or an exception each show an alert instead. The
 * clicked counter keeps a second tap from starting another login while one is running.
 */
using IdeasApp.Interfaces;
using Plugin.Connectivity;
using System;
using System.Net.Http;
using Xamarin.Forms;


namespace IdeasApp
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Tracks whether the store holds credentials; it is re-read before saving so that an old
        /// pair is deleted first.
        /// </summary>
        private bool doCredentialsExist;
        /// <summary>
        /// Latest state of the remember-me switch, set by IsChecked; it is read only after a
        /// successful login.
        /// </summary>
        bool isOn;
        IRemember storeService;
        /// <summary>
        /// Counts login taps. Only the tap that raises it to 1 runs a login, and the count returns
        /// to 0 only when that login finishes.
        /// </summary>
        int clicked = 0;

        public MainPage()
        {
            InitializeComponent();
            // The platform implementation resolved here is used both to prefill the fields and to
            // store credentials later.
            storeService = DependencyService.Get<IRemember>();
            doCredentialsExist = storeService.DoCredentialsExist();

            if (doCredentialsExist)
            {
                username.Text = storeService.UserName;
                password.Text = storeService.Password;


            }
        }

        public void IsChecked(object sender, ToggledEventArgs e)
        {
            isOn = e.Value;

        }

        public async void LoginEvent()
        {
            clicked++;
            if (clicked == 1)
            {
                ActInd.IsRunning = true;
                ActInd.IsVisible = true;
                        //Datos de Login
                        string Credenciales = username.Text + "+" + password.Text;

                        //Clave para Cifrado/Descifrado
                        string key = "ENCRYPTION_KEY_PLACEHOLDER";

                        //SAl Randomica
                        var salt = Crypto.CreateSalt(8);

                        //Generacion de Valores Restringidos para URL
                        string valor = Convert.ToBase64String(Crypto.EncryptAes(Credenciales, key, salt));
                        string valor2 = Convert.ToBase64String(salt);
                        // Standard Base64 can contain '/', which would split the value across URL
                        // path segments. The loop below draws new salts until neither the
                        // ciphertext nor the salt encoding contains one.
                        bool existe = valor.Contains("/");
                        bool existe2 = valor2.Contains("/");
                        while (existe == true || existe2 == true)
                        {
                            salt = Crypto.CreateSalt(8);
                            valor = Convert.ToBase64String(Crypto.EncryptAes(Credenciales, key, salt));
                            valor2 = Convert.ToBase64String(salt);
                            existe = valor.Contains("/");
                            existe2 = valor2.Contains("/");
                        }
                // Encryption has already run at this point, so it happens even when the device is
                // offline or the fields are empty.
                if (CrossConnectivity.Current.IsConnected)
                        
                { 
                    try
                    {
                        if (!String.IsNullOrEmpty(username.Text) && !String.IsNullOrEmpty(password.Text))

                        {
                        HttpClient client = new HttpClient();
                        //Rest Service
                        string APIURL1 = "http://203.0.113.10:4567/HelloApp/api/login/" + valor + "/" + valor2;
                        var response = await client.GetAsync(APIURL1);

                        // The body is compared as exact text. For example, "True" or a quoted
                        // "\"true\"" falls to the generic failure branch.
                        var content = await response.Content.ReadAsStringAsync();
                    

                            //Recibo Respuesta del Server
                            string mensaje = content;



                            if (mensaje == "true")
                            {

                                if (isOn)
                                {
                                    // Re-queried because the store may have changed since the page
                                    // was built.
                                    doCredentialsExist = storeService.DoCredentialsExist();


                                    if (doCredentialsExist)
                                    {
                                        storeService.DeleteCredentials();
                                    }

                                    storeService.SaveCredentials(username.Text, password.Text);
                                }
                                ActInd.IsRunning = false;
                                var SelectM = new SelectMenu();
                                // SelectMenu gets the user name before it is pushed so that its
                                // buttons can pass the name on.
                                SelectM.UserName(username.Text);
                                await Navigation.PushAsync(SelectM);

                            }
                            else if (mensaje == "false")
                            {
                                ActInd.IsRunning = false;
                                await DisplayAlert("Sesión", "Usuario ó Contraseña Invalidos!", "OK");

                            }
                            else
                            {
                                ActInd.IsRunning = false;
                                await DisplayAlert("Sesión", "Validación de Credenciales Fallida! Por Favor Intente de Nuevo", "OK");
                            }
                        }
                        else
                        {
                            ActInd.IsRunning = false;
                            await DisplayAlert("Sesion", "Por favor ingrese un Usuario y Contraseña", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the request or from reading the body land here, with the
                        // exception message added to the alert.
                        ActInd.IsRunning = false;
                        await DisplayAlert("Error", "Validación de Credenciales Fallida! Por Favor Intente de Nuevo. ! " + ex.Message, "Ok");
                    }
                }
                    else
                    {
                        ActInd.IsRunning = false;
                        await DisplayAlert("Error", "Conexión a internet no disponible, verifique su conectividad con la red! ", "Ok");
                    }
                // This is reached after every branch of the connectivity and try blocks, so the
                // next tap can start a new attempt.
                clicked = 0;
            }

        }

        public void OnLoginClicked(object sender, EventArgs e)
        {
            // Not awaited: the handler returns at once while LoginEvent keeps running.
            LoginEvent();
        }
    }
    
}
