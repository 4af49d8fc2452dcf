/*
 * Marker attribute without properties or arguments, so only its presence is detectable.
 */
using System;

namespace EVDELIX.Common.ComponentModel
{
    internal class DxResourceAttribute : System.Attribute
    {
        public DxResourceAttribute()
        {
        }
    }
}
