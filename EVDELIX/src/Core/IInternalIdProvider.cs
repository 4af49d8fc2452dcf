/*
 * Exposes a read-only long InternalId; unlike most interfaces here, it is public.
 */
namespace EVDELIX.Core
{
    public interface IInternalIdProvider
    {
        long InternalId { get; }
    }
}
