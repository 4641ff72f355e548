/*
 * Error kinds as an enum; ItemUnknown, the first, is the default value 0.
 */
namespace Talneren.Common.EventBusRabbitMq
{
    public enum Error
    {
        ItemUnknown,
        ErrorHost,
        ErrorUserOrPassword,
        ErrorPort
    }
}
