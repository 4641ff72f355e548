/*
 * Holds an account's id and number, fixed at construction; protected setters leave changes to
 * derived code only.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain
{
    public class Account : IHasId
    {
        public Guid Id { get; protected set; }
        public string Number { get; protected set; }

        public Account(Guid id, string number)
        {
            this.Id = id;
            this.Number = number;
        }

        protected Account(){}
    }
}
