/*
 * Marker attribute without members beyond a parameterless constructor, so only presence counts.
 */
using System;

namespace EVDELIX.Common.ComponentModel
{
    internal class ResourceAttribute : System.Attribute
    {
        public ResourceAttribute()
        {
        }
    }
}
