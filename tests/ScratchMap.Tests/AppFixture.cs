using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Microsoft.AspNetCore.Builder;
using ScratchMap.ApiServer;
using ScratchMap.Data;
using Xunit;

namespace ScratchMap.Tests
{
    /// <summary>
    /// The API server stand-in on a free loopback port, and one app started in this process from
    /// MainActivity by the phone stand-in, with its own data folder and a GPS fix in Kyiv.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public const string Gps = "50.4501,30.5234";

        public AppFixture()
        {
            DataFolder = Directory.CreateTempSubdirectory("scratchmap").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Server = ScratchMap.ApiServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
            Server.StartAsync().GetAwaiter().GetResult();
            Url = Server.Urls.First();
            Environment.SetEnvironmentVariable("SCRATCHMAP_API_URL", Url);
            Environment.SetEnvironmentVariable("SCRATCHMAP_GPS", Gps);
            Phone = new Phone.Phone();
            Phone.Start();
            StartScreen = Screen = Phone.Screen();
        }

        public WebApplication Server { get; }
        public string Url { get; }
        public string DataFolder { get; }
        public Phone.Phone Phone { get; }
        public string StartScreen { get; }

        /// <summary>
        /// One input line on the phone, then the screen it leads to.
        /// </summary>
        public string Do(string input)
        {
            Phone.Input(input);
            return Screen = Phone.Screen();
        }

        /// <summary>
        /// Taps the view of the last screen that shows the given image name or text.
        /// </summary>
        public string Tap(string what)
        {
            return Do("tap " + PhoneSession.Number(Screen, what));
        }

        public string Screen { get; private set; }

        /// <summary>
        /// A second connection to a database file of the app, queried as soon as it is made.
        /// </summary>
        public static SQLDatabase OpenDatabase(string folder)
        {
            return new SQLDatabase(Path.Combine(folder, "ScratchMapLiteDatabase.db3"));
        }

        /// <summary>
        /// Runs on the app's UI thread.
        /// </summary>
        public static Task<T> OnUi<T>(Func<T> function) => Looper.MainLooper.Invoke(function);

        /// <summary>
        /// Waits until the condition holds, for the app's background work.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "the app did not get there in time");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Points the app at a port where nothing listens for the time of one call.
        /// </summary>
        public async Task<T> WithServerDown<T>(Func<Task<T>> call)
        {
            Environment.SetEnvironmentVariable("SCRATCHMAP_API_URL", "http://127.0.0.1:9");
            try
            {
                return await call();
            }
            finally
            {
                Environment.SetEnvironmentVariable("SCRATCHMAP_API_URL", Url);
            }
        }

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
