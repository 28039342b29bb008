/*
 * Runs a ticket-sale confirmation page for one sector of an event. It keeps the total and the
 * change up to date as the quantity, payment method and cash received change. On confirmation it
 * asks for a manager password for courtesy sales, checks that the thermal printer answers, posts
 * the sale to the server and prints one ticket per sale record returned. The ticket and event
 * passed to the constructor are kept for the page's life and feed both the request and the printed
 * text. PrecoTotal is shared by the counter, picker and cash-entry handlers.
 */
using Acr.UserDialogs;
using Jarvis.Components.Xamarin.Forms.Popups;
using Jarvis.Connections.Bluetooth.Thermal.Printer;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using Jarvis.Connections.Http;
using Jarvis.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.Utils;
using CaldaRio.Utils.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmarIngresso : ContentPage
    {
        private IngressoResponse ingresso;
        private EventoResponse evento;
        /// <summary>
        /// Unit price times current quantity. It stays the full amount for Cortesia too, where only
        /// the displayed total is forced to zero.
        /// </summary>
        private decimal PrecoTotal;

        public ConfirmarIngresso(IngressoResponse ingresso, EventoResponse evento)
        {
            InitializeComponent();

            this.ingresso = ingresso;
            this.evento = evento;
            // Uses the counter's initial quantity, so the first total matches what the counter
            // shows before any click.
            this.PrecoTotal = ingresso.Preco * this.contador.Qnt;

            labelSetor.Text = ingresso.Setor;
            labelObservacao.Text = ingresso.Observacao;
            labelTotal.Text = PrecoTotal.ToCash();

            pickerPagamento.ItemsSource = Enum.GetValues(typeof(FormaPagamento));
            // Preselects the third value of FormaPagamento in declaration order.
            pickerPagamento.SelectedIndex = 2;
        }

        /// <summary>
        /// The int argument is taken as the new quantity. For a price of 25.00 and quantity 3,
        /// PrecoTotal becomes 75.00, and a received text of "100" gives change of 25.00.
        /// </summary>
        private void Contador_Clicked(object sender, int e)
        {
            PrecoTotal = ingresso.Preco * e;

            if ((FormaPagamento)pickerPagamento.SelectedItem == FormaPagamento.Cortesia)
                labelTotal.Text = "R$ 0,00";
            else
                labelTotal.Text = PrecoTotal.ToCash();

            // Change is recomputed here too, so the amount owed follows quantity changes without
            // retyping the cash received. Text that does not parse shows zero change.
            if (Decimal.TryParse(textRecebido.Text, out var recebido))
            {
                labelTroco.Text = (recebido - PrecoTotal).ToCash();
            }
            else
            {
                labelTroco.Text = "R$ 0,00";
            }
        }

        private void PickerPagamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a FormaPagamento selection is handled, so a null SelectedItem during setup is
            // ignored.
            if (sender is Picker picker && picker.SelectedItem is FormaPagamento forma)
            {
                // The cash-received layout is shown only for Dinheiro, the one method where change
                // applies.
                if (forma == FormaPagamento.Dinheiro)
                {
                    layout.IsVisible = true;
                }
                else
                {
                    layout.IsVisible = false;
                }

                if (forma == FormaPagamento.Cortesia)
                    labelTotal.Text = "R$ 0,00";
                else
                    labelTotal.Text = PrecoTotal.ToCash();
            }
        }

        private void TextRecebido_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Received minus PrecoTotal can be negative when too little cash is entered, for
            // example 50 received against 75.00 gives -25.00.
            if (Decimal.TryParse(e.NewTextValue, out var recebido))
            {
                labelTroco.Text = (recebido - PrecoTotal).ToCash();
            }
            else
            {
                labelTroco.Text = "R$ 0,00";
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // A zero quantity ends the handler before any dialog, printer or server call.
            if (contador.Qnt < 1)
                return;

            // The payment method is read once here and used later for the price line and the
            // manager line on each ticket.
            var IsCortesia = (FormaPagamento)Enum.Parse(typeof(FormaPagamento), (pickerPagamento.SelectedItem).ToString()) == FormaPagamento.Cortesia;

            Models.SenhaAdmin gerente = null;

            if (!await DisplayAlert(null, "Confirmar o pedido?", "Sim", "Não"))
                return;

            if (IsCortesia)
            {
                // If a password popup is already open, this click closes it and stops instead of
                // opening a second one.
                if (Popup.IsOpen)
                {
                    Popup.IsOpen = false;
                    return;
                }

                var senha = await Popup.Entry(this, "GERENTE", Color.FromHex("#2196F3"), Color.White, "senha", "Este campo é obrigatório", Jarvis.Components.Xamarin.Forms.Utils.EntryKeyboardType.Numeric, true);

                // A cancelled popup ends the sale with no server call.
                if (!senha.Result)
                {
                    Popup.IsOpen = false;
                    return;
                }

                // Looks the password up in the local database among courtesy-type entries only,
                // taking the first match. No match leaves gerente null.
                gerente = App.db.All<Models.SenhaAdmin>(x => x.Tipo == (int)Utils.TipoSenhaAdmin.CORTESIA).FirstOrDefault(x => x.Senha == senha.Text);

                if (gerente == null)
                {
                    await DisplayAlert(null, "Senha incorreta!", "OK");

                    Popup.IsOpen = false;
                    return;
                }
            }

            var error = 0;

            // Prints a blank line as a probe of the current printer connection. Any exception
            // marks it as broken.
            try
            {
                var printer = new Printer(App.device);
                await printer.PrintNewLine();
            }

            catch { error = 1; }

            // A failed probe drops the existing connection before reconnecting. ConectarImpressora
            // then runs whether or not the probe failed.
            if (error == 1 && App.device != null)
                await App.device.Disconnect();

            await App.ConectarImpressora(this);

            // The sale is not sent unless a connected printer is present. This way a sale is only
            // recorded when tickets can be printed.
            if (App.device == null || !App.device.IsConnected)
            {
                if (await DisplayAlert(null, "O dispositivo não está conectado à impressora! Deseja se conectar?", "Sim", "Não"))
                {
                    await Navigation.PushAsync(new Configuracoes());
                }

                return;
            }

            // GerenteId is set only on the courtesy path. For other methods it is null.
            var viewModel = new VendaIngressoRequest
            {
                IngressoId = ingresso.Id,
                Qnt = contador.Qnt,
                OperadorId = Settings.Operador.Id,
                DispositivoId = Settings.Operador.DispositivoId,
                GerenteId = gerente?.Id,
                FormaPagamento = (int)(Enum.Parse(typeof(FormaPagamento), (pickerPagamento.SelectedItem).ToString()))
            };

            UserDialogs.Instance.ShowLoading("Conectando...");

            var response = await HttpAdapter.PostAsync<JsonResponse>(Settings.Servidor, "enviar/vendas_ingressos/", viewModel);

            UserDialogs.Instance.HideLoading();

            // A null response is treated as the server not being reached. A response that was not
            // successful shows the server's own message.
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

            // Each element of this list is printed as one ticket with its own number, code and
            // sale time.
            var lista = response.Deserialize<List<VendaIngressoResponse>>();

            UserDialogs.Instance.ShowLoading("Imprimindo...");

            Printer printer2 = new Printer(App.device);

            // The event logo is downloaded once and reused for every ticket.
            var logo = await FileService.TryDownloadImage(evento.UrlImagem);

            try
            {
                foreach (var item in lista)
                {
                    // A QR code is generated from each ticket's code on every pass, even when
                    // ImprimirQrCode is false.
                    var qr_code = await DependencyService.Get<Utils.IQRCode>().Generate(item.Codigo);

                    if (ingresso.ImprimirImagem)
                    {
                        await printer2.PrintImage(logo);
                    }

                    await printer2.PrintCustom($" {evento.Nome?.RemoveAccentuation()} ", PrintFontSize.Large, PrintAlignment.Center);
                    await printer2.PrintCustom($"  {evento.Local?.RemoveAccentuation()}  ", PrintFontSize.Normal, PrintAlignment.Center);

                    // The ticket's own date takes precedence over the event date.
                    await printer2.PrintCustom((ingresso.Data ?? evento.Data).ToString("dd/MM/yyyy - HH:mm"), PrintFontSize.Normal, PrintAlignment.Center);
                    await printer2.PrintCustom($"  {item.Numero}  ", PrintFontSize.Normal, PrintAlignment.Center);

                    await printer2.PrintNewLine();

                    await printer2.PrintCustom($" {ingresso.Setor?.RemoveAccentuation()} ", PrintFontSize.Large, PrintAlignment.Center);
                    await printer2.PrintCustom($"  {ingresso.Observacao?.RemoveAccentuation()}  ", PrintFontSize.Normal, PrintAlignment.Center);
                    // Prints the unit price on each ticket, not the sale total, or "CORTESIA" for
                    // courtesy sales.
                    await printer2.PrintCustom(IsCortesia ? "CORTESIA" : ingresso.Preco.ToCash(), PrintFontSize.Large, PrintAlignment.Center);

                    if (IsCortesia)
                    {
                        // gerente is non-null here because the courtesy path returns earlier when
                        // no password matched.
                        await printer2.PrintCustom("GERENTE: " + gerente.Nome.ToUpper(), PrintFontSize.Normal, PrintAlignment.Center);
                    }

                    if (ingresso.ImprimirQrCode)
                    {
                        await printer2.PrintImage(qr_code, 240);
                    }

                    // Each footer line is printed only when it has text other than whitespace.
                    if (!String.IsNullOrEmpty(evento.Rodape1?.Trim()))
                    {
                        await printer2.PrintCustom($"  {evento.Rodape1?.RemoveAccentuation()}  ", PrintFontSize.Normal, PrintAlignment.Left);
                    }
                    if (!String.IsNullOrEmpty(evento.Rodape2?.Trim()))
                    {
                        await printer2.PrintCustom($"  {evento.Rodape2?.RemoveAccentuation()}  ", PrintFontSize.Normal, PrintAlignment.Left);
                    }
                    if (!String.IsNullOrEmpty(evento.Rodape3?.Trim()))
                    {
                        await printer2.PrintCustom($"  {evento.Rodape3?.RemoveAccentuation()}  ", PrintFontSize.Normal, PrintAlignment.Left);
                    }

                    await printer2.PrintCustom($"  TERMINAL: {Settings.Operador.DispositivoId.ToUpper()}  ", PrintFontSize.Normal, PrintAlignment.Left);
                    await printer2.PrintCustom($"  PROMOTER: {Settings.Operador.Nome.ToUpper()}  ", PrintFontSize.Normal, PrintAlignment.Left);
                    await printer2.PrintCustom($"  {item.DataVenda.ToString("dd/MM/yyyy - HH:mm:ss")}  ", PrintFontSize.Normal, PrintAlignment.Left);

                    // Ends each ticket with a cut marker, a divider and blank lines so it can be
                    // torn off separately.
                    await printer2.PrintNewLine();
                    await printer2.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
                    await printer2.PrintLineDivider();

                    await printer2.PrintNewLine();
                    await printer2.PrintNewLine();
                    await printer2.PrintNewLine();
                }

                // The loading dialog is hidden before navigating back, then the success message is
                // shown.
                UserDialogs.Instance.HideLoading();

                await Navigation.PopAsync();

                await DisplayAlert(null, "Venda finalizada com sucesso!", "OK");
            }
            catch
            {
                UserDialogs.Instance.HideLoading();

                await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");

                // The server has already recorded the sale, so the page is closed as on success
                // and confirming again cannot sell the same tickets twice.
                await Navigation.PopAsync();
            }
        }
    }
}
