using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jarvis.Components.Xamarin.Forms.Utils;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using Jarvis.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using CaldaRio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Cancelamento : ContentPage
	{
		// Produtos da(s) venda(s)
		// produtos de todas as vendas abertas ainda não canceladas
		readonly SelectableObservableCollection<VendaProduto> produtos;
		// ----------------------------------------

		// Gerente do cancelamento
		readonly SenhaAdmin gerente;
		// ----------------------------------------

		public Cancelamento() => InitializeComponent();
		// ----------------------------------------

		public Cancelamento(SenhaAdmin gerente)
		{
			InitializeComponent();

			// Salvando o gerente que realizou o cancelamento
			this.gerente = gerente;

			// Listando as fichas de todas as vendas abertas ainda não canceladas
			var produtos = App.db.All<VendaProduto>(x => x.Status).ToList();

			// The selection state lives in this collection. The search bar only swaps ItemsSource
			// to a filtered view of it, and the button and the save loop always read the selection
			// from here.
			this.produtos = new SelectableObservableCollection<VendaProduto>(produtos);
			list.ItemsSource = this.produtos;
		}
		// ----------------------------------------

		// Selecionando as fichas
		private void List_ItemTapped(object sender, ItemTappedEventArgs e) =>
			button.Text = $"CANCELAR FICHAS | {produtos.SelectedItems.Count()} SELECIONADO(S)";
		// ----------------------------------------

		// Filtrando as fichas na lista
		private void SearchBar_TextChanged(object sender, TextChangedEventArgs e) =>
			list.ItemsSource = produtos.Where(x => x.Data.Nome.ToLower().Trim().Contains((e.NewTextValue ?? "").ToLower().Trim())
											 || (!string.IsNullOrEmpty(x.Data.Descricao) && x.Data.Descricao.ToLower().Trim().Contains((e.NewTextValue ?? "").ToLower().Trim())));
		// ----------------------------------------

		// Clicando no botão de cancelar
		private async void Button_Clicked(object sender, EventArgs e)
		{
			// Caso a lista conter algum item selecionado
			if (produtos.SelectedItems.Any())
			{
				// Verifica se deseja realmente cancelar
				if (await DisplayAlert(null, "Deseja cancelar as fichas selecionadas?", "Sim", "Não"))
				{
					// Conecta na impressora
					await App.ConectarImpressora(this);

					// Verifica se o dispositivo não está conectado
					if (App.device == null || !App.device.IsConnected)
					{
						// Verifica se deseja conectar à impressora
						if (await DisplayAlert(null, "O dispositivo não está conectado à impressora! Deseja se conectar?", "Sim", "Não"))
							await Navigation.PushAsync(new Configuracoes());

						// Retorna para a tela anterior
						return;
					}
					
					// Mostra o loading
					Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Imprimindo...");

					// Carrega o item selecionado para gerar o cupom
					var produtos = this.produtos.SelectedItems.ToList();

					// Trazendo o cardápio atual
					var cardapio = await App.db.FirstOrDefaultAsync<Cardapio>();
					// ----------------------------------------

					// Dados da impressora Bluetooth
					var printer = new Jarvis.Connections.Bluetooth.Thermal.Printer.Printer(App.device);
					// ----------------------------------------

					// Carregando o LOGO
					FileService.TryReadImage(cardapio.UrlImagem, out var logo);
					// ----------------------------------------

					try
					{
						// Imprimindo o LOGO
						await printer.PrintImage(logo);
						// ----------------------------------------

						// Logo e Informações Principais
						await printer.PrintLineDivider();

						//Itens da Compra
						foreach (var item in produtos)
						{
							await printer.PrintCustom(item.Nome, PrintFontSize.Normal, PrintAlignment.Center);
							await printer.PrintCustom(item.Descricao, PrintFontSize.Normal, PrintAlignment.Center);

							await printer.PrintCustom("CANCELADO", PrintFontSize.Normal, PrintAlignment.Center);

							// Courtesy sales print "CORTESIA" instead of the price, so no amount
							// appears for something that was not paid for.
							await printer.PrintCustom((item.Venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia ? "CORTESIA" : item.Preco.ToCash()), PrintFontSize.Normal, PrintAlignment.Center);

							await printer.PrintNewLine();
						}
						// ----------------------------------------

						await printer.PrintLineDivider();

						await printer.PrintCustom(cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);

						// Informações
						await printer.PrintLineDivider();

						// The manager, the operator and the device are printed so that the receipt
						// identifies who cancelled and on which device.
						await printer.PrintTextNewLine($"GERENTE: {gerente.Nome}");
						await printer.PrintTextNewLine($"OPERADOR: {Settings.Operador.Nome}");
						await printer.PrintTextNewLine($"IMEI: {Settings.Operador.DispositivoId.ToUpper()}");
						await printer.PrintDateTime();

						// Aviso
						await printer.PrintLineDivider();
						await printer.PrintTextNewLine(cardapio.Rodape1, PrintAlignment.Center);
						await printer.PrintTextNewLine(cardapio.Rodape2, PrintAlignment.Center);
						await printer.PrintUnicode();
						await printer.PrintNewLine();

						// Corte
						await printer.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
						await printer.PrintLineDivider();

						await printer.PrintNewLine();
						await printer.PrintNewLine();
						await printer.PrintNewLine();
						// ----------------------------------------

						// Salvando e liberando
						Acr.UserDialogs.UserDialogs.Instance.HideLoading();
						Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Salvando...");

						await Task.Delay(1000);

						foreach (var item in produtos)
						{
							// Tickets are marked cancelled only after the whole receipt has
							// printed. If printing throws, nothing is saved and the list is
							// unchanged, so the selection can be retried. A Status of false also
							// keeps the ticket out of the query the constructor runs when the page
							// opens again.
							item.Status = false;
							// Records which manager authorised the cancellation, alongside the
							// Status change.
							item.GerenteId = gerente.Id;

							await App.db.EditAsync(item);

							// The loop walks the snapshot taken with ToList, so removing from the
							// page's collection here does not disturb the iteration.
							this.produtos.Remove(item);
						}

						// A search shows a filtered copy that does not follow the removals, so it
						// is run again over the tickets left.
						if (list.ItemsSource != this.produtos)
							SearchBar_TextChanged(searchBar, new TextChangedEventArgs(null, searchBar.Text));
						// ----------------------------------------

						// Restaurando o texto do botão
						button.Text = "CANCELAR FICHAS";
						// ----------------------------------------

						Acr.UserDialogs.UserDialogs.Instance.HideLoading();
						await DisplayAlert(null, "Fichas canceladas com sucesso!", "OK");
					}
					catch
					{
						// Printing and saving failures both land here with the printer message.
						// Tickets saved before a failed save stay cancelled and removed from the
						// list.
						Acr.UserDialogs.UserDialogs.Instance.HideLoading();
						await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");
					}
				}
			}
		}
		// ----------------------------------------
	}
}
