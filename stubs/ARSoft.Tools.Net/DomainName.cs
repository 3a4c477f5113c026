// Stand-in for DomainName of the ARSoft.Tools.Net package, which is served only for net6.0 and so
// cannot be used by this net48 library. It holds only what ZalbeLio calls: TryParse.
namespace ARSoft.Tools.Net
{
	/// <summary>
	/// A domain name: dot-separated labels of 1 to 63 characters, at most 255 characters in all,
	/// with an optional final dot.
	/// </summary>
	public class DomainName
	{
		private DomainName()
		{
		}

		public static bool TryParse(string s, out DomainName name)
		{
			name = null;
			if (string.IsNullOrEmpty(s) || s.Length > 255)
			{
				return false;
			}
			foreach (var label in (s.EndsWith(".") ? s.Substring(0, s.Length - 1) : s).Split('.'))
			{
				if (label.Length < 1 || label.Length > 63)
				{
					return false;
				}
			}
			name = new DomainName();
			return true;
		}
	}
}
