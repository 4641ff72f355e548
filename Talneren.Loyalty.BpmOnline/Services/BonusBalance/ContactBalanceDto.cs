using System;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public class ContactBalanceDto
	{
		/// <summary>
		/// Id контакта
		/// </summary>
		public Guid ContactId { get; set; }
		
		/// <summary>
		/// Id типа бонуса
		/// </summary>
		public Guid TypeId { get; set; }
		
		/// <summary>
		/// Доступный баланс бонусов
		/// </summary>
		public double Balance { get; set; }
		
		/// <summary>
		/// Сумма доступного баланса и будущих начислений 
		/// </summary>
		public double TotalBalance { get; set; }

		/// <summary>
		/// Является ли это начисление первым? 
		/// </summary>
		public bool? IsFirstCalculation { get; set; }
	}
}
