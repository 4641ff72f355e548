/*
 * Data-contract record of a payment form: its name, its code and whether bonus payment is allowed
 * with it.
 */
using System.Runtime.Serialization;

namespace Talneren.Loyalty.BpmOnline.Services.Settings
{
    [DataContract]
    public class PaymentForm
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public bool IsBonusPaymentAllowed { get; set; }
    }
}
