/*
 * Creates Reminding records addressed to the current user's contact. Their caption is built from a
 * template filled with the import counts and the file name given to the constructor.
 */
namespace Talneren.Loyalty.BpmOnline.Import
{
    using System;
    using Terrasoft.Core;
    using Terrasoft.Core.Entities;

    public class BpmRemindingService
    {
        private readonly UserConnection _userConnection;
        private readonly string _fileName;
        private readonly string _captionTemplate;

        public BpmRemindingService(UserConnection userConnection, string fileName, string captionTemplate)
        {
            _userConnection = userConnection;
            _fileName = fileName;
            _captionTemplate = captionTemplate;
        }

        /// <summary>
        /// The caption is used as both subject and description, and the current user's contact is
        /// both recipient and author. RemindTime is the current time as returned for that user. The
        /// schema Id is passed in by the caller, such as RemindingType.Bonus.
        /// </summary>
        public void CreateReminding(Guid sysEntitySchemaId, string caption)
        {
            EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("Reminding");
            var entity = entitySchema.CreateEntity(_userConnection);
            entity.UseAdminRights = false;
            entity.SetDefColumnValues();
            entity.SetColumnValue("SubjectCaption", caption);
            entity.SetColumnValue("Description", caption);
            entity.SetColumnValue("ContactId", _userConnection.CurrentUser.ContactId);
            entity.SetColumnValue("AuthorId", _userConnection.CurrentUser.ContactId);
            entity.SetColumnValue("RemindTime", _userConnection.CurrentUser.GetCurrentDateTime());
            entity.SetColumnValue("SysEntitySchemaId", sysEntitySchemaId);
            entity.SetColumnValue("NotificationTypeId", Constants.NotificationType.Notification);
            entity.Save(false);
        }

        /// <summary>
        /// The template gets {0} = success count, {1} = total and {2} = file name. For example,
        /// "{0} of {1} from {2}" with 8, 10 and "a.xlsx" gives "8 of 10 from a.xlsx". A placeholder
        /// index above 2 makes string.Format throw FormatException.
        /// </summary>
        public string GenerateCaption(int successCount, int count)
        {
            return string.Format(_captionTemplate, successCount, count, _fileName);
        }
    }
}
