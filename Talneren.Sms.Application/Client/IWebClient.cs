using System;
using System.Net;

namespace Talneren.Sms.Application.Client
{
    /// <summary>
    /// Sends one request and returns the whole response body as text; null headers or proxy mean
    /// the request goes out without setting them.
    /// </summary>
    public interface IWebClient
    {
        /// <summary>
        /// Отправка запроса
        /// </summary>
        /// <param name="url">Url</param>
        /// <param name="headers">Хедеры</param>
        /// <param name="proxy">Прокси</param>
        /// <returns>Содержимое ответа</returns>
        /// <exception cref="WebException">При получении ответа от сервера возникла ошибка уровня протокола. Свойство Status возвращает значение, задающее тип ошибки.</exception>
        /// <exception cref="ProtocolViolationException">Имя URI для запроса начинается с https://, и свойство ServicePoint содержит значение null.</exception>
        /// <exception cref="Exception">Ошибка создания потока чтения</exception>
        string SendRequest(string url, WebHeaderCollection headers = null, IWebProxy proxy = null);
    }
}
