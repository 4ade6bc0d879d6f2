/*
 * Reports where a counter type is still referenced: active cards, accessor groups, account types
 * and organizations. Each non-empty lookup adds one message block listing the referencing names.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.DAL;

namespace Brarovo.Card.Domain.BO.DB.Validators {
    public class CounterTypesReferencesValidator : TypeBasedAbstractValidator<CounterType>{

        protected override IList<string> ValidateSpecific(CounterType entity) {
            ICounterTypeRepository repository = Repositories.CounterType;
            // Starts as null and is replaced by each AppendRefMessages result, so it stays null
            // when nothing refers to the type.
            IList<string> errors = null;
            var pageList = repository.GetActiveCardsRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Тип свойства указан в следующих картах", pageList);
            pageList = repository.GetActiveAccessorGroupsRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Тип свойства указан в следующих типах карт", pageList);
            pageList = repository.GetActiveAccountTypesRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Тип свойства указан в следующих типах счетов", pageList);
            pageList = repository.GetActiveOrganizationsRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Тип свойства указан в следующих организациях", pageList);
            return errors;
        }
    }
}
