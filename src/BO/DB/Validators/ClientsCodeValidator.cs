using System.Collections.Generic;
using Brarovo.Card.Domain.DAL;

namespace Brarovo.Card.Domain.BO.DB.Validators
{
    /// <summary>
    /// Валидатор, проверяющий, имеет ли данный клиент уникальный код
    /// Если код не уникален, то возвращаются соответствующие предупреждения
    /// </summary>
    public class ClientsCodeValidator : TypeBasedAbstractValidator<Client>
    {
        protected override IList<string> ValidateSpecific(Client entity)
        {
            IList<string> warnings = null;
            // A null or empty code is never checked for uniqueness, so any number of clients may
            // have no code.
            if (!string.IsNullOrEmpty(entity.Code) && !Repositories.Client.IsUniqueWithProperty(entity, "Code", entity.Code))
                warnings = new List<string> { string.Format("Клиент с кодом '{0}' уже существует", entity.Code) };

            return warnings;
        }
    }
}
