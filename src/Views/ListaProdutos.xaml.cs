/*
 * Lists the current operator's products in one category as a Xamarin.Forms page, keeping only
 * PossuiSenha products when AtivarSenhaProducao is on, and lets a search bar narrow the list by
 * name. Tapping a product raises its count and adds it to, or increments it in, the shared static
 * ListaPedidos.Pedidos, with the button caption showing the running total. Leaving the page zeroes
 * the shown counts, and the button opens ListaPedidos.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CaldaRio.App.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CaldaRio.App.Helpers;
using Jarvis.Utils;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaProdutos : ContentPage
    {
        readonly int categoria_id;
        /// <summary>
        /// Holds the full filtered list, so each search filters from it rather than from the subset
        /// currently shown.
        /// </summary>
        List<Produto> produtos;

        public ListaProdutos (int categoria_id)
        {
            InitializeComponent ();

            this.categoria_id = categoria_id;
        }

        protected override async void OnAppearing()
        {
            var produtos = await App.db.AllAsync<Produto>(x => x.OperadorId == Settings.Operador.Id);
            this.produtos = produtos.Where(x => x.CategoriaId == categoria_id).ToList();

            if (Settings.AtivarSenhaProducao)
                this.produtos = this.produtos.Where(x => x.PossuiSenha).ToList();

            list.FlowItemsSource = this.produtos;

            // The total is the sum of Preco × Quantidade, so entries 5×2 and 3×1 give 13 before
            // ToCash.
            if (ListaPedidos.Pedidos.Any())
                button.Text = $"PEDIDOS | {ListaPedidos.Pedidos.Sum(x => x.Preco * x.Quantidade).ToCash()}";
            else
                button.Text = "PEDIDOS";

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Only the on-screen counts reset; quantities in the shared order list are kept.
            foreach (var produto in list.FlowItemsSource)
                if (produto is Produto x)
                    x.Quantidade = 0;

            base.OnDisappearing();
        }

        void List_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is Produto produto)
            {
                produto.Quantidade += 1;

                // Matching by Id makes repeat taps increment one entry instead of adding
                // duplicates.
                var pedido = ListaPedidos.Pedidos.FirstOrDefault(x => x.Id == produto.Id);

                if (pedido != null)
                    pedido.Quantidade += 1;
                else
                    ListaPedidos.Pedidos.Add(new Pedido
                    {
                        Id = produto.Id,
                        Nome = produto.Nome,
                        Descricao = produto.Descricao,
                        Preco = produto.Preco,
                        Quantidade = 1,
                    });

                if (ListaPedidos.Pedidos.Any())
                    button.Text = $"PEDIDOS | {ListaPedidos.Pedidos.Sum(x => x.Preco * x.Quantidade).ToCash()}";
                else
                    button.Text = "PEDIDOS";
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ListaPedidos());
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null or blank query becomes empty, which every name contains, restoring the full
            // list.
            list.FlowItemsSource = produtos.Where(x => x.Nome.ToLower().Trim().Contains(e.NewTextValue?.ToLower()?.Trim() ?? string.Empty)).ToList();
        }
    }
}
