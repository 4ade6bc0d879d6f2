/*
 * Base class for the checks a counter runs around each change. A subclass implements
 * ValidateBefore, ValidateAfter and Clone. AbstractCounter.Count calls the before-check with the
 * current value and the after-check with the old and new values. In ValidateAfter the counter
 * catches ValidatorException to add messages and parameters before rethrowing. Fill and Update
 * copy only the name. GetValuesDictionary returns an empty dictionary unless a subclass overrides
 * it.
 */
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Валидатор. Абстракный класс.
  /// </summary>
  public abstract class AbstractValidator : BaseUpdatableEntity, IRecursiveCloneable<AbstractValidator>, IValuesRetrievable
  {
    private string name;

    /// <summary>
    /// Имя валидатора
    /// </summary>
    public virtual string Name
    {
      get { return name; }
      set { name = value; }
    }

    public abstract AbstractValidator Clone();

    /// <summary>
    /// Проверяет валидность предполагаемого действия со счетчиком.
    /// </summary>
    public abstract void ValidateBefore(AbstractCounter counter, decimal currentValue);

    /// <summary>
    /// Проверяет свершившееся действие со счетчиком.
    /// </summary>
    public abstract void ValidateAfter(AbstractCounter counter, decimal oldValue, decimal newValue);

    public virtual void Fill(AbstractValidator destination)
    {
      SimpleFieldsFill(destination);
    }

    public override void Update(IUpdatable template)
    {
      base.Update(template);
      var validatorTemplate = this.ValidateClass(template);
      // The template copies its own name onto this validator.
      validatorTemplate.SimpleFieldsFill(this);
    }

    /// <summary>
    /// The formatted overload below also returns this result, ignoring its format.
    /// </summary>
    public virtual IDictionary<string, string> GetValuesDictionary()
    {
      return new Dictionary<string, string>();
    }

    public virtual IDictionary<string, string> GetValuesDictionary(string format)
    {
      return GetValuesDictionary();
    }
    
    private void SimpleFieldsFill(AbstractValidator destination)
    {
      destination.name = name;
    }

    protected AbstractValidator()
    {
    }
  }
}
