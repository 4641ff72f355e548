/*
 * Holds fixed identifiers and names for the loyalty integration: one schema identifier, table and
 * schema names, grouped Guid lookup values for payment, delivery, promotion, bonus, purchase,
 * subscription and card records, request paths, error codes, and logging and job settings. The
 * file has no behaviour. The nested static classes group values by subject, so callers write names
 * such as Constants.PromoStatus.Draft. Guid fields are static readonly and are parsed before their
 * holding class is first used, while const strings and ints are copied into calling code when it
 * is compiled.
 */
using System;

namespace Talneren.Loyalty.BpmOnline
{
	public static class Constants
	{
		/// <summary>
		/// Static readonly rather than const because Guid cannot be a compile-time constant. These
		/// values therefore cannot appear in switch case labels or attribute arguments, and callers
		/// compare them with == or Equals.
		/// </summary>
		public static readonly Guid PromotionSchemaUid = new Guid("6dfae76c-c578-4451-a07a-6a0985769866");
		/// <summary>
		/// The literal already contains the Smr text held in SmrPrefix. The two are not linked, so
		/// changing SmrPrefix leaves this name, PaymentFormsTable and Schema.Shop unchanged.
		/// </summary>
		public const string SettingsTableName = "SmrProcessingSettings";
		public const string PaymentFormsTable = "SmrPaymentForm";
		public const string SmrPrefix = "Smr";

		public static class PaymentForm
		{
			/// <summary>
			/// Guid(string) parsing ignores letter case. The upper-case literals here and the
			/// lower-case PromotionSchemaUid and PromotionGroups.Root all give values that compare
			/// by value alone.
			/// </summary>
			public static readonly Guid FullPayment = new Guid("92D75F85-32B3-4B66-886D-BDDFEDC78B68");
			public static readonly Guid Credit = new Guid("628FE34D-17C5-4E46-B9B7-AA246E6B8CBB");
			public static readonly Guid InstallmentPlan = new Guid("DDBAFD6C-4E8D-43E6-B983-889FE3240AC6");
		}

		public static class DeliveryMethod
		{
			public static readonly Guid Pickup = new Guid("C03B3C55-673E-487C-8E07-B39E5942D1DE");
			public static readonly Guid Courier = new Guid("8F25CC93-0530-4309-A010-3D42FB8993AD");
			public static readonly Guid TransportCompany = new Guid("DBCC33B9-A178-4070-A6F8-1E23190000D4");
		}

		public static class FolderType
		{
			public static readonly Guid Dynamic = new Guid("65CA0946-0084-4874-B117-C13199AF3B95");
			public static readonly Guid Static = new Guid("9DC5F6E6-2A61-4DE8-A059-DE30F4E74F24");
		}

		public static class PromoStatus
		{
			/// <summary>
			/// Each status is a separate Guid field, not an enum member. There is no ordering or
			/// range between Draft, Launching, Launched, Stopped and Completed, so they can only be
			/// tested for equality.
			/// </summary>
			public static readonly Guid Draft = new Guid("248A2C40-4301-4896-8D90-A349A7C4A832");
			public static readonly Guid Launching = new Guid("D1EAB17E-292C-4ACD-81BB-0FF7BDFBC358");
			public static readonly Guid Launched = new Guid("1FC574D2-6721-4D62-8B6A-C6B4B03C0C45");
			public static readonly Guid Stopped = new Guid("F8475255-221C-463D-9BFE-7849AAEE1DAD");
			public static readonly Guid Completed = new Guid("EE6979FD-7FB6-4235-80A7-D13AC1CD8372");
		}

		public static class BenefitType
		{
			public static readonly Guid Discount = new Guid("C1E9E4D5-FBC8-47D0-AF3C-FA765111C156");
			public static readonly Guid Bonus = new Guid("E77A40D1-5770-4EFD-8357-896806FD553E");
			public static readonly Guid AllowBonusPayment = new Guid("D3E148A3-7CB1-4F04-AF8A-C8DFA7962DA7");
		}

		public static class PaymentMethod
		{
			public static readonly Guid Bonuses = new Guid("28DD43FE-6F46-4095-9F34-169AC10C1EA9");
			public static readonly Guid Cash = new Guid("3BB53F76-1943-41BA-A3C5-3DE0BD648C13");
			public static readonly Guid CreditCard = new Guid("05C0AF23-CAF3-46C3-9AC4-F58561CDA9EE");
			public static readonly Guid GiftCard = new Guid("D11EDDDC-74D2-4FA7-96E0-BBA984F825FF");
			public static readonly Guid PromoGiftCard = new Guid("ABF561A2-56E0-4DF5-9B19-739709058D87");
			public static readonly Guid PaymentOrder = new Guid("7EABA902-DA21-4E61-8C87-91D56E369971");
		}

		public static class CardState
		{
			public static readonly Guid New = new Guid("4058FC82-DD15-471E-8990-A4C01941BFF2");
			public static readonly Guid Activated = new Guid("EF6E31F0-1897-46DE-A32A-3DC95051A719");
			public static readonly Guid Blocked = new Guid("5CAFD033-D179-4D4F-9F7E-BD5244B56F43");
		}

		public static class AddressType
		{
			public static readonly Guid Shipping = new Guid("760BF68C-4B6E-DF11-B988-001D60E938C6");
		}

		public static class Gender
		{
			public static readonly Guid Male = new Guid("EEAC42EE-65B6-DF11-831A-001D60E938C6");
			public static readonly Guid Female = new Guid("FC2483F8-65B6-DF11-831A-001D60E938C6");
		}

