/*
 * Represents a discount as a whole-number percent, set only through the constructor or the Empty
 * factory.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    /// <summary>
    /// Скидка
    /// </summary>
    public class Discount: IValueObject
    {
        public Discount(int percent)
        {
            this.Percent = percent;
        }

        /// <summary>
        /// Процент скидки
        /// </summary>
        public int Percent { get; protected set; }

        /// <summary>
        /// Пустаая скидка
        /// </summary>
        /// <returns></returns>
        public static Discount Empty()
        {
            // Returns Percent 0 through the protected constructor; PurchaseBenefit uses it to fill
            // the discount slot of its charge-bonus and bonus-payment benefits.
            return new Discount
            {
                Percent = 0
            };
        }

        protected Discount()
        {
            
        }
    }
}
