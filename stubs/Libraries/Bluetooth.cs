// Stand-in for Jarvis.Connections.Bluetooth: the host lists the paired devices; a connected device appends what it receives to a text file.
using Jarvis.Connections.Bluetooth.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Jarvis.Connections.Bluetooth.Abstractions
{
    public interface IDevice
    {
        string Name { get; }
        string Address { get; }
        bool IsConnected { get; }
        Task Connect();
        Task Disconnect();
        /// <summary>Throws InvalidOperationException when not connected.</summary>
        Task Write(string text);
    }
}

namespace Jarvis.Connections.Bluetooth
{
    public class BluetoothConnection
    {
        /// <summary>Host hook: the devices this machine is paired with.</summary>
        public static List<(string Name, string Mac)> PairedDevices { get; set; } = new List<(string Name, string Mac)>();

        /// <summary>Host hook: where each device's file, MAC with '-' for ':' plus ".txt", is written.</summary>
        public static string OutputFolder { get; set; } = ".";

        static bool deviceListIsOpen;
        readonly Page page;

        public BluetoothConnection(Page page)
        {
            this.page = page;
        }

        public bool IsAvailable => true;

        public bool IsTurnedOn => true;

        public bool DeviceListIsOpen => deviceListIsOpen;

        public void Enable()
        {
        }

        public Task<IDevice> FindDevice(string mac) =>
            Task.FromResult(ToDevice(PairedDevices.FirstOrDefault(x => string.Equals(x.Mac, mac, StringComparison.OrdinalIgnoreCase))));

        /// <summary>Asks with an action sheet listing "NAME (MAC)"; null when cancelled.</summary>
        public async Task<IDevice> ShowPairedDevices(bool ignored)
        {
            deviceListIsOpen = true;
            try
            {
                var choice = await page.DisplayActionSheet("Dispositivos", "Cancelar", null,
                    PairedDevices.Select(x => $"{x.Name} ({x.Mac})").ToArray());
                return ToDevice(PairedDevices.FirstOrDefault(x => $"{x.Name} ({x.Mac})" == choice));
            }
            finally
            {
                deviceListIsOpen = false;
            }
        }

        static IDevice ToDevice((string Name, string Mac) paired) => paired.Mac == null ? null : new FileDevice(paired.Name, paired.Mac);

        class FileDevice : IDevice
        {
            public FileDevice(string name, string address)
            {
                Name = name;
                Address = address;
            }

            public string Name { get; }
            public string Address { get; }
            public bool IsConnected { get; private set; }

            public Task Connect()
            {
                IsConnected = true;
                return Task.CompletedTask;
            }

            public Task Disconnect()
            {
                IsConnected = false;
                return Task.CompletedTask;
            }

            public Task Write(string text)
            {
                if (!IsConnected)
                    throw new InvalidOperationException("O dispositivo não está conectado.");
                Directory.CreateDirectory(OutputFolder);
                File.AppendAllText(Path.Combine(OutputFolder, Address.Replace(':', '-') + ".txt"), text, new UTF8Encoding(false));
                return Task.CompletedTask;
            }
        }
    }
}
