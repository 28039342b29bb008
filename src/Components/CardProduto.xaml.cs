/*
 * Product card that only stores what is bound or set on it and has no handlers of its own.
 * Quantidade sits next to the product fields, so a page can bind a per-product tap count onto the
 * card.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardProduto : ContentView
    {
        public static readonly BindableProperty IdProperty = BindableProperty.Create(nameof(Id), typeof(int), typeof(CardProduto));
        public static readonly BindableProperty NomeProperty = BindableProperty.Create(nameof(Nome), typeof(string), typeof(CardProduto));
        public static readonly BindableProperty DescricaoProperty = BindableProperty.Create(nameof(Descricao), typeof(string), typeof(CardProduto));
        /// <summary>
        /// Default 0m, a decimal literal, because the default must match the declared decimal type.
        /// </summary>
        public static readonly BindableProperty PrecoProperty = BindableProperty.Create(nameof(Preco), typeof(decimal), typeof(CardProduto), 0m);
        public static readonly BindableProperty UrlImagemProperty = BindableProperty.Create(nameof(UrlImagem), typeof(string), typeof(CardProduto));
        /// <summary>
        /// No default is given, so Quantidade starts at 0 and the card shows no taps until a value
        /// is bound or set.
        /// </summary>
        public static readonly BindableProperty QuantidadeProperty = BindableProperty.Create(nameof(Quantidade), typeof(int), typeof(CardProduto));

        /// <summary>
        /// new hides the Guid Id inherited from Element, so this card's Id is an int.
        /// </summary>
        public new int Id { get => (int)GetValue(IdProperty); set => SetValue(IdProperty, value); }
        public string Nome { get => (string)GetValue(NomeProperty); set => SetValue(NomeProperty, value); }
        public string Descricao { get => (string)GetValue(DescricaoProperty); set => SetValue(DescricaoProperty, value); }
        public decimal Preco { get => (decimal)GetValue(PrecoProperty); set => SetValue(PrecoProperty, value); }
        public string UrlImagem { get => (string)GetValue(UrlImagemProperty); set => SetValue(UrlImagemProperty, value); }
        /// <summary>
        /// Taps on this card during the current visit to the page.
        /// </summary>
        public int Quantidade { get => (int)GetValue(QuantidadeProperty); set => SetValue(QuantidadeProperty, value); }

        public CardProduto()
        {
            InitializeComponent();
        }
    }
}
