/*
 * Checks the BpmOnline package helpers directly, with no storage or messaging: promo-code
 * generation from a regular-expression pattern, the bonus balance worked out from charges and
 * expenses at a given moment, the id converters for subscription channels, statuses and genders,
 * and the conversion of imported spreadsheet rows into bonus records. Each test builds its inputs
 * inline and asserts only on return values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Talneren.Loyalty.BpmOnline;
using Talneren.Loyalty.BpmOnline.Handlers.Contact;
using Talneren.Loyalty.BpmOnline.Import.Bonus;
using Talneren.Loyalty.BpmOnline.Import.Parser;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;
using Talneren.Loyalty.BpmOnline.Services.Promocodes;
using Talneren.Loyalty.BpmOnline.Services.Subscription;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Xunit;

namespace Talneren.Loyalty.BpmOnline.Tests
{
    public class PackageRulesTests
    {
        [Fact]
        public void GenerateCodeService_MakesUniqueCodesOfThePatternAndRefusesAFullPool()
        {
            var service = new GenerateCodeService();
            // The anchored pattern allows 1 × 10 × 10 × 2 = 200 strings, which is the count
            // CalculateVariations must report.
            const string pattern = "^A[0-9]{2}[XY]$";
            Assert.Equal(200UL, service.CalculateVariations(pattern));
            // An unbounded quantifier such as + makes the count infinite, and the service is
            // expected to report that as ulong.MaxValue.
            Assert.Equal(ulong.MaxValue, service.CalculateVariations("A[0-9]+"));

            // The caller owns the set of taken codes. The test adds each new code itself, so Add
            // returning true proves the code differs from every earlier one and that
            // TryGenerateUnique did not add it first.
            var existing = new HashSet<string>();
            for (var i = 0; i < 20; i++)
            {
                Assert.True(service.TryGenerateUnique(pattern, existing, out var code));
                Assert.Matches(new Regex(pattern), code);
                Assert.True(existing.Add(code));
            }

            // B[12] has exactly two variations and both are taken, so nothing is left and the
            // generator must return false.
            var full = new HashSet<string> { "B1", "B2" };
            Assert.False(service.TryGenerateUnique("B[12]", full, out _));
        }

        [Fact]
        public void BonusBalance_SpendsChargesFirstToExpireAndDropsExpiredOnes()
        {
            var day = new DateTime(2024, 1, 1);
            // The local functions return fresh lists on every call, so no CalculateBalance call
            // can see lists altered by an earlier one.
            List<ChargeDto> Charges() => new List<ChargeDto>
            {
                new ChargeDto { Amount = 100, StartDate = day, FinishDate = day.AddDays(10) },
                new ChargeDto { Amount = 50, StartDate = day.AddDays(1), FinishDate = day.AddDays(30) },
                new ChargeDto { Amount = 70, StartDate = day.AddDays(20), FinishDate = day.AddDays(40) }
            };
            // The single expense of 120 on day 5 uses up all 100 of the first charge and 20 of the
            // second, leaving 30 on the second. On day 25 that 30 plus the third charge's 70 gives
            // 100.
            List<ExpenseDto> Expenses() => new List<ExpenseDto> { new ExpenseDto { Amount = 120, Date = day.AddDays(5) } };

            // Day 6: the expense takes all 100 of the first charge (it expires first) and 20 of the second.
            Assert.Equal(30, CalculateBonusBalanceService.CalculateBalance(Charges(), Expenses(), day.AddDays(6)));
            // Day 25: the first charge has expired; the third is active.
            Assert.Equal(100, CalculateBonusBalanceService.CalculateBalance(Charges(), Expenses(), day.AddDays(25)));
            // Before activation nothing counts; an expense after the date is ignored.
            Assert.Equal(0, CalculateBonusBalanceService.CalculateBalance(Charges(), Expenses(), day));
            // On day 3 the first two charges are active, giving 100 + 50 = 150, and the day-5
            // expense is not yet counted. The zero expected on day 0 matters because the first
            // charge starts exactly on that date, so a start equal to the date does not yet count.
            Assert.Equal(150, CalculateBonusBalanceService.CalculateBalance(Charges(), Expenses(), day.AddDays(3)));
        }

        [Fact]
        public void Converters_MapChannelsStatusesAndGenders()
        {
            var converter = new SubscriptionConverter();
            // Each channel and status must survive a round trip to its id and back. An unknown id
            // or Guid.Empty must map to null.
            foreach (var channel in new[] { Channel.Email, Channel.Sms, Channel.Push, Channel.Viber, Channel.Telegram })
            {
                Assert.Equal(channel, converter.ConvertToChannel(converter.ConvertToId(channel)));
            }
            foreach (var status in new[] { SubscriptionStatus.Subscribed, SubscriptionStatus.NeedConfirmation, SubscriptionStatus.Unsubscribed })
            {
                Assert.Equal(status, converter.ConvertToStatus(converter.ConvertToId(status)));
            }
            Assert.Null(converter.ConvertToChannel(Guid.NewGuid()));
            Assert.Null(converter.ConvertToStatus(Guid.Empty));

            Assert.Equal(Gender.Male, GenderConverter.FromId(Constants.Gender.Male));
            Assert.Equal(Gender.Female, GenderConverter.FromId(Constants.Gender.Female));
            Assert.Null(GenderConverter.FromId(Guid.Empty));
        }

        [Fact]
        public void BonusImportRows_ParseNumbersDatesAndOADatesAndRefuseAWrongTemplate()
        {
            var utils = new ExcelParsingUtils();
            // Numbers and dates are written with CurrentCulture, so the test expects the parser to
            // read them in the current culture whatever the machine's separators.
            var amount = 12.5.ToString(CultureInfo.CurrentCulture);
            var date = new DateTime(2024, 3, 1);
            var rows = new List<List<ImportDataDto>>
            {
                new List<ImportDataDto>
                {
                    // Column H carries the finish date as an OLE Automation serial number rather
                    // than text, and column Z is extra. The converter must read the first and skip
                    // the second.
                    new ImportDataDto("A", "+70000000001"), new ImportDataDto("D", "main"), new ImportDataDto("E", "Начисление"),
                    new ImportDataDto("F", amount), new ImportDataDto("G", date.ToString(CultureInfo.CurrentCulture)),
                    new ImportDataDto("H", date.AddDays(30).ToOADate().ToString(CultureInfo.CurrentCulture)), new ImportDataDto("Z", "ignored")
                }
            };

            var bonus = new ImportDataToBonusDataConverter().GetBonuses(rows).Single();
            Assert.Equal("+70000000001", bonus.MobilePhone);
            Assert.Equal("main", bonus.TypeCode);
            Assert.Equal(12.5, bonus.Amount);
            Assert.Equal(date, bonus.StartDate);
            Assert.Equal(date.AddDays(30), bonus.FinishDate);
            Assert.Null(bonus.ExpenseDate);
            Assert.Null(utils.GetDouble("abc"));
            Assert.Null(utils.GetDateTime("not a date"));

            // A row without the amount column counts as the wrong template: Import must report
            // failure with that message instead of throwing.
            var noAmount = new List<List<ImportDataDto>> { new List<ImportDataDto> { new ImportDataDto("A", "+7"), new ImportDataDto("G", "2024-01-01") } };
            var result = new BonusImportService(null).Import(noAmount);
            Assert.False(result.Success);
            Assert.Equal("Выбран некорректный шаблон", result.Message);
        }
    }
}
