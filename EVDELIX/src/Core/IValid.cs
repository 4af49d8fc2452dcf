/*
 * A single read-only IsValid flag, inherited by both IEngine and IRenderer.
 */
namespace EVDELIX.Core
{
    internal interface IValid
    {
        bool IsValid { get; }
    }
}
