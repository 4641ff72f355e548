/*
 * A named string value kept in a contact's list of external identifiers; both parts are fixed
 * after construction.
 */
namespace Talneren.Loyalty.Processing.Domain;

public class ExternalId
{
    public string Name { get; protected set; } = null!;
    public string Value { get; protected set; } = null!;

    public ExternalId(string name, string value)
    {
        Name = name;
        Value = value;
    }

    protected ExternalId()
    {
    }
}
