/*
 * Starts the app on Android: the activity stores itself in Context for platform services,
 * initialises Xamarin.Forms and its maps, then loads the shared App.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ScratchMap.Droid
{
    [Activity(Label = "ScratchMap", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The running activity, for the services that need one.
        /// </summary>
        public static Activity Context { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set before Forms starts, so services called while App is built already find an
            // activity.
            Context = this;

            Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
