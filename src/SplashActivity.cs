/*
 * Launcher screen shown with the launch theme. On create it starts the mobile ads SDK and loads
 * license state through the product service, and on each resume it starts MainActivity; NoHistory
 * keeps this screen off the back stack.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Quavivel.PasswordGenerator.Services;
using System.Threading.Tasks;

namespace Quavivel.PasswordGenerator
{
    [Activity(Theme = "@style/PassGenLaunchTheme", MainLauncher = true, Icon = "@mipmap/ic_launcher",
        NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        private ProductManagementService _productService { get => ProductManagementService.Instance; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Android.Gms.Ads.MobileAds.Initialize(Android.App.Application.Context);

            _productService.InitializeLicenses();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The task is created unstarted and then started explicitly, so OnResume returns at
            // once and the launch runs off the UI thread.
            Task startupWork = new(() =>
            {
                SimulateStartup();
            });
            startupWork.Start();
        }

        private void SimulateStartup()
        {
            StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
        }
    }
}
