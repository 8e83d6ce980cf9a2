/*
 * Logs events, each with at most one parameter, and sets the user id.
 */
namespace ScratchMap.Infrastructure
{
    public interface IFirebaseAnalyticsService
    {
        void LogEvent(string eventId);
        void LogEvent(string eventId, string paramName, string value);
        void SetUserId(string userId);
    }
}
