/*
 * Lets an object decide, per PropertyDescriptor, whether a property is visible and whether it is
 * enabled.
 */
using System.ComponentModel;

namespace EVDELIX.Core
{
    internal interface IDynamicProperties
    {
        bool IsPropertyVisible(PropertyDescriptor property);
        bool IsPropertyEnabled(PropertyDescriptor property);
    }
}
