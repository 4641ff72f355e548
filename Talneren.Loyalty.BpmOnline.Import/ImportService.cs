/*
 * Holds fixed record Ids shared by the import code, plus the contracts for import services and
 * loggers.
 */
namespace Talneren.Loyalty.BpmOnline.Import
{
    using System;
    using System.Collections.Generic;

    using Terrasoft.Core.DB;

    using Talneren.Loyalty.BpmOnline.Import.Parser;

    public static class Constants
    {
        /// <summary>
        /// Compared with the resolved operation Id in InsertBonus to choose which date columns get
        /// written.
        /// </summary>
        public static class BonusMovementOperation
        {
            public static Guid Expense = new Guid("62463564-5F9D-4B6C-800A-3D9DED9EC60D");

            public static Guid Accrual = new Guid("3FD051EE-101B-4B01-834C-517999BAB26D");
        }

        /// <summary>
        /// Id used by GetBrandId when a row has no brand code.
        /// </summary>
        public static class DefaultBrand
        {
            public const string Code = "default";

            public static readonly Guid Id = new Guid("fa2e8409-c20e-464b-a034-16024a39a3d7");
        }

        /// <summary>
        /// Passed to CreateReminding as the schema Id of the reminder created after a bonus import.
        /// </summary>
        public static class RemindingType
        {
            public static Guid Bonus = Guid.Parse("BFCA22B2-2142-4D95-87DF-72C994071956");
        }

        public static class NotificationType
        {
            public static Guid Notification = Guid.Parse("685E7149-C015-4A4D-B4A6-2E5625A6314C");
        }

        public static class Logger
        {
            public const string LoyaltyLoggerName = "Loyalty";
        }
    }

    public interface IImportService
    {
        ImportResult Import(List<List<ImportDataDto>> importData);
    }

    /// <summary>
    /// The optional stackTrace argument carries extra detail, such as an exception message, stored
    /// next to the text.
    /// </summary>
    public interface IImportLogger
    {
        void Write(string text, string stackTrace = null);
    }
}
