/*
 * A Xamarin.Forms page that lists the current operator's events, fetched from the server on first
 * appearance and again on pull-to-refresh. Tapping a row opens ListaIngressos for that event, and
 * a row's report button opens RelatorioIngresso. Sincronizar fills the list, and any failure or
 * empty result sends the user back by popping this page.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using Jarvis.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.Utils.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaEventos : ContentPage
    {
        public ListaEventos()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Fetches only while the list is unfilled, so coming back from a pushed page keeps the
            // loaded events without a new request.
            if (list.ItemsSource == null)
            {
                await Sincronizar();
            }

            base.OnAppearing();
        }

        void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        async void List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is EventoResponse model)
            {
                await Navigation.PushAsync(new ListaIngressos(model));
            }
        }

        async void List_Refreshing(object sender, EventArgs e)
        {
            await Sincronizar();

            // Stops the pull-to-refresh spinner after every sync outcome, including one that
            // popped the page.
            list.IsRefreshing = false;
        }
        async void ButtonRelatorio_Clicked(object sender, System.EventArgs e)
        {
            if (sender is Button button)
            {
                // Reacts only when the button's CommandParameter holds an EventoResponse; anything
                // else is ignored.
                if (button.CommandParameter is EventoResponse model)
                {
                    await Navigation.PushAsync(new RelatorioIngresso(model));
                }
            }
        }

        async Task Sincronizar()
        {
            UserDialogs.Instance.ShowLoading("Conectando...");

            var response = await HttpAdapter.GetAsync<JsonResponse>(
                Settings.Servidor,
                $"buscar/eventos/?id={Settings.Operador.Id}"
            );

            // Hides the loading dialog before any alert, so the two dialogs never overlap.
            UserDialogs.Instance.HideLoading();

            // A null response counts as a connection failure, while a non-success response shows
            // the server's own message.
            if (response == null)
            {
                await DisplayAlert(null, "Não foi possível se contectar ao servidor. Por favor, tente novamente.", "OK");

                await Navigation.PopAsync();
            }
            else
            {

                if (!response.IsSuccess)
                {
                    await DisplayAlert(null, response.Message, "OK");

                    await Navigation.PopAsync();
                }
                else
                {

                    var viewModel = response.Deserialize<List<EventoResponse>>();

                    if (viewModel == null || !viewModel.Any())
                    {
                        await DisplayAlert(null, "Nenhum evento disponível.", "OK");

                        await Navigation.PopAsync();
                    }

                    list.ItemsSource = viewModel;
                }
            }
        }
    }
}
