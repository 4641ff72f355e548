namespace Talneren.Loyalty.Processing.Domain
{
    /// <summary>
    /// Тип условия получения выгоды
    /// </summary>
    public enum ConditionType
    {
        /// <summary>
        /// Общая сумма покупки
        /// </summary>
        /// <remarks>Находится в указанном диапазоне</remarks>
        IfTotalAmountInRange,
        /// <summary>
        /// На сегмент товаров
        /// </summary>
        /// <remarks>Выгодя для всех товаров</remarks>
        OnProductSegment,
        /// <summary>
        /// Еси в выбранном сегменте покупка введенное кол-во единиц из сегмента товаров
        /// </summary>
        IfExistProductInSegment,
    }
}
