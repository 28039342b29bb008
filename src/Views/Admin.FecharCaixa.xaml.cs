/*
 * Closes the cash register from the Admin page. It refuses when there are no sales or when any
 * sale is unsent, and otherwise asks for confirmation. It then builds the closing report from
 * every VendaProduto row and prints it on the Bluetooth thermal printer held in App.device. Rows
 * are split by Status and by their Venda's FormaPagamento into sold, per-payment, courtesy,
 * cancelled and cancelled-courtesy sections, each grouped by product with a count and a price sum.
 * App.LimparDados runs, and the page becomes a Login, only when printing finished without an
 * exception.
 */
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Collections.Generic;
using CaldaRio.Utils;
using Jarvis.Utils;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;

namespace CaldaRio.App.Views
{
    public partial class Admin : ContentPage
    {
        /// <summary>
        /// Runs the whole closing in one call: three guards, seven section lists built from the
        /// VendaProduto table, a printer connection attempt, then one or two printed copies. The
        /// method only reads data until LimparDados, which is reached only after every print call
        /// returned normally. The page's gerente member, Settings.Operador, Settings.Suprimento and
        /// Settings.Sangria are read but not set here.
        /// </summary>
        public async Task FecharCaixa()
        {
            // Venda rows are loaded only for the two guards below. The report itself is built from
            // the VendaProduto rows loaded later.
            var vendas = await App.db.AllAsync<CaldaRio.App.Models.Venda>();
            // An empty Venda table ends the method with an alert. Nothing is printed or cleared.
            if (!vendas.Any())
            {
                await DisplayAlert(null, "Nenhuma venda realizada!", "OK");
                return;
            }

            // One unsent sale is enough to block the closing, so the report never covers sales
            // that have not reached the server.
            if(vendas.Any(x => x.Enviado == false))
            {
                await DisplayAlert(null, "Envie as vendas realizadas para o servidor antes de fechar o caixa.", "OK");
                return;
            }

            // DisplayAlert returns true for "Sim". On "Não" the method ends without touching the
            // printer or the data.
            if (await DisplayAlert(null,
                $"Fechar o caixa?", "Sim", "Não"))
            {
                // One list per printed section. dinheiro, debito and credito are only summed, so
                // their items carry no Descricao. ticket, cortesia, cancelado and
                // cortesiaCancelada are also printed line by line with their descriptions.
                var dinheiro = new List<CaldaRio.App.Models.Relatorio.Item>();
                var debito = new List<CaldaRio.App.Models.Relatorio.Item>();
                var credito = new List<CaldaRio.App.Models.Relatorio.Item>();
                var ticket = new List<CaldaRio.App.Models.Relatorio.Item>();
                var cancelado = new List<CaldaRio.App.Models.Relatorio.Item>();
                var cortesia = new List<CaldaRio.App.Models.Relatorio.Item>();
                var cortesiaCancelada = new List<CaldaRio.App.Models.Relatorio.Item>();

                // FirstOrDefaultAsync yields null when there is no Cardapio row. cardapio is first
                // used inside the try below, so such a null surfaces as the print error alert.
                var cardapio = await App.db.FirstOrDefaultAsync<Cardapio>();

                // Every query below reads x.Venda.FormaPagamento, so each row needs its Venda
                // loaded. A null Venda would throw here, outside the try, and leave FecharCaixa
                // with an exception instead of an alert.
                var vendaProdutos = await App.db.AllAsync<VendaProduto>();

                // Sold, non-courtesy rows grouped by the (Nome, Descricao) pair, so one name with
                // two descriptions gives two lines. The count is padded with "0000" and put in
                // front of the name. For example, three "Acai" rows priced 10, 10 and 12 become
                // Nome "0003 Acai", Quantidade 3, PrecoTotal 32. A count of 12345 prints in full.
                var vendaConcluidas = vendaProdutos
                    .Where(x => x.Status)
                    .Where(x => x.Venda.FormaPagamento != (int)FormaPagamento.Cortesia)
                    .GroupBy(x => new { x.Nome, x.Descricao })
                    .Select(x => new
                    {
                        Nome = $"{x.Count().ToString("0000")} {x.Key.Nome}",
                        x.Key.Descricao,
                        Quantidade = x.Count(),
                        PrecoTotal = x.Sum(y => y.Preco)
                    })
                    .ToList();

                // Cash rows are grouped by Nome alone because only their sum is printed. Any
                // FormaPagamento other than Dinheiro, Debito, Credito or Cortesia would count in
                // ticket and the grand total but in none of the three payment lines.
                var vendaDinheiro = vendaProdutos
                    .Where(x => x.Status)
                    .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Dinheiro)
                    .GroupBy(x => x.Nome)
                    .Select(x => new
                    {
                        Nome = $"{x.Count().ToString("0000")} {x.Key}",
                        Quantidade = x.Count(),
                        PrecoTotal = x.Sum(y => y.Preco)
                    })
                    .ToList();

                // Same grouping as vendaDinheiro, restricted to Credito sales.
                var vendaCredito = vendaProdutos
                    .Where(x => x.Status)
                    .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Credito)
                    .GroupBy(x => x.Nome)
                    .Select(x => new
                    {
                        Nome = $"{x.Count().ToString("0000")} {x.Key}",
                        Quantidade = x.Count(),
                        PrecoTotal = x.Sum(y => y.Preco)
                    })
                    .ToList();

