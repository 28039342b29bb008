/*
 * Card for one order line. It holds bindable copies of the line's fields and turns its two button
 * taps into events that carry the Item object back. The card never changes Quantidade itself;
 * whoever handles the events updates the order. The "-" event sets ZeroCount only when the shown
 * quantity is 1 or less, and the remove event always sets it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardPedido : ContentView
    {
        public static readonly BindableProperty IdProperty = BindableProperty.Create(nameof(Id), typeof(int), typeof(CardPedido));
        public static readonly BindableProperty NomeProperty = BindableProperty.Create(nameof(Nome), typeof(string), typeof(CardPedido));
        public static readonly BindableProperty DescricaoProperty = BindableProperty.Create(nameof(Descricao), typeof(string), typeof(CardPedido));
        /// <summary>
        /// The default is the decimal literal 0m because BindableProperty checks the default
        /// against the declared type, and a plain int 0 would not match decimal.
        /// </summary>
        public static readonly BindableProperty PrecoProperty = BindableProperty.Create(nameof(Preco), typeof(decimal), typeof(CardPedido), 0m);
        public static readonly BindableProperty QuantidadeProperty = BindableProperty.Create(nameof(Quantidade), typeof(int), typeof(CardPedido));
        public static readonly BindableProperty ItemProperty = BindableProperty.Create(nameof(Item), typeof(object), typeof(CardPedido));

        /// <summary>
        /// new hides Element.Id, which is a Guid, so this card's Id is an int.
        /// </summary>
        public new int Id { get => (int)GetValue(IdProperty); set => SetValue(IdProperty, value); }
        public string Nome { get => (string)GetValue(NomeProperty); set => SetValue(NomeProperty, value); }
        public string Descricao { get => (string)GetValue(DescricaoProperty); set => SetValue(DescricaoProperty, value); }
        public decimal Preco { get => (decimal)GetValue(PrecoProperty); set => SetValue(PrecoProperty, value); }
        public int Quantidade { get => (int)GetValue(QuantidadeProperty); set => SetValue(QuantidadeProperty, value); }
        /// <summary>
        /// The order line this card shows, handed back in the events.
        /// </summary>
        public object Item { get => GetValue(ItemProperty); set => SetValue(ItemProperty, value); }

        /// <summary>
        /// "-": one unit less; ZeroCount when that was the last one.
        /// </summary>
        public event EventHandler<CardTappedEventArgs> DeleteClicked;
        /// <summary>
        /// "x": the whole line.
        /// </summary>
        public event EventHandler<CardTappedEventArgs> DeleteAllClicked;

        public CardPedido()
        {
            InitializeComponent();
        }

        void ButtonMenos_Clicked(object sender, EventArgs e)
        {
            // Quantidade is the count before the decrement. At 1, this tap takes the last unit, so
            // ZeroCount is true; at 3 it is false. A count of 0 or below also reports true. With
            // no subscriber, the tap does nothing.
            DeleteClicked?.Invoke(this, new CardTappedEventArgs(Item, Quantidade <= 1));
        }

        void ButtonRemover_Clicked(object sender, EventArgs e)
        {
            // Removing the whole line always leaves zero units, so ZeroCount is true whatever
            // Quantidade is.
            DeleteAllClicked?.Invoke(this, new CardTappedEventArgs(Item, true));
        }
    }

    /// <summary>
    /// Carries the card's Item as it was set, plus ZeroCount, so a handler can tell whether to drop
    /// the line or only lower its count.
    /// </summary>
    public class CardTappedEventArgs : EventArgs
    {
        public object Item { get; }
        public bool ZeroCount { get; }

        public CardTappedEventArgs(object item, bool zeroCount)
        {
            Item = item;
            ZeroCount = zeroCount;
        }
    }
}
