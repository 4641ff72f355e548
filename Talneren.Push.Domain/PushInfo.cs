/*
 * Holds one push notification's details, fixed at construction, and later the send outcome
 * attached by SetResult.
 */
using System;

namespace Talneren.Push.Domain
{
    public class PushInfo
    {
        /// <summary>
        /// Protected setters let only this class or subclasses change values after construction.
        /// </summary>
        public Guid Id { get; protected set; }
        public string Type { get; protected set; }
        public string Phone { get; protected set; }
        public string Title { get; protected set; }
        public string Text { get; protected set; }
        public DateTime Date { get; protected set; }
        public SendPushResult Result { get; protected set; }

        public PushInfo(Guid id, string type, string phone, string title, string text, DateTime date)
        {
            Id = id;
            Type = type;
            Phone = phone;
            Title = title;
            Text = text;
            Date = date;
        }
        /// <summary>
        /// Result stays null until this runs; a later call replaces the earlier result.
        /// </summary>
        public void SetResult(SendPushResult sendPushResult )
        {
            Result = sendPushResult;
        }
    }
}
