/*
 * Shows the tickets of one event in a list, loading them from the server when the page first
 * appears and again on pull-to-refresh. Tapping a ticket opens ConfirmarIngresso with that ticket
 * and the event. A failed load shows an alert and pops this page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using Jarvis.Utils;
using CaldaRio.Utils.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
     [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaIngressos : ContentPage
    {
        /// <summary>
        /// Used both for the request's evento_id and for the next page.
        /// </summary>
        private EventoResponse evento;

        public ListaIngressos(EventoResponse evento)
        {
            InitializeComponent();
            this.evento = evento;
            list.BindingContext = evento;
        }

        protected override async void OnAppearing()
        {
            // ItemsSource stays null until a load assigns it, so returning from ConfirmarIngresso
            // does not fetch again.
            if (list.ItemsSource == null)
            {
                await Sincronizar();
            }
            base.OnAppearing();
        }

        private void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private async void List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if(e.Item is IngressoResponse ingresso)
            {
                await Navigation.PushAsync(new ConfirmarIngresso(ingresso, evento));
            }
        }

        private async void List_Refreshing(object sender, EventArgs e)
        {
            await Sincronizar();
            // Stops the refresh indicator after Sincronizar returns.
            list.IsRefreshing = false;
        }

        private async Task Sincronizar()
        {
            UserDialogs.Instance.ShowLoading("Conectando...");
            var response = await HttpAdapter.GetAsync<JsonResponse>(Helpers.Settings.Servidor, $"buscar/ingressos/?evento_id={evento.Id}");
            // The loading overlay is hidden before any alert so it does not cover it.
            UserDialogs.Instance.HideLoading();
            if (response == null)
            {
                await DisplayAlert(null, "Não foi possível se contectar ao servidor. Por favor, tente novamente.", "OK");
                await Navigation.PopAsync();
            }
            else if (!response.IsSuccess)
            {
                await DisplayAlert(null, response.Message, "OK");
                await Navigation.PopAsync();
            }
            else
            {
                var viewModel = response.Deserialize<System.Collections.Generic.List<IngressoResponse>>();
                // An empty list, or a body that deserializes to null, also pops the page after the
                // alert.
                if (viewModel == null || !viewModel.Any())
                {
                    await DisplayAlert(null, "Nenhum ingresso disponível.", "OK");
                    await Navigation.PopAsync();
                }
                list.ItemsSource = viewModel;
            }
        }
    }
}
