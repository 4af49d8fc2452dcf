/*
 * Writes a SimpleFont as family, size, bold and italic joined by colons, and reads that four-part
 * text back into a new font.
 */
using System;
using NinjaTrader.Gui.Tools;


namespace EVDELIX.Util.Serializer
{
    internal sealed class SimpleFontSerializer
    {
        public static string ToString(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            return String.Format("{0}:{1}:{2}:{3}", ((SimpleFont)obj).Family, ((SimpleFont)obj).Size, ((SimpleFont)obj).Bold, ((SimpleFont)obj).Italic);
        }

        public static SimpleFont FromString(object str)
        {
            if (String.IsNullOrEmpty((string)str))
                throw new ArgumentNullException("str");

            string[] arr = ((string)str).Split(':');

            // Exactly four pieces are required, so a family name that contains a colon splits into
            // more pieces and is rejected.
            if (arr.Length != 4)
                throw new Exception("Unable to convert string to font");

            SimpleFont font = new SimpleFont();
            font.Family = new System.Windows.Media.FontFamily(arr[0]);
            // Size and the two flags are parsed with Convert, which throws on text such as "big"
            // or "yes".
            font.Size = Convert.ToDouble( arr[1]);
            font.Bold = Convert.ToBoolean( arr[2]);
            font.Italic = Convert.ToBoolean( arr[3]);

            return font;
        }
    }
}
