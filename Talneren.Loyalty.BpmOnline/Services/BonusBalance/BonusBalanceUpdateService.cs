/*
 * Writes contact bonus balances into the BonusBalance column of the Contact table. Update takes
 * the changed balances from ContactBonusBalanceService and renders one UPDATE per contact as SQL
 * text. It joins these into batches and executes each batch on one database connection.
 * UpdateContactBalance instead runs a single update directly.
 */
using System.Collections.Generic;
using System.Text;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
	public class BonusBalanceUpdateService
	{
		private readonly UserConnection _userConnection;

		private readonly ContactBonusBalanceService _contactBonusBalanceService;

		public BonusBalanceUpdateService(
			UserConnection userConnection,
			ContactBonusBalanceService contactBonusBalanceService)
		{
			_userConnection = userConnection;
			_contactBonusBalanceService = contactBonusBalanceService;
		}

		public void Update()
		{
			var balances = _contactBonusBalanceService.GetChangedBonusBalance();
			var updates = GetUpdates(balances);
			using (var connection = _userConnection.EnsureDBConnection())
			{
				foreach (var update in updates)
				{
					connection.Execute(update);
				}
			}
		}

		public void UpdateContactBalance(ContactBalanceDto contactBalance)
		{
			GetContactBalanceUpdate(contactBalance).Execute();
		}

		private Update GetContactBalanceUpdate(ContactBalanceDto contactBalance)
		{
			return new Update(_userConnection, "Contact")
					.Set("BonusBalance", Column.Const(contactBalance.Balance))
					.Where("Id").IsEqual(Column.Const(contactBalance.ContactId))
				as Update;
		}

		private List<string> GetUpdates(List<ContactBalanceDto> balances)
		{
			// Each batch holds up to 500 statements separated by semicolons. For example, 1200
			// balances give three strings of 500, 500 and 200 statements, and an empty list gives
			// none.
			var count = 0;
			var updates = new List<string>();
			var sb = new StringBuilder();
			foreach (var balance in balances)
			{
				sb.Append(GetContactBalanceUpdate(balance).GetSqlText());
				sb.Append(";");
				count ++;
				if (count == 500)
				{
					count = 0;
					AddUpdateToList(updates, sb);
					sb.Clear();
				}
			}

			// Adds the last partial batch. This is skipped when the total is a multiple of 500,
			// because that batch was already added inside the loop.
			if (count > 0)
			{
				AddUpdateToList(updates, sb);
			}

			return updates;
		}

		private static void AddUpdateToList(List<string> updates, StringBuilder update)
		{
			// Every comma in the batch text is turned into a dot before the string is stored.
			updates.Add(update.Replace(",", ".").ToString());
		}
	}
}
