/*
 * A stored setting: a string Id, settable after construction only from subclasses, and its string
 * Value.
 */
namespace Talneren.Loyalty.Processing.Application.Settings
{
    public class LoyaltyProgramSetting
    {
        public string Id { get; protected set; }
        public string Value { get; set; }

        public LoyaltyProgramSetting(string id, string value)
        {
            Id = id;
            Value = value;
        }
    }
}
