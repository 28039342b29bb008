/*
 * Login page that, on appearing, offers to open the app store when the installed app is not the
 * latest version. On button press it posts the lowercased, trimmed credentials plus the device id
 * to the server's auth/login endpoint. A successful response is deserialized into the stored
 * operator, whose type picks the home page to push before the login page removes itself.
 * Version-check errors are only logged, and a null response shows a connection alert.
 */
using System;
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using Jarvis.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using CaldaRio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            try
            {
                // Any exception from the version check or the store launch is caught and logged,
                // so the page still appears normally.
                if (!await Plugin.LatestVersion.CrossLatestVersion.Current.IsUsingLatestVersion())
                {
                    if (await DisplayAlert(null, "Há uma nova versão disponível. Deseja fazer o download agora?", "Sim", "Não"))
                        await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
                }
            }
            catch (Exception ex)
            {
                Print.Error("Exception: " + ex.Message, "Log");
            }
            

            base.OnAppearing();
        }

        private async void Login_ButtonClicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Conectando...");

            // Both login and password are lowercased and trimmed, so typing "Abc " or "abc" sends
            // the same value.
            var request = new Usuario
            {
                Login = login.UsernameText.ToLower().Trim(),
                Senha = login.PasswordText.ToLower().Trim(),
                DispositivoId = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id
            };

            var response = await HttpAdapter.PostAsync<JsonResponse>(Settings.Servidor, "auth/login/", request);

            UserDialogs.Instance.HideLoading();

            if (response != null)
            {
                if (!response.IsSuccess)
                    await DisplayAlert(null, response.Message, "OK");
                else
                {
                    // The deserialized user is kept in settings, and its type selects which home
                    // page follows.
                    Settings.Operador = response.Deserialize<Usuario>();

                    switch (Settings.Operador.Tipo)
                    {
                        case TipoUsuario.Operacional:
                            await Navigation.PushAsync(new Home());
                            break;
                        case TipoUsuario.PDVIngresso:
                            await Navigation.PushAsync(new HomeIngresso());
                            break;
                        case TipoUsuario.ConferenciaIngresso:
                            // Only this user type sets the logged-in flag here.
                            Settings.Logado = true;
                            await Navigation.PushAsync(new HomeConferenciaIngresso());
                            break;                        
                    }

                    // Removing the login page after the push keeps Back from returning to it.
                    Navigation.RemovePage(this);
                }
            }
            else
                await DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
        }

        async void LinkLabel_Clicked(object sender, EventArgs e)
        {
            // Opened modally, so closing it returns to this login page.
            await Navigation.PushModalAsync(new Sobre());
        }
    }
}
