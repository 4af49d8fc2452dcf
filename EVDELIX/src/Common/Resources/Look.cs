// Short labels shown in value filter captions.
namespace EVDELIX
{
    internal static class Look
    {
        internal static class Abs
        {
            public const string Text = "Abs";
        }
    }
}
