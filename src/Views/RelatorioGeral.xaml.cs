/*
 * Turns a button press into a general sales report. It builds a time range from two date pickers
 * and two time pickers, posts it with the current operator's id to the server's "buscar/vendas/"
 * route, and, if the user agrees, prints the result on a Bluetooth thermal printer. The reply
 * becomes a RelatorioFichaResponse with four item lists: sales, courtesies, cancelled and
 * cancelled courtesies. Each list prints as its own section, followed by that section's totals and
 * count. The printer comes from App.ConectarImpressora and App.device, and the first Cardapio row
 * in the local database supplies the logo path and the header footer text.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Bluetooth.Thermal.Printer;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using Jarvis.Connections.Http;
using Jarvis.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using CaldaRio.Utils.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RelatorioGeral : ContentPage
    {
        /// <summary>
        /// Manager handed in by the caller; in this page's code only its Nome is read, for the
        /// printed header.
        /// </summary>
        private readonly SenhaAdmin gerente;

        public RelatorioGeral(SenhaAdmin gerente)
        {
            // Must run before anything reads dataInicio, horaInicio, dataTermino or horaTermino,
            // because those controls are created by the XAML part of the class.
            InitializeComponent();
            this.gerente = gerente;
        }

        /// <summary>
        /// Runs the whole flow: request, confirm, connect, print. Only the printing steps sit
        /// inside the try block, so a failed print is reported with an alert while earlier steps
        /// are not wrapped.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Takes the day from the DatePicker and the hours and minutes from the TimePicker,
            // with seconds set to zero. For example, a picked day with a time of 14:30 becomes
            // that day at 14:30:00.
            var inicio = new DateTime(dataInicio.Date.Year, dataInicio.Date.Month, dataInicio.Date.Day, horaInicio.Time.Hours, horaInicio.Time.Minutes, 0);
            var termino = new DateTime(dataTermino.Date.Year, dataTermino.Date.Month, dataTermino.Date.Day, horaTermino.Time.Hours, horaTermino.Time.Minutes, 0);

            var data = new RelatorioFichaRequest()
            {
                OperadorId = Settings.Operador.Id,
                DataInicio = DateTime.SpecifyKind(inicio, DateTimeKind.Local),
                DataTermino = DateTime.SpecifyKind(termino, DateTimeKind.Local)
            };

            UserDialogs.Instance.ShowLoading("Conectando...");
            // Keeps the "Conectando..." dialog on screen for one second before the request starts.
            await Task.Delay(1000);

            // A null response means the server could not be reached and goes to the final else. A
            // response with IsSuccess false shows the server's own Message instead.
            var response = await HttpAdapter.PostAsync<JsonResponse>(Settings.Servidor, "buscar/vendas/", data);
            UserDialogs.Instance.HideLoading();

            if (response != null)
            {
                if (response.IsSuccess)
                {
                    // The reply is deserialized before the print question; if the user answers
                    // "Não", the handler ends without doing anything else.
                    var relatorioFichaResponse = response.Deserialize<RelatorioFichaResponse>();
                    var confirm = await DisplayAlert(null, "Imprimir relatório?", "Sim", "Não");

                    if (confirm)
                    {
                        await App.ConectarImpressora(this);

                        // Checks again after the connection attempt. If there is still no
                        // connected device, the user may open Configuracoes, and the handler
                        // returns without printing in either case.
                        if (App.device == null || !App.device.IsConnected)
                        {
                            if (await DisplayAlert(null, "O dispositivo não está conectado à impressora! Deseja se conectar?", "Sim", "Não"))
                                await Navigation.PushAsync(new Configuracoes());

                            return;
                        }

                        UserDialogs.Instance.ShowLoading("Imprimindo...");

                        // Set to 1 only by the catch. The finally then hides the loading dialog
                        // and shows the error alert, while on success the try block does both
                        // itself.
                        var erro = 0;

                        try
                        {
                            // The first Cardapio row supplies the logo path (UrlImagem) and the
                            // footer text Rodape3 printed under the title.
                            var cardapio = await App.db.FirstOrDefaultAsync<Cardapio>();
                            var printer = new Printer(App.device);

                            FileService.TryReadImage(cardapio.UrlImagem, out byte[] bytesLogo);

                            await printer.PrintImage(bytesLogo);
                            await printer.PrintLineDivider();
                            await printer.PrintCustom("RELATORIO GERAL", PrintFontSize.Large, PrintAlignment.Center);
                            await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);
                            await printer.PrintLineDivider();
                            await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}", PrintAlignment.Left);
                            await printer.PrintTextNewLine($"OPERADOR: {Settings.Operador.Nome}", PrintAlignment.Left);
                            // The device id is printed in upper case under the label IMEI.
                            await printer.PrintTextNewLine($"IMEI: {Settings.Operador.DispositivoId.ToUpper()}", PrintAlignment.Left);
                            await printer.PrintDateTime(PrintAlignment.Left);
                            await printer.PrintLineDivider();
                            await printer.PrintTextNewLine("VENDA", PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            // Each item prints its quantity padded to four digits and its name on
                            // the left, with its total price formatted by ToCash(2) on the right.
                            // For example, Quantidade 3 and Nome "X" give "0003 X". The
                            // description gets its own line only when it is non-null and not blank
                            // after trimming.
                            foreach (var item in relatorioFichaResponse.ListaVendas)
                            {
                                await printer.PrintLeftRightAlign($"{item.Quantidade:0000} {item.Nome}", item.PrecoTotal.ToCash(2));

                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                    await printer.PrintTextNewLine(item.Descricao, PrintAlignment.Left);
                            }

                            await printer.PrintLineDivider();
                            // Breaks the sales amount down by payment type (cash, debit, credit),
                            // then prints the sale count.
                            await printer.PrintLeftRightAlign("DINHEIRO", relatorioFichaResponse.Dinheiro.ToCash(2));
                            await printer.PrintLeftRightAlign("DEBITO", relatorioFichaResponse.Debito.ToCash(2));
                            await printer.PrintLeftRightAlign("CREDITO", relatorioFichaResponse.Credito.ToCash(2));
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", $"{relatorioFichaResponse.QntVendas}");
                            await printer.PrintLineDivider();
                            // The sales grand total is printed large and centred, using ToCash(0)
                            // rather than the two-decimal form used on every other line.
                            await printer.PrintCustom(relatorioFichaResponse.Vendas.ToCash(0), PrintFontSize.Large, PrintAlignment.Center);
                            await printer.PrintLineDivider();
                            await printer.PrintTextNewLine("CORTESIA", PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            // Courtesy items use the same line layout as sales, followed by their
                            // total and count.
                            foreach (var item in relatorioFichaResponse.ListaCortesias)
                            {
                                await printer.PrintLeftRightAlign($"{item.Quantidade:0000} {item.Nome}", item.PrecoTotal.ToCash(2));

                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                    await printer.PrintTextNewLine(item.Descricao, PrintAlignment.Left);
                            }

                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("TOTAL", relatorioFichaResponse.Cortesia.ToCash(2));
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", $"{relatorioFichaResponse.QntCortesias}");
                            await printer.PrintLineDivider();
                            await printer.PrintTextNewLine("CANCELADO", PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            // Cancelled items use the same layout, followed by the cancelled total
                            // and count.
                            foreach (var item in relatorioFichaResponse.ListaCancelados)
                            {
                                await printer.PrintLeftRightAlign($"{item.Quantidade:0000} {item.Nome}", item.PrecoTotal.ToCash(2));

                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                    await printer.PrintTextNewLine(item.Descricao, PrintAlignment.Left);
                            }

                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("TOTAL", relatorioFichaResponse.Cancelado.ToCash(2));
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", $"{relatorioFichaResponse.QntCancelados}");
                            await printer.PrintLineDivider();
                            await printer.PrintTextNewLine("CORTESIA CANCELADA", PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            // Cancelled courtesies use the same layout again, and their section
                            // closes the item part of the report.
                            foreach (var item in relatorioFichaResponse.ListaCortesiasCanceladas)
                            {
                                await printer.PrintLeftRightAlign($"{item.Quantidade:0000} {item.Nome}", item.PrecoTotal.ToCash(2));

                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                    await printer.PrintTextNewLine(item.Descricao, PrintAlignment.Left);
                            }

                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("TOTAL", relatorioFichaResponse.CortesiaCancelada.ToCash(2));
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", $"{relatorioFichaResponse.QntCortesiaCancelada}");
                            await printer.PrintLineDivider();
                            // Prints the requested range in the dd/MM/yyyy - HH:mm:ss format; the
                            // seconds always show 00 because they were zeroed when the range was
                            // built.
                            await printer.PrintCustom($"DE: {inicio:dd/MM/yyyy - HH:mm:ss}", PrintFontSize.Normal, PrintAlignment.Center);
                            await printer.PrintCustom($"ATE: {termino:dd/MM/yyyy - HH:mm:ss}", PrintFontSize.Normal, PrintAlignment.Center);
                            // Blank lines around the "CORTE AQUI" marker and the last divider push
                            // the printed report past the tear point.
                            await printer.PrintNewLine();
                            await printer.PrintNewLine();
                            await printer.PrintText("CORTE AQUI", PrintAlignment.Center);
                            await printer.PrintNewLine();
                            await printer.PrintLineDivider();
                            await printer.PrintNewLine();
                            await printer.PrintNewLine();
                            await printer.PrintNewLine();
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert(null, "Relatório impresso com sucesso!", "OK");
                        }
                        catch
                        {
                            erro = 1;
                        }
                        finally
                        {
                            // The finally block runs on both paths, but only acts after a caught
                            // exception.
                            if (erro == 1)
                            {
                                UserDialogs.Instance.HideLoading();
                                await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");
                            }
                        }
                    }
                }
                else
                    await DisplayAlert(null, response.Message, "OK");
            }
            else
                await DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
        }
    }
}
