/*
 * Produces random four-digit codes from a cryptographic random generator created once per
 * instance.
 */
using System;
using System.Security.Cryptography;

namespace Talneren.Loyalty.Processing.Application.Services.GenerateNumberService
{
    public class GenerateNumberService : IGenerateNumberService
    {
        private readonly RandomNumberGenerator _random;

        public GenerateNumberService()
        {
            _random = RandomNumberGenerator.Create();
        }

        public string GenerateRandomNumber()
        {
            var bytes = new byte[4];
            _random.GetBytes(bytes);
            // Four random bytes form an unsigned integer; modulo 8999 gives 0 to 8998, so results
            // run from 1000 to 9998.
            var offset = BitConverter.ToUInt32(bytes, 0) % 8999;
            return (1000 + offset).ToString("D4");
        }
    }
}
