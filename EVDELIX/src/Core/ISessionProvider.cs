/*
 * Gives read and write access to a SessionSettings object.
 */
using EVDELIX.Core.Session;

namespace EVDELIX.Core
{
    internal interface ISessionProvider
    {
        SessionSettings Session { get; set; }
    }
}
