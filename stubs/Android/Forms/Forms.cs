// Stands in for Xamarin.Forms' Android backend entry, Xamarin.Forms.Forms.Init: it hands
// Xamarin.Forms (the real package) the platform's services, one main thread, the system
// resources, and the dialogs that answer alerts and action sheets.
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            PopupManager.Subscribe();
        }
    }
}
