// Stand-in for the phone's device features of Xamarin.Essentials: the served package only throws
// NotImplementedInReferenceAssemblyException off a phone. The GPS fix is the one the phone was
// given in the environment variable SCRATCHMAP_GPS ("lat,lon"); unset, location is off.
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Best
    }

    public class GeolocationRequest
    {
        /// <summary>
        /// The accuracy and timeout are dropped in this stub, whereas Xamarin.Essentials keeps them
        /// on the request as DesiredAccuracy and Timeout.
        /// </summary>
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public bool IsFromMockProvider { get; set; }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }

    public static class Geolocation
    {
        public const string FixVariable = "SCRATCHMAP_GPS";

        /// <summary>
        /// The request goes unused, no location permission is asked for and Accuracy is always 5,
        /// whereas Xamarin.Essentials first makes sure location permission is granted.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            var fix = Environment.GetEnvironmentVariable(FixVariable);
            if (string.IsNullOrWhiteSpace(fix))
            {
                throw new FeatureNotEnabledException();
            }
            var parts = fix.Split(',');
            return Task.FromResult(new Location
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Accuracy = 5
            });
        }
    }

    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
        public override string ToString() => name ?? "Unknown";
    }

    public enum DeviceType
    {
        Virtual
    }

    public enum DeviceIdiom
    {
        Phone
    }

    /// <summary>
    /// The phone stand-in: an Android phone that runs on this machine.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string Model => "Phone stand-in";
        public static string Manufacturer => "ScratchMap";
        public static string Name => Environment.MachineName;
        public static Version Version => Environment.OSVersion.Version;
        public static string VersionString => Version.ToString();
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public static class AppInfo
    {
        public static Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;
    }

    public static class MainThread
    {
        /// <summary>
        /// Runs the function on the UI thread that Device.BeginInvokeOnMainThread posts to.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var done = new TaskCompletionSource<bool>();
            // This stub always posts the function, even when called on the UI thread, whereas
            // Xamarin.Essentials runs it at once there.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
