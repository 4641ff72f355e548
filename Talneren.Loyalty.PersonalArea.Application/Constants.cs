/*
 * Fixed defaults for the brand, bonus type and subscription type. Each default pairs a string code
 * with a fixed Guid identifier.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Application
{
    public static class Constants
    {
        public static class DefaultBrand
        {
            public const string Code = "default";
            /// <summary>
            /// The Ids are static readonly rather than const because a Guid cannot be a
            /// compile-time constant.
            /// </summary>
            public static readonly Guid Id = new Guid("fa2e8409-c20e-464b-a034-16024a39a3d7");
        }

        public static class DefaultBonusType
        {
            public const string Code = "main";
            public static readonly Guid Id = new Guid("68a2d90c-a55d-4921-a0d6-562202d3810d");
        }

        public static class DefaultSubscriptionType
        {
            public const string Code = "Info";
            public static readonly Guid Id = new Guid("BB1324D5-C18A-473A-8515-B65309F70EE2");
        }
    }
}
