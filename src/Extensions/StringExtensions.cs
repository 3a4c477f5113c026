using System.Globalization;
using System.Text.RegularExpressions;

namespace ZalbeLio.Extensions {

  public enum TitleCase {
    First,
    All
  }

  public static class StringExtensions {
    private static readonly CultureInfo Ci = new CultureInfo("en-US");

    /// <summary>Return a title case for a string.</summary>
    /// <param name="str">String to return as title case.</param>
    /// <returns>The string in title case format</returns>
    public static string ToTitleCase(this string str) {
      // The whole string is lowercased first, so acronyms lose their capitals, as in "NASA rocket"
      // becoming "Nasa rocket".
      str = str.ToLower();
      var parts = str.Split(' ');

      // With more than one word only the first is capitalised, as in "hello WORLD" becoming "Hello
      // world".
      if (parts.Length > 1) {
        parts[0] = Ci.TextInfo.ToTitleCase(parts[0]);
        return string.Join(" ", parts);
      }
      return Ci.TextInfo.ToTitleCase(str);
    }

    /// <summary>Return a title case for a string, choose to format all words or just the first word.</summary>
    /// <param name="str">String to return as title case.</param>
    /// <param name="tcase">TitleCase.First - make the first word uppercase TitleCase.All - make all the words title case</param>
    /// <returns>The string in title case format</returns>
    public static string ToTitleCase(this string str, TitleCase tcase) {
      str = str.ToLower();
      switch (tcase) {
        case TitleCase.First:
          var parts = str.Split(' ');
          if (parts.Length > 1) {
            parts[0] = Ci.TextInfo.ToTitleCase(parts[0]);
            return string.Join(" ", parts);
          }
          // A single word falls through and is title-cased the same way as All.
          break;

        case TitleCase.All:
          return Ci.TextInfo.ToTitleCase(str);
      }
      return Ci.TextInfo.ToTitleCase(str);
    }

    /// <summary>Replace all occurances or a substring with a new value.</summary>
    /// <param name="str">String to search</param>
    /// <param name="oldValue">value to replace</param>
    /// <param name="newValue">new value</param>
    /// <param name="caseSensitive">true- perform a case sensitive search, false- perform a case insensitive search</param>
    /// <param name="containsRegEx">true- oldValue is a regular expression, false- oldValue is plain text</param>
    /// <returns>string with all occurances of oldValue replaced with newValue</returns>
    public static string ReplaceAll(this string str, string oldValue, string newValue, bool caseSensitive = true, bool containsRegEx = false) {
      return Regex.Replace(str, containsRegEx ? oldValue : Regex.Escape(oldValue),
        newValue, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// The array overload defaults to a case-insensitive search, unlike the single-string overload.
    /// </summary>
    public static string[] ReplaceAll(this string[] str, string oldValue, string newValue, bool caseSensitive = false, bool containsRegEx = false) {
      var ret = new System.Collections.Generic.List<string>();
      foreach (var s in str) {
        ret.Add(ReplaceAll(s, oldValue, newValue, caseSensitive, containsRegEx));
      }
      return ret.ToArray();
    }
  }
}
