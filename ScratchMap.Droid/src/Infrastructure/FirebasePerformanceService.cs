/*
 * Times HTTP requests with Firebase Performance. StartHttpMetric starts a metric for the URL,
 * always recorded as a POST, and returns it as an object. The caller must later pass that object
 * to StopHttpMetric, which casts it back, sets the status code and stops it.
 */
using Firebase.Perf;
using Firebase.Perf.Metrics;
using ScratchMap.Infrastructure;

[assembly: Xamarin.Forms.Dependency(typeof(ScratchMap.Droid.Infrastructure.FirebasePerformanceService))]
namespace ScratchMap.Droid.Infrastructure
{
    //https://firebase.google.com/docs/reference/android/com/google/firebase/perf/metrics/HttpMetric.html

    public class FirebasePerformanceService  : IFirebasePerformanceService
    {
        public object StartHttpMetric(string url)
        {
            var metric = FirebasePerformance.Instance.NewHttpMetric(url, "POST");
            metric.Start();
            return metric;
        }

        public void StopHttpMetric(object metric, int statusCode) {
            var httpMetric = (HttpMetric)metric;
            httpMetric.SetHttpResponseCode(statusCode);
            httpMetric.Stop();
        }
    }
}
