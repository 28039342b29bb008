/*
 * Displays an order confirmation: the item count and price total are computed once from the given
 * orders, a payment-method picker toggles the cash input area and the shown total, and typed
 * received amounts update the change label.
 */
using CaldaRio.App.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Jarvis.Utils;
using CaldaRio.Utils;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmarPedido : ContentPage
    {
        readonly ObservableCollection<Pedido> Pedidos;
        readonly decimal PrecoTotal;
        public ConfirmarPedido(ObservableCollection<Pedido> Pedidos)
        {
            InitializeComponent();
            this.Pedidos = Pedidos;

            // The total is fixed here, so later edits to the collection are not reflected; for
            // example, 2 × 5.00 plus 1 × 3.00 gives 13.00.
            PrecoTotal = Pedidos.Sum(x => x.Preco * x.Quantidade);

            labelTotalProdutos.Text = Pedidos.Sum(x => x.Quantidade).ToString();
            labelTotal.Text = PrecoTotal.ToCash();

            pickerPagamento.ItemsSource = Enum.GetValues(typeof(FormaPagamento));
            pickerPagamento.SelectedIndex = 2;
        }

        private void PickerPagamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is Picker picker && picker.SelectedItem is FormaPagamento forma)
            {
                layout.IsVisible = forma == FormaPagamento.Dinheiro;
                // Only the label shows zero; PrecoTotal keeps its value.
                labelTotal.Text = forma == FormaPagamento.Postergado ? "R$ 0,00" : PrecoTotal.ToCash();               
            }
        }
        private void TextRecebido_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or unparsable text shows zero change, and amounts below the total give
            // negative change, for example 10 − 13 = −3.
            if (Decimal.TryParse(e.NewTextValue, out decimal valor))
                labelTroco.Text = (valor - PrecoTotal).ToCash();
            else
                labelTroco.Text = "R$ 0,00";
        }
    }
}
