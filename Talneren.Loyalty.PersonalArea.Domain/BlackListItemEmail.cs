/*
 * Holds one blacklisted email with its own Guid; callers either pass a known id or let the
 * one-argument constructor create a new one.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class BlackListItemEmail
    {
        public Guid Id { get; protected set; }

        public string Email { get; set; }

        public BlackListItemEmail(Guid id, string value)
        {
            Id = id;
            Email = value;
        }

        public BlackListItemEmail(string value)
        {
            Id = Guid.NewGuid();
            Email = value;
        }

        protected BlackListItemEmail() { }
    }
}
