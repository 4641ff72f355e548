/*
 * Handles an event reporting that a referral was used. It loads the referred contact by the
 * event's ReferralId, sets the inviting contact on it and saves it. It then inserts a row into
 * SmrInvitedByReferralProgram that links the two contacts to a referral program found from the
 * event's promo code. An empty id or a missing contact is only logged. A failed link insert is
 * written to IntegrationLog instead of being thrown.
 */
using Common.Logging;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.ReferralProgramCharging;
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Talneren.Loyalty.BpmOnline.Services.CustomFieldService;
using Talneren.Loyalty.BpmOnline.Services.EntityStorage;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using System;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents.Referal
{
    public class ReferralUsedEventHandler : IIntegrationEventHandler<ReferralUsedEvent>
    {
        private readonly IEntityStorage _entityStorage;

        private readonly ILog _logger;

        private readonly ICallEntityHandlersService _callEntityHandlersService;

        private readonly UserConnection _userConnection;

        public ReferralUsedEventHandler(
            IEntityStorage entityStorage, 
            ICallEntityHandlersService callEntityHandlersService, 
            IHandlerUserConnection handlerUserConnection)
        {
            _userConnection = handlerUserConnection.UserConnection;
            _entityStorage = entityStorage;
            _callEntityHandlersService = callEntityHandlersService;
            _logger = LogManager.GetLogger("Loyalty");
        }

        public void Handle(ReferralUsedEvent @event)
        {
            // Because the three ids are copied before any checks, only ReferralId is validated;
            // PromocodeId and InvitingId are used as given.
            var referralContactId = @event.ReferralId;
            var promoCodeId = @event.PromocodeId;
            var invitingContactId = @event.InvitingId;
            //записать айди
            _logger.Info(referralContactId);
            // Created before the id checks, so it exists even when the handler exits early, but it
            // is used only for the program lookup inside the insert.
            var referralBonusCharger = new ReferralBonusCharger(_userConnection);
            // An empty ReferralId cannot identify a contact, so no query runs and only an error is
            // logged.
            if (referralContactId != Guid.Empty)
            {
            
                var referralContactEntityQuery = new EntitySchemaQuery(_userConnection.EntitySchemaManager.FindInstanceByName("Contact"))
                {
                    UseAdminRights = false
                };
                referralContactEntityQuery.AddAllSchemaColumns();
                // The null check below covers the case where no contact has this id.
                var referralContact = referralContactEntityQuery.GetEntity(_userConnection, referralContactId);

                if (referralContact != null)
                {
                    // Overwrites any inviter already stored on the contact.
                    referralContact.SetColumnValue("InvitedByContactId", @event.InvitingId);
                    // Entity handlers receive the modified contact before the storage persists it,
                    // so they see the new inviter value.
                    _callEntityHandlersService.UpdateEntity(referralContact);
                    _entityStorage.Save(referralContact);
                    //записываем данные о приглашенных
                    try
                    {
                        
                        // The UTC time of handling, not a time carried by the event, becomes the
                        // registration date.
                        var date = DateTime.UtcNow;
                        // The promo code lookup runs inside the try, so a failure there is logged
                        // the same way as a failed insert.
                        new Insert(_userConnection)
                                .Into("SmrInvitedByReferralProgram")
                                .Set("ContactId", Column.Parameter(invitingContactId))
                                .Set("InvitingContactId", Column.Parameter(referralContactId))
                                .Set("RegistrationDate", Column.Parameter(date))
                                .Set("ReferralProgramId", Column.Parameter(referralBonusCharger.GetReferralByPromocode(promoCodeId)))
                                .Execute();
                    }
                    catch(Exception e)
                    {
                        // Only the exception message is kept, and the contact update above stays
                        // saved.
                        new Insert(_userConnection)
                                .Into("IntegrationLog")
                                .Set("Description", Column.Parameter(e.Message))
                                .Execute();
                    }
                    
                }
                else
                {
                    _logger.Error("ReferralUsed error: contact not found - " + referralContactId);
                }
            }
            else
            {
                _logger.Error("ReferralUsed error: ReferralId is empty - " + referralContactId);
            }
        }
    }
}
