/*
 * Runs the side menu of the main screen and decides what each selected menu item does by comparing
 * its text. Cancellation and admin items ask for a numeric password in a popup. They look it up in
 * the locally stored SenhaAdmin records and open their page with the matching record. Sync
 * downloads the operator's passwords and printers and replaces the local ones. Logout is refused
 * while unsent sales exist; otherwise it clears all data and shows the login page. Any other item
 * opens the page created from its Target type.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Jarvis.Components.Xamarin.Forms.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using Jarvis.Utils;
using Jarvis.Components.Xamarin.Forms.Popups;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : MasterDetailPage
    {
        public Home()
        {
            InitializeComponent();

            // The handler is attached once, in the constructor, so every later menu selection goes
            // through it.
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Selections that are not HomeMenuItem objects, and the null selection caused by
            // clearing below, are ignored.
            var item = e.SelectedItem as HomeMenuItem;

            if (item != null)
            {
                // Clearing the selection lets the same item be picked again later, and closing the
                // menu shows the detail area.
                MasterPage.ListView.SelectedItem = null;
                IsPresented = false;

                // A page is created for every item that has a Target, but only the final branch
                // uses it.
                var page = item.Target == null ? null : (Page)Activator.CreateInstance(item.Target);

                if (item.Texto == "Cancelamento")
                {
                    // The IsOpen flag stops a second password popup from opening while one is
                    // already showing.
                    if (!Popup.IsOpen)
                    {
                        var response = await Popup.Entry(this, "CANCELAMENTO", Color.FromHex("#2196F3"), Color.White, "senha", "Este campo é obrigatório", EntryKeyboardType.Numeric, true);

                        if (response.Result)
                        {
                            // The typed text must match a stored SenhaAdmin record whose Tipo is
                            // 2; the matching record is handed to the cancellation page.
                            var senhaCancelamento = App.db.All<SenhaAdmin>(x => x.Tipo == 2).FirstOrDefault(x => x.Senha == response.Text);

                            if (senhaCancelamento == null)
                            {
                                await DisplayAlert(null, "Senha incorreta!", "OK");
                            }
                            else
                            {
                                Detail = new NavigationPage(new Cancelamento(senhaCancelamento));
                            }
                        }
                    }

                    // The flag is reset whether the popup was confirmed, cancelled or skipped.
                    Popup.IsOpen = false;
                }
                else if (item.Texto == "Admin")
                {
                    if (!Popup.IsOpen)
                    {
                        var response = await Popup.Entry(this, "GERENTE", Color.FromHex("#2196F3"), Color.White, "senha", "Este campo é obrigatório", EntryKeyboardType.Numeric, true);

                        if (response.Result)
                        {
                            // The password is checked the same way, but against records whose Tipo
                            // is 3, and the match is handed to the admin page.
                            var senhaGerente = App.db.All<SenhaAdmin>(x => x.Tipo == 3).FirstOrDefault(x => x.Senha == response.Text);

                            if (senhaGerente == null)
                            {
                                await DisplayAlert(null, "Senha incorreta!", "OK");
                            }
                            else
                            {
                                Detail = new NavigationPage(new Admin(senhaGerente));
                            }
                        }
                    }

                    Popup.IsOpen = false;
                }
                else if (item.Texto == "Sincronizar")
                {
                    var response = await DisplayAlert(null, "Deseja sincronizar as senhas e impressoras?", "Sim", "Não");

                    if (response == false)
                    {
                        return;
                    }

                    UserDialogs.Instance.ShowLoading("Conectando...");
                    await Task.Delay(1000);

                    // Both lists are requested one after the other for the logged-in operator's
                    // Id.
                    var responseSenhas = await HttpAdapter.GetAsync<JsonResponse>(Settings.Servidor, $"buscar/senhas/?id={Settings.Operador.Id}");

                    var responseImpressoras = await HttpAdapter.GetAsync<JsonResponse>(Settings.Servidor, $"buscar/impressoras/?id={Settings.Operador.Id}");

                    UserDialogs.Instance.HideLoading();

                    // Both responses must be present; if either is null, only the connection
                    // message is shown and nothing local changes.
                    if (responseSenhas != null && responseImpressoras != null)
                    {
                        // The passwords response is checked first, so if both failed only its
                        // message is shown.
                        if (responseSenhas.IsSuccess == false)
                        {
                            await DisplayAlert(null, responseSenhas.Message, "OK");
                            return;
                        }

                        if (responseImpressoras.IsSuccess == false)
                        {
                            await DisplayAlert(null, responseImpressoras.Message, "OK");
                            return;
                        }

                        var senhas = responseSenhas.Deserialize<List<SenhaAdmin>>();
                        var impressoras = responseImpressoras.Deserialize<List<Impressora>>();

                        UserDialogs.Instance.ShowLoading("Gravando dados...");
                        await Task.Delay(1000);

                        // Local passwords and printers are deleted only after both downloads
                        // succeeded and were read, then replaced with the server lists.
                        await App.db.RemoveAllAsync<SenhaAdmin>();
                        await App.db.RemoveAllAsync<Impressora>();

                        await App.db.AddRangeAsync(senhas);
                        await App.db.AddRangeAsync(impressoras);

                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        await DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
                        return;
                    }
                }
                else if (item.Texto == "Sair")
                {
                    // Any local sale not yet marked as sent blocks logout, because the data
                    // clearing below would remove it.
                    if (App.db.All<Venda>(x => !x.Enviado).Any())
                    {
                        await DisplayAlert(null, "Envie as vendas realizadas para o servidor antes de sair.", "OK");
                        return;
                    }

                    var response = await DisplayAlert(null, "Ao sair da conta, todas as informações serão apagadas! Deseja sair?", "Sim", "Não");

                    if (response)
                    {
                        // Data is cleared before navigation. The stack is then reset to the root,
                        // the login page is pushed, and this page is removed so Back cannot return
                        // to it.
                        await App.LimparDados();
                        await Navigation.PopToRootAsync();
                        await Navigation.PushAsync(new Login());
                        Navigation.RemovePage(this);
                    }
                }
                else
                {
                    // Items other than the four named ones get their Target page wrapped in a new
                    // NavigationPage as the detail.
                    Detail = new NavigationPage(page);
                }
            }
        }
    }
}
