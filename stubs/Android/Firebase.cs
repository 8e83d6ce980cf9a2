// Stand-in for Firebase Analytics and Performance Monitoring (not served here): they keep what
// they are given, so it can be read back.
using System.Collections.Generic;
using Android.OS;
using Firebase.Perf.Metrics;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        public List<(string Name, Bundle Parameters)> Events { get; } = new List<(string, Bundle)>();
        readonly Dictionary<string, string> userProperties = new Dictionary<string, string>();

        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => instance;

        public void LogEvent(string name, Bundle parameters)
        {
            lock (Events)
            {
                Events.Add((name, parameters));
            }
        }

        public void SetUserProperty(string name, string value)
        {
            userProperties[name] = value;
        }
    }
}

namespace Firebase.Perf
{
    public class FirebasePerformance
    {
        public static FirebasePerformance Instance { get; } = new FirebasePerformance();

        public List<HttpMetric> Metrics { get; } = new List<HttpMetric>();

        public HttpMetric NewHttpMetric(string url, string httpMethod)
        {
            var metric = new HttpMetric(url, httpMethod);
            lock (Metrics)
            {
                Metrics.Add(metric);
            }
            return metric;
        }
    }
}

namespace Firebase.Perf.Metrics
{
    public class HttpMetric
    {
        internal HttpMetric(string url, string httpMethod)
        {
            Url = url;
            HttpMethod = httpMethod;
        }

        public string Url { get; }
        public string HttpMethod { get; }
        public int? ResponseCode { get; private set; }
        public bool IsStarted { get; private set; }
        public bool IsStopped { get; private set; }

        public void Start()
        {
            IsStarted = true;
        }

        public void SetHttpResponseCode(int responseCode)
        {
            ResponseCode = responseCode;
        }

        public void Stop()
        {
            // Only a flag is set here; Firebase Performance Monitoring records the metric for
            // upload when it is stopped.
            IsStopped = true;
        }
    }
}
