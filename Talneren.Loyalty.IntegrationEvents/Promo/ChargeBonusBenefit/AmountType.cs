namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit;

/// <summary>
/// Тип суммы бонуса
/// </summary>
public enum AmountType
{
    /// <summary>
    /// В процентах
    /// </summary>
    Percent,
    /// <summary>
    /// В абсолютных единицах
    /// </summary>
    Const,
}
