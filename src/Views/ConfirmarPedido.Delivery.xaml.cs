/*
 * Sends the current order to the server and, when that succeeds, refreshes the locally stored
 * restaurant, categories and products. It then saves the order and prints a kitchen ticket and a
 * customer receipt on Bluetooth thermal printers before going back to the category list. Each
 * server step shows a loading dialog, waits one second and calls CaldaRioService. It then branches
 * on a null response (connection message) versus IsSuccess false (server message). Failures during
 * the refresh only show alerts and do not stop the saving and printing that follow. The handler
 * shares Pedido, Settings and App.db with the rest of the page and app.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Jarvis.Connections.Bluetooth.Thermal.Printer;
using Jarvis.Utils;
using Jarvis.Utils.Helpers;
using Jarvis.Utils.Impressoras;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmarPedido : ContentPage
    {
        async void BtnConfirmarClicked(object sender, EventArgs e)
        {
            // The button stays in its loading state through posting, refreshing, printing and
            // navigation, and is switched back only at the end of the handler.
            BtnConfirmar.SetLoading(true);

            UserDialogs.Instance.ShowLoading("Conectando...");
            // Every request below is preceded by this same fixed one-second wait, so a
            // confirmation spends several seconds waiting before any network time.
            await Task.Delay(1000);

            var response = await CaldaRioService.PostVendaAsync(Pedido);

            UserDialogs.Instance.HideLoading();

            // A null response means nothing came back from the server, while a non-null one with
            // IsSuccess false carries a Message to show; this two-level check repeats for every
            // call in the handler.
            if (response != null)
            {
                if (response.IsSuccess)
                {
                    // The sales counter is reset only once the post succeeded.
                    Settings.Vendas = 0;

                    UserDialogs.Instance.ShowLoading("Conectando...");
                    await Task.Delay(1000);

                    // The restaurant is requested with the order's Id as the argument.
                    response = await CaldaRioService.GetRestauranteAsync(Pedido.Id);

                    UserDialogs.Instance.HideLoading();

                    if (response != null)
                    {
                        if (response.IsSuccess)
                        {
                            var restaurante = response.Deserialize<Restaurante>();

                            // The stored restaurant is what the kitchen ticket later reads its
                            // header name from.
                            App.db.Add(restaurante);

                            UserDialogs.Instance.ShowLoading("Conectando...");
                            await Task.Delay(1000);

                            response = await CaldaRioService.GetCategoriasAsync();

                            UserDialogs.Instance.HideLoading();

                            if (response != null)
                            {
                                if (response.IsSuccess)
                                {
                                    UserDialogs.Instance.ShowLoading("Conectando...");
                                    await Task.Delay(1000);

                                    var categorias = response.Deserialize<List<Categoria>>();
                                    // Subcategories from all categories are flattened into one
                                    // list; for example two categories with 3 and 2 subcategories
                                    // give 5 product requests below, each followed by one request
                                    // per product.
                                    var subcategorias = categorias.SelectMany(x => x.Subcategorias).ToList();
                                    // Categories are saved before their products are fetched, so
                                    // they stay stored even if later product requests fail.
                                    await App.db.AddRangeAsync(categorias);

                                    // Subcategories are processed one at a time; a failure shows
                                    // an alert and the loop moves on to the next subcategory.
                                    foreach (var item in subcategorias)
                                    {
                                        response = await CaldaRioService.GetSubcategoriaProdutosAsync(item.Id);

                                        if (response != null)
                                        {
                                            if (response.IsSuccess)
                                            {
                                                var produtos = response.Deserialize<List<Produto>>();

                                                foreach (var p in produtos)
                                                {
                                                    // Each product needs its own request using the
                                                    // product Id and the logged-in operator's Id, so the
                                                    // number of calls grows with the product count.
                                                    response = await CaldaRioService.GetCompartilhadoAsync(p.Id, Settings.Operador.Id);

                                                    if (response != null)
                                                    {
                                                        if (response.IsSuccess)
                                                        {
                                                            // The returned text is appended to the name; for
                                                            // example "Açaí" plus "300ml" gives "Açaí 300ml",
                                                            // while an empty result leaves "Açaí" because Trim
                                                            // drops the added space.
                                                            p.Nome = (p.Nome + " " + response.Deserialize<string>()).Trim();
                                                        }
                                                        else
                                                        {
                                                            // A failed lookup leaves this product's name
                                                            // unchanged, and the product is still saved with the
                                                            // rest of its list.
                                                            await this.DisplayAlert(null, response.Message, "OK");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        await this.DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
                                                    }  
                                                }

                                                // The whole product list for the subcategory is
                                                // saved only after every name lookup in it has
                                                // finished.
                                                await App.db.AddRangeAsync(produtos);
                                            }
                                            else
                                            {
                                                await this.DisplayAlert(null, response.Message, "OK");
                                            }
                                        }
                                        else
                                        {
                                            await this.DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
                                        }
                                    }

                                    UserDialogs.Instance.HideLoading();
                                }
                                else
                                {
                                    await this.DisplayAlert(null, response.Message, "OK");
                                }
                            }
                            else
                            {
                                await this.DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
                            }
                        }
                        else
                        {
                            await this.DisplayAlert(null, response.Message, "OK");
                        }
                    }
                    else
                    {
                        await this.DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
                    }

                    // The order is saved here whatever the outcome of the refresh steps above.
                    // Saving comes before printing, and printer errors are caught, so a failed
                    // print does not undo the stored order.
                    App.db.Add(Pedido);

                    // The first printer registered with type PROCESSO receives the kitchen ticket;
                    // without one, the user is only prompted to register it.
                    var impressoraProcesso = App.db.First<Impressora>(x => x.Tipo == Impressoras.PROCESSO);

                    if (impressoraProcesso != null)
                    {
                        try
                        {
                            // The printer is addressed by its MAC address, and the 80 mm paper
                            // width sets how many characters Justify can spread across a line.
                            var printer = new Printer(impressoraProcesso.EnderecoMAC, Paper80mm.MaximumCharactersPerLine);

                            // Reads the name from the first stored restaurant; any exception here
                            // or from the printer ends this ticket and shows its message in the
                            // catch below.
                            var nomeRestaurante = App.db.First<Restaurante>().Nome;
                            var caixa = Settings.Caixa;

                            // The header is bold and centred and lists restaurant name, sale
                            // number, cash-register number and date.
                            printer.Bold(true)
                                .HorizontalAlign(HorizontalAlign.CENTER)
                                .TextSize(TextSize.NORMAL)
                                .Print(nomeRestaurante)
                                .Print($"VENDA #{Pedido.Id} - CAIXA #{caixa.Id}")
                                .Print($"COZINHA - {Pedido.Data:dd/MM/yyyy HH:mm}")
                                .FeedPaper(1)
                                .BoldOff();

                            foreach (var item in Pedido.VendaProdutos)
                            {
                                // The quantity uses up to three decimals with trailing zeros
                                // dropped, so 2 prints as "2 x" and 1.5 as "1.5 x" with the
                                // current culture's separator.
                                printer.Justify("", $"{item.Quantidade:0.###} x")
                                    .Print($"{item.Produto.Nome}")
                                    .Justify("", item.Produto.IEC);

                                if (item.IsBonificado)
                                {
                                    printer.Print("BONIFICADO");
                                }

                                // An observation block is printed only when the description has
                                // text other than whitespace.
                                if (!string.IsNullOrEmpty(item.Descricao.Trim()))
                                {
                                    printer.BoldOn()
                                        .Print("OBSERVAÇÃO")
                                        .BoldOff()
                                        .Print(item.Descricao);
                                }

                                printer.FeedPaper(1);
                            }

                            // Extra blank lines are fed so the ticket can be torn off before the
                            // connection is closed.
                            printer.FeedPaper(3);

                            printer.Disconnect();
                        }
                        catch (Exception error)
                        {
                            await DisplayAlert(null, error.Message, "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert(null, "Cadastre uma impressora de processo para imprimir comandas automaticamente.", "OK");
                    }

                    // The receipt goes to the first printer of type RECIBO and is handled
                    // independently of the kitchen ticket, so one can print while the other fails.
                    var impressoraRecibo = App.db.First<Impressora>(x => x.Tipo == Impressoras.RECIBO);

                    if (impressoraRecibo != null)
                    {
                        try
                        {
                            var printer = new Printer(impressoraRecibo.EnderecoMAC, Paper80mm.MaximumCharactersPerLine);

                            // The large header picks a label in order: DELIVERY when a delivery is
                            // attached, otherwise MESA plus the table for table orders, LOCAL for
                            // on-site consumption, else the upper-cased description of the
                            // consumption type.
                            printer.Bold(true)
                                .HorizontalAlign(HorizontalAlign.CENTER)
                                    .TextSize(TextSize.WIDTH | TextSize.HEIGHT)
                                .Print(Pedido.Delivery != null ? "DELIVERY" : Pedido.TipoConsumo == TipoConsumo.MESA ? $"MESA " + Pedido.Mesa : Pedido.TipoConsumo == TipoConsumo.CONSUMO_NO_LOCAL ? "LOCAL" : Pedido.TipoConsumo.GetDescription().ToUpper())
                                    .TextSize(TextSize.NORMAL)
                                .Print($"VENDA #{Pedido.Id}")
                                .Print($"{Pedido.Data:dd/MM/yyyy HH:mm}")
                                .FeedPaper(1)
                                .BoldOff();

                            foreach (var item in Pedido.VendaProdutos)
                            {
                                // Unlike the kitchen ticket, quantity and product name share one
                                // justified line here.
                                printer.Justify($"{item.Quantidade:0.###} -", $"{item.Produto.Nome}")
                                    .Justify("", item.Produto.IEC);

                                if (item.IsBonificado)
                                {
                                    printer.Print("BONIFICADO");
                                }

                                if (!string.IsNullOrEmpty(item.Descricao.Trim()))
                                {
                                    printer.BoldOn()
                                        .Print("OBSERVACAO")
                                        .BoldOff()
                                        .Print(item.Descricao);
                                }

                                printer.FeedPaper(1);
                            }

                            printer.Bold()
                                .Print("TOTAL DE PEDIDOS")
                                .FeedPaper(1)
                                .BoldOff();

                            // Prints one line per payment, showing payment type, payment form and
                            // amount paid formatted as currency in the current culture.
                            foreach (var item in Pedido.VendaPagamentos)
                            {
                                printer.Justify($"{item.FormasPagamento.TipoPagamento.GetDescription()} - {item.FormasPagamento.FormaPagamento}", $"{item.ValorPago:C}");
                            }

                            printer.Justify("SUBTOTAL", $"{Pedido.ValorSubtotal:C}");

                            // Surcharge, discount and delivery fee are printed only when greater
                            // than zero, so zero amounts are left off the receipt.
                            if (Pedido.Acrescimo > 0)
                            {
                                printer.Justify("ACRESCIMO (+)", $"{Pedido.Acrescimo:C}");
                            }

                            if (Pedido.Desconto > 0)
                            {
                                printer.Justify("DESCONTO (-)", $"{Pedido.Desconto:C}");
                            }

                            if (Pedido.ValorEntrega > 0)
                            {
                                printer.Justify("ENTREGA (+)", $"{Pedido.ValorEntrega:C}");
                            }

                            printer.Justify("", "----------");

                            // The total to pay is printed in double width and height, then the
                            // size is set back to normal.
                            printer.Bold()
                                .TextSize(TextSize.WIDTH | TextSize.HEIGHT)
                                .Justify("TOTAL", $"{Pedido.ValorAPagar:C}")
                                .TextSize(TextSize.NORMAL)
                                .BoldOff();

                            // Only delivery orders end with the customer number and a signature
                            // line.
                            if (Pedido.Delivery != null)
                            {
                                printer.FeedPaper(1);

                                printer.Bold()
                                    .Justify("", $"NUMERO DO CLIENTE: #{Pedido.Delivery.ClienteId}")
                                    .Justify("", "________________________")
                                    .Justify("", "CLIENTE")
                                    .BoldOff();
                            }

                            printer.FeedPaper(3);

                            printer.Disconnect();
                        }
                        catch (Exception error)
                        {
                            await DisplayAlert(null, error.Message, "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert(null, "Cadastre um impressora de recibo para imprimir vendas automaticamente.", "OK");
                    }

                    // The stored payment state is cleared only on this success path, so the next
                    // sale starts with no payments or amounts.
                    Settings.Pagamentos = null;
                    Settings.ValorAPagar = 0M;
                    Settings.ValorPago = 0M;

                    await TaskHelpers.Delay();
                    // After returning to the root page, a new category list is inserted beneath
                    // the current root and becomes the bottom of the navigation stack.
                    Navigation.PopToRootAsync();
                    Navigation.InsertPageBefore(new ListaCategorias(), Navigation.NavigationStack[0]);
                }
                else
                {
                    // When the post itself fails, nothing is refreshed, saved or printed and the
                    // sales counter keeps its value.
                    await DisplayAlert(null, response.Message, "OK");
                }
            }
            else
            {
                await DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
            }

            BtnConfirmar.SetLoading(false);
        }
    }
}
