/*
 * Collects reasons an organization is still in use: active operations, active clients and active
 * scheduled tasks. It returns null when none are found.
 */
using System.Collections.Generic;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.DAL;


namespace Brarovo.Card.Domain.BO.DB.Validators {
    public class OrganizationsReferencesValidator : TypeBasedAbstractValidator<Organization>{

        protected override IList<string> ValidateSpecific(Organization entity) {
            IOrganizationRepository repository = Repositories.Organization;
            IList<string> errors = null;

            var pagelist = repository.GetActiveOperationsRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Организация используется в следующих операциях", pagelist);
            pagelist = repository.GetActiveClientsRelated(entity);
            errors = ValidatorsUtil.AppendRefMessages(errors, "Организация проставлена для следующих клиентов", pagelist);
            // The scheduled-task case adds one line through Util.AddToList directly, with no list
            // of names after it.
            if (repository.IsInActiveScheduledTasks(entity)) {
                errors = Util.AddToList(errors, "Организация указана в расписании.");
            }
            return errors;
        }
    }
}
