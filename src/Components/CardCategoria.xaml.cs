/*
 * Card for one category. Its three values live in bindable properties, so data binding can set
 * them. Until they are set, Id is 0 and the two strings are null.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardCategoria : ContentView
    {
        public static readonly BindableProperty IdProperty = BindableProperty.Create(nameof(Id), typeof(int), typeof(CardCategoria));
        public static readonly BindableProperty NomeProperty = BindableProperty.Create(nameof(Nome), typeof(string), typeof(CardCategoria));
        public static readonly BindableProperty UrlImagemProperty = BindableProperty.Create(nameof(UrlImagem), typeof(string), typeof(CardCategoria));

        /// <summary>
        /// new hides the Id inherited from Element, which is a Guid, so on this card Id is the int
        /// stored in IdProperty.
        /// </summary>
        public new int Id { get => (int)GetValue(IdProperty); set => SetValue(IdProperty, value); }
        public string Nome { get => (string)GetValue(NomeProperty); set => SetValue(NomeProperty, value); }
        public string UrlImagem { get => (string)GetValue(UrlImagemProperty); set => SetValue(UrlImagemProperty, value); }

        public CardCategoria()
        {
            InitializeComponent();
        }
    }
}