		public static class BonusSource
		{
			public static readonly Guid Manually = new Guid("1E65EABF-78BA-4CCF-989A-030C42DB15AB");
			public static readonly Guid Campaign = new Guid("144A96C4-4B8A-4D5D-8301-9124E751F54B");
			public static readonly Guid Purchase = new Guid("6E520125-5FE1-4C70-967C-A6535AE7E892");
			public static readonly Guid ReferralProgram = new Guid("0D18C66F-4337-45D5-A7EC-EEB9D45EAEF0");
		}

		public static class BonusType
		{
			public static readonly Guid Main = new Guid("68A2D90C-A55D-4921-A0D6-562202D3810D");
		}

		public static class BonusMovementOperation
		{
			public static readonly Guid Expense = new Guid("62463564-5F9D-4B6C-800A-3D9DED9EC60D");
			public static readonly Guid Accrual = new Guid("3FD051EE-101B-4B01-834C-517999BAB26D");
		}

		public static class PurchaseStatus
		{
			public static readonly Guid New = new Guid("28C54ED8-239B-4CF2-80C1-39647DECE561");
			public static readonly Guid PartiallyPaid = new Guid("9E2DCD7D-57A2-4630-8A45-ECD7CC3128F2");
			public static readonly Guid Completed = new Guid("73D7CE37-5660-456A-B32D-26634E23CBFD");
			public static readonly Guid Canceled = new Guid("E75FE6EB-BF00-4025-BB96-E5C17708D69D");
		}

		public static class BulkEmailType
		{
			public static readonly Guid Newsletter = new Guid("977B988A-9E3D-47DA-B818-6B5E5DAE0281");
			public static readonly Guid InformationMaterial = new Guid("BB1324D5-C18A-473A-8515-B65309F70EE2");
			public static readonly Guid Trigger = new Guid("939D089B-0243-4F3E-8D05-7829A67DFCF0");
			public static readonly Guid Promo = new Guid("6C002E5F-7A13-44FE-ABA0-BE39FDF63351");
			public static readonly Guid Service = new Guid("FAF9517F-ABCE-45B5-88E9-D7DA928BE616");
		}

		public static class SubscriptionChannel
		{
			public static readonly Guid Email = new Guid("900EB835-3503-42F2-AC85-A0322ACEC8BD");
			public static readonly Guid Sms = new Guid("B69D6C11-FC63-4D55-A559-7A4CC419F27D");
			public static readonly Guid Push = new Guid("F6C4A36C-3D2B-450D-9618-FD70BD91678E");
			public static readonly Guid Viber = new Guid("8E892AE5-6523-434D-A73E-A47E2208A8D9");
			public static readonly Guid Telegram = new Guid("97B3C342-9017-47C6-9319-54A56233CADD");
		}

		public static class BulkEmailSubsStatus
		{
			public static readonly Guid Subscribed = new Guid("1A5CD9B8-B999-4B65-B8A8-BD3168792128");
			public static readonly Guid Unsubscribed = new Guid("C8947F80-A374-412A-BBC8-EA9068A8B78E");
			public static readonly Guid NeedConfirmation = new Guid("B320EE5F-F3D1-4D30-AE61-EB4C77B23432");
		}

		public static class DiscountType
		{
			public static readonly Guid Promotion = new Guid("10CB975E-EF6F-4130-AE71-7E5BC1BAA942");
			public static readonly Guid SpentBonus = new Guid("085BB665-81FD-4808-9AC6-66EF5C38A497");
		}

		public static class ProcessingMethod
		{
			/// <summary>
			/// These paths are static readonly strings, not const. Unlike the const members of
			/// Jobs, Logger, Operation and Schema, they are read at run time, so a changed value
			/// takes effect without rebuilding assemblies that reference them.
			/// </summary>
			public static readonly string Calculate = "/purchase/calculate";
			public static readonly string Confirm = "/purchase/confirm";
		}

		public static class PromotionTestingError
		{
			/// <summary>
			/// Plain string codes. The == operator on strings compares them ordinally and
			/// case-sensitively.
			/// </summary>
			public static readonly string ConnectFailure = "connect_failure";
			public static readonly string IncorrectProcessingAddress = "incorrect_processing_address";
		}

		public static class PromotionGroups
		{
			public static readonly Guid Root = new Guid("9b44380d-dab2-4e5b-a3c7-9f5cf9d9bee8");
		}

		public static class Jobs
		{
			/// <summary>
			/// Because this is a const int, its value 5 is built into each caller when that caller
			/// is compiled. An edit here reaches other assemblies only after they are rebuilt.
			/// </summary>
			public const int SendToEventBusIntervalInSeconds = 5;
			public const string SendToEventBusJobGroup = "SendToEventBusJobGroup";
		}

		public static class Logger
		{
			/// <summary>
			/// Logger&lt;T&gt; passes this name to LogManager.GetLogger, so every Logger&lt;T&gt;
			/// writes to the same logger named Loyalty whatever T is.
			/// </summary>
			public const string LoyaltyLoggerName = "Loyalty";
		}

		public static class Operation
		{
			public const string CanStartPromotion = "CanStartPromotion";
		}

		public static class Schema
		{
			/// <summary>
			/// Of these three names, only Shop carries the Smr prefix, and it is written into the
			/// literal rather than built from SmrPrefix.
			/// </summary>
			public const string Contact = "Contact";
			public const string Product = "Product";
			public const string Shop = "SmrShop";
		}
	}
}
