/*
 * Builds the home menu page: it greets the current operator by name, fills the XAML list with
 * seven menu entries, and then exposes that list through a public field. Each entry pairs a label
 * and an icon name with an optional page type.
 */
using CaldaRio.App.Helpers;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeMaster : ContentPage
    {
        /// <summary>
        /// Stays null until the constructor has assigned the XAML list to it.
        /// </summary>
        public ListView ListView;

        public HomeMaster()
        {
            InitializeComponent();

            // If Settings.Operador is null, this line throws and the page is not built.
            textNome.Text = "Olá, " + Settings.Operador.Nome;

            list.ItemsSource = new ObservableCollection<HomeMenuItem>(new[]
            {
                new HomeMenuItem { Target = typeof(ListaCategorias), Texto = "Vender", Icone="ic_vender" },
                new HomeMenuItem { Target = typeof(Cancelamento), Texto = "Cancelamento", Icone="ic_cancelamento" },
                new HomeMenuItem { Target = typeof(Relatorios), Texto = "Relatórios", Icone="ic_relatorios" },
                new HomeMenuItem { Target = typeof(Admin), Texto = "Admin", Icone="ic_admin" },
                new HomeMenuItem { Target = typeof(Configuracoes), Texto = "Configurações", Icone="ic_configuracoes" },
                new HomeMenuItem { Texto = "Sincronizar", Icone="ic_sincronizar_senhas" },
                new HomeMenuItem { Texto = "Sair", Icone="ic_sair" },
            });

            ListView = list;
        }
    }

    public class HomeMenuItem
    {
        public string Texto
        {
            get; set;
        }

        public string Icone
        {
            get; set;
        }

        /// <summary>
        /// Page type for the entry.
        /// </summary>
        public Type Target
        {
            get; set;
        }
    }
}
