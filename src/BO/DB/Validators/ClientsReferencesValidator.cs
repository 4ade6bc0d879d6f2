using System.Collections.Generic;
using Brarovo.Card.Domain.DAL;

namespace Brarovo.Card.Domain.BO.DB.Validators
{
    /// <summary>
    /// Валидатор, проверяющий, имеет ли данный клиент "активные" ссылки на другие сущности
    /// Если такие ссылки имеются, то возвращаются соответствующие предупреждения
    /// </summary>
    public class ClientsReferencesValidator : TypeBasedAbstractValidator<Client>
    {
        protected override IList<string> ValidateSpecific(Client entity)
        {
            IList<string> cardsRelation = Repositories.Client.GetActiveCardsRelated(entity);
            // Passing null lets the helper create the list; only cards returned as active are
            // reported.
            return ValidatorsUtil.AppendRefMessages(null, "Клиент установлен владельцем следующих карт", cardsRelation);
        }
    }
}
