// Stand-in for GeoCoordinate of the .NET Framework's System.Device assembly, which Mono lacks. It
// holds only what ZalbeLio calls: the constructor and GetDistanceTo. Built as System.Device.dll, it
// sits beside ZalbeLio.dll wherever the library runs.
namespace System.Device.Location
{
	/// <summary>
	/// A point on the Earth given by latitude and longitude in degrees.
	/// </summary>
	public class GeoCoordinate
	{
		private const double EarthRadius = 6371000D;

		public GeoCoordinate(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }

		public double Longitude { get; }

		/// <summary>
		/// The great-circle distance in metres on a sphere of the Earth's mean radius (haversine).
		/// </summary>
		public double GetDistanceTo(GeoCoordinate other)
		{
			var lat1 = Latitude * Math.PI / 180D;
			var lat2 = other.Latitude * Math.PI / 180D;
			var dLat = lat2 - lat1;
			var dLong = (other.Longitude - Longitude) * Math.PI / 180D;
			var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLong / 2), 2);
			return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}
	}
}
