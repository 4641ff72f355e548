/*
 * Finds a bonus type either by its string code or by its Guid id.
 */
using System;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface IBonusTypeStorage
    {
        BonusType GetByCode(string code);
        BonusType GetById(Guid id);
    }
   
}
