namespace EVDELIX.Common
{
    /// <summary>
    /// An object that copies its values from another object of its type.
    /// </summary>
    public interface ICopyable
    {
        bool CopyFrom(object other);
    }
}
