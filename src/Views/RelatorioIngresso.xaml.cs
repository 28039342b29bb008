/*
 * Asks for confirmation, makes sure a Bluetooth thermal printer is connected, then sends the
 * operator id, the event id and a date range from the page's pickers to the server, and prints the
 * sales report it returns. The report's rows are split by FormaPagamento into paid sales and
 * courtesies, and each group gets its own lines and totals. The event given to the constructor
 * supplies the request's event id and the receipt header's image, name, place and date.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using Jarvis.Connections.Http;
using Jarvis.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.Utils;
using CaldaRio.Utils.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RelatorioIngresso : ContentPage
	{
		/// <summary>
		/// Set once in the constructor and read on every print, for the request id and the header
		/// fields.
		/// </summary>
		private readonly EventoResponse evento;

		public RelatorioIngresso(EventoResponse evento)
		{
			InitializeComponent();

			this.evento = evento;
		}

		private async void Button_Clicked(object sender, EventArgs e)
		{
			if (!await DisplayAlert(null, "Buscar e imprimir relatório de vendas?", "Sim", "Não"))
				return;

			// After the connection attempt the device is checked again; if it is still missing or
			// disconnected, the user may go to Configuracoes, and the handler stops before any
			// server request.
			await App.ConectarImpressora(this);

			if (App.device == null || !App.device.IsConnected)
			{
				if (await DisplayAlert(null, "O dispositivo não está conectado à impressora! Deseja se conectar?", "Sim", "Não"))
					await Navigation.PushAsync(new Configuracoes());

				return;
			}

			// Seconds are forced to zero, so a date of 05/03 with a picked time of 14:30 gives
			// 14:30:00 on that day.
			var inicio = new DateTime(dataInicio.Date.Year, dataInicio.Date.Month, dataInicio.Date.Day, horaInicio.Time.Hours, horaInicio.Time.Minutes, 0);
			var termino = new DateTime(dataTermino.Date.Year, dataTermino.Date.Month, dataTermino.Date.Day, horaTermino.Time.Hours, horaTermino.Time.Minutes, 0);

			var request = new RelatorioIngressoRequest
			{
				OperadorId = Settings.Operador.Id,
				EventoId = evento.Id,
				DataInicio = DateTime.SpecifyKind(inicio, DateTimeKind.Local),
				DataTermino = DateTime.SpecifyKind(termino, DateTimeKind.Local)
			};

			UserDialogs.Instance.ShowLoading("Conectando...");

			var response = await HttpAdapter.PostAsync<JsonResponse>(Settings.Servidor, $"buscar/vendas_ingressos/", request);

			UserDialogs.Instance.HideLoading();

			// A null response is treated as a failed connection, while a response that is not a
			// success shows the server's own message.
			if (response == null)
			{
				await DisplayAlert(null, "Não foi possível se contectar ao servidor. Por favor, tente novamente.", "OK");
			}
			else if (!response.IsSuccess)
			{
				await DisplayAlert(null, response.Message, "OK");
			}
			else
			{
				var viewModel = response.Deserialize<List<RelatorioIngressoResponse>>();

				// A null or empty list ends with a notice, and the printer is never used.
				if (viewModel == null || !viewModel.Any())
				{
					await DisplayAlert(null, "Nenhuma venda foi realizada.", "OK");

					return;
				}

				UserDialogs.Instance.ShowLoading("Imprimindo...");

				// Any exception while printing lands in the catch, which hides the loading dialog
				// and shows a print error; lines already printed stay on paper.
				try
				{
					var printer = new Jarvis.Connections.Bluetooth.Thermal.Printer.Printer(App.device);

					var image = await FileService.TryDownloadImage(evento.UrlImagem);

					await printer.PrintImage(image);
					await printer.PrintNewLine();

					// Accents are stripped before printing, and a null name or place becomes an
					// empty padded line.
					await printer.PrintCustom(" " + evento.Nome?.RemoveAccentuation() + " ", PrintFontSize.Large, PrintAlignment.Center);
					await printer.PrintCustom("  " + evento.Local?.RemoveAccentuation() + "  ", PrintFontSize.Normal, PrintAlignment.Center);
					await printer.PrintCustom(evento.Data.ToString("dd/MM/yyyy - HH:mm"), PrintFontSize.Normal, PrintAlignment.Center);

					await printer.PrintLineDivider();

					await printer.PrintCustom("RELATORIO", PrintFontSize.Large, PrintAlignment.Center);
					await printer.PrintNewLine();

					await printer.PrintCustom("  TERMINAL: " + Settings.Operador.DispositivoId.ToUpper() + "  ", PrintFontSize.Normal, PrintAlignment.Left);
					await printer.PrintTextNewLine("  PROMOTER: " + Settings.Operador.Nome.ToUpper() + "  ", PrintAlignment.Left);
					await printer.PrintTextNewLine("  " + DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss") + "  ", PrintAlignment.Left);

					await printer.PrintLineDivider();

					await printer.PrintTextNewLine("VENDAS", PrintAlignment.Center);

					await printer.PrintLineDivider();

					// Each paid row pads the quantity to four digits (12 becomes "0012") before
					// the sector, with the total on the right via ToCash(2).
					foreach (var item in viewModel.Where(x => x.FormaPagamento != FormaPagamento.Cortesia))
					{
						await printer.PrintLeftRightAlign("  " + item.Quantidade.ToString("0000") + " " + item.Setor, item.Total.ToCash(2));

						// The note is printed only when it is not blank after trimming, but it is
						// printed untrimmed.
						if (!string.IsNullOrEmpty(item.Observacao?.Trim()))
							await printer.PrintTextNewLine("  " + item.Observacao, PrintAlignment.Left);
					}

					await printer.PrintLineDivider();

					await printer.PrintLeftRightAlign("  QUANTIDADE", viewModel.Where(x => x.FormaPagamento != FormaPagamento.Cortesia).Sum(x => x.Quantidade).ToString());

					await printer.PrintLineDivider();

					// The paid grand total is printed large via ToCash(0), unlike the per-row
					// ToCash(2).
					await printer.PrintCustom(viewModel.Where(x => x.FormaPagamento != FormaPagamento.Cortesia).Sum(x => x.Total).ToCash(0), PrintFontSize.Large, PrintAlignment.Center);

					await printer.PrintLineDivider();

					await printer.PrintTextNewLine("CORTESIAS", PrintAlignment.Center);

					await printer.PrintLineDivider();

					// Courtesies reuse the paid-row layout, but their totals below are printed in
					// normal size.
					foreach (var item in viewModel.Where(x => x.FormaPagamento == FormaPagamento.Cortesia))
					{
						await printer.PrintLeftRightAlign("  " + item.Quantidade.ToString("0000") + " " + item.Setor, item.Total.ToCash(2));

						if (!string.IsNullOrEmpty(item.Observacao?.Trim()))
							await printer.PrintTextNewLine("  " + item.Observacao, PrintAlignment.Left);
					}

					await printer.PrintNewLine();

					await printer.PrintLeftRightAlign("  QUANTIDADE", viewModel.Where(x => x.FormaPagamento == FormaPagamento.Cortesia).Sum(x => x.Quantidade).ToString());
					await printer.PrintLeftRightAlign("  TOTAL", viewModel.Where(x => x.FormaPagamento == FormaPagamento.Cortesia).Sum(x => x.Total).ToCash(0));

					await printer.PrintLineDivider();

					// These lines print the picked values, the same ones sent in the request.
					await printer.PrintCustom("DE: " + inicio.ToString("dd/MM/yyyy - HH:mm:ss"), PrintFontSize.Normal, PrintAlignment.Center);
					await printer.PrintCustom("ATE: " + termino.ToString("dd/MM/yyyy - HH:mm:ss"), PrintFontSize.Normal, PrintAlignment.Center);

					await printer.PrintNewLine();
					await printer.PrintNewLine();

					await printer.PrintText("CORTE AQUI", PrintAlignment.Center);

					// Blank lines after the divider feed paper out past the cut marker.
					await printer.PrintNewLine();
					await printer.PrintLineDivider();
					await printer.PrintNewLine();
					await printer.PrintNewLine();
					await printer.PrintNewLine();

					// The loading dialog is hidden before the success alert so the alert is not
					// covered.
					UserDialogs.Instance.HideLoading();

					await DisplayAlert(null, "Relatório impresso com sucesso!", "OK");
				}
				catch
				{
					UserDialogs.Instance.HideLoading();

					await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");
				}
			}
		}
	}
}
