/*
 * Builds benefit condition objects from a JSON array. It picks the condition class by each
 * element's numeric Type and reads that class's fields from the element.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Talneren.Loyalty.Processing.Domain.BenefitCondition;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public class ConditionConvertService
    {
        public static List<IBenefitCondition> GetConditionsFromJson(string conditions)
        {
            // JArray.Parse throws if the text isn't a JSON array.
            var conditionsJson = JArray.Parse(conditions);

            var result = new List<IBenefitCondition>();

            foreach (var condition in conditionsJson)
            {
                var type = (BenefitConditionType) (int) condition["Type"];

                // Elements whose Type matches no case below are skipped without error.
                switch (type)
                {
                    case BenefitConditionType.ProductSegment:
                        result.Add(new ProductSegmentCondition((Guid) condition["ProductSegmentId"]));
                        break;
                    case BenefitConditionType.ExistProductInSegment:
                        result.Add(new ExistProductInSegmentCondition(
                            (Guid) condition["ProductSegmentId"],
                            (double) condition["Count"]));
                        break;
                    case BenefitConditionType.TotalAmountInRange:
                        result.Add(new TotalAmountInRangeCondition(
                            (double) condition["AmountFrom"],
                            (double?) condition["AmountTo"]));
                        break;
                }
            }

            return result;
        }
    }
}
