/*
 * Collects reasons a service is still in use: references from active cards, organizations, account
 * types and accessor groups, or from active scheduled tasks. Each non-empty lookup adds a block of
 * names. Null is returned when no reason applies.
 */
using System.Collections.Generic;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.DAL;

namespace Brarovo.Card.Domain.BO.DB.Validators {
    public class ServicesReferencesValidator : TypeBasedAbstractValidator<Service> {

        protected override IList<string> ValidateSpecific(Service entity) {
            var repository = Repositories.Service;
            IList<string> errors = null;

            var pageList = repository.GetActiveCardsRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Операция указана в свойствах следующих карт", pageList);
            pageList = repository.GetActiveOrganizationsRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Операция указана в свойствах следующих организаций", pageList);
            pageList = repository.GetActiveAccountTypesRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Операция указана в свойствах следующих типов счетов", pageList);
            pageList = repository.GetActiveAccessorGroupsRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Операция указана в свойствах следующих типов карт", pageList);
            // The scheduled-task check adds a single line naming no tasks.
            if (repository.IsInActiveScheduledTasks(entity)) {
                errors = Util.AddToList(errors, "Операция указана в расписании.");
            }
            return errors;
        }
    }
}
