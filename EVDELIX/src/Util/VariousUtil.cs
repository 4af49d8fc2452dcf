/*
 * Assorted static helpers: swapping values, building a path and creating its folder, mapping
 * Product values to labels and back, normalising decimal separators, and comparing a stored
 * version with the product version.
 */
#region Using declarations

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using EVDELIX.Common;
using EVDELIX.Util.Extensions;

#endregion

namespace EVDELIX.Util {
  internal static class VariousUtil {

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Swap<T>(ref T first, ref T second) {
      T temp = first;
      first  = second;
      second = temp;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetPath(object directory, string file = "") {
      // Directory and file are joined by plain concatenation, so the directory must end with a
      // separator; "logs\" + "a.txt" creates logs if it is missing.
      string path = (string)directory + file;
      if (!Directory.Exists(Path.GetDirectoryName(path)))
        Directory.CreateDirectory(Path.GetDirectoryName(path));
      return path;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string[] ProductsNames(params Product[] products) {
      var pNames = new List<string>();

      for (int i = 0; i < products.Length; i++) {
        Product pr = products[i];
        // None entries are skipped, so the result can be shorter than the input.
        if (pr == Product.None) continue;
        pNames.Add(pr.GetLabel());
      }
      return pNames.ToArray();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string CorrectStringWithDecimal(object stringNumber) {
      string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
      // Both comma and dot become the culture separator, so under a dot culture "1,234.5" turns
      // into "1.234.5".
      stringNumber = ((string)stringNumber).Replace(",", decimalSeparator);
      stringNumber = ((string)stringNumber).Replace(".", decimalSeparator);
      return (string)stringNumber;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Product GetProductByName(object productName) {
      Product product = Product.None;
      // A trailing '8' is dropped, so "X8" is parsed as "X". An empty name throws, and when
      // parsing fails the result is the enum's zero value.
      if (((string)productName)[((string)productName).Length - 1] == '8')
        productName = ((string)productName).Substring(0, ((string)productName).Length - 1);
      Enum.TryParse((string)productName, out product);
      return product;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsNewVersionAvailable() {
      int currentVersion = EvdelixVariables.Instance.GetVariableValue("vrs", int.MinValue);
      string otherVersion = EVDELIX.Common.Version.ProductVersion;
      // A trailing 'b' is dropped, so "105b" reads as 105; an unparsable or non-positive version
      // returns false.
      if (otherVersion.Length > 0 && otherVersion[otherVersion.Length - 1] == 'b')
        otherVersion = otherVersion.Substring(0, otherVersion.Length - 1);
      if (!long.TryParse(otherVersion, out long evdelixVersion))
        evdelixVersion = 0;
      if (evdelixVersion <= 0)
        return false;
      // If the variable is missing, its int.MinValue default makes this false.
      return currentVersion > evdelixVersion;
    }

  }
}
