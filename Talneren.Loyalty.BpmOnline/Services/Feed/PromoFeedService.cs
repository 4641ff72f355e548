/*
 * Posts a feed message on a promotion by inserting a SocialMessage row directly, with the given
 * contact recorded as author.
 */
using System;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.Feed
{
  public class PromoFeedService : IPromoFeedService
  {
    private readonly UserConnection _userConnection;
    public PromoFeedService(UserConnection userConnection)
    {
      _userConnection = userConnection;
    }
    
    public void AddMessage(string text, Guid promoId, Guid contactId)
    {
      // The text is wrapped in a paragraph tag as is, so any markup inside it is kept.
      var message = $"<p>{text}</p>";
      var insert = new Insert(_userConnection)
        .Into("SocialMessage")
        .Set("EntitySchemaUId", Column.Parameter(Constants.PromotionSchemaUid))
        .Set("EntityId", Column.Parameter(promoId))
        .Set("CreatedById", Column.Parameter(contactId))
        .Set("ModifiedById", Column.Parameter(contactId))
        .Set("Message", Column.Parameter(message));
      // The row is written right away through a direct insert, not through the entity layer.
      insert.Execute();
    }
  }
}
