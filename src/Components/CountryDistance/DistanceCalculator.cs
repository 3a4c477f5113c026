/*
 * Measures the distance in meters between two countries using a latitude and longitude per country
 * code, read once from an embedded CSV resource. The static constructor fills KnownCountries
 * before first use. GetDistanceTo looks up both codes upper-cased and measures with
 * GeoCoordinate.GetDistanceTo.
 */
namespace ZalbeLio.Components.CountryDistance
{
	using System.Device.Location;
	using System.Reflection;
	using CsvHelper;
	using CsvHelper.Configuration.Attributes;
	using ZalbeLio.Helpers;

	internal class CountryRecord
	{
		[Name("country")]
		public string CountryCode { get; set; }
		[Name("latitude")]
		public double Lat { get; set; }
		[Name("longitude")]
		public double Long { get; set; }
	}

	public static class DistanceCalculator
	{
		private static readonly System.Collections.Generic.Dictionary<string, CountryRecord> KnownCountries;

		static DistanceCalculator()
		{
			KnownCountries = new System.Collections.Generic.Dictionary<string, CountryRecord>();
			// The result is ignored. A missing resource leaves the dictionary empty, so every
			// lookup fails and GetDistanceTo returns double.MaxValue.
			LoadCountryRecords();
		}

		private static bool LoadCountryRecords()
		{
			var assembly = Assembly.GetExecutingAssembly();
			const string resourceName = @"ZalbeLio.Components.CountryDistance.countries.csv";
			using (var stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
				{
					return false;
				}
				using (var reader = new System.IO.StreamReader(stream))
				using (var csvReader = new CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture, false))
				{
					var records = csvReader.GetRecords<CountryRecord>();
					foreach (var record in records)
					{
						// Empty codes are skipped, and for a duplicate code the first row wins.
						// Keys are stored as written, while lookups upper-case their input, so
						// only upper-case keys can be found.
						if (!string.IsNullOrEmpty(record.CountryCode) && !KnownCountries.ContainsKey(record.CountryCode))
						{
							KnownCountries.Add(record.CountryCode, record);
						}
					}
					return true;
				}
			}
		}

		public static double GetDistanceTo(string countryCode, string fromCountryCode = null)
		{
			if (string.IsNullOrEmpty(fromCountryCode))
			{
				fromCountryCode = HelperFunctions.GetSystemRegionCode().ToUpper();
			}
			// An unknown source or target code yields double.MaxValue as an "unreachably far"
			// value instead of an exception.
			if (!KnownCountries.TryGetValue(fromCountryCode.ToUpper(), out var sourceCountry) ||
			    !KnownCountries.TryGetValue(countryCode.ToUpper(), out var targetCountry))
			{
				return double.MaxValue;
			}

			var startCoord = new GeoCoordinate(sourceCountry.Lat, sourceCountry.Long);
			var endCoord = new GeoCoordinate(targetCountry.Lat, targetCountry.Long);
			return startCoord.GetDistanceTo(endCoord);
		}
	}
}
