/*
 * GetDistanceTo returns the distance in metres between two country codes given in any case. It
 * starts at the system region when no start is given and returns double.MaxValue when either code
 * is unknown.
 */
using Xunit;
using ZalbeLio.Components.CountryDistance;

namespace ZalbeLio.Tests
{
	public class DistanceCalculatorTests
	{
		[Fact]
		public void DistanceBetweenTwoCountriesInMetres()
		{
			Assert.InRange(DistanceCalculator.GetDistanceTo("fr", "DE"), 700000, 950000);
		}

		[Fact]
		public void WithoutASourceTheSystemRegionIsTheStart()
		{
			// Inside the de-DE RegionCulture scope, the one-argument call must equal an explicit
			// start at DE.
			using (new RegionCulture("de-DE"))
			{
				Assert.Equal(DistanceCalculator.GetDistanceTo("FR", "DE"), DistanceCalculator.GetDistanceTo("FR"));
			}
		}

		[Fact]
		public void AnUnknownCountryCodeGivesMaxValue()
		{
			Assert.Equal(double.MaxValue, DistanceCalculator.GetDistanceTo("XX", "DE"));
			Assert.Equal(double.MaxValue, DistanceCalculator.GetDistanceTo("DE", "XX"));
		}
	}
}
