/*
 * Exposes a NinjaScriptBaseSource through its Source property.
 */
namespace EVDELIX.Core
{
    internal interface ISourceProvider
    {
        NinjaScriptBaseSource Source { get; }
    }
}
