/*
 * Loads the current operator's SenhaAdmin and Impressora lists from Settings.Servidor and stores
 * them in the local App.db. This happens when the home page first appears, and again on demand
 * from the sync button. The page's other buttons open the events list or the settings page, or log
 * out. Logging out clears the app's data and replaces this page with Login.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Jarvis.Connections.Http;
using Acr.UserDialogs;
using CaldaRio.App.Models;
using CaldaRio.App.Helpers;
using Jarvis.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CaldaRio.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomeIngresso : ContentPage
	{
		
		public HomeIngresso()
		{
			InitializeComponent();
		}

        /// <summary>
        /// This runs every time the page appears, but the download happens only while
        /// Settings.Logado is false. Any failure leaves the flag false, so the next appearance
        /// tries again.
        /// </summary>
        protected async override void OnAppearing()
		{
            if (!Settings.Logado)
			{
				UserDialogs.Instance.ShowLoading("Conectando...");
				
				await Task.Delay(1000);
				
				// The two requests run one after the other with the operator's Id. A null from
				// either one is treated as a failed connection to the server.
				var responseSenhas = await HttpAdapter.GetAsync<JsonResponse>
					(Settings.Servidor, $"buscar/senhas/?id={Settings.Operador.Id}");

				var responseImpressoras = await HttpAdapter.GetAsync<JsonResponse>
					(Settings.Servidor, $"buscar/impressoras/?id={Settings.Operador.Id}");

				UserDialogs.Instance.HideLoading();
				
				if (responseSenhas != null && responseImpressoras != null)
				{
					// The SenhaAdmin error is checked first, so when both requests fail only its
					// message is shown.
					if (!responseSenhas.IsSuccess)
					{
						await DisplayAlert(null, responseSenhas.Message, "OK");
					}
					else if (!responseImpressoras.IsSuccess)
					{
						await DisplayAlert(null, responseImpressoras.Message, "OK");
					}
					else
					{
						UserDialogs.Instance.ShowLoading("Gravando dados...");

						var senhas = responseSenhas.Deserialize<List<SenhaAdmin>>();
						var impressoras = responseImpressoras.Deserialize<List<Impressora>>();

						// Unlike the sync button, this path adds the rows without removing
						// existing ones first.
						await App.db.AddRangeAsync(senhas);
						await App.db.AddRangeAsync(impressoras);

						// The flag is set only after both lists are stored, which marks the first
						// load as done and skips it on later appearances.
						Settings.Logado = true;

						UserDialogs.Instance.HideLoading();
					}
				}
				else
				{
					await DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
				}
			}
			
			base.OnAppearing();
		}

		async void ButtonEventos_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ListaEventos());
		}

		async void ButtonConfiguracoes_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new Configuracoes());
		}

		async void ButtonSincronizar_Clicked(object sender, EventArgs e)
		{
			// The user must confirm first; answering "Não" returns before any request is sent.
			var result = await DisplayAlert(null, "Deseja sincronizar as senhas e impressoras?","Sim","Não");
			if (!result)
			{
				return;
			}

			UserDialogs.Instance.ShowLoading("Conectando...");
			
			var responseSenhas = await HttpAdapter.GetAsync<JsonResponse>
					(Settings.Servidor, $"buscar/senhas/?id={Settings.Operador.Id}");

			var responseImpressoras = await HttpAdapter.GetAsync<JsonResponse>
				(Settings.Servidor, $"buscar/impressoras/?id={Settings.Operador.Id}");

			UserDialogs.Instance.HideLoading();

			if (responseSenhas != null && responseImpressoras != null)
			{
				if (!responseSenhas.IsSuccess)
				{
					await DisplayAlert(null, responseSenhas.Message, "OK");
				}
				else if (!responseImpressoras.IsSuccess)
				{
					await DisplayAlert(null, responseImpressoras.Message, "OK");
				}
				else
				{
					var senhas = responseSenhas.Deserialize<List<SenhaAdmin>>();
					var impressoras = responseImpressoras.Deserialize<List<Impressora>>();

					UserDialogs.Instance.ShowLoading("Gravando dados...");

					await Task.Delay(1000);

					// Existing rows are removed before inserting, once both lists were read, so a
					// resync replaces the stored data instead of appending to it.
					await App.db.RemoveAllAsync<SenhaAdmin>();
					await App.db.RemoveAllAsync<Impressora>();

					await App.db.AddRangeAsync(senhas);
					await App.db.AddRangeAsync(impressoras);

					UserDialogs.Instance.HideLoading();
				}
			}
			else
			{
				await DisplayAlert(null, "Não foi possível se conectar ao servidor. Tente novamente!", "OK");
			}
		}

		async void ButtonSair_Clicked(object sender, EventArgs e)
		{

			var result = await DisplayAlert(null, "Deseja sair do aplicativo?", "Sim", "Não");
			if (result)
			{
				// Local data is cleared before navigating. Login is then pushed over the root, and
				// this page is removed so it does not stay beneath Login.
				await App.LimparDados();

				await Navigation.PopToRootAsync();
				
				await Navigation.PushAsync(new Login());
				
				Navigation.RemovePage(this);
			}
		}
	}
}
