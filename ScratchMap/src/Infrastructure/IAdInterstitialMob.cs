/*
 * Platform contract for loading an ad unit, with a busy indicator passed in.
 */
using Xamarin.Forms;

namespace ScratchMap.Infrastructure
{
    public interface IAdInterstitialMob
    {
        void Load(string adUnitId, ActivityIndicator load);
    }
}
