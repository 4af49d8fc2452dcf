// Format strings that describe text and numeric alert conditions.
namespace EVDELIX
{
    internal static class ITResources
    {
        public const string TEXT_CONDITION_TEXT = "{0} '{1}'";
        public const string TEXT_CONDITION_FULL_TEXT = "{0} {1} '{2}'";
        public const string TEXT_CONDITION_FORMAT = "{0}: {1}";
        // {1} opens "abs(" and {3} closes it.
        public const string NUMERIC_CONDITION_TEXT = "{0} {1}{2}{3}";
        // abs( pips( value ) ) operator number
        public const string NUMERIC_CONDITION_FULL_TEXT = "{0}{1}{2}{3}{4} {5} {6}";
        public const string NUMERIC_CONDITION_FORMAT = "{0}: {1}";
        public const string NUMERIC_CONDITION_ABSOLUTE = "abs(";
        public const string NUMERIC_CONDITION_PIPS = "pips(";
    }
}
