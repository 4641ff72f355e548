 /*
  * Holds one reward rule's settings: a type string, an integer amount and the Segment it applies
  * to.
  */
 using System;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.BpmOnline.Services.Wallet;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    class ForEveryMoney
    {
        public string Type { get; set; }
        public int Amount { get; set; }
        public Segment Segment { get; set; }
    }
}
