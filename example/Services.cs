// Stands in for the Android project's services: the QR code maker, paired printers, server setting and scanner camera.
using Acr.UserDialogs;
using CaldaRio.App.Helpers;
using CaldaRio.App.Utils;
using CaldaRio.App.Views;
using Jarvis.Connections.Bluetooth;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace CaldaRio.Host
{
    public partial class Phone
    {
        void SetUp()
        {
            var data = Path.GetFullPath(options.Data);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Settings.Servidor = options.Server;
            BluetoothConnection.PairedDevices = options.Printers.Select(x => (x.Key, x.Value)).ToList();
            BluetoothConnection.OutputFolder = Path.GetFullPath(options.Out);
            DependencyService.Register<IQRCode, QRCode>();
            UserDialogs.Loading += Loading;
        }

        void TearDown() => UserDialogs.Loading -= Loading;

        void Loading(string text)
        {
            if (text != null)
                Print("loading: " + text);
        }

        /// <summary>
        /// A new App, as in a new process: the statics it keeps from a session before are cleared.
        /// </summary>
        Application CreateApp()
        {
            App.App.device = null;
            ListaPedidos.Pedidos.Clear();
            return new App.App();
        }

        void Scan(Page page, string text)
        {
            if (page is ZXingScannerPage scanner)
                scanner.Scan(text);
            else
                Print("error: no scanner is open");
        }

        /// <summary>
        /// The library views the walk does not know: a check box shows as one line and a tap toggles it.
        /// </summary>
        bool Custom(Seen seen, List<Seen> list)
        {
            if (!(seen.Element is Jarvis.Components.Xamarin.Forms.Views.CheckBox check))
                return false;
            seen.Text = check.Text;
            seen.Line = $"check {check.Text}: {(check.Checked ? "on" : "off")}";
            seen.Tap = () => check.Checked = !check.Checked;
            list.Add(seen);
            return true;
        }
    }

    /// <summary>
    /// The QR code as a 240 x 240 black and white BMP image.
    /// </summary>
    public class QRCode : IQRCode
    {
        public Task<byte[]> Generate(string text)
        {
            var matrix = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 240, 240);
            int width = matrix.Width, height = matrix.Height, row = (width * 3 + 3) / 4 * 4;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(54 + row * height);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(row * height);
            writer.Write(new byte[16]);
            for (var y = height - 1; y >= 0; y--)
            {
                var line = new byte[row];
                for (var x = 0; x < width; x++)
                    line[x * 3] = line[x * 3 + 1] = line[x * 3 + 2] = matrix[x, y] ? (byte)0 : (byte)255;
                writer.Write(line);
            }
            return Task.FromResult(stream.ToArray());
        }
    }
}
