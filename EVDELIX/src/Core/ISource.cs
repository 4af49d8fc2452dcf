namespace EVDELIX.Core
{
    /// <summary>
    /// A NinjaScript object (indicator or market analyzer column) that feeds an engine, known by its internal id.
    /// </summary>
    public interface ISource
    {
        long InternalId { get; }
    }
}
