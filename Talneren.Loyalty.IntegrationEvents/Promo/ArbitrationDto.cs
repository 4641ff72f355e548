/*
 * Plain data holder for three settable values, with no logic of its own.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public class ArbitrationDto
    {
        public int Priority { get; set; }
        public bool ExcludeAll { get; set; }
        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public System.Guid[] ExcludedPromos { get; set; }
    }
}
