/*
 * Stores one blacklisted phone string under a Guid key; the value is kept exactly as passed, and
 * the one-argument constructor generates the key with Guid.NewGuid.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class BlackListItemPhone
    {
        public Guid Id { get; protected set; }
        public string Phone { get; set; }

        public BlackListItemPhone(Guid id, string value)
        {
            Id = id;
            Phone = value;
        }

        public BlackListItemPhone(string value)
        {
            Id = Guid.NewGuid();
            Phone = value;
        }

        protected BlackListItemPhone()
        {
        }
    }
}
