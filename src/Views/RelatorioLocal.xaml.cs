/*
 * Builds a cash summary from every stored sold-product record, shows it on this page, and can
 * print it on a Bluetooth thermal printer. The constructor loads all VendaProduto rows once and
 * splits them by active or cancelled status and by payment method into separate item lists. It
 * then builds the Relatorio bound to the page. The print handler reads those same lists and the
 * Relatorio. The screen and the receipt therefore share one snapshot, taken when the page was
 * created, and records added later do not appear until the page is rebuilt. Printing goes ahead
 * only when the connection step leaves App.device connected; otherwise the user is offered the
 * Configuracoes page.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Bluetooth.Abstractions;
using Jarvis.Connections.Bluetooth.Thermal.Printer;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using Jarvis.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using CaldaRio.Utils;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RelatorioLocal : ContentPage
    {
        /// <summary>
        /// Bound to the page. Its Itens list also decides whether printing is allowed at all.
        /// </summary>
        readonly Relatorio relatorio;
        /// <summary>
        /// Every stored product row, active and cancelled alike. It is kept after construction so
        /// the receipt can find the earliest sale date.
        /// </summary>
        readonly System.Collections.Generic.List<VendaProduto> produtos;
        /// <summary>
        /// Only its Nome is read, for the GERENTE line of the receipt header.
        /// </summary>
        readonly SenhaAdmin gerente;

        /// <summary>
        /// Active, non-courtesy sales grouped by name and description. Its sums give the sales
        /// count, the sales total and the base of the PRESTAR CONTA amount.
        /// </summary>
        readonly System.Collections.Generic.List<Relatorio.Item> itens_venda = new System.Collections.Generic.List<Relatorio.Item>();
        /// <summary>
        /// The credit, debit and cash lists are grouped by Nome only, so rows with the same name
        /// and different descriptions merge into one line. Only their summed prices are printed.
        /// </summary>
        readonly System.Collections.Generic.List<Relatorio.Item> itens_credito = new System.Collections.Generic.List<Relatorio.Item>();
        readonly System.Collections.Generic.List<Relatorio.Item> itens_debito = new System.Collections.Generic.List<Relatorio.Item>();
        readonly System.Collections.Generic.List<Relatorio.Item> itens_dinheiro = new System.Collections.Generic.List<Relatorio.Item>();
        /// <summary>
        /// Active courtesy rows grouped by name and description. They stay out of every sales and
        /// payment total.
        /// </summary>
        readonly System.Collections.Generic.List<Relatorio.Item> itens_cortesia = new System.Collections.Generic.List<Relatorio.Item>();
        /// <summary>
        /// Cancelled rows (Status false), split here and in the next list by whether the sale was a
        /// courtesy.
        /// </summary>
        readonly System.Collections.Generic.List<Relatorio.Item> itens_cancelado = new System.Collections.Generic.List<Relatorio.Item>();
        readonly System.Collections.Generic.List<Relatorio.Item> itens_cortesia_cancelado = new System.Collections.Generic.List<Relatorio.Item>();

        public RelatorioLocal(SenhaAdmin gerente)
        {
            InitializeComponent();

            this.gerente = gerente;

            // The first stored menu supplies the report's Cardapio name.
            var cardapio = App.db.FirstOrDefault<Cardapio>();

            produtos = App.db.All<VendaProduto>().ToList();

            // Feeds only relatorio.Itens, the on-screen list. It includes courtesies and keeps
            // payment methods apart. Example: three active courtesy rows of Pastel with
            // description Carne give Nome "0003 Pastel Carne (cortesia)", Quantidade 3, and the
            // summed Preco.
            var vendas = produtos
                            .Where(x => x.Status)
                            .GroupBy(x => new { x.Nome, x.Descricao, FormaPagamento = x.Venda.FormaPagamento })
                            .Select(x => new { Nome = x.Count().ToString("0000") + " " + x.Key.Nome + " " + x.Key.Descricao + (x.Key.FormaPagamento == (int)FormaPagamento.Cortesia ? " (cortesia)" : ""), Quantidade = x.Count(), PrecoTotal = x.Sum(y => y.Preco) })
                            .ToList();

            // Unlike vendas, this drops courtesies and merges payment methods. Two cash rows and
            // one credit row of the same name and description become a single line with Quantidade
            // 3.
            var venda_produtos = produtos
                                    .Where(x => x.Status)
                                    .Where(x => x.Venda.FormaPagamento != (int)FormaPagamento.Cortesia)
                                    .GroupBy(x => new { x.Nome, x.Descricao })
                                    .Select(x => new { Nome = x.Count().ToString("0000") + " " + x.Key.Nome, Descricao = x.Key.Descricao, Quantidade = x.Count(), PrecoTotal = x.Sum(y => y.Preco) })
                                    .ToList();

            // Each "0000" prefix pads the group count to four digits (7 becomes "0007"). A count
            // above 9999 prints all of its digits.
            var dinheiro = produtos
                            .Where(x => x.Status)
                            .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Dinheiro)
                            .GroupBy(x => x.Nome)
                            .Select(x => new { Nome = x.Count().ToString("0000") + " " + x.Key, Quantidade = x.Count(), PrecoTotal = x.Sum(y => y.Preco) })
                            .ToList();

            // Same shape as the cash query, filtered on the debit code.
            var debito = produtos
                            .Where(x => x.Status)
                            .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Debito)
                            .GroupBy(x => x.Nome)
                            .Select(x => new { Nome = x.Count().ToString("0000") + " " + x.Key, Quantidade = x.Count(), PrecoTotal = x.Sum(y => y.Preco) })
                            .ToList();

            // Same shape as the cash query, filtered on the credit code.
            var credito = produtos
                            .Where(x => x.Status)
                            .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Credito)
                            .GroupBy(x => x.Nome)
                            .Select(x => new { Nome = x.Count().ToString("0000") + " " + x.Key, Quantidade = x.Count(), PrecoTotal = x.Sum(y => y.Preco) })
                            .ToList();

            // Courtesies keep Descricao in the key, so each description prints as its own receipt
            // line.
            var cortesia = produtos
                            .Where(x => x.Status)
                            .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Cortesia)
                            .GroupBy(x => new { x.Nome, x.Descricao })
                            .Select(x => new { Nome = x.Count().ToString("0000") + " " + x.Key.Nome, Descricao = x.Key.Descricao, Quantidade = x.Count(), PrecoTotal = x.Sum(y => y.Preco) })
                            .ToList();

            // Status false marks a cancelled row here. The courtesy filter keeps cancelled
            // courtesies out, so they appear only in the next list.
            var cancelado = produtos
                            .Where(x => !x.Status)
                            .Where(x => x.Venda.FormaPagamento != (int)FormaPagamento.Cortesia)
                            .GroupBy(x => new { x.Nome, x.Descricao })
                            .Select(x => new { Nome = x.Count().ToString("0000") + " " + x.Key.Nome, Descricao = x.Key.Descricao, Quantidade = x.Count(), PrecoTotal = x.Sum(y => y.Preco) })
                            .ToList();

            // Cancelled courtesies get their own receipt section and totals.
            var cortesia_cancelado = produtos
                            .Where(x => !x.Status)
                            .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Cortesia)
                            .GroupBy(x => new { x.Nome, x.Descricao })
                            .Select(x => new { Nome = x.Count().ToString("0000") + " " + x.Key.Nome, Descricao = x.Key.Descricao, Quantidade = x.Count(), PrecoTotal = x.Sum(y => y.Preco) })
                            .ToList();

            // Copies each anonymous projection into Relatorio.Item so the lists can be stored in
            // fields and reused by the print handler.
            foreach (var v in venda_produtos)
            {
                itens_venda.Add(new Relatorio.Item
                {
                    Nome = v.Nome,
                    Descricao = v.Descricao,
                    Quantidade = v.Quantidade,
                    PrecoTotal = v.PrecoTotal
                });
            }

            // The payment-method lists leave Descricao unset, because the receipt prints only
            // their summed prices.
            foreach (var c in credito)
            {
                itens_credito.Add(new Relatorio.Item
                {
                    Nome = c.Nome,
                    Quantidade = c.Quantidade,
                    PrecoTotal = c.PrecoTotal
                });
            }

            foreach (var d in debito)
            {
                itens_debito.Add(new Relatorio.Item
                {
                    Nome = d.Nome,
                    Quantidade = d.Quantidade,
                    PrecoTotal = d.PrecoTotal
                });
            }

            foreach (var d in dinheiro)
            {
                itens_dinheiro.Add(new Relatorio.Item
                {
                    Nome = d.Nome,
                    Quantidade = d.Quantidade,
                    PrecoTotal = d.PrecoTotal
                });
            }

            // Descricao is carried over here so the receipt can print it under each courtesy line.
            foreach (var c in cortesia)
            {
                itens_cortesia.Add(new Relatorio.Item
                {
                    Nome = c.Nome,
                    Descricao = c.Descricao,
                    Quantidade = c.Quantidade,
                    PrecoTotal = c.PrecoTotal
                });
            }

            // Cancelled items keep Descricao, which prints under each line of the CANCELADO
            // section.
            foreach (var c in cancelado)
            {
                itens_cancelado.Add(new Relatorio.Item
                {
                    Nome = c.Nome,
                    Descricao = c.Descricao,
                    Quantidade = c.Quantidade,
                    PrecoTotal = c.PrecoTotal
                });
            }

            foreach (var c in cortesia_cancelado)
            {
                itens_cortesia_cancelado.Add(new Relatorio.Item
                {
                    Nome = c.Nome,
                    Descricao = c.Descricao,
                    Quantidade = c.Quantidade,
                    PrecoTotal = c.PrecoTotal,
                });
            }

            // Quantities add up the per-group counts. VendasQnt is therefore the number of active
            // non-courtesy rows, and TotalVendas is the sum of their Preco.
            relatorio = new Relatorio
            {
                Operador = Settings.Operador.Nome,
                Cardapio = cardapio.Nome,

                VendasQnt = itens_venda.Sum(x => x.Quantidade),
                CortesiasQnt = itens_cortesia.Sum(x => x.Quantidade),
                CancelamentoVendasQnt = itens_cancelado.Sum(x => x.Quantidade),
                CancelamentoCortesiasQnt = itens_cortesia_cancelado.Sum(x => x.Quantidade),

                TotalVendas = itens_venda.Sum(x => x.PrecoTotal),
                TotalCortesias = itens_cortesia.Sum(x => x.PrecoTotal),
                TotalVendasCanceladas = itens_cancelado.Sum(x => x.PrecoTotal),
                TotalCortesiasCanceladas = itens_cortesia_cancelado.Sum(x => x.PrecoTotal)
            };

            // Itens is filled after the initializer from the vendas groups, so it also holds
            // courtesy lines. It is empty only when no active row exists.
            foreach (var v in vendas)
            {
                relatorio.Itens.Add(new Relatorio.Item
                {
                    Nome = v.Nome,
                    Quantidade = v.Quantidade,
                    PrecoTotal = v.PrecoTotal
                });
            }

            // Setting the binding context after all totals and Itens are filled hands the page a
            // finished report.
            BindingContext = relatorio;
        }

        /// <summary>
        /// Closing just pops this page off the navigation stack.
        /// </summary>
        async void ButtonFechar_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The Itens check below blocks printing when there are no active rows. That same condition
        /// also guarantees produtos is non-empty, which the First() call in the date-range line
        /// depends on.
        /// </summary>
        async void Imprimir_Clicked(object sender, System.EventArgs e)
        {
            // inicia o aviso
            if (relatorio.Itens.Any())
            {
                if (await DisplayAlert(null, "Imprimir relatório?", "Sim", "Não"))
                {
                    // The connection attempt is awaited first, so the state of App.device is
                    // checked only after it finishes.
                    await App.ConectarImpressora(this);

                    if (App.device == null || !App.device.IsConnected)
                    {
                        if (await DisplayAlert(null, "O dispositivo não está conectado à impressora! Deseja se conectar?", "Sim", "Não"))
                        {
                            // The user is sent to settings to connect. Nothing is printed on this
                            // path.
                            await Navigation.PushAsync(new Configuracoes());
                        }
                    }
                    else
                    {
                        // Every path through the try below ends by hiding this loading dialog, on
                        // success or on failure.
                        UserDialogs.Instance.ShowLoading("Imprimindo...");

                        try
                        {
                            // The menu is read again at print time, for its image path and its
                            // Rodape3 footer text.
                            var cardapio = await App.db.FirstOrDefaultAsync<Cardapio>();

                            var printer = new Printer(App.device);

                            // The return value of the read is not checked. Whatever ends up in
                            // bytes is sent as the header image.
                            FileService.TryReadImage(cardapio.UrlImagem, out byte[] bytes);

                            await printer.PrintImage(bytes);
                            await printer.PrintLineDivider();
                            await printer.PrintCustom("RESUMO DE CAIXA", PrintFontSize.Large, PrintAlignment.Center);
                            await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);
                            await printer.PrintLineDivider();
                            await printer.PrintTextNewLine("GERENTE: " + gerente.Nome, PrintAlignment.Left);
                            await printer.PrintTextNewLine("OPERADOR: " + CaldaRio.App.Helpers.Settings.Operador.Nome, PrintAlignment.Left);
                            // The device id is printed in upper case.
                            await printer.PrintTextNewLine("IMEI: " + CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper(), PrintAlignment.Left);
                            await printer.PrintDateTime(PrintAlignment.Left);


                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine("VENDA", PrintAlignment.Center);

                            await printer.PrintLineDivider();

                            // Each sales line prints its name and price. The description follows
                            // on its own line only when it is not blank after trimming.
                            foreach (var item in itens_venda)
                            {
                                await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash(2));

                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                {
                                    await printer.PrintTextNewLine(item.Descricao, PrintAlignment.Left);
                                }
                            }

                            await printer.PrintLineDivider();

                            // These three amounts cover only active, non-courtesy sales, split by
                            // payment method.
                            await printer.PrintLeftRightAlign("DINHEIRO", itens_dinheiro.Sum(x => x.PrecoTotal).ToCash(2));
                            await printer.PrintLeftRightAlign("DEBITO", itens_debito.Sum(x => x.PrecoTotal).ToCash(2));
                            await printer.PrintLeftRightAlign("CREDITO", itens_credito.Sum(x => x.PrecoTotal).ToCash(2));

                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", itens_venda.Sum(x => x.Quantidade).ToString());
                            await printer.PrintLineDivider();

                            // The grand sales total is printed large, with ToCash(0) instead of
                            // the 2 used on other amounts.
                            await printer.PrintCustom(itens_venda.Sum(x => x.PrecoTotal).ToCash(0), PrintFontSize.Large, PrintAlignment.Center);
                            await printer.PrintLineDivider();
                            // Suprimento and Sangria come from Settings and are not part of any
                            // sales list.
                            await printer.PrintLeftRightAlign("SUPRIMENTO (+)", Settings.Suprimento.ToCash(2));
                            await printer.PrintLeftRightAlign("SANGRIA (-)", Settings.Sangria.ToCash(2));
                            await printer.PrintLineDivider();
                            await printer.PrintTextNewLine("PRESTAR CONTA", PrintAlignment.Center);
                            // Amount to account for = sales total + Suprimento − Sangria. Example:
                            // 500.00 in sales, 100.00 Suprimento and 50.00 Sangria give 550.00.
                            // Courtesies and cancellations are left out.
                            await printer.PrintCustom((itens_venda.Sum(x => x.PrecoTotal) + Settings.Suprimento - Settings.Sangria).ToCash(2), PrintFontSize.Large, PrintAlignment.Center);

                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine("CORTESIA", PrintAlignment.Center);

                            await printer.PrintLineDivider();

                            // The courtesy section prints like the sales section, but its totals
                            // never enter PRESTAR CONTA.
                            foreach (var item in itens_cortesia)
                            {
                                await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash(2));

                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                {
                                    await printer.PrintTextNewLine(item.Descricao, PrintAlignment.Left);
                                }
                            }

                            await printer.PrintLineDivider();

                            await printer.PrintLeftRightAlign("TOTAL", itens_cortesia.Sum(x => x.PrecoTotal).ToCash(2));

                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", itens_cortesia.Sum(x => x.Quantidade).ToString());
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine("CANCELADO", PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            // Cancelled sales are listed only for information. Their amounts are
                            // already excluded from every total above.
                            foreach (var item in itens_cancelado)
                            {
                                await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash(2));

                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                {
                                    await printer.PrintTextNewLine(item.Descricao, PrintAlignment.Left);
                                }
                            }

                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("TOTAL", itens_cancelado.Sum(x => x.PrecoTotal).ToCash(2));
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", itens_cancelado.Sum(x => x.Quantidade).ToString());
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine("CORTESIA CANCELADA", PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            // Cancelled courtesies close the list sections, followed by their own
                            // TOTAL and QUANTIDADE.
                            foreach (var item in itens_cortesia_cancelado)
                            {
                                await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash(2));

                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                {
                                    await printer.PrintTextNewLine(item.Descricao, PrintAlignment.Left);
                                }
                            }

                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("TOTAL", itens_cortesia_cancelado.Sum(x => x.PrecoTotal).ToCash(2));
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", itens_cortesia_cancelado.Sum(x => x.Quantidade).ToString());
                            await printer.PrintLineDivider();
                            // The range starts at the earliest DataVenda across all rows,
                            // cancelled and courtesy ones included.
                            await printer.PrintCustom("DE: " + produtos.OrderBy(x => x.Venda.DataVenda).First().Venda.DataVenda.ToString("dd/MM/yyyy - HH:mm:ss"), PrintFontSize.Normal, PrintAlignment.Center);
                            // The range ends at the moment of printing, not when the page was
                            // built. Sales made in between are not in the lists but fall inside
                            // this range.
                            await printer.PrintCustom("ATE: " + DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss"), PrintFontSize.Normal, PrintAlignment.Center);

                            // Blank lines before and after the CORTE AQUI marker feed paper so the
                            // receipt can be torn off.
                            await printer.PrintNewLine();
                            await printer.PrintNewLine();
                            await printer.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
                            await printer.PrintLineDivider();
                            await printer.PrintNewLine();
                            await printer.PrintNewLine();
                            await printer.PrintNewLine();

                            // The loading dialog is hidden before the success alert, so the two
                            // never show together.
                            UserDialogs.Instance.HideLoading();

                            await DisplayAlert(null, "Relatório impresso com sucesso!", "OK");
                        }
                        catch (Exception)
                        {
                            UserDialogs.Instance.HideLoading();

                            await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the selection leaves no row highlighted and lets the same row be tapped again.
        /// </summary>
        void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;
            listView.SelectedItem = null;
        }
    }
}
