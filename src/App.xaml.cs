/*
 * Sets up the app's shared state and first page, links a Bluetooth printer on start, and can reset
 * everything to a logged-out state. The constructor opens the SQLite database, makes the tables,
 * sets the HTTP token and printer type, then picks the page from the saved login and operator
 * type. The static db and device fields are shared: LimparDados needs db made by the constructor,
 * and ConectarImpressora keeps the found printer in device for later calls.
 */
using Acr.UserDialogs;

using Jarvis.Connections.Bluetooth;
using Jarvis.Connections.Bluetooth.Abstractions;
using Jarvis.Connections.Bluetooth.Thermal.Printer;
using Jarvis.Connections.Http;
using Jarvis.Database.SQLite;

using CaldaRio.App.Helpers;
using CaldaRio.App.Models;
using CaldaRio.App.Views;
using static CaldaRio.App.Views.ListaPedidos;
using CaldaRio.Utils;

using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace CaldaRio.App
{
    public partial class App : Application
    {
        /// <summary>
        /// Assigned only in the constructor, so LimparDados must not run before an App has been
        /// built.
        /// </summary>
        public static ISQLiteDatabase db;
        /// <summary>
        /// Holds the printer from the last FindDevice; null when none was found or after
        /// LimparDados.
        /// </summary>
        public static IDevice device = null;

        // The stored tables: made at start, and again after LimparDados drops them.
        static readonly Type[] tabelas = { typeof(SenhaAdmin), typeof(Cardapio), typeof(Categoria), typeof(Produto),
            typeof(Venda), typeof(VendaProduto), typeof(Impressora) };

        public App()
        {
            InitializeComponent();
            DLToolkit.Forms.Controls.FlowListView.Init();

            HttpAdapter.Token = "YOUR_APP_TOKEN";
            Jarvis.Connections.Bluetooth.Thermal.Printer.Printer.Type = Settings.TipoImpressora;

            // Runs on every launch; creating the tables each time is what lets the first run start
            // with an empty file.
            db = new SQLiteDatabase("CaldaRio.db", null, "CaldaRio");
            db.CreateTables(tabelas);

            if (Settings.Logado)
            {
                // Each case wraps its home page in a NavigationPage, so those pages can push
                // further pages.
                switch (Settings.Operador.Tipo)
                {
                    case TipoUsuario.Operacional:
                        MainPage = new NavigationPage(new Home());
                        break;

                    case TipoUsuario.PDVIngresso:
                        MainPage = new NavigationPage(new HomeIngresso());
                        break;

                    case TipoUsuario.ConferenciaIngresso:
                        MainPage = new NavigationPage(new HomeConferenciaIngresso());
                        break;
                }
            }
            else
            {
                MainPage = new NavigationPage(new Login());
            }
        }

        protected override async void OnStart()
        {
            // MainPage is passed only as the place to show alerts; the true/false result is not
            // used here.
            await ConectarImpressora(MainPage);
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        public static async Task LimparDados()
        {
            UserDialogs.Instance.ShowLoading("Limpando dados...");
            await Task.Delay(1000);
            // Removes the tables themselves, not just their rows, then creates them again as the
            // constructor does, so the app goes on in the same run.
            await db.RemoveAllTablesAsync();
            db.CreateTables(tabelas);

            Settings.Logado = false;
            Settings.Operador = null;
            Settings.AtivarModoAmbulante = false;
            Settings.AtivarSenhaProducao = false;
            Settings.LetraProducao = string.Empty;
            Settings.SenhaProducao = 0;
            Settings.Suprimento = 0;
            Settings.Sangria = 0;

            // Pedidos comes in through the using static of ListaPedidos, so the open order list is
            // emptied along with the tables.
            Pedidos.Clear();

            // Disconnect runs only when a printer had been found; the field is cleared either way.
            if (device != null)
                await device.Disconnect();

            device = null;

            UserDialogs.Instance.HideLoading();
        }

        public static async Task<bool> ConectarImpressora(Page page)
        {
            try
            {
                // A live connection is reused, so repeat calls skip the search and the waits.
                if (device != null && device.IsConnected)
                    return true;

                var bluetooth = new BluetoothConnection(page);

                if (!bluetooth.IsAvailable)
                {
                    await page.DisplayAlert(null, "Este dispositivo não possui nenhum Bluetooth disponível!", "OK");
                    return false;
                }
                if (!bluetooth.IsTurnedOn)
                {
                    UserDialogs.Instance.ShowLoading("Habilitando...");
                    bluetooth.Enable();
                    // After Enable, a fixed 5-second wait; IsTurnedOn is checked again below, and
                    // if it is still off the method returns false.
                    await Task.Delay(5000);
                    UserDialogs.Instance.HideLoading();
                }

                // With no saved MAC address the method returns false without any alert.
                if (bluetooth.IsTurnedOn && !string.IsNullOrEmpty(Settings.MAC))
                {
                    UserDialogs.Instance.ShowLoading("Conectando...");
                    device = await bluetooth.FindDevice(Settings.MAC);
                    if (device == null)
                    {
                        UserDialogs.Instance.HideLoading();
                        return false;
                    }

                    await Task.Delay(2000);
                    await device.Connect();
                    // A failed Connect leaves device set but not connected, so the next call
                    // searches and connects again.
                    if (!device.IsConnected)
                    {
                        UserDialogs.Instance.HideLoading();
                        return false;
                    }

                    UserDialogs.Instance.HideLoading();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // The loading dialog may still be showing from an earlier step, so it is hidden
                // before the error text is shown.
                UserDialogs.Instance.HideLoading();
                await page.DisplayAlert(null, ex.Message, "OK");
                return false;
            }
        }
    }
}
