/*
 * Declares generating codes from a pattern in three ways: a try-style unique attempt checked
 * against a set of existing codes, a single generation, and a count of possible variations as a
 * ulong.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.Promocodes
{
    public interface IGenerateCodeService
    {
        bool TryGenerateUnique(
            string codePattern,
            HashSet<string> existingCodes,
            out string code);

        string Generate(string regularExpression);

        ulong CalculateVariations(string regularExpression);
    }
}
