/*
 * Sends analytics events and a user property to Firebase Analytics through one instance taken from
 * MainActivity.Context at construction.
 */
using Android.OS;
using Firebase.Analytics;
using ScratchMap.Infrastructure;

[assembly: Xamarin.Forms.Dependency(typeof(ScratchMap.Droid.Infrastructure.FirebaseAnalyticsService))]
namespace ScratchMap.Droid.Infrastructure
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        FirebaseAnalytics firebaseAnalytics;

        public FirebaseAnalyticsService()
        {
            firebaseAnalytics = FirebaseAnalytics.GetInstance(MainActivity.Context);

        }

        public void LogEvent(string eventId)
        {
            LogEvent(eventId, null, null);
        }

        public void LogEvent(string eventId, string paramName, string value)
        {

            var bundle = new Bundle();

            // With a null or empty name the event is sent with an empty bundle; with a name, even
            // a null value is put.
            if (!string.IsNullOrEmpty(paramName)) {
                bundle.PutString(paramName, value);

            }

            firebaseAnalytics.LogEvent(eventId, bundle);
        }

        public void SetUserId(string userId)
        {
            // The id is recorded as the user property named item_id.
            firebaseAnalytics.SetUserProperty("item_id", userId);
        }

    }
}
