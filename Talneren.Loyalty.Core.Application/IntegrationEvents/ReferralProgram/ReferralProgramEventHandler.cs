/*
 * Mirrors referral program events into local ReferralProgram rows and their PromotionFrom and
 * PromotionTo child rows. Creation and update both need the promo code pool named in the event and
 * do nothing when it is not found. An update also creates a program that is missing, so it acts as
 * an upsert. Started and completed events only switch IsActive. Deletion marks the child rows that
 * point at the program for removal before the program itself. Each handler stages its changes on
 * the shared IStorage and commits them with a single SaveChanges.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Constants;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.ReferralProgram;
using System;
using System.Linq;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.ReferralProgram
{
    public class ReferralProgramEventHandler: IIntegrationEventHandler<ReferralProgramCompletedEvent>
            ,IIntegrationEventHandler<ReferralProgramCreatedEvent>
            ,IIntegrationEventHandler<ReferralProgramDeletedEvent>
            ,IIntegrationEventHandler<ReferralProgramStartedEvent>
            ,IIntegrationEventHandler<ReferralProgramUpdatedEvent>
    {
        private readonly IStorage _storage;

        public ReferralProgramEventHandler(IStorage storage) {
            _storage = storage;
        }

        public void Handle(ReferralProgramCompletedEvent @event)
        {
            // Completion only clears IsActive and leaves the name and dates as they are; an
            // unknown Id is ignored.
            var program = _storage.ReferralProgram.FirstOrDefault(i => i.Id == @event.Id);

            if (program != null)
            {
                program.IsActive = false;      
                _storage.SaveChanges();               
            }
        }

        public void Handle(ReferralProgramCreatedEvent @event)
        {
            // RecordId takes precedence and Id is the fallback; a program already stored under the
            // result ends the handler, so a repeated create changes nothing.
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.Id;

            if (_storage.ReferralProgram.Any(c => c.Id == id))
            {
                return;
            }

            // Without the promo code pool, neither the program nor any of its promotion rows is
            // created.
            var refPromo = _storage.PromoCodePool.FirstOrDefault(i => i.Id == @event.ReferralPoolPromoId);
            
            if (refPromo != null)
            {                
                var program = new DB.Model.ReferralProgram(id, @event.Name, @event.BeginDate, @event.EndDate, refPromo);
                _storage.ReferralProgram.Add(program);
                // Null promotion arrays are skipped. Each element becomes a child row linked to
                // the new program object, so parent and children go out in the same SaveChanges.
                if (@event.PromotionFrom != null)
                {
                    foreach (var en in @event.PromotionFrom)
                    {
                        var record = new PromotionFrom(en.Id, en.Data, program);
                        _storage.PromotionFrom.Add(record);
                    }
                }
                if (@event.PromotionTo != null)
                {
                    foreach (var en in @event.PromotionTo)
                    {
                        var record = new PromotionTo(en.Id, en.Data, program);
                        _storage.PromotionTo.Add(record);
                    }
                }
                _storage.SaveChanges();
            }
        }

        public void Handle(ReferralProgramDeletedEvent @event)
        {

            // The lookup uses Id only; nothing happens when no program matches.
            var program = _storage.ReferralProgram.FirstOrDefault(i => i.Id == @event.Id);

            if (program != null)
            {

                // Every PromotionFrom and PromotionTo row is read into memory and kept when its
                // Promo equals the loaded program. The Count checks only skip the loops when a
                // table is empty.
                var promotionsFrom = _storage.PromotionFrom.ToList();
                var promotionsTo = _storage.PromotionTo.ToList();

                if (promotionsFrom.Count > 0)
                { 
                    foreach(var promotion in promotionsFrom)
                    {
                        if (promotion.Promo == program)
                        {
                            _storage.PromotionFrom.Remove(promotion);
                        }
                    }
                }

                if (promotionsTo.Count > 0)
                {
                    foreach (var promotion in promotionsTo)
                    {
                        if (promotion.Promo == program)
                        {
                            _storage.PromotionTo.Remove(promotion);
                        }
                    }
                }

                // The program is marked for removal after its child rows, and one SaveChanges
                // commits all of these removals.
                _storage.ReferralProgram.Remove(program);
                _storage.SaveChanges();
            }
        }

        public void Handle(ReferralProgramStartedEvent @event)
        {
            var program = _storage.ReferralProgram.FirstOrDefault(i => i.Id == @event.Id);

            if (program != null)
            {
                // Starting only sets IsActive; an unknown Id is ignored.
                program.IsActive = true;
                _storage.SaveChanges();
            }
        }

        public void Handle(ReferralProgramUpdatedEvent @event)
        {
            // The pool is resolved first, and an unknown pool drops the whole update, even for a
            // program that already exists.
            var refPromo = _storage.PromoCodePool.FirstOrDefault(i => i.Id == @event.ReferralPoolPromoId);

            if (refPromo != null)
            {                
                var program = _storage.ReferralProgram.FirstOrDefault(i => i.Id == @event.Id);
                
                if (program != null)
                {
                    program.Name = @event.Name;
                    program.BeginDate = @event.BeginDate;
                    program.EndDate = @event.EndDate;

                    // Only LaunchedStatus.Id activates the program; any other status id
                    // deactivates it, so an update can switch activity as well as the Started and
                    // Completed events.
                    if (@event.StatusId == LaunchedStatus.Id)
                    {
                        program.IsActive = true;
                    }
                    else
                    {
                        program.IsActive = false;
                    }

                    program.ReferralPoolPromo = refPromo;
                }
                else
                {
                    // This status check applies only to an existing program. A program created
                    // here from the event Id keeps whatever IsActive its constructor gives.
                    program = new DB.Model.ReferralProgram(@event.Id, @event.Name, @event.BeginDate, @event.EndDate, refPromo);
                    _storage.ReferralProgram.Add(program);
                }

                // A non-null array replaces the stored set: the program's current rows are removed
                // and the event's rows are added. A null array leaves the stored rows untouched,
                // and an empty one removes them all.
                if (@event.PromotionFrom != null)
                {
                    var actPromotionFrom = _storage.PromotionFrom.Where(i => i.Promo == program).ToList();

                    foreach (var en in actPromotionFrom)
                    {
                        _storage.PromotionFrom.Remove(en);
                    }

                    foreach (var en in @event.PromotionFrom)
                    {
                        var record = new PromotionFrom(en.Id, en.Data, program);
                        _storage.PromotionFrom.Add(record);
                    }
                }

                if (@event.PromotionTo != null)
                {
                    var actPromotionTo = _storage.PromotionTo.Where(i => i.Promo == program).ToList();

                    foreach (var en in actPromotionTo)
                    {
                        _storage.PromotionTo.Remove(en);
                    }

                    foreach (var en in @event.PromotionTo)
                    {
                        var record = new PromotionTo(en.Id, en.Data, program);
                        _storage.PromotionTo.Add(record);
                    }
                }
                
                // One save commits the program change and both promotion replacements together.
                _storage.SaveChanges();
            }

        }
    }
}
