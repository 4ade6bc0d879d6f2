/*
 * Card accessor repository: unique lookup by number, card ids filtered by client interval type,
 * and cards belonging to a set of client codes.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO;

namespace Brarovo.Card.Domain.DAL
{
    public interface ICardAccessorRepository : IRepository<CardAccessor>
    {
        CardAccessor GetUniqueByNumber(string number);
        IList<Guid> GetCardIdsByClientIntervalType(IntervalType intervalType);
        IList<CardAccessor> GetCardsByClientCodes(ICollection<string> clientCodes);

    }
}
