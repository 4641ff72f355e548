/*
 * Returns a random four-digit string from a cryptographic generator; GetInt32's upper bound is
 * exclusive, so values run from 1000 to 9998.
 */
using System.Security.Cryptography;

namespace Talneren.Loyalty.PersonalArea.Application.Services.GenerateNumberService
{
	public class GenerateNumberService : IGenerateNumberService
	{
		public string GenerateRandomNumber()
		{
			return RandomNumberGenerator.GetInt32(1000, 9999).ToString("D4");
		}
	}
}
