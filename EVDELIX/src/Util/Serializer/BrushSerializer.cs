/*
 * Converts brushes to and from text. A color, optionally followed by a semicolon and an opacity,
 * becomes a frozen solid brush, and a brush-like object is written back as its color string.
 */
#region Using declarations
using System;
using System.Xml.Linq;
using System.Windows.Media;
#endregion

namespace EVDELIX.Util.Serializer
{
    /// <summary>
    /// serialize/deserialize brushes.
    /// </summary>
    internal sealed class BrushSerializer
    {
        public static Brush FromString(object str)
        {
            if (String.IsNullOrEmpty((string)str))
                throw new ArgumentNullException("str");

            // Example: "Red;0.5" splits into "Red" and "0.5", which gives a red brush with opacity
            // 0.5.
            string[] arr = ((string)str).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            
            Color	color = (Color)ColorConverter.ConvertFromString(arr[0]);
            
            SolidColorBrush brush;
            brush = new SolidColorBrush(color);
            if (arr.Length > 1 && (!String.IsNullOrEmpty(arr[1])))
                brush.Opacity = double.Parse(arr[1]);

            return EVDELIX.Util.DrawingUtil.GetFrozenBrush(brush);
        }

        public static string ToString(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            Color color = EVDELIX.Util.Extensions.DrawingExtensions.ToColor(obj);

            // Only the color is written, so an opacity read by FromString does not appear in this
            // output.
            return String.Format("{0}", color.ToString());
        }
    }
}
