// EVDELIX.Core.Messages: validation messages of the property controls.
namespace EVDELIX.Core
{
    internal static class Messages
    {
        public const string ValueMustBeWholeNumber = "The value must be a whole number.";
    }
}
