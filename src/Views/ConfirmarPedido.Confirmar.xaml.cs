/*
 * Handles the confirm button on the order page. After the user agrees, it checks a manager
 * password if the payment is a courtesy. It then makes sure the Bluetooth thermal printer answers,
 * stores a Venda with one VendaProduto per unit ordered, and prints tickets whose layout depends
 * on Settings.TipoFicha, AtivarModoAmbulante and AtivarSenhaProducao. The page's Pedidos list and
 * the selected pickerPagamento item feed both the stored sale and the printout, and Settings
 * supplies the operator, device and production-number values. The steps run in a fixed order:
 * password check, printer probe and reconnect, save, print, then advance SenhaProducao, clear
 * Pedidos and return to the root page.
 */
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using CaldaRio.App.Models;
using System.Linq;
using System.Threading.Tasks;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CaldaRio.Utils;
using Jarvis.Connections.Bluetooth.Thermal.Printer;
using Jarvis.Utils;
using System.Collections.Generic;
using Newtonsoft.Json;
using Jarvis.Components.Xamarin.Forms.Popups;
using CaldaRio.App.Helpers;

namespace CaldaRio.App.Views
{
    public partial class ConfirmarPedido : ContentPage
    {
        /// <summary>
        /// Runs as an async void event handler, so nothing awaits it. Saving and printing share one
        /// try block, so a single catch handles a failure in either step.
        /// </summary>
        private async void confirmarBtn_ClickedAsync(object sender, System.EventArgs e)
        {
            bool confirmed = await DisplayAlert(null, "Confirmar o pedido?", "Sim", "Não");
            // Answering Não ends the handler at once. Nothing is stored or printed, and Pedidos is
            // left untouched.
            if (confirmed)
            {
                // Maps the picker's selected text back to a FormaPagamento value by name. For
                // example, an item whose ToString is "Cortesia" gives true here. The same parse
                // runs again when the Venda is built.
                var cortesia =  (int)Enum.Parse(typeof(FormaPagamento), this.pickerPagamento.SelectedItem.ToString()) == (int)FormaPagamento.Cortesia;

                // Stays null for any payment other than a courtesy. It becomes the sale's
                // GerenteId and the GERENTE ticket line only when a manager password matched.
                Models.SenhaAdmin gerente = null;

                if (cortesia)
                {
                    // If the shared popup is already flagged open, the flag is cleared and this
                    // click ends without asking for a password. The user then has to press confirm
                    // again.
                    if(Jarvis.Components.Xamarin.Forms.Popups.Popup.IsOpen)
                    {
                        Jarvis.Components.Xamarin.Forms.Popups.Popup.IsOpen = false;
                        return;
                    }

                    // Asks for the manager password in a numeric entry popup. Result tells whether
                    // the user submitted it, and Text holds what was typed.
                    var popupResponse = await Jarvis.Components.Xamarin.Forms.Popups.Popup.Entry(this, "GERENTE", Color.FromHex("#2196F3"), Color.White, "senha", "Este campo é obrigatório", Jarvis.Components.Xamarin.Forms.Utils.EntryKeyboardType.Numeric, true);                    

                    // Cancelling the popup resets the open flag and abandons the confirmation
                    // before anything is stored.
                    if (!popupResponse.Result)
                    {
                        Jarvis.Components.Xamarin.Forms.Popups.Popup.IsOpen = false;
                        return;
                    }

                    // Searches only stored SenhaAdmin rows of type CORTESIA and takes the first
                    // whose Senha equals the typed text exactly. A password stored under another
                    // Tipo never matches.
                    gerente = App.db.All<Models.SenhaAdmin>(x => x.Tipo == (int)Utils.TipoSenhaAdmin.CORTESIA).FirstOrDefault(x => x.Senha == popupResponse.Text);

                    // A wrong password stops the whole confirmation, so nothing is saved or
                    // printed.
                    if(gerente == null)
                    {
                        await DisplayAlert(null, "Senha incorreta!", "OK");
                        Jarvis.Components.Xamarin.Forms.Popups.Popup.IsOpen = false;
                        return;
                    }
                }

                // Set when the probe below throws, which marks the current printer link as not
                // answering.
                bool erro = false;

                try
                {
                    // Probes the printer by sending one blank line through a Printer wrapping
                    // whatever App.device holds right now. A second Printer is created later for
                    // the real output.
                    await new Printer(App.device).PrintNewLine();
                }
                catch
                {
                    erro = true;
                }

                // Disconnects a device that failed the probe, so ConectarImpressora starts from a
                // closed link. A device that answered is left connected.
                if (erro && App.device != null)
                    await App.device.Disconnect();

                // Called every time, whether or not the probe failed. App.device and its
                // IsConnected flag are read afterwards to decide whether to go on.
                await App.ConectarImpressora(this);

                // Without a connected printer the order is neither stored nor printed. The user
                // may be sent to Configuracoes, and Pedidos stays as it was so the order can be
                // confirmed again.
                if(App.device == null || !App.device.IsConnected)
                {
                    // Whatever the answer, the handler returns after this prompt.
                    var confirm = await DisplayAlert(null, "O dispositivo não está conectado à impressora! Deseja se conectar?", "Sim", "Não");
                    if (confirm)
                        await Navigation.PushAsync(new Configuracoes());
                    return;
                }

                // Declared outside the try so the catch can tell, by a positive Id, whether the
                // sale had already been stored.
                Venda newVenda = null;

                try
                {
                    // The loading dialog is shown and held for one second before any work starts.
                    // Both the normal end of this try and the catch hide it.
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Salvando...");
                    await Task.Delay(1000);

                    // Captures the production settings and the operator at the moment of sale,
                    // before SenhaProducao is advanced, so the stored number matches the printed
                    // one. Quantidade is the sum of units: 2 of one item and 3 of another give 5.
                    // PrecoTotal comes from the page property, while the printed totals below are
                    // recomputed from Pedidos.
                    newVenda = new Venda()
                    {
                        DataVenda = DateTime.Now,
                        Quantidade = this.Pedidos.Sum(x => x.Quantidade),
                        PrecoTotal = this.PrecoTotal,
                        FormaPagamento = (int)Enum.Parse(typeof(FormaPagamento), this.pickerPagamento.SelectedItem.ToString()),
                        AtivarModoAmbulante = Settings.AtivarModoAmbulante,
                        AtivarSenhaProducao = Settings.AtivarSenhaProducao,
                        LetraProducao = Settings.LetraProducao,
                        SenhaProducao = Settings.SenhaProducao,
                        DispositivoId = Settings.Operador.DispositivoId,
                        OperadorId = Settings.Operador.Id,
                        GerenteId = gerente?.Id
                    };

                    // newVenda.Id is read after this call, both to link each VendaProduto and, in
                    // the catch, to detect that the sale row exists.
                    await App.db.AddAsync(newVenda);

                    var produtos = new List<VendaProduto>();

                    // Expands each order line into one VendaProduto per unit. An item with
                    // Quantidade 3 yields three rows with the same Nome, Preco and ProdutoId, each
                    // with Status true. A Quantidade of zero or less adds no rows.
                    foreach (var pedido in this.Pedidos)
                        for (int i = 0; i < pedido.Quantidade; i++)
                            produtos.Add(new VendaProduto
                            {
                                Nome = pedido.Nome,
                                Descricao = pedido.Descricao,
                                Preco = pedido.Preco,
                                Status = true,
                                ProdutoId = pedido.Id,
                                ProdutoIdSQL = pedido.IdSQL,
                                VendaId = newVenda.Id
                            });

                    // Items are stored in one call after the sale. If this throws, the sale row
                    // remains and the catch still closes the order.
                    await App.db.AddRangeAsync(produtos);

                    // Changes the text of the same loading dialog, which stays up until all
                    // printing finishes.
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Imprimindo...");

                    // The first stored Cardapio supplies the logo path and the footer lines
                    // Rodape1, Rodape2 and Rodape3 used by every layout.
                    var cardapio = await App.db.FirstOrDefaultAsync<Models.Cardapio>();

                    var printer = new Printer(App.device);

                    // Only the out value is used. Every layout prints it as the ticket header
                    // through PrintImage.
                    FileService.TryReadImage(cardapio.UrlImagem, out byte[] image);

                    // qtdTotal and contadorPedido number the one-per-unit tickets as "n/total".
                    // With 2 units of one item and 1 of another, the tickets read 1/3, 2/3 and
                    // 3/3.
                    var qtdTotal = this.Pedidos.Sum(x => x.Quantidade);
                    var contadorPedido = 1;

                    // País chooses between four layouts using AtivarModoAmbulante and
                    // AtivarSenhaProducao. Any other TipoFicha prints a single itemised receipt.
                    if (CaldaRio.App.Helpers.Settings.TipoFicha == Utils.TipoFicha.País)
                    {
                        // Ambulante layouts print one ticket for the whole order. Each line shows
                        // a two-digit quantity and the name in large font, and a single total
                        // covers all lines.
                        if(CaldaRio.App.Helpers.Settings.AtivarModoAmbulante)
                        {
                            // With a production password, the order ticket is printed twice: first
                            // the customer copy, then a copy headed PRODUCAO. Each copy ends at a
                            // CORTE AQUI mark.
                            if (CaldaRio.App.Helpers.Settings.AtivarSenhaProducao)
                            {
                                await printer.PrintImage(image);
                                await printer.PrintLineDivider();

                                foreach (var pedido in this.Pedidos)
                                {
                                    // ToString("00") pads the quantity to two digits, so 3 prints
                                    // as "03" and 12 as "12".
                                    await printer.PrintCustom(pedido.Quantidade.ToString("00") + " " + pedido.Nome, PrintFontSize.Large, PrintAlignment.Left);
                                    await printer.PrintCustom(pedido.Descricao, PrintFontSize.Large, PrintAlignment.Left);
                                }

                                await printer.PrintNewLine();
                                // Courtesy sales print CORTESIA instead of a price. Otherwise the
                                // amount is the sum of Preco times Quantidade passed to ToCash(0):
                                // 2 at 5.00 plus 1 at 3.50 sum to 13.50.
                                await printer.PrintCustom(cortesia ? "CORTESIA" : this.Pedidos.Sum(x => x.Preco * x.Quantidade).ToCash(0));
                                await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Normal);
                                await printer.PrintLineDivider();

                                await printer.PrintCustom("SENHA", PrintFontSize.Normal);
                                // Joins SenhaProducao padded to four digits with LetraProducao, so
                                // 42 and "A" print as "0042A". This is the value before the
                                // increment that follows printing, the same one stored on the
                                // Venda.
                                await printer.PrintCustom($"{CaldaRio.App.Helpers.Settings.SenhaProducao.ToString("0000")}{CaldaRio.App.Helpers.Settings.LetraProducao}");
                                await printer.PrintLineDivider();

                                // The GERENTE line appears only on a courtesy sale approved by a
                                // matched manager password.
                                if (gerente != null)
                                    await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}");

                                await printer.PrintTextNewLine($"OPERADOR: {CaldaRio.App.Helpers.Settings.Operador.Nome}");
                                // Prints the operator's DispositivoId in upper case; it is the
                                // same id saved as DispositivoId on the sale.
                                await printer.PrintTextNewLine($"IMEI: {CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper()}");
                                await printer.PrintDateTime();
                                await printer.PrintLineDivider();

                                await printer.PrintTextNewLine(cardapio.Rodape1, PrintAlignment.Center);
                                await printer.PrintTextNewLine(cardapio.Rodape2, PrintAlignment.Center);
                                await printer.PrintNewLine();

                                // The CORTE AQUI line and divider mark where to cut. The blank
                                // lines after them feed paper out before the production copy
                                // starts.
                                await printer.PrintTextNewLine($"CORTE AQUI", PrintAlignment.Center);
                                await printer.PrintLineDivider();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();

                                // The production copy repeats the customer ticket line for line,
                                // adding only the PRODUCAO heading after the logo.
                                await printer.PrintImage(image);
                                await printer.PrintLineDivider();
                                await printer.PrintCustom("PRODUCAO");
                                await printer.PrintLineDivider();

                                foreach (var pedido in this.Pedidos)
                                {
                                    await printer.PrintCustom(pedido.Quantidade.ToString("00") + " " + pedido.Nome, PrintFontSize.Large, PrintAlignment.Left);
                                    await printer.PrintCustom(pedido.Descricao, PrintFontSize.Large, PrintAlignment.Left);
                                }

                                await printer.PrintNewLine();
                                await printer.PrintCustom(cortesia ? "CORTESIA" : this.Pedidos.Sum(x => x.Preco * x.Quantidade).ToCash(0));
                                await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Normal);
                                await printer.PrintLineDivider();

                                await printer.PrintCustom("SENHA", PrintFontSize.Normal);
                                await printer.PrintCustom($"{CaldaRio.App.Helpers.Settings.SenhaProducao.ToString("0000")}{CaldaRio.App.Helpers.Settings.LetraProducao}");
                                await printer.PrintLineDivider();

                                if (gerente != null)
                                    await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}");

                                await printer.PrintTextNewLine($"OPERADOR: {CaldaRio.App.Helpers.Settings.Operador.Nome}");
                                await printer.PrintTextNewLine($"IMEI: {CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper()}");
                                await printer.PrintDateTime();
                                await printer.PrintLineDivider();

                                await printer.PrintTextNewLine(cardapio.Rodape1, PrintAlignment.Center);
                                await printer.PrintTextNewLine(cardapio.Rodape2, PrintAlignment.Center);
                                await printer.PrintNewLine();

                                await printer.PrintTextNewLine($"CORTE AQUI", PrintAlignment.Center);
                                await printer.PrintLineDivider();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                            }
                            else
                            {
                                // Without a production password, a single customer ticket is
                                // printed, with no SENHA block and no production copy.
                                await printer.PrintImage(image);
                                await printer.PrintLineDivider();

                                foreach (var pedido in this.Pedidos)
                                {
                                    await printer.PrintCustom(pedido.Quantidade.ToString("00") + " " + pedido.Nome, PrintFontSize.Large, PrintAlignment.Left);
                                    await printer.PrintCustom(pedido.Descricao, PrintFontSize.Large, PrintAlignment.Left);
                                }

                                await printer.PrintNewLine();
                                await printer.PrintCustom(cortesia ? "CORTESIA" : this.Pedidos.Sum(x => x.Preco * x.Quantidade).ToCash(0));
                                await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Normal);
                                await printer.PrintLineDivider();

                                if (gerente != null)
                                    await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}");

