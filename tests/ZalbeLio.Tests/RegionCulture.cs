using System;
using System.Globalization;
using System.Threading;

namespace ZalbeLio.Tests
{
	/// <summary>
	/// Sets this thread's culture, and so the system region, for the span of a test.
	/// </summary>
	internal sealed class RegionCulture : IDisposable
	{
		private readonly CultureInfo _previous = Thread.CurrentThread.CurrentCulture;

		public RegionCulture(string culture)
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
			CultureInfo.CurrentCulture.ClearCachedData();
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = _previous;
			_previous.ClearCachedData();
		}
	}
}
