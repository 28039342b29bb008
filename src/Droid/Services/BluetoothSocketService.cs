// Stand-in for the app's missing Android Bluetooth socket holder.
using System;
using Android.Bluetooth;

namespace CaldaRio.App.Droid.Services
{
    /// <summary>
    /// Holds the Bluetooth socket shared by the app's printer jobs.
    /// </summary>
    public class BluetoothSocketService
    {
        private static readonly Lazy<BluetoothSocketService> current = new Lazy<BluetoothSocketService>(() => new BluetoothSocketService());

        public static BluetoothSocketService Current => current.Value;

        public BluetoothSocket Socket { get; set; }

        public void Close()
        {
            Socket?.Close();
            Socket = null;
        }
    }
}
