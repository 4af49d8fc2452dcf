namespace EVDELIX.Common
{
    /// <summary>
    /// An object whose properties can be excluded, hidden or disabled in the settings screens.
    /// </summary>
    public interface IConfigurable
    {
        string[] ExcludedProperties { get; set; }

        bool IsPropertyVisible(string property);

        bool IsPropertyEnabled(string property);
    }
}
