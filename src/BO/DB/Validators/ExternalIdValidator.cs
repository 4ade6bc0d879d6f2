/*
 * Rejects an external entity whose ExternalId the repository reports as not unique. The message
 * names the entity kind, falling back to a default label.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.DB.Validators {
    public class ExternalIdValidator : TypeBasedAbstractValidator<IExternal>{
        private const string DEFAULT_TYPE_NAME = "Объект";

        protected override IList<string> ValidateSpecific(IExternal entity) {
            // Entities without an ExternalId, and deleted ones, pass without a repository check.
            if (entity.ExternalId == null || entity.IsDeleted) return null;

            var repositoryInterface = EntitiesManager.GetRepository<IExternal>();
            var isUnique = repositoryInterface.IsUniqueWithExternalId(entity);
            if (isUnique) return null;

            var type = entity.GetType();
            // The dictionary matches the exact runtime type, so a subclass of a listed type gets
            // DEFAULT_TYPE_NAME.
            var typeName = TypeToName.ContainsKey(type) ? TypeToName[type] : DEFAULT_TYPE_NAME;

            var errors = new List<string>() { string.Format("{0} с идентификатором '{1}' уже существует", typeName, entity.ExternalId) };

            return errors;
        }

        private static readonly Dictionary<Type, string> TypeToName = new Dictionary<Type, string> {
            { typeof(Organization), "Организация" },
            { typeof(CardAccessor), "Карта" },
            { typeof(Service), "Операция" },
            { typeof(ServiceType), "Тип операции" }
        };
    }
}
