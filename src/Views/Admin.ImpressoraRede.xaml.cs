/*
 * Handlers of the admin page that turn stored sales into printouts and save device settings. Zerar
 * joins the printer bytes of every unsent Venda and of every VendaProduto whose Status is set,
 * prints them as one text, and only then flags those sales as sent. RelatorioTotal reads every
 * VendaProduto and builds a marked-up report of totals and grouped items, split by payment form
 * and by loss type. AlterarDados checks the letter and password boxes, writes the letter, password
 * and slip type to Configuration, and prints a summary of the saved settings. All handlers share
 * Database, Configuration and Printer.
 */
namespace CaldaRio.App.Views
{
    using System;
    using System.Linq;
    using System.Text;

    using Jarvis.Connections.Bluetooth.Thermal.Printer;
    using Jarvis.Utils;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using CaldaRio.App.Helper;
    using CaldaRio.App.Models;
    using CaldaRio.App.Models.Relatorio;

    using Item = Models.Relatorio.Item;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Admin
    {

        /// <summary>
        /// Prints the closing slip (receipts of unsent sales, then every valid item slip) and then
        /// marks those sales as sent.
        /// </summary>
        private async void Zerar(object sender, EventArgs args)
        {
            // Starts empty and grows by one AddBytes call per sale, so with no unsent sales the
            // receipt part is empty and only the headers print.
            var venda = new byte[0];
            // The list is fetched once and reused at the end, so only the sales printed here get
            // flagged, even if new ones are stored while printing runs.
            var vendas = await Database.SelectAll<Venda>(x => !x.Enviado);
            vendas.ToList().ForEach(x => venda = venda.AddBytes(Impressora.GetVendaBytes(x)));

            var fichas = new byte[0];
            // The menu with Id 1 is passed to every slip, and the item query takes every
            // VendaProduto whose Status is true, not only the items of the unsent sales above.
            var cardapio = await Database.Get<Cardapio>(x => x.Id == 1);
            (await Database.SelectAll<VendaProduto>(x => x.Status)).ToList().ForEach(x => fichas = fichas.AddBytes(Impressora.GetFichaBytes(x, cardapio)));

            var text = ":: Recibos ::::::::::::::::::::::::::::::::";
            // The printer bytes are turned back into text with Encoding.Default so they can be
            // joined with the section headers and sent through the string overload of
            // Printer.Print.
            text += Encoding.Default.GetString(venda);
            text += ":: Todas as Vendas ::::::::::::::::::::::::::::::::";
            text += Encoding.Default.GetString(fichas);

            await Printer.Print(text);

            // Runs only after Print completes. If Print throws, the method stops before this point
            // and the sales stay unsent, so a later run prints them again.
            vendas.ToList().ForEach(x =>
            {
                x.Enviado = true;
                Database.Update(x);
            });

        }

        /// <summary>
        /// The sender itself is cast to bool, so this handler must be raised with a boxed bool as
        /// sender; any other sender throws InvalidCastException.
        /// </summary>
        private void ChangeAmbulante(object sender, EventArgs args) => Configuration.IsAmbulante = (bool)sender;

        /// <summary>
        /// Builds one report over every stored item slip, whatever the state of its sale, and
        /// prints it as markup text.
        /// </summary>
        private async void RelatorioTotal(object sender, EventArgs args)
        {
            var vendas = await Database.SelectAll<Venda>();
            // Each VendaProduto reaches its payment form through its Venda, which every filter
            // below reads.
            var fichas = await Database.SelectAll<VendaProduto>();

            var text = $"Caixa: ({Configuration.NumeroCaixa})".FormatarTexto(Tamanho.Lado("L"));
            text += $"Relatório Vendido Total".FormatarTexto(Tamanho.Lado("C"));
            text += $"Período: {StringHelper.VerificarData(fichas)}".FormatarTexto(Tamanho.Lado("L"));
            text += $"Vendido:<br/>";
            // Sold totals take Status true and split by FormaPagamento. Each sum is formatted with
            // C2 in the current culture, so an empty group shows a zero amount.
            text += $"Dinheiro: <b>{fichas.Where(x => x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Dinheiro).Sum(x => x.Preco).ToString("C2")}</b><br/>";
            text += $"Debito: <b>{fichas.Where(x => x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Debito).Sum(x => x.Preco).ToString("C2")}</b><br/>";
            text += $"Credito: <b>{fichas.Where(x => x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Credito).Sum(x => x.Preco).ToString("C2")}</b><br/>";
            text += $"Cortesia: <b>{fichas.Where(x => x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Cortesia).Sum(x => x.Preco).ToString("C2")}</b><br/>";
            text += $"Perdas:<br/>";
            // Losses take Status false: this line covers cortesia and the next line covers every
            // other payment form, so each lost slip is counted in exactly one of the two.
            text += $"Cortesia: <b>{fichas.Where(x => !x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Cortesia).Sum(x => x.Preco).ToString("C2")}</b><br/>";
            text += $"Perdas: <b>{fichas.Where(x => !x.Status).Where(x => x.Venda.FormaPagamento != (int)FormPagto.Cortesia).Sum(x => x.Preco).ToString("C2")}</b><br/>";
            text += $"---\n<span class='act'>Itens Vendido</span>---\n".FormatarTexto(Tamanho.Lado("C"));

            // Sold non-cortesia items are grouped by name and description. Nome is prefixed with
            // the count padded to four digits, so the descending sort on Nome orders by count
            // first: "0012 Agua" comes before "0003 Cerveja", and equal counts fall back to
            // descending name. This holds while counts stay below 10000.
            fichas.Where(x => x.Status).Where(x => x.Venda.FormaPagamento != (int)FormPagto.Cortesia).GroupBy(x => new { x.Nome, x.Descricao }).Select(x => new
            {
                Nome = x.Count().ToString("0000") + " " + x.Key.Nome,
                Detalhe = x.Key.Descricao,
                Quantidade = x.Count(),
                Preco = x.Sum(y => y.Preco)
            }).OrderByDescending(x => x.Nome).ToList().ForEach(x => text += $"<row color='#000000'><col lw='1'><b>{ x.Nome }</b></col><col lw='1' align='R'>{ x.Preco.ToString("C2") }</col></row>{ x.Detalhe }");

            // Cash items are grouped by name only, so items that differ just in description merge
            // into one row with no detail text. The Debito and Credito sections below follow the
            // same pattern.
            fichas.Where(x => x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Dinheiro).GroupBy(x => x.Nome).Select(x => new
            {
                Nome = x.Count().ToString("0000") + " " + x.Key,
                Quantidade = x.Count(),
                Preco = x.Sum(y => y.Preco)
            }).OrderByDescending(x => x.Nome).ToList().ForEach(x => text += $"<row color='#000000'><col lw='1'><b>{ x.Nome }</b></col><col lw='1' align='R'>{ x.Preco.ToString("C2") }</col></row>");

            fichas.Where(x => x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Debito).GroupBy(x => x.Nome).Select(x => new
            {
                Nome = x.Count().ToString("0000") + " " + x.Key,
                Quantidade = x.Count(),
                Preco = x.Sum(y => y.Preco)
            }).OrderByDescending(x => x.Nome).ToList().ForEach(x => text += $"<row color='#000000'><col lw='1'><b>{ x.Nome }</b></col><col lw='1' align='R'>{ x.Preco.ToString("C2") }</col></row>");

            fichas.Where(x => x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Credito).GroupBy(x => x.Nome).Select(x => new
            {
                Nome = x.Count().ToString("0000") + " " + x.Key,
                Quantidade = x.Count(),
                Preco = x.Sum(y => y.Preco)
            }).OrderByDescending(x => x.Nome).ToList().ForEach(x => text += $"<row color='#000000'><col lw='1'><b>{ x.Nome }</b></col><col lw='1' align='R'>{ x.Preco.ToString("C2") }</col></row>");

            // Sold cortesia items keep the description in the key and print it after the row, as
            // in the first item section.
            fichas.Where(x => x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Cortesia).GroupBy(x => new { x.Nome, x.Descricao }).Select(x => new
            {
                Nome = x.Count().ToString("0000") + " " + x.Key.Nome,
                Detalhe = x.Key.Descricao,
                Quantidade = x.Count(),
                Preco = x.Sum(y => y.Preco)
            }).OrderByDescending(x => x.Nome).ToList().ForEach(x => text += $"<row color='#000000'><col lw='1'><b>{ x.Nome }</b></col><col lw='1' align='R'>{ x.Preco.ToString("C2") }</col></row>{ x.Detalhe }");

            // Lost non-cortesia items; here the description is placed inside the row after a line
            // break instead of after the row.
            fichas.Where(x => !x.Status).Where(x => x.Venda.FormaPagamento != (int)FormPagto.Cortesia).GroupBy(x => new { x.Nome, x.Descricao}).Select(x => new
            {
                Nome = x.Count().ToString("0000") + " " + x.Key.Nome,
                Detalhe = x.Key.Descricao,
                Quantidade = x.Count(),
                Preco = x.Sum(y => y.Preco)
            }).OrderByDescending(x => x.Nome).ToList().ForEach(x => text += $"<row color='#000000'><col lw='1'><b>{ x.Nome }</b></col><col lw='1' align='R'>{ x.Preco.ToString("C2") }</col><br/>{ x.Detalhe }</row>");

            // Lost cortesia items, with the same layout as the section above.
            fichas.Where(x => !x.Status).Where(x => x.Venda.FormaPagamento == (int)FormPagto.Cortesia).GroupBy(x => new { x.Nome, x.Descricao }).Select(x => new
            {
                Nome = x.Count().ToString("0000") + " " + x.Key.Nome,
                Detalhe = x.Key.Descricao,
                Quantidade = x.Count(),
                Preco = x.Sum(y => y.Preco)
            }).OrderByDescending(x => x.Nome).ToList().ForEach(x => text += $"<row color='#000000'><col lw='1'><b>{ x.Nome }</b></col><col lw='1' align='R'>{ x.Preco.ToString("C2") }</col><br/>{ x.Detalhe }</row>");


            // With no slips, only the header, the zero totals and the section title are printed.
            await Printer.Print(text);
        }

        /// <summary>
        /// Validates the letter and the password, saves the settings, and prints a confirmation
        /// slip.
        /// </summary>
        private async void AlterarDados(object sender, EventArgs args)
        {
            var textLetra = this.textLetra.Text;
            var number = 0;

            // Rejects only non-blank input that is neither a non-negative integer nor a single
            // character: "B", "7" and "12" pass, while "AB" and "-1" fail.
            if (!string.IsNullOrWhiteSpace(textLetra) && (!int.TryParse(textLetra, out number) || number < 0) && textLetra.Length != 1)
            {
                DisplayMessage("Letra inválida");
                return;
            }

            // Blank input and the number 0 become "A"; a single letter is kept.
            if (string.IsNullOrWhiteSpace(textLetra) || int.TryParse(textLetra, out number) && number == 0) textLetra = "A";

            // The digit count comes from the parsed number, so leading zeros are dropped: "012345"
            // becomes 12345, has five digits and is rejected, while "0" or "000000" parse to zero
            // and select the default password.
            if (this.textSenha.Text is string senha && ulong.TryParse(senha, out ulong nm) && (nm.ToString().Count() == 6 || nm == 0))
            {
                Configuration.Password = nm == 0 ? Constants.DEFAULT_PASSWORD : nm.ToString();
            }
            else
            {
                // Nothing is saved yet, so a bad password leaves the letter and the slip type
                // unchanged.
                DisplayMessage("Senha inválida.");
                return;
            }

            // Digits 1 to 9 are stored as typed; any other value, such as "A" or "12", goes
            // through Alphabet.Get.
            Configuration.TDFSFi = int.TryParse(textLetra, out int n) && n > 0 && n < 10 ? textLetra : Alphabet.Get(textLetra);

            // SelectedIndex is -1 when nothing is picked. The printout maps 0 and 1 to their names
            // and every other value, -1 included, to Ambulante.
            Configuration.TipoFicha = pickerTipoFicha.SelectedIndex;

            // textSuprimento and textSangria are reset to zero currency text after each successful
            // save.
            textSuprimento.Text = "R$ 0,00";
            textSangria.Text = "R$ 0,00";

            // The title is centered, normal size and bold; bold is then turned off and alignment
            // set to left, so the field lines below start plain and left aligned.
            var configuracoes = new byte[0];

            configuracoes = configuracoes
                .AddBytes(Impressora.GetAlignCenterBytes())
                .AddBytes(Impressora.GetSizeNormalBytes())
                .AddBytes(Impressora.GetBoldBytes())
                .AddBytes(Encoding.Default.GetBytes("Configuração Alterada:" + Constants.BREAK_STRING))
                .AddBytes(Impressora.GetBoldBytes(false))
                .AddBytes(Impressora.GetAlignLeftBytes())
                .AddBytes(Encoding.Default.GetBytes($"{Constants.BREAK_STRING.Concat(32)}"));

            // Each field is written as a bold label, bold off, then the value and BREAK_STRING.
            // Values are read back from Configuration, so the slip shows what was saved, including
            // the password digits.
            configuracoes = configuracoes
                .AddBytes(Impressora.GetBoldBytes())
                .AddBytes(Encoding.Default.GetBytes("Identificador da Venda:"))
                .AddBytes(Impressora.GetBoldBytes(false))
                .AddBytes(Encoding.Default.GetBytes(" " + Configuration.TDFSFi.ToUpper() + Constants.BREAK_STRING))

                .AddBytes(Impressora.GetBoldBytes())
                .AddBytes(Encoding.Default.GetBytes("Caixa:"))
                .AddBytes(Impressora.GetBoldBytes(false))
                .AddBytes(Encoding.Default.GetBytes(" " + Configuration.NumeroCaixa + Constants.BREAK_STRING))

                .AddBytes(Impressora.GetBoldBytes())
                .AddBytes(Encoding.Default.GetBytes("Tipo Ficha:"))
                .AddBytes(Impressora.GetBoldBytes(false))
                .AddBytes(Encoding.Default.GetBytes((Configuration.TipoFicha == 0 ? " Mista" : Configuration.TipoFicha == 1 ? " Débito/Crédito" : " Ambulante") + Constants.BREAK_STRING))

                .AddBytes(Impressora.GetBoldBytes())
                .AddBytes(Encoding.Default.GetBytes("Senha:"))
                .AddBytes(Impressora.GetBoldBytes(false))
                .AddBytes(Encoding.Default.GetBytes(" " + Configuration.Password + Constants.BREAK_STRING))

                .AddBytes(Impressora.GetBoldBytes())
                .AddBytes(Encoding.Default.GetBytes("Entidade:"))
                .AddBytes(Impressora.GetBoldBytes(false))
                .AddBytes(Encoding.Default.GetBytes(" " + Configuration.Entidade + Constants.BREAK_STRING))

                .AddBytes(Impressora.GetBoldBytes())
                .AddBytes(Encoding.Default.GetBytes("IP:"))
                .AddBytes(Impressora.GetBoldBytes(false))
                .AddBytes(Encoding.Default.GetBytes(" " + Configuration.IP + Constants.BREAK_STRING))

                .AddBytes(Impressora.GetBoldBytes())
                .AddBytes(Encoding.Default.GetBytes("Porta:"))
                .AddBytes(Impressora.GetBoldBytes(false))
                .AddBytes(Encoding.Default.GetBytes(" " + Configuration.Porta + Constants.BREAK_STRING));

            // Sent through the byte-array overload of Printer.Print, unlike the text reports
            // above.
            await Printer.Print(configuracoes);
        }
    }
}
