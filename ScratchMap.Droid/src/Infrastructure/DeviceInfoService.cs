/*
 * Reports to shared code the Android API level the app runs on, as the integer value of
 * Build.VERSION.SdkInt.
 */
using ScratchMap.Infrastructure;

[assembly: Xamarin.Forms.Dependency(typeof(ScratchMap.Droid.Infrastructure.DeviceInfoService))]
namespace ScratchMap.Droid.Infrastructure
{
    public class DeviceInfoService : IDeviceInfo
    {
        public DeviceInfoService()
        {
        }

        public int Sdk()
        {

            return (int)Android.OS.Build.VERSION.SdkInt;
        }
    }
}
