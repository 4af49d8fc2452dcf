/*
 * Event arguments carrying a creation time, taken from the local clock or supplied by the caller.
 */
using System;

namespace EVDELIX.Common
{
    internal class TimeStampedEventArgs : EventArgs
    {
        public DateTime CreatedAt { get; private set; }
        public TimeStampedEventArgs() { CreatedAt = DateTime.Now; }
        public TimeStampedEventArgs(DateTime createdAt) { CreatedAt = createdAt; }
    }
}
