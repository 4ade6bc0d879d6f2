/*
 * Validator contract: whether it applies to an entity, and its error messages.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.DB.Validators
{
	public interface IValidator
	{
		IList<string> Validate(IEntity entity);
		bool CanValidate(IEntity entity);
	}
}
