/*
 * Rejects a counter type whose name the repository reports as not unique. It returns a single
 * message, or null when there is nothing to report.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.DB.Validators {
    public class CounterTypeNameValidator : TypeBasedAbstractValidator<CounterType>{

        protected override IList<string> ValidateSpecific(CounterType entity) {
            // Unnamed or deleted counter types are not checked.
            if (entity.Name == null || entity.IsDeleted) return null;

            var repository = Repositories.CounterType;
            var isUnique = repository.IsUniqueWithProperty(entity, "Name", entity.Name);
            if (isUnique) return null;

            var errors = new List<string>() { string.Format("{0} с именем '{1}' уже существует", "Тип свойства ", entity.Name) };

            return errors;
        }
    }
}
