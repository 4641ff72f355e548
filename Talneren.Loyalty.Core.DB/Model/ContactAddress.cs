/*
 * Holds a contact's country, city and optional street address; protected setters leave only the
 * constructor and subclasses to change them.
 */
namespace Talneren.Loyalty.Core.DB.Model
{
    public class ContactAddress
    {
        public string Country { get; protected set; }
        public string City { get; protected set; }
        public string? Address { get; protected set; }

        public ContactAddress(string country, string city, string? address)
        {
            Country = country;
            City = city;
            Address = address;
        }
    }
}
