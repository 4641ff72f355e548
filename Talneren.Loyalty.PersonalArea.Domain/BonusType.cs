/*
 * A bonus type identified by its Guid and a code; charges, expenses and bonus payments copy its Id
 * into their own type id fields.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class BonusType : BaseEntity
    {
        public string Code { get; protected set; }

        public BonusType(Guid id, string code)
        {
            Id = id;
            Code = code;
        }

        public BonusType(string code)
        {
            Id = Guid.NewGuid();
            Code = code;
        }

        public void UpdateCode(string code)
        {
            Code = code;
        }

        protected BonusType() { }
    }
}
