/*
 * Orders font families case-insensitively by their string form, so names differing only in letter
 * case compare equal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;

namespace EVDELIX.Util.Comparer
{
    public class FontFamilyComparer : IComparer<FontFamily>
    {
        int IComparer<FontFamily>.Compare(FontFamily x, FontFamily y)
        {
            return new CaseInsensitiveComparer().Compare(x.ToString(), y.ToString());
        }
    }
}
