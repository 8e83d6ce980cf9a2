/*
 * Platform contract with one method returning an integer SDK value.
 */
namespace ScratchMap.Infrastructure
{
    public interface IDeviceInfo
    {
        int Sdk();
    }
}
