/*
 * Chooses how text is matched: equals, contains, starts or ends with, or regular expression.
 */
namespace EVDELIX.Util
{
    public enum TextComparator
    {
        Equals,
        Contains,
        StartsWith,
        EndsWith,
        RegExp
    }
}
