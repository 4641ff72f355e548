/*
 * Subscription data for one channel; Type and Reason are codes that CreateSubscriptionsService
 * resolves against storage.
 */
using System.ComponentModel.DataAnnotations;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
	[SwaggerSchema("Подписка на рассылки")]
	public class SubscriptionDto
	{
		[SwaggerSchema("Канал коммуникаций (sms, email)")]
		public Channel Channel { get; set; }

		[SwaggerSchema("Статус подписки")]
		public SubscriptionStatus Status { get; set; }

		/// <summary>
		/// Matched case-insensitively; an empty value selects the default type.
		/// </summary>
		[SwaggerSchema("Тип")]
		public string Type { get; set; }
		
		[SwaggerSchema("Категория")] 
		public string Category { get; set; }

		[SwaggerSchema("Источник")]
		[StringLength(50, MinimumLength = 1)]
		public string Source { get; set; }

		/// <summary>
		/// Looked up by code with a plain equality test.
		/// </summary>
		[SwaggerSchema("Причина отписки")]
		public string Reason { get; set; }
	}
}
