/*
 * Copies a registry key's values and subkeys into another key, recursing depth-first through the
 * whole tree.
 */
using Microsoft.Win32;

namespace ZalbeLio.Extensions {
  public static class RegistryExtension {

    public static void CopyTo(this RegistryKey src, RegistryKey dst) {
      foreach (var value in src.GetValueNames()) {
        dst.SetValue(value, src.GetValue(value), src.GetValueKind(value));
      }

      foreach (var key in src.GetSubKeyNames()) {
        // The source subkey is opened read-only, and both handles are disposed once each recursion
        // returns.
        using (var subKeySrc = src.OpenSubKey(key, false))
        using (var subKeyDst = dst.CreateSubKey(key)) {
          CopyTo(subKeySrc, subKeyDst);
        }
      }
    }
  }
}
