/*
 * Sets up the application. The constructor registers the user, location and visit services as
 * singletons. The user and visit services are built from one lazily created SQLite database and
 * one REST client. It then shows MainPage inside a navigation page with white bar text. Static
 * fields give other code the running instance and two flags.
 */
using System;
using System.IO;
using ScratchMap.Data;
using ScratchMap.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ScratchMap
{
    public partial class App : Application
    {
        public static DateTime StartFullData = new DateTime(2024, 08, 17);
        public static App Context;
        public static bool IsLoadMainPage;
        public static bool IsLoadDefaultLocation;
        static SQLDatabase database;
        static RestService rest;

        /// <summary>
        /// Built on first access from a file in the local application data folder, then reused for
        /// the rest of the process.
        /// </summary>
        static SQLDatabase Database
        {
            get
            {
                if (database == null)
                {
                    database = new SQLDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScratchMapLiteDatabase.db3"));
                }
                return database;
            }
        }

        static RestService Rest
        {
            get
            {
                if (rest== null)
                {
                    rest = new RestService();
                }
                return rest;
            }
        }

        public const string AdUnitAndroidId= "ca-app-pub-0000000000000000/0000000000";
        public const string AdUnitiOSId= "ca-app-pub-0000000000000000/0000000000";

        public App()
        {
            InitializeComponent();
            // Set before MainPage is built, so App.Context is already assigned while that page is
            // being constructed.
            Context = this;

            // The user and visit services receive the same SQLDatabase and RestService objects
            // through the lazy properties.
            DependencyService.RegisterSingleton(new UserService(Database, Rest));
            DependencyService.RegisterSingleton(new LocationService());
            DependencyService.RegisterSingleton(new VisitService(Database, Rest));
            
            MainPage = new NavigationPage(new MainPage())
            {
                BarTextColor = Color.White
            };
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
