using System;
using System.Collections.Generic;

namespace ZalbeLio.Extensions {

  public static class WeakReferenceExtensions {

    /// <summary>Return WeakReference Target Item, that will return null if the weakreference object has been collected.</summary>
    public static T GetValue<T>(this WeakReference<T> wr) where T : class {
      return wr.TryGetTarget(out var item) ? item : null;
    }

    /// <summary>Add an object that may or may not be a list of weak reference items into a weak reference list.</summary>
    public static void Add<T>(this ICollection<WeakReference<T>> l, object val) where T : class {
      // Values that are not T are silently ignored.
      if (val is T castVal) {
        l.Add(new WeakReference<T>(castVal));
      }
    }
  }
}
