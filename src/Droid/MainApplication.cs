/*
 * Android application class: on creation it hands itself to the CrossCurrentActivity plugin, and
 * on termination it closes the shared BluetoothSocketService connection and exits the process.
 */
using System;
using Java.Util;
using Plugin.CurrentActivity;
using CaldaRio.App.Droid.Implementations;
using CaldaRio.App.Droid.Services;

namespace CaldaRio.App.Droid
{
    [Android.App.Application]
    public class MainApplication : Android.App.Application
    {
        /// <summary>
        /// Xamarin.Android needs this handle-and-ownership constructor to create the managed peer
        /// for a Java-created Application.
        /// </summary>
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership handleOwnership) : base(handle, handleOwnership)
        {

        }

        public override void OnCreate()
        {
            base.OnCreate();
            CrossCurrentActivity.Current.Init(this);
        }

        public override void OnTerminate()
        {
            BluetoothSocketService.Current.Close();
            Java.Lang.JavaSystem.Exit(0);

            base.OnTerminate();
        }
    }
}
