/*
 * Produces codes from a pattern string by handing it to a new XegerVariationCount that shares one
 * Random instance. It can generate a single code, count the possible variations, or retry
 * generation until it gets a code absent from a supplied set.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.Promocodes
{
	public class GenerateCodeService : IGenerateCodeService
	{
		private readonly Random _random;

		private const ushort MaxGenerateTryCount = 10;

		public GenerateCodeService()
		{
			_random = new Random();
		}

		public bool TryGenerateUnique(string codePattern, HashSet<string> existingCodes, out string code)
		{
			code = null;
			var wasGenerated = false;

			ushort tryCount = 0;
			var generator = new XegerVariationCount(codePattern, _random);

			// Makes at most ten attempts. When every attempt collides it returns false, while code
			// still holds the last duplicate candidate.
			while (!wasGenerated && tryCount++ < MaxGenerateTryCount)
			{
				code = generator.Generate();
				if (!existingCodes.Contains(code))
				{
					wasGenerated = true;
				}
			}
			return wasGenerated;
		}

		public string Generate(string regularExpression)
		{
			var generator = new XegerVariationCount(regularExpression, _random);
			return generator.Generate();
		}

		public ulong CalculateVariations(string regularExpression)
		{
			var generator = new XegerVariationCount(regularExpression, _random);
			return generator.CalculateVariations();
		}
	}
}
