using System.Collections.Generic;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.DAL;

namespace Brarovo.Card.Domain.BO.DB.Validators
{
    /// <summary>
    /// Валидатор, проверяющий, имеет ли данный тип карт "активные" ссылки на другие сущности
    /// Если такие ссылки имеются, то возвращаются соответствующие предупреждения
    /// </summary>
    public class AccessorGroupsReferencesValidator : TypeBasedAbstractValidator<AccessorGroup>
    {
        protected override IList<string> ValidateSpecific(AccessorGroup entity)
        {
            var repository = Repositories.AccessorGroup;
            // Starts null and is reassigned after every helper call, since a helper may create the
            // list; messages follow the order of the checks.
            IList<string> warnings = null;

            var elements = repository.GetActiveOperationsRelated(entity);
            warnings = ValidatorsUtil.AppendRefMessages(warnings, "Тип карты используется в следующих операциях", elements);

            elements = repository.GetActiveCardsRelated(entity);
            warnings = ValidatorsUtil.AppendRefMessages(warnings, "Существуют карты данного типа", elements);

            // This check yields only yes or no, so it adds one fixed message instead of listing
            // elements.
            if (repository.IsInActiveScheduledTasks(entity))
                warnings = Util.AddToList(warnings, "Тип карты указан в расписании.");

            return warnings;
        }
    }
}
