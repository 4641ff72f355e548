/*
 * Builds a sample checkout for testing a promotion: a contact, a shop, an optional promo code, a
 * start time, a payment form and a delivery method, all read from the database. When the promo has
 * promo code pools it first tries a free public code, and only if none is left does the contact
 * query also join a personal code owned by that contact. Contact and shop lookups each take the
 * first row, reading the whole table when any of the promo's segment filters is marked IsAll and
 * going through the promo's segments otherwise. Any exception becomes a Default error that carries
 * its text.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Talneren.Loyalty.BpmOnline.Services.Promo;
using Talneren.Loyalty.BpmOnline.Services.SegmentFilterStorage;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class GetTestingDataService : IGetTestingDataService
    {
        private readonly UserConnection _userConnection;
        private readonly IPromoSegmentStorage _promoSegmentStorage;
        private readonly ISegmentFilterStorage _segmentFilterStorage;

        public GetTestingDataService(UserConnection userConnection, IPromoSegmentStorage promoSegmentStorage, ISegmentFilterStorage segmentFilterStorage)
        {
            _userConnection = userConnection;
            _promoSegmentStorage = promoSegmentStorage;
            _segmentFilterStorage = segmentFilterStorage;
        }

        /// <summary>
        /// Checks run in the order contact, then shop, so a missing contact is reported even if no
        /// shop would match either; the promotion is read only after both are found.
        /// </summary>
        public GetTestingDataResult GetTestingData(Guid promoId)
        {
            try
            {
                // Null means the test purchase goes without a promo code, which is the case
                // whenever the promo has no pools.
                var promoCode = (PromoCodeDto)null;

                var isPromoCodePoolsExists = IsPromoCodePoolsExists(promoId);
                if (isPromoCodePoolsExists)
                {
                    promoCode = GetSuitablePublicPromoCode(promoId);
                }

                // Example: pools are linked but every code in them has a ContactId, so the public
                // code is null, needPersonalPromoCode is true, and only contacts that own a code
                // from those pools qualify.
                var needPersonalPromoCode = isPromoCodePoolsExists && promoCode == null;

                // promoCode is passed by ref because on the personal path the contact lookup
                // replaces it with that contact's code.
                var contact = GetSuitableContact(promoId, needPersonalPromoCode, ref promoCode);

                if (contact == null)
                {
                    return new GetTestingDataResult()
                    {
                        Success = false,
                        Error = GetTestingDataError.NoSuitableContact
                    };
                }

                var shop = GetSuitableShop(promoId);

                if (shop == null)
                {
                    return new GetTestingDataResult()
                    {
                        Success = false,
                        Error = GetTestingDataError.NoSuitableShop
                    };
                }

                // If no promotion row matches, LoadPromotion returns an empty PromotionDto, so
                // Time is DateTime.MinValue and both lists are null.
                var promotion = LoadPromotion(promoId);

                // TimeString uses the round-trip O format, which writes the local UTC offset
                // because LoadPromotion returns a Local-kind value; PaymentForm and DeliveryMethod
                // take only the first entry of each list, or null when a list is null or empty.
                return new GetTestingDataResult()
                {
                    Success = true,
                    Data = new TestingData()
                    {
                        Client = contact,
                        Shop = shop,
                        PromoCode = promoCode,
                        Time = promotion.StartDate,
                        TimeString = promotion.StartDate.ToString("O"),
                        PaymentForm = promotion.PaymentForms?.FirstOrDefault(),
                        DeliveryMethod = promotion.DeliveryMethods?.FirstOrDefault()
                    }
                };
            }
            catch (Exception e)
            {
                // This also catches errors from the storages and from JSON parsing, and
                // e.ToString() keeps the stack trace in Message.
                return new GetTestingDataResult()
                {
                    Success = false,
                    Error = GetTestingDataError.Default,
                    Message = e.ToString()
                };
            }
        }

        /// <summary>
        /// Counts the pool links of the promo; any count above zero means pools exist.
        /// </summary>
        private bool IsPromoCodePoolsExists(Guid promoId)
        {
            var query = new Select(_userConnection)
                .From("SmrPromocodePoolInPromo")
                .Column(Func.Count("Id"))
                .Where("PromoId").IsEqual(Column.Parameter(promoId));

            query.SpecifyNoLockHints();

            var result = query.ExecuteScalar<int>();

            return result > 0;
        }

        /// <summary>
        /// Takes a code from any pool linked to the promo that has no ContactId; Top(1) has no
        /// ordering, so the database decides which free code comes back.
        /// </summary>
        private PromoCodeDto GetSuitablePublicPromoCode(Guid promoId)
        {
            PromoCodeDto result = null;

            var promoCodeQuery = new Select(_userConnection)
                .Top(1)
                .From("SmrPromocodePoolInPromo")
                .As("ppip")
                .Column("p", "Id")
                .Column("p", "Code")
                .InnerJoin("SmrPromocode")
                .As("p")
                .On("ppip", "PoolId").IsEqual("p", "PoolId")
                .Where("ppip", "PromoId").IsEqual(Column.Parameter(promoId))
                .And("p", "ContactId").IsNull();

            promoCodeQuery.SpecifyNoLockHints();

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = promoCodeQuery.ExecuteReader(dbExecutor))
            {
                // No free code gives null, which tells GetTestingData to look for a personal code.
                if (reader.Read())
                {
                    result = new PromoCodeDto
                    {
                        Id = reader.GetGuid(0),
                        Code = reader.GetString(1)
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// Reader columns 0 to 2 are the contact; columns 3 and 4 exist only when the query was
        /// built with needPersonalPromoCode set.
        /// </summary>
        private ContactDto GetSuitableContact(Guid promoId, bool needPersonalPromoCode, ref PromoCodeDto promoCode)
        {
            ContactDto result = null;

            var query = GetSuitableContactQuery(promoId, needPersonalPromoCode);

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = query.ExecuteReader(dbExecutor))
            {
                if (reader.Read())
                {
                    result = new ContactDto()
                    {
                        Id = reader.GetGuid(0),
                        Name = reader.GetString(1),
                        MobilePhone = reader.GetString(2)
                    };

                    // On the personal path the inner joins guarantee a code on the same row; when
                    // no row is found promoCode keeps its null from the caller.
                    if (needPersonalPromoCode)
                    {
                        promoCode = new PromoCodeDto()
                        {
                            Id = reader.GetGuid(3),
                            Code = reader.GetString(4)
                        };
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a Top(1) contact query. With an IsAll segment it reads Contact directly;
        /// otherwise it joins SmrContactSegment to the promo's SmrContactSegmentInPromo rows by
        /// segment id and then to Contact. The personal code branch adds inner joins to
        /// SmrPromocode and the pool links, so only contacts holding a code from this promo's pools
        /// are returned.
        /// </summary>
        private Select GetSuitableContactQuery(Guid promoId, bool needPersonalPromoCode)
        {
            var containsAllContacts = IsPromoContainsAllContacts(promoId);
            var promoIdParameter = Column.Parameter(promoId);


            var query = new Select(_userConnection)
                .Top(1)
                .Column("c", "Id")
                .Column("c", "Name")
                .Column("c", "MobilePhone");

            if (containsAllContacts)
            {
                query.From("Contact")
                    .As("c");
            }
            else
            {
                query.From("SmrContactSegment")
                    .As("cs")
                    .InnerJoin("SmrContactSegmentInPromo")
                    .As("csip")
                    .On("csip", "GroupId").IsEqual("cs", "SegmentId")
                    .InnerJoin("Contact")
                    .As("c")
                    .On("cs", "Id").IsEqual("c", "Id");
            }

            // Example: all contacts plus a personal code gives Contact c joined to SmrPromocode p
            // on p.ContactId = c.Id and to the pool links ppip, filtered by ppip.PromoId.
            if (needPersonalPromoCode)
            {
                query.Column("p", "Id")
                    .Column("p", "Code")
                    .InnerJoin("SmrPromocode")
                    .As("p")
                    .On("p", "ContactId").IsEqual("c", "Id")
                    .InnerJoin("SmrPromocodePoolInPromo")
                    .As("ppip")
                    .On("ppip", "PoolId").IsEqual("p", "PoolId")
                    .Where("ppip", "PromoId").IsEqual(promoIdParameter);

                // The WHERE was already opened for ppip, so the segment link filter on csip is
                // chained with And.
                if (!containsAllContacts)
                {
                    query.And("csip", "PromoId").IsEqual(promoIdParameter);
                }
            }
            else if (!containsAllContacts)
            {
                // Nothing has opened the WHERE on this path, so the segment link filter starts it;
                // in the all-contacts case without a personal code there is no filter at all.
                query.Where("csip", "PromoId").IsEqual(promoIdParameter);
            }

            query.SpecifyNoLockHints();

            return query;
        }

        /// <summary>
        /// Example: a promo with no contact segments gets no filters, so Any returns false and the
        /// segment join finds no rows, which ends in NoSuitableContact.
        /// </summary>
        private bool IsPromoContainsAllContacts(Guid promoId)
        {
            var contactSegmentIds =
                _promoSegmentStorage.GetSegmentIdsInPromos("SmrContactSegmentInPromo", new Guid[] { promoId });

            var contactSegmentFilters =
                _segmentFilterStorage.LoadSegmentFilters("Contact", contactSegmentIds);

            return contactSegmentFilters.Any(f => f.IsAll);
        }

        /// <summary>
        /// Shops reached through segments are tried first; shops linked directly through ShopId are
        /// the fallback, and null comes back only when both find nothing.
        /// </summary>
        private ShopDto GetSuitableShop(Guid promoId)
        {
            return GetSuitableShopFromSegment(promoId) ??
                   GetSuitableShopFromPromotion(promoId);
        }

        private ShopDto GetSuitableShopFromSegment(Guid promoId)
        {
            ShopDto result = null;

            var query = GetSuitableShopFromSegmentQuery(promoId);

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = query.ExecuteReader(dbExecutor))
            {
                if (reader.Read())
                {
                    result = new ShopDto()
                    {
                        Id = reader.GetGuid(0),
                        Name = reader.GetString(1),
                        Code = reader.GetString(2)
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// Same shape as the contact query: the whole SmrShop table when any shop segment is IsAll,
        /// otherwise shops in the promo's shop segments.
        /// </summary>
        private Select GetSuitableShopFromSegmentQuery(Guid promoId)
        {
            var containsAllShops = IsPromoContainsAllShops(promoId);

            var query = new Select(_userConnection)
                .Top(1)
                .Column("s", "Id")
                .Column("s", "Name")
                .Column("s", "Code");

            if (containsAllShops)
            {
                query.From("SmrShop")
                    .As("s");
            }
            else
            {
                query.From("SmrShopSegment")
                    .As("ss")
                    .InnerJoin("SmrShopSegmentInPromo")
                    .As("ssip")
                    .On("ssip", "GroupId").IsEqual("ss", "SegmentId")
                    .InnerJoin("SmrShop")
                    .As("s")
                    .On("ss", "Id").IsEqual("s", "Id")
                    .Where("ssip", "PromoId").IsEqual(Column.Parameter(promoId));
            }

            query.SpecifyNoLockHints();

            return query;
        }

        /// <summary>
        /// Shop filters are loaded under the SmrShop schema, and one IsAll filter among them opens
        /// every shop.
        /// </summary>
        private bool IsPromoContainsAllShops(Guid promoId)
        {
            var shopSegmentIds =
                _promoSegmentStorage.GetSegmentIdsInPromos("SmrShopSegmentInPromo", new Guid[] { promoId });

            var shopSegmentFilters =
                _segmentFilterStorage.LoadSegmentFilters("SmrShop", shopSegmentIds);

            return shopSegmentFilters.Any(f => f.IsAll);
        }

        /// <summary>
        /// Joins SmrShop straight to SmrShopSegmentInPromo through its ShopId column, so a shop
        /// linked to the promo on its own, not through a segment, is still found.
        /// </summary>
        private ShopDto GetSuitableShopFromPromotion(Guid promoId)
        {
            ShopDto result = null;

            var query = new Select(_userConnection)
                .Top(1)
                .From("SmrShop")
                .As("s")
                .Column("s", "Id")
                .Column("s", "Name")
                .Column("s", "Code")
                .InnerJoin("SmrShopSegmentInPromo")
                .As("ssip")
                .On("s", "Id").IsEqual("ssip", "ShopId")
                .Where("ssip", "PromoId").IsEqual(Column.Parameter(promoId));

            query.SpecifyNoLockHints();

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = query.ExecuteReader(dbExecutor))
            {
                if (reader.Read())
                {
                    result = new ShopDto()
                    {
                        Id = reader.GetGuid(0),
                        Name = reader.GetString(1),
                        Code = reader.GetString(2)
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty PromotionDto when the id has no row, and otherwise fills all three
        /// fields from that row.
        /// </summary>
        private PromotionDto LoadPromotion(Guid promoId)
        {
            var promotion = new PromotionDto();

            var query = new Select(_userConnection)
                .From("SmrPromotion")
                .Column("StartDate")
                .Column("StartTime")
                .Column("PaymentForms")
                .Column("DeliveryMethods")
                .Where("Id").IsEqual(Column.Parameter(promoId));

            query.SpecifyNoLockHints();

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = query.ExecuteReader(dbExecutor))
            {
                if (reader.Read())
                {
                    // ToLocalTime treats an Unspecified-kind value as UTC, so the stored date is
                    // read as UTC and shifted to the server's zone.
                    var startDate = reader.GetDateTime(0);
                    startDate = startDate.ToLocalTime();

                    if (!reader.IsDBNull(1))
                    {
                        // StartTime is added as a minute count, for example a StartTime of 10:30
                        // gives TotalMinutes 630; a NULL StartTime leaves the converted date as it
                        // is.
                        startDate = startDate.AddMinutes(((TimeSpan)reader.GetValue(1)).TotalMinutes);
                    }

                    promotion.StartDate = startDate;
                    // Both columns hold JSON string arrays; a JSON null gives a null array, which
                    // GetTestingData's ?. handles.
                    promotion.PaymentForms = JsonConvert.DeserializeObject<string[]>(reader.GetString(2));
                    promotion.DeliveryMethods = JsonConvert.DeserializeObject<string[]>(reader.GetString(3));
                }
            }

            return promotion;
        }
    }
}
