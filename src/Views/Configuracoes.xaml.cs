/*
 * Settings page where the operator connects a Bluetooth thermal printer, disconnects it, prints a
 * test line, picks the printer type and toggles the production-password mode. The connection lives
 * in the shared App.device, and the page keeps the status label and the connect button in step
 * with it. Connecting runs a chain of checks before it stores the printer's address in
 * Settings.MAC: an adapter is present, it is turned on, no device list is already open, a device
 * was chosen, and its address is listed in the Impressora table. Every choice made here is written
 * straight to Settings, so it outlasts the page.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Bluetooth;
using Jarvis.Connections.Bluetooth.Abstractions;
using Jarvis.Connections.Bluetooth.Thermal.Printer;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using CaldaRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Configuracoes : ContentPage
    {
        public Configuracoes()
        {
            InitializeComponent();

            // Cliente and Balcao operators don't see the production-password box, but hiding it
            // leaves the saved setting unchanged.
            if(Settings.Operador.Tipo == TipoUsuario.Cliente ||
                Settings.Operador.Tipo == TipoUsuario.Balcao)
            {
                checkSenhaProducao.IsVisible = false;
            }

            if (App.device == null || !App.device.IsConnected)
            {
                textImpressora.Text = "Offline";
                textImpressora.TextColor = Color.Red;
                buttonConectar.IsEnabled = true;
            }
            else
            {
                textImpressora.Text = "Online";
                textImpressora.TextColor = Color.ForestGreen;
                buttonConectar.IsEnabled = false;
            }

            // The picker lists the PrinterType enum values; selecting the saved one can raise
            // SelectedIndexChanged, which just writes the same value back.
            pickerTipoImpressora.ItemsSource = Enum.GetValues(typeof(PrinterType));
            pickerTipoImpressora.SelectedItem = Settings.TipoImpressora;
            // Setting Checked here can raise CheckedChanged with the saved value, which the
            // handler ignores.
            checkSenhaProducao.Checked = Settings.AtivarSenhaProducao;
        }

        async void ButtonConectar_Clicked(object sender, EventArgs e)
        {
            try
            {
                BluetoothConnection conn = new BluetoothConnection(this);

                if (!conn.IsAvailable)
                {
                    await DisplayAlert(null, "Este dispositivo não possui nenhum Bluetooth disponível!", "OK");
                    return;
                }

                if (!conn.IsTurnedOn)
                {
                    await DisplayAlert(null, "Este dispositivo está com o Bluetooth desativado! Ative o Bluetooth para continuar!", "OK");
                    return;
                }

                // Returning without a message keeps a second tap from opening another device list
                // while one is already showing.
                if (conn.DeviceListIsOpen)
                    return;

                IDevice device = await conn.ShowPairedDevices(false);

                if (device == null)
                {
                    await DisplayAlert(null, "Nenhum dispositivo Bluetooth foi selecioado!", "OK");
                    return;
                }

                IEnumerable<Impressora> printers = await App.db.AllAsync<Impressora>(null);

                // Both addresses are upper-cased before comparing, so a stored "aa:bb" matches a
                // device reporting "AA:BB".
                if (!printers.Any(x => x.MAC.ToUpper() == device.Address.ToUpper()))
                {
                    await DisplayAlert(null, "Este dispositivo não está permitido!", "OK");
                    return;
                }

                UserDialogs.Instance.ShowLoading("Conectando...");
                // App.device is replaced before Connect finishes, so a failed attempt leaves the
                // new, unconnected device there; the IsConnected checks elsewhere in this page
                // then treat it as offline.
                App.device = device;

                await App.device.Connect();

                UserDialogs.Instance.HideLoading();

                if (App.device.IsConnected)
                {
                    // The address is saved and the page closed only once the connection is
                    // confirmed.
                    Settings.MAC = device.Address;
                    textImpressora.Text = "Online";
                    textImpressora.TextColor = Color.ForestGreen;
                    buttonConectar.IsEnabled = false;
                    await DisplayAlert(null, "Impressora conectada com sucesso!", "OK");
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert(null, "Erro ao conectar a impressora. Tente novamente!", "OK");
                }
            }
            catch (Exception ex)
            {
                // HideLoading here covers exceptions thrown after ShowLoading; for earlier
                // failures it is called with nothing showing.
                UserDialogs.Instance.HideLoading();
                await DisplayAlert(null, ex.Message, "OK");
            }
        }

        async void ButtonDesconectar_Clicked(object sender, EventArgs e)
        {
            // When no printer is connected, the button does nothing and shows no message.
            if (App.device != null && App.device.IsConnected)
            {
                await App.device.Disconnect();
                // Clearing Settings.MAC together with App.device means the saved printer is
                // forgotten, not only closed.
                Settings.MAC = null;
                App.device = null;
                textImpressora.Text = "Offline";
                textImpressora.TextColor = Color.Red;
                buttonConectar.IsEnabled = true;
                await DisplayAlert(null, "Impressora desconectada com sucesso!", "OK");
            }
        }

        async void ButtonTestar_Clicked(object sender, EventArgs e)
        {
            if (App.device == null || !App.device.IsConnected)
            {
                await DisplayAlert(null, "O dispositivo não está conectado à impressora!", "OK");
                return;
            }

            try
            {
                // A new Printer wraps the shared App.device for each test.
                Printer printer = new Printer(App.device);

                await printer.PrintCustom("IMPRESSORA OK!!!", PrintFontSize.Large, PrintAlignment.Center);
                await printer.PrintNewLine();
                await printer.PrintNewLine();
                await printer.PrintNewLine();
            }
            catch
            {
                // Every failure during the test print gives this same message, and the exception's
                // details are not shown.
                await DisplayAlert(null, "Erro ao imprimir! Verifique se o dispositivo está conectado à impressora!", "OK");
            }
        }

        async void CheckSenhaProducao_CheckedChanged(object sender, bool e)
        {
            // The box showing the saved value again (on building the page or on reverting it
            // below) changes nothing.
            if (e == Settings.AtivarSenhaProducao)
                return;

            // Pending orders block the change: the user is sent to the order list and the box
            // flips back, so the setting changes only when the cart is empty.
            if (ListaPedidos.Pedidos.Any())
            {
                await DisplayAlert(null, "Finalize o pedido ou limpe o carrinho antes de mudar o modo de impressão.", "OK");

                await Navigation.PushAsync(new ListaPedidos());

                // Reverting the box raises CheckedChanged again with the saved value, which returns
                // at once.
                checkSenhaProducao.Checked = !e;
            }
            else
                Settings.AtivarSenhaProducao = e;
        }

        void PickerTipoImpressora_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // SelectedItem already holds a PrinterType, so the round trip through ToString and
            // Enum.Parse yields the same value. Setting Printer.Type as well applies the choice to
            // printing code that reads it, without that code going back to Settings.
            Settings.TipoImpressora = (PrinterType)Enum.Parse(typeof(PrinterType), pickerTipoImpressora.SelectedItem.ToString());
            Printer.Type = Settings.TipoImpressora;
        }
    }
}
