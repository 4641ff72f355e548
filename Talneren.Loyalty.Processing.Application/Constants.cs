/*
 * Fixed identifiers for the default bonus type, the default brand and an API source, grouped in
 * nested static classes. The Guids are static readonly because a Guid cannot be a const.
 */
using System;

namespace Talneren.Loyalty.Processing.Application
{
    public static class Constants
    {
        public static class DefaultBonusType
        {
            public static readonly Guid Id = new Guid("68a2d90c-a55d-4921-a0d6-562202d3810d");
            public const string Code = "main";
        }
        
        public static class DefaultBrand
        {
            public static readonly Guid Id = new Guid("fa2e8409-c20e-464b-a034-16024a39a3d7");
            public const string Code = "default";

        }

        public static class GetApiSource
        {
            public static readonly Guid Id = new Guid("7119ff8b-24bc-4ed6-97b9-b5b632278c2e");
        }
    }
    
}
