using System;
using System.Threading.Tasks;
using CaldaRio.App.Controls;
using CaldaRio.App.Entity;
using CaldaRio.App.Enums;
using CaldaRio.App.Extensions;
using CaldaRio.App.Models;
using CaldaRio.App.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmarPedido : ContentPage
    {
        private Label labelTotalProdutos;
        private Label labelTotal;
        private Picker pickerPagamento;
        private StackLayout layout;
        private Entry textRecebido;
        private Label labelTroco;

        public ConfirmarPedido()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Title = "Confirmar";

            var gridResumo = new Grid();
            gridResumo.RowDefinitions.Add(new RowDefinition { Height = 48 });
            gridResumo.RowDefinitions.Add(new RowDefinition { Height = 48 });
            gridResumo.RowDefinitions.Add(new RowDefinition { Height = 48 });

            gridResumo.Children.Add(CriarLabel("Quantidade:"), 0, 0);
            labelTotalProdutos = CriarLabel();
            gridResumo.Children.Add(labelTotalProdutos, 1, 0);

            gridResumo.Children.Add(CriarLabel("Total:"), 0, 1);
            labelTotal = CriarLabel();
            labelTotal.TextColor = Color.ForestGreen;
            gridResumo.Children.Add(labelTotal, 1, 1);

            gridResumo.Children.Add(CriarLabel("Pagamento:"), 0, 2);
            pickerPagamento = new Picker
            {
                Title = "Forma",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Picker)),
                TextColor = Color.Gray
            };
            pickerPagamento.SelectedIndexChanged += PickerPagamento_SelectedIndexChanged;
            gridResumo.Children.Add(pickerPagamento, 1, 2);

            var gridRecebido = new Grid();
            gridRecebido.RowDefinitions.Add(new RowDefinition { Height = 48 });
            gridRecebido.RowDefinitions.Add(new RowDefinition { Height = 48 });

            gridRecebido.Children.Add(CriarLabel("Recebido:"), 0, 0);
            textRecebido = new Entry
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                Keyboard = Keyboard.Numeric
            };
            textRecebido.TextChanged += TextRecebido_TextChanged;
            gridRecebido.Children.Add(textRecebido, 1, 0);

            gridRecebido.Children.Add(CriarLabel("Troco:"), 0, 1);
            labelTroco = CriarLabel("R$ 0,00");
            labelTroco.TextColor = Color.ForestGreen;
            gridRecebido.Children.Add(labelTroco, 1, 1);

            layout = new StackLayout { IsVisible = false };
            layout.Children.Add(gridRecebido);

            var botaoConfirmar = new Button
            {
                Text = "Confirmar",
                BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"],
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            botaoConfirmar.Clicked += Button_Clicked;

            var conteudo = new StackLayout
            {
                Padding = new Thickness(8),
                Spacing = 0
            };
            conteudo.Children.Add(gridResumo);
            conteudo.Children.Add(layout);
            conteudo.Children.Add(botaoConfirmar);

            Content = new ScrollView { Content = conteudo };
        }

        private static Label CriarLabel(string texto = null)
        {
            return new Label
            {
                Text = texto,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Saving runs on a separate task, so the click handler returns at once.
            Task.Factory.StartNew(Salvar);
        }

        private async void PickerPagamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The last picker item is the foreign-currency option, the only one that shows the
            // received and change fields.
            if(pickerPagamento.SelectedIndex == pickerPagamento.Items.Count-1)
            {
                layout.IsVisible = true;
                var valor = await DisplayPromptAsync("Valor", "Por letavor informe o valor para a moeda estrangeira:", "OK", "Fechar", keyboard: Keyboard.Numeric);
                // Setting the text fires TextRecebido_TextChanged, which recalculates the change.
                textRecebido.Text = valor;
                return;
            }
            layout.IsVisible = false;
        }
        #region Salvar

        private void Salvar()
        {
            try
            {
                Mensagens.MostrarCarregando();
                // The document is saved before the payment method is checked.
                var documento = NovoPedido.Instancia.SalvarDocumento();

                if (pickerPagamento.SelectedIndex == -1)
                    Toast.Instancia.Exibir("Selecione a forma de pagamento");

                // Index 0 is cash, the only method that records an income movement.
                if (pickerPagamento.SelectedIndex == 0)
                {
                    var movimento = new Movimentacao();
                    movimento.Acao = TipoMovimentacao.Entrada;
                    movimento.Descricao = Localizado.Text_PagamentoDinheiro;
                    movimento.Valor = documento.TotalDocumento;
                    movimento.UsuarioId = documento.UsuarioId;
                    movimento.Salvar();
                    // The percentage is relative to the total and rounded to a whole number, e.g.
                    // a discount of 5 on a total of 50 gives 10.
                    documento.PercentualDesconto = Convert.ToInt32(Math.Round((documento.Desconto / documento.TotalDocumento) * 100));
                    documento.PercentualAcrescimo = Convert.ToInt32(Math.Round((documento.Acrescimo / documento.TotalDocumento) * 100));
                }

                PrintUtils.Printer(documento);
                Mensagens.EsconderCarregando();
                // Replacing MainPage leaves this screen and resets the navigation stack.
                App.Current.MainPage = new MainLayout();
            }
            catch (Exception ex)
            {
                Mensagens.ExibirErro(ex);
            }
        }

        private void TextRecebido_TextChanged(object sender, TextChangedEventArgs e)
        {
            var recebido = textRecebido.Text.ToDecimal();
            // Drops the first two characters of the total label, the "R$" prefix, before parsing,
            // so the label must keep that prefix.
            var total = labelTotal.Text.Substring(2, labelTotal.Text.Length - 2).ToDecimal();
            var troco = recebido - total;
            // Change is shown only when positive, e.g. received 20,00 and total 12,50 give "R$
            // 7,50"; otherwise it stays at zero.
            labelTroco.Text = troco > 0 ? $"R$ {troco}" : "R$ 0,00";
        }
        #endregion Salvar
    }
}
