/*
 * Writes each import log message as a row in ExcelImportLog, tagged with the file name given to
 * the constructor.
 */
namespace Talneren.Loyalty.BpmOnline.Import
{
    using Terrasoft.Core;
    using Terrasoft.Core.DB;

    public class DbLogger : IImportLogger
    {
        private readonly UserConnection _userConnection;
        private readonly string _fileName;

        public DbLogger(UserConnection userConnection, string fileName)
        {
            _userConnection = userConnection;
            _fileName = fileName;
        }

        /// <summary>
        /// Runs one insert per call, immediately. StackTrace is set only when non-null;
        /// AddBonusService passes an exception message in this argument.
        /// </summary>
        public void Write(string text, string stackTrace = null)
        {
            var insertQuery = new Insert(_userConnection)
                .Into("ExcelImportLog")
                .Set("MessageText", Column.Parameter(text))
                .Set("Name", Column.Parameter(_fileName));

            if (stackTrace != null)
            {
                insertQuery.Set("StackTrace", Column.Parameter(stackTrace));
            }

            insertQuery.Execute();
        }
    }
}
