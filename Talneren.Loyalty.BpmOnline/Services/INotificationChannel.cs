namespace Talneren.Loyalty.BpmOnline.Services
{
    /// <summary>
    /// Описывает возможность отправки уведомлений.
    /// </summary>
    public interface INotificationChannel
    {
        /// <summary>
        /// Отправляет сообщение.
        /// </summary>
        /// <param name="senderName">Имя отправителя.</param>
        /// <param name="message">Объект сообщения.</param>
        void PostMessage(string senderName, object message);
    }
}
