// Log texts read through the alias Locale in Core/EngineBase.cs.
namespace EVDELIX.Common.Resources
{
    internal static class Locale
    {
        // {0} engine type, {1} name, {2} instrument, {3} engine id, {4} source id.
        public const string LogEngine = "{0}-{1}-{2}-{3}/{4}";
    }
}
