/*
 * Checks shared helpers that need no platform: the text cipher, the rating colour and alpha bands,
 * and the distance formula.
 */
using System.Security.Cryptography;
using ScratchMap.Models;
using ScratchMap.Services;
using Xunit;

namespace ScratchMap.Tests
{
    /// <summary>
    /// Rules of the shared code that need no platform.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void EncryptingData_RoundTripsWithTheKeyAndNotWithAnother()
        {
            var json = "[{\"VisitID\":\"1\",\"FullAddress\":\"Київ\"}]";
            // The key is a device string plus a fixed suffix.
            var cipher = EncryptingData.Encrypt(json, "device-a" + "KEY_SUFFIX_PLACEHOLDER");

            Assert.NotEqual(json, cipher);
            Assert.Equal(json, EncryptingData.Decrypt(cipher, "device-a" + "KEY_SUFFIX_PLACEHOLDER"));
            string wrong;
            // A wrong key may throw CryptographicException or yield other text; either passes as
            // long as the JSON does not come back.
            try
            {
                wrong = EncryptingData.Decrypt(cipher, "device-b" + "KEY_SUFFIX_PLACEHOLDER");
            }
            catch (CryptographicException)
            {
                wrong = null;
            }
            Assert.NotEqual(json, wrong);
            // Empty input gives empty output with any key.
            Assert.Equal("", EncryptingData.Encrypt("", "any"));
        }

        [Theory]
        [InlineData(1.6, "00ff00", "f0")]
        [InlineData(1.59, "25D424", "ee")]
        [InlineData(0.4, "CEC03E", "cc")]
        [InlineData(0, "EFE84F", "bb")]
        [InlineData(-0.01, "FEF484", "aa")]
        [InlineData(-1.6, "DF573D", "77")]
        [InlineData(-1.61, "ff0000", "66")]
        public void Helper_ColourBandsChangeAtTheirEdges(double rating, string color, string alpha)
        {
            Assert.Equal(color, Helper.GetColor(rating));
            Assert.Equal(alpha, Helper.GetAlpha(rating));
        }

        [Fact]
        public void LocationService_GetDistance_IsTheGreatCircleDistanceInMetres()
        {
            var service = new LocationService();

            // Arguments run longitude, latitude, longitude, latitude: a 0.01° latitude step is
            // about 1112.9 m to one decimal; swapped ends give the same distance and equal points
            // give 0.
            Assert.Equal(1112.9, service.GetDistance(30.5, 50.45, 30.5, 50.46), 1);
            Assert.Equal(service.GetDistance(30.5, 50.45, 30.6, 50.5), service.GetDistance(30.6, 50.5, 30.5, 50.45), 6);
            Assert.Equal(0, service.GetDistance(30.5, 50.45, 30.5, 50.45));
        }
    }
}
