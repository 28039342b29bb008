// Stand-in for the app's missing Android launcher activity.
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace CaldaRio.App.Droid
{
    /// <summary>
    /// Listing ScreenSize and Orientation in ConfigurationChanges makes the activity handle
    /// rotation itself instead of being recreated, so Forms is not initialised again and the app is
    /// not reloaded.
    /// </summary>
    [Activity(Label = "CaldaRio", Theme = "@style/Theme.AppCompat.Light.NoActionBar", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // base.OnCreate runs first so the activity is set up before Forms is initialised with
            // it.
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Acr.UserDialogs.UserDialogs.Init(this);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // Runs last, so App and its pages are built only after Forms and the three libraries
            // above are initialised.
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // ZXing's handler sees the permission result first, so a camera request it made can
            // complete; the base call then handles the result as usual.
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
