/*
 * Shows the operator's menu categories in a flow list. When Settings.Logado is set, they are read
 * from the local database. Otherwise the page downloads passwords, printers and the menu from the
 * server, stores them and their images locally, and then sets Logado. On every appearance the
 * order button is refreshed with the running total of ListaPedidos.Pedidos. The categorias field
 * links OnAppearing to the search handler, which filters that list instead of querying again.
 */
using Jarvis.Connections.Http;
using Jarvis.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaCategorias : ContentPage
    {
        /// <summary>
        /// Categories currently shown, after the optional password filter; the search bar narrows
        /// this list rather than rereading the database.
        /// </summary>
        List<Categoria> categorias;

        public ListaCategorias()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            if (Settings.Logado)
            {
                // Only categories whose OperadorId matches the logged-in operator are loaded.
                var cards = await App.db.AllAsync<Categoria>(x => x.OperadorId == Settings.Operador.Id);
                categorias = cards.ToList();

                // With AtivarSenhaProducao on, a category stays only if at least one of its
                // products has PossuiSenha set; e.g. three categories where only one has such a
                // product leave one shown.
                if (Settings.AtivarSenhaProducao)
                {
                    categorias = categorias.Where(x => x.Produtos.Any(y => y.PossuiSenha)).ToList();
                }

                list.FlowItemsSource = categorias;
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Conectando...");
                await Task.Delay(1000);
                // The three requests are awaited one after another; if any returns null, the
                // connection-failure alert at the end of this branch is shown instead.
                var responseSenhas = await HttpAdapter.GetAsync<JsonResponse>(Settings.Servidor, $"buscar/senhas/?id={Settings.Operador.Id}");
                var responseImpressoras = await HttpAdapter.GetAsync<JsonResponse>(Settings.Servidor, $"buscar/impressoras/?id={Settings.Operador.Id}");
                var responseCardapio = await HttpAdapter.GetAsync<JsonResponse>(Settings.Servidor, $"buscar/produtos/?id={Settings.Operador.Id}");
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                if (responseCardapio != null && responseSenhas != null && responseImpressoras != null)
                {
                    // Responses are checked in the order menu, passwords, printers, so only the
                    // first failure's message appears, and nothing is stored in that case.
                    if (!responseCardapio.IsSuccess)
                    {
                        await DisplayAlert(null, responseCardapio.Message, "OK");
                    }
                    else if (!responseSenhas.IsSuccess)
                    {
                        await DisplayAlert(null, responseSenhas.Message, "OK");
                    }
                    else if (!responseImpressoras.IsSuccess)
                    {
                        await DisplayAlert(null, responseImpressoras.Message, "OK");
                    }
                    else
                    {
                        Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Gravando dados...");

                        var senhas = responseSenhas.Deserialize<List<SenhaAdmin>>();
                        var impressoras = responseImpressoras.Deserialize<List<Impressora>>();

                        // Passwords and printers are stored before any menu image is downloaded.
                        await App.db.AddRangeAsync(senhas);
                        await App.db.AddRangeAsync(impressoras);

                        var cardapio = responseCardapio.Deserialize<Cardapio>();

                        byte[] arrImagem;
                        string urlImagem;

                        // Any exception from the download or save stores "sem_imagem" as the path,
                        // so one missing image does not stop the sync; files are named from
                        // DateTime.Now.Ticks.
                        try
                        {
                            arrImagem = await FileService.DownloadImage(cardapio.UrlImagem);
                            urlImagem = await FileService.SaveImage(DateTime.Now.Ticks.ToString(), arrImagem, "CaldaRio", ImageFormat.Png);
                        }
                        catch
                        {
                            arrImagem = null;
                            urlImagem = "sem_imagem";
                        }

                        cardapio.UrlImagem = urlImagem;
                        App.db.Add(cardapio);

                        foreach (var categoria in cardapio.Categorias)
                        {
                            try
                            {
                                arrImagem = await FileService.DownloadImage(categoria.UrlImagem);
                                urlImagem = await FileService.SaveImage(DateTime.Now.Ticks.ToString(), arrImagem, "CaldaRio", ImageFormat.Png);
                            }
                            catch
                            {
                                arrImagem = null;
                                urlImagem = "sem_imagem";
                            }

                            categoria.UrlImagem = urlImagem;
                            // Links the category to its menu through the menu's IdSQL, read after
                            // the menu has been added.
                            categoria.CardapioIdSQL = cardapio.IdSQL;
                            App.db.Add(categoria);

                            foreach (var produto in categoria.Produtos)
                            {
                                try
                                {
                                    arrImagem = await FileService.DownloadImage(produto.UrlImagem);
                                    urlImagem = await FileService.SaveImage(DateTime.Now.Ticks.ToString(), arrImagem, "CaldaRio", ImageFormat.Png);
                                }
                                catch
                                {
                                    arrImagem = null;
                                    urlImagem = "sem_imagem";
                                }

                                produto.UrlImagem = urlImagem;
                                // Links the product to its parent category through that category's
                                // IdSQL, read after the category has been added.
                                produto.CategoriaIdSQL = categoria.IdSQL;
                                App.db.Add(produto);
                            }
                        }

                        // Logado is set only after every row is stored, so later appearances take
                        // the local-database branch instead of downloading again.
                        Settings.Logado = true;

                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                        // Reloads from the database with the same operator filter and password
                        // rule used by the logged-in branch.
                        var cards = await App.db.AllAsync<Categoria>(x => x.OperadorId == Settings.Operador.Id);
                        categorias = cards.ToList();

                        if (Settings.AtivarSenhaProducao)
                        {
                            categorias = categorias.Where(x => x.Produtos.Any(y => y.PossuiSenha)).ToList();
                        }

                        list.FlowItemsSource = categorias;
                    }
                }
                else
                {
                    await DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
                }
            }

            if (ListaPedidos.Pedidos.Any())
            {
                // The total is the sum of Preco times Quantidade over all orders, formatted by
                // ToCash(0); e.g. two items at 5 and one at 3 give 13.
                button.Text = $"PEDIDOS | {ListaPedidos.Pedidos.Sum(x => x.Preco * x.Quantidade).ToCash(0)}";
            }
            else
            {
                button.Text = "PEDIDOS";
            }

            base.OnAppearing();
        }

        private async void List_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is Categoria c)
            {
                // The products page receives only the category's Id.
                await Navigation.PushAsync(new ListaProdutos(c.Id));
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ListaPedidos());
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Before login the search bar leaves the list unchanged.
            if (Settings.Logado)
            {
                // Null text becomes an empty string; every name contains "", so an empty search
                // shows each category in categorias that has at least one product.
                var texto = e.NewTextValue?.ToLower().Trim() ?? string.Empty;
                list.FlowItemsSource = categorias.Where(x => x.Produtos.Where(y => y.Nome.ToLower().Trim().Contains(texto)).Any()).ToList();
            }
        }
    }
}
