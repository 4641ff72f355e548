using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Name of the action that brought the bonuses
    /// </summary>
    public class BonusType : BaseEntity
    {
        public string Code { get; set; }

        public bool AllowRefunds { get; set; }

        /// <summary>
        /// No parameterless constructor here. AllowRefunds is false when omitted.
        /// </summary>
        public BonusType(Guid id, string code, bool allowRefunds = false)
        {
            Id = id;
            Code = code;
            AllowRefunds = allowRefunds;
        }
    }
}
