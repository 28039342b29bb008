/*
 * Builds the order confirmation page in code: quantity, total and payment picker, a hidden
 * received and change section, and a confirm button, with their events wired to handlers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    public partial class ConfirmarPedido : ContentPage
    {
        private Label labelTotalProdutos;
        private Label labelTotal;
        private Picker pickerPagamento;
        /// <summary>
        /// Holds the received and change grid; it is created hidden.
        /// </summary>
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
            botaoConfirmar.Clicked += confirmarBtn_ClickedAsync;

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

        /// <summary>
        /// With no text given, the label starts empty.
        /// </summary>
        private static Label CriarLabel(string texto = null)
        {
            return new Label
            {
                Text = texto,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
        }
    }
}
