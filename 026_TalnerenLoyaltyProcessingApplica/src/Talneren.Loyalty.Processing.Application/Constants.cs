namespace Talneren.Loyalty.Processing.Application
{
    public static class Constants
    {
        public static class DefaultBonusType
        {
            public const int Id = -1;
            public const string Code = "default";
        }
        
        public static class DefaultBrand
        {
            public const int Id = -1;
            public const string Code = "default";

        }
    }
    
}
