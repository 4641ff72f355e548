/*
 * Duplicates a promotion in the database: a new SmrPromotion row is built from the source row by
 * an INSERT ... SELECT, then the source's rows in four link tables (shop segments, contact
 * segments, promocode pools, purchase benefits) are re-inserted under the new id. Both Copy
 * overloads give the copy the caller's name, Draft status, the source's parent group, and a
 * priority one above the group's current maximum. The group and the maximum priority are read
 * through IPromotionGroupStorage before the insert. Each statement runs on its own through the
 * shared UserConnection, and the new promotion id is returned.
 */
using System;
using Talneren.Loyalty.BpmOnline.Services.PromotionGroup;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services
{
    public class PromoCopyService
    {
        private readonly UserConnection _userConnection;
        private readonly IPromotionGroupStorage _promotionGroupStorage;

        public PromoCopyService(UserConnection userConnection, IPromotionGroupStorage promotionGroupStorage)
        {
            _userConnection = userConnection;
            _promotionGroupStorage = promotionGroupStorage;
        }

        /// <summary>
        /// Copies dates and weekday flags unchanged from the source and always copies benefits. If
        /// a later step throws, rows already inserted by earlier steps are not removed by this
        /// method.
        /// </summary>
        public Guid Copy(Guid promoId, string name)
        {
            var newId = Guid.NewGuid();
            // The promotion row is written first. The link copies after it only use newId as a
            // constant, and none of them reads another's output.
            CopySmrPromotion(promoId, name, newId);
            CopySmrShopSegmentInPromo(promoId, newId);
            CopySmrContactSegmentInPromo(promoId, newId);
            CopySmrPromocodePoolInPromo(promoId, newId);
            CopySmrPurchaseBenefit(promoId, newId);
            return newId;
        }

        /// <summary>
        /// Same copy as the other overload, but StartDate and FinishDate come from the arguments
        /// instead of the source row. Passing copyBenefits=false leaves the new promotion with no
        /// SmrPurchaseBenefit rows.
        /// </summary>
        public Guid Copy(Guid promoId, string name, DateTime startDate, DateTime finishDate, bool copyBenefits = true)
        {
            var newPromoId = Guid.NewGuid();
            CopySmrPromotion(promoId, name, newPromoId, startDate, finishDate);
            CopySmrShopSegmentInPromo(promoId, newPromoId);
            CopySmrContactSegmentInPromo(promoId, newPromoId);
            CopySmrPromocodePoolInPromo(promoId, newPromoId);
            if (copyBenefits)
            {
                CopySmrPurchaseBenefit(promoId, newPromoId);
            }

            return newPromoId;
        }

        /// <summary>
        /// INSERT ... SELECT that re-inserts every benefit row of promoId with PromoId replaced by
        /// newId. Set names pair with the Select columns by position, so the parameter column fills
        /// PromoId and Data is copied as-is. A source with no benefits inserts nothing.
        /// </summary>
        private void CopySmrPurchaseBenefit(Guid promoId, Guid newId)
        {
            new InsertSelect(_userConnection)
                .Into("SmrPurchaseBenefit")
                .Set(new[]
                {
                    "PromoId",
                    "Data",
                })
                .FromSelect(new Select(_userConnection)
                    .Column(Column.Parameter(newId))
                    .Column("Data")
                    .From("SmrPurchaseBenefit")
                    .Where("PromoId")
                    .IsEqual(Column.Parameter(promoId)))
                .Execute();
        }

        /// <summary>
        /// Same pattern for promocode pool links: each (promoId, PoolId) row becomes (newId,
        /// PoolId), so the copy points at the same pools.
        /// </summary>
        private void CopySmrPromocodePoolInPromo(Guid promoId, Guid newId)
        {
            new InsertSelect(_userConnection)
                .Into("SmrPromocodePoolInPromo")
                .Set(new[]
                {
                    "PromoId",
                    "PoolId",
                })
                .FromSelect(new Select(_userConnection)
                    .Column(Column.Parameter(newId))
                    .Column("PoolId")
                    .From("SmrPromocodePoolInPromo")
                    .Where("PromoId")
                    .IsEqual(Column.Parameter(promoId)))
                .Execute();
        }

        /// <summary>
        /// Same pattern for contact segment links; the copy points at the same GroupId segments.
        /// </summary>
        private void CopySmrContactSegmentInPromo(Guid promoId, Guid newId)
        {
            new InsertSelect(_userConnection)
                .Into("SmrContactSegmentInPromo")
                .Set(new[]
                {
                    "PromoId",
                    "GroupId",
                })
                .FromSelect(new Select(_userConnection)
                    .Column(Column.Parameter(newId))
                    .Column("GroupId")
                    .From("SmrContactSegmentInPromo")
                    .Where("PromoId")
                    .IsEqual(Column.Parameter(promoId)))
                .Execute();
        }

        /// <summary>
        /// Shop segment rows carry both GroupId and ShopId, and both are copied, so each source row
        /// yields exactly one new row.
        /// </summary>
        private void CopySmrShopSegmentInPromo(Guid promoId, Guid newId)
        {
            new InsertSelect(_userConnection)
                .Into("SmrShopSegmentInPromo")
                .Set(new[]
                {
                    "PromoId",
                    "GroupId",
                    "ShopId",
                })
                .FromSelect(new Select(_userConnection)
                    .Column(Column.Parameter(newId))
                    .Column("GroupId")
                    .Column("ShopId")
                    .From("SmrShopSegmentInPromo")
                    .Where("PromoId")
                    .IsEqual(Column.Parameter(promoId)))
                .Execute();
        }
        
        /// <summary>
        /// Builds the new SmrPromotion row from the source row. Set names and Select columns are
        /// matched by position, so both lists must be edited together. Id, Name, Priority, StatusId
        /// and GroupId come from parameters; every other column comes from the source row with Id =
        /// promoId.
        /// </summary>
        private void CopySmrPromotion(Guid promoId, string name, Guid newId)
        {
            var parentGroupId = _promotionGroupStorage.LoadPromo(promoId).ParentGroupId;
            // Places the copy after the group's current members: a maximum priority of 5 in the
            // parent group gives the copy 6.
            var priority = _promotionGroupStorage.GetMaxGroupPriority(parentGroupId) + 1;
            // If no SmrPromotion row has Id = promoId, the SELECT yields no rows and this
            // statement inserts nothing.
            new InsertSelect(_userConnection)
                .Into("SmrPromotion")
                .Set(new[]
                {
                    "Id",
                    "Name",
                    "Description",
                    "Priority",
                    "StatusId",
                    "PaymentForms",
                    "StartDate",
                    "FinishDate",
                    "Monday",
                    "Tuesday",
                    "Wednesday",
                    "Thursday",
                    "Friday",
                    "Saturday",
                    "Sunday",
                    "DeliveryMethods",
                    "GroupId",
                })
                .FromSelect(new Select(_userConnection)
                    .Column(Column.Parameter(newId))
                    .Column(Column.Parameter(name))
                    .Column("Description")
                    .Column(Column.Parameter(priority))
                    .Column(Column.Parameter(Constants.PromoStatus.Draft))
                    .Column("PaymentForms")
                    .Column("StartDate")
                    .Column("FinishDate")
                    .Column("Monday")
                    .Column("Tuesday")
                    .Column("Wednesday")
                    .Column("Thursday")
                    .Column("Friday")
                    .Column("Saturday")
                    .Column("Sunday")
                    .Column("DeliveryMethods")
                    .Column(Column.Parameter(parentGroupId))
                    .From("SmrPromotion")
                    .Where("Id")
                    .IsEqual(Column.Parameter(promoId)))
                .Execute();
        }

        /// <summary>
        /// Same parameters and copied columns as the other variant, except that StartDate and
        /// FinishDate are parameters. Their place in Set moved to match the Select, and the two
        /// lists still have to stay aligned one-to-one.
        /// </summary>
        private void CopySmrPromotion(Guid promoId, string name, Guid newPromoId, DateTime startDate, DateTime finishDate)
        {

            var parentGroupId = _promotionGroupStorage.LoadPromo(promoId).ParentGroupId;
            var priority = _promotionGroupStorage.GetMaxGroupPriority(parentGroupId) + 1;
            new InsertSelect(_userConnection)
                .Into("SmrPromotion")
                .Set(new[]
                {
                    "Id",
                    "Name",
                    "Description",
                    "Priority",
                    "StatusId",
                    "PaymentForms",
                    "Monday",
                    "Tuesday",
                    "Wednesday",
                    "Thursday",
                    "Friday",
                    "Saturday",
                    "Sunday",
                    "DeliveryMethods",
                    "StartDate",
                    "FinishDate",
                    "GroupId",
                })
                .FromSelect(new Select(_userConnection)
                    .Column(Column.Parameter(newPromoId))
                    .Column(Column.Parameter(name))
                    .Column("Description")
                    .Column(Column.Parameter(priority))
                    .Column(Column.Parameter(Constants.PromoStatus.Draft))
                    .Column("PaymentForms")
                    .Column("Monday")
                    .Column("Tuesday")
                    .Column("Wednesday")
                    .Column("Thursday")
                    .Column("Friday")
                    .Column("Saturday")
                    .Column("Sunday")
                    .Column("DeliveryMethods")
                    .Column(Column.Parameter(startDate))
                    .Column(Column.Parameter(finishDate))
                    .Column(Column.Parameter(parentGroupId))
                    .From("SmrPromotion")
                    .Where("Id")
                    .IsEqual(Column.Parameter(promoId)))
                .Execute();
        }
    }
}
