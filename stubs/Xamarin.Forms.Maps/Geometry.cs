// Stand-in for the geometry types of Xamarin.Forms.Maps, which is not served here: positions,
// distances and map spans, computed on a sphere.
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position other && Equals(other);
        public override int GetHashCode() => Latitude.GetHashCode() ^ (Longitude.GetHashCode() * 397);
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        public override string ToString() => $"{Latitude:0.######},{Longitude:0.######}";
    }

    public struct Distance
    {
        /// <summary>
        /// The mean earth radius in metres used for every great-circle computation.
        /// </summary>
        internal const double EarthRadiusMeters = 6371000;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);

        /// <summary>
        /// The great-circle (haversine) distance between two positions.
        /// </summary>
        public static Distance BetweenPositions(Position position1, Position position2)
        {
            var lat1 = ToRadians(position1.Latitude);
            var lat2 = ToRadians(position2.Latitude);
            var sinLat = Math.Sin((lat2 - lat1) / 2);
            var sinLon = Math.Sin(ToRadians(position2.Longitude - position1.Longitude) / 2);
            var h = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLon * sinLon;
            return new Distance(2 * EarthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(h))));
        }

        internal static double ToRadians(double degrees) => degrees * Math.PI / 180;
    }

    public class MapSpan
    {
        /// <summary>
        /// The length of one degree of latitude in metres.
        /// </summary>
        const double MetersPerDegree = Distance.EarthRadiusMeters * Math.PI / 180;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>
        /// Half the shorter side of the span, so a circle of this radius fits inside it.
        /// </summary>
        public Distance Radius
        {
            get
            {
                var height = LatitudeDegrees * MetersPerDegree;
                var width = LongitudeDegrees * MetersPerDegree * Math.Cos(Distance.ToRadians(Center.Latitude));
                return new Distance(Math.Min(height, width) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Meters / MetersPerDegree;
            var longitudeDegrees = latitudeDegrees / Math.Cos(Distance.ToRadians(center.Latitude));
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }

        public override string ToString() => $"{Center} radius {Radius.Meters:0} m";
    }
}
