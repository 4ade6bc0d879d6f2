/*
 * Collects warnings for an account type that is still referenced by active operations, cards,
 * organizations or accessor groups. Each repository query returns the related items, and
 * ValidatorsUtil.AppendRefMessages folds them under a heading into one running list.
 */
using System.Collections.Generic;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.DAL;

namespace Brarovo.Card.Domain.BO.DB.Validators
{
    /// <summary>
    /// Валидатор, проверяющий, имеет ли данный тип счёта "активные" ссылки на другие сущности
    /// Если такие ссылки имеются, то возвращаются соответствующие предупреждения
    /// </summary>
    public class AccountTypesReferencesValidator : TypeBasedAbstractValidator<AccountType>
    {
        protected override IList<string> ValidateSpecific(AccountType entity)
        {
            var repository = Repositories.AccountType;
            // Starts null and is passed through and reassigned by each AppendRefMessages call, so
            // every check can add to the same list.
            IList<string> warnings = null;

            var elements = repository.GetActiveOperationsRelated(entity);
            warnings = ValidatorsUtil.AppendRefMessages(warnings, "Тип счета используется в следующих операциях", elements);

            elements = repository.GetActiveCardsRelated(entity);
            warnings = ValidatorsUtil.AppendRefMessages(warnings, "Тип счета используется в следующих картах", elements);
            
            elements = repository.GetActiveOrganizationsRelated(entity);
            warnings = ValidatorsUtil.AppendRefMessages(warnings, "Тип счета используется в следующих организациях", elements);

            elements = repository.GetActiveAccessorGroupsRelated(entity);
            warnings = ValidatorsUtil.AppendRefMessages(warnings, "Тип счета используется в типах карт", elements);

            // May be null; EntitiesManager.ValidateEntity skips a null result.
            return warnings;
        }
    }
}
