/*
 * Admin page of the point-of-sale app. It loads persisted settings into its controls and saves
 * them back, uploads unsent sales to the server one sale at a time, adds cash to the register
 * (Suprimento), and records cash withdrawals (Sangria) after printing a withdrawal receipt on a
 * Bluetooth thermal printer. State is shared through Helpers.Settings (persisted values), App.db
 * (local database of sales and menu) and App.device (the printer connection). The manager in
 * gerente is set only by the constructor that takes it. The report page and the withdrawal receipt
 * both read that manager.
 */
using Acr.UserDialogs;
using Jarvis.Components.Xamarin.Forms.Popups;
using Jarvis.Utils;
using CaldaRio.App.Models;
using CaldaRio.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CaldaRio.App.Views
{
    public partial class Admin : ContentPage
    {
        /// <summary>
        /// Manager who opened the page. It is passed on to RelatorioGeral and printed on withdrawal
        /// receipts, and it stays null when the parameterless constructor is used.
        /// </summary>
        private readonly SenhaAdmin gerente;

        /// <summary>
        /// Fills only the ticket-type picker. Every other control keeps its XAML default, so
        /// pressing Save from this state writes those defaults back to Settings.
        /// </summary>
        public Admin()
        {
            InitializeComponent();
            // The picker items are the boxed values of the TipoFicha enum. Boxed enums compare
            // equal by value, so setting SelectedItem to the stored setting highlights the
            // matching entry.
            pickerTipoFicha.ItemsSource = Enum.GetValues(typeof(Utils.TipoFicha));
            pickerTipoFicha.SelectedItem = Helpers.Settings.TipoFicha;
        }
        /// <summary>
        /// Copies every persisted setting into its control, so the Save button writes back what the
        /// user sees.
        /// </summary>
        public Admin(SenhaAdmin gerente)
        {
            InitializeComponent();
            this.gerente = gerente;
            checkAmbulante.Checked = Helpers.Settings.AtivarModoAmbulante;
            // The numeric production password is shown as text and parsed back by
            // ButtonSalvar_Clicked.
            textSenha.Text = Helpers.Settings.SenhaProducao.ToString();
            textLetra.Text = Helpers.Settings.LetraProducao.ToUpper();
            // The running totals of cash added and withdrawn are formatted as currency here, and
            // each is refreshed by its own button handler after it changes.
            textSuprimento.Text = Helpers.Settings.Suprimento.ToCash();
            textSangria.Text = Helpers.Settings.Sangria.ToCash();
            pickerTipoFicha.ItemsSource = Enum.GetValues(typeof(Utils.TipoFicha));
            pickerTipoFicha.SelectedItem = Helpers.Settings.TipoFicha;
        }


        /// <summary>
        /// Uploads every sale not yet marked as sent. The user confirms first, then each sale is
        /// posted in turn while a percentage is shown. Each accepted sale is flagged in the
        /// database, so a later attempt sends only the rest.
        /// </summary>
        async void Enviar_Clicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Verificando...");
            await Task.Delay(1000);
            // Selecting by the Enviado flag is what makes retries resume where a failed run
            // stopped.
            var vendas = await App.db.AllAsync<Venda>(x => !x.Enviado);
            if (vendas.Any())
            {
                UserDialogs.Instance.HideLoading();
                if (await DisplayAlert(null, "Deseja enviar os dados para o servidor?", "Sim", "Não"))
                {
                    foreach (var venda in vendas)
                    {
                        // Breaks the link from each item back to its sale, so serializing the sale
                        // does not follow a cycle from sale to item and back to the sale.
                        foreach (var vendaProduto in venda.VendaProduto)
                            vendaProduto.Venda = null;
                        // Dates go out in local time: the stored date is the local time of the sale,
                        // and it comes back from the database with no kind, so it is marked local.
                        venda.DataVenda = DateTime.SpecifyKind(venda.DataVenda, DateTimeKind.Local);
                    }
                    UserDialogs.Instance.ShowLoading("Conectando...");
                    await Task.Delay(1000);
                    Jarvis.Utils.JsonResponse response = null;
                    UserDialogs.Instance.ShowLoading("Enviando... 0%");
                    // The list is known to be non-empty inside this branch, so total is at least 1
                    // and the division below cannot be by zero.
                    var total = vendas.Count();
                    var sucesso = true;
                    int i = 0;
                    double porc = 0;
                    foreach (var venda in vendas)
                    {
                        // Each sale is sent as its own request, so one rejected sale does not stop
                        // the others.
                        response = await Jarvis.Connections.Http.HttpAdapter.PostAsync<Jarvis.Utils.JsonResponse>(Helpers.Settings.Servidor, "enviar/vendas_individual/", venda);
                        i++;
                        // Progress is the share of sales processed so far, rounded to one decimal.
                        // Example: with 3 sales, after the second one it is 2 / 3 * 100 = 66.666…,
                        // shown as 66.7%.
                        porc = Math.Round((float)i / total * 100, 1);
                        UserDialogs.Instance.ShowLoading($"Enviando... {porc}%");
                        // A reply that reports failure marks the run as failed but moves on to the
                        // next sale. No reply at all is treated as lost connectivity and ends the
                        // loop.
                        if (response != null)
                        {
                            if (!response.IsSuccess)
                                sucesso = false;
                            else
                            {
                                // The sent flag is saved only after the server accepts the sale,
                                // so a rejected sale stays pending.
                                venda.Enviado = true;
                                await App.db.EditAsync(venda);
                            }
                        }
                        else
                        {
                            sucesso = false;
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert(null, "Não foi possível se conectar ao servidor. Verifique sua conexão com a internet e tente novamente!", "OK");
                            // After the break, the generic failure alert below is also shown,
                            // because sucesso is already false.
                            break;
                        }
                    }
                    UserDialogs.Instance.HideLoading();
                    if (sucesso)
                        await DisplayAlert(null, "Vendas enviadas com sucesso!", "OK");
                    else
                        await DisplayAlert(null, "As vendas não foram enviadas. Tente novamente!", "OK");
                }
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                await DisplayAlert(null, "Nenhuma venda para enviar!", "OK");
            }
        }
        /// <summary>
        /// Opens the general report for the same manager.
        /// </summary>
        async void RelatorioGeral_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RelatorioGeral(gerente));
        }
        /// <summary>
        /// Saves the admin settings. Cash totals are not written here because their own handlers
        /// persist them as soon as they change.
        /// </summary>
        async void ButtonSalvar_Clicked(object sender, EventArgs e)
        {
            // Text that does not parse leaves senha at 0, and 0 is raised to 1, so a password of 0
            // is never stored. Example: "abc" or "0" is saved as 1.
            int.TryParse(textSenha.Text, out int senha);
            if (senha == 0)
                senha++;
            Helpers.Settings.AtivarModoAmbulante = checkAmbulante.Checked;
            Helpers.Settings.SenhaProducao = senha;
            // The letter is trimmed and upper-cased. An empty field stays null through the
            // null-conditional call.
            Helpers.Settings.LetraProducao = textLetra.Text?.Trim().ToUpper();
            // Unboxes the enum value taken from the picker's items.
            Helpers.Settings.TipoFicha = (Utils.TipoFicha)pickerTipoFicha.SelectedItem;
            await DisplayAlert(null, "Alterações salvas com sucesso!", "OK");
        }
        /// <summary>
        /// Adds a manager-entered amount to the persisted Suprimento total, using a single-entry
        /// popup.
        /// </summary>
        async void ButtonSuprimento_Clicked(object sender, EventArgs e)
        {
            // The popup reports whether it is already open, so a second tap does not stack another
            // entry dialog; the flag is cleared as soon as the dialog closes, and a skipped tap
            // leaves it alone.
            if (!Popup.IsOpen)
            {
                // Title, colours, placeholder, required-field message and numeric keyboard are
                // passed in. The result carries whether the user confirmed (Result) and the typed
                // text (Text).
                var result = await Popup.Entry(this, "ADICIONAR VALOR", Color.FromHex("#2196F3"), Color.White, "valor (R$)", "Este campo é obrigatório", Jarvis.Components.Xamarin.Forms.Utils.EntryKeyboardType.Numeric, false);
                Popup.IsOpen = false;
                if (result.Result)
                {
                    // decimal.TryParse uses the device's current culture, so the accepted decimal
                    // separator follows the locale.
                    if (decimal.TryParse(result.Text, out decimal valor))
                    {
                        // Accumulates into the persisted total and refreshes the label at once. No
                        // Save press is needed.
                        Helpers.Settings.Suprimento += valor;
                        textSuprimento.Text = Helpers.Settings.Suprimento.ToCash();
                    }
                    else
                        await DisplayAlert(null, "Informe um valor válido!", "OK");
                }
            }
        }
        /// <summary>
        /// Records a cash withdrawal. It checks that cash is available, asks for the amount and a
        /// confirmation, makes sure a printer is connected, and prints one or two receipts. The
        /// amount is added to the Sangria total only after printing completes.
        /// </summary>
        async void ButtonSangria_Clicked(object sender, EventArgs e)
        {
            // Courtesy sales are left out of the cash available for withdrawal.
            var vendas = await App.db.AllAsync<Venda>(x => x.FormaPagamento != (int)FormaPagamento.Cortesia);
            // Withdrawal is refused only when there are no paid sales and no cash has been added.
            // Cash added alone is enough to allow it.
            if (!vendas.Any() && Helpers.Settings.Suprimento == 0)
            {
                await DisplayAlert(null, "Nenhuma venda realizada!", "OK");
                return;
            }
            // The flag is cleared as soon as the dialog closes, so the early returns below leave
            // it cleared.
            if (!Popup.IsOpen)
            {
                // Uses the same entry popup as the cash-in button, with a different title.
                var result = await Popup.Entry(this, "RETIRAR VALOR", Color.FromHex("#2196F3"), Color.White, "valor (R$)", "Este campo é obrigatório", Jarvis.Components.Xamarin.Forms.Utils.EntryKeyboardType.Numeric, false);
                Popup.IsOpen = false;
                if (result.Result)
                {
                    if (decimal.TryParse(result.Text, out decimal valor))
                    {
                        // The ceiling is the sum of every stored sale read above, sent or not,
                        // plus all cash added, less earlier withdrawals. Example: sales of 40.00
                        // and 25.50 with 10.00 added and 5.00 withdrawn allow at most 70.50.
                        if (valor >  (vendas.Sum(x => x.PrecoTotal) + Helpers.Settings.Suprimento - Helpers.Settings.Sangria))
                        {
                            await DisplayAlert(null, "Não há este valor disponível!", "OK");
                            return;
                        }
                        // Declining the confirmation returns without printing or recording
                        // anything.
                        if (await DisplayAlert(null, "Confirmar a retirada?", "Sim", "Não"))
                        {
                            // Tries to connect to the printer first. The check below then decides
                            // whether printing can go ahead.
                            await App.ConectarImpressora(this);
                            // Without a connected device the withdrawal is not recorded. The user
                            // may be sent to the settings page to connect, and must then start the
                            // withdrawal again.
                            if (App.device == null || !App.device.IsConnected)
                            {
                                if (await DisplayAlert(null, "O dispositivo não está conectado à impressora! Deseja se conectar?", "Sim", "Não"))
                                    await Navigation.PushAsync(new Configuracoes());
                                return;
                            }
                            // Everything from here to the total update runs inside the try. Any
                            // exception from the database or the printer lands in the catch, and
                            // the withdrawal is then not recorded.
                            UserDialogs.Instance.ShowLoading("Imprimindo...");
                            try
                            {
                                // The first menu record supplies the footer text (Rodape3) printed
                                // under the receipt title.
                                var cardapio = await App.db.FirstOrDefaultAsync<Cardapio>();

                                var printer = new Jarvis.Connections.Bluetooth.Thermal.Printer.Printer(App.device);
                                // Receipt layout: title, copy marker, footer text, then manager,
                                // operator, device id and date/time, then the amount in large
                                // type, then signature lines for operator and manager and a cut
                                // line.
                                await printer.PrintCustom("SANGRIA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                await printer.PrintCustom("1a VIA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Tiny, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                await printer.PrintCustom(cardapio.Rodape3, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Tiny, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                await printer.PrintLineDivider();
                                await printer.PrintTextNewLine("GERENTE: " + gerente.Nome, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                                await printer.PrintTextNewLine("OPERADOR: " + Helpers.Settings.Operador.Nome, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                                await printer.PrintTextNewLine("IMEI: " + Helpers.Settings.Operador.DispositivoId.ToUpper(), Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                                await printer.PrintDateTime(Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                                await printer.PrintLineDivider();
                                await printer.PrintCustom(valor.ToCash(), Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                await printer.PrintLineDivider();
                                // These blank lines leave room above the operator's signature
                                // line.
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintLineDivider();
                                await printer.PrintTextNewLine("ASS. OPERADOR", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintLineDivider();
                                await printer.PrintTextNewLine("ASS. GERENTE", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintTextNewLine("CORTE AQUI", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                await printer.PrintLineDivider();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                // The loading dialog is hidden before asking about a second copy,
                                // so the question is not covered.
                                UserDialogs.Instance.HideLoading();
                                // The second copy prints the same layout with only the marker
                                // changed to "2a VIA". It reuses the same printer object and
                                // amount.
                                if (await DisplayAlert(null, "Deseja imprimir a 2ª via?", "Sim", "Não"))
                                {
                                    UserDialogs.Instance.ShowLoading("Imprimindo...");
                                    await printer.PrintCustom("SANGRIA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                    await printer.PrintCustom("2a VIA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Tiny, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                    await printer.PrintCustom(cardapio.Rodape3, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Tiny, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                    await printer.PrintLineDivider();
                                    await printer.PrintTextNewLine("GERENTE: " + gerente.Nome, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                                    await printer.PrintTextNewLine("OPERADOR: " + Helpers.Settings.Operador.Nome, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                                    await printer.PrintTextNewLine("IMEI: " + Helpers.Settings.Operador.DispositivoId.ToUpper(), Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                                    await printer.PrintDateTime(Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                                    await printer.PrintLineDivider();
                                    await printer.PrintCustom(valor.ToCash(), Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                    await printer.PrintLineDivider();
                                    await printer.PrintNewLine();
                                    await printer.PrintNewLine();
                                    await printer.PrintNewLine();
                                    await printer.PrintLineDivider();
                                    await printer.PrintTextNewLine("ASS. OPERADOR", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                    await printer.PrintNewLine();
                                    await printer.PrintNewLine();
                                    await printer.PrintNewLine();
                                    await printer.PrintLineDivider();
                                    await printer.PrintTextNewLine("ASS. GERENTE", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                    await printer.PrintNewLine();
                                    await printer.PrintNewLine();
                                    await printer.PrintTextNewLine("CORTE AQUI", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                                    await printer.PrintLineDivider();
                                    await printer.PrintNewLine();
                                    await printer.PrintNewLine();
                                    await printer.PrintNewLine();
                                    UserDialogs.Instance.HideLoading();
                                }
                                // Recorded only after the first copy, and the optional second one,
                                // printed without an exception. This lowers the amount available
                                // to the next withdrawal.
                                Helpers.Settings.Sangria += valor;
                                textSangria.Text = Helpers.Settings.Sangria.ToCash();
                            }
                            catch
                            {
                                // Any failure inside the try ends here. The loading dialog is
                                // closed and a print error is reported, and the Sangria total is
                                // left unchanged.
                                UserDialogs.Instance.HideLoading();
                                await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");
                            }
                        }
                        else
                            return;
                    }
                    else
                        await DisplayAlert(null, "Informe um valor válido!", "OK");
                }
            }
        }
    }
}