                                await printer.PrintTextNewLine($"OPERADOR: {CaldaRio.App.Helpers.Settings.Operador.Nome}");
                                await printer.PrintTextNewLine($"IMEI: {CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper()}");
                                await printer.PrintDateTime();
                                await printer.PrintLineDivider();

                                await printer.PrintTextNewLine(cardapio.Rodape1, PrintAlignment.Center);
                                await printer.PrintTextNewLine(cardapio.Rodape2, PrintAlignment.Center);
                                await printer.PrintNewLine();

                                await printer.PrintTextNewLine($"CORTE AQUI", PrintAlignment.Center);
                                await printer.PrintLineDivider();

                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                                await printer.PrintNewLine();
                            }
                        }
                        else
                        {
                            // Non-ambulante layouts print one ticket per unit. Each ticket shows a
                            // single item at its unit price and a running n/total counter.
                            if (CaldaRio.App.Helpers.Settings.AtivarSenhaProducao)
                            {
                                // This first pass prints every customer ticket, counting
                                // contadorPedido up from 1.
                                foreach (var pedido in this.Pedidos)
                                {
                                    for (int i = 0; i < pedido.Quantidade; i++)
                                    {
                                        await printer.PrintImage(image);
                                        await printer.PrintLineDivider();

                                        await printer.PrintCustom(pedido.Nome);
                                        await printer.PrintCustom(pedido.Descricao);
                                        await printer.PrintNewLine();
                                        // Shows the unit price only, since each ticket stands for
                                        // one unit. CORTESIA replaces it on courtesy sales.
                                        await printer.PrintCustom(cortesia ? "CORTESIA" : pedido.Preco.ToCash(0));
                                        await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Normal);
                                        await printer.PrintLineDivider();

                                        await printer.PrintCustom("SENHA", PrintFontSize.Normal);
                                        await printer.PrintCustom($"{CaldaRio.App.Helpers.Settings.SenhaProducao.ToString("0000")}{CaldaRio.App.Helpers.Settings.LetraProducao}");
                                        await printer.PrintLineDivider();

                                        // Prints the counter, for example 2/3 on the second of
                                        // three tickets.
                                        await printer.PrintCustom($"{contadorPedido}/{qtdTotal}", PrintFontSize.Normal);
                                        await printer.PrintLineDivider();

                                        if (gerente != null)
                                            await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}");

                                        await printer.PrintTextNewLine($"OPERADOR: {CaldaRio.App.Helpers.Settings.Operador.Nome}");
                                        await printer.PrintTextNewLine($"IMEI: {CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper()}");
                                        await printer.PrintDateTime();

                                        await printer.PrintLineDivider();
                                        await printer.PrintTextNewLine(cardapio.Rodape1, PrintAlignment.Center);
                                        await printer.PrintTextNewLine(cardapio.Rodape2, PrintAlignment.Center);
                                        await printer.PrintNewLine();

                                        await printer.PrintTextNewLine($"CORTE AQUI", PrintAlignment.Center);
                                        await printer.PrintLineDivider();

                                        await printer.PrintNewLine();
                                        await printer.PrintNewLine();
                                        await printer.PrintNewLine();

                                        // Advances per printed ticket, not per order line, so the
                                        // last ticket of a pass shows qtdTotal/qtdTotal.
                                        contadorPedido++;
                                    }
                                }

                                await printer.PrintNewLine();

                                // Restarts the counter at 1 so each production ticket carries the
                                // same n/total as its customer ticket. All customer tickets come
                                // out before any production ticket.
                                contadorPedido = 1;

                                foreach (var pedido in this.Pedidos)
                                {
                                    for (int i = 0; i < pedido.Quantidade; i++)
                                    {
                                        await printer.PrintImage(image);
                                        await printer.PrintLineDivider();
                                        // The PRODUCAO heading is the only difference from the
                                        // matching customer ticket printed in the first pass.
                                        await printer.PrintCustom("PRODUCAO");
                                        await printer.PrintLineDivider();

                                        await printer.PrintCustom(pedido.Nome);
                                        await printer.PrintCustom(pedido.Descricao);
                                        await printer.PrintNewLine();
                                        await printer.PrintCustom(cortesia ? "CORTESIA" : pedido.Preco.ToCash(0));
                                        await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Normal);
                                        await printer.PrintLineDivider();

                                        await printer.PrintCustom("SENHA", PrintFontSize.Normal);
                                        await printer.PrintCustom($"{CaldaRio.App.Helpers.Settings.SenhaProducao.ToString("0000")}{CaldaRio.App.Helpers.Settings.LetraProducao}");
                                        await printer.PrintLineDivider();

                                        await printer.PrintCustom($"{contadorPedido}/{qtdTotal}", PrintFontSize.Normal);
                                        await printer.PrintLineDivider();

                                        if (gerente != null)
                                            await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}");

                                        await printer.PrintTextNewLine($"OPERADOR: {CaldaRio.App.Helpers.Settings.Operador.Nome}");
                                        await printer.PrintTextNewLine($"IMEI: {CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper()}");
                                        await printer.PrintDateTime();

                                        await printer.PrintLineDivider();
                                        await printer.PrintTextNewLine(cardapio.Rodape1, PrintAlignment.Center);
                                        await printer.PrintTextNewLine(cardapio.Rodape2, PrintAlignment.Center);
                                        await printer.PrintNewLine();

                                        await printer.PrintTextNewLine($"CORTE AQUI", PrintAlignment.Center);
                                        await printer.PrintLineDivider();

                                        await printer.PrintNewLine();
                                        await printer.PrintNewLine();
                                        await printer.PrintNewLine();

                                        contadorPedido++;
                                    }
                                }
                            }
                            else
                            {
                                // Without a production password, only customer tickets are
                                // printed, one per unit, with no SENHA block.
                                foreach (var pedido in this.Pedidos)
                                {
                                    for (int i = 0; i < pedido.Quantidade; i++)
                                    {
                                        await printer.PrintImage(image);
                                        await printer.PrintLineDivider();

                                        await printer.PrintCustom(pedido.Nome);
                                        await printer.PrintCustom(pedido.Descricao);
                                        await printer.PrintNewLine();
                                        await printer.PrintCustom(cortesia ? "CORTESIA" : pedido.Preco.ToCash(0));
                                        await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Normal);

                                        await printer.PrintLineDivider();
                                        await printer.PrintCustom($"{contadorPedido}/{qtdTotal}", PrintFontSize.Normal);

                                        await printer.PrintLineDivider();

                                        if (gerente != null)
                                            await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}");

                                        await printer.PrintTextNewLine($"OPERADOR: {CaldaRio.App.Helpers.Settings.Operador.Nome}");
                                        await printer.PrintTextNewLine($"IMEI: {CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper()}");
                                        await printer.PrintDateTime();

                                        await printer.PrintLineDivider();
                                        await printer.PrintTextNewLine(cardapio.Rodape1, PrintAlignment.Center);
                                        await printer.PrintTextNewLine(cardapio.Rodape2, PrintAlignment.Center);
                                        await printer.PrintNewLine();

                                        await printer.PrintTextNewLine($"CORTE AQUI", PrintAlignment.Center);
                                        await printer.PrintLineDivider();

                                        await printer.PrintNewLine();
                                        await printer.PrintNewLine();
                                        await printer.PrintNewLine();

                                        contadorPedido++;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any TipoFicha other than País prints one itemised receipt with no SENHA
                        // block and no production copy, whatever the two settings hold.
                        await printer.PrintImage(image);
                        await printer.PrintLineDivider();

                        foreach (var pedido in this.Pedidos)
                        {
                            // Shows quantity and name on the left and the line total from
                            // ToCash(2) on the right. For example, 3 at 4.50 prints "03" and the
                            // name against 13.50.
                            await printer.PrintLeftRightAlign(pedido.Quantidade.ToString("00") + " " + pedido.Nome, (pedido.Preco * pedido.Quantidade).ToCash(2));

                            // A null Descricao makes the null-conditional give null, and ?? false
                            // skips the line. Otherwise the line prints when IsStringNullOrEmpty
                            // returns false for the trimmed text.
                            if (!pedido.Descricao?.Trim().IsStringNullOrEmpty() ?? false)
                                await printer.PrintTextNewLine(pedido.Descricao);
                        }

                        await printer.PrintNewLine();

                        // Courtesy receipts show CORTESIA with a dash in place of a TOTAL amount.
                        if (cortesia)
                            await printer.PrintLeftRightAlign("CORTESIA", "-");
                        else
                            await printer.PrintLeftRightAlign("TOTAL", this.Pedidos.Sum(x => x.Preco * x.Quantidade).ToCash(2));

                        await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Normal);
                        await printer.PrintLineDivider();

                        if (gerente != null)
                            await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}");

                        await printer.PrintTextNewLine($"OPERADOR: {CaldaRio.App.Helpers.Settings.Operador.Nome}");
                        await printer.PrintTextNewLine($"IMEI: {CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper()}");
                        await printer.PrintDateTime();
                        await printer.PrintLineDivider();

                        await printer.PrintTextNewLine(cardapio.Rodape1, PrintAlignment.Center);
                        await printer.PrintTextNewLine(cardapio.Rodape2, PrintAlignment.Center);                        
                        await printer.PrintNewLine();

                        await printer.PrintTextNewLine($"CORTE AQUI", PrintAlignment.Center);
                        await printer.PrintLineDivider();

                        await printer.PrintNewLine();
                        await printer.PrintNewLine();
                        await printer.PrintNewLine();
                    }                    

                    // The production number advances once the sale is printed. If printing throws,
                    // the sale and its items stay saved, and the catch below closes the order.
                    if (Settings.AtivarSenhaProducao)
                        Settings.SenhaProducao++;

                    // Clearing Pedidos and popping to the root ends this order. The success alert
                    // is awaited only after navigation.
                    this.Pedidos.Clear();
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    await Navigation.PopToRootAsync();
                    await DisplayAlert(null, "Pedido finalizado com sucesso!", "OK");
                }
                catch
                {
                    // Any exception from the save or print steps lands here, including one from
                    // AddAsync before the sale got an Id. If newVenda is null or its Id is not
                    // positive, Pedidos is kept for another attempt.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");

                    // A sale already stored is closed as on success, so confirming again cannot
                    // store it twice under the same production number; REIMPRIMIR prints it.
                    if (newVenda?.Id > 0)
                    {
                        // Advances the production number exactly as the success path does, so the
                        // next sale gets a new one.
                        if (Settings.AtivarSenhaProducao)
                            Settings.SenhaProducao++;
                        this.Pedidos.Clear();
                        await Navigation.PopToRootAsync();
                    }
                }
            }
        }        
    }
}
