/*
 * Reprints the most recent sale on a Bluetooth thermal printer after a manager password is
 * confirmed. The page's single handler asks for confirmation and checks the typed password against
 * stored admin passwords of type 3. It then loads every sale, takes the newest by sale date, keeps
 * that sale's products whose Status is true, and has the App connect the printer before anything
 * is sent. The layout depends on Settings.TipoFicha and on two flags stored on the sale: grouped
 * receipts list each product once with a quantity, while per-item tickets print one slip per
 * product. Every printed slip is marked as a reprint and ends with a cut line.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using CaldaRio.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.App.Utils;
using CaldaRio.App.Models;
using ZXing;
using Jarvis.Components.Xamarin.Forms.Popups;
using Jarvis.Components.Xamarin.Forms.Utils;
using Jarvis.Connections.Bluetooth.Thermal.Printer;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using Jarvis.Utils;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;
using Acr.UserDialogs;

namespace CaldaRio.App.Views
{
	public partial class Relatorios : ContentPage
	{
		public Relatorios()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs the whole reprint flow in order: confirmation, password, latest sale, printer
		/// connection, then printing. Each early return below ends the flow with nothing printed.
		/// </summary>
		private async void ReimpBtn_Clicked(object sender, EventArgs e)
		{
			if (await DisplayAlert(null, "Reimprimir a última venda?", "Sim", "Não"))
			{
				// If a popup is already showing, this tap only closes it and returns. The user has
				// to tap again to reach the password prompt.
				if (Popup.IsOpen)
				{
					Popup.IsOpen = false;
					return;
				}

				// Asks for the manager password in a numeric entry. The flow goes on only when
				// Result is true; otherwise the popup is closed and nothing is printed.
				var popupResponse = await Popup.Entry(this, "GERENTE", Color.FromHex("#2196F3"), Color.White,
							"senha", "Este campo é obrigatório", EntryKeyboardType.Numeric, true);

				if (!popupResponse.Result)
				{
					Popup.IsOpen = false;
					return;
				}

				// Only passwords with Tipo 3 are accepted, compared by exact string equality with
				// the typed text. The matching record is kept because its Nome is printed as
				// GERENTE on courtesy receipts and on every per-item ticket.
				var _senha = App.db.All<SenhaAdmin>(x => x.Tipo == 3).FirstOrDefault(x => x.Senha == popupResponse.Text);

				if (_senha is null)
				{
					await DisplayAlert(null, "Senha incorreta!", "OK");
					Popup.IsOpen = false;
					return;
				}

				// Loads all sales and picks the one with the latest DataVenda. OrderByDescending
				// is stable, so if two sales share a DataVenda the one stored first wins. An empty
				// table gives null and leads to the message at the end.
				var _lista_venda = await App.db.AllAsync<Venda>();

				var _venda = _lista_venda.OrderByDescending(x => x.DataVenda)
					.FirstOrDefault();

				if (_venda != null)
				{
					// Only products with Status true are reprinted. This list feeds both the
					// grouped rows and the per-item tickets, and its Count is the denominator in
					// the n/total numbering.
					var _modelo = _venda.VendaProduto.Where(x => x.Status).ToList();
					// The connection attempt comes before the check, so App.device reflects this
					// attempt. If the printer is still not connected, the user may open
					// Configuracoes, and the handler returns either way without printing.
					await App.ConectarImpressora(this);

					if (App.device is null || !App.device.IsConnected)
					{
						if (await DisplayAlert(null, "O dispositivo não está conectado à impressora! Deseja se conectar?", "Sim", "Não"))
						{
							await Navigation.PushAsync(new Configuracoes());
						}
						return;
					}						

					// The loading dialog is hidden on both the success path and the catch path
					// below.
					UserDialogs.Instance.ShowLoading("Imprimindo...");

					// The first Cardapio record supplies the logo path and the three footer texts
					// used on every slip.
					var _cardapio = await App.db.FirstOrDefaultAsync<Cardapio>();

					// A new Printer wraps the connected App.device for this reprint only.
					var _printer = new Printer(App.device);
                    // The return value is ignored. If the image cannot be read, _logo is passed to
                    // PrintImage as whatever TryReadImage left in it.
                    FileService.TryReadImage(_cardapio.UrlImagem, out byte[] _logo);

					// _total and _num feed the n/total line on per-item tickets. For example,
					// three active items print 1/3, 2/3 and 3/3.
					int _total = _modelo.Count;
					int _num = 1;
					try
					{
						// Groups products that share id, name and description, and counts them.
						// For example, two items with the same ProdutoId, Nome and Descricao plus
						// one different item give two rows, printed as "02 Name" and "01 Other"
						// because Quantidade uses the 00 format.
						var _agrupado = _modelo.GroupBy(x => new { x.ProdutoId, x.Nome, x.Descricao })
							.Select(x => new { x.Key.Nome, x.Key.Descricao, Quantidade = x.Count() })
							.ToList();

						// In the País layout, the sale's own AtivarModoAmbulante and
						// AtivarSenhaProducao flags decide between grouped receipts and one ticket
						// per item, and whether a SENHA block and a PRODUCAO copy are added.
						if (Settings.TipoFicha == TipoFicha.País)
						{
							if (_venda.AtivarModoAmbulante)
							{
								// With the production password on, the grouped receipt is printed
								// twice: first the customer copy, then a copy headed PRODUCAO.
								// Both carry the password.
								if (_venda.AtivarSenhaProducao)
								{
									await _printer.PrintImage(_logo);
									await _printer.PrintLineDivider();
									foreach (var item in _agrupado)
									{
										// Each grouped row prints quantity and name, then the
										// description on its own line, even when the description
										// is empty.
										await _printer.PrintCustom($"{item.Quantidade:00} {item.Nome}", PrintFontSize.Normal, PrintAlignment.Left);
										await _printer.PrintCustom(item.Descricao, PrintFontSize.Normal, PrintAlignment.Left);
									}
									await _printer.PrintNewLine();
									// Courtesy sales print CORTESIA instead of the total. ToCash
									// gets 0 here, while the Aeroporto branch passes 2.
									await _printer.PrintCustom(_venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia ? "CORTESIA" : _venda.PrecoTotal.ToCash(0), PrintFontSize.Normal, PrintAlignment.Center);
									await _printer.PrintCustom(_cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);
									await _printer.PrintLineDivider();
									await _printer.PrintCustom($"SENHA", PrintFontSize.Tiny, PrintAlignment.Center);
									// SenhaProducao is zero-padded to four digits and followed by
									// LetraProducao; a value of 37, for example, prints as 0037
									// followed by the letter.
									await _printer.PrintCustom($"{_venda.SenhaProducao:0000}{_venda.LetraProducao}", PrintFontSize.Normal, PrintAlignment.Center);
									await _printer.PrintLineDivider();

									// On grouped receipts, the manager's name appears only for
									// courtesy sales.
									if (_venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia)
										await _printer.PrintTextNewLine($"GERENTE: {_senha.Nome}", PrintAlignment.Left);

									await _printer.PrintTextNewLine($"OPERADOR: {Helpers.Settings.Operador.Nome}", PrintAlignment.Left);
									await _printer.PrintTextNewLine($"IMEI: {Helpers.Settings.Operador.DispositivoId.ToUpper()}", PrintAlignment.Left);
									await _printer.PrintDateTime(PrintAlignment.Left);
									await _printer.PrintLineDivider();
									await _printer.PrintCustom("### REIMPRESSAO ###", PrintFontSize.Tiny, PrintAlignment.Center);
									await _printer.PrintLineDivider();
									await _printer.PrintTextNewLine(_cardapio.Rodape1, PrintAlignment.Center);
									await _printer.PrintTextNewLine(_cardapio.Rodape2, PrintAlignment.Center);
									await _printer.PrintUnicode();
									await _printer.PrintNewLine();
									await _printer.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
									await _printer.PrintLineDivider();
									await _printer.PrintNewLine();
									await _printer.PrintNewLine();
									await _printer.PrintNewLine();
									await _printer.PrintUnicode();
									await _printer.PrintNewLine();
									// The production copy starts here. It matches the customer
									// copy above except for the PRODUCAO heading.
									await _printer.PrintImage(_logo);
									await _printer.PrintLineDivider();
									await _printer.PrintCustom($"PRODUCAO", PrintFontSize.Normal, PrintAlignment.Center);
									foreach (var item in _agrupado)
									{
										await _printer.PrintCustom($"{item.Quantidade:00} {item.Nome}", PrintFontSize.Normal, PrintAlignment.Left);
										await _printer.PrintCustom(item.Descricao, PrintFontSize.Normal, PrintAlignment.Left);
									}
									await _printer.PrintNewLine();
									await _printer.PrintCustom(_venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia ? "CORTESIA" : _venda.PrecoTotal.ToCash(0), PrintFontSize.Normal, PrintAlignment.Center);
									await _printer.PrintCustom(_cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);
									await _printer.PrintLineDivider();
									await _printer.PrintCustom($"SENHA", PrintFontSize.Tiny, PrintAlignment.Center);
									await _printer.PrintCustom($"{_venda.SenhaProducao:0000}{_venda.LetraProducao}", PrintFontSize.Normal, PrintAlignment.Center);
									await _printer.PrintLineDivider();

									if (_venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia)
										await _printer.PrintTextNewLine($"GERENTE: {_senha.Nome}", PrintAlignment.Left);

									await _printer.PrintTextNewLine($"OPERADOR: {Helpers.Settings.Operador.Nome}", PrintAlignment.Left);
									await _printer.PrintTextNewLine($"IMEI: {Helpers.Settings.Operador.DispositivoId.ToUpper()}", PrintAlignment.Left);
									await _printer.PrintDateTime(PrintAlignment.Left);
									await _printer.PrintLineDivider();
									await _printer.PrintCustom("### REIMPRESSAO ###", PrintFontSize.Tiny, PrintAlignment.Center);
									await _printer.PrintLineDivider();
									await _printer.PrintTextNewLine(_cardapio.Rodape1, PrintAlignment.Center);
									await _printer.PrintTextNewLine(_cardapio.Rodape2, PrintAlignment.Center);
									await _printer.PrintUnicode();
									await _printer.PrintNewLine();
									await _printer.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
									await _printer.PrintLineDivider();
									await _printer.PrintNewLine();
									await _printer.PrintNewLine();
									await _printer.PrintNewLine();
								}
								else
								{
									// Without the production password, a single grouped receipt is
									// printed with no SENHA block and no production copy.
									await _printer.PrintImage(_logo);
									await _printer.PrintLineDivider();
									foreach (var item in _agrupado)
									{
										await _printer.PrintCustom($"{item.Quantidade:00} {item.Nome}", PrintFontSize.Normal, PrintAlignment.Left);
										await _printer.PrintCustom(item.Descricao, PrintFontSize.Normal, PrintAlignment.Left);
									}
									await _printer.PrintNewLine();
									await _printer.PrintCustom(_venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia ? "CORTESIA" : _venda.PrecoTotal.ToCash(0), PrintFontSize.Normal, PrintAlignment.Center);
									await _printer.PrintCustom(_cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);
									await _printer.PrintLineDivider();

									if (_venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia)
										await _printer.PrintTextNewLine($"GERENTE: {_senha.Nome}", PrintAlignment.Left);

									await _printer.PrintTextNewLine($"OPERADOR: {Helpers.Settings.Operador.Nome}", PrintAlignment.Left);
									await _printer.PrintTextNewLine($"IMEI: {Helpers.Settings.Operador.DispositivoId.ToUpper()}", PrintAlignment.Left);
									await _printer.PrintDateTime(PrintAlignment.Left);
									await _printer.PrintLineDivider();
									await _printer.PrintCustom("### REIMPRESSAO ###", PrintFontSize.Tiny, PrintAlignment.Center);
									await _printer.PrintLineDivider();
									await _printer.PrintTextNewLine(_cardapio.Rodape1, PrintAlignment.Center);
									await _printer.PrintTextNewLine(_cardapio.Rodape2, PrintAlignment.Center);
									await _printer.PrintUnicode();
									await _printer.PrintNewLine();
									await _printer.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
									await _printer.PrintLineDivider();
									await _printer.PrintNewLine();
									await _printer.PrintNewLine();
									await _printer.PrintNewLine();
								}
							}
							else
							{
								if (_venda.AtivarSenhaProducao)
								{
									// Per-item tickets print one slip per active product, each
									// showing only that item's price and its n/total position. The
									// payment form and password are read through item.Venda here,
									// not through _venda.
									foreach (var item in _modelo)
									{
										await _printer.PrintImage(_logo);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom(item.Nome, PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintCustom(item.Descricao, PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintNewLine();
										await _printer.PrintCustom(item.Venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia ? "CORTESIA" : item.Preco.ToCash(0), PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintCustom(_cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom($"SENHA", PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintCustom($"{item.Venda.SenhaProducao:0000}{item.Venda.LetraProducao}", PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom($"{_num}/{_total}", PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										// Per-item tickets always print the manager's name, not
										// only for courtesy sales as on grouped receipts.
										await _printer.PrintTextNewLine($"GERENTE: {_senha.Nome}", PrintAlignment.Left);
										await _printer.PrintTextNewLine($"OPERADOR: {Helpers.Settings.Operador.Nome}", PrintAlignment.Left);
										await _printer.PrintTextNewLine($"IMEI: {Helpers.Settings.Operador.DispositivoId.ToUpper()}", PrintAlignment.Left);
										await _printer.PrintDateTime(PrintAlignment.Left);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom("### REIMPRESSAO ###", PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintTextNewLine(_cardapio.Rodape1, PrintAlignment.Center);
										await _printer.PrintTextNewLine(_cardapio.Rodape2, PrintAlignment.Center);
										await _printer.PrintUnicode();
										await _printer.PrintNewLine();
										await _printer.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintNewLine();
										await _printer.PrintNewLine();
										await _printer.PrintNewLine();
										_num++;
									}

									await _printer.PrintUnicode();
									await _printer.PrintNewLine();

									// Numbering restarts so that the production pass also runs
									// from 1/total to total/total.
									_num = 1;
									foreach (var item in _modelo)
									{
										await _printer.PrintImage(_logo);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom("PRODUCAO", PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintCustom(item.Nome, PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintCustom(item.Descricao, PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintNewLine();
										await _printer.PrintCustom(item.Venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia ? "CORTESIA" : item.Preco.ToCash(0), PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintCustom(_cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom($"SENHA", PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintCustom($"{item.Venda.SenhaProducao:0000}{item.Venda.LetraProducao}", PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom($"{_num}/{_total}", PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintTextNewLine($"GERENTE: {_senha.Nome}", PrintAlignment.Left);
										await _printer.PrintTextNewLine($"OPERADOR: {Helpers.Settings.Operador.Nome}", PrintAlignment.Left);
										await _printer.PrintTextNewLine($"IMEI: {Helpers.Settings.Operador.DispositivoId.ToUpper()}", PrintAlignment.Left);
										await _printer.PrintDateTime(PrintAlignment.Left);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom("### REIMPRESSAO ###", PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintTextNewLine(_cardapio.Rodape1, PrintAlignment.Center);
										await _printer.PrintTextNewLine(_cardapio.Rodape2, PrintAlignment.Center);
										await _printer.PrintUnicode();
										await _printer.PrintNewLine();
										await _printer.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintNewLine();
										await _printer.PrintNewLine();
										await _printer.PrintNewLine();
										_num++;
									}
								}
								else
								{
									// Per-item tickets without the production password use a
									// single pass with no SENHA block.
									foreach (var item in _modelo)
									{
										await _printer.PrintImage(_logo);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom(item.Nome, PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintCustom(item.Descricao, PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintNewLine();
										await _printer.PrintCustom(item.Venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia ? "CORTESIA" : item.Preco.ToCash(0), PrintFontSize.Normal, PrintAlignment.Center);
										await _printer.PrintCustom(_cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom($"{_num}/{_total}", PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintTextNewLine($"GERENTE: {_senha.Nome}", PrintAlignment.Left);
										await _printer.PrintTextNewLine($"OPERADOR: {Helpers.Settings.Operador.Nome}", PrintAlignment.Left);
										await _printer.PrintTextNewLine($"IMEI: {Helpers.Settings.Operador.DispositivoId.ToUpper()}", PrintAlignment.Left);
										await _printer.PrintDateTime(PrintAlignment.Left);
										await _printer.PrintLineDivider();
										await _printer.PrintCustom("### REIMPRESSAO ###", PrintFontSize.Tiny, PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintTextNewLine(_cardapio.Rodape1, PrintAlignment.Center);
										await _printer.PrintTextNewLine(_cardapio.Rodape2, PrintAlignment.Center);
										await _printer.PrintUnicode();
										await _printer.PrintNewLine();
										await _printer.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
										await _printer.PrintLineDivider();
										await _printer.PrintNewLine();
										await _printer.PrintNewLine();
										await _printer.PrintNewLine();
										_num++;
									}
								}
							}
							
						}
						else if (Settings.TipoFicha == TipoFicha.Aeroporto)
						{
							// The Aeroporto layout prints one grouped receipt with the name on the
							// left and a dash on the right, and a total with two decimals. It
							// ignores both sale flags, so there is never a SENHA block or PRODUCAO
							// copy.
							await _printer.PrintImage(_logo);
							await _printer.PrintLineDivider();
							foreach (var item in _agrupado)
							{
								// The description line is added only when Descricao is non-empty
								// after trimming. A null Descricao counts as empty through the
								// null-conditional.
								if (string.IsNullOrEmpty(item.Descricao?.Trim()))
									await _printer.PrintLeftRightAlign($"{item.Quantidade:00} {item.Nome}", "-");
								else
								{
									await _printer.PrintLeftRightAlign($"{item.Quantidade:00} {item.Nome}", "-");
									await _printer.PrintTextNewLine($"{item.Descricao}", PrintAlignment.Left);
								}
							}
							await _printer.PrintNewLine();

							if (_venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia)
								await _printer.PrintLeftRightAlign("CORTESIA", "-");
							else
								await _printer.PrintLeftRightAlign("TOTAL", _venda.PrecoTotal.ToCash(2));

							await _printer.PrintCustom(_cardapio.Rodape3, PrintFontSize.Tiny, PrintAlignment.Center);
							await _printer.PrintLineDivider();

							if (_venda.FormaPagamento.ToEnum<FormaPagamento>() == FormaPagamento.Cortesia)
								await _printer.PrintTextNewLine($"GERENTE: {_senha.Nome}", PrintAlignment.Left);

							await _printer.PrintTextNewLine($"OPERADOR: {Helpers.Settings.Operador.Nome}", PrintAlignment.Left);
							await _printer.PrintTextNewLine($"IMEI: {Helpers.Settings.Operador.DispositivoId.ToUpper()}", PrintAlignment.Left);
							await _printer.PrintDateTime(PrintAlignment.Left);
							await _printer.PrintLineDivider();
							await _printer.PrintCustom("### REIMPRESSAO ###", PrintFontSize.Tiny, PrintAlignment.Center);
							await _printer.PrintLineDivider();
							await _printer.PrintTextNewLine(_cardapio.Rodape1, PrintAlignment.Center);
							await _printer.PrintTextNewLine(_cardapio.Rodape2, PrintAlignment.Center);
							await _printer.PrintNewLine();
							await _printer.PrintTextNewLine("CORTE AQUI", PrintAlignment.Center);
							await _printer.PrintLineDivider();
							await _printer.PrintNewLine();
							await _printer.PrintNewLine();
							await _printer.PrintNewLine();
						}

						// Reached for any TipoFicha, so a value other than País or Aeroporto
						// prints nothing but still reports success.
						UserDialogs.Instance.HideLoading();
						await DisplayAlert(null, "Pedido reimpresso com sucesso!", "OK");

						_agrupado = null;
					}
					catch
					{
						// Any exception thrown by a print call lands here. Part of a ticket may
						// already have been printed, and nothing is retried.
						UserDialogs.Instance.HideLoading();
						await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");
					}

					// Runs after both the success path and the error path, since the catch does
					// not rethrow.
					_modelo = null;
					_cardapio = null;
					_printer = null;
					_logo = null;
				}
				else
				{
					// Shown when the sales table is empty, so there is no latest sale to reprint.
					await DisplayAlert(null, "Nenhuma pedido foi realizado!", "OK");
				}

				_venda = null;
				_senha = null;
			}
		}
	}
}
