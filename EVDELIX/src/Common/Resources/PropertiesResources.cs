// EVDELIX.Properties.Resources: format strings and short texts read as Properties.Resources.*.
namespace EVDELIX.Properties
{
    /// <summary>
    /// Every member is a const, so Properties.Resources.* reads are bound at compile time.
    /// </summary>
    internal static class Resources
    {
        public const string UsDigitGrouping = "00";
        public const string MsgWindowPleaseWait = "Please wait...";
        /// <summary>
        /// {0} names the timer; the Started and Stopped texts take the same argument.
        /// </summary>
        public const string Format_SecondsTimerStarted = "One-second timer {0} started";
        public const string Format_SecondsTimerStopped = "One-second timer {0} stopped";
        public const string String_Empty = "";
    }
}
