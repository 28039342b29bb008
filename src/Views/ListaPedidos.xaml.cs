/*
 * Shows a cart of orders kept in one static collection that is shared by every instance of this
 * page, so the items survive navigation. Card events decrease an item's quantity or remove it, and
 * each change recomputes the totals shown on screen. Clearing the list returns to the root page,
 * and confirming passes the same collection on to the next page.
 */
using CaldaRio.App.Components;
using CaldaRio.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListaPedidos : ContentPage
	{
		/// <summary>
		/// Static, so items added elsewhere before this page appears are still here when it
		/// appears.
		/// </summary>
		public static System.Collections.ObjectModel.ObservableCollection<Pedido> Pedidos = new System.Collections.ObjectModel.ObservableCollection<Models.Pedido>();
		public decimal Total { get; set; }

		public ListaPedidos()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			// Binding again on each appearance picks up the current shared collection.
			list.ItemsSource = Pedidos;
			CalcularTotal();
			base.OnAppearing();
		}

		private void CardPedido_DeleteClicked(object sender, CardTappedEventArgs e)
		{
			if (e.Item is Pedido item)
			{
				// When the card reports a zero count, the item is disposed and removed; otherwise
				// only one unit is taken off.
				if (e.ZeroCount)
				{
					item.Dispose();
					Pedidos.Remove(item);
				}
				else
				{
					item.Quantidade--;
				}

				CalcularTotal();
			}
		}

		private async void CardPedido_DeleteAllClicked(object sender, CardTappedEventArgs e)
		{
			if (await DisplayAlert(null, "Remover todos os produtos?", "Sim", "Não"))
			{
				if (e.Item is Pedido item)
				{
					if (e.ZeroCount)
					{
						item.Dispose();
						Pedidos.Remove(item);
					}

					CalcularTotal();
				}
			}
		}

		private async void ButtonLimpar_Clicked(object sender, EventArgs e)
		{
			// With an empty list nothing is asked and nothing happens.
			bool follow = Pedidos.Count > 0;

			if (follow)
			{
				follow = await DisplayAlert(null, "Limpar a lista de pedido?", "Sim", "Não");
			}

			if (follow)
			{
				Pedidos.Clear();
				CalcularTotal();
				await Navigation.PopToRootAsync();
			}
		}

		private async void ButtonConfirmar_Clicked(object sender, EventArgs e)
		{
			if (!Pedidos.Any())
			{
				// Confirming with an empty list does nothing.
				return;
			}

			await Navigation.PushAsync(new ConfirmarPedido(Pedidos));
		}

		private void List_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}

		private void CalcularTotal()
		{
			// For example, price 2.50 × 3 plus 4.00 × 1 gives 11.50; the product count would be 4.
			Total = Pedidos.Sum(x => x.Preco * x.Quantidade);
			labelTotalPagar.Text = Total.ToString("R$ #,##0.00");
			labelTotalProdutos.Text = Pedidos.Sum(x => x.Quantidade).ToString();
		}
	}
}
