namespace Talneren.Loyalty.BpmOnline.Services
{
    /// <summary>
    /// Unknown is the first member, so it is the default value of an uninitialised SegmentType.
    /// </summary>
    public enum SegmentType
    {
        /// <summary>
        /// Не определенный тип сегмента.
        /// </summary>
        Unknown,

        /// <summary>
        /// Статический сегмент.
        /// </summary>
        Static,

        /// <summary>
        /// Динамический сегмент.
        /// </summary>
        Dynamic
    }
}
