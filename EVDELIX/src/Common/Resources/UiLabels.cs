// Labels of the order-flow pattern parameters.
namespace EVDELIX
{
    internal static class UiLabels
    {
        public const string PatternUnfinishedBusinessParameters = "Low {0}, High {1}";
        public const string YesPicker = "Yes";
        public const string NoPicker = "No";
    }
}
