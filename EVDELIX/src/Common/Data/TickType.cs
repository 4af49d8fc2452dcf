/*
 * Tells a single tick from a bar; Tick is the zero default.
 */
namespace EVDELIX.Common.Data
{
    internal enum TickType
    {
        Tick = 0,
        Bar,
    }
}
