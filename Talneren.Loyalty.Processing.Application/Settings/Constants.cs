/*
 * Holds shared string constants for the loyalty processing application, grouped in a nested
 * Configuration class.
 */
namespace Talneren.Loyalty.Processing.Application.Settings
{
    public static class Constants
    {
        /// <summary>
        /// Each value is its field's name in upper-case snake case, for example
        /// MoneyToBonusPointRatio becomes "MONEY_TO_BONUS_POINT_RATIO".
        /// </summary>
        public static class Configuration
        {
            public static string BonusPointActivationPeriod = "BONUS_POINT_ACTIVATION_PERIOD";
            public static string MoneyToBonusPointRatio = "MONEY_TO_BONUS_POINT_RATIO";
            public static string AvailableBonusesPercent = "AVAILABLE_BONUSES_PERCENT";
            public static string CashBoxSmsTemplate = "CASH_BOX_SMS_TEMPLATE";
            public static string NeedSendSmsFromCashBox = "NEED_SEND_SMS_FROM_CASH_BOX";
            public static string CashBoxSmsSenderName = "CASH_BOX_SMS_SENDER_NAME";
        }
    }
}
