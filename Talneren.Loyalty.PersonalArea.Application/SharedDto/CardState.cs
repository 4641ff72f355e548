using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
    /// <summary>
    /// Values are explicit; keep them fixed. Nothing here enforces an order of transitions.
    /// </summary>
    public enum CardState
    {
        /// <summary>
        /// Карта создана, но не подтверждена
        /// </summary>
        New = 0,
        
        /// <summary>
        /// Карта активнa и к ней привязан профиль клиента
        /// </summary>
        Activated = 1,

        /// <summary>
        /// Карта заблокирована
        /// </summary>
        Blocked = 2,
    }
}
