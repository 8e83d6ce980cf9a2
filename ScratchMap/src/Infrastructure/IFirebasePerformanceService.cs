/*
 * The opaque handle from StartHttpMetric is passed back, with a status code, to StopHttpMetric.
 */
namespace ScratchMap.Infrastructure
{
    public interface IFirebasePerformanceService
    {
        object StartHttpMetric(string url);
        void StopHttpMetric(object metric, int statusCode);
    }
}
