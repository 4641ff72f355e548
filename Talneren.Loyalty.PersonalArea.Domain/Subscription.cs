using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Subscription
    {
        /// <summary>
        /// Уникальный код
        /// </summary>
        public Guid Id { get; protected set; }
        /// <summary>
        /// Тип канала подписки - email, телефон и т.д.
        /// </summary>
        public Channel Channel { get; set; }
        /// <summary>
        /// Статус подписки - подтверждена/неподтверждена/не подписан
        /// </summary>
        public SubscriptionStatus Status { get; set; }
        /// <summary>
        /// Тип подписки - информация/новости/акции/сервис/триггеры
        /// </summary>
        public SubscriptionType Type { get; set; }
        /// <summary>
        /// Канал подписки - новости партнёра и т.д.
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// канал подписки - анкета ПП (программа)
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// Причина отписки
        /// </summary>
        public UnsubscribeReason Reason { get; set; }
        /// <summary>
        /// Код причины отписки
        /// </summary>
        public Guid? ReasonId { get; set; }

        /// <summary>
        /// Generates a fresh Id on every call; use the other constructor to keep an existing one.
        /// </summary>
        public Subscription(Channel channel, 
            SubscriptionStatus status,
            string category,
            string source,
            SubscriptionType? type = SubscriptionType.Info, 
            UnsubscribeReason reason = default)
            : this(Guid.NewGuid(), channel, status, category, source, type, reason)
        {

        }

        public Subscription(Guid id, Channel channel, SubscriptionStatus status, string category, string source, SubscriptionType? type = SubscriptionType.Info, UnsubscribeReason reason = default)
        {
            Id = id;
            Channel = channel;
            // An explicitly passed null type falls back to Info, just like an omitted one.
            Type = type ?? SubscriptionType.Info;
            Status = status;
            Category = category;
            Source = source;
            Reason = reason;
            // ReasonId is copied from the reason only here; a null reason gives a null ReasonId,
            // and assigning Reason later leaves ReasonId unchanged.
            ReasonId = reason?.Id;
        }

#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        /// <summary>
        /// Sets nothing, so Category, Source and Reason stay null until assigned.
        /// </summary>
        protected Subscription()
#pragma warning restore CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        {

        }
    }

    /// <summary>
    /// Members are numbered from 0 in declaration order, so inserting or reordering them changes
    /// existing values.
    /// </summary>
    public enum SubscriptionStatus
    {
        Subscribed,
        NeedConfirmation,
        Unsubscribed
    }

    /// <summary>
    /// Info is value 0, so it is also the default of an unset SubscriptionType.
    /// </summary>
    public enum SubscriptionType
    {
        Info,
        News,
        Promo,
        Trigger,
        Service
    }
}