                // Same grouping as vendaDinheiro, restricted to Debito sales.
                var vendaDebito = vendaProdutos
                    .Where(x => x.Status)
                    .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Debito)
                    .GroupBy(x => x.Nome)
                    .Select(x => new
                    {
                        Nome = $"{x.Count().ToString("0000")} {x.Key}",
                        Quantidade = x.Count(),
                        PrecoTotal = x.Sum(y => y.Preco)
                    })
                    .ToList();

                // Sold courtesy rows are kept out of vendaConcluidas, so their prices never reach
                // the VENDA total or PRESTAR CONTA.
                var vendaCortesia = vendaProdutos
                    .Where(x => x.Status)
                    .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Cortesia)
                    .GroupBy(x => new { x.Nome, x.Descricao })
                    .Select(x => new
                    {
                        Nome = $"{x.Count().ToString("0000")} {x.Key.Nome}",
                        x.Key.Descricao,
                        Quantidade = x.Count(),
                        PrecoTotal = x.Sum(y => y.Preco)
                    })
                    .ToList();

                // Rows with Status false form the cancelled sections. Their prices are listed and
                // totalled but never added to the amount to account for.
                var vendaCanceladas = vendaProdutos
                    .Where(x => !x.Status)
                    .Where(x => x.Venda.FormaPagamento != (int)FormaPagamento.Cortesia)
                    .GroupBy(x => new { x.Nome, x.Descricao })
                    .Select(x => new
                    {
                        Nome = $"{x.Count().ToString("0000")} {x.Key.Nome}",
                        x.Key.Descricao,
                        Quantidade = x.Count(),
                        PrecoTotal = x.Sum(y => y.Preco)
                    })
                    .ToList();

                // Cancelled courtesy rows get their own section, separate from both cortesia and
                // cancelado.
                var vendaCortesiaCancelada = vendaProdutos
                    .Where(x => !x.Status)
                    .Where(x => x.Venda.FormaPagamento == (int)FormaPagamento.Cortesia)
                    .GroupBy(x => new { x.Nome, x.Descricao })
                    .Select(x => new
                    {
                        Nome = $"{x.Count().ToString("0000")} {x.Key.Nome}",
                        x.Key.Descricao,
                        Quantidade = x.Count(),
                        PrecoTotal = x.Sum(y => y.Preco)
                    })
                    .ToList();

                // An anonymous type cannot be named as a list's element type, so each group is
                // copied into a named Relatorio.Item. The Nome copied here already carries the
                // padded count prefix.
                foreach (var item in vendaConcluidas)
                {
                    ticket.Add(new CaldaRio.App.Models.Relatorio.Item 
                    {
                        Nome = item.Nome,
                        Descricao = item.Descricao,
                        Quantidade = item.Quantidade,
                        PrecoTotal = item.PrecoTotal
                    });
                }

                // Payment groups have no Descricao, so it stays unset on these items.
                foreach (var item in vendaDinheiro)
                {
                    dinheiro.Add(new CaldaRio.App.Models.Relatorio.Item
                    {
                        Nome = item.Nome,
                        Quantidade = item.Quantidade,
                        PrecoTotal = item.PrecoTotal
                    });
                }

                foreach (var item in vendaCredito)
                {
                    credito.Add(new CaldaRio.App.Models.Relatorio.Item
                    {
                        Nome = item.Nome,
                        Quantidade = item.Quantidade,
                        PrecoTotal = item.PrecoTotal
                    });
                }

                foreach (var item in vendaDebito)
                {
                    debito.Add(new CaldaRio.App.Models.Relatorio.Item
                    {
                        Nome = item.Nome,
                        Quantidade = item.Quantidade,
                        PrecoTotal = item.PrecoTotal
                    });
                }

                foreach (var item in vendaCortesia)
                {
                    cortesia.Add(new CaldaRio.App.Models.Relatorio.Item
                    {
                        Nome = item.Nome,
                        Descricao = item.Descricao,
                        Quantidade = item.Quantidade,
                        PrecoTotal = item.PrecoTotal
                    });
                }

                // The cancelled and cancelled-courtesy groups keep Descricao, like ticket, because
                // they are printed line by line.
                foreach (var item in vendaCanceladas)
                {
                    cancelado.Add(new CaldaRio.App.Models.Relatorio.Item
                    {
                        Nome = item.Nome,
                        Descricao = item.Descricao,
                        Quantidade = item.Quantidade,
                        PrecoTotal = item.PrecoTotal
                    });
                }

                foreach (var item in vendaCortesiaCancelada)
                {
                    cortesiaCancelada.Add(new CaldaRio.App.Models.Relatorio.Item
                    {
                        Nome = item.Nome,
                        Descricao = item.Descricao,
                        Quantidade = item.Quantidade,
                        PrecoTotal = item.PrecoTotal
                    });
                }

                // The check below reads App.device directly, so a connection made inside
                // ConectarImpressora also counts.
                await App.ConectarImpressora(this);
                // A missing device or a closed connection sends the flow to the else branch.
                // There, nothing is printed or cleared.
                if (App.device != null && App.device.IsConnected)
                {
                    // The loading dialog is hidden before the second-copy prompt and again after
                    // that copy, or by the error branch if a call throws.
                    UserDialogs.Instance.ShowLoading("Imprimindo...");

                    // The flag lets the error alert be awaited after the try instead of inside the
                    // catch.
                    var erro = false;
                    try
                    {
                        // One Printer over App.device serves both copies, as does the imagem read
                        // below.
                        var printer = new Jarvis.Connections.Bluetooth.Thermal.Printer.Printer(App.device);

                        // If no image can be read, this relies on PrintImage accepting whatever
                        // TryReadImage leaves in imagem. A null cardapio (no Cardapio row) makes
                        // cardapio.UrlImagem throw, which ends up in the error branch.
                        FileService.TryReadImage(cardapio.UrlImagem, out byte[] imagem);
                        await printer.PrintImage(imagem);

                        await printer.PrintLineDivider();
                        // The header prints the title, the copy label and cardapio.Rodape3. The
                        // second copy repeats it with "2a VIA".
                        await printer.PrintCustom("FECHAMENTO CAIXA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        await printer.PrintCustom("1a VIA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Tiny, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        await printer.PrintCustom(cardapio.Rodape3, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Tiny, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        await printer.PrintLineDivider();

                        // A null gerente or Operador, or a null DispositivoId on ToUpper, throws
                        // here. The catch then reports it as a printer failure after the header
                        // has already printed.
                        await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                        await printer.PrintTextNewLine($"OPERADOR: {CaldaRio.App.Helpers.Settings.Operador.Nome}", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                        await printer.PrintTextNewLine($"IMEI: {CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper()}", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                        await printer.PrintDateTime(Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                        await printer.PrintLineDivider();

                        await printer.PrintTextNewLine($"VENDA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        await printer.PrintLineDivider();
                        // Each ticket group prints its name and total on one line. A description
                        // line follows only when Descricao is non-blank: null is turned into null
                        // by ?. and "  " trims to empty, and both are skipped.
                        foreach (var item in ticket)
                        {
                            await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash());
                            if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                await printer.PrintTextNewLine(item.Descricao, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                        }
                        await printer.PrintLineDivider();

                        // Dinheiro + Debito + Credito match the VENDA total only when every sold
                        // non-courtesy row used one of these three forms.
                        await printer.PrintLeftRightAlign("DINHEIRO", dinheiro.Sum(x => x.PrecoTotal).ToCash());
                        await printer.PrintLeftRightAlign("DEBITO", debito.Sum(x => x.PrecoTotal).ToCash());
                        await printer.PrintLeftRightAlign("CREDITO", credito.Sum(x => x.PrecoTotal).ToCash());
                        await printer.PrintLineDivider();

                        // Adds the group counts, which gives the number of sold product rows. With
                        // groups of 3 and 2, it prints 5.
                        await printer.PrintLeftRightAlign("QUANTIDADE", ticket.Sum(x => x.Quantidade).ToString());
                        await printer.PrintLineDivider();

                        // The VENDA grand total, printed large. Unlike the other amounts, it goes
                        // through the ToCash(0) overload.
                        await printer.PrintCustom(ticket.Sum(x => x.PrecoTotal).ToCash(0), Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        await printer.PrintLineDivider();

                        // Suprimento and Sangria come from Settings, not from the sales tables.
                        // They affect only PRESTAR CONTA.
                        await printer.PrintLeftRightAlign("SUPRIMENTO (+)", CaldaRio.App.Helpers.Settings.Suprimento.ToCash());
                        await printer.PrintLeftRightAlign("SANGRIA (-)", CaldaRio.App.Helpers.Settings.Sangria.ToCash());
                        await printer.PrintLineDivider();

                        await printer.PrintTextNewLine($"PRESTAR CONTA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        // The amount to account for is the sold total plus Suprimento minus
                        // Sangria. For example, 47.00 + 50.00 - 20.00 prints 77.00. Courtesy and
                        // cancelled amounts are not part of it.
                        await printer.PrintCustom((ticket.Sum(x => x.PrecoTotal) + CaldaRio.App.Helpers.Settings.Suprimento - CaldaRio.App.Helpers.Settings.Sangria).ToCash(), Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        await printer.PrintLineDivider();

                        // Courtesy items are listed with a total and a count for reference only.
                        // Nothing here feeds the cash figures above.
                        await printer.PrintTextNewLine($"CORTESIA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        await printer.PrintLineDivider();
                        foreach (var item in cortesia)
                        {
                            await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash());
                            if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                await printer.PrintTextNewLine(item.Descricao, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                        }
                        await printer.PrintLineDivider();
                        await printer.PrintLeftRightAlign("TOTAL", cortesia.Sum(x => x.PrecoTotal).ToCash());
                        await printer.PrintLineDivider();
                        await printer.PrintLeftRightAlign("QUANTIDADE", cortesia.Sum(x => x.Quantidade).ToString());
                        await printer.PrintLineDivider();

                        // Cancelled paid items, listed and totalled apart from sales.
                        await printer.PrintTextNewLine($"CANCELADO", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        await printer.PrintLineDivider();
                        foreach (var item in cancelado)
                        {
                            await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash());
                            if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                await printer.PrintTextNewLine(item.Descricao, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                        }
                        await printer.PrintLineDivider();
                        await printer.PrintLeftRightAlign("TOTAL", cancelado.Sum(x => x.PrecoTotal).ToCash());
                        await printer.PrintLineDivider();
                        await printer.PrintLeftRightAlign("QUANTIDADE", cancelado.Sum(x => x.Quantidade).ToString());
                        await printer.PrintLineDivider();

                        // Cancelled courtesy items, the last listed section.
                        await printer.PrintTextNewLine($"CORTESIA CANCELADA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                        await printer.PrintLineDivider();
                        foreach (var item in cortesiaCancelada)
                        {
                            await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash());
                            if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                await printer.PrintTextNewLine(item.Descricao, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                        }
                        await printer.PrintLineDivider();
                        await printer.PrintLeftRightAlign("TOTAL", cortesiaCancelada.Sum(x => x.PrecoTotal).ToCash());
                        await printer.PrintLineDivider();
                        await printer.PrintLeftRightAlign("QUANTIDADE", cortesiaCancelada.Sum(x => x.Quantidade).ToString());
                        await printer.PrintLineDivider();

                        // Blank lines before each divider leave room for a handwritten signature,
                        // the operator's first and then the manager's.
                        await printer.PrintNewLine();
                        await printer.PrintNewLine();
                        await printer.PrintNewLine();
                        await printer.PrintLineDivider();

                        await printer.PrintTextNewLine($"ASS. OPERADOR", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);

                        await printer.PrintNewLine(); await printer.PrintNewLine(); await printer.PrintNewLine();
                        await printer.PrintLineDivider();

                        await printer.PrintTextNewLine($"ASS. GERENTE", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);

                        await printer.PrintLineDivider();

                        // DE is the earliest DataVenda over all product rows, including cancelled
                        // and courtesy ones, moved forward three hours: a stored 10:15:00 prints
                        // as 13:15:00. ATE is the device clock unshifted. With sales but no
                        // product rows, First throws and the catch reports a print error after
                        // most of the receipt is out.
                        await printer.PrintCustom($"DE: {vendaProdutos.OrderBy(x => x.Venda.DataVenda).First().Venda.DataVenda.AddHours(3).ToString("dd/MM/yyyy - HH:mm:ss")}", PrintFontSize.Normal, PrintAlignment.Center);
                        await printer.PrintCustom($"ATE: {DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss")}", PrintFontSize.Normal, PrintAlignment.Center);

                        await printer.PrintNewLine();
                        await printer.PrintNewLine();

                        // The cut mark and the trailing blank lines feed the paper past the print
                        // head before it is torn.
                        await printer.PrintTextNewLine($"CORTE AQUI", PrintAlignment.Center);
                        await printer.PrintLineDivider();

                        await printer.PrintNewLine(); await printer.PrintNewLine(); await printer.PrintNewLine();

                        // Hiding the loading dialog first keeps it from covering the second-copy
                        // prompt.
                        UserDialogs.Instance.HideLoading();

                        // "Não" goes straight to clearing the data. The second copy reuses the
                        // same lists and image and differs only in its label and in the
                        // clock-based lines, which are read again when it prints.
                        if (await DisplayAlert(null,
                        $"Deseja imprimir a 2ª via?", "Sim", "Não"))
                        {
                            UserDialogs.Instance.ShowLoading("Imprimindo...");

                            await printer.PrintImage(imagem);

                            await printer.PrintLineDivider();
                            await printer.PrintCustom("FECHAMENTO CAIXA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            // The only fixed text that differs from the first copy.
                            await printer.PrintCustom("2a VIA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Tiny, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            await printer.PrintCustom(cardapio.Rodape3, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Tiny, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                            await printer.PrintTextNewLine($"OPERADOR: {CaldaRio.App.Helpers.Settings.Operador.Nome}", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                            await printer.PrintTextNewLine($"IMEI: {CaldaRio.App.Helpers.Settings.Operador.DispositivoId.ToUpper()}", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                            await printer.PrintDateTime(Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine($"VENDA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            await printer.PrintLineDivider();
                            foreach (var item in ticket)
                            {
                                await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash());
                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                    await printer.PrintTextNewLine(item.Descricao, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                            }
                            await printer.PrintLineDivider();

                            await printer.PrintLeftRightAlign("DINHEIRO", dinheiro.Sum(x => x.PrecoTotal).ToCash());
                            await printer.PrintLeftRightAlign("DEBITO", debito.Sum(x => x.PrecoTotal).ToCash());
                            await printer.PrintLeftRightAlign("CREDITO", credito.Sum(x => x.PrecoTotal).ToCash());
                            await printer.PrintLineDivider();

                            await printer.PrintLeftRightAlign("QUANTIDADE", ticket.Sum(x => x.Quantidade).ToString());
                            await printer.PrintLineDivider();

                            await printer.PrintCustom(ticket.Sum(x => x.PrecoTotal).ToCash(0), Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            await printer.PrintLeftRightAlign("SUPRIMENTO (+)", CaldaRio.App.Helpers.Settings.Suprimento.ToCash());
                            await printer.PrintLeftRightAlign("SANGRIA (-)", CaldaRio.App.Helpers.Settings.Sangria.ToCash());
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine($"PRESTAR CONTA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            // Recomputed from the same lists and Settings values, so it matches
                            // the first copy unless Settings changed in between.
                            await printer.PrintCustom((ticket.Sum(x => x.PrecoTotal) + CaldaRio.App.Helpers.Settings.Suprimento - CaldaRio.App.Helpers.Settings.Sangria).ToCash(), Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintFontSize.Large, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine($"CORTESIA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            await printer.PrintLineDivider();
                            foreach (var item in cortesia)
                            {
                                await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash());
                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                    await printer.PrintTextNewLine(item.Descricao, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                            }
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("TOTAL", cortesia.Sum(x => x.PrecoTotal).ToCash());
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", cortesia.Sum(x => x.Quantidade).ToString());
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine($"CANCELADO", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            await printer.PrintLineDivider();
                            foreach (var item in cancelado)
                            {
                                await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash());
                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                    await printer.PrintTextNewLine(item.Descricao, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                            }
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("TOTAL", cancelado.Sum(x => x.PrecoTotal).ToCash());
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", cancelado.Sum(x => x.Quantidade).ToString());
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine($"CORTESIA CANCELADA", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);
                            await printer.PrintLineDivider();
                            foreach (var item in cortesiaCancelada)
                            {
                                await printer.PrintLeftRightAlign(item.Nome, item.PrecoTotal.ToCash());
                                if (!string.IsNullOrEmpty(item.Descricao?.Trim()))
                                    await printer.PrintTextNewLine(item.Descricao, Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Left);
                            }
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("TOTAL", cortesiaCancelada.Sum(x => x.PrecoTotal).ToCash());
                            await printer.PrintLineDivider();
                            await printer.PrintLeftRightAlign("QUANTIDADE", cortesiaCancelada.Sum(x => x.Quantidade).ToString());
                            await printer.PrintLineDivider();

                            await printer.PrintNewLine();
                            await printer.PrintNewLine();
                            await printer.PrintNewLine();
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine($"ASS. OPERADOR", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);

                            await printer.PrintNewLine(); await printer.PrintNewLine(); await printer.PrintNewLine();
                            await printer.PrintLineDivider();

                            await printer.PrintTextNewLine($"ASS. GERENTE", Jarvis.Connections.Bluetooth.Thermal.Printer.Utils.PrintAlignment.Center);

                            await printer.PrintLineDivider();

                            // The same earliest-sale time as on the first copy. ATE on the next
                            // line is taken again, so it can be later than on the first copy.
                            await printer.PrintCustom($"DE: {vendaProdutos.OrderBy(x => x.Venda.DataVenda).First().Venda.DataVenda.AddHours(3).ToString("dd/MM/yyyy - HH:mm:ss")}", PrintFontSize.Normal, PrintAlignment.Center);
                            await printer.PrintCustom($"ATE: {DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss")}", PrintFontSize.Normal, PrintAlignment.Center);

                            await printer.PrintNewLine();
                            await printer.PrintNewLine();

                            await printer.PrintTextNewLine($"CORTE AQUI", PrintAlignment.Center);
                            await printer.PrintLineDivider();

                            await printer.PrintNewLine(); await printer.PrintNewLine(); await printer.PrintNewLine();

                            UserDialogs.Instance.HideLoading();
                        }

                        // Reached only when both copies printed without throwing. A failure in
                        // either copy skips the clearing, so the sales stay and the closing can be
                        // run again, reprinting from the start.
                        await App.LimparDados();

                        // The app's page is replaced with a Login that stands alone, as at a start
                        // with no one signed in, so Back cannot return to the admin screen or to
                        // the closed session's menu after closing.
                        Application.Current.MainPage = new NavigationPage(new Login());

                        printer = null;
                        imagem = null;
                    }
                    catch
                    {
                        // Every exception is treated as a printer fault, including data errors
                        // such as a null manager or cardapio, and reported with the same message.
                        erro = true;
                    }

                    // On failure the data and the current page are left unchanged. The loading
                    // dialog is hidden here because the catch skipped the HideLoading calls in the
                    // try.
                    if (erro)
                    {
                        UserDialogs.Instance.HideLoading();
                        await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");
                    }

                    dinheiro = null;
                    debito = null;
                    credito = null;
                    ticket = null;
                    cancelado = null;
                    cortesia = null;
                    cortesiaCancelada = null;
                    cardapio = null;
                    vendaProdutos = null;
                }
                else
                {
                    // "Sim" pushes Configuracoes on top of the Admin page. The closing is not
                    // resumed afterwards; it must be started again once the printer is connected.
                    if (await DisplayAlert(null, "O dispositivo não está conectado à impressora! Deseja se conectar?", "Sim", "Não"))
                        await Navigation.PushAsync(new Configuracoes());
                }
            }
        }
    }
}
