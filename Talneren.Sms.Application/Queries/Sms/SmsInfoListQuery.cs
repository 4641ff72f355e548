using Talneren.Common.CQRS;

namespace Talneren.Sms.Application.Queries.Sms
{
    /// <summary>
    /// Список СМС
    /// </summary>
    public class SmsInfoListQuery : IQuery<SmsInfoDto[]>
    {
        /// <summary>
        /// A Limit of zero returns an empty array; Offset counts rows skipped, newest first.
        /// </summary>
        public int Limit { get; set; }

        public int Offset { get; set; }

        /// <summary>
        /// Телефон получателя
        /// </summary>
        public string Phone { get; set; }
    }
}
