/*
 * A Xamarin.Forms page that checks tickets by QR code. The validate button hides the previous
 * result and opens a ZXing scanner page that accepts only QR codes. The first scan closes that
 * page and sends the decoded text, together with the operator and device ids from Settings, to the
 * server's ticket validation endpoint. The status in the reply sets the label text, color and
 * image, and the result layout appears again only after a reply is deserialized. The exit button
 * clears app data and returns to the login page.
 */
namespace CaldaRio.App.Views
{
    using System;
    using System.Collections.Generic;

    using ZXing;
    using ZXing.Mobile;
    using ZXing.Net.Mobile.Forms;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using CaldaRio.App.Helpers;
    using CaldaRio.Utils.Models;

    using Acr.UserDialogs;

    using Jarvis.Connections.Http;
    using Jarvis.Utils;

    using System.Threading.Tasks;
    using CaldaRio.Utils;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeConferenciaIngresso : ContentPage
    {
        public HomeConferenciaIngresso()
        {
            InitializeComponent();
        }

        private async void ButtonValidar_Clicked(object sender, EventArgs e)
        {
            // The number and sector are cleared here because only a valid ticket refills them. A
            // failed request or a non-valid status therefore never shows the previous ticket's
            // details.
            layout.IsVisible = false;

            labelNumero.Text = null;
            labelSetor.Text = null;

            MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions()
            {
                AutoRotate = false,
                UseFrontCameraIfAvailable = false,
                TryHarder = true,
                PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.QR_CODE }
            };

            ZXingScannerPage zXingScannerPage = new ZXingScannerPage(options: options)
            {
                Title = "Aproxime o QRCode"
            };

            zXingScannerPage.OnScanResult += (Result result) =>
            {
                // Scanning is turned off first so more frames do not raise results for the same
                // code while the scanner page is being popped.
                zXingScannerPage.IsScanning = false;

                // Popping the page and showing alerts are moved onto the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();

                    // Any exception from Validar leads to the same invalid QR code alert, whatever
                    // its cause, such as the request, deserialization or missing operator
                    // settings.
                    try
                    {
                        await this.Validar(result.Text);
                    }
                    catch (Exception)
                    {
                        await DisplayAlert(null, "QRCode inválido!", "OK");
                    }
                });
            };

            await Navigation.PushAsync(zXingScannerPage);
        }

        private async void ButtonSair_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(null, "Deseja sair do aplicativo?", "Sim", "Não"))
            {
                await App.LimparDados();

                // If this page is the root, PopToRootAsync leaves it on the stack. Pushing Login
                // and then removing this page leaves Login as the only page.
                await Navigation.PopToRootAsync();
                await Navigation.PushAsync(new Login());

                Navigation.RemovePage(this);
            }
        }

        private async Task Validar(string codigo)
        {
            ValidarIngressoRequest model = new ValidarIngressoRequest()
            {
                OperadorId = Settings.Operador.Id,
                DispositivoId = Settings.Operador.DispositivoId,
                Codigo = codigo
            };

            UserDialogs.Instance.ShowLoading("Conectando...");

            var response = await HttpAdapter.PostAsync<JsonResponse>(
                Settings.Servidor, 
                "validar/ingresso/", 
                model);

            // The loading dialog is hidden before any alert below so that it does not cover the
            // message.
            UserDialogs.Instance.HideLoading();

            // A null response is treated as a connection failure.
            if (response == null)
            {
                await DisplayAlert(null, "Não foi possível se contectar ao servidor. Por favor, tente novamente.", "OK");

                return;
            }

            if (!response.IsSuccess)
            {
                await DisplayAlert(null, response.Message, "OK");

                return;
            }

            var validacao = response.Deserialize<ValidarIngressoResponse>();

            // A status with no case here keeps the status text and image from the previous
            // validation, yet the layout is still shown below.
            switch (validacao.Status)
            {
                case StatusIngresso.VALIDO:
                    labelStatus.Text = "VÁLIDO";
                    labelStatus.TextColor = Color.FromHex("#43A047");

                    image.Source = "ingresso_valido";

                    // Only valid tickets show their number and sector.
                    labelNumero.Text = validacao.Numero;
                    labelSetor.Text = validacao.Setor;

                    break;

                case StatusIngresso.JA_UTILIZADO:
                    labelStatus.Text = "JÁ UTILIZADO";
                    labelStatus.TextColor = Color.FromHex("#FBC02D");

                    image.Source = "ingresso_ja_utilizado";

                    break;

                case StatusIngresso.DESABILITADO:
                    labelStatus.Text = "DESABILITADO";
                    labelStatus.TextColor = Color.FromHex("#D32F2F");

                    image.Source = "ingresso_desabilitado";

                    break;

                case StatusIngresso.NAO_ENCONTRADO:
                    labelStatus.Text = "NÃO ENCONTRADO";
                    labelStatus.TextColor = Color.FromHex("#607D8B");

                    image.Source = "ingresso_nao_encontrado";

                    break;
            }

            layout.IsVisible = true;
        }
    }
}
